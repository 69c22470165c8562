/*
 * Runs the title menu screen for an Xbox pinball game: LoadContent loads the art, builds the
 * sprite-atlas table and enters the main menu, each Update reads pad input, changes settings or
 * menus and advances the slide-in and slide-out of the menu rows, and Render draws the background
 * panels and then the current menu's rows over them. After loading, menu changes go through
 * DisappearTo, which only starts the slide-out; the exit animation calls Appear for the stored
 * next menu once the highlighted row has left the screen. The fields x, dx, selection,
 * selectionOffset and cannotSelect tie input, animation and drawing together, and the visibility
 * fields drive the fading panels.
 */
using System;
using System.Linq;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.GamerServices;
using Pinball360_Xbox.Input;
using Pinball360_Xbox.Xbox;
using Pinball360.Base;

namespace Pinball360
{
    /// <summary>
    /// Screen state for the menus; Update returns true to keep running and false once the slide-out
    /// toward Menu.Exit has finished.
    /// </summary>
    public class GameState_Menu : GameState
    {
        #region References

        /// <summary>
        /// Art loaded in LoadContent; menuTexture is an atlas whose regions are listed in src,
        /// localGlobalTexture is drawn in two halves, and the rest are drawn whole.
        /// </summary>
        Texture2D backgroundTexture;
        Texture2D menuTexture;
        Texture2D ballTexture;
        Texture2D controlsTexture;
        Texture2D localGlobalTexture;
        Texture2D hiscoresTexture;
        Texture2D creditsTexture;
        Texture2D rules1Texture;
        Texture2D rules2Texture;
        /// <summary>
        /// Created in LoadContent and updated once per Update before any of its pressed flags are
        /// read.
        /// </summary>
        IInputHandler input;

        #endregion

        #region Parameters

        /// <summary>
        /// Advances 32 units per second in Update and is wrapped back into the range 0 to 128.
        /// </summary>
        float scroll;
        float t;
        SpriteFont font;

        /// <summary>
        /// Number of high-score pages; the page button cycles currentScorePage through 0 to 4 and
        /// wraps back to 0.
        /// </summary>
        const int ScorePageCount = 5;

        #endregion

        #region Variables

        /// <summary>
        /// Horizontal position and velocity of each menu row in 1080p units, one slot per row; six
        /// slots cover the longest menus (Options always, Main when both the sign-in and buy rows
        /// show). 225 is the resting position and -1000 the hidden one.
        /// </summary>
        float[] x;
        float[] dx;

        /// <summary>
        /// While true, start, back, left, right, rotate and the scoreboard buttons are ignored, but
        /// up and down still move the cursor. Appear and DisappearTo set it; it is cleared when the
        /// first row has nearly slid in, or when a cursor nudge settles while the menu is active.
        /// </summary>
        bool cannotSelect;
        /// <summary>
        /// Index of the highlighted row in the current menu; it also picks which x slot the ball
        /// cursor follows and which row's slide-out triggers the next menu.
        /// </summary>
        int selection;
        /// <summary>
        /// Set to 1 on each cursor move and decayed to 0 at 12 per second; SelectionShift turns it
        /// into a rightward nudge of up to 30 pixels on the highlighted row.
        /// </summary>
        float selectionOffset;

        /// <summary>
        /// Set when the game is starting, so that while it is true the entry animation does not
        /// clear cannotSelect.
        /// </summary>
        bool fadeOut;

        /// <summary>
        /// Source rectangles in menuTexture, indexed by the render methods: 0 to 5 for main rows, 6
        /// to 9 and 21 for option labels, 18 to 20 for instructions rows, 10 for the last row of
        /// both submenus, and 11 to 17 for the options value column.
        /// </summary>
        Rectangle[] src;
        /// <summary>
        /// Panel alphas kept in 0 to 1 and passed as the alpha of the draw color in Render.
        /// </summary>
        float creditsVisibility;
        float hiscoreVisibility;
        float controlsVisibility;
        float rulesVisibility;

        /// <summary>
        /// At most one of these is true; Update fades the matching instructions panel in and the
        /// other two out.
        /// </summary>
        bool showControls;
        bool showInstructions;
        bool showCredits;

        /// <summary>
        /// 0 or 1, toggled by pressing start on the rules row; Render draws rules1Texture for 0 and
        /// rules2Texture for 1.
        /// </summary>
        int rules;

        /// <summary>
        /// Set by Buy when the marketplace could not open; Update then tries once more for the
        /// stored pad after the Guide closes.
        /// </summary>
        bool showBuyScreenWhenGuideGoesDown;
        int showBuyScreenWhenGuideGoesDownPlayerIndex;

        /// <summary>
        /// True when no connected pad lacks a signed-in gamer; it hides the sign-in row and shifts
        /// the main menu down. The previous value lets Update notice a change and reset the cursor,
        /// since the row count changes with it.
        /// </summary>
        bool allControllersConnected;
        bool previousAllControllersConnected;

        /// <summary>
        /// Menu to show after the current slide-out finishes; Menu.Exit makes Update return false
        /// instead of showing anything.
        /// </summary>
        Menu nextMenu;
        Menu currentMenu;
        MenuState currentMenuState;
        ScoreDisplay scoreDisplay;
        /// <summary>
        /// Makes the first Update after LoadContent return early, after only the controller and
        /// trial-mode checks have run.
        /// </summary>
        bool skipUpdate;
        bool isTrialMode;

