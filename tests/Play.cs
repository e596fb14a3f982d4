using System.Collections.Generic;
using UnityEngine;

/// <summary>Drives the player loop as a player would: frames, keys, mouse aimed through the camera.</summary>
public static class Play
{
    public const float Dt = 0.02f;
    public static readonly List<string> Logs = new List<string>();
    static bool listening;

    /// <summary>Clears the engine and PlayerPrefs and starts recording log messages.</summary>
    public static void Reset()
    {
        Host.Reset();
        PlayerPrefs.DeleteAll();
        Time.timeScale = 1f;
        Random.InitState(1);
        Logs.Clear();
        Debug.unityLogger.logEnabled = true;
        if (!listening) { Application.logMessageReceived += (text, stack, type) => Logs.Add(type + ": " + text); listening = true; }
        System.Console.SetOut(System.IO.TextWriter.Null);
    }

    public static void Frames(int n) { for (int i = 0; i < n; i++) Host.Frame(Dt); }
    public static void Seconds(float s) => Frames((int)System.Math.Ceiling(s / Dt));

    /// <summary>Points the mouse at a world point through the main camera.</summary>
    public static void AimAt(Vector3 world) => Input.SetMousePosition(Camera.main.WorldToScreenPoint(world));

    /// <summary>A mouse button pressed and released within one frame.</summary>
    public static void Click(int button = 0)
    {
        Input.PressMouseButton(button);
        Host.Frame(Dt);
        Input.SetMouseButton(button, false);
    }

    /// <summary>A key pressed and released within one frame.</summary>
    public static void Key(KeyCode key)
    {
        Input.PressKey(key);
        Host.Frame(Dt);
        Input.SetKey(key, false);
    }
}
