/*
 * Starts a game on the Silo table through TableTests.StartGame. Each test scores by passing shape
 * ids to the table's HandleTouch and advances time with game.Run so timed awards and lights can
 * settle. It then checks score gains, private table fields read by name, and light states.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pinball360.Base;
using Xunit;
using Silo = Pinball.PinballTable_Silo;

namespace Pinball360.Tests
{
    /// <summary>
    /// The Silo's rules, fed through the table's own touch handler while the ball rests on the plunger.
    /// </summary>
    public class RulesTests
    {
        /// <summary>
        /// Sums the score gained over every touch given, so a sequence such as 342 then 85 yields
        /// one combined gain. Each touch passes 0f as its second argument.
        /// </summary>
        static long Touch(TestGame game, params int[] shapes)
        {
            long score = TableTests.Player(game).Score;
            foreach (var shape in shapes)
                TestGame.Call(TableTests.Table(game), "HandleTouch", shape, 0f);
            return TableTests.Player(game).Score - score;
        }

        /// <summary>
        /// The Dictionary indexer throws KeyNotFoundException for an id that has no light.
        /// </summary>
        static TableLight Light(TestGame game, int id)
        {
            return TableTests.Get<Dictionary<int, TableLight>>(TableTests.Table(game), "lights")[id];
        }

        static T Table<T>(TestGame game, string field)
        {
            return TableTests.Get<T>(TableTests.Table(game), field);
        }

        [Fact]
        public void DropTargetBanksCompleteWhenAllTheirTargetsAreDown()
        {
            using (var game = TableTests.StartGame())
            {
                // 294 alone scores 5000 and leaves bank 1 open. Adding 291 completes the bank, and
                // after 0.5 s the score holds that touch's 5000 plus a 10000 bank award.
                Assert.Equal(5000, Touch(game, 294));
                game.Run(0.5f);
                Assert.False(Table<bool>(game, "drop1Completed"));
                long score = TableTests.Player(game).Score;
                Touch(game, 291);
                game.Run(0.5f);
                Assert.True(Table<bool>(game, "drop1Completed"));
                Assert.Equal(score + 5000 + 10000, TableTests.Player(game).Score);

                Touch(game, 315, 316, 317, 318, 300, 303, 306, 309);
                game.Run(0.5f);
                Assert.True(Table<bool>(game, "drop2Completed"));
                Assert.True(Table<bool>(game, "drop3Completed"));
                // The [0..5] range takes the first five collectHardboiled entries.
                Assert.Equal(new[] { true, false, true, false, true }, Table<bool[]>(game, "collectHardboiled")[0..5]);
                game.Run(1f);
                Assert.Equal(TableLightState.Off, Light(game, Silo.LightDrop2A).State);
            }
        }

        [Fact]
        public void HardboiledLettersCollectedAtTheSubwayShowUntilTheNextGame()
        {
            using (var game = TableTests.StartGame())
            {
                // Bank 1 is completed and the subway light is forced to flicker, so the subway
                // pass of 342 then 85 collects the first letter.
                Touch(game, 294, 291);
                game.Run(0.5f);
                Light(game, Silo.LightSubway).Set(TableLightState.Flicker, 0.15f);
                Touch(game, 342, 85);
                var display = Table<ScoreDisplay>(game, "scoreDisplay");
                var letters = TableTests.Get<bool[]>(display, "letters");
                Assert.True(letters[0]);

                // The 10.5 s passes the ten-second window in which a lost ball is shot again.
                // Draining ball 3 with no score or bonus then ends the game. Three seconds later,
                // Start must show Join with every letter cleared.
                TestGame.Call(TableTests.Table(game), "StartPlay");
                game.Run(10.5f);
                var player = TableTests.Player(game);
                player.Score = player.Bonus = 0;
                player.BallNumber = 3;
                TableTests.Drain(game);
                game.Run(3f);
                game.Press(1, Buttons.Start);
                Assert.Equal(ScoreDisplayState.Join, TableTests.Get<ScoreDisplayState>(display, "state"));
                Assert.DoesNotContain(true, letters);
            }
        }

        [Fact]
        public void SubwayAndRampLaddersScoreInStepsAndLightTheBonusHoles()
        {
            using (var game = TableTests.StartGame())
            {
                // 85 without a 342 before it scores nothing, so only the pair advances the subway
                // ladder. After the sixth step, hole C flickers.
                Assert.Equal(0, Touch(game, 85));
                foreach (long step in new long[] { 50000, 100000, 250000, 500000, 750000, 1000000 })
                {
                    Assert.Equal(step, Touch(game, 342, 85));
                    game.Run(1.5f);
                }
                Assert.Equal(TableLightState.Flicker, Light(game, Silo.LightHoleC).State);

                foreach (long step in new long[] { 20000, 20000, 50000 })
                {
                    // The ramp touches 328 and 67 each climb a three-step ladder. After the third
                    // 67 touch, hole B flickers.
                    Assert.Equal(step, Touch(game, 328));
                    game.Run(4.5f);
                }
                foreach (long step in new long[] { 10000, 10000, 25000 })
                {
                    Assert.Equal(step, Touch(game, 67));
                    game.Run(1.5f);
                }
                Assert.Equal(TableLightState.Flicker, Light(game, Silo.LightHoleB).State);
            }
        }

        [Fact]
        public void SkillShotsLightLettersAndEveryFullRowStepsTheBonusMultiplier()
        {
            using (var game = TableTests.StartGame())
            {
                // Adding 1 to skillShot gives shot values that start at 1, and the lit light is
                // LightSkillShotA + skillShot. For example, skillShot 1 gives shot 2, touches 284
                // then 287 for 25000, and lights LightSkillShotA + 1.
                int shot = Table<int>(game, "skillShot") + 1;
                Assert.Equal(25000, Touch(game, 282 + shot, 285 + shot));
                game.Run(0.5f);
                Assert.Equal(TableLightState.On, Light(game, Silo.LightSkillShotA + shot - 1).State);

                // Each pass lights all three letters: 283/286, 284/287 and 285/288. The multiplier
                // goes 2, 3, 4, 6, 8 and then stays at 8, so the sixth full row raises nothing.
                foreach (int multiplier in new[] { 2, 3, 4, 6, 8, 8 })
                {
                    for (int letter = 1; letter <= 3; letter++)
                        Touch(game, 282 + letter, 285 + letter);
                    game.Run(1.5f);
                    Assert.Equal(multiplier, TableTests.Player(game).BonusMultiplier);
                }
            }
        }

        [Fact]
        public void TheHolesHoldScoreGiveAnExtraBallTheJackpotAndStartACrimeSpree()
        {
            using (var game = TableTests.StartGame())
            {
                var player = TableTests.Player(game);
                var display = Table<ScoreDisplay>(game, "scoreDisplay");
                // 142 scores 100000 and holds the ball with Frozen1, and 2.1 s later the ball is
                // free again.
                Assert.Equal(100000, Touch(game, 142));
                Assert.True(TableTests.Ball(game).Frozen1);
                game.Run(2.1f);
                Assert.False(TableTests.Ball(game).Frozen1);

                // Forcing one hole light to flicker picks what the hole at 277 awards. A starts a
                // crime spree, B sets holdBonus, C pays the bonus, D sets extraBall, and E pays
                // the jackpot.
                Light(game, Silo.LightHoleA).Set(TableLightState.Flicker, 0.15f);
                Touch(game, 277);
                Assert.True(Table<bool>(game, "crimeSpree"));
                game.Run(2.1f);
                Assert.False(TableTests.Ball(game).Frozen2);
                // During the spree, 327 scores nothing at once. After 30 s the spree is over and
                // exactly 1000000 has been added.
                Assert.Equal(0, Touch(game, 327));
                long score = player.Score;
                game.Run(30f);
                Assert.False(Table<bool>(game, "crimeSpree"));
                Assert.Equal(score + 1000000, player.Score);

                Light(game, Silo.LightHoleB).Set(TableLightState.Flicker, 0.15f);
                Touch(game, 277);
                Assert.True(Table<bool>(game, "holdBonus"));
                game.Run(2.1f);

                player.Bonus = 1000;
                player.BonusMultiplier = 2;
                Light(game, Silo.LightHoleC).Set(TableLightState.Flicker, 0.15f);
                // The expected gain is 6000 + (1000 + 1000) × 2 = 10000, with Bonus 1000 and
                // multiplier 2. The same 6000 comes with the jackpot hole below.
                Assert.Equal(6000 + (1000 + 1000) * 2, Touch(game, 277));
                game.Run(2.1f);

                Light(game, Silo.LightHoleD).Set(TableLightState.Flicker, 0.15f);
                Touch(game, 277);
                Assert.True(Table<bool>(game, "extraBall"));
                Assert.Equal(TableLightState.On, Light(game, Silo.LightExtraBallMiddle).State);
                game.Run(2.1f);

                // The jackpot is read before the touch, because the award pays its current value
                // and leaves it at 50000000.
                long jackpot = Table<long>(game, "jackpot");
                Light(game, Silo.LightHoleE).Set(TableLightState.Flicker, 0.15f);
                Assert.Equal(6000 + jackpot, Touch(game, 277));
                Assert.Equal(50000000, Table<long>(game, "jackpot"));
            }
        }

        [Fact]
        public void ThreeCombosLightTheExtraBall()
        {
            using (var game = TableTests.StartGame())
            {
                // The first 328 scores nothing that is checked. The next three touches score
                // 500000, 600000 and 400000, and hole D flickers only after the third.
                Touch(game, 328);
                Assert.Equal(500000, Touch(game, 328));
                Assert.Equal(600000, Touch(game, 327));
                Assert.NotEqual(TableLightState.Flicker, Light(game, Silo.LightHoleD).State);
                Assert.Equal(400000, Touch(game, 67));
                Assert.Equal(TableLightState.Flicker, Light(game, Silo.LightHoleD).State);
            }
        }

        [Fact]
        public void ABallLostInTheFirstTenSecondsIsShotAgain()
        {
            using (var game = TableTests.StartGame())
            {
                var table = TableTests.Table(game);
                // A crime spree is started 2 s into play. Draining 4.5 s later must give
                // StateNewBall, end the spree and leave the score as it was.
                TestGame.Call(table, "StartPlay");
                game.Run(2f);
                Light(game, Silo.LightHoleA).Set(TableLightState.Flicker, 0.15f);
                Touch(game, 277, 327);
                long score = TableTests.Player(game).Score;
                game.Run(2.5f);
                TableTests.Drain(game);
                Assert.Equal(PinballTableState.StateNewBall, Table<PinballTableState>(game, "state"));
                Assert.False(Table<bool>(game, "crimeSpree"));
                Assert.Equal(score, TableTests.Player(game).Score);
                // After 5 s the plunger holds ball 1 again, so the lost ball was not counted.
                game.Run(5f);
                Assert.Equal(PinballTableState.StatePlunger, Table<PinballTableState>(game, "state"));
                Assert.Equal(1, TableTests.Player(game).BallNumber);

                // On the replayed ball, LightExtraBallMiddle flickers at 1 s. A drain at 10.5 s,
                // after the ten-second window, ends in StateBallOut.
                TestGame.Call(table, "StartPlay");
                game.Run(1f);
                Assert.Equal(TableLightState.Flicker, Light(game, Silo.LightExtraBallMiddle).State);
                game.Run(9.5f);
                TableTests.Drain(game);
                Assert.Equal(PinballTableState.StateBallOut, Table<PinballTableState>(game, "state"));
            }
        }

        [Fact]
        public void RepeatedNudgesWarnThenTilt()
        {
            using (var game = TableTests.StartGame())
            {
                TestGame.Call(TableTests.Table(game), "StartPlay");
                // Frozen1 keeps the ball still, so only the B nudges affect the table. Three
                // nudges leave it untilted, the fourth tilts it, and 3 s later the display shows
                // Tilt.
                TableTests.Ball(game).Frozen1 = true;
                game.Press(1, Buttons.B);
                game.Press(1, Buttons.B);
                game.Press(1, Buttons.B);
                Assert.False(Table<bool>(game, "isTilted"));
                game.Press(1, Buttons.B);
                Assert.True(Table<bool>(game, "isTilted"));
                game.Run(3f);
                Assert.Equal(ScoreDisplayState.Tilt, TableTests.Get<ScoreDisplayState>(Table<ScoreDisplay>(game, "scoreDisplay"), "state"));
            }
        }

        [Fact]
        public void ARaisedFlipperReturnsTheBallAndASensorTouchScores()
        {
            using (var game = TableTests.StartGame())
            {
                TestGame.Call(TableTests.Table(game), "StartPlay");
                var ball = TableTests.Ball(game);
                // The ball rests on layer 0 at (12, 41.5), and the left trigger is held after 0.25
                // s. The lowest y reached in the next 60 frames must drop below 30.
                ball.Layer = 0;
                ball.Position = new Vector2(12f, 41.5f);
                ball.Stop();
                game.Run(0.25f);
                game.Set(1, Buttons.LeftTrigger, true);
                float top = ball.Position.Y;
                for (int i = 0; i < 60; i++)
                {
                    game.Run(TestGame.Frame);
                    top = MathHelper.Min(top, ball.Position.Y);
                }
                Assert.True(top < 30f);

                long score = TableTests.Player(game).Score;
                // Moving the ball to (4.75, 38.4) and running two frames must add at least 115
                // points. The check allows more, since other scoring may add to it.
                ball.Position = new Vector2(4.75f, 38.4f);
                game.Run(TestGame.Frame * 2);
                Assert.True(TableTests.Player(game).Score >= score + 115);
            }
        }
    }
}