        int currentScorePage;
        /// <summary>
        /// Picks which high-score list RenderForMenu shows and which half of localGlobalTexture is
        /// drawn as the badge.
        /// </summary>
        bool showLocalScores;
        /// <summary>
        /// Settings.ShareScores as it was when the current menu appeared; UpdateScoreShare compares
        /// against it so sharing only starts or stops when the value changed while in Options.
        /// </summary>
        bool previousScoreShareState;

        #endregion
        #region Initialize

        public PostProcess PostProcess { get; set; }
        
        /// <summary>
        /// The content loads sit between RenderLoadingScreen and WaitForLoadingScreen, and the
        /// fade-in starts only after that. The menu state is then reset and the main menu's
        /// slide-in begins; x and dx are created before Appear because Appear writes into them.
        /// </summary>
        public override void LoadContent(ContentManager content, GraphicsDevice dev)
        {
            base.LoadContent(content, dev);

            RenderLoadingScreen();

            backgroundTexture = content.Load<Texture2D>("MenuBackground");
            menuTexture = content.Load<Texture2D>("MenuItems");
            hiscoresTexture = content.Load<Texture2D>("Hiscores");
            localGlobalTexture = content.Load<Texture2D>("LocalGlobal");
            rules1Texture = content.Load<Texture2D>("TableRules1");
            rules2Texture = content.Load<Texture2D>("TableRules2");
            controlsTexture = content.Load<Texture2D>("Controls");
            creditsTexture = content.Load<Texture2D>("Credits");
            ballTexture = content.Load<Texture2D>(@"Silo\Pinball");

            scoreDisplay = new ScoreDisplay(null);
            scoreDisplay.LoadContent(content, "Silo");

            WaitForLoadingScreen(800);

            Fade(FadeState.In, Color.Black, 0.7f);

            // One slot per row; Appear fills in the starting values.
            x = new float[6];
            dx = new float[6];

            showBuyScreenWhenGuideGoesDown = false;

            currentScorePage = 0;
            showLocalScores = true;

            rules = 0;
            selection = 0;
            selectionOffset = 0f;

            cannotSelect = true;

            // Entry 21 is filled out of order, but every index from 0 to 21 gets a rectangle
            // before any render method reads the table.
            src = new Rectangle[22];
            src[0] = new Rectangle(0, 371, 359, 60);
            src[1] = new Rectangle(580, 61, 261, 59);
            src[2] = new Rectangle(706, 0, 150, 58);
            src[3] = new Rectangle(368, 311, 239, 59);
            src[4] = new Rectangle(0, 182, 479, 59);
            src[5] = new Rectangle(360, 371, 137, 59);
            src[6] = new Rectangle(0, 242, 471, 68);
            src[7] = new Rectangle(0, 61, 579, 59);
            src[8] = new Rectangle(0, 121, 576, 60);
            src[9] = new Rectangle(0, 0, 705, 60);
            src[10] = new Rectangle(472, 242, 156, 59);
            src[21] = new Rectangle(0, 431, 489, 59);

            // Value sprites for the options column: 12 to 17 are picked by a setting value of 0 to
            // 5 plus 12, and booleans use 11 for true and 12 for false, as RenderOptionsMenu
            // computes them.
            src[11] = new Rectangle(735, 242, 98, 59);
            src[12] = new Rectangle(498, 371, 120, 59);
            src[13] = new Rectangle(713, 368, 88, 62);
            src[14] = new Rectangle(619, 368, 93, 62);
            src[15] = new Rectangle(708, 305, 93, 62);
            src[16] = new Rectangle(629, 242, 105, 62);
            src[17] = new Rectangle(608, 305, 99, 62);
            src[18] = new Rectangle(480, 182, 301, 59);
            src[19] = new Rectangle(0, 311, 367, 59);
            src[20] = new Rectangle(577, 121, 235, 59);

            input = new XboxInputHandler();

            //Audio
            AudioService.PlayMusic("Noir_Menu");

            //Vars            
            Appear(Menu.Main);
            // Holds back the next Update's input and animation, so the first animated frame starts
            // from the positions Appear just set.
            skipUpdate = true;

            // Cached so Update can spot a switch between trial and full mode and reset the cursor.
            isTrialMode = Guide.IsTrialMode;

            // Seeded here so the first Update does not see a change that did not happen and reset
            // the cursor.
            previousAllControllersConnected = AllControllersConnected();

            PinballGame.ScoreShare.Save();

            AudioService.UpdateSettings(); // Updates the audio service after settings pages update.
        }

        /// <summary>
        /// Returns false as soon as any of the four pads is connected with no gamer signed in on
        /// it; disconnected pads are ignored, so with no pads connected the result is true.
        /// </summary>
        bool AllControllersConnected()
        {
            if (GamePad.GetState(PlayerIndex.One).IsConnected == true && Gamer.SignedInGamers[PlayerIndex.One] == null)
                return false;
            if (GamePad.GetState(PlayerIndex.Two).IsConnected == true && Gamer.SignedInGamers[PlayerIndex.Two] == null)
                return false;
            if (GamePad.GetState(PlayerIndex.Three).IsConnected == true && Gamer.SignedInGamers[PlayerIndex.Three] == null)
                return false;
            if (GamePad.GetState(PlayerIndex.Four).IsConnected == true && Gamer.SignedInGamers[PlayerIndex.Four] == null)
                return false;

            return true;
        }

