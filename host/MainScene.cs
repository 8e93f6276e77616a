// The main scene as the Unity inspector would set it up, built in code (no Unity scene file is written):
// the objects, their components and every public field, then Awake and Start as Unity calls them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class MainScene
{
    public const float FrameTime = 1f / 64; // game time of one frame

    public readonly DialogueSystem dialogue;
    public readonly Map map;
    public readonly List<MaskIdPass> masks = new List<MaskIdPass>();

    public MainScene(string dialogueCsvPath, string persistentDataPath)
    {
        EngineLoop.behaviours.Clear();
        SceneManager.LoadScene("Main");
        Application.streamingAssetsPath = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        Application.persistentDataPath = Path.GetFullPath(persistentDataPath);
        Directory.CreateDirectory(persistentDataPath);

        var canvas = new GameObject("Canvas");
        dialogue = canvas.AddComponent<DialogueSystem>();
        var panel = new GameObject("DialoguePanel", canvas);
        dialogue.DialoguePanel = panel;
        dialogue.TMP_Name = Add<TextMeshProUGUI>("Name", panel);
        dialogue.TMP_Title = Add<TextMeshProUGUI>("Title", panel);
        dialogue.TMP_Content = Add<TextMeshProUGUI>("Content", panel);
        dialogue.TMP_Doubt = Add<TextMeshProUGUI>("Doubt", panel);
        dialogue.TMP_Timer = Add<TextMeshProUGUI>("Timer", panel);
        dialogue.TargetImage = Add<Image>("TargetImage", panel);
        dialogue.MainButton = Add<Button>("MainButton", panel);
        dialogue.SelectBtn1 = Add<Button>("SelectBtn1", panel);
        dialogue.SelectBtn2 = Add<Button>("SelectBtn2", panel);
        dialogue.SelectBtn3 = Add<Button>("SelectBtn3", panel);
        dialogue.Select1_Text = Add<TextMeshProUGUI>("Text", dialogue.SelectBtn1.gameObject);
        dialogue.Select2_Text = Add<TextMeshProUGUI>("Text", dialogue.SelectBtn2.gameObject);
        dialogue.Select3_Text = Add<TextMeshProUGUI>("Text", dialogue.SelectBtn3.gameObject);
        dialogue.saveOptionPanel = new GameObject("SaveOptionPanel", canvas);
        dialogue.saveButton = Add<Button>("SaveButton", dialogue.saveOptionPanel);
        dialogue.cancelButton = Add<Button>("CancelButton", dialogue.saveOptionPanel);
        dialogue.dialogueCsvText = new TextAsset(File.ReadAllText(dialogueCsvPath));
        dialogue.SpriteList = new List<Sprite> { new Sprite { name = "sprite0" }, new Sprite { name = "sprite1" } };
        dialogue.AudioSource = canvas.AddComponent<AudioSource>();
        dialogue.audioClip = new AudioClip { name = "type" };

        map = new GameObject("Map").AddComponent<Map>();
        map.canEsc = true;
        foreach (var maskId in new[] { "a00", "a01" })
        {
            var mask = new GameObject("Mask " + maskId).AddComponent<MaskIdPass>();
            mask.maskId = maskId;
            mask.dialogueSystem = dialogue;
            masks.Add(mask);
        }

        EngineLoop.Send("Awake");
        EngineLoop.Send("Start");
    }

    private static T Add<T>(string name, GameObject parent) where T : Component, new()
    {
        return new GameObject(name, parent).AddComponent<T>();
    }

    // One frame, with the clicks and key presses that happen in it.
    public void Frame(Action events = null) => EngineLoop.Frame(FrameTime, events);

    // Lets the given game time pass, frame by frame.
    public void Wait(float seconds)
    {
        for (int i = 0; i < Math.Ceiling(seconds / FrameTime); i++) Frame();
    }

    // The names of the loaded scenes, in load order.
    public static string[] LoadedScenes() =>
        Enumerable.Range(0, SceneManager.sceneCount).Select(i => SceneManager.GetSceneAt(i).name).ToArray();

    // A player's click: only a button that is shown takes it.
    public bool Click(Button button)
    {
        if (!button.gameObject.activeInHierarchy) return false;
        Frame(button.onClick.Invoke);
        return true;
    }
}
