/*
 * Keeps the user's options and a 25-entry high-score table in static fields. These are filled with
 * defaults on first use and read from or written to an isolated-storage file as a fixed sequence
 * of binary values. GameState is the base for each screen: it provides a loading screen held for a
 * minimum time and a timed fade or shutter overlay. Fade starts the overlay, Update advances it
 * and runs its completion action, and RenderFade draws it into the caller's sprite batch.
 */
using System;
using System.Threading;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Storage = System.IO.IsolatedStorage;
using System.IO;
using Microsoft.Xna;
using System.Diagnostics;

namespace Pinball360
{
    public static class Settings
    {
        /// <summary>
        /// Parallel with HiscoreNames: entry i of each array describes the same high score, and
        /// both hold scoreCount entries.
        /// </summary>
        public static long[] HiscoreScores { get; private set; }

        public static string[] HiscoreNames { get; private set; }

        private const int scoreCount = 25;

        static int sfxVolume;
        static int musicVolume;
        static int colorCorrection;
        static bool vibration;
        static int zoomOut;
        static bool shareScores;

        public static int ZoomOut
        {
            get
            {
                return Settings.zoomOut;
            }
            set
            {
                Settings.zoomOut = value;
            }
        }

        /// <summary>
        /// Out-of-range values are clamped to 0-5, so setting 7 stores 5 and -1 stores 0;
        /// MusicVolume and ColorCorrection follow the same rule.
        /// </summary>
        public static int SfxVolume
        {
            get
            {
                return Settings.sfxVolume;
            }
            set
            {
                Settings.sfxVolume = value;
                if (sfxVolume < 0)
                {
                    sfxVolume = 0;
                }
                else if (sfxVolume > 5)
                {
                    sfxVolume = 5;
                }
            }
        }

        public static int MusicVolume
        {
            get
            {
                return Settings.musicVolume;
            }
            set
            {
                Settings.musicVolume = value;
                if (musicVolume < 0)
                {
                    musicVolume = 0;
                }
                else if (musicVolume > 5)
                {
                    musicVolume = 5;
                }
            }
        }

        public static int ColorCorrection
        {
            get
            {
                return Settings.colorCorrection;
            }
            set
            {
                Settings.colorCorrection = value;
                if (colorCorrection < 0)
                {
                    colorCorrection = 0;
                }
                else if (colorCorrection > 5)
                {
                    colorCorrection = 5;
                }
            }
        }

        public static bool Vibration
        {
            get
            {
                return Settings.vibration;
            }
            set
            {
                Settings.vibration = value;
            }
        }

        public static bool ShareScores
        {
            get
            {
                return Settings.shareScores;
            }
            set
            {
                Settings.shareScores = value;
            }
        }

        static float displayOffset;

        public static float DisplayOffset
        {
            get
            {
                return Settings.displayOffset;
            }
            set
            {
                Settings.displayOffset = value;
            }
        }

        /// <summary>
        /// Resets every option and rebuilds both high-score arrays, ordered from 10,000,000 in slot
        /// 0 down to 1,000 in the last slot.
        /// </summary>
        private static void Defaults()
        {
            sfxVolume = 5;
            musicVolume = 4;
            colorCorrection = 2;
            vibration = true;
            zoomOut = 1;
            shareScores = true;
            HiscoreScores = new long[scoreCount];
            HiscoreNames = new string[scoreCount];
            for (int i = 0; i < scoreCount; ++i)
            {
                HiscoreNames[i] = string.Empty;
                HiscoreScores[i] = 0;
            }
            HiscoreNames[0] = "Samuel Spade";
            HiscoreNames[1] = "Joe Gillis";
            HiscoreNames[2] = "Walter Neff";
            HiscoreNames[3] = "Holly Martins";
            HiscoreNames[4] = "Mark McPherson";
            HiscoreNames[5] = "Puck Darlington";
            HiscoreNames[6] = "Ellen Bennett";
            HiscoreNames[7] = "Martin Donnely";
            HiscoreNames[8] = "Margeret Dobson";
            HiscoreNames[9] = "Barton Keyes";
            HiscoreNames[10] = "Nora Temple";
            HiscoreNames[11] = "Danny Hawkins";
            HiscoreNames[12] = "Paulette Girard";
            HiscoreNames[13] = "Ralph Cotter";
            HiscoreNames[14] = "Sam Jewel";
            HiscoreNames[15] = "Louis Ciavelli";
            HiscoreNames[16] = "Millie Ray";
            HiscoreNames[17] = "Nick Palmer";
            HiscoreNames[18] = "Johnny Angel";
            HiscoreNames[19] = "Kasper Gutman";
            HiscoreNames[20] = "Lucia Harper";
            HiscoreNames[21] = "Gilly Johnson";
            HiscoreNames[22] = "Bix Weedmann";
            HiscoreNames[23] = "Jack Early";
            HiscoreNames[24] = "Frank McCloud";
            HiscoreScores[0] = 10000000;
            HiscoreScores[1] = 7500000;
            HiscoreScores[2] = 5000000;
            HiscoreScores[3] = 4000000;
            HiscoreScores[4] = 3000000;
            HiscoreScores[5] = 2000000;
            HiscoreScores[6] = 1000000;
            HiscoreScores[7] = 900000;
            HiscoreScores[8] = 800000;
            HiscoreScores[9] = 700000;
            HiscoreScores[10] = 600000;
            HiscoreScores[11] = 500000;
            HiscoreScores[12] = 400000;
            HiscoreScores[13] = 300000;
            HiscoreScores[14] = 200000;
            HiscoreScores[15] = 100000;
            HiscoreScores[16] = 80000;
            HiscoreScores[17] = 60000;
            HiscoreScores[18] = 40000;
            HiscoreScores[19] = 20000;
            HiscoreScores[20] = 10000;
            HiscoreScores[21] = 7500;
            HiscoreScores[22] = 5000;
            HiscoreScores[23] = 2500;
            HiscoreScores[24] = 1000;

            // PinballGame.FullHD is read whenever defaults are applied, including from the static
            // constructor on first use of Settings, so that flag must already be set by then.
            displayOffset = PinballGame.FullHD ? 950 : 640;
        }