        /// <summary>
        /// Starts the slide-in of a menu: rows are placed off screen at -1000, -1100 and so on down
        /// to -1500, so they arrive one after another, and all panels start invisible.
        /// previousScoreShareState is captured here, so in Options it holds the sharing setting
        /// from before any change made there.
        /// </summary>
        void Appear(Menu newMenu)
        {
            for (int i = 0; i < x.Length; i++)
                x[i] = -1000f - i * 100;

            for (int i = 0; i < x.Length; i++)
                dx[i] = -2000f;

            currentMenuState = MenuState.Appear;
            currentMenu = newMenu;

            cannotSelect = true;
            fadeOut = false;

            hiscoreVisibility = 0f;
            rulesVisibility = 0f;
            controlsVisibility = 0f;
            creditsVisibility = 0f;

            // Instructions always opens on the controls panel, which matches selection 0 as reset
            // by the slide-out.
            showControls = true;
            showInstructions = false;
            showCredits = false;

            previousScoreShareState = Settings.ShareScores;
        }

        /// <summary>
        /// Locks input and starts the slide-out; the switch to newMenu happens later in Update,
        /// when the highlighted row leaves the screen.
        /// </summary>
        void DisappearTo(Menu newMenu)
        {
            cannotSelect = true;

            currentMenuState = MenuState.Disappear;
            nextMenu = newMenu;
        }

        /// <summary>
        /// Chooses the instructions panel for the new selection: row 0 shows controls, row 1 the
        /// rules, row 2 the credits, and the chosen panel restarts at zero alpha. Credits is only
        /// chosen when coming down from row 1, so moving between rows 2 and 3 keeps the credits
        /// panel as it is, and row 3 changes nothing.
        /// </summary>
        void HandleInstructions(int previousSelection)
        {
            if (selection == 0)
            {
                controlsVisibility = 0f;

                showControls = true;
                showInstructions = false;
                showCredits = false;
            }
            else if (selection == 1)
            {
                rulesVisibility = 0f;

                showControls = false;
                showInstructions = true;
                showCredits = false;
            }
            else if (selection == 2 && previousSelection == 1)
            {
                creditsVisibility = 0f;

                showControls = false;
                showInstructions = false;
                showCredits = true;
            }
        }

        void SignInForBuyCallback(IAsyncResult ar)
        {
            // No need to handle anything here.
        }

        #endregion

