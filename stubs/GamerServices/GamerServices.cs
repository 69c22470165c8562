// Stand-in for XNA's Microsoft.Xna.Framework.GamerServices (the Xbox Guide, signed-in gamers, trial mode and the
// marketplace): sign-in and billing services of a console that MonoGame lacks and no registry serves. Only the
// members Pinball 360 calls. Nobody is signed in at start; the game is a trial and stays one (unpaid). The keyboard
// input is typed in the game window.
using System;
using System.Threading;
using Microsoft.Xna.Framework.Input;

namespace Microsoft.Xna.Framework.GamerServices
{
    public class GamerPrivilegeException : Exception
    {
    }

    public class GamerServicesComponent : GameComponent
    {
        public GamerServicesComponent(Game game) : base(game)
        {
            game.Window.TextInput += (sender, e) => Guide.TypeKey(e.Character, e.Key);
        }
    }

    public class SignedInGamerCollection
    {
        private readonly SignedInGamer[] gamers = new SignedInGamer[4];

        public SignedInGamer this[PlayerIndex index]
        {
            get { return gamers[(int)index]; }
            internal set { gamers[(int)index] = value; }
        }
    }

    public abstract class Gamer
    {
        public static SignedInGamerCollection SignedInGamers { get; } = new SignedInGamerCollection();

        public string Gamertag { get; protected set; }
    }

    public class SignedInEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; internal set; }
    }

    public class SignedOutEventArgs : EventArgs
    {
        public SignedInGamer Gamer { get; internal set; }
    }

    public class SignedInGamer : Gamer
    {
        public static event EventHandler<SignedInEventArgs> SignedIn;
        /// <summary>
        /// Nothing in this stub raises SignedOut, so a gamer added by ShowSignIn stays signed in,
        /// whereas XNA raises it when a profile signs out.
        /// </summary>
        public static event EventHandler<SignedOutEventArgs> SignedOut;

        public PlayerIndex PlayerIndex { get; private set; }
        public bool IsSignedInToLive { get; private set; }

        internal SignedInGamer(PlayerIndex index)
        {
            PlayerIndex = index;
            // The gamertag is made up from the pad number (Gamer1 to Gamer4) and every gamer
            // counts as signed in to Live, unlike XNA, which reports the real profile.
            Gamertag = "Gamer" + ((int)index + 1);
            IsSignedInToLive = true;
        }

        internal static void SignIn(PlayerIndex index)
        {
            var gamer = new SignedInGamer(index);
            SignedInGamers[index] = gamer;
            if (SignedIn != null)
                SignedIn(null, new SignedInEventArgs { Gamer = gamer });
        }
    }

    public static class Guide
    {
        private class KeyboardInput : IAsyncResult
        {
            public string Text;
            public AsyncCallback Callback;
            public object AsyncState { get; set; }
            /// <summary>
            /// No wait handle is given, so a caller cannot block on this result, unlike the result
            /// XNA returns.
            /// </summary>
            public WaitHandle AsyncWaitHandle { get { return null; } }
            public bool CompletedSynchronously { get { return false; } }
            public bool IsCompleted { get; set; }
        }

        private static KeyboardInput keyboardInput;

        public static bool IsTrialMode { get; internal set; } = true;

        public static bool IsVisible { get { return keyboardInput != null; } }

        /// <summary>
        /// Shows no sign-in pane, as XNA does. Instead, in pad order, each connected pad with no
        /// gamer yet is signed in at once until paneCount gamers are added, and onlineOnly is
        /// ignored.
        /// </summary>
        public static void ShowSignIn(int paneCount, bool onlineOnly)
        {
            for (var i = PlayerIndex.One; i <= PlayerIndex.Four && paneCount > 0; i++)
            {
                if (GamePad.GetState(i).IsConnected && Gamer.SignedInGamers[i] == null)
                {
                    SignedInGamer.SignIn(i);
                    paneCount--;
                }
            }
        }

        /// <summary>
        /// Opens nothing, unlike XNA, which shows the marketplace. The only effect here is the
        /// exception when no gamer is signed in on that pad.
        /// </summary>
        public static void ShowMarketplace(PlayerIndex player)
        {
            if (Gamer.SignedInGamers[player] == null)
                throw new GamerPrivilegeException();
        }

        public static IAsyncResult BeginShowKeyboardInput(PlayerIndex player, string title, string description, string defaultText, AsyncCallback callback, object state)
        {
            // The title and description go to the console, not to an on-screen keyboard pane as in
            // XNA.
            Console.WriteLine(title + " " + description);
            keyboardInput = new KeyboardInput { Text = defaultText, Callback = callback, AsyncState = state };
            return keyboardInput;
        }

        /// <summary>
        /// Returns the text as it stands even if input has not ended, unlike XNA, whose End call
        /// waits for the keyboard input to finish.
        /// </summary>
        public static string EndShowKeyboardInput(IAsyncResult result)
        {
            return ((KeyboardInput)result).Text;
        }

        // The player types the text in the game window: Backspace takes the last character off, Enter ends it,
        // Escape backs out (EndShowKeyboardInput then returns null).
        internal static void TypeKey(char character, Keys key)
        {
            var input = keyboardInput;
            if (input == null)
                return;
            if (key == Keys.Back && input.Text.Length > 0)
                input.Text = input.Text.Substring(0, input.Text.Length - 1);
            else if (!char.IsControl(character))
                input.Text += character;
            if (key != Keys.Enter && key != Keys.Escape)
                return;
            if (key == Keys.Escape)
                input.Text = null;
            keyboardInput = null;
            input.IsCompleted = true;
            if (input.Callback != null)
                input.Callback(input);
        }
    }
}
