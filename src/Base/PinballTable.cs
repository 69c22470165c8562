/*
 * Runs one pinball table each frame. A Farseer world holds a static table body, the ball, flippers
 * and plunger, and the table is drawn with a vertically scrolling camera. Update picks a path from
 * the state field: quit confirmation, attract/invite mode, game over with hiscore entry, or live
 * play. In live play, HandleInput drives flippers, plunger, peeking and nudging, then the world
 * steps and sensor contacts come back through BeginContact. Subclasses supply content, lights,
 * layer rules and scoring. The constructor does not call PostConstructor, so lights are built and
 * the ball placed only when a subclass calls it.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;

using FarseerPhysics;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;
using FarseerPhysics.Factories;
using FarseerPhysics.Common;
using FarseerPhysics.Collision;
using FarseerPhysics.Collision.Shapes;

namespace Pinball360.Base
{
    /// <summary>
    /// A pinball table
    /// </summary>
    public abstract class PinballTable
    {
        /// <summary>
        /// Assigned from outside. UpdateQuit calls ChangeTo("Menu") on it, so it must be set before
        /// any quit can be confirmed.
        /// </summary>
        public GameStateManager GameStateManager { get; set; }

        protected GraphicsDevice dev;
        protected TimerManager timers;

        /* World content */
        protected Pinball360_Xbox.Input.IInputHandler input;
        protected ScoreDisplay scoreDisplay;

        /// <summary>
        /// player is the current player and is compared by reference with player1 to player4
        /// throughout. Invite sets it to null until someone presses start.
        /// </summary>
        protected Player player, player1, player2, player3, player4;
        /// <summary>
        /// HiscoresDone iterates this list, so it has to be assigned before a game ends.
        /// </summary>
        protected List<Player> players;

        protected Texture2D backgroundTexture;
        protected Texture2D foregroundTexture;
        protected Texture2D lightsTexture;
        protected Texture2D sidebarTexture;
        protected Texture2D flipperTexture;
        protected Texture2D flipperShadowTexture;
        protected Texture2D pinballTexture;
        protected Texture2D pinballShadowTexture;
        protected Texture2D pinballEdgeTexture;
        protected Texture2D plungerTexture;

        /// <summary>
        /// Set true once the nudge stick falls below length 0.01. A stick nudge needs it true, so
        /// holding the stick over gives one nudge rather than one per frame.
        /// </summary>
        protected bool nudgeNeutral;

        /* Entities */
        protected Pinball pinball;
        protected List<Flipper> flippers;
        protected Plunger plunger;

        /// <summary>
        /// Keyed by light id. Both Light overloads use Dictionary.Add, so registering the same id
        /// twice throws.
        /// </summary>
        protected Dictionary<int, TableLight> lights;

        protected SpriteBatch spriteBatch;
        private PhysicsRenderer physicsRenderer;

        /// <summary>
        /// Region of the background and foreground textures that gets drawn. Update and
        /// UpdateInvite recompute it from scrollPosition every frame.
        /// </summary>
        protected Rectangle sourceRenderRectangle;
        protected Rectangle flipperSourceRect, flipperDestRect, pinballSourceRect, pinballDestRect, plungerSourceRect, plungerDestRect, lightSourceRect, lightDestRect;
        protected Vector2 flipperVector, pinballVector, plungerVector, lightVector;
        /// <summary>
        /// Vertical camera offset in physics units, clamped each frame between scrollMax and
        /// scrollMin. ProjectVector adds it to every Y.
        /// </summary>
        protected float scrollPosition;

        /// <summary>
        /// Set to 1 on each nudge and decays by 8 per second in Update.
        /// </summary>
        protected float nudge;
        /// <summary>
        /// Rises by 1 per nudge and decays by 1.3 per second. Above 1.6 a warning shows, and above
        /// 2.8 the table tilts. Example: three nudges in quick succession reach about 3 and tilt,
        /// while two reach about 2 and only warn.
        /// </summary>
        protected float tiltMeter;

        /* Physics related properties */
        protected PhysicalConstants physics;
        protected World world;
        protected Body body;
        protected List<Fixture> shapes;
        protected List<ShapeInfo> infos;
        /// <summary>
        /// Per-shape-id restitution overrides read by Quad and Circle when a fixture is made. Ids
        /// with no entry use 1. An entry only affects fixtures created after it is added.
        /// </summary>
        protected Dictionary<int, float> elasticityValues;
        /// <summary>
        /// Ids touched during the previous world step. HandleTouch is skipped for an id already in
        /// this list.
        /// </summary>
        protected List<int> sensorHits;
        /// <summary>
        /// Collects ids from BeginContact during the current step. Update moves them into
        /// sensorHits just before the next step.
        /// </summary>
        protected List<int> newSensorHits;

        /* State */
        protected PinballTableState state, previousState;
        /// <summary>
        /// Camera offset in attract mode. It bounces between a zoom-dependent lower limit and -7.
        /// </summary>
        protected float inviteScroll;
        protected bool ballOnPlunger, ballLoading, scrollDown, inviteToStart, isTilted;
        /// <summary>
        /// Starts at float.MaxValue. HandleInput allows play controls while it is above zero or
        /// when not in trial mode.
        /// </summary>
        protected float trialTimer;

        /// <summary>
        /// 0 means no pending name entry. A value from 1 to 4 names the player whose keyboard
        /// prompt Update opens next.
        /// </summary>
        protected int hiscoreGuide;

        /// <summary>
        /// Peek amount from 0 to 1, eased into the camera while the ball waits on the plunger.
        /// </summary>
        protected float peekPos;

        /// <summary>
        /// Builds the world with gravity, the four players, the score display and the static table
        /// body, and hooks contact handling. The state starts idle and player1 is the current
        /// player.
        /// </summary>
        public PinballTable(TimerManager timers, GraphicsDevice graphicsDevice)
        {
            this.timers = timers;

            dev = graphicsDevice;
            state = PinballTableState.StateIdle;
            physics = PhysicalConstants.Instance;

            spriteBatch = new SpriteBatch(graphicsDevice);
            player1 = new Player(PlayerIndex.One);
            player2 = new Player(PlayerIndex.Two);
            player3 = new Player(PlayerIndex.Three);
            player4 = new Player(PlayerIndex.Four);
            player = player1;

            input = new Pinball360_Xbox.Xbox.XboxInputHandler();
            trialTimer = float.MaxValue;

            scoreDisplay = new ScoreDisplay(timers);
            // When the display reports that players have joined, the game is reset before the
            // first ball is served.
            scoreDisplay.PlayersJoined += (s, e) =>
            {
                NewGame();
                NewBall();
            };

            /* World */
            var gravity = new Vector2(0f, physics.Gravity);
            world = new World(gravity);

            pinball = new Pinball(world, physics);
            // Temporary position; PostConstructor moves the ball to (0, 60).
            pinball.Position = new Vector2(0f, -7f);

            flippers = new List<Flipper>();
            lights = new Dictionary<int, TableLight>();

            shapes = new List<Fixture>();
            infos = new List<ShapeInfo>();
            elasticityValues = new Dictionary<int, float>();

            sensorHits = new List<int>();
            newSensorHits = new List<int>();

            body = BodyFactory.CreateBody(world);
            body.Position = Vector2.Zero;

            // Two fixtures collide only when their CollisionGroup values match. Quad and Circle
            // set table fixtures to 1 plus their ShapeInfo layer, so only the layer sharing the
            // ball's group touches it.
            world.ContactManager.ContactFilter += (a, b) => a.CollisionGroup == b.CollisionGroup;
            // Returns true for every contact, so none is disabled here; the handler only records
            // and reacts.
            world.ContactManager.BeginContact += c => { BeginContact(c); return true; };
        }

        /// <summary>
        /// Must be called by the subclass after its own setup. CreateLights runs only from here,
        /// and the ball is placed at (0, 60) on layer 1.
        /// </summary>
        protected void PostConstructor()
        {
            /* Lights */
            CreateLights();

            pinball.Position = new Vector2(0f, 60f);
            pinball.Layer = 1;
        }

        /// <summary>
        /// Folder prefixed to every asset path in LoadContent and passed on to the flippers and
        /// score display.
        /// </summary>
        protected abstract string ContentFolder { get; }
        /// <summary>
        /// Table width in pixels. TableWidth / 32 gives pixels per physics unit in ProjectVector
        /// and the render-rectangle maths, and Render uses it as the drawn width.
        /// </summary>
        protected abstract int TableWidth { get; }

        /// <summary>
        /// Called once when tiltMeter passes 2.8. From then on isTilted blocks all play input in
        /// HandleInput.
        /// </summary>
        protected abstract void Tilt();
        /// <summary>
        /// Called with true on a left flipper press and false on a right one. The left flipper
        /// takes priority when both are pressed in one frame.
        /// </summary>
        protected abstract void RotateLights(bool left);

        /// <summary>
        /// Draws fixture shapes for debugging. Update and UpdateInvite pass scrollPosition to it
        /// whenever it exists.
        /// </summary>
        public void EnableDebugRenderer(GraphicsDevice dev)
        {
            physicsRenderer = new PhysicsRenderer(dev, TableWidth, world);
            physicsRenderer.Flags = DebugViewFlags.Shape;
        }

        /// <summary>
        /// Loads the textures and creates the plunger. Update calls plunger.Update, so this must
        /// run before the first play frame. Flippers must already be in the list to get their
        /// content.
        /// </summary>
        public virtual void LoadContent(ContentManager content)
        {
            backgroundTexture = content.Load<Texture2D>(ContentFolder + @"\Background_s");
            foregroundTexture = content.Load<Texture2D>(ContentFolder + @"\Foreground_s");
            lightsTexture = content.Load<Texture2D>(ContentFolder + @"\Lights");
            flipperTexture = content.Load<Texture2D>(ContentFolder + @"\Flipper");
            flipperShadowTexture = content.Load<Texture2D>(ContentFolder + @"\FlipperShadow");
            pinballTexture = content.Load<Texture2D>(ContentFolder + @"\Pinball");
            pinballShadowTexture = content.Load<Texture2D>(ContentFolder + @"\PinballShadow");
            pinballEdgeTexture = content.Load<Texture2D>(ContentFolder + @"\PinballEdge");
            plungerTexture = content.Load<Texture2D>(ContentFolder + @"\Plunger");

            plunger = new Plunger(new Vector2(28.43f, 43.85f), pinball, physics);

            /* Flippers */
            flippers.ForEach(x => x.LoadContent(content, ContentFolder));

            scoreDisplay.LoadContent(content, ContentFolder);
        }

        private void LightFixUpdate()
        {
        }

        KeyboardState pks, ks;
        /// <summary>
        /// Edge test: true only when the key is down in ks and was up in pks.
        /// </summary>
        private bool IsKeyPressed(Keys key) { return ks.IsKeyDown(key) && !pks.IsKeyDown(key); }

        protected abstract int PlungerSensor { get; }
        /// <summary>
        /// Receives a sensor id and the ball's current layer and returns the new layer.
        /// BeginContact assigns the result straight to the ball.
        /// </summary>
        protected abstract int HandleLayerTransitions(int sensorId, int currentLayer);
        /// <summary>
        /// Called from BeginContact with angle 0 for a shape not touched in the previous step.
        /// </summary>
        protected abstract void HandleTouch(int shapeId, float angle);
        protected abstract void HandleEndTouch(int shapeId);
        protected abstract Vector4 Cheat(int index, out int layer);
        public abstract void NewGame();
        public abstract void NewBall();
        /// <summary>
        /// Called from Update when the ball passes Y = 55 in play state.
        /// </summary>
        public abstract void BallOut();

        /// <summary>
        /// Handles input in attract and join mode. A quit press is checked first and returns at
        /// once. Start buttons then join players, and zoom and display scrolling are handled.
        /// Returns dt unchanged.
        /// </summary>
        public float HandleInputInvite(float dt)
        {
            input.Update(dt);
            // -1 means no quit press; otherwise the value is cast to PlayerIndex, so the pressing
            // pad controls the dialog.
            int playerQuit = input.IsQuitPressed;
            if (playerQuit != -1 && state != PinballTableState.StateQuit)
            {
                previousState = state;
                state = PinballTableState.StateQuit;
                input.PlayerIndex = (PlayerIndex)playerQuit;
                scoreDisplay.QuitMessage(false);
                UpdateQuit(dt);
                return dt;
            }

            if (input.IsStart1Pressed || input.IsStart2Pressed || input.IsStart3Pressed || input.IsStart4Pressed)
            {
                // The first start press switches to the join screen once; inviteToStart stays true
                // until Invite clears it.
                if (!inviteToStart)
                {
                    PinballGame.ScoreShare.ToDebug();
                    scoreSharePlayerSelected = false;
                    inviteToStart = true;
                    AudioService.PlayMusic("Noir_Join");
                    scoreDisplay.SetState(ScoreDisplayState.Join);
                }
                if (input.IsStart1Pressed)
                {
                    player1.Active = scoreDisplay.Player1Joined = true;
                    player1.UpdateGamerTag();
                    // Only the first joiner becomes the current player. Checks run from 1 to 4, so
                    // if two pads press start in the same frame the lower index wins.
                    if (player == null)
                    {
                        player = player1;
                        input.PlayerIndex = PlayerIndex.One;
                    }
                }
                if (input.IsStart2Pressed)
                {
                    player2.Active = scoreDisplay.Player2Joined = true;
                    player2.UpdateGamerTag();
                    if (player == null)
                    {
                        player = player2;
                        input.PlayerIndex = PlayerIndex.Two;
                    }
                }
                if (input.IsStart3Pressed)
                {
                    player3.Active = scoreDisplay.Player3Joined = true;
                    player3.UpdateGamerTag();
                    if (player == null)
                    {
                        player = player3;
                        input.PlayerIndex = PlayerIndex.Three;
                    }
                }
                if (input.IsStart4Pressed)
                {
                    player4.Active = scoreDisplay.Player4Joined = true;
                    player4.UpdateGamerTag();
                    if (player == null)
                    {
                        player = player4;
                        input.PlayerIndex = PlayerIndex.Four;
                    }
                }
            }

            if (inviteToStart)
            {
                // Holding the current player's start button, or the plunger, hurries the join
                // countdown.
                if ((player == player1 && input.IsStart1Down) ||
                    (player == player2 && input.IsStart2Down) ||
                    (player == player3 && input.IsStart3Down) ||
                    (player == player4 && input.IsStart4Down) ||
                    input.IsPlungerDown)
                {
                    
                    scoreDisplay.SpeedUpJoin();
                }
            }

            if (input.IsAnyDisplayDownDown) scoreDisplay.MoveDown(dt);
            else if (input.IsAnyDisplayUpDown) scoreDisplay.MoveUp(dt);

            if (input.IsAnyChangeZoomPressed)
            {
                // Cycles zoom through 0, 1 and 2. ZoomChanged then pulls inviteScroll inside the
                // new zoom's limit.
                Settings.ZoomOut = (Settings.ZoomOut + 1) % 3;
                ZoomChanged();
            }

            return dt;
        }

        /// <summary>
        /// Quit dialog. Nothing happens while the system guide is showing. Yes from attract mode
        /// stops music, goes to the menu and saves settings; Yes during a game returns to attract
        /// mode instead. Back-to-menu works only during a game. No restores the state that was
        /// saved on entry. The Yes branch returns, so No is not checked in the same frame.
        /// </summary>
        private void UpdateQuit(float dt)
        {
            input.Update(dt);

            if (Guide.IsVisible) return;

            if (input.IsYesPressed)
            {
                if (previousState == PinballTableState.StateInvite)
                {
                    AudioService.StopMusic();
                    GameStateManager.ChangeTo("Menu");
                    Settings.Save();
                }
                else Invite();
                return;
            }
            else if (previousState != PinballTableState.StateInvite && input.IsBackToMenuPressed)
            {
                AudioService.StopMusic();
                GameStateManager.ChangeTo("Menu");
                Settings.Save();
            }
            if (input.IsNoPressed)
            {
                state = previousState;
                scoreDisplay.RestoreFromQuit();
            }
        }

        /// <summary>
        /// Handles input during a game. An abort press or an open guide enters the quit dialog,
        /// except while a ball is going out or being served. Otherwise it drives flippers, plunger,
        /// peek and nudge. Returns dt unchanged.
        /// </summary>
        public float HandleInput(float dt)
        {
            input.Update(dt);

            if (input.IsAbortGamePressed || Guide.IsVisible)
            {
                if (state != PinballTableState.StateBallOut && state != PinballTableState.StateNewBall)
                {
                    previousState = state;
                    state = PinballTableState.StateQuit;
                    scoreDisplay.QuitMessage(true);
                    UpdateQuit(dt);
                    return dt;
                }
            }

            // When tilted, or when a trial's timer has reached zero, every flipper is released and
            // no play control works.
            if (!isTilted && (trialTimer > 0 || !Guide.IsTrialMode))
            {
                if (input.IsLeftFlipperDown)
                {
                    foreach (var f in flippers)
                    {
                        if (f.IsLeft) f.Fire();
                    }
                }
                else
                {
                    foreach (var f in flippers)
                    {
                        if (f.IsLeft) f.Release();
                    }
                }
                if (input.IsRightFlipperDown)
                {
                    foreach (var f in flippers)
                    {
                        if (!f.IsLeft) f.Fire();
                    }
                }
                else
                {
                    foreach (var f in flippers)
                    {
                        if (!f.IsLeft) f.Release();
                    }
                }
                if (input.IsPlungerDown) plunger.Retract();
                else plunger.Release(ballOnPlunger && pinball.Position.Y > 42f);

                // Lights rotate on the press frame only, not while the button is held.
                if (input.IsLeftFlipperPressed) RotateLights(true);
                else if (input.IsRightFlipperPressed) RotateLights(false);

                if (state == PinballTableState.StatePlunger && !ballLoading)
                {
                    if (input.IsPeekDown)
                    {
                        // Moves at 3 per second; at 60 frames per second that is 0.05 a frame, so
                        // full peek takes 20 frames.
                        peekPos += dt * 3f;
                        if (peekPos > 1f) peekPos = 1f;
                    }
                    else
                    {
                        peekPos -= dt * 3f;
                        if (peekPos < 0f) peekPos = 0f;
                    }
                }

                {
                    var nudgeDir = input.Nudge;
                    // Only in play state. A stick nudge needs a length over 0.2 and a prior return
                    // to neutral; the nudge button always fires and pushes straight along (0, 1).
                    if (state == PinballTableState.StatePlay && ((nudgeDir.Length() > 0.2f && nudgeNeutral) || input.IsNudgePressed))
                    {
                        if (input.IsNudgePressed)
                        {
                            nudgeDir = new Vector2(0, 1);
                        }
                        nudge = 1f;
                        nudgeNeutral = false;
                        tiltMeter++;
                        pinball.Nudge(nudgeDir);

                        if (Settings.Vibration) input.Vibrate(1f, 0.5f);

                        // Both thresholds are tested after the increment. Example: at 1.9 a nudge
                        // gives 2.9, which passes 2.8 and tilts.
                        if (tiltMeter > 1.6f)
                        {
                            scoreDisplay.ShowMessage("WARNING", 1f, 0.1f);
                        }
                        if (tiltMeter > 2.8f)
                        {
                            isTilted = true;
                            Tilt();
                            scoreDisplay.SetState(ScoreDisplayState.Tilt);
                        }
                    }

                    if (nudgeDir.Length() < 0.01f) nudgeNeutral = true;
                }
            }
            else foreach (var f in flippers) f.Release();

            if (input.IsDisplayDownDown) scoreDisplay.MoveDown(dt);
            else if (input.IsDisplayUpDown) scoreDisplay.MoveUp(dt);

            if (input.IsChangeZoomPressed)
            {
                // Cycles zoom through 0, 1 and 2.
                Settings.ZoomOut = (Settings.ZoomOut + 1) % 3;
            }

            return dt;
        }

        /// <summary>
        /// Attract and join frame. Before anyone joins, the camera bounces up and down the table.
        /// After a join it scrolls at 50 units per second until inviteScroll reaches -42. Flippers,
        /// lights and physics keep running, and the camera is clamped as in Update.
        /// </summary>
        protected virtual void UpdateInvite(float dt)
        {
            HandleInputInvite(dt);

            if (!inviteToStart)
            {
                // With scrollDown true, inviteScroll falls by 4 per second; otherwise it rises.
                // The limits below reverse the direction.
                inviteScroll -= (4f * dt) * (scrollDown ? 1 : -1);

                float limLeft = -40;
                if (Settings.ZoomOut == 1) limLeft = -35;
                else if (Settings.ZoomOut == 2) limLeft = -25;

                if (inviteScroll < limLeft)
                {
                    scrollDown = false;
                    inviteScroll = limLeft;
                }
                else if (inviteScroll > -7f)
                {
                    scrollDown = true;
                    inviteScroll = -7f;
                }
            }
            else if (inviteScroll > -42f) inviteScroll += -50f * dt;

            foreach (var f in flippers) f.Update();
            foreach (var light in lights.Values) light.Update(dt);

            // 100 / 32 = 3.125, so at zoom 0 scrollMax = -24.175 - fade. At zooms 1 and 2 it
            // blends fadeMin and fadeMax by fade. Example at zoom 1 with fade 0: -21.9 + 3.125 =
            // -18.775.
            float scale = 100;
            float fade = scoreDisplay.ExtraPixels * (1f / 60f);
            float scrollMax = -27.3f + (scale * 1f / 32f) - fade;
            float scrollMin = 6.4f;
            if (Settings.ZoomOut == 1)
            {
                float fadeMin = -22.2f + (scale * 1f / 32f) - fade;
                float fadeMax = -21.9f + (scale * 1f / 32f) - fade;
                scrollMax = fade * fadeMin + (1f - fade) * fadeMax;
            }
            else if (Settings.ZoomOut == 2)
            {
                float fadeMin = -10.9f + (scale * 1f / 32f) - fade;
                float fadeMax = -9.92f + (scale * 1f / 32f) - fade;
                scrollMax = fade * fadeMin + (1f - fade) * fadeMax;
            }

            // The clamps keep the camera within [scrollMax, 6.4].
            scrollPosition = inviteScroll + 15f - fade * 0.5f;
            if (scrollPosition < scrollMax) scrollPosition = scrollMax;
            if (scrollPosition > scrollMin) scrollPosition = scrollMin;

            world.Step(dt * physics.TimeScale);
            if (physicsRenderer != null) physicsRenderer.ScrollPosition = scrollPosition;

            // Converts scrollPosition into the first pixel row of the source rectangle, scaled by
            // 1280/1920. Example: scrollPosition 4.8 gives 135 × 2/3 = 90. The height grows with
            // zoom: 720, 960 or 1440.
            float pos = (-(scrollPosition - 4.8f)) * (TableWidth / 32f) + 135f;
            pos *= 1280f / 1920f;
            if (Settings.ZoomOut == 0) sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 720);
            else if (Settings.ZoomOut == 1) sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 960);
            else sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 1440);

            scoreDisplay.Update(dt);
        }

        /// <summary>
        /// Completes a guide keyboard prompt. A cancelled prompt returns null, and the player's
        /// name is used instead. The cleaned name is inserted into the table and copied to that
        /// player's display fields. The chain then continues with the next player; player four
        /// finishes with HiscoresDone.
        /// </summary>
        private void HiscoreCallback(IAsyncResult ar)
        {
            var player = ar.AsyncState as Player;
            var name = Guide.EndShowKeyboardInput(ar);
            if(name == null)
            {
                name = player.Name;
            }
            var place = UpdateHiscore(name, player.Score);
            // player holds only one reference, so at most one of these blocks runs.
            if (player == player1)
            {
                scoreDisplay.Player1Name = name;
                scoreDisplay.Player1FinalScore = player.Score;
                scoreDisplay.Player1FinalPlacement = place;
                NextHiscore(player2);
            }
            if (player == player2)
            {
                scoreDisplay.Player2Name = name;
                scoreDisplay.Player2FinalScore = player.Score;
                scoreDisplay.Player2FinalPlacement = place;
                NextHiscore(player3);
            }
            if (player == player3)
            {
                scoreDisplay.Player3Name = name;
                scoreDisplay.Player3FinalScore = player.Score;
                scoreDisplay.Player3FinalPlacement = place;
                NextHiscore(player4);
            }
            if (player == player4)
            {
                scoreDisplay.Player4Name = name;
                scoreDisplay.Player4FinalScore = player.Score;
                scoreDisplay.Player4FinalPlacement = place;
                HiscoresDone();
            }
        }

        protected bool scoreSharePlayerSelected;

        /// <summary>
        /// Outside trial mode, the score of each player signed in at their pad is added to
        /// ScoreShare, which is then saved. Settings are saved, and state becomes game over before
        /// Invite switches it to StateInvite and clears the players. The display is put in its
        /// GameOver state last.
        /// </summary>
        protected void HiscoresDone()
        {
            if (!Guide.IsTrialMode)
            {
                for (var i = 0; i < players.Count; ++i)
                {
                    var p = players[i];
                    if (SignedInGamer.SignedInGamers[p.PlayerIndex] != null)
                    {
                        PinballGame.ScoreShare.AddScore(p.Name, p.Score);
                    }
                }
                PinballGame.ScoreShare.Save();
            }
            Settings.Save();
            state = PinballTableState.StateGameOver;
            Invite();
            scoreDisplay.SetState(ScoreDisplayState.GameOver);
        }

        /// <summary>
        /// Walks players 1 to 4 by recursion. A player who did not join is skipped. A score that
        /// places nowhere is shown with placement -1. A qualifying, signed-in player is inserted
        /// under their gamer name at once. A qualifying player who is not signed in sets
        /// hiscoreGuide and halts the chain; Update then opens a keyboard prompt, and
        /// HiscoreCallback resumes it. Every completed chain ends in HiscoresDone.
        /// </summary>
        protected void NextHiscore(Player player)
        {
            if (player == player1)
            {
                if (scoreDisplay.Player1Joined)
                {
                    var placement = HiscorePlacement(player1.Score);
                    if (placement != -1)
                    {
                        if (SignedInGamer.SignedInGamers[player1.PlayerIndex] != null)
                        {
                            UpdateHiscore(player1.Name, player1.Score);
                            scoreDisplay.Player1Name = player1.Name;
                            scoreDisplay.Player1FinalScore = player1.Score;
                            scoreDisplay.Player1FinalPlacement = placement;
                            NextHiscore(player2);
                        }
                        else hiscoreGuide = 1;
                    }
                    else
                    {
                        scoreDisplay.Player1Name = player1.Name;
                        scoreDisplay.Player1FinalScore = player1.Score;
                        scoreDisplay.Player1FinalPlacement = -1;
                        NextHiscore(player2);
                    }
                }
                else NextHiscore(player2);
            }
            else if (player == player2)
            {
                if (scoreDisplay.Player2Joined)
                {
                    var placement = HiscorePlacement(player2.Score);
                    if (placement != -1)
                    {
                        if (SignedInGamer.SignedInGamers[player2.PlayerIndex] != null)
                        {
                            UpdateHiscore(player2.Name, player2.Score);
                            scoreDisplay.Player2Name = player2.Name;
                            scoreDisplay.Player2FinalScore = player2.Score;
                            scoreDisplay.Player2FinalPlacement = placement;
                            NextHiscore(player3);
                        }
                        else hiscoreGuide = 2;
                    }
                    else
                    {
                        scoreDisplay.Player2Name = player2.Name;
                        scoreDisplay.Player2FinalScore = player2.Score;
                        scoreDisplay.Player2FinalPlacement = -1;
                        NextHiscore(player3);
                    }
                }
                else NextHiscore(player3);
            }
            else if (player == player3)
            {
                if (scoreDisplay.Player3Joined)
                {
                    var placement = HiscorePlacement(player3.Score);
                    if (placement != -1)
                    {
                        if (SignedInGamer.SignedInGamers[player3.PlayerIndex] != null)
                        {
                            UpdateHiscore(player3.Name, player3.Score);
                            scoreDisplay.Player3Name = player3.Name;
                            scoreDisplay.Player3FinalScore = player3.Score;
                            scoreDisplay.Player3FinalPlacement = placement;
                            NextHiscore(player4);
                        }
                        else hiscoreGuide = 3;
                    }
                    else
                    {
                        scoreDisplay.Player3Name = player3.Name;
                        scoreDisplay.Player3FinalScore = player3.Score;
                        scoreDisplay.Player3FinalPlacement = -1;
                        NextHiscore(player4);
                    }
                }
                else NextHiscore(player4);
            }
            else if (player == player4)
            {
                if (scoreDisplay.Player4Joined)
                {
                    var placement = HiscorePlacement(player4.Score);
                    if (placement != -1)
                    {
                        if (SignedInGamer.SignedInGamers[player4.PlayerIndex] != null)
                        {
                            UpdateHiscore(player4.Name, player4.Score);
                            scoreDisplay.Player4Name = player4.Name;
                            scoreDisplay.Player4FinalScore = player4.Score;
                            scoreDisplay.Player4FinalPlacement = placement;
                            HiscoresDone();
                        }
                        else hiscoreGuide = 4;
                    }
                    else
                    {
                        scoreDisplay.Player4Name = player4.Name;
                        scoreDisplay.Player4FinalScore = player4.Score;
                        scoreDisplay.Player4FinalPlacement = -1;
                        HiscoresDone();
                    }
                }
                else HiscoresDone();
            }
        }

        /// <summary>
        /// Returns the first index whose stored score is strictly lower, so ties do not place. This
        /// assumes the table is sorted highest first. Example: with [500, 300, 100], a score of 300
        /// gives 2 and 50 gives -1.
        /// </summary>
        public int HiscorePlacement(long score)
        {
            for (var i = 0; i < Settings.HiscoreScores.Length; ++i)
            {
                if (score > Settings.HiscoreScores[i])
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Keeps only ASCII letters, digits and spaces, then cuts the name to 15 characters. It
        /// inserts at the first strictly lower score, shifting later entries down and dropping the
        /// last one. Returns that index, or -1 if nothing is beaten. Example: "Al!ce_9" is stored
        /// as "Alce9".
        /// </summary>
        public int UpdateHiscore(string name, long score)
        {
            for (int i = 0; i < name.Length; ++i)
            {
                if ((name[i] < 'A' || name[i] > 'Z') &&
                    (name[i] < 'a' || name[i] > 'z') &&
                    (name[i] < '0' || name[i] > '9') && name[i] != ' ')
                {
                    // i-- re-tests the same index, because removing a character shifts the next
                    // one into it.
                    name = name.Remove(i--, 1);
                }
            }
            if (name.Length > 15) name = name.Substring(0, 15);
            for (int i = 0; i < Settings.HiscoreScores.Length; ++i)
            {
                if (score > Settings.HiscoreScores[i])
                {
                    for (int j = Settings.HiscoreScores.Length - 1; j > i; j--)
                    {
                        Settings.HiscoreScores[j] = Settings.HiscoreScores[j - 1];
                        Settings.HiscoreNames[j] = Settings.HiscoreNames[j - 1];
                    }
                    Settings.HiscoreScores[i] = score;
                    Settings.HiscoreNames[i] = name;
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Per-frame dispatcher. The quit state returns before timers advance, so timers stay
        /// frozen while the dialog is open. Invite and game over have their own paths. Otherwise
        /// input is handled, then entities, camera, sensor bookkeeping, the physics step and the
        /// score display are updated, in that order.
        /// </summary>
        public virtual void Update(float dt)
        {
            // The ball reports contact when the world holds more than five contacts.
            pinball.HasContact = world.ContactList.Count > 5;

            if (state == PinballTableState.StateQuit)
            {
                UpdateQuit(dt);
                return;
            }

            timers.Update(dt);
            if (state == 
                PinballTableState.StateInvite)
            {
                UpdateInvite(dt);
                return;
            }

            if (state == PinballTableState.StateGameOver)
            {
                // Opens one keyboard prompt, and only when the guide is closed. Resetting
                // hiscoreGuide to 0 stops it opening again; HiscoreCallback later sets the next
                // value through NextHiscore.
                if (!Guide.IsVisible && hiscoreGuide > 0)
                {
                    if (hiscoreGuide == 1) Guide.BeginShowKeyboardInput(PlayerIndex.One, "New hiscore!",
                        "Player one, you reached a new hiscore! Enter your name.", player1.Name, new AsyncCallback(HiscoreCallback), player1);
                    else if (hiscoreGuide == 2) Guide.BeginShowKeyboardInput(PlayerIndex.Two, "New hiscore!",
                        "Player two, you reached a new hiscore! Enter your name.", player2.Name, new AsyncCallback(HiscoreCallback), player2);
                    else if (hiscoreGuide == 3) Guide.BeginShowKeyboardInput(PlayerIndex.Three, "New hiscore!",
                        "Player three, you reached a new hiscore! Enter your name.", player3.Name, new AsyncCallback(HiscoreCallback), player3);
                    else if (hiscoreGuide == 4) Guide.BeginShowKeyboardInput(PlayerIndex.Four, "New hiscore!",
                        "Player four, you reached a new hiscore! Enter your name.", player4.Name, new AsyncCallback(HiscoreCallback), player4);
                    hiscoreGuide = 0;
                }
                input.Update(dt);
                scoreDisplay.Update(dt);
                return;
            }

            dt = HandleInput(dt);
            if (nudge > 0f) nudge -= dt * 8f;
            if (tiltMeter > 0f) tiltMeter -= dt * 1.3f;
            else tiltMeter = 0f;

            foreach (var f in flippers) f.Update();

            if (state == PinballTableState.StatePlay || state == PinballTableState.StatePlunger)
            {
                pinball.Update(dt);
                // The ball counts as lost only in play state; in plunger state it is updated but
                // never passed to BallOut.
                if (state == PinballTableState.StatePlay && pinball.Position.Y > 55f) BallOut();
            }
            plunger.Update(dt);

            foreach (var light in lights.Values) light.Update(dt);

            float scale = 100;
            float fade = scoreDisplay.ExtraPixels * (1f / 60f);
            float scrollMax = -27.3f + (scale * 1f / 32f) - fade;
            float scrollMin = 6.4f;
            if (Settings.ZoomOut == 1)
            {
                float fadeMin = -22.1f + (scale * 1f / 32f) - fade;
                float fadeMax = -21.7f + (scale * 1f / 32f) - fade;
                scrollMax = fade * fadeMin + (1f - fade) * fadeMax;
            }
            else if (Settings.ZoomOut == 2)
            {
                float fadeMin = -10.9f + (scale * 1f / 32f) - fade;
                float fadeMax = -9.92f + (scale * 1f / 32f) - fade;
                scrollMax = fade * fadeMin + (1f - fade) * fadeMax;
            }

            // The camera follows the ball. Example: with the ball at Y = 30 and fade 0,
            // scrollPosition is -15 before clamping.
            scrollPosition = -pinball.Position.Y + 15f - fade * 0.5f;
            if (state == PinballTableState.StatePlunger)
            {
                if (ballOnPlunger || ballLoading)
                {
                    // Eases peekPos into a 0 to 1 weight. 0 gives 0 (scrollMax), 1 gives 1
                    // (scrollMin), and 0.5 gives sin(π/2 × 0.707) ≈ 0.90.
                    float angle = (float)Math.Sin(Math.PI / 2 * Math.Sin(peekPos * Math.PI * 0.5));

                    scrollPosition = MathHelper.Lerp(scrollMax, scrollMin, angle);
                }
            }
            if (scrollPosition < scrollMax) scrollPosition = scrollMax;
            if (scrollPosition > scrollMin) scrollPosition = scrollMin;
            if (physicsRenderer != null) physicsRenderer.ScrollPosition = scrollPosition;

            float pos = (-(scrollPosition - 4.8f)) * (TableWidth / 32f) + 135f;
            pos *= 1280f / 1920f;
            if (Settings.ZoomOut == 0) sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 720);
            else if (Settings.ZoomOut == 1) sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 960);
            else sourceRenderRectangle = new Rectangle(0, (int)pos, 1280, 1440);

            // Must come before world.Step, because BeginContact fires inside Step and fills
            // newSensorHits. sensorHits then holds the ids from the step just finished.
            sensorHits.Clear();
            foreach (var hit in newSensorHits) sensorHits.Add(hit);
            newSensorHits.Clear();
            world.Step(dt * physics.TimeScale);

            /* Score Display */
            if (player != null)
            {
                // Caps the score at ten digits.
                if (player.Score > 9999999999) player.Score = 9999999999;
                scoreDisplay.PlayerNumber = player.PlayerNumber;
                scoreDisplay.Name = player.Name;
                scoreDisplay.Score = player.Score;
                scoreDisplay.Bonus = player.Bonus;
                scoreDisplay.BonusMultiplier = player.BonusMultiplier;
                scoreDisplay.BallNumber = player.BallNumber;
            }

            scoreDisplay.Update(dt);
        }

        /// <summary>
        /// Maps physics units to screen pixels at TableWidth / 32 pixels per unit, shifted by the
        /// camera. FullHD uses full scale. Otherwise zooms 0, 1 and 2 scale by 2/3, 1/2 and 1/3,
        /// with X offsets of 0, 160 and 320. Example at zoom 0 with scrollPosition 4.8: Y = 0 maps
        /// to -135 × 2/3 = -90.
        /// </summary>
        protected Vector2 ProjectVector(Vector2 v)
        {
            float scale = TableWidth / 32f;
            if (PinballGame.FullHD) return new Vector2(v.X * scale, (v.Y + scrollPosition - 4.8f) * scale - 135f);
            else if (Settings.ZoomOut == 0) return new Vector2(v.X * scale * 2f / 3f, ((v.Y + scrollPosition - 4.8f) * scale - 135f) * 2f / 3f);
            else if (Settings.ZoomOut == 1) return new Vector2(160f + v.X * scale * 1f / 2f, ((v.Y + scrollPosition - 4.8f) * scale - 135f) * 1f / 2f);
            else return new Vector2(320f + v.X * scale * 1f / 3f, ((v.Y + scrollPosition - 4.8f) * scale - 135f) * 1f / 3f);
        }

        /// <summary>
        /// Draws everything in one sprite batch: background, lights, ball and foreground, then
        /// flippers, plunger and score display. The only choice is whether the ball goes before or
        /// after the foreground.
        /// </summary>
        public virtual void Render()
        {
            spriteBatch.Begin();

            // The ball is drawn under the foreground unless a rule below clears this. Layer 2 is
            // always drawn in front. The other rules are rectangles of table coordinates for
            // particular layers, and layer 4 is excluded from the last one.
            bool pinballBehind = true;
            if (pinball.Layer == 2) pinballBehind = false;
            if (pinball.Layer == 1 && pinball.Position.X >= 8 && pinball.Position.X <= 26 && pinball.Position.Y <= 12) pinballBehind = false;
            if (pinball.Layer == 1 && pinball.Position.X <= 28 && pinball.Position.Y > 12) pinballBehind = false;
            if (pinball.Layer == 0 && pinball.Position.X >= 26.5f && pinball.Position.X <= 29.8125f && pinball.Position.Y >= 13.53125f && pinball.Position.Y <= 20.15625f) pinballBehind = false;
            if (pinball.Layer != 1 && pinball.Position.X >= 20.5f && pinball.Position.X <= 27.5f && pinball.Layer != 4 && pinball.Position.Y >= 5.90625f && pinball.Position.Y <= 11.34375f) pinballBehind = false;

            var globalLight = new Color(255, 255, 255, 10);
            spriteBatch.Draw(backgroundTexture, new Rectangle((dev.Viewport.Width - TableWidth) / 2, 0, TableWidth, dev.Viewport.Height), sourceRenderRectangle, globalLight);
            foreach (var l in lights.Values)
            {
                var intensity = new Color(1f, 1f, 1f, l.Intensity);
                lightVector = ProjectVector(l.Position);
                lightSourceRect = l.SourceRect;
                lightDestRect = new Rectangle(128 + (int)lightVector.X, (int)Math.Ceiling(lightVector.Y), l.Width, l.Height);
                spriteBatch.Draw(lightsTexture, lightDestRect, lightSourceRect, intensity);
            }

            pinballVector = ProjectVector(pinball.Position);
            pinballSourceRect = new Rectangle(0, 1613, 40, 40);
            // The 40×40 ball sprite is drawn at 46×46, centred on the projected position by the
            // 23-pixel offset.
            pinballDestRect = new Rectangle((dev.Viewport.Width - TableWidth) / 2 + (int)(pinballVector.X - 23f), (int)(pinballVector.Y - 23f), 46, 46);
            if (pinballBehind)
            {
                spriteBatch.Draw(backgroundTexture, pinballDestRect, pinballSourceRect, globalLight);
                spriteBatch.Draw(foregroundTexture, new Rectangle((dev.Viewport.Width - TableWidth) / 2, 0, TableWidth, dev.Viewport.Height), sourceRenderRectangle, globalLight);
            }
            else
            {
                spriteBatch.Draw(foregroundTexture, new Rectangle((dev.Viewport.Width - TableWidth) / 2, 0, TableWidth, dev.Viewport.Height), sourceRenderRectangle, globalLight);
                spriteBatch.Draw(backgroundTexture, pinballDestRect, pinballSourceRect, globalLight);
            }

            foreach (var f in flippers)
            {
                flipperVector = ProjectVector(f.Position);
                flipperSourceRect = new Rectangle(0, 1704, 344, 344);
                flipperDestRect = new Rectangle((dev.Viewport.Width - TableWidth) / 2 + (int)flipperVector.X, (int)flipperVector.Y, 300, 300);
                // Rotates by -Rotation about the sprite centre (172 of the 344-pixel source).
                // Right flippers use the same sprite mirrored.
                spriteBatch.Draw(backgroundTexture, flipperDestRect, flipperSourceRect, globalLight, -f.Rotation, new Vector2(172, 172), f.IsLeft ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0f);
            }
            plungerVector = ProjectVector(plunger.Position);
            // The drawn height shrinks as Retraction falls. Retraction 1 gives offset 0 and height
            // 71; 0.5 gives offset 34 and height 37; 0 gives offset 68 and height 3.
            int plungerOffset = (int)((1f - plunger.Retraction) * 68f);
            plungerDestRect = new Rectangle((dev.Viewport.Width - TableWidth) / 2 + (int)plungerVector.X, (int)plungerVector.Y + plungerOffset, 32, 71 - plungerOffset);
            spriteBatch.Draw(plungerTexture, plungerDestRect, globalLight);

            // The display is told whether the quit dialog is showing.
            scoreDisplay.Render(spriteBatch, state == PinballTableState.StateQuit);

            spriteBatch.End();
        }

        /// <summary>
        /// Clamps inviteScroll to the zoom's lower limit: -40, -35 or -25. Example: at zoom 2, -38
        /// becomes -25.
        /// </summary>
        protected void ZoomChanged()
        {
            float limLeft = -40;
            if (Settings.ZoomOut == 1) limLeft = -35;
            else if (Settings.ZoomOut == 2) limLeft = -25;
            if (inviteScroll < limLeft) inviteScroll = limLeft;
        }

        /// <summary>
        /// Returns to attract mode. The camera starts from the ball's position, and all players are
        /// deactivated. player is set to null, so the next start press in HandleInputInvite chooses
        /// the current player.
        /// </summary>
        public virtual void Invite()
        {
            inviteToStart = false;
            inviteScroll = -pinball.Position.Y;
            ZoomChanged();
            scrollDown = false;
            state = PinballTableState.StateInvite;
            scoreDisplay.SetState(ScoreDisplayState.Invite);
            player1.Active = false;
            player2.Active = false;
            player3.Active = false;
            player4.Active = false;
            player = null;
        }

        private PointState[] state1 = new PointState[2], state2 = new PointState[2];
        /// <summary>
        /// Takes fixture A when its UserData is a ShapeInfo, otherwise fixture B. Sensors pass the
        /// ball's layer through HandleLayerTransitions. Every ShapeInfo contact, sensor or not, is
        /// recorded for the next sensor swap. HandleTouch runs unless the same id was hit in the
        /// previous step.
        /// </summary>
        public void BeginContact(Contact contact)
        {
            Fixture fixture = contact.FixtureA.UserData.GetType() == typeof(ShapeInfo) ? contact.FixtureA : contact.FixtureB;
            var info = fixture.UserData as ShapeInfo;
            if (info != null)
            {
                if (fixture.IsSensor)
                {
                    pinball.Layer = HandleLayerTransitions(info.Id, pinball.Layer);
                }

                newSensorHits.Add(info.Id);
                if (!sensorHits.Contains(info.Id))
                {
                    HandleTouch(info.Id, 0);
                }
            }
        }

        public void EndContact(Contact contact)
        {
            Fixture fixture = contact.FixtureA.UserData.GetType() == typeof(ShapeInfo) ? contact.FixtureA : contact.FixtureB;
        }

        /// <summary>
        /// Registers a flickering light; a duplicate id throws. The second overload also takes a
        /// separate source position, sx and sy.
        /// </summary>
        protected void Light(int id, int x, int y, int w, int h, TableLightOscillator oscillator, float flickerPeriod)
        {
            var light = new TableLight(id, x, y, w, h);
            light.Oscillator = oscillator;
            light.FlickerPeriod = flickerPeriod;
            light.State = TableLightState.Flicker;
            lights.Add(id, light);
        }

        protected void Light(int id, int x, int y, int sx, int sy, int w, int h, TableLightOscillator oscillator, float flickerPeriod)
        {
            var light = new TableLight(id, x, y, sx, sy, w, h);
            light.Oscillator = oscillator;
            light.FlickerPeriod = flickerPeriod;
            light.State = TableLightState.Flicker;
            lights.Add(id, light);
        }

        /// <summary>
        /// Divides each coordinate by ten into physics units and adds a polygon of density 0 to the
        /// static body. Restitution is the id's override (default 1) times TableElasticity; an
        /// override of 0.5 with elasticity 0.8 gives 0.4. Layer 0 maps to collision group 1.
        /// </summary>
        protected Fixture Quad(float x1, float y1, float x2, float y2, float x3, float y3, float x4, float y4, ShapeInfo info, bool isSensor)
        {
            var verts = new Vertices();
            verts.Add(new Vector2(x1 * .1f, y1 * .1f));
            verts.Add(new Vector2(x2 * .1f, y2 * .1f));
            verts.Add(new Vector2(x3 * .1f, y3 * .1f));
            verts.Add(new Vector2(x4 * .1f, y4 * .1f));

            var shape = new PolygonShape(verts, 0);
            var s = body.CreateFixture(shape);
            s.Restitution = elasticityValues.ContainsKey(info.Id) ? elasticityValues[info.Id] : 1f;
            s.Restitution *= physics.TableElasticity;
            s.CollisionGroup = (short)(1 + info.Layer);
            s.IsSensor = isSensor;
            s.UserData = info;
            return s;
        }

        /// <summary>
        /// Same restitution, group and sensor rules as Quad; the radius and centre are also divided
        /// by ten.
        /// </summary>
        protected Fixture Circle(float x, float y, float radius, ShapeInfo info, bool isSensor)
        {
            var shape = new CircleShape(radius * .1f, 0);
            shape.Position = new Vector2(x * .1f, y * .1f);

            var s = body.CreateFixture(shape);
            s.Restitution = elasticityValues.ContainsKey(info.Id) ? elasticityValues[info.Id] : 1f;
            s.Restitution *= physics.TableElasticity;
            s.CollisionGroup = (short)(1 + info.Layer);
            s.IsSensor = isSensor;
            s.UserData = info;
            return s;
        }

        /// <summary>
        /// Called only from PostConstructor. ModifyShapeElasticity receives the same dictionary
        /// that Quad and Circle read overrides from.
        /// </summary>
        protected abstract void CreateLights();
        protected abstract void ModifyShapeElasticity(Dictionary<int, float> elasticityValues);
    }
}
