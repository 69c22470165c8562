/*
 * Drives the Silo table end to end inside a real TestGame. Each test enters the game state,
 * presses virtual pad buttons or keys, runs whole seconds of fixed frames, and then reads the
 * table's private members by reflection to check its state, flippers, scores and the hiscore list.
 * StartGame brings a game to the point where a ball rests on the plunger. Drain moves the ball and
 * runs one frame so the table's own handling ends that ball. Table, Ball and Player read the
 * current state's table, its pinball and the player whose turn it is, so they are valid only while
 * the game state is current.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Pinball360.Base;
using Xunit;

namespace Pinball360.Tests
{
    /// <summary>
    /// The Silo table as GameState_Game builds it, played through the virtual pads and the table's own handlers.
    /// </summary>
    public class TableTests
    {
        /// <summary>
        /// Reads the private table of whatever state is current; if that state has no such member,
        /// TestGame.Get throws MissingMemberException.
        /// </summary>
        internal static object Table(TestGame game)
        {
            return TestGame.Get(game.State, "table");
        }

        /// <summary>
        /// The cast throws InvalidCastException when the member holds another type, so a renamed or
        /// retyped field fails the test at once.
        /// </summary>
        internal static T Get<T>(object target, string name)
        {
            return (T)TestGame.Get(target, name);
        }

        // The game state is entered as the menu enters it; pads 1..players join and the first ball rests on the plunger.
        internal static TestGame StartGame(int players = 1)
        {
            // The game is constructed with one virtual pad per player, so the joins below have a
            // pad to press on.
            var game = new TestGame(players);
            // Enters the game state through the private state manager rather than through the
            // menu's buttons.
            TestGame.Call(TestGame.Get(game, "states"), "ChangeTo", "Game");
            game.Run(0.5f);
            for (int pad = 1; pad <= players; pad++)
                game.Press(pad, Buttons.Start);
            // After every pad has pressed Start, pad one holds Start for 1.5 s and then releases
            // it.
            game.Set(1, Buttons.Start, true);
            game.Run(1.5f);
            game.Set(1, Buttons.Start, false);
            // Five more seconds let the table settle; the assert then makes every caller begin
            // from the plunger state rather than mid-transition.
            game.Run(5f);
            Assert.Equal(PinballTableState.StatePlunger, Get<PinballTableState>(Table(game), "state"));
            return game;
        }

        internal static Pinball360.Base.Pinball Ball(TestGame game)
        {
            return Get<Pinball360.Base.Pinball>(Table(game), "pinball");
        }

        internal static Player Player(TestGame game)
        {
            return Get<Player>(Table(game), "player");
        }

        internal static void Drain(TestGame game)
        {
            // Run(Frame) loops exactly once, so the table's next update is the first to see the
            // ball at (16, 56); callers then run further seconds while the table finishes the
            // ball.
            Ball(game).Position = new Vector2(16f, 56f);
            game.Run(TestGame.Frame);
        }

        [Fact]
        public void PlayersJoinTheBallIsLaunchedFlippedNudgedAndDrains()
        {
            var game = new TestGame();
            using (game)
            {
                // Starts from the game's own startup rather than from StartGame; after the A press
                // and the 1.5 s run, the current state must hold a table or Table throws.
                game.Run(7.5f);
                game.Press(1, Buttons.A);
                game.Run(1.5f);
                var table = Table(game);
                var display = Get<ScoreDisplay>(table, "scoreDisplay");
                game.Press(1, Buttons.Start);
                // The join shows on the score display right after the press, before any further
                // frames.
                Assert.True(display.Player1Joined);
                game.Run(5f);
                Assert.Equal(1, Player(game).BallNumber);
                game.Run(4f);
                Assert.True(Get<bool>(table, "ballOnPlunger"));
                // Holding X for 0.2 s must raise peekPos above 0.5.
                game.Set(1, Buttons.X, true);
                game.Run(0.2f);
                Assert.True(Get<float>(table, "peekPos") > 0.5f);
                game.Set(1, Buttons.X, false);

                // Holding A for 1 s and releasing it launches the ball; 1.5 s later the table must
                // be in play with the ball on layer 0.
                game.Set(1, Buttons.A, true);
                game.Run(1f);
                game.Set(1, Buttons.A, false);
                game.Run(1.5f);
                Assert.Equal(PinballTableState.StatePlay, Get<PinballTableState>(table, "state"));
                Assert.Equal(0, Ball(game).Layer);

                // Find returns null if no flipper has IsLeft false, and the next line would then
                // throw.
                var right = Get<List<Flipper>>(table, "flippers").Find(f => !f.IsLeft);
                float rest = right.Rotation;
                game.Set(1, Buttons.RightTrigger, true);
                game.Run(0.2f);
                // A held right trigger must turn the right flipper more than 0.5 past its rest
                // rotation within 0.2 s.
                Assert.True(right.Rotation > rest + 0.5f);
                game.Set(1, Buttons.RightTrigger, false);

                game.Press(1, Buttons.B);
                // A single B press must push the tilt meter above 0.5.
                Assert.True(Get<float>(table, "tiltMeter") > 0.5f);
                int zoom = Settings.ZoomOut;
                game.Press(1, Buttons.Y);
                // Y steps ZoomOut through 0, 1 and 2 and wraps around, so from 2 the expected
                // value is (2 + 1) % 3 = 0.
                Assert.Equal((zoom + 1) % 3, Settings.ZoomOut);
                game.Set(1, Buttons.DPadUp, true);
                game.Run(0.3f);
                game.Set(1, Buttons.DPadUp, false);
                Assert.True(display.ExtraPixels > 0f);

                // At most 3600 frames, which is 60 s at 1/60 s, wait for the ball to leave play;
                // the 8 s after that cover the table's return to the plunger.
                for (int i = 0; i < 3600 && Get<PinballTableState>(table, "state") == PinballTableState.StatePlay; i++)
                    game.Run(TestGame.Frame);
                game.Run(8f);
                Assert.Equal(PinballTableState.StatePlunger, Get<PinballTableState>(table, "state"));
            }
        }
    
        // The table's physics debug view draws a circle at world (16, 16) and a square around it at 1280/32 pixels a unit
        [Fact]
        public void ThePhysicsDebugViewFillsCirclesAndPolygons()
        {
            using (var game = new TestGame())
            {
                TestGame.Call(TestGame.Get(game, "states"), "ChangeTo", "Game");
                var renderer = TestGame.Get(Table(game), "physicsRenderer");
                // A scroll of 0 leaves world points unshifted when they are mapped to the screen.
                renderer.GetType().GetProperty("ScrollPosition").SetValue(renderer, 0f);
                // The 1280 × 720 target matches the 1280-pixel width that the scale in the comment
                // above is based on.
                var target = new RenderTarget2D(game.GraphicsDevice, 1280, 720);
                var pixels = new Color[1280 * 720];
                // The six-item set goes to DrawSolidCircle and the five-item set to
                // DrawSolidPolygon; Call picks the method by name and by argument count.
                foreach (var args in new[] {
                    new object[] { new Vector2(16f, 16f), 2f, Vector2.UnitX, 1f, 1f, 1f },
                    new object[] { new[] { new Vector2(14f, 14f), new Vector2(18f, 14f), new Vector2(18f, 18f), new Vector2(14f, 18f) }, 4, 1f, 1f, 1f } })
                {
                    game.GraphicsDevice.SetRenderTarget(target);
                    game.GraphicsDevice.Clear(Color.Black);
                    TestGame.Call(renderer, args.Length == 6 ? "DrawSolidCircle" : "DrawSolidPolygon", args);
                    // The render target is unset before GetData, so drawing into the target has
                    // finished when its pixels are read.
                    game.GraphicsDevice.SetRenderTarget(null);
                    target.GetData(pixels);
                    // Each point is indexed row by row: (640, 360) is 360 × 1280 + 640 = 461440.
                    // Both shapes must cover all four points.
                    foreach (var point in new[] { new Point(640, 360), new Point(580, 350), new Point(690, 390), new Point(660, 310) })
                        Assert.NotEqual(Color.Black, pixels[point.Y * 1280 + point.X]);
                }
            }
        }

        [Fact]
        public void QuitDialogBReturnsAEndsToTheInviteXGoesToTheMenu()
        {
            using (var game = StartGame())
            {
                var table = Table(game);
                // Back opens the quit dialog from the plunger state, and B closes it again with
                // the ball still on the plunger.
                game.Press(1, Buttons.Back);
                Assert.Equal(PinballTableState.StateQuit, Get<PinballTableState>(table, "state"));
                game.Press(1, Buttons.B);
                Assert.Equal(PinballTableState.StatePlunger, Get<PinballTableState>(table, "state"));

                game.Press(1, Buttons.Back);
                // A in the dialog ends the game and leaves the table at the invite.
                game.Press(1, Buttons.A);
                Assert.Equal(PinballTableState.StateInvite, Get<PinballTableState>(table, "state"));

                // From the invite, pad one presses Start, 9 s pass, and Start is pressed again; X
                // then must leave for the menu state.
                game.Press(1, Buttons.Start);
                game.Run(9f);
                game.Press(1, Buttons.Start);
                game.Press(1, Buttons.X);
                Assert.IsType<GameState_Menu>(game.State);
            }
        }

        [Fact]
        public void InATrialTheFlippersLockFortySecondsIntoABall()
        {
            using (var game = StartGame())
            {
                var table = Table(game);
                // StartPlay is called directly, so play begins without a plunger launch.
                TestGame.Call(table, "StartPlay");
                Ball(game).Frozen1 = true;
                // The lock must still be off after 39 s and on after 41 s; this brackets the 40 s
                // in the test's name, which applies because TestGame starts every game in trial
                // mode.
                game.Run(39f);
                Assert.False(Get<ScoreDisplay>(table, "scoreDisplay").TrialLock);
                game.Run(2f);
                Assert.True(Get<ScoreDisplay>(table, "scoreDisplay").TrialLock);

                var left = Get<List<Flipper>>(table, "flippers").Find(f => f.IsLeft);
                float rest = left.Rotation;
                game.Set(1, Buttons.LeftTrigger, true);
                game.Run(0.3f);
                // While the lock is on, a held left trigger must leave the flipper's rotation
                // unchanged, compared exactly.
                Assert.Equal(rest, left.Rotation);
            }
        }

        [Fact]
        public void TwoPlayersTakeTurnsAndBothGuestsTypeTheirHiscoreNamesAtGameOver()
        {
            using (var game = StartGame(2))
            {
                var table = Table(game);
                var players = Get<List<Player>>(table, "players");
                TestGame.Call(table, "StartPlay");
                game.Run(10.5f);
                players[0].Score = 3500000;
                players[0].Bonus = 1000;
                players[0].BonusMultiplier = 3;
                // The drain adds bonus times multiplier to the score: 3500000 + 1000 × 3 =
                // 3503000. The turn then passes to the second player.
                Drain(game);
                game.Run(2.5f);
                Assert.Equal(3503000, players[0].Score);
                Assert.Same(players[1], Player(game));

                game.Run(5f);
                TestGame.Call(table, "StartPlay");
                game.Run(10.5f);
                // Setting both ball numbers to 3 makes this drain end the game for both players.
                players[0].BallNumber = players[1].BallNumber = 3;
                players[1].Score = 2500000;
                Drain(game);
                game.Run(3f);

                // Player one types a name over the default, kept without its punctuation; player two backs out and keeps the player's name
                Assert.True(Guide.IsVisible);
                // Eight backspaces clear the default name before the new one is typed, and Enter
                // submits it; the guide then stays open for the second player, whose Escape closes
                // it.
                game.Type("\b\b\b\b\b\b\b\bMarlowe, P.I.\r");
                Assert.True(Guide.IsVisible);
                game.Type("Vivian\x1b");
                Assert.False(Guide.IsVisible);
                Assert.Equal(PinballTableState.StateInvite, Get<PinballTableState>(table, "state"));
                // Each name lands at the index of its placement: 4 for the first player's score
                // and 6 for the second's.
                Assert.Equal("Marlowe PI", Settings.HiscoreNames[4]);
                Assert.Equal(3503000, Settings.HiscoreScores[4]);
                Assert.Equal("PLAYER 2", Settings.HiscoreNames[6]);
                var display = Get<ScoreDisplay>(table, "scoreDisplay");
                // The score display keeps the typed name, punctuation included, while the hiscore
                // list stores the stripped form.
                Assert.Equal("Marlowe, P.I.", display.Player1Name);
                Assert.Equal(4, display.Player1FinalPlacement);
                Assert.Equal(6, display.Player2FinalPlacement);
            }
        }

        [Fact]
        public void APlayerWithoutAHiscoreGetsNoPlaceAndNoKeyboard()
        {
            using (var game = StartGame())
            {
                var table = Table(game);
                TestGame.Call(table, "StartPlay");
                game.Run(10.5f);
                Player(game).BallNumber = 3;
                Drain(game);
                // With a score of 0 the game over shows no keyboard, gives a placement of -1 and
                // goes straight to the invite.
                game.Run(2.2f);
                Assert.False(Guide.IsVisible);
                Assert.Equal(-1, Get<ScoreDisplay>(table, "scoreDisplay").Player1FinalPlacement);
                Assert.Equal(PinballTableState.StateInvite, Get<PinballTableState>(table, "state"));
                // The last entry still holds its default name, so the list was not changed.
                Assert.Equal("Frank McCloud", Settings.HiscoreNames[24]);
            }
        }

        [Fact]
        public void ASignedInGamersFullVersionScoreIsSharedSavedAndReadBack()
        {
            using (var game = new TestGame())
            {
                // Full version with a gamer signed in on pad one; score sharing must be running
                // one tenth of a second later.
                Guide.IsTrialMode = false;
                Guide.ShowSignIn(1, false);
                game.Run(0.1f);
                Assert.True(PinballGame.ScoreShare.IsRunning);

                TestGame.Call(TestGame.Get(game, "states"), "ChangeTo", "Game");
                game.Run(0.5f);
                game.Press(1, Buttons.Start);
                game.Run(10f);
                var table = Table(game);
                TestGame.Call(table, "StartPlay");
                game.Run(10.5f);
                // This score is the one expected in slot 0 of the shared table after the game
                // ends.
                Player(game).Score = 123456;
                Player(game).BallNumber = 3;
                Drain(game);
                game.Run(2.5f);

                Assert.Equal("GAMER1", PinballGame.ScoreShare.Names[0]);
                // A fresh ScoreShare built with null must load the same name and score, which
                // shows the shared table was saved.
                var readBack = new ScoreSharing.ScoreShare(null);
                Assert.Equal("GAMER1", readBack.Names[0]);
                Assert.Equal(123456, readBack.Scores[0]);
            }
        }

        [Fact]
        public void TheTweakerKeysChangeFlipperAngleAndTorques()
        {
            using (var game = new TestGame())
            {
                TestGame.Call(TestGame.Get(game, "states"), "ChangeTo", "Game");
                var physics = PhysicalConstants.Instance;
                float angle = physics.FlipperMaxAngle, left = physics.LeftFlipperTorque, right = physics.RightFlipperTorque;
                // Comma, open bracket and quote must change angle by +0.5, left torque by +500 and
                // right torque by -500.
                game.PressKey(Keys.OemComma);
                game.PressKey(Keys.OemOpenBrackets);
                game.PressKey(Keys.OemQuotes);
                Assert.Equal(angle + 0.5f, physics.FlipperMaxAngle);
                Assert.Equal(left + 500f, physics.LeftFlipperTorque);
                Assert.Equal(right - 500f, physics.RightFlipperTorque);
                // PhysicalConstants.Instance is shared across tests and TestGame's constructor
                // does not reset it, so the old values are put back here.
                physics.FlipperMaxAngle = angle;
                physics.LeftFlipperTorque = left;
                physics.RightFlipperTorque = right;
            }
        }
    }
}