        private static string StorageFilename = "Settings.bin";

        /// <summary>
        /// Defaults run before any other member is used, so both high-score arrays are allocated
        /// from the start.
        /// </summary>
        static Settings()
        {
            Defaults();
        }

        /// <summary>
        /// A missing file is created from the current values. A file that cannot be opened leaves
        /// defaults in memory without rewriting it. A file that fails to read in full is replaced
        /// by defaults and saved again.
        /// </summary>
        public static void Load()
        {
            using Storage.IsolatedStorageFile settings = Storage.IsolatedStorageFile.GetUserStoreForApplication();
            if (settings.FileExists(StorageFilename))
            {
                Storage.IsolatedStorageFileStream stream = null;
                try
                {
                    stream = settings.OpenFile(StorageFilename, FileMode.Open);
                }
                catch (Storage.IsolatedStorageException)
                {
                }
                if (stream != null)
                {
                    try
                    {
                        // Disposing the reader closes the stream before the catch block runs, so
                        // Save can reopen the file for writing.
                        using (BinaryReader reader = new BinaryReader(stream))
                        {
                            // The field order here must match Save exactly; a file shorter than
                            // this layout throws when the stream ends and falls back to defaults.
                            sfxVolume = reader.ReadInt32();
                            musicVolume = reader.ReadInt32();
                            colorCorrection = reader.ReadInt32();
                            vibration = reader.ReadBoolean();
                            shareScores = reader.ReadBoolean();
                            displayOffset = reader.ReadSingle();
                            zoomOut = reader.ReadInt32();
                            for (int i = 0; i < scoreCount; ++i)
                            {
                                HiscoreScores[i] = reader.ReadInt64();
                                HiscoreNames[i] = reader.ReadString();
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Defaults discards any values already read, and Save then overwrites the
                        // unreadable file.
                        Defaults();
                        Save();
                    }
                }
                else
                {
                    Defaults();
                }
            }
            else
            {
                Save();
            }
        }

        public static void Save()
        {
            using Storage.IsolatedStorageFile settings = Storage.IsolatedStorageFile.GetUserStoreForApplication();
            // FileMode.Create replaces any existing file, so each Save rewrites the whole record.
            Storage.IsolatedStorageFileStream stream = settings.OpenFile(StorageFilename, FileMode.Create);

            if (stream != null)
            {
                using (BinaryWriter writer = new BinaryWriter(stream))
                {
                    // The layout is three Int32s, two Booleans, a Single and an Int32, then 25
                    // pairs of an Int64 score and a length-prefixed string, in the order Load
                    // expects.
                    writer.Write(sfxVolume);
                    writer.Write(musicVolume);
                    writer.Write(colorCorrection);
                    writer.Write(vibration);
                    writer.Write(shareScores);
                    writer.Write(displayOffset);
                    writer.Write(zoomOut);
                    for (int i = 0; i < scoreCount; ++i)
                    {
                        writer.Write(HiscoreScores[i]);
                        writer.Write(HiscoreNames[i]);
                    }
                }
                stream.Close();
            }
        }
    }
}

namespace Pinball360
{
    /// <summary>
    /// Subclasses must call base.LoadContent before using the loading screen or fade, because it
    /// loads the textures and sprite batch and records the device.
    /// </summary>
    public abstract class GameState
    {
        private GraphicsDevice dev;