        /// <summary>
        /// Runs one frame: resets the cursor if the row count may have changed, handles input for
        /// the current menu, then advances the panel fades and the row animation. It returns false
        /// only when the slide-out toward Menu.Exit has finished. Navigation input is one if-else
        /// chain, so at most one such action is taken per frame.
        /// </summary>
        public override bool Update(float dt)
        {
            allControllersConnected = AllControllersConnected();
            // The main menu's row count depends on this value and on trial mode, so the cursor
            // goes back to the first row whenever either changes.
            if (allControllersConnected != previousAllControllersConnected)
            {
                selection = 0;
                selectionOffset = 0f;
            }
            previousAllControllersConnected = allControllersConnected;

            if (isTrialMode != Guide.IsTrialMode)
            {
                isTrialMode = Guide.IsTrialMode;
                selection = 0;
                selectionOffset = 0f;
            }

            if (skipUpdate)
            {
                skipUpdate = false;
                return true;
            }

            base.Update(dt);
            Timers.Update(dt);

            // Example: after a move selectionOffset is 1; at 60 frames per second it drops by 0.2
            // a frame and reaches 0 around the fifth frame, about 1/12 s, when the lock is cleared
            // if the menu is active.
            if (selectionOffset > 0)
            {
                selectionOffset -= dt * 12f;
                if (selectionOffset <= 0)
                {
                    selectionOffset = 0f;
                    if (currentMenuState == MenuState.Active) cannotSelect = false;
                }
            }

            // Once the Guide has closed, the flag is cleared and the marketplace opens only if the
            // stored pad's gamer is now signed in to Live; otherwise nothing more is tried.
            if (!Guide.IsVisible && showBuyScreenWhenGuideGoesDown)
            {
                showBuyScreenWhenGuideGoesDown = false;
                if (Gamer.SignedInGamers[(PlayerIndex)showBuyScreenWhenGuideGoesDownPlayerIndex] != null && Gamer.SignedInGamers[(PlayerIndex)showBuyScreenWhenGuideGoesDownPlayerIndex].IsSignedInToLive)
                {
                    Guide.ShowMarketplace((PlayerIndex)showBuyScreenWhenGuideGoesDownPlayerIndex);
                }
            }
            
            input.Update(dt);

            // menuStartPressed is -1 when start was not pressed and otherwise the index of the
            // pressing pad, which is cast to PlayerIndex below.
            int menuStartPressed = input.IsMenuStartPressed;
            bool menuBackPressed = input.IsMenuBackPressed;

            // count is the highest row index the cursor can reach. Main has up to six rows (0 to
            // 5) and loses one in full mode (no buy row) and one when every connected pad has a
            // gamer (no sign-in row); full mode with all pads signed in gives count 3, rows 0 to
            // 3. Options keeps 5 for its six rows and Instructions uses 3 for its four.
            int count = 5;
            if (currentMenu == Menu.Main)
            {
                if (!Guide.IsTrialMode)
                    count--;
                if (allControllersConnected == true)
                    count--;
            }
            if (currentMenu == Menu.Instructions)
            {
                count = 3;
            }

            // This if governs the whole chain below, so no navigation or back press is read while
            // the Guide is shown.
            if (!Guide.IsVisible)
                if (input.IsMenuDownPressed && selection < count)
                { AudioService.PlaySound("MenuMove"); selection++; selectionOffset = 1.0f; if (currentMenu == Menu.Instructions) HandleInstructions(selection - 1); }
                else if (input.IsMenuUpPressed && selection > 0)
                { AudioService.PlaySound("MenuMove"); selection--; selectionOffset = 1.0f; if (currentMenu == Menu.Instructions) HandleInstructions(selection + 1); }
                else if (input.IsMenuSwitchScoreboardPressed && !cannotSelect)
                {
                    // The scoreboard switch and page buttons act only on the main menu, where the
                    // high scores are shown.
                    if (currentMenu == Menu.Main)
                    {
                        showLocalScores = !showLocalScores;

                        AudioService.PlaySound("MenuChange");
                    }
                }
                else if (input.IsMenuNextScoreboardPagePressed && !cannotSelect)
                {
                    if (currentMenu == Menu.Main)
                    {
                        // Example: from page 4, (4 + 1) % 5 gives page 0.
                        currentScorePage = (currentScorePage + 1) % ScorePageCount;

                        AudioService.PlaySound("MenuChange");
                    }
                }
                else if (input.IsMenuLeftPressed && !cannotSelect)
                {
                    // Left and right step the highlighted setting down or up, the two booleans
                    // flip either way, and row 5, the last row, changes nothing.
                    if (currentMenu == Menu.Options)
                    {
                        switch (selection)
                        {
                            case 0: Settings.MusicVolume--; AudioService.PlaySound("MenuChange"); break;
                            case 1: Settings.SfxVolume--; AudioService.PlaySound("MenuChange"); break;
                            case 2: Settings.ColorCorrection--; AudioService.PlaySound("MenuChange"); break;
                            case 3: Settings.Vibration = !Settings.Vibration; AudioService.PlaySound("MenuChange"); break;
                            case 4: Settings.ShareScores = !Settings.ShareScores; AudioService.PlaySound("MenuChange"); break;
                            case 5: break;
                        }

                        AudioService.UpdateSettings(); // Updates the audio service whenever settings are changed
                    }
                }
                else if (input.IsMenuRightPressed && !cannotSelect)
                {
                    // Mirror of the left-button block with each value stepped up instead of down.
                    if (currentMenu == Menu.Options)
                    {
                        switch (selection)
                        {
                            case 0: Settings.MusicVolume++; AudioService.PlaySound("MenuChange"); break;
                            case 1: Settings.SfxVolume++; AudioService.PlaySound("MenuChange"); break;
                            case 2: Settings.ColorCorrection++; AudioService.PlaySound("MenuChange"); break;
                            case 3: Settings.Vibration = !Settings.Vibration; AudioService.PlaySound("MenuChange"); break;
                            case 4: Settings.ShareScores = !Settings.ShareScores; AudioService.PlaySound("MenuChange"); break;
                            case 5: break;
                        }

                        AudioService.UpdateSettings(); // Updates the audio service whenever settings are changed
                    }
                }
                else if (input.IsMenuRotatePressed && !cannotSelect)
                {
                    // Rotate cycles a value upward and wraps from 5 back to 0; music volume 5
                    // becomes 0 and 2 becomes 3.
                    if (currentMenu == Menu.Options)
                    {
                        switch (selection)
                        {
                            case 0: Settings.MusicVolume = Settings.MusicVolume == 5 ? 0 : Settings.MusicVolume + 1; AudioService.PlaySound("MenuChange"); break;
                            case 1: Settings.SfxVolume = Settings.SfxVolume == 5 ? 0 : Settings.SfxVolume + 1; AudioService.PlaySound("MenuChange"); break;
                            case 2: Settings.ColorCorrection = Settings.ColorCorrection == 5 ? 0 : Settings.ColorCorrection + 1; AudioService.PlaySound("MenuChange"); break;
                            case 3: Settings.Vibration = !Settings.Vibration; AudioService.PlaySound("MenuChange"); break;
                            case 4: Settings.ShareScores = !Settings.ShareScores; AudioService.PlaySound("MenuChange"); break;
                            case 5: break;
                        }

                        AudioService.UpdateSettings(); // Updates the audio service whenever settings are changed
                    }
                }
                else
                {
                    // Back is honored only when no other navigation button acted this frame, and
                    // only from Options or Instructions; on the main menu it does nothing.
                    if (menuBackPressed && !cannotSelect)
                    {
                        if (currentMenu == Menu.Options || currentMenu == Menu.Instructions)
                        {
                            if (currentMenu == Menu.Options)
                            {
                                Settings.Save(); // We save settings if the player has returned from the options screen to the main menu.
                                for (var i = PlayerIndex.One; i <= PlayerIndex.Four; i++)
                                    UpdateScoreShare(i, previousScoreShareState); // The back button is any pad's: sharing starts for the first that can share.
                            }

                            DisappearTo(Menu.Main);
                            AudioService.PlaySound("MenuSelect");
                        }
                    }
                }

            // Start is read outside the navigation chain, so it can act in the same frame as a
            // cursor move; it is ignored while the Guide is open or selection is locked.
            if (menuStartPressed != -1 && !Guide.IsVisible)
            {
                if (!cannotSelect)
                {
                    if (currentMenu == Menu.Main)
                    {
                        // Main rows by index: 0 starts the game, 1 opens Options, 2 opens
                        // Instructions. With the sign-in row shown it is row 3, and row 4 is buy
                        // in trial mode or exit; with it hidden, row 3 is buy in trial mode or
                        // exit. Row 5 exits when both optional rows show.
                        switch (selection)
                        {
                            case 0:
                                AudioService.PlaySound("MenuSelect");

                                // Menu.None has no render branch, so once the slide-out ends no
                                // menu rows are drawn while the fade runs; the switch to the Game
                                // state happens in the fade's completion callback.
                                DisappearTo(Menu.None);

                                cannotSelect = true;
                                fadeOut = true;
                                Fade(FadeState.Out, Color.Black, 0.7f, delegate()
                                {
                                    GameStateManager.ChangeTo("Game");
                                });

                                break;
                            case 1:
                                DisappearTo(Menu.Options);
                                AudioService.PlaySound("MenuSelect");
                                break;
                            case 2:
                                AudioService.PlaySound("MenuSelect");
                                DisappearTo(Menu.Instructions);
                                break;
                            case 3:
                                // With no sign-in row, row 3 is the buy row in trial mode and the
                                // exit row otherwise.
                                if (allControllersConnected == true)
                                {
                                    if (Guide.IsTrialMode == true)
                                        Buy(menuStartPressed);
                                    else
                                        Exit();
                                }
                                else
                                {
                                    // Sign in

                                    if (Guide.IsVisible)
                                        break;

                                    AudioService.PlaySound("MenuSelect");
                                    // Opens the sign-in panel for up to four players; if new
                                    // sign-ins change AllControllersConnected, the next Update
                                    // resets the cursor and the main menu drops its sign-in row.
                                    Guide.ShowSignIn(4, false);
                                }
                                break;
                            case 4:
                                if (Guide.IsTrialMode == true && allControllersConnected == false)
                                    Buy(menuStartPressed);
                                else
                                    Exit();
                                break;
                            case 5:
                                Exit();
                                break;
                        }
                    }
                    else if (currentMenu == Menu.Options)
                    {
                        switch (selection)
                        {
                            // Row 5 is the last options row; it returns to main like back does,
                            // but applies a sharing change only for the pad that pressed start.
                            case 5:
                                DisappearTo(Menu.Main);
                                AudioService.PlaySound("MenuSelect");
                                Settings.Save();
                                UpdateScoreShare((PlayerIndex)menuStartPressed, previousScoreShareState);
                                break;
                        }
                    }
                    else if (currentMenu == Menu.Instructions)
                    {
                        switch (selection)
                        {
                            case 1:
                                // Flips between 0 and 1 to switch the rules page Render draws.
                                rules = 1 - rules;
                                AudioService.PlaySound("MenuChange");
                                break;
                            // Row 3 is the last instructions row and returns to the main menu.
                            case 3:
                                DisappearTo(Menu.Main);
                                AudioService.PlaySound("MenuSelect");
                                break;
                        }
                    }
                }
            }

            // Panel fades run at 4 per second, a quarter second from 0 to 1, and are clamped to 0
            // to 1. The chosen panel rises while the other two fall, so a switch crossfades.
            // During the slide-out, the slower fade further below takes over.
            if (currentMenu == Menu.Instructions)
            {
                if (currentMenuState != MenuState.Disappear)
                {
                    // Fade in images
                    if (showControls)
                    {
                        controlsVisibility += dt * 4;
                        if (controlsVisibility > 1f) { controlsVisibility = 1f; }

                        rulesVisibility -= dt * 4;
                        if (rulesVisibility < 0f) { rulesVisibility = 0f; }

                        creditsVisibility -= dt * 4;
                        if (creditsVisibility < 0f) { creditsVisibility = 0f; }
                    }
                    else if (showInstructions)
                    {
                        rulesVisibility += dt * 4;
                        if (rulesVisibility > 1f) { rulesVisibility = 1f; }

                        controlsVisibility -= dt * 4;
                        if (controlsVisibility < 0f) { controlsVisibility = 0f; }

                        creditsVisibility -= dt * 4;
                        if (creditsVisibility < 0f) { creditsVisibility = 0f; }
                    }
                    else if (showCredits)
                    {
                        creditsVisibility += dt * 4;
                        if (creditsVisibility > 1f) { creditsVisibility = 1f; }

                        controlsVisibility -= dt * 4;
                        if (controlsVisibility < 0f) { controlsVisibility = 0f; }

                        rulesVisibility -= dt * 4;
                        if (rulesVisibility < 0f) { rulesVisibility = 0f; }
                    }
                }
            }

            // The entry animation runs only in the Appear state; on the main menu the high-score
            // panel also fades in, at 2 per second.
            if (currentMenuState == MenuState.Appear)
            {
                if (currentMenu == Menu.Main)
                {
                    // Fade in hiscores
                    hiscoreVisibility += dt * 2f;
                    if (hiscoreVisibility > 1f) { hiscoreVisibility = 1f; }                    
                }

                for (int i = 0; i < x.Length; i++) // Entry animation
                {
                    // Velocity is four times the distance to the resting x of 225, negative while
                    // the row is left of it and never smaller in size than 10, and x -= dx moves
                    // the row right. A row at -1000 gets dx = -4900 and moves about 82 units in a
                    // 1/60 s frame; near 225 it creeps at 10 units per second.
                    dx[i] = (x[i] - 225) * 4;
                    if (dx[i] > -10) dx[i] = -10;
                    x[i] -= dx[i] * dt;

                    // Selection unlocks once the first row is within 50 units of rest, before the
                    // later rows arrive, unless the game is starting.
                    if (x[i] > 175 && i == 0 && !fadeOut) cannotSelect = false;

                    // Rows snap to 225. The menu becomes active only when the last slot, which
                    // starts furthest out at -1500, arrives, even when the current menu has fewer
                    // rows.
                    if (x[i] > 225)
                    {
                        x[i] = 225;
                        if (i == x.Length - 1)
                            currentMenuState = MenuState.Active;
                    }
                }
            }
            else if (currentMenuState == MenuState.Disappear)
            {
                if (currentMenu == Menu.Main)
                {
                    // Fade out hiscores
                    hiscoreVisibility -= dt * 2f;
                    if (hiscoreVisibility < 0f) { hiscoreVisibility = 0f; }                    
                }
                else if (currentMenu == Menu.Instructions)
                {
                    // Fade out images
                    controlsVisibility -= dt * 2f;
                    rulesVisibility -= dt * 2f;
                    creditsVisibility -= dt * 2f;

                    if (controlsVisibility < 0f) { controlsVisibility = 0f; }
                    if (rulesVisibility < 0f) { rulesVisibility = 0f; }
                    if (creditsVisibility < 0f) { creditsVisibility = 0f; }
                }

                // Each row is pulled toward -2000 at four times the distance, scaled by multisize
                // from 0.5 for row 0 up to about 0.92 for row 5, so lower rows leave faster. Row 0
                // at 225 gets dx = -2225 * 4 * 0.5 = -4450 and moves about 74 units left in a 1/60
                // s frame.
                for (int i = 0; i < x.Length; i++) // Exit animation
                {
                    float multisize = (0.5f) * ((float)i / x.Length) + 0.5f;

                    dx[i] = (-2000f - x[i]) * 4 * multisize;
                    if (dx[i] > -10) dx[i] = -10;
                    x[i] += dx[i] * dt;

                    // Rows stop at -1000, and the switch waits for the highlighted row, so that
                    // row decides when the next menu appears. selection is reset to 0 first, and
                    // since Appear restarts every row, the loop breaks right after it.
                    if (x[i] < -1000)
                    {
                        x[i] = -1000;

                        if (i == selection)
                        {
                            selection = 0;

                            // Menu.Exit ends the menu by returning false, with no Appear call.
                            if (nextMenu == Menu.Exit) return false;

                            Appear(nextMenu);
                            break;
                        }
                    }
                }
            }
            else
            {
                // While the menu is active, the high-score panel is fully shown on the main menu
                // and hidden on the others.
                hiscoreVisibility = currentMenu == Menu.Main ? 1f : 0f;
            }

            // Example: 124 plus 32 * 0.25 gives 132, which wraps to 4.
            scroll += dt * 32f;
            while (scroll >= 128) scroll -= 128;

            return true;
        }

