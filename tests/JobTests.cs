// One test for each thing a player or a scene's binding does, through the scene as host/ builds it.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

public class JobTests : SceneTest
{
    [Fact]
    public void TalkOpensFirstRowTypedOut()
    {
        Talk("b000");
        Assert.True(d.DialoguePanel.activeSelf);
        Assert.Equal("艾拉", d.TMP_Name.text);
        Assert.Equal("城门守卫", d.TMP_Title.text);
        Assert.Same(d.SpriteList[0], d.TargetImage.sprite);
        Assert.Equal("", d.TMP_Content.text);
        scene.Wait(0.1f);
        Assert.Equal("站住", d.TMP_Content.text);
        scene.Wait(2);
        Assert.Equal("站住！夜里谁在城门外？", d.TMP_Content.text);
    }

    [Fact]
    public void ReadOnToTheAnswers()
    {
        Talk("b000");
        Assert.True(scene.Click(d.MainButton));
        Assert.Equal("站住！夜里谁在城门外？", d.TMP_Content.text);
        Next();
        scene.Wait(2);
        Assert.Equal("你这么晚来做什么？", d.TMP_Content.text);
        Assert.Same(d.SpriteList[1], d.TargetImage.sprite);
        Next();
        Assert.False(Shown(d.MainButton));
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
        Assert.Equal("剩余时间：10.0s", d.TMP_Timer.text);
    }

    [Fact]
    public void ChooseAnAnswer()
    {
        ToAnswers();
        Choose(1);
        Assert.Equal(1, d.DoubtValue);
        Assert.Equal("怀疑值：1.0", d.TMP_Doubt.text);
        scene.Wait(2);
        Assert.Equal("迷路？记住口令再来。", d.TMP_Content.text);
        Assert.True(Shown(d.MainButton));
        Assert.Equal("-|-|-", Answers());
    }

    [Fact]
    public void UnlockedAnswerShowsAndHolds()
    {
        ToAnswers();
        Assert.False(Shown(d.SelectBtn2));
        Choose(1);
        scene.Wait(11);
        Assert.Equal(1, d.DoubtValue);
        Assert.Contains("lock01,SHOWTEXT,1", Saved("Locked.csv"));
        Next();
        Next();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());

