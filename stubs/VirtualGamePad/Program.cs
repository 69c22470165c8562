// Stand-in for Xbox controllers on a machine that has none: attaches SDL virtual game controllers (pads 1-4 are
// PlayerIndex One-Four), starts the game exactly as Program.Main does, and sets the pads from standard input,
// one command a line: "PAD BUTTON down", "PAD BUTTON up" (BUTTON a name of XNA's Buttons) or "PAD stick X Y".
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Xna.Framework.Input;

static class Program
{
    const string Sdl = "libSDL2-2.0.so.0";

    [DllImport(Sdl)] static extern int SDL_Init(uint flags);
    [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
    [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
    [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
    [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

    // SDL_GameControllerButton order.
    static readonly Buttons[] buttons =
    {
        Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start, Buttons.LeftStick,
        Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
    };

    static void Main(string[] args)
    {
        var pads = Attach(args.Length > 0 ? int.Parse(args[0]) : 1);
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null)
            {
                if (!Apply(pads, line.Split(' ', StringSplitOptions.RemoveEmptyEntries)))
                    Console.Error.WriteLine("VirtualGamePad: cannot read \"" + line + "\"");
            }
        }) { IsBackground = true }.Start();

        Pinball360.ExceptionGame.Run<Pinball360.PinballGame>();
    }

    internal static IntPtr[] Attach(int count)
    {
        var pads = new IntPtr[count];
        SDL_Init(0x200 | 0x2000);
        for (int i = 0; i < count; i++)
            pads[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 1));
        return pads;
    }

    internal static bool Apply(IntPtr[] pads, string[] words)
    {
        int pad;
        float x, y;
        Buttons button;
        if (words.Length < 3 || !int.TryParse(words[0], out pad) || pad < 1 || pad > pads.Length)
            return false;
        var joystick = pads[pad - 1];
        if (words[1] == "stick")
        {
            return words.Length == 4
                && float.TryParse(words[2], NumberStyles.Float, CultureInfo.InvariantCulture, out x)
                && float.TryParse(words[3], NumberStyles.Float, CultureInfo.InvariantCulture, out y)
                && SDL_JoystickSetVirtualAxis(joystick, 0, Axis(x)) == 0
                && SDL_JoystickSetVirtualAxis(joystick, 1, Axis(-y)) == 0;
        }
        if (words.Length != 3 || (words[2] != "down" && words[2] != "up") || !Enum.TryParse(words[1], out button))
            return false;
        bool down = words[2] == "down";
        // Triggers are all-or-nothing here: down sets the trigger axis to its maximum and up to
        // its minimum, whereas a real controller's trigger reports any value in between.
        if (button == Buttons.LeftTrigger || button == Buttons.RightTrigger)
            return SDL_JoystickSetVirtualAxis(joystick, button == Buttons.LeftTrigger ? 4 : 5, down ? short.MaxValue : short.MinValue) == 0;
        int index = Array.IndexOf(buttons, button);
        return index >= 0 && SDL_JoystickSetVirtualButton(joystick, index, (byte)(down ? 1 : 0)) == 0;
    }

    static short Axis(float value)
    {
        return (short)(Math.Clamp(value, -1f, 1f) * short.MaxValue);
    }
}