        /// <summary>
        /// Starts sharing when the setting went from off to on, the service is not running and this
        /// pad is allowed to share; stops it when the setting went from on to off while it is
        /// running. If the setting did not change, nothing happens.
        /// </summary>
        void UpdateScoreShare(PlayerIndex playerIndex, bool previousShareScores)
        {
            if (Settings.ShareScores == true && previousShareScores == false)
            {
                if (Settings.ShareScores == true && PinballGame.ScoreShare.IsRunning == false && PinballGame.ScoreShare.CanPlayerShareScores(playerIndex) == true)   
                    PinballGame.ScoreShare.Start(playerIndex);
            }
            else if (Settings.ShareScores == false)
            {
                if (previousShareScores == true && Settings.ShareScores == false && PinballGame.ScoreShare.IsRunning == true)
                    PinballGame.ScoreShare.Stop(null,false);
            }
        }

        /// <summary>
        /// Opens the marketplace for the pad that pressed start. If the platform throws
        /// GamerPrivilegeException, it plays an error sound, shows sign-in and sets up the retry
        /// that Update runs once the Guide closes. Nothing happens while the Guide is already open.
        /// </summary>
        void Buy(int menuStartPressed)
        {
            if (Guide.IsVisible == false)
            {
                // Buy
                try
                {
                    AudioService.PlaySound("MenuSelect");
                    Guide.ShowMarketplace((PlayerIndex)menuStartPressed);
                }
                catch (GamerPrivilegeException)
                {
                    AudioService.PlaySound("MenuError");
                    Guide.ShowSignIn(4, false);

                    showBuyScreenWhenGuideGoesDownPlayerIndex = menuStartPressed;
                    showBuyScreenWhenGuideGoesDown = true;
                }
            }
        }

