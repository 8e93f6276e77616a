// The scene as host/ builds it, in a save folder of its own, with the player's clicks and the frames that pass.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)] // the engine's state is static

/// <summary>
/// The constructor builds the scene through Start, and Dispose deletes the test's folder
/// afterwards.
/// </summary>
public abstract class SceneTest : IDisposable
{
    /// <summary>
    /// A temp folder per instance, used as persistentDataPath, keeps one test's saved CSVs out of
    /// another's.
    /// </summary>
    protected readonly string dir = Directory.CreateTempSubdirectory("dialogue").FullName;
    protected MainScene scene;
    protected DialogueSystem dialogue => scene.dialogue;

    protected SceneTest() => Start();

    public void Dispose() => Directory.Delete(dir, true);

    /// <summary>
    /// Calling Start again mid-test rebuilds the scene on the same folder, which stands for a
    /// restart; a null csv means the bundled Dialogue.csv.
    /// </summary>
    protected void Start(string csv = null) =>
        scene = new MainScene(csv ?? Path.Combine(AppContext.BaseDirectory, "Dialogue.csv"), dir);

    protected void Talk(string myId) => scene.Frame(() => dialogue.OnClickObjectA(myId));
    /// <summary>
    /// The assertion fails the test if the main button is hidden.
    /// </summary>
    protected void Next() { scene.Wait(1); Assert.True(scene.Click(dialogue.MainButton)); } // once the line is typed out
    protected void Choose(int n) => Assert.True(scene.Click(new[] { dialogue.SelectBtn1, dialogue.SelectBtn2, dialogue.SelectBtn3 }[n - 1]));
    /// <summary>
    /// Two Next clicks after b000 reach its third row, where the answers show.
    /// </summary>
    protected void ToAnswers() { Talk("b000"); Next(); Next(); }
    protected static bool Shown(Button button) => button.gameObject.activeInHierarchy;
    protected string Saved(string file) => File.ReadAllText(Path.Combine(dir, file));

    /// <summary>
    /// A hidden answer prints as -, so "a|-|c" means answer 2 is hidden.
    /// </summary>
    protected string Answers() => string.Join("|", new[] { (button: dialogue.SelectBtn1, text: dialogue.Select1_Text),
        (button: dialogue.SelectBtn2, text: dialogue.Select2_Text), (button: dialogue.SelectBtn3, text: dialogue.Select3_Text) }
        .Select(answer => Shown(answer.button) ? answer.text.text : "-"));

    /// <summary>
    /// Trust is set after the talk frame and before the two clicks that end b001 and write
    /// TempArchive.csv.
    /// </summary>
    protected void EndB001WithTrust(float trust)
    {
        Talk("b001");
        scene.Frame(() => dialogue.SetTrustValue(trust));
        Next();
        Next();
    }

    protected void RightClickSlot(int slot)
    {
        // The right button is set before the frame that runs the handler.
        Input.mouseButtonDown = 1;
        scene.Frame(() => dialogue.OnRightClickSaveSlot(slot));
    }
}
