// Stand-in for the game's own classes that the plug-in uses: log, console, player, camera, sign, HUD and text dialog.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public static class ZLog
{
    public static void Log(object o) { Console.WriteLine(o); }
    public static void LogWarning(object o) { Console.WriteLine("Warning: " + o); }
    public static void LogError(object o) { Console.WriteLine("Error: " + o); }
}

public static class Terminal
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new Dictionary<string, ConsoleCommand>();

    public delegate void ConsoleEvent(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public string[] Args;
    }

    public class ConsoleCommand
    {
        internal readonly ConsoleEvent Action;

        public ConsoleCommand(string command, string description, ConsoleEvent action)
        {
            Action = action;
            commands[command] = this;
        }
    }

    // Runs a line typed into the console: the command's name first, then its arguments.
    public static void RunLine(string line)
    {
        string[] args = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (args.Length == 0) return;
        if (commands.TryGetValue(args[0], out ConsoleCommand command)) command.Action(new ConsoleEventArgs { Args = args });
        else ZLog.Log("Unknown command: " + args[0]);
    }
}

public class Player : MonoBehaviour
{
    // Signs stand on this layer.
    public const int PieceLayer = 10;

    public static Player m_localPlayer;

#pragma warning disable CS0414 // read by reflection
    LayerMask m_removeRayMask = 1 << PieceLayer;
#pragma warning restore CS0414

    void Awake() { m_localPlayer = this; }
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    void Awake() { instance = this; }
}

public class Sign : MonoBehaviour
{
    string m_text = "";

    public void SetText(string text) { m_text = text; }
    public string GetText() { return m_text; }
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { Center }

    public static MessageHud instance;

    void Awake() { instance = this; }

    public void ShowMessage(MessageType type, string text) { Console.WriteLine("HUD: " + text); }
}

// The text dialog that signs and other prompts share; it builds its own plain panel.
public class TextInput : MonoBehaviour
{
    public static TextInput instance;

    public GameObject m_panel;
    public TMP_Text m_topic;
    public TMP_InputField m_inputField;
    Sign m_queuedSign;

    void Awake()
    {
        instance = this;
        m_panel = new GameObject("panel", typeof(RectTransform));
        m_panel.transform.SetParent(transform, false);
        var bg = new GameObject("bg", typeof(RectTransform), typeof(Image));
        bg.transform.SetParent(m_panel.transform, false);
        bg.GetComponent<RectTransform>().sizeDelta = new Vector2(520f, 160f);
        m_topic = new GameObject("topic", typeof(RectTransform), typeof(TMP_Text)).GetComponent<TMP_Text>();
        m_topic.transform.SetParent(bg.transform, false);
        m_inputField = new GameObject("field", typeof(RectTransform), typeof(TMP_InputField)).GetComponent<TMP_InputField>();
        m_inputField.transform.SetParent(bg.transform, false);
        m_panel.SetActive(false);
    }

    // Opens the dialog with a text: for a sign, or, with no sign, for another prompt.
    public void RequestText(Sign sign, string topic, string text)
    {
        m_queuedSign = sign;
        Show(topic, text);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    void Show(string topic, string text)
    {
        m_topic.text = topic;
        m_inputField.text = text;
        m_panel.SetActive(true);
    }

    // Enter hands on to OnInput, as the field's own submit does, so both run on one confirm.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEnter() { OnInput(); }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnInput() { Submit(); }

    void Submit()
    {
        if (m_queuedSign) m_queuedSign.SetText(m_inputField.text);
        m_queuedSign = null;
        m_panel.SetActive(false);
    }
}