        private Texture2D whiteTexture;
        private Texture2D loadingTexture;

        private SpriteBatch loadingBatch;

        public TimerManager Timers { get; set; }
        public GameStateManager GameStateManager { get; set; }

        /// <summary>
        /// fadeTime runs from just below zero up to fadeDuration in the same units as dt; then
        /// fadeState returns to None and fadeAction fires.
        /// </summary>
        private Color fadeColor;
        private float fadeTime;
        private float fadeDuration;
        private Action fadeAction;
        private FadeState fadeState;

        public GameState()
        {
            fadeState = FadeState.None;
        }

        public virtual void LoadContent(ContentManager content, GraphicsDevice dev)
        {
            whiteTexture = content.Load<Texture2D>("White");
            loadingTexture = content.Load<Texture2D>("Loading");
            loadingBatch = new SpriteBatch(dev);
            this.dev = dev;
        }
        public virtual bool Update(float dt)
        {
            // Nothing advances while no fade is active, so fadeAction runs once per Fade call.
            if (fadeState == FadeState.None)
                return true;

            fadeTime += dt;
            // The action runs here in Update rather than in RenderFade, so any screen change it
            // makes happens during the update step.
            if (fadeTime >= fadeDuration)
            {
                fadeState = FadeState.None;
                if (fadeAction != null)
                    fadeAction();
            }

            return true;
        }

        public virtual void Render(SpriteBatch sb, float dt)
        {

        }

        private Stopwatch sw;

        /// <summary>
        /// Requires RenderLoadingScreen to have started sw. It blocks the calling thread for the
        /// rest of minTime: 300 ms of loading with minTime 800 sleeps 500 ms.
        /// </summary>
        protected void WaitForLoadingScreen(int minTime)
        {
            sw.Stop();
            if (sw.ElapsedMilliseconds < minTime)
            {
                Thread.Sleep(minTime - (int)sw.ElapsedMilliseconds);
            }
        }

        /// <summary>
        /// Draws and presents the loading image at once, outside the normal render pass, so it
        /// stays visible while the caller blocks on loading. It also starts the timer that
        /// WaitForLoadingScreen reads.
        /// </summary>
        protected void RenderLoadingScreen()
        {
            sw = new Stopwatch();
            sw.Start();
            dev.Clear(Color.Black);
            loadingBatch.Begin();
            if (PinballGame.FullHD)
                loadingBatch.Draw(loadingTexture, new Rectangle(1536, 844, 192, 192), Color.White);
            else
                loadingBatch.Draw(loadingTexture, new Rectangle(1024, 520, 128, 128), Color.White);
            loadingBatch.End();
            dev.Present();
        }

        protected void RenderDiskAccess(SpriteBatch sb)
        {
            if (PinballGame.FullHD)
                sb.Draw(loadingTexture, new Rectangle(1536, 844, 192, 192), Color.White);
            else
                sb.Draw(loadingTexture, new Rectangle(1024, 520, 128, 128), Color.White);
        }

        protected void RenderFade(SpriteBatch sb, float dt)
        {
            if (fadeState == FadeState.None)
                return;

            // Negative fadeTime from the -0.02 start counts as 0, so f runs from 0 toward 1.
            float f = (fadeTime < 0 ? 0 : fadeTime) / fadeDuration;

            if (fadeState == FadeState.In || fadeState == FadeState.Out)
            {
                // In and Out tint the whole 1920x1080 screen. At f = 0.25 alpha is 63 for Out and
                // 192 for In, so Out covers the screen while In uncovers it.
                byte alpha = (byte)(f * 255.0f);
                if (fadeState == FadeState.In)
                    alpha = (byte)(255 - alpha);
                sb.Draw(whiteTexture, new Rectangle(0, 0, 1920, 1080), new Color(fadeColor.R, fadeColor.G, fadeColor.B, alpha));
            }
            else if (fadeState == FadeState.Open || fadeState == FadeState.Close)
            {
                // Open and Close draw two bars meeting at y = 360; each grows to 360 tall for
                // Close and shrinks for Open. At f = 0.5, y = 180 and the bars cover 180 to 540.
                int y = (int)(f * 360);
                if (fadeState == FadeState.Open)
                    y = 360 - y;
                sb.Draw(whiteTexture, new Rectangle(0, 360 - y, 600, y), fadeColor);
                sb.Draw(whiteTexture, new Rectangle(0, 360, 600, y), fadeColor);
            }
        }

        protected void Fade(FadeState state, Color color, float time, Action action = null)
        {
            fadeState = state;
            fadeColor = color;
            // Starting slightly below zero delays the visible change by 0.02 units. Any earlier
            // fade is replaced without running its action.
            fadeTime = -0.02f;
            fadeDuration = time;
            fadeAction = action;
        }
    }
}
