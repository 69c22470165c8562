/*
 * Runs a game type and, if constructing or running it throws, opens a 1280×720 dark-red window
 * that shows the exception's type, message and stack trace. The window closes on Back on the first
 * pad or on Escape.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;

namespace Pinball360
{
    /// <summary>
    /// Runs the game; if it throws, shows the exception in a window of its own until Back or Escape.
    /// </summary>
    public class ExceptionGame : Game
    {
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;
        SpriteFont font;
        Exception exception;

        public static void Run<T>() where T : Game, new()
        {
            // The game stays null if its constructor throws, and the catch never touches it.
            T game = null;
            try
            {
                game = new T();
                game.Run();
            }
            catch (Exception e)
            {
                // The failed game stays undisposed: closing its SDL display before the next window crashes Mesa's GLX.
                using (var errorGame = new ExceptionGame(e))
                    errorGame.Run();
                // Returns so that only a game that finished without throwing reaches the Dispose
                // below.
                return;
            }
            // A normal exit disposes the game once Run has returned.
            game.Dispose();
        }

        public ExceptionGame(Exception exception)
        {
            this.exception = exception;
            graphics = new GraphicsDeviceManager(this);
            graphics.PreferredBackBufferWidth = 1280;
            graphics.PreferredBackBufferHeight = 720;
            Content.RootDirectory = "Content";
        }

        protected override void LoadContent()
        {
            spriteBatch = new SpriteBatch(GraphicsDevice);
            font = Content.Load<SpriteFont>("DebugFont");
        }

        protected override void Update(GameTime gameTime)
        {
            // Exit ends the error game's Run, after which the using block disposes it.
            if (GamePad.GetState(PlayerIndex.One).IsButtonDown(Buttons.Back) || Keyboard.GetState().IsKeyDown(Keys.Escape))
                Exit();
            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            GraphicsDevice.Clear(Color.DarkRed);
            spriteBatch.Begin();
            // Draws the text at 40,40 without wrapping, so long lines can run off the screen.
            spriteBatch.DrawString(font, exception.GetType().Name + ": " + exception.Message + "\n\n" + exception.StackTrace, new Vector2(40, 40), Color.White);
            spriteBatch.End();
            base.Draw(gameTime);
        }
    }
}
