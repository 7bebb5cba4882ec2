// Stand-in for InControl's control and device-style enums (not InControl's code): the names the mod and the game use.
namespace InControl
{
    /// <summary>
    /// InControl's enum has more members, Action5 to Action12 among them, so numbers here need not
    /// match.
    /// </summary>
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Back, Start, Select, System, Options, Pause, Menu, Share, Home, View, Plus, Minus, Create,
        LeftStickX, LeftStickY, RightStickX, RightStickY, DPadX, DPadY,
        Command
    }

    public enum InputDeviceStyle
    {
        Unknown,
        Xbox360, XboxOne, XboxSeriesX,
        PlayStation2, PlayStation3, PlayStation4, PlayStation5, PlayStationVita, PlayStationMove,
        NintendoNES, NintendoSNES, Nintendo64, NintendoGameCube, NintendoWii, NintendoWiiU, NintendoSwitch,
        Steam, AppleMFi, AmazonFireTV, NVIDIAShield, Ouya, Vive, Oculus, GoogleStadia
    }
}
