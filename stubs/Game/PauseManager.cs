// Stand-in for Stick Fight's PauseManager (not the game's code): the pause menu's pages and the keyboard/pad input that drives them.
using System.Runtime.CompilerServices;
using InControl;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.PostProcessing;
using UnityEngine.UI;

public class PauseManager : MonoBehaviour
{
    public GameObject pauseMenu, optionsMenu, gameOptionsMenu, keybindingMenu;
    public CodeStateAnimation pauseAnim, optionsAnim, gameSettingsAnim, keybindingAnim;
    private CodeStateAnimation mapAnim, weaponAnim;
    private PostProcessingBehaviour post;
    public PostProcessingProfile standard, blur;
    public bool isInOptionsMenu, isInKeybindingMenu;
    public float sinceTransition;
    public static bool isPaused, usedKeyboard;

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Start()
    {
        isPaused = false;
        foreach (CodeStateAnimation a in Pages()) if (a != null) a.state1 = true;
        if (post != null) post.profile = standard;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        sinceTransition += Time.unscaledDeltaTime;
        CheckControllerInput();
        CheckKeyboardInput();
    }

    // Start on any pad pauses or resumes; B (or Start) backs out of a sub page first.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckControllerInput()
    {
        foreach (InputDevice d in InputManager.Devices)
        {
            bool back = d.CommandWasPressed || d.Action2.WasPressed;
            if (back && isPaused && !mapAnim.state1) { usedKeyboard = false; CloseMapSelect(); continue; }
            if (back && isPaused && !weaponAnim.state1) { usedKeyboard = false; CloseWeaponSelect(); continue; }
            if (back && isPaused && (isInOptionsMenu || isInKeybindingMenu)) { usedKeyboard = false; BackToPause(); continue; }
            if (d.CommandWasPressed)
            {
                usedKeyboard = false;
                if (!isPaused)
                {
                    Pause();
                    if (!MatchmakingHandler.IsNetworkMatch) TimeHandler.pauseTime = 0f;
                }
                else Resume();
            }
            else if (d.Action2.WasPressed && isPaused)
            {
                usedKeyboard = false;
                Resume();
            }
        }
    }

