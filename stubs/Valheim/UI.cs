// Stand-in for the game's UI: the console and chat terminals with their commands, the windows
// that can be opened and closed, and the start screen's connection-failed panel.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class Terminal : MonoBehaviour
{
    public static readonly Dictionary<string, ConsoleCommand> commands = new();
    private static bool m_terminalInitialized;

    public readonly List<string> m_chatBuffer = new();

    public delegate object ConsoleEventFailable(ConsoleEventArgs args);

    public class ConsoleEventArgs
    {
        public ConsoleEventArgs(string line, Terminal context)
        {
            Args = line.Split(' ');
            Context = context;
        }

        public string[] Args;
        public Terminal Context;
    }

    public class ConsoleCommand
    {
        private readonly ConsoleEventFailable m_action;

        public ConsoleCommand(string command, string description, ConsoleEventFailable action)
        {
            m_action = action;
            commands[command.ToLower()] = this;
        }

        public object RunAction(ConsoleEventArgs args) => m_action(args);
    }

    protected virtual void Awake() => InitTerminal();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static void InitTerminal()
    {
        // Only sets the flag in this stub, so the command table holds just the commands that other
        // code creates. The game's InitTerminal also registers its built-in console commands.
        if (m_terminalInitialized) return;
        m_terminalInitialized = true;
    }

    public void AddString(string text) => m_chatBuffer.Add(text);

    public void TryRunCommand(string text)
    {
        ConsoleEventArgs args = new(text.Trim(), this);
        if (commands.TryGetValue(args.Args[0].ToLower(), out ConsoleCommand command)) command.RunAction(args);
        else AddString("Unknown command " + args.Args[0]);
    }
}

public class Console : Terminal
{
    public static Console instance;
    public bool m_visible;

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Chat : Terminal
{
    public static Chat instance;
    public bool m_focused;

    protected override void Awake()
    {
        instance = this;
        base.Awake();
    }

    public bool HasFocus() => m_focused;
}

/// <summary>A window that the player opens and closes.</summary>
public class Window<T> : MonoBehaviour where T : Window<T>
{
    public static T instance;
    public bool m_visible;

    private void Awake() => instance = (T)this;

    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class InventoryGui : Window<InventoryGui>
{
}

public class Menu : Window<Menu>
{
}

public class TextInput : Window<TextInput>
{
}

public class StoreGui : Window<StoreGui>
{
}

public class Minimap : MonoBehaviour
{
    public static Minimap instance;
    public bool m_largeMapOpen;

    private void Awake() => instance = this;

    public static bool IsOpen() => instance != null && instance.m_largeMapOpen;
}

public class FejdStartup : MonoBehaviour
{
    public GameObject m_connectionFailedPanel;
    public TMP_Text m_connectionFailedError;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ShowConnectError()
    {
        m_connectionFailedPanel.SetActive(true);
        m_connectionFailedError.text = ZNet.m_connectionStatus switch
        {
            ZNet.ConnectionStatus.ErrorVersion => "Incompatible version",
            ZNet.ConnectionStatus.ErrorDisconnected => "Disconnected",
            _ => "Failed to connect"
        };
    }
}
