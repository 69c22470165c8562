/*
 * Runs the real PinballGame under test control instead of inside MonoGame's own loop. Run pumps
 * SDL events through the platform's private loop step and then calls Update with a game time that
 * advances by exactly 1/60 s, so seconds of play become repeatable counts of frames. Pads are
 * driven through Program.Apply, while keys and typed text are pushed into MonoGame's private
 * keyboard list and the window's text event. The constructor resets storage, settings, trial mode
 * and signed-in gamers. These are static and shared by every test, which is why the attribute
 * below runs tests one at a time. Get, Set and Call reach private members by walking up the type
 * hierarchy.
 */
using System;
using System.Collections.Generic;
using System.IO.IsolatedStorage;
using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Input;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pinball360.Tests
{
    /// <summary>
    /// PinballGame as Program.Main starts it, run one fixed 1/60 s frame at a time: SDL's events are pumped as the
    /// game's own loop does, and its pads are the SDL virtual game controllers of stubs/VirtualGamePad.
    /// </summary>
    public class TestGame : PinballGame
    {
        /// <summary>
        /// Run(Frame) performs exactly one Update, because the loop stops once t reaches Frame.
        /// </summary>
        public const float Frame = 1f / 60f;

        // Settings and shared scores are kept in a folder of this test run, not in the user's own.
        [ModuleInitializer]
        internal static void UseTemporaryStorage()
        {
            // CreateTempSubdirectory makes a new, uniquely named folder, and as a module
            // initializer this runs before any test touches storage.
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", System.IO.Directory.CreateTempSubdirectory().FullName);
        }

        /// <summary>
        /// The handles from Program.Attach; every Set passes them to Program.Apply along with the
        /// pad number.
        /// </summary>
        readonly IntPtr[] pads;
        /// <summary>
        /// Game time summed over every step, which Render reuses so a draw matches the last update.
        /// </summary>
        TimeSpan total;

        public TestGame(int padCount = 1)
        {
            // Deleting every file in the store stops the saved settings or scores of an earlier
            // game in this process from reaching this one; Defaults then resets the values in
            // memory.
            var store = IsolatedStorageFile.GetUserStoreForApplication();
            foreach (var file in store.GetFileNames())
                store.DeleteFile(file);
            Call(typeof(Settings), "Defaults");
            // Trial mode is on and no gamer is signed in on any of the four pads; tests that need
            // otherwise change these after construction.
            Guide.IsTrialMode = true;
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                Gamer.SignedInGamers[i] = null;

            // MonoGame shuts OpenAL down when a game is disposed and starts it only once a process.
            Call(typeof(Game).Assembly.GetType("Microsoft.Xna.Framework.Audio.OpenALSoundController"), "EnsureInitialized");

            pads = Program.Attach(padCount);
            // MonoGame's RunOneFrame initializes the game on its first call, so later Run calls
            // only update.
            RunOneFrame();
        }

        /// <summary>
        /// The private current state of the private state manager.
        /// </summary>
        public GameState State { get { return (GameState)Get(Get(this, "states"), "current"); } }

        /// <summary>
        /// Run never checks this flag, so frames keep running after the game asks to exit.
        /// </summary>
        public bool IsExiting { get { return (bool)Get(this, "_shouldExit"); } }

        public void Run(float seconds)
        {
            var platform = Get(this, "Platform");
            // Float steps make Run(0.1f) six or seven updates, depending on how the running sum
            // rounds.
            for (float t = 0; t < seconds; t += Frame)
            {
                // Events are pumped before each Update, so button and key changes made between Run
                // calls are seen by the update that follows.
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
            Program.Apply(pads, new[] { pad.ToString(), button.ToString(), down ? "down" : "up" });
        }

        public void Press(int pad, Buttons button)
        {
            // Holding for 0.1 s and then releasing for 0.1 s gives the game several frames of
            // each, so handlers acting on a press or on a release both run.
            Set(pad, button, true);
            Run(0.1f);
            Set(pad, button, false);
            Run(0.1f);
        }

        // Typed in the game window as MonoGame's SDL platform raises it: '\b' is Backspace, '\r' Enter, '\x1b' Escape.
        public void Type(string text)
        {
            foreach (var character in text)
            {
                // Any other character is sent with Keys.None and arrives only as text.
                var key = character == '\b' ? Keys.Back : character == '\r' ? Keys.Enter : character == '\x1b' ? Keys.Escape : Keys.None;
                Call(Window, "OnTextInput", new TextInputEventArgs(character, key));
            }
            // A tenth of a second of frames lets the game act on the typed characters.
            Run(0.1f);
        }

        // The keys MonoGame's SDL platform holds down now.
        public static List<Keys> KeyboardKeys
        {
            // Takes the first non-public static field of Keyboard; the list is live, so a key
            // stays held until it is removed.
            get { return (List<Keys>)typeof(Keyboard).GetFields(BindingFlags.NonPublic | BindingFlags.Static)[0].GetValue(null); }
        }

        public void PressKey(Keys key)
        {
            // As with Press, the key is held for 0.1 s and then released for 0.1 s.
            KeyboardKeys.Add(key);
            Run(0.1f);
            KeyboardKeys.Remove(key);
            Run(0.1f);
        }

        // Reflection into the program's and MonoGame's own private members.
        public static object Get(object target, string name)
        {
            // A Type target reaches static members. Otherwise the object's own type is searched
            // first and then each base type, so private fields of Game are found too; DeclaredOnly
            // keeps each level to its own members.
            for (var type = target as Type ?? target.GetType(); type != null; type = type.BaseType)
            {
                var flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static | BindingFlags.DeclaredOnly;
                var field = type.GetField(name, flags);
                // Fields are tried before properties at each level, and the nearest match wins.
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
            // Only instance fields are searched, so the target must be an object, not a Type.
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
                    // Overloads are told apart only by argument count, and the first match is
                    // invoked. Exceptions thrown inside reach the caller wrapped in
                    // TargetInvocationException.
                    if (method.Name == name && method.GetParameters().Length == args.Length)
                        return method.Invoke(target is Type ? null : target, args);
                }
            }
            throw new MissingMethodException(name);
        }
    }
}