        /// <summary>
        /// Leaving goes through DisappearTo, so the exit waits for the slide-out, after which
        /// Update returns false.
        /// </summary>
        void Exit()
        {
            DisappearTo(Menu.Exit);
            AudioService.PlaySound("MenuSelect");
        }

        /// <summary>
        /// Converts a 1080p rectangle to 720p by scaling each field by 2/3 and truncating; (730,
        /// 520, 980, 450) becomes (486, 346, 653, 300).
        /// </summary>
        Rectangle ScaleRect(Rectangle rect)
        {
            int x = (int)(rect.X * 2f / 3f);
            int y = (int)(rect.Y * 2f / 3f);
            int width = (int)(rect.Width * 2f / 3f);
            int height = (int)(rect.Height * 2f / 3f);

            return new Rectangle(x, y, width, height);
        }

        /// <summary>
        /// Draws in two sprite batches: the first holds the background and the fading panels, and
        /// the second, begun after the first ends, draws the menu rows, the high-score text and the
        /// screen fade over them. Every panel is drawn each frame with its visibility as alpha, so
        /// a hidden panel is just fully transparent. Positions come in 1080p and 720p pairs picked
        /// by PinballGame.FullHD.
        /// </summary>
        public override void Render(SpriteBatch sb, float dt)
        {
            sb.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

            Rectangle bgrect = PinballGame.FullHD ? new Rectangle(0, 0, 1920, 1080) : new Rectangle(0, 0, 1280, 720);

            sb.Draw(backgroundTexture, bgrect, new Color(1f, 1f, 1f, 1f));
            
            Rectangle rect = PinballGame.FullHD ? new Rectangle(803, 523, 967, 441) : new Rectangle(535, 349, 644, 294);
            sb.Draw(hiscoresTexture, rect, new Color(1f, 1f, 1f, hiscoreVisibility));

            if (showLocalScores)
            {
                rect = PinballGame.FullHD ? new Rectangle(1508, 521, 96, 45) : new Rectangle(1005, 347, 64, 30);
                // The local badge uses the left 97 pixels of localGlobalTexture, and the global
                // badge the 118 pixels after them.
                sb.Draw(localGlobalTexture, rect, new Rectangle(0, 0, 97, 45), new Color(1f, 1f, 1f, hiscoreVisibility));
            }
            else
            {
                rect = PinballGame.FullHD ? new Rectangle(1604, 521, 118, 45) : new Rectangle(1069, 347, 79, 30);
                sb.Draw(localGlobalTexture, rect, new Rectangle(97, 0, 118, 45), new Color(1f, 1f, 1f, hiscoreVisibility));
            }

            rect = PinballGame.FullHD ? new Rectangle(730, 540, 752, 401) : new Rectangle(486, 360, 501, 267);
            sb.Draw(controlsTexture, rect, new Color(1f, 1f, 1f, controlsVisibility));

            // The two rules pages have their own sizes and are given only in 1080p units, so
            // ScaleRect derives the 720p ones.
            if (rules == 0)
            {
                rect = new Rectangle(730, 520, 980, 450);
                if (!PinballGame.FullHD) rect = ScaleRect(rect);
                sb.Draw(rules1Texture, rect, new Color(1f, 1f, 1f, rulesVisibility));
            }
            else
            {
                rect = new Rectangle(732, 520, 724, 450);
                if (!PinballGame.FullHD) rect = ScaleRect(rect);
                sb.Draw(rules2Texture, rect, new Color(1f, 1f, 1f, rulesVisibility));
            }

            rect = PinballGame.FullHD ? new Rectangle(730, 540, 739, 377) : new Rectangle(486, 360, 493, 252);
            sb.Draw(creditsTexture, rect, new Color(1f, 1f, 1f, creditsVisibility));

            sb.End();

            sb.Begin(SpriteSortMode.BackToFront, BlendState.NonPremultiplied, SamplerState.LinearClamp, DepthStencilState.None, RasterizerState.CullNone);

            if (currentMenu == Menu.Main)
            {
                RenderMainMenu(sb);
            }
            else if (currentMenu == Menu.Options)
            {
                RenderOptionsMenu(sb);
            }
            else if (currentMenu == Menu.Instructions)
            {
                RenderInstructionsMenu(sb);
            }

            // The high-score text uses the same hiscoreVisibility as the panel behind it, so both
            // fade together.
            scoreDisplay.RenderForMenu(sb, hiscoreVisibility, showLocalScores, currentScorePage);

            RenderFade(sb, dt);

            sb.End();
        }

