/*
 * Starts a TestGame, runs it into the menu, and works the main menu and its sub-menus with pad 1
 * presses. The menu state's private fields are read by name through TestGame.Get. The tests cover
 * selection moves, local and global scores and their pages, options and their saving,
 * instructions, sign-in, buying in trial mode, the hiscore panel and exit.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pinball360.Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The 7.5 s clears the intro and its switch to the menu. The game is returned undisposed,
        /// so each caller wraps it in using.
        /// </summary>
        static TestGame StartMenu()
        {
            var game = new TestGame();
            game.Run(7.5f);
            Assert.IsType<GameState_Menu>(game.State);
            return game;
        }

        static object Menu(TestGame game, string field)
        {
            return TestGame.Get(game.State, field);
        }

        /// <summary>
        /// Item counts from 0 at the top, so this expects the selection to start on item 0. For
        /// example, Select(game, 3) presses DPadDown three times, waits 0.3 s, presses A, then
        /// allows 2 s for the chosen screen to open.
        /// </summary>
        static void Select(TestGame game, int item)
        {
            for (int i = 0; i < item; i++)
                game.Press(1, Buttons.DPadDown);
            game.Run(0.3f);
            game.Press(1, Buttons.A);
            game.Run(2f);
        }

        [Fact]
        public void DPadMovesTheSelectionXSwitchesLocalAndGlobalYTurnsThePage()
        {
            using (var game = StartMenu())
            {
                game.Press(1, Buttons.DPadDown);
                game.Press(1, Buttons.DPadDown);
                game.Press(1, Buttons.DPadUp);
                Assert.Equal(1, Menu(game, "selection"));

                game.Run(0.3f);
                game.Press(1, Buttons.X);
                Assert.False((bool)Menu(game, "showLocalScores"));

                // In full HD the "global" label sits on the scaled panel's top edge
                var target = new RenderTarget2D(game.GraphicsDevice, 1920, 1080);
                var pixels = new Color[1920 * 1080];
                PinballGame.FullHD = true;
                try
                {
                    game.GraphicsDevice.SetRenderTarget(target);
                    game.State.Render(new SpriteBatch(game.GraphicsDevice), 0f);
                    game.GraphicsDevice.SetRenderTarget(null);
                }
                finally { PinballGame.FullHD = false; }
                target.GetData(pixels);
                // Indexes are row * 1920 + column. The label colour must appear at column 1660,
                // row 540, and must not appear at column 1100, row 360.
                Assert.Equal(new Color(0xa0, 0xb0, 0xd0), pixels[540 * 1920 + 1660]);
                Assert.NotEqual(new Color(0xa0, 0xb0, 0xd0), pixels[360 * 1920 + 1100]);
                for (int i = 0; i < 6; i++)
                    game.Press(1, Buttons.Y);
                Assert.Equal(1, Menu(game, "currentScorePage"));
            }
        }

        [Fact]
        public void OptionsChangeVolumesAndCorrectionAndAreSavedOnLeaving()
        {
            using (var game = StartMenu())
            {
                // Signing in pad 1 starts score sharing. Leaving the options with sharing switched
                // off must stop it again.
                Guide.ShowSignIn(1, false);
                game.Run(0.1f);
                Assert.True(PinballGame.ScoreShare.IsRunning);
                Select(game, 1);
                Assert.Equal(Pinball360.Menu.Options, Menu(game, "currentMenu"));

                // On the first options row, Left brings the music volume to 3, and the music
                // instance must then play at volume 0.6.
                game.Press(1, Buttons.DPadLeft);
                Assert.Equal(3, Settings.MusicVolume);
                Assert.Equal(0.6f, ((SoundEffectInstance)TestGame.Get(typeof(AudioService), "music")).Volume, 3);

                // Two Downs reach the correction row, and Right brings ColorCorrection to 3.
                // CorrectionLevel is read only after Render, because the test checks the value as
                // a drawn frame leaves it: 0.36.
                game.Press(1, Buttons.DPadDown);
                game.Press(1, Buttons.DPadDown);
                game.Run(0.3f);
                game.Press(1, Buttons.DPadRight);
                game.Render();
                var effect = ((PostProcess)TestGame.Get(game, "postProcess")).Effect;
                Assert.Equal(0.36f, effect.Parameters["CorrectionLevel"].GetValueSingle(), 3);
                game.Press(1, Buttons.DPadDown);
                game.Press(1, Buttons.DPadDown);
                game.Run(0.3f);
                // Two more Downs reach the sharing row, and Left turns ShareScores off.
                game.Press(1, Buttons.DPadLeft);
                Assert.False(Settings.ShareScores);

                game.Press(1, Buttons.B);
                game.Run(2f);
                Assert.Equal(Pinball360.Menu.Main, Menu(game, "currentMenu"));
                Assert.False(PinballGame.ScoreShare.IsRunning);
                // Zeroing both values before Load proves that they come back from what leaving the
                // options saved, not from memory.
                Settings.MusicVolume = 0;
                Settings.ColorCorrection = 0;
                Settings.Load();
                Assert.Equal(3, Settings.MusicVolume);
                Assert.Equal(3, Settings.ColorCorrection);
            }
        }

        [Fact]
        public void InstructionsShowControlsThenTwoRulesPagesThenCredits()
        {
            using (var game = StartMenu())
            {
                Select(game, 2);
                Assert.Equal(Pinball360.Menu.Instructions, Menu(game, "currentMenu"));
                Assert.True((bool)Menu(game, "showControls"));

                // Down moves from the controls page to the rules. Each A then flips between rules
                // pages 0 and 1, and a further Down moves on to the credits.
                game.Press(1, Buttons.DPadDown);
                Assert.True((bool)Menu(game, "showInstructions"));
                game.Run(0.3f);
                game.Press(1, Buttons.A);
                Assert.Equal(1, Menu(game, "rules"));
                game.Press(1, Buttons.A);
                Assert.Equal(0, Menu(game, "rules"));

                game.Press(1, Buttons.DPadDown);
                Assert.True((bool)Menu(game, "showCredits"));
            }
        }

        [Fact]
        public void SignInIsOfferedWhileAPadHasNoGamerAndSignsItIn()
        {
            using (var game = StartMenu())
            {
                // Pad 1 starts without a gamer, so not every controller counts as connected. Item
                // 3 signs it in as Gamer1.
                Assert.False((bool)Menu(game, "allControllersConnected"));
                Select(game, 3);
                Assert.Equal("Gamer1", Gamer.SignedInGamers[PlayerIndex.One].Gamertag);
                Assert.True((bool)Menu(game, "allControllersConnected"));
            }
        }

        [Fact]
        public void BuyWithoutAGamerAsksToSignInAndTheGameStaysATrial()
        {
            using (var game = StartMenu())
            {
                // Item 4 is buying. With no gamer signed in, pad 1 gets signed in, the game stays
                // a trial, and the selection goes back to item 0.
                Select(game, 4);
                Assert.NotNull(Gamer.SignedInGamers[PlayerIndex.One]);
                Assert.True(Guide.IsTrialMode);
                Assert.Equal(0, Menu(game, "selection"));
            }
        }

        // Whether anything is drawn in the rectangle of the menu's frame, which the blank art fills with one colour
        static bool Drawn(TestGame game, Rectangle rectangle)
        {
            // Render leaves the frame in the post-process object's rt target, which is read back
            // here. The rectangle counts as drawn when any pixel differs from its first pixel.
            game.Render();
            var frame = (Texture2D)TestGame.Get(TestGame.Get(game, "postProcess"), "rt");
            var pixels = new Color[rectangle.Width * rectangle.Height];
            frame.GetData(0, rectangle, pixels, 0, pixels.Length);
            return System.Array.Exists(pixels, pixel => pixel != pixels[0]);
        }

        [Fact]
        public void TheHiscorePanelShowsEveryPlaceWithAScoreAlsoWithoutAName()
        {
            using (var game = StartMenu())
            {
                // Index 1 keeps a score but loses its name, so its row at y 448 must still be
                // drawn. Index 2 loses both, so its row at y 496 must stay blank.
                Settings.HiscoreNames[1] = "";
                Settings.HiscoreNames[2] = "";
                Settings.HiscoreScores[2] = 0;
                Assert.True(Drawn(game, new Rectangle(555, 448, 50, 32)));
                Assert.False(Drawn(game, new Rectangle(555, 496, 605, 32)));
            }
        }

        [Fact]
        public void ExitSavesTheSharedScoresAndEndsTheProgram()
        {
            using (var game = StartMenu())
            {
                // Written into the list, not added: only exit itself saves it
                PinballGame.ScoreShare.Names[0] = "SAM";
                // Item 5 exits. A fresh ScoreShare built with null reads back SAM, which shows
                // that exit wrote the list.
                Select(game, 5);
                Assert.True(game.IsExiting);
                Assert.Equal("SAM", new ScoreSharing.ScoreShare(null).Names[0]);
            }
        }
    }
}
