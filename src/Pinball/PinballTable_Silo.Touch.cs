/*
 * Scores the Silo table's shots, keeps its per-frame timers, and draws its bumpers, bounce boxes,
 * foreground pieces, lights and ball. HandleTouch turns each touched shape id into a table action
 * such as Subway, SideLane or RightRamp. Those shot handlers award points, step light sequences,
 * raise the jackpot and open or read combo windows. Update counts those windows and the light-fade
 * values down each frame, and the draw methods read the fade values as alpha. Shape 342 must set
 * allowSubway before a Subway touch awards anything, and DrawPinball expects the shared
 * spriteBatch to be already begun.
 */
using System;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using FarseerPhysics.Factories;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Collision;
using Pinball360.Base;
using Pinball360;


namespace Pinball
{
    public partial class PinballTable_Silo : PinballTable
    {
        /// <summary>
        /// Awards a subway shot. The shot either collects pending hardboiled letters or advances a
        /// six-step ladder, and a live left-subway combo window adds 800K on top of either.
        /// </summary>
        private void Subway()
        {
            if (!allowSubway) return;
            // Clearing the flag means one arming touch (shape 342) pays out at most once, so
            // repeated contacts on the subway shape score nothing until it is armed again.
            allowSubway = false;
            AudioService.PlaySound("Subway");
            // During a crime spree every shot pays a flat 1M into crimeSpreeScore plus 5050 bonus,
            // then returns before the ladder, hardboiled and combo logic can run.
            if (crimeSpree)
            {
                scoreDisplay.ShowMessage("1 MILLION", 1.6f, 0.09f);
                crimeSpreeScore += 1000000;
                player.Bonus += 5050;
                return;
            }
            bool collectedHardboiled = false;
            // The combo is sampled before any scoring, while the countdown that Update runs on
            // leftSubwayCombo is still above zero.
            bool combo = leftSubwayCombo > 0;
            // A flickering subway light means hardboiled letters are waiting to be collected; this
            // branch replaces the ladder award for this shot.
            if (lights[LightSubway].State == TableLightState.Flicker)
            {
                lights[LightSubway].State = TableLightState.Off;
                lights[LightLeftRamp].State = TableLightState.Off;
                // The display call tests the same five conditions as the lighting lines below and
                // runs first, so it reports the letters as they stand before any of them is lit.
                scoreDisplay.Hardboiled(0, collectHardboiled[0] && lights[LightHardboiled1].State == TableLightState.Off, 
                    collectHardboiled[1] && lights[LightHardboiled2].State == TableLightState.Off,
                    collectHardboiled[2] && lights[LightHardboiled3].State == TableLightState.Off,
                    collectHardboiled[3] && lights[LightHardboiled4].State == TableLightState.Off,
                    collectHardboiled[4] && lights[LightHardboiled5].State == TableLightState.Off);
                if (collectHardboiled[0] && lights[LightHardboiled1].State == TableLightState.Off) LightFlickerToOn(LightHardboiled1);
                if (collectHardboiled[1] && lights[LightHardboiled2].State == TableLightState.Off) LightFlickerToOn(LightHardboiled2);
                if (collectHardboiled[2] && lights[LightHardboiled3].State == TableLightState.Off) LightFlickerToOn(LightHardboiled3);
                if (collectHardboiled[3] && lights[LightHardboiled4].State == TableLightState.Off) LightFlickerToOn(LightHardboiled4);
                if (collectHardboiled[4] && lights[LightHardboiled5].State == TableLightState.Off) LightFlickerToOn(LightHardboiled5);
                collectedHardboiled = true;
                // Clears ten pending flags, so collectHardboiled must hold at least ten entries or
                // this loop throws.
                for (int i = 0; i < 10; i++)
                {
                    collectHardboiled[i] = false;
                }
                PossiblyEnableJackpot();
            }
            else
            {
                // Every ladder step adds 100000 to the jackpot, and the sixth step adds a further
                // 250000 below.
                RaiseJackpot(100000, false);
                // The counter is incremented before the switch, so case 1 handles the first shot;
                // case 6 resets it to 0 so the next shot starts again at case 1.
                subway++;
                switch (subway)
                {
                    case 1:
                        lights[LightSubwayA].Set(TableLightState.Flicker, 0.15f);
                        // The step message is suppressed on a combo so the combo message further
                        // down is shown instead; the step points are still added.
                        if (!combo) scoreDisplay.ShowMessage("50 000", 1.5f, 0.08f);
                        player.Score += 50000;
                        player.Bonus += 500;
                        // The timer callback runs 0.4 after the light starts flickering; each step
                        // pairs its light with its own action.
                        timers.Add(0.4f, subway1Action);
                        break;
                    case 2:
                        lights[LightSubwayB].Set(TableLightState.Flicker, 0.15f);
                        if (!combo) scoreDisplay.ShowMessage("100 000", 1.5f, 0.08f);
                        player.Score += 100000;
                        player.Bonus += 1000;
                        timers.Add(0.4f, subway2Action);
                        break;
                    case 3:
                        lights[LightSubwayC].Set(TableLightState.Flicker, 0.15f);
                        if (!combo) scoreDisplay.ShowMessage("250 000", 1.5f, 0.08f);
                        player.Score += 250000;
                        player.Bonus += 2500;
                        timers.Add(0.4f, subway3Action);
                        break;
                    case 4:
                        lights[LightSubwayD].Set(TableLightState.Flicker, 0.15f);
                        if (!combo) scoreDisplay.ShowMessage("500 000", 1.5f, 0.08f);
                        player.Score += 500000;
                        player.Bonus += 5000;
                        timers.Add(0.4f, subway4Action);
                        break;
                    case 5:
                        lights[LightSubwayE].Set(TableLightState.Flicker, 0.15f);
                        if (!combo) scoreDisplay.ShowMessage("750 000", 1.5f, 0.08f);
                        player.Score += 750000;
                        player.Bonus += 7500;
                        timers.Add(0.4f, subway5Action);
                        break;
                    case 6:
                        if (!combo) scoreDisplay.ShowMessage("1 MILLION", 2.0f, 0.08f);
                        player.Score += 1000000;
                        player.Bonus += 10000;
                        // The last argument staggers the six lights 0.04 apart, from 0 up to 0.2,
                        // so they flicker in sequence rather than together.
                        lights[LightSubwayA].Set(TableLightState.Flicker, 0.24f, 0);
                        lights[LightSubwayB].Set(TableLightState.Flicker, 0.24f, 0.04f);
                        lights[LightSubwayC].Set(TableLightState.Flicker, 0.24f, 0.08f);
                        lights[LightSubwayD].Set(TableLightState.Flicker, 0.24f, 0.12f);
                        lights[LightSubwayE].Set(TableLightState.Flicker, 0.24f, 0.16f);
                        lights[LightSubwayF].Set(TableLightState.Flicker, 0.24f, 0.200f);
                        timers.Add(1f, subway6Action);
                        RaiseJackpot(250000, false);
                        subway = 0;
                        break;
                }
            }
            // Combo points stack on the step award. For example, a combo on the third ladder step
            // gives 250000 + 800000 = 1,050,000 score.
            if (combo)
            {
                // This message is skipped when hardboiled letters were collected on this shot, but
                // the 800K and the extra-ball check still happen.
                if (!collectedHardboiled) scoreDisplay.ShowMessage("COMBO - 800K", 2.0f, 0.09f);
                player.Score += 800000;
                leftSubwayComboCompleted = true;
                PossiblyEnableExtraBall();
            }
        }