    // Escape pauses, backs out or resumes; while paused the arrows move the selection and Enter/Space submit.
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void CheckKeyboardInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            usedKeyboard = true;
            if (!isPaused)
            {
                Pause();
                if (!MatchmakingHandler.IsNetworkMatch) TimeHandler.pauseTime = 0f;
            }
            else if (!mapAnim.state1) CloseMapSelect();
            else if (!weaponAnim.state1) CloseWeaponSelect();
            else if (isInOptionsMenu || isInKeybindingMenu) BackToPause();
            else Resume();
            return;
        }
        if (!isPaused) return;
        KeybindingButtonHandler kb = keybindingMenu != null ? keybindingMenu.GetComponent<KeybindingButtonHandler>() : null;
        if (kb != null && kb.WaitingForInput) return;
        EventSystem es = EventSystem.current;
        if (es == null) return;

        MoveDirection dir = MoveDirection.None;
        if (Input.GetKeyDown(KeyCode.UpArrow)) dir = MoveDirection.Up;
        else if (Input.GetKeyDown(KeyCode.DownArrow)) dir = MoveDirection.Down;
        else if (Input.GetKeyDown(KeyCode.LeftArrow)) dir = MoveDirection.Left;
        else if (Input.GetKeyDown(KeyCode.RightArrow)) dir = MoveDirection.Right;
        GameObject selected = es.currentSelectedGameObject;
        if (dir != MoveDirection.None)
        {
            usedKeyboard = true;
            if (selected == null) Select(CurrentPage());
            else ExecuteEvents.Execute(selected, new AxisEventData(es) { moveDir = dir }, ExecuteEvents.moveHandler);
        }
        if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter) || Input.GetKeyDown(KeyCode.Space))
        {
            usedKeyboard = true;
            if (selected != null) ExecuteEvents.Execute(selected, new BaseEventData(es), ExecuteEvents.submitHandler);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Pause()
    {
        isPaused = true;
        sinceTransition = 0f;
        pauseAnim.state1 = false;
        if (post != null) post.profile = blur;
        Select(pauseMenu);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Resume()
    {
        isPaused = false;
        isInOptionsMenu = isInKeybindingMenu = false;
        sinceTransition = 0f;
        StopWaiting();
        foreach (CodeStateAnimation a in Pages()) if (a != null) a.state1 = true;
        pauseAnim.state1 = true;
        if (post != null) post.profile = standard;
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(null);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Options()
    {
        isInOptionsMenu = true;
        Open(optionsAnim);
        Select(optionsMenu);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GameSettings()
    {
        isInOptionsMenu = true;
        Open(gameSettingsAnim);
        Select(gameOptionsMenu);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Keybindings()
    {
        isInKeybindingMenu = true;
        Open(keybindingAnim);
        Select(keybindingMenu);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void BackToPause()
    {
        StopWaiting();
        foreach (CodeStateAnimation a in Pages()) if (a != null) a.state1 = true;
        pauseAnim.state1 = false;
        isInOptionsMenu = isInKeybindingMenu = false;
        sinceTransition = 0f;
        Select(pauseMenu);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Quit()
    {
        Application.Quit();
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Restart()
    {
        Resume();
        if (GameManager.Instance != null && !GameManager.stillInMenu) GameManager.Instance.NextMap();
    }

    // LEVEL EDITOR asks first: the button swaps for its confirmation.
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Editor()
    {
        Transform editor = pauseMenu.transform.Find("Editor"), confirm = pauseMenu.transform.Find("EditorConfirmation");
        if (editor == null || confirm == null) return;
        editor.gameObject.SetActive(false);
        confirm.gameObject.SetActive(true);
        if (EventSystem.current != null) EventSystem.current.SetSelectedGameObject(confirm.gameObject);
    }

    // Puts LEVEL EDITOR back in its confirmation's place, then closes the menu for the editor.
    public void EditorConfirm()
    {
        pauseMenu.transform.Find("EditorConfirmation").gameObject.SetActive(false);
        pauseMenu.transform.Find("Editor").gameObject.SetActive(true);
        Resume();
        Debug.Log("Level editor opened.");
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenMapSelect()
    {
        mapAnim.state1 = false;
        gameSettingsAnim.state1 = true;
        sinceTransition = 0f;
        Select(mapAnim.gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseMapSelect()
    {
        mapAnim.state1 = true;
        gameSettingsAnim.state1 = false;
        sinceTransition = 0f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OpenWeaponSelect()
    {
        weaponAnim.state1 = false;
        gameSettingsAnim.state1 = true;
        sinceTransition = 0f;
        Select(weaponAnim.gameObject);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CloseWeaponSelect()
    {
        weaponAnim.state1 = true;
        gameSettingsAnim.state1 = false;
        sinceTransition = 0f;
    }

    private CodeStateAnimation[] Pages()
    {
        return new[] { optionsAnim, gameSettingsAnim, keybindingAnim, mapAnim, weaponAnim };
    }

    // Shows one sub page in place of the pause panel.
    private void Open(CodeStateAnimation page)
    {
        foreach (CodeStateAnimation a in Pages()) if (a != null) a.state1 = a != page;
        pauseAnim.state1 = true;
        sinceTransition = 0f;
    }

    private GameObject CurrentPage()
    {
        if (!mapAnim.state1) return mapAnim.gameObject;
        if (!weaponAnim.state1) return weaponAnim.gameObject;
        if (!optionsAnim.state1) return optionsMenu;
        if (!gameSettingsAnim.state1) return gameOptionsMenu;
        if (!keybindingAnim.state1) return keybindingMenu;
        return pauseMenu;
    }

    private void StopWaiting()
    {
        KeybindingButtonHandler kb = keybindingMenu != null ? keybindingMenu.GetComponent<KeybindingButtonHandler>() : null;
        if (kb != null && kb.WaitingForInput) kb.ExitWaitingState();
    }

    // Selects the first live button on a page (never an arrow).
    private static void Select(GameObject root)
    {
        EventSystem es = EventSystem.current;
        if (es == null || root == null) return;
        foreach (Selectable s in root.GetComponentsInChildren<Selectable>())
            if (s.IsInteractable() && s.GetComponent<ArrowHandler>() == null)
            {
                es.SetSelectedGameObject(s.gameObject);
                return;
            }
    }
}
