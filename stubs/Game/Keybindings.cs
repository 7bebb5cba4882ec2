// Stand-in for Stick Fight's KEYBINDINGS page (not the game's code): a button per binding that waits for the next key or mouse button.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class KeybindingButtonHandler : MonoBehaviour
{
    public GameObject KeybindHud;
    public bool WaitingForInput;
    private KeybindingText waitingOn;
    private int startedFrame;
    private static KeyCode[] keys;

    public void StartWaiting(KeybindingText binding)
    {
        if (WaitingForInput) ExitWaitingState();
        waitingOn = binding;
        WaitingForInput = true;
        startedFrame = Time.frameCount;   // the press that started it isn't the new key
        binding.ShowWaiting();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ExitWaitingState()
    {
        WaitingForInput = false;
        if (waitingOn != null) waitingOn.Refresh();
        waitingOn = null;
    }

    public void ResetBindings()
    {
        if (WaitingForInput) ExitWaitingState();
        foreach (KeybindingText t in KeybindHud.GetComponentsInChildren<KeybindingText>(true)) t.ResetKey();
    }

    private void Update()
    {
        if (WaitingForInput && Time.frameCount > startedFrame) GetInput();
    }

    // Mouse buttons first (the game counts nine of them, so 7 and 8 are really JoystickButton0/1), then keys.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void GetInput()
    {
        for (int i = 0; i < 9; i++)
        {
            if (Input.GetKeyDown(KeyCode.Mouse0 + i))
            {
                Take(KeyCode.Mouse0 + i);
                return;
            }
        }
        if (keys == null) keys = Keys();
        foreach (KeyCode k in keys)
        {
            if (Input.GetKeyDown(k))
            {
                Take(k);
                return;
            }
        }
    }

    private void Take(KeyCode key)
    {
        if (waitingOn != null) waitingOn.Key = key;
        ExitWaitingState();
    }

    private static KeyCode[] Keys()
    {
        List<KeyCode> list = new List<KeyCode>();
        foreach (KeyCode k in Enum.GetValues(typeof(KeyCode)))
            if (k > KeyCode.None && k < KeyCode.Mouse0 && k != KeyCode.Escape && !list.Contains(k)) list.Add(k);
        return list.ToArray();
    }
}

// The key shown on a KEYBINDINGS button; a click starts waiting for a new one.
public class KeybindingText : MonoBehaviour
{
    public string Action;
    public bool Alt;
    public KeyCode Key, DefaultKey;
    private TextMeshProUGUI label;

    private void Awake()
    {
        label = GetComponentInChildren<TextMeshProUGUI>(true);
    }

    private void Start()
    {
        Refresh();
    }

    public void Click()
    {
        KeybindingButtonHandler handler = GetComponentInParent<KeybindingButtonHandler>();
        if (handler != null) handler.StartWaiting(this);
    }

    public void ShowWaiting()
    {
        if (label != null) label.text = "...";
    }

    public void Refresh()
    {
        if (label != null) label.text = Key.ToString().ToUpperInvariant();
    }

    public void ResetKey()
    {
        Key = DefaultKey;
        Refresh();
    }
}
