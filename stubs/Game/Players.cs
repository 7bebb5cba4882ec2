// Stand-in for Stick Fight's players (not the game's code): ControllerHandler joins pads and the keyboard, Controller/CharacterActions per fighter.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using InControl;
using LevelEditor;
using UnityEngine;

public enum InputType { Keyboard, Controller, AI }

public class CharacterActions : PlayerActionSet
{
    public PlayerAction Jump, PunchOrFire, Block, Throw;
    public InputType InputType;

    public CharacterActions()
    {
        Jump = CreatePlayerAction("Jump");
        PunchOrFire = CreatePlayerAction("PunchOrFire");
        Block = CreatePlayerAction("Block");
        Throw = CreatePlayerAction("Throw");
    }

    // The game's pad layout.
    public static CharacterActions CreateWithControllerBindings()
    {
        CharacterActions a = new CharacterActions { InputType = InputType.Controller };
        a.Jump.AddDefaultBinding(InputControlType.Action1);
        a.Jump.AddDefaultBinding(InputControlType.LeftBumper);
        a.PunchOrFire.AddDefaultBinding(InputControlType.RightTrigger);
        a.PunchOrFire.AddDefaultBinding(InputControlType.Action3);
        a.Block.AddDefaultBinding(InputControlType.LeftTrigger);
        a.Throw.AddDefaultBinding(InputControlType.Action4);
        return a;
    }

    public static CharacterActions CreateWithKeyboardBindings()
    {
        CharacterActions a = new CharacterActions { InputType = InputType.Keyboard };
        a.Jump.AddDefaultBinding(KeyCode.Space);
        a.Jump.AddDefaultBinding(KeyCode.W);
        a.PunchOrFire.AddDefaultBinding(KeyCode.Mouse0);
        a.Block.AddDefaultBinding(KeyCode.Mouse1);
        a.Throw.AddDefaultBinding(KeyCode.Q);
        return a;
    }
}

public class Controller : MonoBehaviour
{
    public int playerID;
    public CharacterActions PlayerActions;
    public bool isAI;
}

public class CharacterInformation : MonoBehaviour
{
    public bool isDead;
}

public class SetColorWhenDamaged : MonoBehaviour
{
    public Color startColor;
}

// Joins players (pads with Start or A, the keyboard with Space) into slots 0-3 and removes them.
public class ControllerHandler : MonoBehaviour
{
    public static ControllerHandler Instance;
    public List<Controller> players = new List<Controller>();
    public Material[] colors;        // one swatch per slot

    private void Awake()
    {
        Instance = this;
    }

    private void Start()
    {
        // Never taken off again, so a handler from an unloaded scene still hears detaches.
        InputManager.OnDeviceDetached += OnDeviceDetached;
    }

    private void Update()
    {
        foreach (InputDevice d in InputManager.Devices)
        {
            if (InUse(d)) continue;
            if (JoinButtonWasPressedOnDevice(d)) CreatePlayer(d, false);
        }
        if (!PauseManager.isPaused && Input.GetKeyDown(KeyCode.Space) && !KeyboardJoined()) CreatePlayer(null, false);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool JoinButtonWasPressedOnDevice(InputDevice inputDevice)
    {
        return inputDevice.CommandWasPressed || inputDevice.Action1.WasPressed;
    }

    // A pad player for inputDevice, the keyboard player for null (or a bot when isAI).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Controller CreatePlayer(InputDevice inputDevice, bool isAI)
    {
        int id = 0;
        while (id < 4 && SlotTaken(id)) id++;
        if (id >= 4) return null;

        GameObject prefab = ResourcesManager.Instance != null ? ResourcesManager.Instance.CharacterObject : null;
        GameObject go = prefab != null ? Instantiate(prefab) : new GameObject();
        go.name = "Player " + (id + 1);
        go.transform.position = new Vector3(-6f + id * 4f, 0f, 0f);
        go.SetActive(true);
        Controller c = go.GetComponent<Controller>();
        if (c == null) c = go.AddComponent<Controller>();
        if (go.GetComponent<CharacterInformation>() == null) go.AddComponent<CharacterInformation>();

        CharacterActions actions = inputDevice == null && !isAI ? CharacterActions.CreateWithKeyboardBindings() : CharacterActions.CreateWithControllerBindings();
        actions.Device = inputDevice;
        if (isAI) actions.InputType = InputType.AI;
        c.playerID = id;
        c.isAI = isAI;
        c.PlayerActions = actions;

        Color color = colors != null && id < colors.Length && colors[id] != null ? colors[id].color : Color.white;
        foreach (SetColorWhenDamaged part in go.GetComponentsInChildren<SetColorWhenDamaged>(true))
        {
            part.startColor = color;
            SpriteRenderer sr = part.GetComponent<SpriteRenderer>();
            if (sr != null) sr.color = color;
        }

        players.Add(c);
        if (GameManager.inFight && GameManager.Instance != null) GameManager.Instance.playersAlive.Add(c);
        if (id < transform.childCount) transform.GetChild(id).gameObject.SetActive(true);    // the slot's "joined" mark
        return c;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void RemovePlayer(Controller c)
    {
        players.Remove(c);
        if (GameManager.Instance != null) GameManager.Instance.playersAlive.Remove(c);
        transform.GetChild(c.playerID).gameObject.SetActive(false);
        Destroy(c.gameObject);
    }

    private void OnDeviceDetached(InputDevice d)
    {
        for (int i = players.Count - 1; i >= 0; i--)
        {
            Controller c = players[i];
            if (c.PlayerActions != null && c.PlayerActions.Device == d) RemovePlayer(c);
        }
    }

    private bool InUse(InputDevice d)
    {
        foreach (Controller c in players)
            if (c != null && c.PlayerActions != null && c.PlayerActions.Device == d) return true;
        return false;
    }

    private bool KeyboardJoined()
    {
        foreach (Controller c in players)
            if (c != null && c.PlayerActions != null && c.PlayerActions.InputType == InputType.Keyboard) return true;
        return false;
    }

    private bool SlotTaken(int id)
    {
        foreach (Controller c in players)
            if (c != null && c.playerID == id) return true;
        return false;
    }
}
