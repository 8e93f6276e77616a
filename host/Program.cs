// The start: plays Unity's part for the game's scripts. It builds the main scene, then turns each typed command
// into the clicks and key presses a player makes, runs the frames and prints what the player would see.
using System;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

public static class Program
{
    /// <summary>
    /// Usage text, printed at start and again for any unknown first word; each entry matches a case
    /// in the switch below.
    /// </summary>
    private const string Commands = "commands: talk MyId | next | choose N | save | cancel | slot N [right] | mask ID | esc | wait S | call METHOD ARG... | quit";

    public static void Main(string[] args)
    {
        // An optional first argument is the dialogue CSV path; without it, Dialogue.csv beside the
        // executable is used. Saves go to a save folder relative to the working directory.
        string csv = args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "Dialogue.csv");
        // Building the scene already runs Awake and Start, so the first Show prints the state
        // after startup.
        var scene = new MainScene(csv, "save");
        var dialogue = scene.dialogue;
        bool quit = false;
        // Anything that calls Application.Quit during a frame raises quitting and ends the loop;
        // the flag is checked before each read and before each Show.
        Application.quitting += () => quit = true;
        Console.WriteLine(Commands);
        Show(scene);

        string line;
        // ReadLine returns null when input runs out, for example at the end of piped commands,
        // which also ends the loop.
        while (!quit && (line = Console.ReadLine()) != null)
        {
            // RemoveEmptyEntries lets runs of spaces separate words; a blank line yields no words
            // and is skipped without echo or Show.
            string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0) continue;
            Console.WriteLine("> " + line);
            try
            {
                switch (words[0])
                {
                    // A bare talk passes an empty id rather than failing.
                    case "talk": scene.Frame(() => dialogue.OnClickObjectA(words.Length > 1 ? words[1] : "")); break;
                    case "next": Click(scene, dialogue.MainButton); break;
                    // N from 1 to 3 picks a select button; any other number, a non-number or a
                    // missing N throws, and the catch below reports it.
                    case "choose": Click(scene, new[] { dialogue.SelectBtn1, dialogue.SelectBtn2, dialogue.SelectBtn3 }[int.Parse(words[1]) - 1]); break;
                    case "save": Click(scene, dialogue.saveButton); break;
                    case "cancel": Click(scene, dialogue.cancelButton); break;
                    // The guarded case has to come before the plain slot case, which matches every
                    // slot command. Button 1 is set as pressed before the frame runs the
                    // right-click handler.
                    case "slot" when words.Length > 2 && words[2] == "right":
                        Input.mouseButtonDown = 1;
                        scene.Frame(() => dialogue.OnRightClickSaveSlot(int.Parse(words[1])));
                        break;
                    case "slot":
                        // Button 0 is the left button; a third word other than right also lands
                        // here.
                        Input.mouseButtonDown = 0;
                        scene.Frame(() => dialogue.OnLeftClickSaveSlot(int.Parse(words[1])));
                        break;
                    case "mask":
                        // Masks are found by maskId, and the scene builds only a00 and a01; a
                        // missing ID word throws.
                        var mask = scene.masks.FirstOrDefault(m => m.maskId == words[1]);
                        if (mask == null) Console.WriteLine($"no mask {words[1]}");
                        else scene.Frame(mask.Pass);
                        break;
                    // Escape is set as the key down before an empty frame, for scripts that read
                    // Input during it.
                    case "esc": Input.keyDown = KeyCode.Escape; scene.Frame(); break;
                    // wait S runs ceil(S / FrameTime) frames, so wait 1 is 64 frames.
                    case "wait": scene.Wait(float.Parse(words[1])); break;
                    case "call": scene.Frame(() => Call(scene, words[1], words.Skip(2).ToArray())); break;
                    // Quit raises quitting and sets the flag, so no Show follows.
                    case "quit": Application.Quit(); break;
                    // continue skips Show, since nothing has run.
                    default: Console.WriteLine(Commands); continue;
                }
            }
            catch (Exception ex)
            {
                // Errors thrown inside a method called through reflection arrive wrapped, so the
                // inner message is printed; other errors print their own.
                Console.WriteLine($"error: {(ex.InnerException ?? ex).Message}");
            }
            if (!quit) Show(scene);
        }
        // When input simply ends, Quit is still raised so quitting handlers run before exit.
        if (!quit) Application.Quit();
    }

    private static void Click(MainScene scene, Button button)
    {
        if (!scene.Click(button)) Console.WriteLine($"{button.name} is hidden: nothing happens");
    }

    // A scene's event binding: a public method of the DialogueSystem or the Map, by name, its arguments converted.
    private static void Call(MainScene scene, string methodName, string[] args)
    {
        // The dialogue system is searched before the map, so a name both declare resolves to the
        // dialogue system's method.
        foreach (MonoBehaviour target in new MonoBehaviour[] { scene.dialogue, scene.map })
        {
            // GetMethod by name alone throws when the type has overloads of that name; the catch
            // in Main prints it.
            var method = target.GetType().GetMethod(methodName);
            if (method == null) continue;
            var parameters = method.GetParameters();
            // Arguments go through Convert.ChangeType in order, for example "1.5" to a float
            // parameter. Missing trailing ones take the parameter's default; one with no default
            // gets DBNull.Value, which Invoke rejects. Extra words are ignored.
            method.Invoke(target, parameters.Select((p, i) => i < args.Length
                ? Convert.ChangeType(args[i], p.ParameterType) : p.DefaultValue).ToArray());
            return;
        }
        Console.WriteLine($"no public method {methodName}");
    }

    private static void Show(MainScene scene)
    {
        var dialogue = scene.dialogue;
        // activeSelf reads only the panel's own flag, not its parents'.
        if (dialogue.DialoguePanel.activeSelf)
            Console.WriteLine($"[dialogue] {dialogue.TMP_Name.text} ({dialogue.TMP_Title.text}) " +
                $"sprite {dialogue.TargetImage.sprite?.name}: {dialogue.TMP_Content.text}");
        else
            Console.WriteLine("[dialogue closed]");
        Console.WriteLine($"  {dialogue.TMP_Doubt.text}  {dialogue.TMP_Timer.text}");
        var buttons = new[] { (button: dialogue.MainButton, label: "main"), (button: dialogue.SelectBtn1, label: "1: " + dialogue.Select1_Text.text),
            (button: dialogue.SelectBtn2, label: "2: " + dialogue.Select2_Text.text), (button: dialogue.SelectBtn3, label: "3: " + dialogue.Select3_Text.text) };
        // Only buttons active in the hierarchy are listed, which is the same test MainScene.Click
        // applies, so every listed button takes next or choose.
        Console.WriteLine("  buttons: " + string.Join(" | ", buttons.Where(entry => entry.button.gameObject.activeInHierarchy).Select(entry => entry.label)));
        if (dialogue.saveOptionPanel.activeSelf) Console.WriteLine("  [save panel] save | cancel");
        Console.WriteLine("  scenes: " + string.Join(", ", MainScene.LoadedScenes()));
    }
}
