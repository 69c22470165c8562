/*
 * Implements the Silo table's scoring rules and light modes, using the light array itself as game
 * state: a flickering hole light (HoleA to HoleE) means an award is ready to collect, and the gun
 * hole branch of Hold collects every one that is flickering. Drop targets, mushroom bumpers,
 * bounce boxes, ramps and skill-shot sensors add to player.Score and player.Bonus and may light a
 * hole through the PossiblyEnable methods. Delayed effects such as light animations, ball ejects
 * and follow-up actions are queued on timers with a delay in seconds. Crime spree mode saves ten
 * ramp and lane lights with PushLights, animates them, and restores them with PopLights when
 * OnCrimeSpreeEnded runs.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Pinball360;
using Pinball360.Base;

namespace Pinball
{
    public partial class PinballTable_Silo : PinballTable
    {
        /// <summary>
        /// Snapshots State and FlickerPeriod of the ten ramp, subway and side-lane lights that
        /// crime spree animates. The collection is cleared first so each key is added once per
        /// snapshot.
        /// </summary>
        private void PushLights()
        {
            lightsSave.Clear();
            lightsSave.Add(LightLeftRamp, new LightState(lights[LightLeftRamp]));
            lightsSave.Add(LightRightRampA, new LightState(lights[LightRightRampA]));
            lightsSave.Add(LightRightRampB, new LightState(lights[LightRightRampB]));
            lightsSave.Add(LightRightRampC, new LightState(lights[LightRightRampC]));
            lightsSave.Add(LightSubway, new LightState(lights[LightSubway]));
            lightsSave.Add(LightSideLaneA, new LightState(lights[LightSideLaneA]));
            lightsSave.Add(LightSideLaneB, new LightState(lights[LightSideLaneB]));
            lightsSave.Add(LightSideLaneC, new LightState(lights[LightSideLaneC]));
            lightsSave.Add(LightSideLaneD, new LightState(lights[LightSideLaneD]));
            lightsSave.Add(LightSideLaneE, new LightState(lights[LightSideLaneE]));
        }

        /// <summary>
        /// Puts back the State and FlickerPeriod saved by PushLights, so PushLights must have run
        /// first. HoleA and the extra-ball lights are not in the snapshot and are reset separately
        /// by OnCrimeSpreeEnded.
        /// </summary>
        private void PopLights()
        {
            lights[LightLeftRamp].State = lightsSave[LightLeftRamp].State;
            lights[LightRightRampA].State = lightsSave[LightRightRampA].State;
            lights[LightRightRampB].State = lightsSave[LightRightRampB].State;
            lights[LightRightRampC].State = lightsSave[LightRightRampC].State;
            lights[LightSubway].State = lightsSave[LightSubway].State;
            lights[LightSideLaneA].State = lightsSave[LightSideLaneA].State;
            lights[LightSideLaneB].State = lightsSave[LightSideLaneB].State;
            lights[LightSideLaneC].State = lightsSave[LightSideLaneC].State;
            lights[LightSideLaneD].State = lightsSave[LightSideLaneD].State;
            lights[LightSideLaneE].State = lightsSave[LightSideLaneE].State;
            lights[LightLeftRamp].FlickerPeriod = lightsSave[LightLeftRamp].FlickerPeriod;
            lights[LightRightRampA].FlickerPeriod = lightsSave[LightRightRampA].FlickerPeriod;
            lights[LightRightRampB].FlickerPeriod = lightsSave[LightRightRampB].FlickerPeriod;
            lights[LightRightRampC].FlickerPeriod = lightsSave[LightRightRampC].FlickerPeriod;
            lights[LightSubway].FlickerPeriod = lightsSave[LightSubway].FlickerPeriod;
            lights[LightSideLaneA].FlickerPeriod = lightsSave[LightSideLaneA].FlickerPeriod;
            lights[LightSideLaneB].FlickerPeriod = lightsSave[LightSideLaneB].FlickerPeriod;
            lights[LightSideLaneC].FlickerPeriod = lightsSave[LightSideLaneC].FlickerPeriod;
            lights[LightSideLaneD].FlickerPeriod = lightsSave[LightSideLaneD].FlickerPeriod;
            lights[LightSideLaneE].FlickerPeriod = lightsSave[LightSideLaneE].FlickerPeriod;
        }

        /// <summary>
        /// Ends an active crime spree and does nothing otherwise. Points banked in crimeSpreeScore
        /// by LeftRamp are added to the score only when the sender is not this table, so the table
        /// can pass itself to end the mode without paying out.
        /// </summary>
        private void OnCrimeSpreeEnded(object sender, EventArgs e)
        {
            if (crimeSpree)
            {
                if (sender != this)
                {
                    player.Score += crimeSpreeScore;
                    scoreDisplay.Score = player.Score;
                }
                // The flag is cleared before the lights are restored, so a second call with the
                // spree already over leaves the lights unchanged.
                crimeSpree = false;
                PopLights();
                lights[LightHoleA].Set(TableLightState.Off);
                lights[LightExtraBallLeft].Set(TableLightState.Off, 0.2f);
                lights[LightExtraBallRight].Set(TableLightState.Off, 0.2f);
            }
        }

        /// <summary>
        /// Starts crime spree, which HoleA starts when collected at the gun hole. The guard keeps a
        /// second start from taking a new snapshot of lights that are already flickering and
        /// overwriting the real pre-spree states.
        /// </summary>
        private void CrimeSpree()
        {
            if (crimeSpree)
                return;
            lights[LightHoleA].Set(TableLightState.On);
            // The snapshot is taken before any spree flicker is set, so PopLights returns each
            // light to its state from before the mode.
            PushLights();
            lights[LightLeftRamp].Set(TableLightState.Flicker, 0.1f);
            lights[LightSubway].Set(TableLightState.Flicker, 0.1f);
            // The third argument steps by a third of the 0.24 period (0, 0.08, 0.16), so the three
            // right-ramp lights flicker staggered instead of together. The side lanes do the same
            // with 0.3 and steps of 0.06.
            lights[LightRightRampA].Set(TableLightState.Flicker, 0.24f, 0.0f);
            lights[LightRightRampB].Set(TableLightState.Flicker, 0.24f, 0.08f);
            lights[LightRightRampC].Set(TableLightState.Flicker, 0.24f, 0.16f);
            // Side lanes D and E keep their current state during the spree but are still saved and
            // restored.
            lights[LightSideLaneA].Set(TableLightState.Flicker, 0.3f, 0.0f);
            lights[LightSideLaneB].Set(TableLightState.Flicker, 0.3f, 0.06f);
            lights[LightSideLaneC].Set(TableLightState.Flicker, 0.3f, 0.12f);
            lights[LightExtraBallLeft].Set(TableLightState.Flicker, 0.2f);
            lights[LightExtraBallRight].Set(TableLightState.Flicker, 0.2f);

            // Spree points start at zero and build up in LeftRamp until OnCrimeSpreeEnded pays
            // them out.
            crimeSpree = true;
            crimeSpreeScore = 0;
            scoreDisplay.SetState(ScoreDisplayState.PlayingCrimeSpree);
        }


        /// <summary>
        /// Marks one hardboiled slot as ready to collect and flickers the subway and left ramp
        /// lights. LeftRamp sees that flicker and lights hardboiled lights 6 to 10 for slots 0 to
        /// 4.
        /// </summary>
        private void EnableHardboiledCollect(int index)
        {
            collectHardboiled[index] = true;
            lights[LightSubway].Set(TableLightState.Flicker, 0.1f);
            lights[LightLeftRamp].Set(TableLightState.Flicker, 0.1f);
        }

        /// <summary>
        /// Handles a hit on a target of the first drop bank. Letter 2 maps to Drop1B and 3 to
        /// Drop1C; any other letter leaves index at 0.
        /// </summary>
        private void Drop1(int letter)
        {
            var index = 0;
            switch (letter)
            {
                case 2: index = PinballTable_Silo.LightDrop1B; break;
                case 3: index = PinballTable_Silo.LightDrop1C; break;
            }

            AudioService.PlaySound("DropTarget");
            // The light animates and drop1Action is queued only when the light was off, but score
            // and bonus are added on every hit.
            if (lights[index].State == TableLightState.Off)
                LightFlickerToOn(index, drop1Action);
            player.Score += 5000;
            player.Bonus += 101;
        }

        /// <summary>
        /// Second drop bank, letters 1 to 4 mapped to lights A to D. It works like Drop1 with a
        /// bonus of 301 and drop2Action as the follow-up.
        /// </summary>
        private void Drop2(int letter)
        {
            int index = 0;
            switch (letter)
            {
                case 1: index = PinballTable_Silo.LightDrop2A; break;
                case 2: index = PinballTable_Silo.LightDrop2B; break;
                case 3: index = PinballTable_Silo.LightDrop2C; break;
                case 4: index = PinballTable_Silo.LightDrop2D; break;
            }

            AudioService.PlaySound("DropTarget");
            if (lights[index].State == TableLightState.Off)
                LightFlickerToOn(index, drop2Action);
            player.Score += 5000;
            player.Bonus += 301;
        }

        /// <summary>
        /// Third drop bank, letters 1 to 4 mapped to lights A to D, with a bonus of 201 and
        /// drop3Action as the follow-up.
        /// </summary>
        private void Drop3(int letter)
        {
            int index = 0;
            switch (letter)
            {
                case 1: index = PinballTable_Silo.LightDrop3A; break;
                case 2: index = PinballTable_Silo.LightDrop3B; break;
                case 3: index = PinballTable_Silo.LightDrop3C; break;
                case 4: index = PinballTable_Silo.LightDrop3D; break;
            }

            AudioService.PlaySound("DropTarget");
            if (lights[index].State == TableLightState.Off)
                LightFlickerToOn(index, drop3Action);
            player.Score += 5000;
            player.Bonus += 201;
        }

        /// <summary>
        /// Lights the jackpot at HoleE when all ten hardboiled lights are not Off. Flicker counts
        /// as lit, so a light that LightFlickerToOn has just set to flicker already counts, before
        /// its 0.3 s timer turns it On.
        /// </summary>
        private void PossiblyEnableJackpot()
        {
            if (lights[PinballTable_Silo.LightHardboiled1].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled2].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled3].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled4].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled5].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled6].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled7].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled8].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled9].State != TableLightState.Off &&
                 lights[PinballTable_Silo.LightHardboiled10].State != TableLightState.Off)
            {
                lights[LightHoleE].Set(TableLightState.Flicker, 0.1f);
                // The message about the lit jackpot runs two seconds later through a timer, not at
                // once.
                timers.Add(2, showJackpotLitAction);
            }
        }

        /// <summary>
        /// Needs both the side lane and the right ramp completed. holdBonus is set only when HoleB
        /// is collected at the gun hole, so until then each call with both flags true shows the
        /// message and resets the flicker again.
        /// </summary>
        private void PossiblyEnableHoldBonus()
        {
            if (!holdBonus && sideLaneCompleted && rightRampCompleted)
            {
                scoreDisplay.ShowMessage("HOLD BONUS IS LIT", 3, 0.08f);
                lights[LightHoleB].Set(TableLightState.Flicker, 0.15f);
            }
        }

        /// <summary>
        /// Lights HoleC once the subway is completed, unless the score bonus has already been
        /// collected.
        /// </summary>
        private void PossiblyEnableScoreBonus()
        {
            if (!scoreBonus && subwayCompleted)
            {
                scoreDisplay.ShowMessage("SCORE BONUS IS LIT", 3, 0.08f);
                lights[LightHoleC].Set(TableLightState.Flicker, 0.15f);
            }
        }

        /// <summary>
        /// Counts the four combo flags and lights HoleD when at least three are set. For example,
        /// right-right, right-left and left-subway done with left-sidelane not done gives 3, which
        /// lights it; any two give 2, which does not.
        /// </summary>
        private void PossiblyEnableExtraBall()
        {
            if (!extraBall)
            {
                int completedCombos = 0;
                if (rightRightComboCompleted) completedCombos++;
                if (rightLeftComboCompleted) completedCombos++;
                if (leftSubwayComboCompleted) completedCombos++;
                if (leftSidelaneComboCompleted) completedCombos++;

                if (completedCombos >= 3)
                {
                    scoreDisplay.ShowMessage("EXTRA BALL IS LIT", 3, 0.08f);
                    lights[LightHoleD].Set(TableLightState.Flicker, 0.15f);
                }
            }
        }

        /// <summary>
        /// Zone 0 is the skyscraper hole and any other zone is the gun hole. Both freeze the ball
        /// with their own flag and queue a flicker timer at 1.4 s and an eject timer at 2.0 s.
        /// </summary>
        private void Hold(int zone)
        {
            if (zone == 0)
            {
                AudioService.PlaySound("Skyscraper");

                pinball.Frozen1 = true;
                timers.Add(1.4f, skyscraperHoleFlickerAction);
                timers.Add(2.0f, skyscraperHoleEjectAction);

                // The counter moves before the switch, so the first entry runs case 1. Case 4 sets
                // it back to 0, so entries cycle through 1, 2, 3, 4 and award n times 100 000
                // points and n times 1010 bonus.
                skyscraper++;

                switch (skyscraper)
                {
                    case 1: lights[PinballTable_Silo.LightSkyscraperD].Set(TableLightState.Flicker, 0.1f);
                        scoreDisplay.ShowMessage("100 000", 1.5f, 0.08f);
                        player.Score += 100000;
                        player.Bonus += 1010;
                        timers.Add(0.8f, skyscraper1Action);
                        break;
                    case 2: lights[PinballTable_Silo.LightSkyscraperC].Set(TableLightState.Flicker, 0.1f);
                        scoreDisplay.ShowMessage("200 000", 1.5f, 0.08f);
                        player.Score += 200000;
                        player.Bonus += 2020;
                        timers.Add(0.8f, skyscraper2Action);
                        break;
                    case 3: lights[PinballTable_Silo.LightSkyscraperB].Set(TableLightState.Flicker, 0.1f);
                        scoreDisplay.ShowMessage("300 000", 1.5f, 0.08f);
                        player.Score += 300000;
                        player.Bonus += 3030;
                        timers.Add(0.8f, skyscraper3Action);
                        break;
                    // On the fourth entry all four skyscraper lights flicker with a period of 0.2
                    // and offsets 0.05 apart, and 250 000 is added to the jackpot without showing
                    // it.
                    case 4:
                        scoreDisplay.ShowMessage("400 000", 1.5f, 0.08f);
                        player.Score += 400000;
                        player.Bonus += 4040;
                        lights[LightSkyscraperA].Set(TableLightState.Flicker, 0.2f, 0.0f);
                        lights[LightSkyscraperB].Set(TableLightState.Flicker, 0.2f, 0.05f);
                        lights[LightSkyscraperC].Set(TableLightState.Flicker, 0.2f, 0.10f);
                        lights[LightSkyscraperD].Set(TableLightState.Flicker, 0.2f, 0.15f);
                        timers.Add(1.0f, skyscraper4Action);
                        skyscraper = 0;
                        RaiseJackpot(250000, false);

                        // Light the ramp attack, unless it's already lit or crime spree is active
                        if (lights[LightHoleA].State == TableLightState.Off && !crimeSpree)
                        {
                            scoreDisplay.ShowMessage("RAMP ATTACK IS LIT", 3, 0.08f);
                            lights[LightHoleA].Set(TableLightState.Flicker, 0.15f);
                        }
                        break;
                }
            }
            else
            {
                // Gun hole. Each flickering hole light is checked in its own if, so one visit can
                // collect several awards, and a hole that is On (already collected) is skipped.
                AudioService.PlaySound("GunHole");

                player.Score += 6000;
                player.Bonus += 1000;

                // CrimeSpree sets HoleA On, so the spree cannot be collected again until HoleA is
                // back to flicker.
                if (lights[LightHoleA].State == TableLightState.Flicker)
                {
                    CrimeSpree();
                }

                if (lights[LightHoleB].State == TableLightState.Flicker)
                {
                    holdBonus = true;
                    scoreDisplay.ShowMessage("BONUS HELD", 2.5f, 0.1f);
                    lights[LightHoleB].Set(TableLightState.On);
                }
                if (lights[LightHoleC].State == TableLightState.Flicker)
                {
                    scoreBonus = true;
                    scoreDisplay.ShowMessage("BONUS SCORED", 2.5f, 0.1f);
                    // The bonus is paid at its current multiplier. For example, Bonus 12 000 at
                    // multiplier 3 adds 36 000.
                    player.Score += player.Bonus * player.BonusMultiplier;
                    lights[LightHoleC].Set(TableLightState.On);
                }
                if (lights[LightHoleD].State == TableLightState.Flicker)
                {
                    extraBall = true;
                    scoreDisplay.ShowMessage("EXTRA BALL", 2.5f, 0.1f);
                    lights[LightExtraBallMiddle].Set(TableLightState.On);
                    lights[LightHoleD].Set(TableLightState.On);
                }

                float offset = 0;

                // Collecting the jackpot delays the flicker and eject timers by offset, to 5.4 s
                // and 6.0 s, so the ball stays held while the jackpot lights run.
                // recoverFromJackpotAction fires at 5.5 s, before the eject.
                if (lights[LightHoleE].State == TableLightState.Flicker)
                {
                    offset = 4;
                    scoreDisplay.SetState(ScoreDisplayState.Jackpot);
                    // The player's saved copy of the lights is taken before JackpotLights changes
                    // them, and recoverFromJackpotAction runs afterwards.
                    player.PushLights(lights);
                    JackpotLights();
                    player.Score += jackpot;
                    // After the payout the jackpot does not return to zero but starts again at 50
                    // 000 000, and RaiseJackpot adds to it from there.
                    jackpot = 50000000;
                    timers.Add(5.5f, recoverFromJackpotAction);
                }
                pinball.Frozen2 = true;
                timers.Add(1.4f + offset, gunHoleFlickerAction);
                timers.Add(2.0f + offset, gunHoleEjectAction);
            }
        }
        /// <summary>
        /// On tilt, only a flickering middle extra-ball light is turned off; a light that is On
        /// stays on.
        /// </summary>
        protected override void Tilt()
        {
            if (lights[LightExtraBallMiddle].State == TableLightState.Flicker)
                lights[LightExtraBallMiddle].State = TableLightState.Off;
        }
        /// <summary>
        /// Mushroom bumper i (1 to 3). Hits that are tilted or slower than 12 are ignored, so a
        /// slow roll past a bumper does not fire it.
        /// </summary>
        private void Mushroom(int i)
        {
            if (isTilted) return;
            var velocity = pinball.Velocity;
            if (velocity < 12.0f) return;
            // Push grows linearly with speed: 12 gives 1.5, 71 gives 4.5, and the factor of 1.4
            // scales these to 2.1 and 6.3. There is no upper clamp, so faster balls keep getting a
            // stronger push.
            float push = (velocity - 12.0f) / 59.0f * 3.0f + 1.5f;
            push *= 1.4f;
            Vector2 direction = Vector2.Zero;
            switch (i)
            {
                // Each case is a bumper centre, and the direction points from that centre to the
                // ball, so the ball is pushed straight away from the bumper it hit.
                case 1: direction = pinball.Position - new Vector2(14.133333f, 11.716666f); break;
                case 2: direction = pinball.Position - new Vector2(19.283333f, 12.9f); break;
                case 3: direction = pinball.Position - new Vector2(15.283333f, 15.666666f); break;
            }
            direction.Normalize();
            direction *= push;

            // The ball is stopped before the impulse, so the incoming speed only sets the strength
            // and the new path is fully the outward direction.
            pinball.Stop();
            pinball.ApplyImpulse(direction);

            player.Score += 2500;
            player.Bonus += 333;

            switch (i)
            {
                // Sets that bumper's light value to full brightness (mushroomLights index i minus
                // 1).
                case 1: mushroomLights[0] = 1.0f; break;
                case 2: mushroomLights[1] = 1.0f; break;
                case 3: mushroomLights[2] = 1.0f; break;
            }

            // The sound plays only when mushroomTimer is zero or below, and then sets it to 0.06,
            // so hits within that time after a played sound stay silent as long as the timer is
            // still above zero.
            if (mushroomTimer <= 0.0f)
            {
                AudioService.PlaySound("MushroomBumper");
                mushroomTimer = 0.06f;
            }
            if (Settings.Vibration)
            {
                input.Vibrate(0.7f, 0.5f);
            }
        }
        /// <summary>
        /// Left or right bounce box. Hits that are tilted or slower than 30 are ignored.
        /// </summary>
        private void BounceBox(bool isLeft)
        {
            if (isTilted) return;
            var velocity = pinball.Velocity;
            if (velocity < 30.0f) return;

            if (isLeft)
                AudioService.PlaySound("BounceBoxLeft");
            else
                AudioService.PlaySound("BounceBoxRight");

            // Speed is capped at 60 before the push is computed: 30 gives 5/12.5 + 2 = 2.4, and 60
            // or more gives 35/12.5 + 2 = 4.8.
            float push = (Math.Min(velocity, 60) - 25.0f) / 12.5f + 2.0f;
            Vector2 direction = Vector2.Zero;
            // The centres are written as values divided by 32. Both boxes share the y value
            // 1350/32 and differ only in x.
            if (isLeft)
                direction = pinball.Position - new Vector2(95.0f / 32.0f, 1350.0f / 32.0f);
            else
                direction = pinball.Position - new Vector2(855.0f / 32.0f, 1350.0f / 32.0f);
            direction.Normalize();
            direction *= push;

            // The ball is stopped and pushed away from the box centre, the same as in Mushroom.
            pinball.Stop();
            pinball.ApplyImpulse(direction);
            player.Score += 1255;
            player.Bonus += 1255;

            if (Settings.Vibration)
            {
                input.Vibrate(0.4f, 0.5f);
            }

            // Index 0 is the left box's light and 1 the right one's, set to full brightness.
            if (isLeft)
                bounceBoxLights[0] = 1.0f;
            else
                bounceBoxLights[1] = 1.0f;
        }
        private void LightFlickerToOn(int light)
        {
            LightFlickerToOn(light, null);
        }
        /// <summary>
        /// Flickers the light quickly, then forces it On after 0.3 s and runs the optional action.
        /// The timer sets On even if the light was changed in the meantime, so callers that test
        /// for On (such as the skill-shot check) must run inside action.
        /// </summary>
        private void LightFlickerToOn(int light, Action action)
        {
            lights[light].Set(TableLightState.Flicker, 0.06f);
            timers.Add(0.3f, () =>
            {
                lights[light].Set(TableLightState.On);
                if (action != null)
                    action();
            });
        }
        private void Light3FlickerToOff(int light1, int light2, int light3)
        {
            Light3FlickerToOff(light1, light2, light3, null);
        }
        /// <summary>
        /// Flickers three lights with offsets one third of the 0.15 period apart, then after 1 s
        /// turns all three off and runs the optional action.
        /// </summary>
        private void Light3FlickerToOff(int light1, int light2, int light3, Action action)
        {
            lights[light1].Set(TableLightState.Flicker, 0.15f, 0.0f);
            lights[light2].Set(TableLightState.Flicker, 0.15f, 0.05f);
            lights[light3].Set(TableLightState.Flicker, 0.15f, 0.1f);
            timers.Add(1.0f, () =>
            {
                lights[light1].Set(TableLightState.Off);
                lights[light2].Set(TableLightState.Off);
                lights[light3].Set(TableLightState.Off);
                if (action != null)
                    action();
            });
        }
        /// <summary>
        /// Two-light form with period 0.1 and offsets 0 and 0.05, turning both off after 1 s.
        /// </summary>
        private void Light2FlickerToOff(int light1, int light2, Action action)
        {
            lights[light1].Set(TableLightState.Flicker, 0.1f, 0.0f);
            lights[light2].Set(TableLightState.Flicker, 0.1f, 0.05f);
            timers.Add(1.0f, () =>
            {
                lights[light1].Set(TableLightState.Off);
                lights[light2].Set(TableLightState.Off);
                if (action != null)
                    action();
            });
        }
        /// <summary>
        /// Four-light form with period 0.16 and offsets a quarter period apart (0, 0.04, 0.08,
        /// 0.12), turning all off after 1 s.
        /// </summary>
        private void Light4FlickerToOff(int light1, int light2, int light3, int light4, Action action)
        {
            lights[light1].Set(TableLightState.Flicker, 0.16f, 0.0f);
            lights[light2].Set(TableLightState.Flicker, 0.16f, 0.04f);
            lights[light3].Set(TableLightState.Flicker, 0.16f, 0.08f);
            lights[light4].Set(TableLightState.Flicker, 0.16f, 0.12f);
            timers.Add(1.0f, () =>
            {
                lights[light1].Set(TableLightState.Off);
                lights[light2].Set(TableLightState.Off);
                lights[light3].Set(TableLightState.Off);
                lights[light4].Set(TableLightState.Off);
                if (action != null)
                    action();
            });
        }
        protected override int PlungerSensor
        {
            get { return 24; }
        }
        /// <summary>
        /// Rotates the lit pattern of the three skill-shot lights. It is blocked while a skill-shot
        /// target is still pending (skillShot is not -1) or while any of the three is flickering in
        /// an animation.
        /// </summary>
        protected override void RotateLights(bool left)
        {
            if (skillShot != -1) return;
            if (lights[PinballTable_Silo.LightSkillShotA].State == TableLightState.Flicker) return;
            if (lights[PinballTable_Silo.LightSkillShotB].State == TableLightState.Flicker) return;
            if (lights[PinballTable_Silo.LightSkillShotC].State == TableLightState.Flicker) return;

            // Left shifts each state one place toward A, with A wrapping to C. For example,
            // On/Off/Off for A/B/C becomes Off/Off/On. Only State moves, not the flicker settings.
            if (left)
            {
                var temp = lights[PinballTable_Silo.LightSkillShotA].State;
                lights[PinballTable_Silo.LightSkillShotA].State = lights[PinballTable_Silo.LightSkillShotB].State;
                lights[PinballTable_Silo.LightSkillShotB].State = lights[PinballTable_Silo.LightSkillShotC].State;
                lights[PinballTable_Silo.LightSkillShotC].State = temp;
            }
            else
            {
                // Right shifts each state one place away from A, with C wrapping to A. For
                // example, On/Off/Off becomes Off/On/Off.
                var temp = lights[PinballTable_Silo.LightSkillShotA].State;
                lights[PinballTable_Silo.LightSkillShotA].State = lights[PinballTable_Silo.LightSkillShotC].State;
                lights[PinballTable_Silo.LightSkillShotC].State = lights[PinballTable_Silo.LightSkillShotB].State;
                lights[PinballTable_Silo.LightSkillShotB].State = temp;
            }
        }
        /// <summary>
        /// -1 means no skill-shot sensor is pending.
        /// </summary>
        private void SkillShotCancel()
        {
            skillShotBallTracker = -1;
        }
        /// <summary>
        /// skillShotBallTracker holds 1 to 3 for a top sensor hit, 4 to 6 for a bottom sensor
        /// (letter + 3), or -1 for none. A top hit is remembered unless a bottom hit is pending; in
        /// that case it scores only if it is the same letter, so bottom 2 (tracker 5) then top 2
        /// scores letter 2.
        /// </summary>
        private void SkillShotTop(int letter)
        {
            if (skillShotBallTracker < 4)
            {
                skillShotBallTracker = letter;
            }
            else
            {
                // A top hit with a different letter leaves the pending bottom value as it was and
                // does not replace it.
                if (letter == skillShotBallTracker - 3)
                {
                    SkillShot(letter);
                }
            }
        }
        /// <summary>
        /// Mirrors SkillShotTop: a bottom hit is stored as letter + 3 unless a top hit (1 to 3) is
        /// pending, and top 2 then bottom 2 scores letter 2. A mismatched letter leaves the tracker
        /// as it was.
        /// </summary>
        private void SkillShotBottom(int letter)
        {
            if (skillShotBallTracker == -1 || skillShotBallTracker > 3)
            {
                skillShotBallTracker = letter + 3;
            }
            else
            {
                if (letter == skillShotBallTracker)
                {
                    SkillShot(letter);
                }
            }
        }
        /// <summary>
        /// Scores a skill-shot lane by its letter (1 to 3).
        /// </summary>
        private void SkillShot(int letter)
        {
            skillShotBallTracker = -1;

            // skillShot is the 0-based target index and letter is 1-based, so target 1 is matched
            // by letter 2 (light B). Once skillShot is -1, no letter from 1 to 3 can match, so
            // only the first lane after a target is set can be a correct skill shot.
            var correctOrder = (letter == skillShot + 1);

            // The target light is turned off and the target is cleared on the first pass, whether
            // or not it was hit. For a correct hit, this makes that light Off so the check below
            // always pays 25 000.
            if (skillShot != -1)
            {
                switch (skillShot)
                {
                    case 0: lights[PinballTable_Silo.LightSkillShotA].State = TableLightState.Off; break;
                    case 1: lights[PinballTable_Silo.LightSkillShotB].State = TableLightState.Off; break;
                    case 2: lights[PinballTable_Silo.LightSkillShotC].State = TableLightState.Off; break;
                }
                skillShot = -1;
            }

            int index = 0;
            switch (letter)
            {
                case 1: index = PinballTable_Silo.LightSkillShotA; break;
                case 2: index = PinballTable_Silo.LightSkillShotB; break;
                case 3: index = PinballTable_Silo.LightSkillShotC; break;
            }
            AudioService.PlaySound("BonusLetter");
            // Only an Off light scores, so a lane that is already On, or still flickering from an
            // earlier hit, gives no points.
            if (lights[index].State == TableLightState.Off)
            {
                if (correctOrder)
                {
                    player.Score += 25000;
                    player.Bonus += 4444;

                }
                else
                {
                    player.Score += 500;
                    player.Bonus += 55;
                }

                // The all-On check runs in the callback, after LightFlickerToOn has set the light
                // On. When all three are On they flicker off and the bonus multiplier goes up by
                // one step.
                LightFlickerToOn(index, () =>
                {
                    if (lights[PinballTable_Silo.LightSkillShotA].State == TableLightState.On &&
                        lights[PinballTable_Silo.LightSkillShotB].State == TableLightState.On &&
                        lights[PinballTable_Silo.LightSkillShotC].State == TableLightState.On)
                    {
                        Light3FlickerToOff(PinballTable_Silo.LightSkillShotA, PinballTable_Silo.LightSkillShotB, PinballTable_Silo.LightSkillShotC);
                        IncreaseBonusMultiplier();
                        skillShotBallTracker = -1;
                    }
                });
            }
            if (correctOrder)
            {
                AudioService.PlaySound("Skillshot");
                scoreDisplay.ShowMessage("SKILLSHOT ", 1.4f, 0.06f);
            }
        }
        /// <summary>
        /// Moves the multiplier through 1, 2, 3, 4, 6, 8 and lights the matching bonus light. The
        /// sound and 2500 points are given even when no step is left.
        /// </summary>
        private void IncreaseBonusMultiplier()
        {
            AudioService.PlaySound("BonusLetterComplete");
            player.Score += 2500;
            switch (player.BonusMultiplier)
            {
                case 1:
                    player.BonusMultiplier = 2;
                    scoreDisplay.ShowMessage("BONUS X2 ", 1.6f, 0.05f);
                    LightFlickerToOn(PinballTable_Silo.LightBonus2);
                    break;
                case 2:
                    player.BonusMultiplier = 3;
                    scoreDisplay.ShowMessage("BONUS X3 ", 1.6f, 0.05f);
                    LightFlickerToOn(PinballTable_Silo.LightBonus3);
                    break;
                case 3:
                    player.BonusMultiplier = 4;
                    scoreDisplay.ShowMessage("BONUS X4 ", 1.6f, 0.05f);
                    LightFlickerToOn(PinballTable_Silo.LightBonus4);
                    break;
                case 4:
                    player.BonusMultiplier = 6;
                    scoreDisplay.ShowMessage("BONUS X6 ", 1.6f, 0.05f);
                    LightFlickerToOn(PinballTable_Silo.LightBonus6);
                    break;
                case 6:
                    player.BonusMultiplier = 8;
                    scoreDisplay.ShowMessage("BONUS X8 ", 1.6f, 0.05f);
                    LightFlickerToOn(PinballTable_Silo.LightBonus8);
                    break;
                // At 8 or any value not listed, the multiplier stays unchanged.
                default:
                    break;
            }
        }
        /// <summary>
        /// Updates the display first, with show deciding how the display presents it, then adds the
        /// same amount to the jackpot that Hold pays out.
        /// </summary>
        private void RaiseJackpot(int amount, bool show)
        {
            scoreDisplay.RaiseJackpot(amount, show);
            jackpot += amount;
        }
        /// <summary>
        /// Left ramp. The cases are checked in order: crime spree, then hardboiled collect, then
        /// right-to-left combo, then a plain shot.
        /// </summary>
        private void LeftRamp()
        {
            AudioService.PlaySound("LeftRamp");

            // During a spree the million goes into crimeSpreeScore, not the score, and the early
            // return also skips arming the combo values at the end.
            if (crimeSpree)
            {
                scoreDisplay.ShowMessage("1 MILLION", 1.6f, 0.09f);
                crimeSpreeScore += 1000000;
                player.Bonus += 5050;
                return;
            }
            else if (lights[LightLeftRamp].State == TableLightState.Flicker)
            {
                // Clearing the flicker on both lights closes the collect mode that
                // EnableHardboiledCollect opened.
                lights[LightSubway].State = TableLightState.Off;
                lights[LightLeftRamp].State = TableLightState.Off;
                // The flags are computed before the lights below are set to flicker; after that
                // the Off checks would fail. Each flag is true only for a slot that is ready and
                // whose light 6 to 10 is still off.
                scoreDisplay.Hardboiled(1,
                    collectHardboiled[0] && lights[PinballTable_Silo.LightHardboiled6].State == TableLightState.Off,
                    collectHardboiled[1] && lights[PinballTable_Silo.LightHardboiled7].State == TableLightState.Off,
                    collectHardboiled[2] && lights[PinballTable_Silo.LightHardboiled8].State == TableLightState.Off,
                    collectHardboiled[3] && lights[PinballTable_Silo.LightHardboiled9].State == TableLightState.Off,
                    collectHardboiled[4] && lights[PinballTable_Silo.LightHardboiled10].State == TableLightState.Off);
                if (collectHardboiled[0] && lights[PinballTable_Silo.LightHardboiled6].State == TableLightState.Off)
                    LightFlickerToOn(PinballTable_Silo.LightHardboiled6);
                if (collectHardboiled[1] && lights[PinballTable_Silo.LightHardboiled7].State == TableLightState.Off)
                    LightFlickerToOn(PinballTable_Silo.LightHardboiled7);
                if (collectHardboiled[2] && lights[PinballTable_Silo.LightHardboiled8].State == TableLightState.Off)
                    LightFlickerToOn(PinballTable_Silo.LightHardboiled8);
                if (collectHardboiled[3] && lights[PinballTable_Silo.LightHardboiled9].State == TableLightState.Off)
                    LightFlickerToOn(PinballTable_Silo.LightHardboiled9);
                if (collectHardboiled[4] && lights[PinballTable_Silo.LightHardboiled10].State == TableLightState.Off)
                    LightFlickerToOn(PinballTable_Silo.LightHardboiled10);

                // All ten collect flags are cleared, although this ramp only collects slots 0 to
                // 4.
                for (int i = 0; i < 10; i++)
                {
                    collectHardboiled[i] = false;
                }

                // Runs after the new lights are set to flicker, which PossiblyEnableJackpot counts
                // as lit, so completing the set here lights the jackpot at once.
                PossiblyEnableJackpot();
            }
            else if (rightLeftCombo > 0)
            {
                // rightLeftCombo is above zero, so the ramp completes the right-to-left combo. It
                // pays 600 000 and can count toward the extra ball.
                scoreDisplay.ShowMessage("COMBO - 600K", 2.0f, 0.09f);
                player.Score += 600000;
                rightLeftComboCompleted = true;
                PossiblyEnableExtraBall();
            }
            else
            {
                // Plain ramp shot: adds 100 000 to the jackpot and shows it.
                RaiseJackpot(100000, true);
                player.Score += 15000;
                player.Bonus += 1500;
            }
            // Both left combo values are set to 4.0 after each branch except the crime-spree one,
            // which returns before reaching here.
            leftSideCombo = 4.0f;
            leftSubwayCombo = 4.0f;
        }
    }
}
