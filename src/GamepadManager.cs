using UnityEngine;
using XInputDotNetPure;

public class GamepadManager : MonoBehaviour
{
    public static GamepadManager Instance;
    private Gamepad[] gamepads = new Gamepad[4];

    void Awake()
    {
        Instance = this;
        for (int i = 0; i < gamepads.Length; i++)
        {
            gamepads[i] = new Gamepad((PlayerIndex)i);
        }
    }

    // The pads are read once a frame, so a press is seen alike by every script in that frame.
    void Update()
    {
        foreach (Gamepad pad in gamepads)
        {
            pad.Refresh();
        }
    }

    public int ConnectedTotal()
    {
        int total = 0;
        foreach (Gamepad pad in gamepads)
        {
            if (pad.IsConnected) total++;
        }
        return total;
    }

    // Pads are numbered 1 to 4.
    public Gamepad GetGamepad(int number)
    {
        return gamepads[number - 1];
    }
}

public class Gamepad
{
    private PlayerIndex index;
    private GamePadState previous;
    private GamePadState state;

    public Gamepad(PlayerIndex index)
    {
        this.index = index;
    }

    public bool IsConnected { get { return state.IsConnected; } }

    public void Refresh()
    {
        previous = state;
        state = GamePad.GetState(index);
    }

    // True only in the frame in which the button goes from released to pressed.
    public bool GetButtonDown(string button)
    {
        return Pressed(state, button) && !Pressed(previous, button);
    }

    private static bool Pressed(GamePadState s, string button)
    {
        return (button == "Start" ? s.Buttons.Start : s.Buttons.Back) == ButtonState.Pressed;
    }
}
