using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;

namespace Pinball360.Tests
{
    /// <summary>
    /// The test assembly run as a program of its own (MonoGame can't run a second game in a process whose first
    /// game was disposed): a game that throws is started as Program.Main starts PinballGame; after 3 s a second
    /// thread reports what the screen shows and presses Escape.
    /// </summary>
    static class ErrorScreenProgram
    {
        class ThrowingGame : Game
        {
            public ThrowingGame()
            {
                new GraphicsDeviceManager(this);
            }

            protected override void Update(GameTime gameTime)
            {
                throw new InvalidOperationException("the table broke");
            }
        }

        static void Main()
        {
            // The game occupies this thread until Escape closes it, so the checks run from a
            // second thread. The 3 s leave time for Update to throw and the error to show.
            new Thread(() =>
            {
                Thread.Sleep(3000);
                // By then Game.Instance is the game showing the error, not ThrowingGame.
                // ShellTests expects the type name ExceptionGame.
                var game = TestGame.Get(typeof(Game), "Instance");
                Console.WriteLine(game.GetType().Name + " shows: " + ((Exception)TestGame.Get(game, "exception")).Message);
                TestGame.KeyboardKeys.Add(Keys.Escape);
            }).Start();
            ExceptionGame.Run<ThrowingGame>();
            // This is printed only after Run returns; ShellTests looks for it to prove Escape
            // closed the game.
            Console.WriteLine("closed");
        }
    }
}