        /// <summary>
        /// Scores the side lane. The first two hits of each round of three pay a small award, the
        /// third pays more and completes the round, and a live left-side combo replaces the award
        /// with 400K.
        /// </summary>
        private void SideLane()
        {
            AudioService.PlaySound("SideLane");
            if (crimeSpree)
            {
                scoreDisplay.ShowMessage("1 MILLION", 1.6f, 0.09f);
                crimeSpreeScore += 1000000;
                player.Bonus += 5050;
                return;
            }
            if (leftSideCombo > 0)
            {
                scoreDisplay.ShowMessage("COMBO - 400K", 2.0f, 0.09f);
                player.Score += 400000;
                leftSidelaneComboCompleted = true;
                PossiblyEnableExtraBall();
            }
            else
            {
                // sideLane still holds the count before this hit, so a value of 2 means this is
                // the hit that completes the round (25000/2500 rather than 10000/1000).
                if (sideLane == 2)
                {
                    player.Score += 25000;
                    player.Bonus += 2500;
                }
                else
                {
                    player.Score += 10000;
                    player.Bonus += 1000;
                }
            }
            // The lane ladder advances whether or not the hit was a combo, so a combo hit can also
            // complete the round.
            sideLane++;
            switch (sideLane)
            {
                case 1:
                    lights[LightSideLaneC].Set(TableLightState.Flicker, 0.15f);
                    timers.Add(0.4f, sideLane1Action);
                    break;
                case 2:
                    lights[LightSideLaneB].Set(TableLightState.Flicker, 0.15f);
                    timers.Add(0.4f, sideLane2Action);
                    break;
                case 3:
                    lights[LightSideLaneA].Set(TableLightState.Flicker, 0.18f, 0f);
                    lights[LightSideLaneB].Set(TableLightState.Flicker, 0.18f, 0.06f);
                    lights[LightSideLaneC].Set(TableLightState.Flicker, 0.18f, 0.12f);
                    // Marks the lane round complete before the hold-bonus check so that
                    // PossiblyEnableHoldBonus can see it.
                    sideLaneCompleted = true;
                    PossiblyEnableHoldBonus();
                    timers.Add(1f, sideLane3Action);
                    // Resetting to 0 makes the next hit case 1 again; the ladder cycles 1, 2, 3,
                    // 1, ...
                    sideLane = 0;
                    RaiseJackpot(250000, false);
                    break;
            }
        }

