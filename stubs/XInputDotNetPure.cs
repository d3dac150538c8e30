// Stand-in for XInputDotNetPure, the Windows library that reads XInput gamepads: there are no pads here,
// so the host sets what a person's hands do to them in GamePad.pads (connect, disconnect, press, release).
namespace XInputDotNetPure;

public enum PlayerIndex { One, Two, Three, Four }

public enum ButtonState { Released, Pressed }

public struct GamePadButtons
{
    public ButtonState Start, Back;
}

public struct GamePadState
{
    public bool IsConnected;
    public GamePadButtons Buttons;
}

public static class GamePad
{
    public static GamePadState[] pads = new GamePadState[4];
    public static GamePadState GetState(PlayerIndex index) => pads[(int)index];
}
