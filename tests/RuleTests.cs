// The rules and error paths under those: bad input, the value floor, the doubt endings, the locks and the save slots.
using System.IO;
using Xunit;

public class RuleTests : SceneTest
{
    [Fact]
    public void TalkWithEmptyOrUnknownMyId()
    {
        Talk("b000");
        Talk("");
        Assert.True(d.DialoguePanel.activeSelf);
        Talk("b999");
        Assert.False(d.DialoguePanel.activeSelf);
    }

    [Fact]
    public void DialogueRowWithTooFewColumnsIsSkipped()
    {
        string csv = Path.Combine(dir, "Short.csv");
        File.WriteAllLines(csv, new[] { File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Dialogue.csv"))[0],
            "b000,n01,短行,,城门守卫,0,a00,,d001,少了一列,d002,,,,,,,,",
            "b000,n01,艾拉,,城门守卫,0,a00,,d001,整行,d002,,,,,,,,," });
        Start(csv);
        Talk("b000");
        Assert.Equal("艾拉", d.TMP_Name.text);
    }

    [Fact]
    public void ValuesKeptAtZeroOrMoreOnlyWhileIsValueMin0()
    {
        ToAnswers();
        Choose(3);
        Assert.Equal(0, d.TrustValue);
        Assert.Equal(2, d.DoubtValue);
        scene.Frame(() => d.SetDoubtValue(-1));
        Assert.Equal(0, d.DoubtValue);
        d.isValueMin0 = false;
        scene.Frame(() => d.SetTrustValue(-2));
        Assert.Equal(-2, d.TrustValue);
    }

    [Fact]
    public void SelectButtonCallTakesOnlyOneToThree()
    {
        ToAnswers();
        scene.Frame(() => { d.OnSelectButtonClick(0); d.OnSelectButtonClick(4); });
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
        Assert.Equal(0, d.DoubtValue);
        scene.Frame(() => d.OnSelectButtonClick(3));
        Assert.Equal(2, d.DoubtValue);
        Assert.Equal("-|-|-", Answers());
        Assert.True(Shown(d.MainButton));
        scene.Wait(1);
        Assert.Equal("哼，快走。", d.TMP_Content.text);
    }

    [Fact]
    public void DoubtEndingOnMainButtonAndOnTheChosenAnswer()
    {
        ToAnswers();
        Choose(1);
        scene.Wait(2);
        scene.Frame(() => { d.SetDoubtValue(3); d.MainButton.onClick.Invoke(); });
        Assert.False(d.DialoguePanel.activeSelf);
        Assert.Equal("又迷路？你分明是奸细！", d.TMP_Content.text);
        Assert.Equal(0, d.DoubtValue);

        ToAnswers();
        scene.Frame(() => d.SetDoubtValue(1));
        Choose(3);
        Assert.False(d.DialoguePanel.activeSelf);
        Assert.Equal("无礼之徒，滚出去！", d.TMP_Content.text);
        Assert.Equal(0, d.DoubtValue);
    }

    [Fact]
    public void UpdateLockedStatusCallUnlocks()
    {
        scene.Frame(() => d.UpdateLockedStatus("lock01", true));
        Assert.Contains("lock01,SHOWTEXT,1", Saved("Locked.csv"));
        ToAnswers();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());
        scene.Frame(() => d.UpdateLockedStatus("lock01", false));
        Assert.Contains("lock01,SHOWTEXT,0", Saved("Locked.csv"));
    }

    [Fact]
    public void SaveUpdatesItsMatchingRow()
    {
        EndB001WithTrust(2);
        RightClickSlot(1);
        scene.Click(d.saveButton);
        EndB001WithTrust(3);
        RightClickSlot(0);
        scene.Click(d.saveButton);
        Assert.Equal(new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot", "n02,b001,a00,3.00,0.00,0" }, File.ReadAllLines(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void SaveWritesNothingWhenRefusedCancelledOrEmpty()
    {
        RightClickSlot(0);
        Assert.True(scene.Click(d.saveButton));
        scene.Frame(() => d.OnRightClickSaveSlot(0));
        Assert.False(d.saveOptionPanel.activeSelf);
        EndB001WithTrust(2);
        RightClickSlot(2);
        Assert.False(d.saveOptionPanel.activeSelf);
        RightClickSlot(0);
        Assert.True(scene.Click(d.cancelButton));
        Assert.False(d.saveOptionPanel.activeSelf);
        scene.Frame(d.OnSaveConfirm);
        Assert.False(File.Exists(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void LoadSlotTakesOnlyZeroOrOne()
    {
        scene.Frame(() => d.OnLeftClickSaveSlot(2));
        Assert.False(d.DialoguePanel.activeSelf);
        scene.Frame(() => d.OnLeftClickSaveSlot(1));
        scene.Wait(2);
        Assert.Equal("客官，要住店吗？", d.TMP_Content.text);
    }
}