        /// <summary>
        /// Scores the right ramp with a three-hit ladder like SideLane. A second ramp shot while
        /// rightRightCombo is still positive pays a 500K loop instead of the base award.
        /// </summary>
        private void RightRamp()
        {
            AudioService.PlaySound("RightRamp");
            if (crimeSpree)
            {
                scoreDisplay.ShowMessage("1 MILLION", 1.6f, 0.09f);
                crimeSpreeScore += 1000000;
                player.Bonus += 5050;
                return;
            }
            if (rightRightCombo > 0)
            {
                scoreDisplay.ShowMessage("LOOP - 500K", 2.0f, 0.09f);
                player.Score += 500000;
                rightRightComboCompleted = true;
                PossiblyEnableExtraBall();
            }
            else
            {
                // As in SideLane, the value 2 is the count before this hit, so the larger
                // 50000/5000 award goes to the third ramp of a round.
                if (rightRamp == 2)
                {
                    player.Score += 50000;
                    player.Bonus += 5000;
                }
                else
                {
                    player.Score += 20000;
                    player.Bonus += 2000;
                }
            }

            // Both windows are reopened on every ramp shot, combo or not, so a further right-ramp
            // shot within 4 units of the dt that Update subtracts counts as a loop.
            rightLeftCombo = 4f;
            rightRightCombo = 4f;

            rightRamp++;
            switch (rightRamp)
            {
                case 1:
                    lights[LightRightRampC].Set(TableLightState.Flicker, 0.15f);
                    timers.Add(0.4f, rightRamp1Action);
                    break;
                case 2:
                    lights[LightRightRampB].Set(TableLightState.Flicker, 0.15f);
                    timers.Add(0.4f, rightRamp2Action);
                    break;
                case 3:
                    lights[LightRightRampA].Set(TableLightState.Flicker, 0.2f, 0);
                    lights[LightRightRampB].Set(TableLightState.Flicker, 0.2f, 0.04f);
                    lights[LightRightRampC].Set(TableLightState.Flicker, 0.2f, 0.08f);
                    timers.Add(1f, rightRamp3Action);
                    rightRamp = 0;
                    // The completion flag is set before PossiblyEnableHoldBonus, which runs the
                    // same check that SideLane triggers.
                    rightRampCompleted = true;
                    PossiblyEnableHoldBonus();
                    RaiseJackpot(250000, false);

                    break;
            }            
        }

