// One test a job of ../shared/JOBS.md, through the scene as host/ builds it, driven as the player or a scene's binding drives it.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the engine's state is static

public class JobTests : IDisposable
{
    protected readonly string dir = Directory.CreateTempSubdirectory("dialogue").FullName;
    protected MainScene scene;
    protected DialogueSystem d => scene.dialogue;

    public JobTests() => Start();

    public void Dispose() => Directory.Delete(dir, true);

    protected void Start(string csv = null) =>
        scene = new MainScene(csv ?? Path.Combine(AppContext.BaseDirectory, "Dialogue.csv"), dir);

    protected void Talk(string myId) => scene.Frame(() => d.OnClickObjectA(myId));
    protected void Next() => Assert.True(scene.Click(d.MainButton));
    protected void Choose(int n) => Assert.True(scene.Click(new[] { d.SelectBtn1, d.SelectBtn2, d.SelectBtn3 }[n - 1]));
    protected void ToAnswers() { Talk("b000"); Next(); Next(); }
    protected static bool Shown(Button button) => button.gameObject.activeInHierarchy;
    protected string Saved(string file) => File.ReadAllText(Path.Combine(dir, file));
    protected string[] Scenes() => Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray();

    protected string Shown3() => string.Join("|", new[] { (d.SelectBtn1, d.Select1_Text), (d.SelectBtn2, d.Select2_Text), (d.SelectBtn3, d.Select3_Text) }
        .Select(b => Shown(b.Item1) ? b.Item2.text : "-"));

    [Fact]
    public void Job01_TalkOpensFirstRowTypedOut()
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
    public void Job04_UnlockedAnswerShowsAndHolds()
    {
        ToAnswers();
        Assert.False(Shown(d.SelectBtn2));
        Choose(1);
        scene.Wait(11);
        Assert.Equal(1, d.DoubtValue);
        Assert.Contains("lock01,SHOWTEXT,1", Saved("Locked.csv"));
        Next();
        Next();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Shown3());

        Start();
        ToAnswers();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Shown3());
    }

    [Fact]
    public void Job06_DoubtEndingClosesAndClearsDoubt()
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
}
