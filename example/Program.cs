/*
 * Drives the game from lines of text: Start sets an 800x600 screen, the platform and the data
 * path, registers the scenes and loads the menu, and Main then hands each line to Command until
 * input ends or a line reads quit. Most commands set some input, run Engine.Frame a given number
 * of times and then take the input back, so a key, a mouse press or a touch lasts only for that
 * command's frames. click invokes a named button's listeners and runs one frame. show prints the
 * scene, camera, draw counts and active texts, buttons and partly filled images.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Does the engine's part for the game's scripts, with no renderer: an 800x600 screen, the scenes
/// of Scenes, and a frame loop driven by commands on standard input.
/// </summary>
public static class Program
{
    const string Usage = "usage: frames N | click NAME [K] | key KEY N | mouse X Y N | touch X Y N [DX DY] | pause | show | quit";

    public static void Main(string[] args)
    {
        Start(args);
        string line;
        // Input ends at end of stream or at a line that is exactly quit once trimmed; a line such
        // as "quit now" goes to Command and only prints the usage.
        while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
        {
            Command(line);
        }
    }

    /// <summary>--platform NAME (Android by default) and --data DIR, then the scene "menu".</summary>
    public static void Start(string[] args)
    {
        Screen.width = 800;
        Screen.height = 600;
        Application.platform = RuntimePlatform.Android;
        Application.persistentDataPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "block-game");
        // Arguments are read two at a time, so a trailing flag without a value is ignored, and an
        // unknown flag also skips the word after it.
        for (int i = 0; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--platform")
            {
                Application.platform = Enum.Parse<RuntimePlatform>(args[i + 1]);
            }
            else if (args[i] == "--data")
            {
                Application.persistentDataPath = args[i + 1];
            }
        }
        // Scenes must be registered first, because LoadScene looks the name up in Engine's
        // dictionary and runs that builder at once.
        Scenes.Register();
        Engine.LoadScene("menu");
    }

    public static void Command(string line)
    {
        // Runs of spaces collapse; an empty line gives no words, matches no case and prints the
        // usage.
        string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        try
        {
            switch (words.Length > 0 ? words[0] : string.Empty)
            {
                case "frames":
                    Frames(Number(words[1]));
                    return;
                case "click":
                    // A name may hold spaces; a number after it picks the K-th button of that name.
                    bool counted = words.Length > 2 && int.TryParse(words[words.Length - 1], out _);
                    Click(string.Join(" ", words, 1, words.Length - (counted ? 2 : 1)), counted ? Number(words[words.Length - 1]) : 1);
                    return;
                case "key":
                    // The key stays in Input.keys for exactly the N frames of this command.
                    KeyCode key = Enum.Parse<KeyCode>(words[1]);
                    Input.keys.Add(key);
                    Frames(Number(words[2]));
                    Input.keys.Remove(key);
                    return;
                case "mouse":
                    // The left button stays down at this position for N frames and is then
                    // released.
                    Input.mousePosition = new Vector3(Number(words[1]), Number(words[2]), 0);
                    Input.leftMouseButton = true;
                    Frames(Number(words[3]));
                    Input.leftMouseButton = false;
                    return;
                case "touch":
                    // DX and DY come together: a fifth word without a sixth throws
                    // IndexOutOfRangeException and prints the usage; without both, the finger
                    // stays still.
                    Touch(Number(words[1]), Number(words[2]), Number(words[3]), words.Length > 4 ? Number(words[4]) : 0, words.Length > 4 ? Number(words[5]) : 0);
                    return;
                case "pause":
                    Engine.Pause();
                    return;
                case "show":
                    Show();
                    return;
            }
        }
        catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException || e is IndexOutOfRangeException)
        {
        }
        Console.WriteLine(Usage);
    }

    static int Number(string word)
    {
        // Invariant culture parses the same way on any machine; a negative frame count simply runs
        // no frames.
        return int.Parse(word, CultureInfo.InvariantCulture);
    }

    static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            Engine.Frame();
        }
    }

    /// <summary>The K-th active and interactable button of that name, then one frame.</summary>
    static void Click(string name, int k)
    {
        foreach (GameObject gameObject in new List<GameObject>(Engine.sceneObjects))
        {
            Button button = gameObject.GetComponent<Button>();
            // Because of &&, k drops only for a matching, active, interactable button: with k of
            // 2, the first match leaves 1 and the second reaches 0 and is clicked, while a k of 0
            // or less never reaches 0.
            if (gameObject.name == name && gameObject.activeInHierarchy && button != null && button.interactable && --k == 0)
            {
                try
                {
                    // A listener's exception is printed instead of ending the command, and the
                    // frame after it still runs.
                    button.onClick.Invoke();
                }
                catch (Exception e)
                {
                    Console.WriteLine(e);
                }
                Engine.Frame();
                return;
            }
        }
        Console.WriteLine("no active button " + name);
    }

    /// <summary>One finger: Began in the first frame, Ended in the last, moving dx, dy a frame.</summary>
    static void Touch(int x, int y, int frames, int dx, int dy)
    {
        if (frames < 2)
        {
            throw new ArgumentException("a touch lasts two frames at least");
        }
        for (int i = 0; i < frames; i++)
        {
            // For x 100, frames 3, dx 5 and dy 0, the finger sends Began at 100, Moved at 105 and
            // Ended at 110; deltaPosition is zero only in the first frame.
            TouchPhase phase = i == 0 ? TouchPhase.Began : i == frames - 1 ? TouchPhase.Ended : dx == 0 && dy == 0 ? TouchPhase.Stationary : TouchPhase.Moved;
            Input.touches.Clear();
            Input.touches.Add(new Touch { fingerId = 0, phase = phase, position = new Vector2(x + i * dx, y + i * dy), deltaPosition = i == 0 ? Vector2.zero : new Vector2(dx, dy) });
            Engine.Frame();
        }
        Input.touches.Clear();
    }

    static void Show()
    {
        Console.WriteLine("scene " + Engine.sceneName);
        Camera camera = Camera.main;
        if (camera != null)
        {
            Console.WriteLine("camera at " + camera.transform.position + ", angles " + camera.transform.eulerAngles);
        }
        Console.WriteLine("drawn " + Graphics.meshesDrawn + " meshes, " + Graphics.trianglesDrawn + " triangles");
        foreach (GameObject gameObject in Engine.sceneObjects)
        {
            if (!gameObject.activeInHierarchy)
            {
                continue;
            }
            Text text = gameObject.GetComponent<Text>();
            Button button = gameObject.GetComponent<Button>();
            Image image = gameObject.GetComponent<Image>();
            if (text != null)
            {
                Console.WriteLine("text " + PathOf(gameObject) + ": " + text.text);
            }
            if (button != null)
            {
                Console.WriteLine("button " + PathOf(gameObject) + (button.interactable ? string.Empty : " (not interactable)"));
            }
            if (image != null && image.fillAmount < 1f)
            {
                Console.WriteLine("image " + PathOf(gameObject) + ": filled " + image.fillAmount.ToString("0.00", CultureInfo.InvariantCulture));
            }
        }
    }

    static string PathOf(GameObject gameObject)
    {
        Transform parent = gameObject.transform.parent;
        // Parent names are joined root first, as in Canvas/FullInventory/Close.
        return parent == null ? gameObject.name : PathOf(parent.gameObject) + "/" + gameObject.name;
    }
}