        protected override void HandleEndTouch(int shapeId)
        {
        }

        /// <summary>
        /// Routes a touched shape id to its table action. Ids not listed fall to the default
        /// branch.
        /// </summary>
        protected override void HandleTouch(int shapeId, float angle)
        {
            float dt;
            switch (shapeId)
            {
                // The ball-on-plunger flag is set by one shape and cleared by another; Update
                // reads it to stop ballLoading while the table is in the plunger state.
                case 344:
                    ballOnPlunger = true;
                    break;
                case 345:
                    ballOnPlunger = false;
                    break;
                case 102:
                    pinball.Jump();
                    break;
                case 128:
                    BounceBox(true);
                    break;
                case 133:
                    BounceBox(false);
                    break;
                case 142:
                    Hold(0);
                    break;
                case 277:
                    Hold(1);
                    break;
                case 334:
                    AudioService.PlaySound("SideDrain");
                    player.Score += 255;
                    player.Bonus += 111;
                    // An extra ball is awarded only while this side's light flickers; both side
                    // lights then go off and the middle light turns on.
                    if (lights[LightExtraBallLeft].State == TableLightState.Flicker)
                    {
                        lights[LightExtraBallLeft].State = TableLightState.Off;
                        lights[LightExtraBallRight].State = TableLightState.Off;
                        lights[LightExtraBallMiddle].State = TableLightState.On;
                        extraBall = true;
                        scoreDisplay.ShowMessage("EXTRA BALL", 1.0f, 0.08f);
                    }
                    break;
                case 335:
                    AudioService.PlaySound("SideDrain");
                    player.Score += 255;
                    player.Bonus += 111;
                    if (lights[LightExtraBallRight].State == TableLightState.Flicker)
                    {
                        lights[LightExtraBallLeft].State = TableLightState.Off;
                        lights[LightExtraBallRight].State = TableLightState.Off;
                        lights[LightExtraBallMiddle].State = TableLightState.On;
                        extraBall = true;
                        scoreDisplay.ShowMessage("EXTRA BALL", 1.0f, 0.08f);
                    }
                    break;
                case 338:
                    AudioService.PlaySound("FlipperLane");
                    player.Score += 115;
                    player.Bonus += 111;
                    break;
                case 339:
                    AudioService.PlaySound("FlipperLane");
                    player.Score += 115;
                    player.Bonus += 111;
                    break;
                case 2: Mushroom(1); break;
                case 3: Mushroom(2); break;
                case 4: Mushroom(3); break;
                case 85: Subway(); break;
                // Arms the subway so that the following touch on shape 85 can score.
                case 342: allowSubway = true; break;
                case 283: SkillShotTop(1); break;
                case 284: SkillShotTop(2); break;
                case 285: SkillShotTop(3); break;
                case 286: SkillShotBottom(1); break;
                case 287: SkillShotBottom(2); break;
                case 288: SkillShotBottom(3); break;
                case 340: SkillShotCancel(); break;
                case 341: SkillShotCancel(); break;

                case 294: Drop1(2); break;
                case 291: Drop1(3); break;

                case 300: Drop3(1); break;
                case 303: Drop3(2); break;
                case 306: Drop3(3); break;
                case 309: Drop3(4); break;

                case 315: Drop2(1); break;
                case 316: Drop2(2); break;
                case 317: Drop2(3); break;
                case 318: Drop2(4); break;

                case 332: enteredRamp = true; break;
                case 333: enteredRamp = true; break;

                case 327: LeftRamp(); break;
                case 328: RightRamp(); break;
                case 67: SideLane(); break;
                case 343: Pin(); break;

                default:
                    if (pinball.Velocity > 30f)
                    {
                        dt = pinball.Velocity / 70f;
                        if (dt > 70f) dt = 70f;
                        dt /= 70f;
                    }
                    break;
            }
        }