        /// <summary>
        /// Only the highlighted row is nudged: selectionOffset 1 gives 30 pixels, 0.5 gives 15, and
        /// 0 none.
        /// </summary>
        int SelectionShift(int index)
        {
            return index == selection ? (int)(selectionOffset * 30) : 0;
        }

        /// <summary>
        /// Draws the main rows top to bottom, each at its x slot plus the nudge and 78 units below
        /// the one before, scaled by 2/3 in 720p. The optional sign-in and buy rows take the next
        /// slot only when shown, so slot numbers match the indices Update's start switch uses. The
        /// ball cursor sits 80 units left of the highlighted row.
        /// </summary>
        void RenderMainMenu(SpriteBatch sb)
        {
            Color gray = new Color(140, 140, 140, 256);
            Color active = Color.White;

            float factor = PinballGame.FullHD ? 1.0f : 2.0f / 3.0f;

            // Each hidden optional row moves the whole list down 35 units; full mode with all pads
            // signed in puts the four rows at y 576, 654, 732 and 810.
            int space = 78;
            int y = 506;
            if (allControllersConnected == true)
                y += 35;
            if (Guide.IsTrialMode == false)
                y += 35;

            int i = 0;

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[0].Width), (int)(factor * src[0].Height)), src[0],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[1].Width), (int)(factor * src[1].Height)), src[1],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[2].Width), (int)(factor * src[2].Height)), src[2],
                selection == i ? active : gray);
            i++;

            if (allControllersConnected == false)
            {
                sb.Draw(menuTexture,
                    new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[3].Width), (int)(factor * src[3].Height)), src[3],
                    selection == i ? active : gray);
                i++;
            }
            if (Guide.IsTrialMode == true)
            {
                sb.Draw(menuTexture,
                    new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[4].Width), (int)(factor * src[4].Height)), src[4],
                    selection == i ? active : gray);
                i++;
            }

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + i * space) * factor), (int)(factor * src[5].Width), (int)(factor * src[5].Height)), src[5],
                selection == i ? active : gray);
            i++;

            // The ball uses the highlighted row's x slot, nudge and spacing, 2 units lower, at 50
            // by 50 units.
            sb.Draw(ballTexture,
                new Rectangle((int)((x[selection] + SelectionShift(selection) - 80) * factor), (int)(factor * (y + 2 + selection * space)), (int)(factor * 50), (int)(factor * 50)),
                Color.White);
        }

        /// <summary>
        /// Same layout as the main menu, with four fixed rows from y 541; the last row reuses
        /// src[10], the sprite that also ends the options menu.
        /// </summary>
        void RenderInstructionsMenu(SpriteBatch sb)
        {
            Color gray = new Color(140, 140, 140, 256);
            Color active = Color.White;

            float factor = PinballGame.FullHD ? 1.0f : 2.0f / 3.0f;

            int space = 78;
            int y = 541;

            int i = 0;

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)(y * factor), (int)(factor * src[18].Width), (int)(factor * src[18].Height)), src[18],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space) * factor), (int)(factor * src[19].Width), (int)(factor * src[19].Height)), src[19],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 2) * factor), (int)(factor * src[20].Width), (int)(factor * src[20].Height)), src[20],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 3) * factor), (int)(factor * src[10].Width), (int)(factor * src[10].Height)), src[10],
                selection == i ? active : gray);
            i++;
            sb.Draw(ballTexture,
                new Rectangle((int)((x[selection] + SelectionShift(selection) - 80) * factor), (int)(factor * (y + 2 + selection * space)), (int)(factor * 50), (int)(factor * 50)),
                Color.White);
        }

        /// <summary>
        /// Draws six label rows from y 506 and, 800 units to the right, a value sprite beside each
        /// of the first five. Row 0's label sits 6 units higher; its sprite is 68 units tall
        /// against 59 or 60 for the others.
        /// </summary>
        void RenderOptionsMenu(SpriteBatch sb)
        {
            Color gray = new Color(140, 140, 140, 256);
            Color active = Color.White;

            float factor = PinballGame.FullHD ? 1.0f : 2.0f / 3.0f;

            int space = 78;
            int y = 506;

            int i = 0;

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y - 6) * factor), (int)(factor * src[6].Width), (int)(factor * src[6].Height)), src[6],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space) * factor), (int)(factor * src[7].Width), (int)(factor * src[7].Height)), src[7],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 2) * factor), (int)(factor * src[8].Width), (int)(factor * src[8].Height)), src[8],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 3) * factor), (int)(factor * src[9].Width), (int)(factor * src[9].Height)), src[9],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 4) * factor), (int)(factor * src[21].Width), (int)(factor * src[21].Height)), src[21],
                selection == i ? active : gray);
            i++;

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + SelectionShift(i)) * factor), (int)((y + space * 5) * factor), (int)(factor * src[10].Width), (int)(factor * src[10].Height)), src[10],
                selection == i ? active : gray);
            i++;

            // Values 0 to 5 map to src 12 to 17, so music volume 3 draws src[15]; booleans draw
            // src[11] when on and src[12] when off.
            int v1 = Settings.MusicVolume + 12;
            int v2 = Settings.SfxVolume + 12;
            int v3 = Settings.ColorCorrection + 12;
            int v4 = Settings.Vibration ? 11 : 12;
            int v5 = Settings.ShareScores ? 11 : 12;

            // Value sprites that are not highlighted use a darker gray than the labels.
            gray = new Color(100, 100, 100);

            i = 0;

            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + 800 + SelectionShift(i)) * factor), (int)(y * factor), (int)(factor * src[v1].Width), (int)(factor * src[v1].Height)), src[v1],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + 800 + SelectionShift(i)) * factor), (int)((y + space) * factor), (int)(factor * src[v2].Width), (int)(factor * src[v2].Height)), src[v2],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + 800 + SelectionShift(i)) * factor), (int)((y + space * 2) * factor), (int)(factor * src[v3].Width), (int)(factor * src[v3].Height)), src[v3],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + 800 + SelectionShift(i)) * factor), (int)((y + space * 3) * factor), (int)(factor * src[v4].Width), (int)(factor * src[v4].Height)), src[v4],
                selection == i ? active : gray);
            i++;
            sb.Draw(menuTexture,
                new Rectangle((int)((x[i] + 800 + SelectionShift(i)) * factor), (int)((y + space * 4) * factor), (int)(factor * src[v5].Width), (int)(factor * src[v5].Height)), src[v5],
                selection == i ? active : gray);
            i++;

            sb.Draw(ballTexture,
                new Rectangle((int)((x[selection] + SelectionShift(selection) - 80) * factor), (int)(factor * (y + 2 + selection * space)), (int)(factor * 50), (int)(factor * 50)),
                Color.White);
        }

        /// <summary>
        /// Draws a string with an outline and drop shadow: for each offset pair within plus or
        /// minus stroke where both parts are nonzero, it draws a faint shadow copy and a black
        /// outline copy, then the shadow and the string itself. With stroke 1 that is the four
        /// diagonal offsets. Scale is 0.5 in 1080p; in 720p it is 1/3 and x and y are scaled by
        /// 2/3, so text keeps two thirds of its 1080p size.
        /// </summary>
        void DrawText(SpriteBatch sb, int x, int y, string str, int stroke, int shadow, Color color)
        {
            Color strokeColor = new Color(0, 0, 0);
            Color shadowColor = new Color(0, 0, 0, 80);

            float stringScale = 0.5f;
            if (PinballGame.FullHD == false)
            {
                stringScale = 2.0f / 6.0f;
                x = (int)(x * 2 * stringScale);
                y = (int)(y * 2 * stringScale);
            }

            for (int i = -stroke; i <= stroke; i++)
                if (i != 0)
                    for (int j = -stroke; j <= stroke; j++)
                        if (j != 0)
                        {
                            sb.DrawString(font, str, new Vector2(x - i + shadow, y - j + shadow), new Color(0, 0, 0, 10), 0f, Vector2.Zero, stringScale, SpriteEffects.None, 0);
                            sb.DrawString(font, str, new Vector2(x - i, y - j), strokeColor, 0f, Vector2.Zero, stringScale, SpriteEffects.None, 0);
                        }

            sb.DrawString(font, str, new Vector2(x + shadow, y + shadow), new Color(0, 0, 0, 10), 0f, Vector2.Zero, stringScale, SpriteEffects.None, 0);
            sb.DrawString(font, str, new Vector2(x, y), color, 0f, Vector2.Zero, stringScale, SpriteEffects.None, 0);
        }
    }
}
