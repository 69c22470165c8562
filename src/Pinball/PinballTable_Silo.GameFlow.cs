/*
 * Runs the table's game flow: attract-mode lighting, starting a game, serving each ball, switching
 * players, handling a drained ball, and handing the ball to the plunger before play begins.
 * NewGame builds the list of active players and resets their scores. NewBall resets the per-ball
 * flags and lights, then a 3-second timer calls LoadBall, which sets the plunger state and places
 * the ball through BallInQueue. StartPlay moves to the play state and, when allowed, arms a
 * 10-second window in which BallOut re-serves a drained ball through ShootAgain instead of ending
 * it. The methods share the fields state, lights, player and timers, and NextPlayer saves and
 * restores each player's lights and lane progress as turns change.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics;
using Pinball360;
using Pinball360.Base;

namespace Pinball
{
    public partial class PinballTable_Silo : PinballTable
    {
        #region Invite
        /// <summary>
        /// Sets up the attract display and music. Most light groups flicker with a shared third
        /// argument and a last argument that steps from lamp to lamp, so each group runs one
        /// pattern offset lamp by lamp.
        /// </summary>
        public override void Invite()
        {
            base.Invite();

            // NewGame and BallOut clear the same lock, so it is released on entering attract mode,
            // at game start and on every drain.
            scoreDisplay.TrialLock = false;

            AudioService.PlayMusic("Noir_Invite");

            // Lanes A–C share 0.6 and step their last value by 0.2. D and E are switched off and
            // stay dark in attract mode.
            lights[LightSideLaneA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.6f, 0.0f);
            lights[LightSideLaneB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.6f, 0.2f);
            lights[LightSideLaneC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.6f, 0.4f);
            lights[LightSideLaneD].Set(TableLightState.Off);
            lights[LightSideLaneE].Set(TableLightState.Off);

            // The last values fall from 1.8 on lamp 1 to 0.0 on lamp 10 in steps of 0.2, so the
            // order runs opposite to the numbering.
            lights[LightHardboiled1].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 1.8f);
            lights[LightHardboiled2].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 1.6f);
            lights[LightHardboiled3].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 1.4f);
            lights[LightHardboiled4].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 1.2f);
            lights[LightHardboiled5].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 1.0f);
            lights[LightHardboiled6].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 0.8f);
            lights[LightHardboiled7].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 0.6f);
            lights[LightHardboiled8].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 0.4f);
            lights[LightHardboiled9].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 0.2f);
            lights[LightHardboiled10].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 2.0f, 0.0f);                        
            
            // The lamps listed are 2, 3, 4, 5, 6 and 8, with last values rising from 0.1 to 1.1 in
            // steps of 0.2.
            lights[LightBonus2].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 0.1f);
            lights[LightBonus3].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 0.3f);
            lights[LightBonus4].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 0.5f);
            lights[LightBonus5].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 0.7f);
            lights[LightBonus6].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 0.9f);
            lights[LightBonus8].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.2f, 1.1f);

            // 1.26 is six times 0.21, so the six values 0, 0.21, 0.42 … 1.05 divide it into equal
            // steps, with F taking 0.
            lights[LightSubwayA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.21f);
            lights[LightSubwayB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.42f);
            lights[LightSubwayC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.63f);
            lights[LightSubwayD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.84f);
            lights[LightSubwayE].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 1.05f);
            lights[LightSubwayF].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.0f);

            // Drop group 1 sets only B and C. Group 2 uses multiples of 0.22 and group 3 uses odd
            // multiples of 0.11, both over 0.88.
            lights[LightDrop1B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.66f, 0.44f);
            lights[LightDrop1C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.66f, 0.0f);
            lights[LightDrop2A].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.22f);
            lights[LightDrop2B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.44f);
            lights[LightDrop2C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.66f);
            lights[LightDrop2D].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.0f);
            lights[LightDrop3A].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.11f);
            lights[LightDrop3B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.33f);
            lights[LightDrop3C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.55f);
            lights[LightDrop3D].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.88f, 0.77f);
            // The four skyscraper lamps split 1.0 into quarters: 0, 0.25, 0.5 and 0.75.
            lights[LightSkyscraperA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.0f);
            lights[LightSkyscraperB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.25f);
            lights[LightSkyscraperC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.50f);
            lights[LightSkyscraperD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.75f);

            lights[LightExtraBallLeft].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.00f);
            lights[LightExtraBallRight].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.30f);
            lights[LightExtraBallMiddle].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.60f);

            lights[LightSkillShotA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.10f);
            lights[LightSkillShotB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.40f);
            lights[LightSkillShotC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.70f);

            lights[LightRightRampA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.15f);
            lights[LightRightRampB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.30f);
            lights[LightRightRampC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.45f);

            lights[LightHoleA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.1f, 0.11f);
            lights[LightHoleB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.1f, 0.33f);
            lights[LightHoleC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.1f, 0.55f);
            lights[LightHoleD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.1f, 0.77f);
            lights[LightHoleE].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.1f, 0.99f);
            
            lights[LightLeftRamp].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.00f);

            lights[LightSubway].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.50f);

            // Only the gun hole flickers here. The skyscraper hole is turned off, as it is in
            // NewGame.
            lights[LightGunHole].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.50f, 0.0f);
            lights[LightSkyscraperHole].Set(TableLightState.Off);
        }

        #endregion

        /// <summary>
        /// Sets the same lamps as Invite except side lanes D and E. Most groups get third and last
        /// values about a tenth of Invite's, so they flicker much faster. Subway, skyscraper,
        /// skill-shot and right-ramp lamps keep Invite's values, and both holes go dark.
        /// </summary>
        private void JackpotLights()
        {
            lights[LightSideLaneA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.09f, 0.00f);
            lights[LightSideLaneB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.09f, 0.02f);
            lights[LightSideLaneC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.09f, 0.06f);

            // These are Invite's hardboiled values divided by ten: 2.0 becomes 0.20, and 1.8 … 0.0
            // become 0.18 … 0.00.
            lights[LightHardboiled1].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.18f);
            lights[LightHardboiled2].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.16f);
            lights[LightHardboiled3].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.14f);
            lights[LightHardboiled4].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.12f);
            lights[LightHardboiled5].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.10f);
            lights[LightHardboiled6].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.08f);
            lights[LightHardboiled7].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.06f);
            lights[LightHardboiled8].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.04f);
            lights[LightHardboiled9].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.02f);
            lights[LightHardboiled10].Set(TableLightState.Flicker, TableLightOscillator.Sine6, 0.20f, 0.00f);

            lights[LightBonus2].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.01f);
            lights[LightBonus3].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.03f);
            lights[LightBonus4].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.05f);
            lights[LightBonus5].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.07f);
            lights[LightBonus6].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.09f);
            lights[LightBonus8].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.12f, 0.11f);

            // The subway and skyscraper settings below match Invite exactly, so these lamps keep
            // their attract rhythm.
            lights[LightSubwayA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.21f);
            lights[LightSubwayB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.42f);
            lights[LightSubwayC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.63f);
            lights[LightSubwayD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.84f);
            lights[LightSubwayE].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 1.05f);
            lights[LightSubwayF].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.26f, 0.00f);

            lights[LightDrop1B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.06f, 0.03f);
            lights[LightDrop1C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.06f, 0.0f);
            lights[LightDrop2A].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.022f);
            lights[LightDrop2B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.044f);
            lights[LightDrop2C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.066f);
            lights[LightDrop2D].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.00f);
            lights[LightDrop3A].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.011f);
            lights[LightDrop3B].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.033f);
            lights[LightDrop3C].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.055f);
            lights[LightDrop3D].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.088f, 0.077f);

            lights[LightSkyscraperA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.0f);
            lights[LightSkyscraperB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.25f);
            lights[LightSkyscraperC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.50f);
            lights[LightSkyscraperD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 1.0f, 0.75f);

            // The extra-ball lamps use 0.3 with steps of 0.10, one third of Invite's 0.9 and 0.30.
            lights[LightExtraBallLeft].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.3f, 0.00f);
            lights[LightExtraBallRight].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.3f, 0.10f);
            lights[LightExtraBallMiddle].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.3f, 0.20f);

            lights[LightSkillShotA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.10f);
            lights[LightSkillShotB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.40f);
            lights[LightSkillShotC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.9f, 0.70f);

            lights[LightRightRampA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.15f);
            lights[LightRightRampB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.30f);
            lights[LightRightRampC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.75f, 0.45f);

            lights[LightHoleA].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.5f, 0.00f);
            lights[LightHoleB].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.5f, 0.10f);
            lights[LightHoleC].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.5f, 0.20f);
            lights[LightHoleD].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.5f, 0.30f);
            lights[LightHoleE].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.5f, 0.40f);

            lights[LightLeftRamp].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.05f, 0.00f);

            lights[LightSubway].Set(TableLightState.Flicker, TableLightOscillator.Sine3, 0.05f, 0.025f);

            // Unlike Invite, the gun hole is switched off here.
            lights[LightGunHole].Set(TableLightState.Off);
            lights[LightSkyscraperHole].Set(TableLightState.Off);
        }

        #region Game Over
        /// <summary>
        /// Switches the table and score display to their game-over states, then starts high-score
        /// handling with player1.
        /// </summary>
        public void GameOver()
        {
            state = PinballTableState.StateGameOver;
            scoreDisplay.SetState(ScoreDisplayState.GameOverWait);

            NextHiscore(player1);
        }
        #endregion

        #region NewGame
        public override void NewGame()
        {
            scoreDisplay.TrialLock = false;
            // Parks the trial timer at MaxValue. ShootAgain and StartPlay later give it the finite
            // values 60 and 40.
            trialTimer = float.MaxValue;

            state = PinballTableState.StateNewGame;

            // The jackpot starts at 50,000,000 each game, and the score display gets its own copy
            // of the value.
            jackpot = 50000000L;
            scoreDisplay.Jackpot = jackpot;

            //Turn off all active lights
            lights[LightDrop1B].Set(TableLightState.Off);
            lights[LightDrop1C].Set(TableLightState.Off);
            lights[LightDrop2A].Set(TableLightState.Off);
            lights[LightDrop2B].Set(TableLightState.Off);
            lights[LightDrop2C].Set(TableLightState.Off);
            lights[LightDrop2D].Set(TableLightState.Off);
            lights[LightDrop3A].Set(TableLightState.Off);
            lights[LightDrop3B].Set(TableLightState.Off);
            lights[LightDrop3C].Set(TableLightState.Off);
            lights[LightDrop3D].Set(TableLightState.Off);

            lights[LightHardboiled1].Set(TableLightState.Off);
            lights[LightHardboiled2].Set(TableLightState.Off);
            lights[LightHardboiled3].Set(TableLightState.Off);
            lights[LightHardboiled4].Set(TableLightState.Off);
            lights[LightHardboiled5].Set(TableLightState.Off);
            lights[LightHardboiled6].Set(TableLightState.Off);
            lights[LightHardboiled7].Set(TableLightState.Off);
            lights[LightHardboiled8].Set(TableLightState.Off);
            lights[LightHardboiled9].Set(TableLightState.Off);
            lights[LightHardboiled10].Set(TableLightState.Off);

            // Side lane C and right ramp C flicker while A and B go dark, so each sequence starts
            // at C. The counters sideLane and rightRamp are reset to 0 below.
            lights[LightSideLaneC].Set(TableLightState.Flicker,0.5f);
            lights[LightSideLaneB].Set(TableLightState.Off);
            lights[LightSideLaneA].Set(TableLightState.Off);
            lights[LightRightRampC].Set(TableLightState.Flicker,0.5f);
            lights[LightRightRampB].Set(TableLightState.Off);
            lights[LightRightRampA].Set(TableLightState.Off);
            lights[LightGunHole].Set(TableLightState.Off);
            lights[LightSkyscraperHole].Set(TableLightState.Off);

            //Create player list
            players = new List<Player>();
            // Players join in the fixed order 1 to 4, and only when Active. If none is active, the
            // list is empty and players[0] below throws ArgumentOutOfRangeException.
            if (player1.Active) players.Add(player1);
            if (player2.Active) players.Add(player2);
            if (player3.Active) players.Add(player3);
            if (player4.Active) players.Add(player4);

            // These shared counters hold the current player's progress. NextPlayer copies them
            // into and out of each Player.
            sideLane = 0;
            rightRamp = 0;

            //Initialize Score
            foreach (var player in players)
            {
                // PushLights runs after the lights above are reset, so every player saves the same
                // starting layout, which NextPlayer later restores with PopLights.
                player.PushLights(lights);
                // BallNumber starts at 0 because NewBall increments it before the first serve,
                // making it 1. NextPlayer treats BallNumber equal to BallCount (3) as finished.
                player.BallNumber = 0;
                player.BallCount = 3;
                player.Score = 0;
            }

            //Choose first player
            player = players[0];
            // Input is bound to the first player's controller. NextPlayer rebinds it on each
            // change of turn.
            input.PlayerIndex = player.PlayerIndex;

        }
        #endregion

        #region NewBall
        /// <summary>
        /// Puts the ball at the fixed point (31.8, 39.5) on layer 4 and stops it. LoadBall calls
        /// this after setting the plunger state.
        /// </summary>
        private void BallInQueue()
        {
            pinball.Position = new Vector2(31.8f,39.5f);
            pinball.Layer = 4;
            pinball.Stop();
        }

        /// <summary>
        /// Re-serves the drained ball without going through NewBall. BallNumber is not incremented,
        /// and bonus, per-ball flags and lights stay as they were; only the three combo values are
        /// cleared.
        /// </summary>
        public void ShootAgain()
        {
            // StartPlay reads this flag to skip restarting the game music for a re-served ball.
            isFromShootAgain = true;

            ballInPlungerLane = true;
            state = PinballTableState.StateNewBall;
            // Lets StartPlay arm another 10-second shoot-again window for the re-served ball.
            canShootAgain = true;
            rightLeftCombo = 0.0f;
            leftSideCombo = 0.0f;
            leftSubwayCombo = 0.0f;
            AudioService.PlaySound("LoadBall");
            scoreDisplay.ShowMessage("DONT MOVE", 5.0f, 0.08f);

            // Gives the re-served ball a 60-second trial timer, longer than the 40 that StartPlay
            // later sets.
            trialTimer = 60.0f;

            // Unlike NewBall, the display switches to the plunger view only when this 3-second
            // timer fires, right before LoadBall.
            timers.Add(3.0f, () =>
            {
                scoreDisplay.SetState(ScoreDisplayState.Plunger);
                LoadBall();
            });
        }

        /// <summary>
        /// Hands the turn to the next player who still has balls left. Returns false only when
        /// every player, including the current one, has BallNumber equal to BallCount.
        /// </summary>
        public bool NextPlayer()
        {
            // Example with two players where the current one is at index 0 and the other has used
            // 3 of 3: newIndex goes 1, which is skipped, then 0, which equals index. If player 0
            // still has balls, it keeps the turn and true is returned.
            int index = players.IndexOf(player);
            int newIndex = index;
            
            do
            {
                // The modulo wraps past the last player back to 0. The loop also stops on
                // returning to the starting index, so it runs at most Count times.
                newIndex++;
                newIndex = newIndex % players.Count;
                player = players[newIndex];
            }
            while (players[newIndex].BallNumber == player.BallCount && newIndex != index);

            // Both tests are needed because the loop also exits at the start index when that
            // player still has balls. In that case the current player simply continues.
            if (newIndex == index && players[newIndex].BallNumber == player.BallCount)
                return false;

            //Store Game Data
            players[index].PushLights(lights);
            // The lane and ramp counters are stored with the lights, so each player resumes these
            // sequences where they left them.
            players[index].SideLane = sideLane;
            players[index].RightRamp = rightRamp;

            //Retrieve Game Data
            player = players[newIndex];
            // lights is passed by ref, so PopLights may replace the shared array itself, not just
            // its contents.
            player.PopLights(ref lights, scoreDisplay);
            sideLane = player.SideLane;
            rightRamp = player.RightRamp;

            // Input follows the new current player.
            input.PlayerIndex = player.PlayerIndex;

            return true;
        }

        /// <summary>
        /// Prepares the next ball for the current player. It resets per-ball state, chooses a
        /// skill-shot lamp and after 3 seconds calls LoadBall. The current player must already be
        /// chosen, whether by NewGame or NextPlayer.
        /// </summary>
        public override void NewBall()
        {
            AudioService.PlayMusic("Noir_Plunger");

            AudioService.PlaySound("LoadBall");

            // Clears ten entries, so collectHardboiled must have at least 10 elements.
            for(int i = 0; i < 10;i++)
            {
                collectHardboiled[i] = false;
            }

            state = PinballTableState.StateNewBall;
            scoreDisplay.SetState(ScoreDisplayState.Plunger);

            ballInPlungerLane = true;

            // Tells StartPlay this is a normal serve, so it restarts the game music.
            isFromShootAgain = false;

            nudgeNeutral = true;

            ballOnPlunger = false;
            allowSubway = false;
            isTilted = false;
            crimeSpree = false;
            subwayCompleted = false;
            drop1Completed = false;
            drop2Completed = false;
            drop3Completed = false;
            rightRampCompleted = false;
            sideLaneCompleted = false;
            leftSidelaneComboCompleted = false;
            leftSubwayComboCompleted = false;
            rightLeftComboCompleted = false;
            rightRightComboCompleted = false;
            
            lights[LightBonus2].Set(TableLightState.Off);
            lights[LightBonus3].Set(TableLightState.Off);
            lights[LightBonus4].Set(TableLightState.Off);
            lights[LightBonus5].Set(TableLightState.Off);
            lights[LightBonus6].Set(TableLightState.Off);
            lights[LightBonus8].Set(TableLightState.Off);
            lights[LightExtraBallLeft].Set(TableLightState.Off);
            lights[LightExtraBallRight].Set(TableLightState.Off);
            // The middle extra-ball lamp flickers from the serve on. BallOut re-serves the ball
            // while it still flickers, and StartPlay's 10-second timer turns it off to close that
            // window.
            lights[LightExtraBallMiddle].Set(TableLightState.Flicker, 0.1f);

            lights[LightHoleA].Set(TableLightState.Off);
            lights[LightHoleB].Set(TableLightState.Off);
            lights[LightHoleC].Set(TableLightState.Off);
            lights[LightHoleD].Set(TableLightState.Off);
            lights[LightHoleE].Set(TableLightState.Off);

            // Subway A flickers as the first step of the subway sequence. The subway counter is
            // reset to 0 further down.
            lights[LightSubwayA].Set(TableLightState.Flicker,0.5f);
            lights[LightSubwayB].Set(TableLightState.Off);
            lights[LightSubwayC].Set(TableLightState.Off);
            lights[LightSubwayD].Set(TableLightState.Off);
            lights[LightSubwayE].Set(TableLightState.Off);
            lights[LightSubwayF].Set(TableLightState.Off);
            lights[LightSubway].Set(TableLightState.Off);

            lights[LightLeftRamp].Set(TableLightState.Off);
  
            // The skyscraper sequence starts at D, and the skyscraper counter is reset to 0 below.
            lights[LightSkyscraperD].Set(TableLightState.Flicker,0.5f);
            lights[LightSkyscraperC].Set(TableLightState.Off);
            lights[LightSkyscraperB].Set(TableLightState.Off);
            lights[LightSkyscraperA].Set(TableLightState.Off);

            lights[LightSkillShotA].Set(TableLightState.Off);
            lights[LightSkillShotB].Set(TableLightState.Off);
            lights[LightSkillShotC].Set(TableLightState.Off);

            // random.Next(3) returns 0, 1 or 2, so exactly one of the three skill-shot lamps
            // flickers at the fast 0.04.
            skillShot = random.Next(3);

            switch(skillShot)
            {
                case 0:
                    lights[LightSkillShotA].Set(TableLightState.Flicker, 0.04f);
                break;

                case 1:
                    lights[LightSkillShotB].Set(TableLightState.Flicker, 0.04f);
                break;

                case 2:
                    lights[LightSkillShotC].Set(TableLightState.Flicker, 0.04f);
                break;
            }

            // When holdBonus is set, the previous ball's bonus carries over. The flag is cleared
            // just below, so it applies to one ball only.
            if (!holdBonus)
                player.Bonus = 0;
            // With an extra ball, BallNumber is not incremented; for example, ball 2 is served
            // again as ball 2. The display shows the extra-ball state for 1 second, then returns
            // to the plunger view.
            if (!extraBall)
                    player.BallNumber++;
            else
            {
                scoreDisplay.SetState(ScoreDisplayState.ExtraBall);
                timers.Add(1,()=>{ scoreDisplay.SetState(ScoreDisplayState.Plunger); });
            }

            holdBonus = false;
            scoreBonus = false;
            
            extraBall = false;

            skillShotBallTracker = -1;

            // The bonus multiplier goes back to 1 on every ball, even when holdBonus keeps the
            // bonus itself.
            player.BonusMultiplier = 1;

            // Allows StartPlay to arm the 10-second shoot-again window for this ball.
            canShootAgain = true;

            subway = 0;
            skyscraper = 0;

            rightLeftCombo = 0.0f;
            leftSideCombo = 0.0f;
            leftSubwayCombo = 0.0f;

            // The display is already in the plunger state here, so only LoadBall waits for the
            // 3-second timer.
            timers.Add(3.0f,()=>{ LoadBall(); });

            // Forces a full garbage collection before the ball enters play.
            GC.Collect();
        }
        #endregion

        #region BallOut

        /// <summary>
        /// Handles a drained ball. If the shoot-again window is still open, the same ball is
        /// re-served; otherwise the table moves to the ball-out state and the display receives the
        /// extra-ball result.
        /// </summary>
        public override void BallOut()
        {
            scoreDisplay.TrialLock = false;
            trialTimer = float.MaxValue;

            // The middle lamp still flickers only while StartPlay's 10-second timer has not fired.
            // Then the pending timer is cancelled so it cannot switch the lamp off after the
            // re-serve, and return skips the ball-down handling.
            if (lights[LightExtraBallMiddle].State == TableLightState.Flicker)
            {   
                scoreDisplay.CancelCrimeSpree();
                OnCrimeSpreeEnded(this, null);
                shootAgainTimer?.Cancel();
                ShootAgain();
                return;
            }


            AudioService.PlaySound("BallDown");
            AudioService.PlayMusic("Noir_BallDown");

            state = PinballTableState.StateBallOut;
            // A steady On, as opposed to the Flicker case handled above, is what the display
            // receives as the extra-ball result.
            scoreDisplay.BallOut(lights[LightExtraBallMiddle].State == TableLightState.On);

            // Cancels any open shoot-again timer so it cannot fire during ball-out.
            if (shootAgainTimer != null)
            {
                shootAgainTimer.Cancel();
            }

            // These assignments set State directly, without the Set overloads used elsewhere.
            lights[LightExtraBallMiddle].State = TableLightState.Off;
            lights[LightExtraBallLeft].State = TableLightState.Off;
            lights[LightExtraBallRight].State = TableLightState.Off;

            // Both paths of BallOut end the crime spree.
            OnCrimeSpreeEnded(this, null);
        }
        #endregion

        #region LoadBall
        /// <summary>
        /// Enters the plunger state, resets peekPos to 0 and sets ballLoading, then places the ball
        /// through BallInQueue.
        /// </summary>
        private void LoadBall()
        {
            state = PinballTableState.StatePlunger;
            peekPos = 0.0f;
            ballLoading = true;
            BallInQueue();
        }
        #endregion

        #region StartPlay
        /// <summary>
        /// Starts active play. It restarts the game music only for a normal serve and gives the
        /// trial timer 40 seconds.
        /// </summary>
        private void StartPlay()
        {
            if(!isFromShootAgain)
            {
                AudioService.PlayMusic("Noir_Game");
            }

            trialTimer = 40.0f;
            ballInPlungerLane = false;

            scoreDisplay.SetState(ScoreDisplayState.Playing);
            
            state = PinballTableState.StatePlay;

            // canShootAgain is consumed on the first StartPlay of a ball, so a second StartPlay
            // call arms no second timer.
            if(canShootAgain)
            {
                canShootAgain = false;
                // The returned handle is kept so BallOut can cancel it. When it fires after 10
                // seconds, it turns the middle lamp off, and later drains no longer trigger
                // ShootAgain.
                shootAgainTimer = timers.Add(10.0f, () =>
                {
                    canShootAgain = false;
                    lights[LightExtraBallMiddle].State = TableLightState.Off;
                });
            }
        }
        #endregion
    }
}