        private void Pin()
        {
            pinball.Jump();
        }

        public override void Update(float dt)
        {
            base.Update(dt);
            // Rounds the trial time up for display, so 2.1 remaining shows as 3 and the display
            // reads 0 only once the timer reaches zero or below.
            scoreDisplay.TrialTimer = (int)Math.Ceiling(trialTimer);
            scoreDisplay.CrimeSpreeScore = crimeSpreeScore;
            // The non-short-circuit | evaluates all three comparisons, which has no side effects
            // here; BallInQueue runs every frame while the table is in any of these three states.
            if (state == PinballTableState.StateNewGame | state == PinballTableState.StateNewBall | state == PinballTableState.StateInvite) BallInQueue();
            if (state == PinballTableState.StatePlunger && ballOnPlunger)
            {
                ballLoading = false;
            }
            // Fade values fall at 6 per unit of dt, so a value of 1 reaches zero after about 1/6
            // of a unit. A value that goes below zero is clamped to 0 on the next frame.
            for (int i = 0; i < 3; i++)
            {
                if (mushroomLights[i] > 0)
                {
                    mushroomLights[i] -= dt * 6f;
                }
                else
                {
                    mushroomLights[i] = 0;
                }
            }
            for (int i = 0; i < 2; i++)
            {
                if (bounceBoxLights[i] > 0)
                {
                    bounceBoxLights[i] -= dt * 6f;
                }
                else
                {
                    bounceBoxLights[i] = 0;
                }
            }
            // All countdowns fall together each frame. The trial timer runs only during play, so
            // time spent on the plunger or between balls is not charged.
            mushroomTimer -= dt;
            leftSideCombo -= dt;
            rightLeftCombo -= dt;
            rightRightCombo -= dt;
            leftSubwayCombo -= dt;
            if (state == PinballTableState.StatePlay) trialTimer -= dt;
            if (mushroomTimer < 0) mushroomTimer = 0;
            if (leftSideCombo < 0) leftSideCombo = 0;
            if (rightLeftCombo < 0) rightLeftCombo = 0;
            if (leftSubwayCombo < 0) leftSubwayCombo = 0;
            // Trial lock needs both an expired timer and trial mode, so full-version players are
            // never locked even though the timer still runs down.
            if (trialTimer < 0 & Guide.IsTrialMode) scoreDisplay.TrialLock = true;
            scoreDisplay.HoldBonus = holdBonus;
        }

