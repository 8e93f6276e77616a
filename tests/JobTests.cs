// One test for each thing a player or a scene's binding does, through the scene as host/ builds it.
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

/// <summary>
/// xUnit creates a new instance for each test, so every test starts from a fresh scene and an empty
/// save folder.
/// </summary>
public class JobTests : SceneTest
{
    [Fact]
    public void TalkOpensFirstRowTypedOut()
    {
        // In the talk frame the name, title and first sprite are already set, while the content is
        // still empty and fills in over later frames.
        Talk("b000");
        Assert.True(dialogue.DialoguePanel.activeSelf);
        Assert.Equal("艾拉", dialogue.TMP_Name.text);
        Assert.Equal("城门守卫", dialogue.TMP_Title.text);
        Assert.Same(dialogue.SpriteList[0], dialogue.TargetImage.sprite);
        Assert.Equal("", dialogue.TMP_Content.text);
        // 0.1 s is ceil(6.4) = 7 frames, after which two characters are shown; two more seconds
        // show the whole line.
        scene.Wait(0.1f);
        Assert.Equal("站住", dialogue.TMP_Content.text);
        scene.Wait(2);
        Assert.Equal("站住！夜里谁在城门外？", dialogue.TMP_Content.text);
    }

    [Fact]
    public void ReadOnToTheAnswers()
    {
        Talk("b000");
        // A click while the line is still typing completes it at once instead of advancing.
        Assert.True(scene.Click(dialogue.MainButton));
        Assert.Equal("站住！夜里谁在城门外？", dialogue.TMP_Content.text);
        // Next waits a second first, so this click moves on to the second row, which brings the
        // second sprite.
        Next();
        scene.Wait(2);
        Assert.Equal("你这么晚来做什么？", dialogue.TMP_Content.text);
        Assert.Same(dialogue.SpriteList[1], dialogue.TargetImage.sprite);
        // The third row hides the main button, shows answers 1 and 3 with 2 still hidden, and
        // starts a 10.0s countdown.
        Next();
        Assert.False(Shown(dialogue.MainButton));
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
        Assert.Equal("剩余时间：10.0s", dialogue.TMP_Timer.text);
    }

    [Fact]
    public void ChooseAnAnswer()
    {
        ToAnswers();
        Choose(1);
        Assert.Equal(1, dialogue.DoubtValue);
        Assert.Equal("怀疑值：1.0", dialogue.TMP_Doubt.text);
        scene.Wait(2);
        Assert.Equal("迷路？记住口令再来。", dialogue.TMP_Content.text);
        Assert.True(Shown(dialogue.MainButton));
        // After a choice, all three answers hide and the main button returns.
        Assert.Equal("-|-|-", Answers());
    }

    [Fact]
    public void UnlockedAnswerShowsAndHolds()
    {
        ToAnswers();
        Assert.False(Shown(dialogue.SelectBtn2));
        Choose(1);
        // 11 s is past the countdown, yet doubt stays at 1; the choice has also written lock01 as
        // 1 into Locked.csv.
        scene.Wait(11);
        Assert.Equal(1, dialogue.DoubtValue);
        Assert.Contains("lock01,SHOWTEXT,1", Saved("Locked.csv"));
        // Two more Next clicks reach the answer row again, where answer 2 now shows.
        Next();
        Next();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());

