using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;
using Pinball360;
using FarseerPhysics;
using FarseerPhysics.Dynamics;
using SpynDoctor;
using Pinball360.ScoreSharing;
namespace Pinball360
{
    /// <summary>
    /// This is the main type for your game
    /// </summary>
    public class PinballGame : Game
    {
        public static ScoreShare ScoreShare { get; private set; }
        GraphicsDeviceManager graphics;
        SpriteBatch spriteBatch;

        TimerManager timers;
        GameStateManager states;
        GameState gameState;

        PostProcess postProcess;

        OnlineDataSyncManager syncManager;

        public static bool FullHD;

        public PinballGame()
        {
            graphics = new GraphicsDeviceManager(this);

            // FullHD is read only here, so it must be set before the game is constructed.
            if(FullHD)
            {
                graphics.PreferredBackBufferWidth = 1920;
                graphics.PreferredBackBufferHeight = 1080;
            }
            else
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
            }

            // Floor gives 13 ms (about 77 Hz) or 16 ms (62.5 Hz). IsFixedTimeStep is off below, so
            // frames are paced by vsync and dt is the real elapsed time.
            if (graphics.IsFullScreen)
                TargetElapsedTime = new TimeSpan(0, 0, 0, 0, (int)Math.Floor(1000.0 / 75.0));
            else
                TargetElapsedTime = new TimeSpan(0, 0, 0, 0, (int)Math.Floor(1000.0 / 60.0));
            IsFixedTimeStep = false;
            graphics.SynchronizeWithVerticalRetrace = true;
            graphics.PreferMultiSampling = false;

            IsMouseVisible = false;
            Content.RootDirectory = "Content";

            // Needed for SignedInGamer events and Gamer.SignedInGamers used by score sharing.
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Allows the game to perform any initialization it needs to before starting to run.
        /// This is where it can query for any required services and load any non-graphic
        /// related content.  Calling base.Initialize will enumerate through any components
        /// and initialize them as well.
        /// </summary>
        protected override void Initialize()
        {
            // The sync manager must exist before ScoreShare, which wraps it and loads saved scores
            // in its constructor.
            syncManager = new OnlineDataSyncManager(0, this);
            Components.Add(syncManager);
            ScoreShare = new ScoreShare(syncManager);

            SignedInGamer.SignedIn += OnSignIn;
            SignedInGamer.SignedOut += OnSignOut;


            AudioService.Initialize();
            timers = new TimerManager();
           
            // Set before base.Initialize, which runs LoadContent where the game states are
            // created.
            FarseerPhysics.Settings.PositionIterations = 10;
            FarseerPhysics.Settings.VelocityIterations = 10;

            base.Initialize();
        }

        bool startScoreShare; //setting that to true will start scoring, 
                                //if it's false we won't be able to upload scores since startin the thread
                                //and ranking us is done together

        PlayerIndex playerIndexSignedIn;
        /// <summary>
        /// Only records the request; the actual start happens in UpdateScoreShare. The request is
        /// ignored while sharing already runs or is disabled in Settings.
        /// </summary>
        private void OnSignIn(object sender, SignedInEventArgs e)
        {
            if(ScoreShare.CanPlayerShareScores(e.Gamer.PlayerIndex) && !ScoreShare.IsRunning && Settings.ShareScores)
            {
                playerIndexSignedIn = e.Gamer.PlayerIndex;
                startScoreShare = true;
            }
        }

        /// <summary>
        /// Stops only if the gamer who signed out is the one sharing, without a callback and
        /// without waiting.
        /// </summary>
        private void OnSignOut(object sender, SignedOutEventArgs e)
        {
            if (ScoreShare.IsRunning && ScoreShare.PlayerIndex == e.Gamer.PlayerIndex)
            {
                ScoreShare.Stop(null, false);
            }

        }

        double averageFrameTime;
        int frameCount;
        private void UpdateScoreShare()
        {
            if (startScoreShare && Settings.ShareScores)
            {
               // The request stays pending and is retried every frame until Start succeeds.
               startScoreShare = !ScoreShare.Start(playerIndexSignedIn);
            }
            // Writes only when AddScore has changed the list since the last save.
            ScoreShare.SaveIfNecessary();
        }

        /// <summary>
        /// LoadContent will be called once per game and is the place to load
        /// all of your content.
        /// </summary>
        protected override void LoadContent()
        {
            Settings.Load();
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);
            

            postProcess = new PostProcess(GraphicsDevice);
            postProcess.LoadContent(Content);
            states = new GameStateManager(GraphicsDevice, timers, Content);
            states.RegisterGameState("Game", new GameState_Game());
            states.RegisterGameState("Intro", new GameState_Intro());
            states.RegisterGameState("Menu", new GameState_Menu());


            states.ChangeTo("Intro");
        }

        /// <summary>
        /// UnloadContent will be called once per game and is the place to unload
        /// all content.
        /// </summary>
        protected override void UnloadContent()
        {
            AudioService.UnloadContent();
        }

        /// <summary>
        /// Allows the game to run logic such as updating the world,
        /// checking for collisions, gathering input, and playing audio.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Update(GameTime gameTime)
        {
            
            // Running mean. Example: an average of 16 ms over 3 frames plus a 20 ms frame gives
            // (48 + 20) / 4 = 17.
            averageFrameTime = (averageFrameTime * frameCount + gameTime.ElapsedGameTime.TotalMilliseconds) / (frameCount + 1);
            frameCount++;
            
            UpdateScoreShare();

            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;
            AudioService.Update();
            // False from the state manager means quit: save scores, then stop sharing, waiting for
            // it, and exit from the after-stop callback.
            if (!states.Update(dt))
            {
                ScoreShare.Save();
                ScoreShare.Stop(new AfterStopDelegate(() => { Exit(); }), true);
            }
            base.Update(gameTime);
        }

        /// <summary>
        /// This is called when the game should draw itself.
        /// </summary>
        /// <param name="gameTime">Provides a snapshot of timing values.</param>
        protected override void Draw(GameTime gameTime)
        {
            float dt = (float)gameTime.ElapsedGameTime.TotalSeconds;

            // Redirects all drawing into the offscreen target; Render must follow to reach the
            // screen.
            postProcess.Prepare();

            GraphicsDevice.Clear(Color.Black);
            states.Render(spriteBatch, dt);
            

            postProcess.Render();


            base.Draw(gameTime);
        }
    }
}