        /// <summary>
        /// Draws the three mushroom bumpers. Each is drawn first as a solid base from the right
        /// half of the texture, then with the left half laid over it, its alpha taken from the
        /// bumper's fade value in mushroomLights.
        /// </summary>
        private void DrawMushroomBumpers(SpriteBatch sb, int nudgeOffset)
        {
            Rectangle src = new Rectangle(187, 0, 187, 187);
            Rectangle org = new Rectangle(0, 0, 187, 187);
            float scaleFix = 1f;
            // Full HD draws at scale 1. Otherwise the scale is 2/3, 1/2 or 1/3 for ZoomOut 0, 1
            // and anything higher.
            if (!PinballGame.FullHD)
            {
                if (Settings.ZoomOut == 0)
                {
                    scaleFix *= 0.66666666f;
                }
                else if (Settings.ZoomOut == 1)
                {
                    scaleFix *= 0.5f;
                }
                else
                {
                    scaleFix *= 0.33333334f;
                }
            }
            // The bumper size truncates to whole pixels; for example, at ZoomOut 1 it is 187 × 0.5
            // = 93.5, drawn as 93.
            int width = (int)(187 * scaleFix);
            Vector2 pos1 = ProjectVector(new Vector2(12.616667f, 10.033334f));
            Vector2 pos2 = ProjectVector(new Vector2(16.8f, 11.225f));
            Vector2 pos3 = ProjectVector(new Vector2(13.866667f, 13.941667f));
            // The nudge offset moves only the Y position, so bumpers shake vertically together
            // with the rest of the table.
            sb.Draw(mushroomTexture, new Rectangle((int)pos1.X, (int)pos1.Y + nudgeOffset, width, width), src, Color.White);
            sb.Draw(mushroomTexture, new Rectangle((int)pos2.X, (int)pos2.Y + nudgeOffset, width, width), src, Color.White);
            sb.Draw(mushroomTexture, new Rectangle((int)pos3.X, (int)pos3.Y + nudgeOffset, width, width), src, Color.White);
            sb.Draw(mushroomTexture, new Rectangle((int)(pos1.X), (int)(pos1.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[0]));
            sb.Draw(mushroomTexture, new Rectangle((int)(pos2.X), (int)(pos2.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[1]));
            sb.Draw(mushroomTexture, new Rectangle((int)(pos3.X), (int)(pos3.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[2]));
            sb.Draw(mushroomTexture, new Rectangle((int)(pos1.X), (int)(pos1.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[0]));
            sb.Draw(mushroomTexture, new Rectangle((int)(pos2.X), (int)(pos2.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[1]));
            sb.Draw(mushroomTexture, new Rectangle((int)(pos3.X), (int)(pos3.Y) + nudgeOffset, width, width), org, new Color(1f, 1f, 1f, mushroomLights[2]));
            
        }
        /// <summary>
        /// Draws the two bounce-box glows, taking the left box from the left 154-pixel half of the
        /// texture and the right box from the right half, each with alpha from bounceBoxLights.
        /// </summary>
        private void DrawBounceBoxes(SpriteBatch sb, int nudgeOffset)
        {
            float scaleFix = 1f;
            if (!PinballGame.FullHD)
            {
                if (Settings.ZoomOut == 0)
                {
                    scaleFix *= 0.66666666f;
                }
                else if (Settings.ZoomOut == 1)
                {
                    scaleFix *= 0.5f;
                }
                else
                {
                    scaleFix *= 0.33333333f;
                }
            }
            Vector2 pos1 = ProjectVector(new Vector2(5.4666667f, 34.533333f));
            Vector2 pos2 = ProjectVector(new Vector2(21.4f, 34.533333f));
            
            // At ZoomOut 1 outside Full HD each box is drawn at (int)(154 × 0.5) by (int)(306 ×
            // 0.5) = 77 × 153 pixels.
            sb.Draw(bounceBoxTexture, new Rectangle((int)(pos1.X), (int)(pos1.Y) + nudgeOffset, (int)(154 * scaleFix), (int)(306 * scaleFix)), new Rectangle(0, 0, 154, 306), new Color(1f, 1f, 1f, bounceBoxLights[0]));
            sb.Draw(bounceBoxTexture, new Rectangle((int)(pos2.X), (int)(pos2.Y) + nudgeOffset, (int)(154 * scaleFix), (int)(306 * scaleFix)), new Rectangle(154, 0, 154, 306), new Color(1f, 1f, 1f, bounceBoxLights[1]));
        }

        /// <summary>
        /// Truncates toward zero after scaling; for example, 605 becomes 403 (403.33) and 237
        /// becomes 158.
        /// </summary>
        private int TwoThirds(float x)
        {
            return (int)(x * 2f / 3f);
        }

        /// <summary>
        /// Draws one foreground piece selected by element (0, 1 or 2; other values draw nothing)
        /// over the table. Its source rectangles are given in two-thirds texture coordinates.
        /// </summary>
        private void DrawForeground(SpriteBatch sb, int element, int nudgeOffset)
        {
            float scaleFix = 1f;
            // Because the source regions are already at two thirds, these scales give on-screen
            // sizes of 2/3, 1/2 and 1/3 outside Full HD. Those match the factors the bumper and
            // light drawing use at the same zoom levels.
            if (!PinballGame.FullHD)
            {
                if (Settings.ZoomOut == 0)
                {
                    scaleFix = 1f;
                }
                else if (Settings.ZoomOut == 1)
                {
                    scaleFix = 0.75f;
                }
                else
                {
                    scaleFix = 0.5f;
                }
            }
            float offsetY = 0f;
            // At the widest zoom, pieces 1 and 2 are moved half a pixel down before drawing.
            if (Settings.ZoomOut == 2)
            {
                if (element == 1 || element == 2) offsetY = 0.5f;
            }
            Vector2 pos1 = ProjectVector(new Vector2(20.483334f, 8.933333f));
            Vector2 pos2 = ProjectVector(new Vector2(13.1f, 8.5f));
            Vector2 pos3 = ProjectVector(new Vector2(11.166667f, 16.766666f));
            pos1 += new Vector2(0f, offsetY + nudgeOffset);
            pos2 += new Vector2(0f, offsetY + nudgeOffset);
            pos3 += new Vector2(0f, offsetY + nudgeOffset);
            switch (element)
            {
                case 0: sb.Draw(foregroundElementsTexture, pos1, new Rectangle(0, TwoThirds(605), TwoThirds(237), TwoThirds(222)), new Color(1f, 1f, 1f, 1f), 0f, Vector2.Zero, new Vector2(scaleFix, scaleFix), SpriteEffects.None, 0f); break;
                case 1: sb.Draw(foregroundElementsTexture, pos2, new Rectangle(TwoThirds(756), 0, TwoThirds(400), TwoThirds(839)), new Color(1f, 1f, 1f, 1f), 0f, Vector2.Zero, new Vector2(scaleFix, scaleFix), SpriteEffects.None, 0f); break;
                case 2: sb.Draw(foregroundElementsTexture, pos3, new Rectangle(0, 0, TwoThirds(755), TwoThirds(604)), new Color(1f, 1f, 1f, 1f), 0f, Vector2.Zero, new Vector2(scaleFix, scaleFix), SpriteEffects.None, 0f); break;
            }
        }
        /// <summary>
        /// Draws the table lights in two passes. The first pass skips the six subway lights and the
        /// gun and skyscraper hole lights, and the second pass draws only those eight, so callers
        /// can layer other drawing between them.
        /// </summary>
        private void DrawLights(SpriteBatch sb, int nudgeOffset, bool firstPass)
        {
            foreach (TableLight light in lights.Values)
            {
                bool shouldDraw = light.Id == LightSubwayA || light.Id == LightSubwayB || light.Id == LightSubwayC || light.Id == LightSubwayD || light.Id == LightSubwayE 
                    || light.Id == LightSubwayF || light.Id == LightGunHole || light.Id == LightSkyscraperHole;
                if (firstPass && shouldDraw) continue;
                if (!firstPass && !shouldDraw) continue;
                Color color = new Color(1f, 1f, 1f, light.Intensity);
                // lightVector, lightSourceRect and lightDestRect are shared fields overwritten for
                // each light, so their values are only meaningful inside this loop.
                lightVector = ProjectVector(light.Position);
                lightSourceRect = light.SourceRect;
                if (PinballGame.FullHD)
                {
                    // In Full HD the destination uses the light's own width and height, with Y
                    // rounded and X truncated to whole pixels.
                    lightDestRect = new Rectangle((int)(lightVector.X), (int)(Math.Round(lightVector.Y)) + nudgeOffset, light.Width, light.Height);
                    spriteBatch.Draw(lightsTexture, lightDestRect, lightSourceRect, color);
                }
                else
                {
                    // Outside Full HD a per-light correction is added before scaling. The scale
                    // factor, 2/3, 1/2 or 1/3, is chosen by ZoomOut as in the other draw methods.
                    lightVector += new Vector2(light.Correction.X, light.Correction.Y + nudgeOffset);
                    if (Settings.ZoomOut == 0)
                        spriteBatch.Draw(lightsTexture, lightVector, lightSourceRect, color, 0f, Vector2.Zero, 0.66666666f, SpriteEffects.None, 0f);
                    else if (Settings.ZoomOut == 1)
                        spriteBatch.Draw(lightsTexture, lightVector, lightSourceRect, color, 0f, Vector2.Zero, 0.5f, SpriteEffects.None, 0f);
                    else
                        spriteBatch.Draw(lightsTexture, lightVector, lightSourceRect, color, 0f, Vector2.Zero, 0.33333334f, SpriteEffects.None, 0f);
                }
            }
        }

        /// <summary>
        /// Draws either the ball's shadow or the ball itself, rendering 50 indexed parts through
        /// pinball.Render each time. The non-shadow path ends and restarts the shared spriteBatch,
        /// so it must be called between Begin and End and leaves a Deferred batch begun.
        /// </summary>
        private void DrawPinball(SpriteBatch sb, bool shadow)
        {
            if (shadow)
            {
                for (int i = 0; i < 50; i++)
                {
                    pinball.Render(spriteBatch, pinballShadowTexture, i, scrollPosition, true);
                }
            }
            else
            {
                for (int i = 0; i < 50; i++)
                {
                    pinball.Render(spriteBatch, pinballTexture, i, scrollPosition, false);
                }
                // Pressing Select flips interpolation between 0 and 1, as long as it started at
                // one of those values.
                if (input.IsSelectPressed) 
                    interpolation = 1f - interpolation;

                spriteBatch.End();
                // The effect is attached only when interpolation is 0 or less; otherwise the
                // restarted batch draws with the default shader. BackToFront sorting is used for
                // this batch.
                spriteBatch.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null, interpolation > 0 ? null : pinballEffect);
                pinballVector = ProjectVector(pinball.Position);
                // SpriteBatch applies the effect when the batch is flushed at End, so parameters
                // set here, after Begin, still take effect for the draws below. The Y position is
                // shifted by sourceRenderRectangle.Y.
                pinballEffect.Parameters["PinballPos"].SetValue(new Vector2(pinballVector.X, pinballVector.Y + sourceRenderRectangle.Y));                
                pinballEffect.Parameters["EnvRadius"].SetValue(120f);
                pinballEffect.Parameters["Interpolation"].SetValue(interpolation);
                pinballEffect.Parameters["ScreenWidth"].SetValue(1280f);
                pinballEffect.Parameters["EnvironmentTexture"].SetValue(backgroundTexture);
                pinballEffect.Parameters["EdgeTexture"].SetValue(pinballEdgeTexture);
                // The ball is drawn a second time inside the effect batch, on top of the plain
                // pass made above.
                for (int i = 0; i < 50; i++)
                {
                    pinball.Render(spriteBatch, pinballTexture, i, scrollPosition, false);
                }                
                spriteBatch.End();
                // Restores a Deferred batch with the same blend and sampler states so that the
                // caller can keep drawing after this method returns.
                spriteBatch.Begin(SpriteSortMode.Deferred, BlendState.NonPremultiplied, SamplerState.LinearClamp, null, null);
                
            }
        }

        /// <summary>
        /// Clears the screen to black and builds a world-to-screen transform for a debug view.
        /// </summary>
        void RenderDebugView()
        {
            dev.Clear(Color.Black);
            // Moves the point (16, 16 − scrollPosition) to the origin before scaling.
            Matrix projection = Matrix.CreateTranslation(-16, -16 + scrollPosition, 0);
            // Maps 32 world units across the viewport width and flips Y; a 1280-pixel-wide
            // viewport gives 40 pixels per unit.
            projection *= Matrix.CreateScale(dev.Viewport.Width / (32f), -1 * (dev.Viewport.Width / 32f), 1);
            Matrix.CreateOrthographic(dev.Viewport.Width / 1f, dev.Viewport.Height / 1f, 0f, 10000f);
        }
    }
}