        // Start rebuilds the scene on the same folder, so the unlock read back from Locked.csv
        // outlasts a restart.
        Start();
        ToAnswers();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());
    }

    [Fact]
    public void TimerAddsOneDoubtOnceAndStopsOnChoice()
    {
        ToAnswers();
        // 5 s after the answers the countdown reads 5.0s. At 10 s it adds one doubt, and 20 s more
        // add none, so it fires once.
        scene.Wait(5);
        Assert.Equal("剩余时间：5.0s", dialogue.TMP_Timer.text);
        scene.Wait(5);
        Assert.Equal(1, dialogue.DoubtValue);
        scene.Wait(20);
        Assert.Equal(1, dialogue.DoubtValue);
        // Answer 1 takes doubt from 1 to 2, and a further 11 s add nothing: the choice stopped the
        // countdown.
        Choose(1);
        scene.Wait(11);
        Assert.Equal(2, dialogue.DoubtValue);
    }

    [Fact]
    public void DoubtEndingClosesAndClearsDoubt()
    {
        Talk("b000");
        Next();
        // Reaching doubt 3 ends the talk in the same frame, closing the panel, setting an ending
        // line and resetting doubt and its text to 0.
        scene.Frame(() => dialogue.SetDoubtValue(3));
        Assert.False(dialogue.DialoguePanel.activeSelf);
        Assert.Equal("你的话漏洞百出，卫兵，拿下！", dialogue.TMP_Content.text);
        Assert.Equal(0, dialogue.DoubtValue);
        Assert.Equal("怀疑值：0.0", dialogue.TMP_Doubt.text);
        // A new conversation still opens after such an ending.
        ToAnswers();
        Assert.True(dialogue.DialoguePanel.activeSelf);
    }

    [Fact]
    public void ConversationEndArchivesAndLoadsMapOnce()
    {
        Talk("b001");
        Next();
        Next();
        Assert.False(dialogue.DialoguePanel.activeSelf);
        // Ending b001 writes TempArchive.csv with its ids and both values to two decimals.
        Assert.StartsWith("n02,b001,a00,0.00,0.00,", Saved("TempArchive.csv"));
        // Map is not loaded at once but within the next 5 s, added after Main.
        Assert.Equal(new[] { "Main" }, MainScene.LoadedScenes());
        scene.Wait(5);
        Assert.Equal(new[] { "Main", "Map" }, MainScene.LoadedScenes());
    }

    [Fact]
    public void SaveToASlot()
    {
        // Slot 1's right-click opens the save panel; saving closes it and writes a header plus one
        // row carrying trust 2 and slot 1.
        EndB001WithTrust(2);
        RightClickSlot(1);
        Assert.True(dialogue.saveOptionPanel.activeSelf);
        Assert.True(scene.Click(dialogue.saveButton));
        Assert.False(dialogue.saveOptionPanel.activeSelf);
        Assert.Equal(new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot", "n02,b001,a00,2.00,0.00,1" }, File.ReadAllLines(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void LoadASlot()
    {
        // Both rows name slot 0; the loaded values, trust 3 and doubt 1, are the later row's, and
        // b000 opens.
        File.WriteAllLines(Path.Combine(dir, "Archive.csv"), new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot",
            "n01,b000,a01,5.00,2.00,0", "n01,b000,a00,3.00,1.00,0" });
        Input.mouseButtonDown = 0;
        scene.Frame(() => dialogue.OnLeftClickSaveSlot(0));
        Assert.Equal(3, dialogue.TrustValue);
        Assert.Equal(1, dialogue.DoubtValue);
        Assert.True(dialogue.DialoguePanel.activeSelf);
        scene.Wait(2);
        Assert.Equal("站住！夜里谁在城门外？", dialogue.TMP_Content.text);
    }

    [Fact]
    public void WearAMask()
    {
        // Passing mask a01 changes the line b000 opens with.
        scene.Frame(scene.masks.Single(m => m.maskId == "a01").Pass);
        Talk("b000");
        scene.Wait(2);
        Assert.Equal("大人！您怎么亲自来了？", dialogue.TMP_Content.text);

        // After a restart, SetPlayerMaskId alone opens a dialogue, whose second line also follows
        // the mask.
        Start();
        scene.Frame(() => dialogue.SetPlayerMaskId("a01"));
        Assert.True(dialogue.DialoguePanel.activeSelf);
        Next();
        scene.Wait(2);
        Assert.Equal("请进，城门为您而开。", dialogue.TMP_Content.text);
    }

    [Fact]
    public void StartDialogueManually()
    {
        // Judged by its second line, the manual start opens the same conversation as talking to
        // b000.
        scene.Frame(dialogue.StartDialogueManually);
        Assert.True(dialogue.DialoguePanel.activeSelf);
        Next();
        scene.Wait(2);
        Assert.Equal("你这么晚来做什么？", dialogue.TMP_Content.text);
    }

    [Fact]
    public void SetValuesAndControls()
    {
        scene.Frame(() => { dialogue.SetDoubtValue(1.5f); dialogue.SetTrustValue(4); });
        Assert.Equal("怀疑值：1.5", dialogue.TMP_Doubt.text);
        Assert.Equal(4, dialogue.TrustValue);
        ToAnswers();
        // Hiding the answers brings back the main button; ResetTimer switches the timer text to a
        // count from 0.0s; loading bb0 shows answers 1 and 3 again.
        scene.Frame(dialogue.HideSelectButtons);
        Assert.Equal("-|-|-", Answers());
        Assert.True(Shown(dialogue.MainButton));
        scene.Frame(dialogue.ResetTimer);
        Assert.Equal("计时：0.0s", dialogue.TMP_Timer.text);
        scene.Frame(() => dialogue.LoadNextDialogue("bb0"));
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
    }

    [Fact]
    public void EscapeTogglesMapAndTransferLoadsAScene()
    {
        // Escape adds Map and a second Escape removes it, while Transfer replaces every loaded
        // scene; with canEsc false, Escape changes nothing.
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
        // Map.Exit deletes the temp archive, and a fresh Start also deletes one left in the
        // folder.
        EndB001WithTrust(0);
        Assert.True(File.Exists(Path.Combine(dir, "TempArchive.csv")));
        scene.Frame(scene.map.Exit);
        Assert.False(File.Exists(Path.Combine(dir, "TempArchive.csv")));

        File.WriteAllText(Path.Combine(dir, "TempArchive.csv"), "n02,b001,a00,0.00,0.00,x\n");
        Start();
        Assert.False(File.Exists(Path.Combine(dir, "TempArchive.csv")));
    }
}
