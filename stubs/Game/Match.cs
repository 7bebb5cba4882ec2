// Stand-in for Stick Fight's match state (not the game's code): GameManager rounds, MatchmakingHandler, TimeHandler and the lobby's TreadMill.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using TMPro;
using UnityEngine;

public class GameManager : MonoBehaviour
{
    public static GameManager Instance;
    public static bool stillInMenu = true;
    public static bool inFight;
    public static int FightsEnded;       // host-readable: fights ended by AllButOnePlayersDied
    public List<Controller> playersAlive = new List<Controller>();
    public TextMeshProUGUI winText;

    private void Awake()
    {
        Instance = this;
    }

    // Everyone joined stands up again (a new map when newMap).
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ReviveAllPlayers(bool newMap)
    {
        playersAlive.Clear();
        if (winText != null) winText.text = "";
        ControllerHandler ch = ControllerHandler.Instance;
        if (ch == null) return;
        foreach (Controller c in ch.players)
        {
            if (c == null) continue;
            CharacterInformation info = c.GetComponent<CharacterInformation>();
            if (info != null) info.isDead = false;
            playersAlive.Add(c);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AllButOnePlayersDied()
    {
        inFight = false;
        FightsEnded++;
        Controller winner = null;
        foreach (Controller c in playersAlive)
        {
            CharacterInformation info = c != null ? c.GetComponent<CharacterInformation>() : null;
            if (info != null && !info.isDead) { winner = c; break; }
        }
        if (winText != null) winText.text = winner != null ? "PLAYER " + (winner.playerID + 1) + " WINS" : "DRAW";
    }

    // Host: leave the lobby for the first map.
    public void StartFight()
    {
        stillInMenu = false;
        inFight = true;
        ReviveAllPlayers(true);
    }

    // Host: a fighter dies.
    public void Kill(Controller c)
    {
        if (c == null) return;
        CharacterInformation info = c.GetComponent<CharacterInformation>();
        if (info != null) info.isDead = true;
        playersAlive.Remove(c);
    }

    // Host: the next map starts (a new fight unless in the lobby).
    public void NextMap()
    {
        if (!stillInMenu) inFight = true;
        ReviveAllPlayers(true);
    }

    public void BackToLobby()
    {
        stillInMenu = true;
        inFight = false;
        ReviveAllPlayers(false);
    }
}

public class MatchmakingHandler : MonoBehaviour
{
    public static bool IsNetworkMatch;
}

public class TimeHandler : MonoBehaviour
{
    public static float pauseTime;
}

[System.Serializable]
public class TreadmillPerson
{
    public CharacterInformation info;
    public Rigidbody[] rigs;
}

// Pushes whoever stands on it; the game never takes anyone off.
public class TreadMill : MonoBehaviour
{
    public float speed = 3f;
    private List<TreadmillPerson> treadmillPeople = new List<TreadmillPerson>();

    // Host: someone steps on.
    public void AddPerson(CharacterInformation info)
    {
        treadmillPeople.Add(new TreadmillPerson { info = info, rigs = info.GetComponentsInChildren<Rigidbody>() });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        foreach (TreadmillPerson p in treadmillPeople)
        {
            if (p.info.transform.position.y < transform.position.y - 10f) continue;
            foreach (Rigidbody rig in p.rigs)
                rig.transform.position += Vector3.left * speed * Time.deltaTime;
        }
    }
}
