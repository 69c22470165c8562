using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pinball360.Tests
{
    /// <summary>
    /// PinballGame as Program.Main starts it, run one fixed 1/60 s frame at a time: SDL's events are pumped as the
    /// game's own loop does, and its pads are SDL virtual game controllers, attached as stubs/VirtualGamePad does.
    /// </summary>
    public class TestGame : PinballGame
    {
        public const float Frame = 1f / 60f;
        const string Sdl = "libSDL2-2.0.so.0";

        [DllImport(Sdl)] static extern int SDL_JoystickAttachVirtual(int type, int axes, int buttons, int hats);
        [DllImport(Sdl)] static extern IntPtr SDL_JoystickOpen(int index);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualButton(IntPtr joystick, int button, byte value);
        [DllImport(Sdl)] static extern int SDL_JoystickSetVirtualAxis(IntPtr joystick, int axis, short value);

        static readonly Buttons[] buttons =
        {
            Buttons.A, Buttons.B, Buttons.X, Buttons.Y, Buttons.Back, Buttons.BigButton, Buttons.Start, Buttons.LeftStick,
            Buttons.RightStick, Buttons.LeftShoulder, Buttons.RightShoulder, Buttons.DPadUp, Buttons.DPadDown, Buttons.DPadLeft, Buttons.DPadRight
        };

        // Settings and shared scores are kept in a folder of this test run, not in the user's own.
        [ModuleInitializer]
        internal static void UseTemporaryStorage()
        {
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory().FullName);
        }

        readonly IntPtr[] pads;
        TimeSpan total;

        public TestGame(int padCount = 1)
        {
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var file in store.GetFileNames())
                store.DeleteFile(file);
            Call(typeof(Settings), "Defaults");
            Guide.IsTrialMode = true;
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                Gamer.SignedInGamers[i] = null;

            // MonoGame shuts OpenAL down when a game is disposed and starts it only once a process.
            Call(typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController"), "EnsureInitialized");

            pads = new IntPtr[padCount];
            for (int i = 0; i < padCount; i++)
                pads[i] = SDL_JoystickOpen(SDL_JoystickAttachVirtual(1, 6, 15, 1));
            RunOneFrame();
        }

        public GameState State { get { return (GameState)Get(Get(this, "states"), "current"); } }

        public bool IsExiting { get { return (bool)Get(this, "_shouldExit"); } }

        public void Run(float seconds)
        {
            var platform = Get(this, "Platform");
            for (float t = 0; t < seconds; t += Frame)
            {
                Call(platform, "SdlRunLoop");
                total += TimeSpan.FromSeconds(Frame);
                Update(new GameTime(total, TimeSpan.FromSeconds(Frame)));
            }
        }

        public void Render()
        {
            Draw(new GameTime(total, TimeSpan.FromSeconds(Frame)));
        }

        public void Set(int pad, Buttons button, bool down)
        {
            if (button == Buttons.LeftTrigger || button == Buttons.RightTrigger)
                SDL_JoystickSetVirtualAxis(pads[pad - 1], button == Buttons.LeftTrigger ? 4 : 5, down ? short.MaxValue : short.MinValue);
            else
                SDL_JoystickSetVirtualButton(pads[pad - 1], Array.IndexOf(buttons, button), (byte)(down ? 1 : 0));
        }

        public void Press(int pad, Buttons button)
        {
            Set(pad, button, true);
            Run(0.1f);
            Set(pad, button, false);
            Run(0.1f);
        }

        // The keys MonoGame's SDL platform holds down now.
        public static List<Keys> KeyboardKeys
        {
            get { return (List<Keys>)typeof(Keyboard).GetFields(BindingFlags.NonPublic | BindingFlags.Static)[0].GetValue(null); }
        }

        public void PressKey(Keys key)
        {
            KeyboardKeys.Add(key);
            Run(0.1f);
            KeyboardKeys.Remove(key);
            Run(0.1f);
        }

        // Reflection into the program's and MonoGame's own private members.
        public static object Get(object target, string name)
        {
            for (var type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
                var field = type.GetField(name, flags);
                if (field != null)
                    return field.GetValue(target is Type ? null : target);
                var property = type.GetProperty(name, flags);
                if (property != null)
                    return property.GetValue(target is Type ? null : target);
            }
            throw new MissingMemberException(name);
        }

        public static void Set(object target, string name, object value)
        {
            for (var type = target.GetType(); type != null; type = type.BaseType)
            {
                var field = type.GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly);
                if (field != null)
                {
                    field.SetValue(target, value);
                    return;
                }
            }
            throw new MissingMemberException(name);
        }

        public static object Call(object target, string name, params object[] args)
        {
            for (var type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
                foreach (var method in type.GetMethods(flags))
                {
                    if (method.Name == name && method.GetParameters().Length == args.Length)
                        return method.Invoke(target is Type ? null : target, args);
                }
            }
            throw new MissingMethodException(name);
        }
    }
}
