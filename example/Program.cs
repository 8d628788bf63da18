using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

//----------------------------------------
//  The start: loads the title scene and runs frames; each line read names a button handler (and its
//  argument), and may name the object it presses first ("LevelButton2: OnClickButton"), delivered to
//  the scene as that button's click; prints the scene changes and the texts on the screen. With no
//  input it plays the title through to the main menu.
//----------------------------------------
public static class Program
{
    /// <summary>
    /// Frames run after the title load and after each click, so scene loads and animations they
    /// start finish before the screen is printed.
    /// </summary>
    const float _settleSeconds = 4.0f;

    /// <summary>
    /// Used when stdin is not redirected or holds only blank lines.
    /// </summary>
    static readonly string[] _defaultInput =
    {
        "OnTouchScreen", "OnClickBlookEffectRed", "OnClickBloodEffectClose", "OnClickExitButton",
    };

    public static int Main(string[] args)
    {
        List<string> lines = new List<string>();
        if (Console.IsInputRedirected)
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
            {
                if (line.Trim().Length > 0)
                {
                    lines.Add(line.Trim());
                }
            }
        }
        return Play(lines.Count == 0 ? _defaultInput : lines);
    }

    // the title, then each line as a click; 0 when the game logged no error
    public static int Play(IEnumerable<string> lines)
    {
        SceneTable.Install();
        Engine.sceneLoaded += scene => Console.WriteLine("== scene " + scene);
        Engine.LoadScene(SceneTable.Title);
        Engine.RunSeconds(_settleSeconds);
        PrintScreen();

        foreach (string line in lines)
        {
            // "Target: Handler args" presses the object named Target only
            int colon = line.IndexOf(':');
            // Without a colon the target is null and colon + 1 is 0, so the whole line is the
            // handler and its arguments.
            string target = colon < 0 ? null : line.Substring(0, colon).Trim();
            string[] parts = line.Substring(colon + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            // A handler part with no words presses nothing and is reported as not taken.
            int count = parts.Length == 0 ? 0 : Engine.ClickNamed(target, parts[0], parts.Skip(1).ToArray());
            Console.WriteLine("> " + line + (count == 0 ? " (nothing took it)" : ""));
            Engine.RunSeconds(_settleSeconds);
            PrintScreen();
            // Lines after a quit request are not played.
            if (Application.quitRequested)
            {
                break;
            }
        }
        return Engine.errors.Count == 0 ? 0 : 1;
    }

    // the screen's stand-in: the texts of the active objects
    static void PrintScreen()
    {
        foreach (Text text in Engine.FindAll<Text>().Where(t => t.enabled && t.text.Length > 0))
        {
            Console.WriteLine("  [" + text.gameObject.name + "] " + text.text);
        }
    }
}
