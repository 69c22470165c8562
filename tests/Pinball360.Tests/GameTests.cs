/*
 * Drives the game through TestGame in simulated time. One test walks from the intro to the menu
 * and on to the table with pad 1 input. The other draws a state's disk-access icon into an
 * off-screen target and reads the pixels back.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pinball360.Tests
{
    public class GameTests
    {
        [Fact]
        public void IntroPlaysFiveSecondsThenMenuThenTheMenuStartsTheTable()
        {
            using (var game = new TestGame())
            {
                Assert.IsType<GameState_Intro>(game.State);
                // At 4.5 s the intro still shows, and by 6 s it has given way to the menu, so the
                // switch falls between the two.
                game.Run(4.5f);
                Assert.IsType<GameState_Intro>(game.State);
                game.Run(1.5f);
                Assert.IsType<GameState_Menu>(game.State);

                game.Run(1.5f);
                game.Set(1, Buttons.A, true);
                game.Run(0.1f);
                game.Set(1, Buttons.A, false);
                // A move during the fade-out leaves the menu locked: a second A opens no other menu
                game.Set(1, Buttons.DPadDown, true);
                game.Run(0.1f);
                game.Press(1, Buttons.A);
                // After the locked fade-out, nextMenu is still Menu.None, and a second later the
                // table state runs instead.
                Assert.Equal(Menu.None, TestGame.Get(game.State, "nextMenu"));
                game.Run(1f);
                Assert.IsType<GameState_Game>(game.State);
            }
        }

        [Fact]
        public void TheDiskAccessIconIsDrawnInTheBatchOfTheStatesRenderPass()
        {
            using (var game = new TestGame())
            {
                var target = new RenderTarget2D(game.GraphicsDevice, 1280, 720);
                var sb = new SpriteBatch(game.GraphicsDevice);
                game.GraphicsDevice.SetRenderTarget(target);
                game.GraphicsDevice.Clear(Color.Black);
                sb.Begin();
                TestGame.Call(game.State, "RenderDiskAccess", sb);
                sb.End();
                game.GraphicsDevice.SetRenderTarget(null);
                var pixels = new Color[128 * 128];
                // Reads a 128 by 128 square at (1024, 520) of the 1280 by 720 target. Any pixel
                // that isn't black shows the icon landed there.
                target.GetData(0, new Rectangle(1024, 520, 128, 128), pixels, 0, pixels.Length);
                Assert.Contains(pixels, pixel => pixel != Color.Black);
            }
        }
    }
}
