// The rules and error paths under those: bad input, the value floor, the doubt endings, the locks and the save slots.
using System.IO;
using Xunit;

/// <summary>
/// Each test again gets a fresh scene and save folder from SceneTest.
/// </summary>
public class RuleTests : SceneTest
{
    [Fact]
    public void TalkWithEmptyOrUnknownMyId()
    {
        Talk("b000");
        // An empty id leaves the open dialogue as it was, while an id with no rows closes it.
        Talk("");
        Assert.True(dialogue.DialoguePanel.activeSelf);
        Talk("b999");
        Assert.False(dialogue.DialoguePanel.activeSelf);
    }

    [Fact]
    public void DialogueRowWithTooFewColumnsIsSkipped()
    {
        // The header comes from the bundled Dialogue.csv; the first row is one column short of the
        // second, so only the full row's name appears.
        string csv = Path.Combine(dir, "Short.csv");
        File.WriteAllLines(csv, new[] { File.ReadAllLines(Path.Combine(System.AppContext.BaseDirectory, "Dialogue.csv"))[0],
            "b000,n01,短行,,城门守卫,0,a00,,d001,少了一列,d002,,,,,,,,",
            "b000,n01,艾拉,,城门守卫,0,a00,,d001,整行,d002,,,,,,,,," });
        Start(csv);
        Talk("b000");
        Assert.Equal("艾拉", dialogue.TMP_Name.text);
    }

    [Fact]
    public void ValuesKeptAtZeroOrMoreOnlyWhileIsValueMin0()
    {
        // Answer 3 leaves trust at 0 and adds two doubt. With isValueMin0 on, a doubt of -1
        // becomes 0; once it is off, trust keeps -2.
        ToAnswers();
        Choose(3);
        Assert.Equal(0, dialogue.TrustValue);
        Assert.Equal(2, dialogue.DoubtValue);
        scene.Frame(() => dialogue.SetDoubtValue(-1));
        Assert.Equal(0, dialogue.DoubtValue);
        dialogue.isValueMin0 = false;
        scene.Frame(() => dialogue.SetTrustValue(-2));
        Assert.Equal(-2, dialogue.TrustValue);
    }

    [Fact]
    public void SelectButtonCallTakesOnlyOneToThree()
    {
        ToAnswers();
        // Indexes 0 and 4 change nothing, while 3 acts as a click on the third button.
        scene.Frame(() => { dialogue.OnSelectButtonClick(0); dialogue.OnSelectButtonClick(4); });
        Assert.Equal("我迷路了。|-|与你无关。", Answers());
        Assert.Equal(0, dialogue.DoubtValue);
        scene.Frame(() => dialogue.OnSelectButtonClick(3));
        Assert.Equal(2, dialogue.DoubtValue);
        Assert.Equal("-|-|-", Answers());
        Assert.True(Shown(dialogue.MainButton));
        scene.Wait(1);
        Assert.Equal("哼，快走。", dialogue.TMP_Content.text);
    }

    [Fact]
    public void DoubtEndingOnMainButtonAndOnTheChosenAnswer()
    {
        ToAnswers();
        Choose(1);
        scene.Wait(2);
        // Doubt 3 set just before a main-button click ends on one line. Answer 3 from doubt 1
        // reaches the limit and ends on another, resetting doubt both times.
        scene.Frame(() => { dialogue.SetDoubtValue(3); dialogue.MainButton.onClick.Invoke(); });
        Assert.False(dialogue.DialoguePanel.activeSelf);
        Assert.Equal("又迷路？你分明是奸细！", dialogue.TMP_Content.text);
        Assert.Equal(0, dialogue.DoubtValue);

        ToAnswers();
        scene.Frame(() => dialogue.SetDoubtValue(1));
        Choose(3);
        Assert.False(dialogue.DialoguePanel.activeSelf);
        Assert.Equal("无礼之徒，滚出去！", dialogue.TMP_Content.text);
        Assert.Equal(0, dialogue.DoubtValue);
    }

    [Fact]
    public void UpdateLockedStatusCallUnlocks()
    {
        // true writes 1 and unlocks answer 2; false writes 0 to the same row.
        scene.Frame(() => dialogue.UpdateLockedStatus("lock01", true));
        Assert.Contains("lock01,SHOWTEXT,1", Saved("Locked.csv"));
        ToAnswers();
        Assert.Equal("我迷路了。|SHOWTEXT|与你无关。", Answers());
        scene.Frame(() => dialogue.UpdateLockedStatus("lock01", false));
        Assert.Contains("lock01,SHOWTEXT,0", Saved("Locked.csv"));
    }

    [Fact]
    public void SaveUpdatesItsMatchingRow()
    {
        // The second save replaces the matching row rather than adding one, taking its trust to 3
        // and its slot to 0.
        EndB001WithTrust(2);
        RightClickSlot(1);
        scene.Click(dialogue.saveButton);
        EndB001WithTrust(3);
        RightClickSlot(0);
        scene.Click(dialogue.saveButton);
        Assert.Equal(new[] { "NameId,MyId,MaskId,Love,Doubt,SaveSlot", "n02,b001,a00,3.00,0.00,0" }, File.ReadAllLines(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void SaveWritesNothingWhenRefusedCancelledOrEmpty()
    {
        // With nothing to save, the panel still opens and takes the click. A later right-click
        // call, slot 2, cancel and a bare OnSaveConfirm all leave Archive.csv unwritten.
        RightClickSlot(0);
        Assert.True(scene.Click(dialogue.saveButton));
        scene.Frame(() => dialogue.OnRightClickSaveSlot(0));
        Assert.False(dialogue.saveOptionPanel.activeSelf);
        EndB001WithTrust(2);
        RightClickSlot(2);
        Assert.False(dialogue.saveOptionPanel.activeSelf);
        RightClickSlot(0);
        Assert.True(scene.Click(dialogue.cancelButton));
        Assert.False(dialogue.saveOptionPanel.activeSelf);
        scene.Frame(dialogue.OnSaveConfirm);
        Assert.False(File.Exists(Path.Combine(dir, "Archive.csv")));
    }

    [Fact]
    public void LoadSlotTakesOnlyZeroOrOne()
    {
        // Slot 2 opens nothing; with no Archive.csv in the folder, slot 1 still opens a
        // conversation.
        scene.Frame(() => dialogue.OnLeftClickSaveSlot(2));
        Assert.False(dialogue.DialoguePanel.activeSelf);
        scene.Frame(() => dialogue.OnLeftClickSaveSlot(1));
        scene.Wait(2);
        Assert.Equal("客官，要住店吗？", dialogue.TMP_Content.text);
    }
}