        Start();
        ToAnswers();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());
    }

    [Fact]
    public void TimerAddsOneDoubtOnceAndStopsOnChoice()
    {
        ToAnswers();
        scene.Wait(5);
        Assert.Equal("剩余时间：5.0s", d.TMP_Timer.text);
        scene.Wait(5);
        Assert.Equal(1, d.DoubtValue);
        scene.Wait(20);
        Assert.Equal(1, d.DoubtValue);
        Choose(1);
        scene.Wait(11);
        Assert.Equal(2, d.DoubtValue);
    }

    [Fact]
    public void DoubtEndingClosesAndClearsDoubt()
    {
        Talk("b000");
        Next();
        scene.Frame(() => d.SetDoubtValue(3));
        Assert.False(d.DialoguePanel.activeSelf);
        Assert.Equal("你的话漏洞百出，卫兵，拿下！", d.TMP_Content.text);
        Assert.Equal(0, d.DoubtValue);
        Assert.Equal("怀疑值：0.0", d.TMP_Doubt.text);
        ToAnswers();
        Assert.True(d.DialoguePanel.activeSelf);
    }

    [Fact]
    public void ConversationEndArchivesAndLoadsMapOnce()
    {
        Talk("b001");
        Next();
        Next();
        Assert.False(d.DialoguePanel.activeSelf);
        Assert.StartsWith("n02,b001,a00,0.00,0.00,", Saved("TempArchive.csv"));
        Assert.Equal(new[] { "Main" }, MainScene.LoadedScenes());
        scene.Wait(5);
        Assert.Equal(new[] { "Main", "Map" }, MainScene.LoadedScenes());
    }

    [Fact]
    public void SaveToASlot()
    {
        EndB001WithTrust(2);
        RightClickSlot(1);
        Assert.True(d.saveOptionPanel.activeSelf);
        Assert.True(scene.Click(d.saveButton));
        Assert.False(d.saveOptionPanel.activeSelf);
        Assert.Equal(new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot", "n02,b001,a00,2.00,0.00,1" }, File.ReadAllLines(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void LoadASlot()
    {
        File.WriteAllLines(Path.Combine(dir, "Archive.csv"), new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot",
            "n01,b000,a01,5.00,2.00,0", "n01,b000,a00,3.00,1.00,0" });
        Input.mouseButtonDown = 0;
        scene.Frame(() => d.OnLeftClickSaveSlot(0));
        Assert.Equal(3, d.TrustValue);
        Assert.Equal(1, d.DoubtValue);
        Assert.True(d.DialoguePanel.activeSelf);
        scene.Wait(2);
        Assert.Equal("站住！夜里谁在城门外？", d.TMP_Content.text);
    }

    [Fact]
    public void WearAMask()
    {
        scene.Frame(scene.masks.Single(m => m.maskId == "a01").Pass);
        Talk("b000");
        scene.Wait(2);
        Assert.Equal("大人！您怎么亲自来了？", d.TMP_Content.text);

        Start();
        scene.Frame(() => d.SetPlayerMaskId("a01"));
        Assert.True(d.DialoguePanel.activeSelf);
        Next();
        scene.Wait(2);
        Assert.Equal("请进，城门为您而开。", d.TMP_Content.text);
    }

    [Fact]
    public void StartDialogueManually()
    {
        scene.Frame(d.StartDialogueManually);
        Assert.True(d.DialoguePanel.activeSelf);
        Next();
        scene.Wait(2);
        Assert.Equal("你这么晚来做什么？", d.TMP_Content.text);
    }

    [Fact]
    public void SetValuesAndControls()
    {
        scene.Frame(() => { d.SetDoubtValue(1.5f); d.SetTrustValue(4); });
        Assert.Equal("怀疑值：1.5", d.TMP_Doubt.text);
        Assert.Equal(4, d.TrustValue);
        ToAnswers();
        scene.Frame(d.HideSelectButtons);
        Assert.Equal("-|-|-", Answers());
        Assert.True(Shown(d.MainButton));
        scene.Frame(d.ResetTimer);
        Assert.Equal("计时：0.0s", d.TMP_Timer.text);
        scene.Frame(() => d.LoadNextDialogue("bb0"));
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
    }

    [Fact]
    public void EscapeTogglesMapAndTransferLoadsAScene()
    {
        Input.keyDown = KeyCode.Escape;
        scene.Frame();
        Assert.Equal(new[] { "Main", "Map" }, MainScene.LoadedScenes());
        Input.keyDown = KeyCode.Escape;
        scene.Frame();
        Assert.Equal(new[] { "Main" }, MainScene.LoadedScenes());
        scene.Frame(() => scene.map.Transfer("Town"));
        Assert.Equal(new[] { "Town" }, MainScene.LoadedScenes());
        scene.map.canEsc = false;
        Input.keyDown = KeyCode.Escape;
        scene.Frame();
        Assert.Equal(new[] { "Town" }, MainScene.LoadedScenes());
    }

    [Fact]
    public void QuitDeletesTempArchive()
    {
        EndB001WithTrust(0);
        Assert.True(File.Exists(Path.Combine(dir, "TempArchive.csv")));
        scene.Frame(scene.map.Exit);
        Assert.False(File.Exists(Path.Combine(dir, "TempArchive.csv")));

        File.WriteAllText(Path.Combine(dir, "TempArchive.csv"), "n02,b001,a00,0.00,0.00,x\n");
        Start();
        Assert.False(File.Exists(Path.Combine(dir, "TempArchive.csv")));
    }
}
