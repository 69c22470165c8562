/*
 * Draws the 80-pixel score panel and the menu's hiscore rows, and runs the timers that drive them.
 * The table sets properties and calls SetState, BallOut, ShowMessage and similar methods.
 * Update(dt) then counts down the message, word, bonus and state timers, and raises PlayersJoined,
 * BonusCounted or CrimeSpreeEnded when the matching timer ends. Render shows one thing at a time
 * in priority order: the quit question, a message, the HARDBOILED word, the bonus count, and
 * otherwise the text of the current state. All text goes through Text, which fits each string into
 * its rectangle.
 */
using System;
using System.Globalization;

using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;

namespace Pinball360.Base
{
    /// <summary>
    /// The score display at the bottom of the table screen; also draws the menu's hiscore lines
    /// </summary>
    public class ScoreDisplay
    {
        /// <summary>
        /// The panel's top y when it sits lowest; with its 80-pixel height, that puts its bottom
        /// edge at 720.
        /// </summary>
        const float Lowest = 640f;
        /// <summary>
        /// The panel can rise at most this many pixels, to y 580.
        /// </summary>
        const float Range = 60f;
        /// <summary>
        /// Pixels per second for MoveUp and MoveDown, so crossing the whole range takes half a
        /// second.
        /// </summary>
        const float MoveSpeed = 120f;
        const float JoinTime = 5f;
        const float CrimeSpreeTime = 30f;
        const float GameOverTime = 8f;
        const float WordTime = 2f;
        /// <summary>
        /// Ten letters, one for each entry of letters, drawn lit or dim in that order.
        /// </summary>
        const string Word = "HARDBOILED";
        static readonly Color Lit = new Color(255, 176, 64);
        static readonly Color Dim = new Color(80, 56, 20);

        SpriteFont font;
        Texture2D panel;
        ScoreDisplayState state;
        // Seconds left of Join, PlayingCrimeSpree or GameOver
        float stateTime;
        /// <summary>
        /// Seconds left to show message; flicker is the length of each on and off phase, and 0
        /// means a steady message.
        /// </summary>
        float messageTime;
        float messageFlicker;
        /// <summary>
        /// Seconds left to show the HARDBOILED word, restarted by every Hardboiled call.
        /// </summary>
        float wordTime;
        // Seconds the bonus has counted, -1 when it isn't counting
        float count = -1f;
        string message;
        /// <summary>
        /// Set by SpeedUpJoin and cleared at the end of every Update, so it speeds up only the
        /// frame it was set in.
        /// </summary>
        bool speedUp;
        bool extraBall;
        bool quitAsked;
        bool quitInGame;
        long score;
        /// <summary>
        /// The part of the bonus counted so far; Score adds it until the count ends and it moves
        /// into score.
        /// </summary>
        long counted;
        long jackpot;
        long jackpotStart;
        readonly bool[] letters = new bool[10];
        readonly bool[] joined = new bool[4];
        readonly string[] names = new string[4];
        readonly long[] finalScores = new long[4];
        /// <summary>
        /// Zero-based hiscore place of each player; a negative value shows no place.
        /// </summary>
        readonly int[] placements = new int[4];

        public event EventHandler PlayersJoined;
        public event EventHandler BonusCounted;
        public event EventHandler CrimeSpreeEnded;

        public int PlayerNumber { get; set; }
        public string Name { get; set; }
        public long Bonus { get; set; }
        public int BonusMultiplier { get; set; }
        public int BallNumber { get; set; }
        public long CrimeSpreeScore { get; set; }
        public bool HoldBonus { get; set; }
        public int TrialTimer { get; set; }
        public bool TrialLock { get; set; }

        // The table writes the player's score every frame, also while the bonus counts, so the count is added here
        public long Score { get { return score + counted; } set { score = value; } }
        // A jackpot won falls back to the value the game started with
        public long Jackpot { get { return jackpot; } set { jackpot = jackpotStart = value; } }

        public bool Player1Joined { get { return joined[0]; } set { joined[0] = value; } }
        public bool Player2Joined { get { return joined[1]; } set { joined[1] = value; } }
        public bool Player3Joined { get { return joined[2]; } set { joined[2] = value; } }
        public bool Player4Joined { get { return joined[3]; } set { joined[3] = value; } }
        public string Player1Name { get { return names[0]; } set { names[0] = value; } }
        public string Player2Name { get { return names[1]; } set { names[1] = value; } }
        public string Player3Name { get { return names[2]; } set { names[2] = value; } }
        public string Player4Name { get { return names[3]; } set { names[3] = value; } }
        public long Player1FinalScore { get { return finalScores[0]; } set { finalScores[0] = value; } }
        public long Player2FinalScore { get { return finalScores[1]; } set { finalScores[1] = value; } }
        public long Player3FinalScore { get { return finalScores[2]; } set { finalScores[2] = value; } }
        public long Player4FinalScore { get { return finalScores[3]; } set { finalScores[3] = value; } }
        public int Player1FinalPlacement { get { return placements[0]; } set { placements[0] = value; } }
        public int Player2FinalPlacement { get { return placements[1]; } set { placements[1] = value; } }
        public int Player3FinalPlacement { get { return placements[2]; } set { placements[2] = value; } }
        public int Player4FinalPlacement { get { return placements[3]; } set { placements[3] = value; } }

        // How far (0..60 pixels) the display stands above its lowest place
        public float ExtraPixels { get { return MathHelper.Clamp(Lowest - Settings.DisplayOffset, 0f, Range); } }

        // All timing runs on Update(dt), which the table pauses with its timers while the quit question is up
        public ScoreDisplay(TimerManager timers)
        {
        }

        public void LoadContent(ContentManager content, string folder)
        {
            font = content.Load<SpriteFont>("ScoreFont");
            panel = content.Load<Texture2D>(folder + @"\ScoreDisplay");
        }

        public void SetState(ScoreDisplayState state)
        {
            // Jackpot and ExtraBall only show a message and return, so the current state and its
            // timer keep running.
            if (state == ScoreDisplayState.Jackpot)
            {
                ShowMessage("JACKPOT " + Number(jackpot), 3f, 0.1f);
                // After showing the won amount, the jackpot drops back to the value last set
                // through Jackpot.
                jackpot = jackpotStart;
                return;
            }
            if (state == ScoreDisplayState.ExtraBall)
            {
                ShowMessage("EXTRA BALL", 1.5f, 0.1f);
                return;
            }
            if (state == ScoreDisplayState.Join)
            {
                // A new game: nobody has joined yet and no letter is collected
                Array.Clear(joined, 0, joined.Length);
                Array.Clear(letters, 0, letters.Length);
            }
            this.state = state;
            // Only Join, PlayingCrimeSpree and GameOver get a timer; every other state gets 0,
            // which Update never counts down.
            stateTime = state == ScoreDisplayState.Join ? JoinTime :
                state == ScoreDisplayState.PlayingCrimeSpree ? CrimeSpreeTime :
                state == ScoreDisplayState.GameOver ? GameOverTime : 0f;
        }

        public void SpeedUpJoin()
        {
            speedUp = true;
        }

        public void CancelCrimeSpree()
        {
            // The switch goes through SetState, which zeroes stateTime, so a cancelled spree does
            // not raise CrimeSpreeEnded.
            if (state == ScoreDisplayState.PlayingCrimeSpree) SetState(ScoreDisplayState.Playing);
        }

        public void ShowMessage(string text, float seconds, float flicker)
        {
            message = text;
            messageTime = seconds;
            messageFlicker = flicker;
        }

        public void BallOut(bool extraBall)
        {
            CancelCrimeSpree();
            this.extraBall = extraBall;
            // Starting count at 0 begins the bonus tally in Update and gives it Render priority
            // over the state text.
            count = 0f;
        }

        public void RaiseJackpot(int amount, bool show)
        {
            jackpot += amount;
            // The message shows the raised total, for example 50 000 + 5 000 shows "JACKPOT 55
            // 000".
            if (show) ShowMessage("JACKPOT " + Number(jackpot), 2f, 0.1f);
        }

        public void Hardboiled(int half, bool b0, bool b1, bool b2, bool b3, bool b4)
        {
            var lit = new[] { b0, b1, b2, b3, b4 };
            // Half 0 covers HARDB and half 1 covers OILED; OR-ing keeps letters already lit.
            for (int i = 0; i < 5; i++) letters[half * 5 + i] |= lit[i];
            wordTime = WordTime;
        }

        public void SetHardboiled(int letter, bool on)
        {
            letters[letter] = on;
        }

        public void ResetHardboiled()
        {
            Array.Clear(letters, 0, letters.Length);
        }

        public void QuitMessage(bool inGame)
        {
            quitAsked = true;
            quitInGame = inGame;
        }

        public void RestoreFromQuit()
        {
            quitAsked = false;
        }

        public void MoveUp(float dt)
        {
            Move(dt * MoveSpeed);
        }

        public void MoveDown(float dt)
        {
            Move(-dt * MoveSpeed);
        }

        void Move(float pixels)
        {
            // DisplayOffset stores the panel's top y, and ExtraPixels is derived from it. With an
            // offset of 600 the panel stands 40 px up, and MoveUp over dt 1/60 moves it 2 px to
            // 598.
            Settings.DisplayOffset = Lowest - MathHelper.Clamp(ExtraPixels + pixels, 0f, Range);
        }

        public void Update(float dt)
        {
            messageTime -= dt;
            wordTime -= dt;

            if (count >= 0f)
            {
                // Count the bonus up over 1.5 s, hold the total for half a second
                count += dt;
                // Bonus 20 000 at multiplier 3 with count 0.75 gives 60 000 × 0.5 = 30 000; from
                // 1.5 s on it holds the full 60 000.
                counted = (long)(Bonus * BonusMultiplier * Math.Min(1.0, count / 1.5));
                if (count >= 2f)
                {
                    // By 2 s counted is the full total, so folding it into score leaves Score
                    // unchanged when counted is reset.
                    score += counted;
                    counted = 0;
                    count = -1f;
                    if (BonusCounted != null)
                        BonusCounted(this, EventArgs.Empty);
                }
            }

            if (stateTime > 0f)
            {
                // SpeedUpJoin makes the timer run four times as fast; it speeds up whichever timed
                // state is current.
                stateTime -= speedUp ? dt * 4f : dt;
                if (stateTime <= 0f)
                {
                    // The state stays Join with an expired timer, so the event fires once and the
                    // listener decides what comes next.
                    if (state == ScoreDisplayState.Join)
                    {
                        if (PlayersJoined != null)
                            PlayersJoined(this, EventArgs.Empty);
                    }
                    else if (state == ScoreDisplayState.GameOver) state = ScoreDisplayState.Invite;
                    else
                    {
                        // Only PlayingCrimeSpree reaches this branch, because it is the one other
                        // state SetState gives a timer.
                        state = ScoreDisplayState.Playing;
                        if (CrimeSpreeEnded != null)
                            CrimeSpreeEnded(this, EventArgs.Empty);
                    }
                }
            }
            speedUp = false;
        }

        public void Render(SpriteBatch sb, bool quit)
        {
            // y runs from 640 at the lowest down to 580 when raised fully.
            int y = (int)(Lowest - ExtraPixels);
            sb.Draw(panel, new Rectangle(0, y, 1280, 80), Color.White);

            string leftTop = "";
            string leftBottom = "";
            string centre = "";
            string rightTop = "";
            string rightBottom = "";
            // The question needs both the caller's quit flag and a QuitMessage call that
            // RestoreFromQuit has not cleared.
            if (quit && quitAsked)
            {
                centre = quitInGame ? "END GAME?" : "QUIT?";
                rightTop = "A YES   B NO";
                if (quitInGame) rightBottom = "X MENU";
            }
            else if (messageTime > 0f)
            {
                // With flicker 0.1, messageTime 2.95 gives phase 29, which is odd, so the message
                // is hidden; 2.85 gives 28 and shows it, so the message blinks every 0.1 s.
                if (messageFlicker <= 0f || (int)(messageTime / messageFlicker) % 2 == 0) centre = message;
            }
            else if (wordTime > 0f)
            {
                var size = font.MeasureString(Word);
                // The scale fits the word to 72 px of the 80-px panel, at most doubled.
                float scale = Math.Min(2f, 72f / size.Y);
                var pos = new Vector2(640f - size.X * scale / 2f, y + (80f - size.Y * scale) / 2f);
                for (int i = 0; i < Word.Length; i++)
                {
                    string letter = Word.Substring(i, 1);
                    sb.DrawString(font, letter, pos, letters[i] ? Lit : Dim, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
                    // Letters are drawn one at a time so each can take its own colour; the x
                    // position advances by each letter's scaled width.
                    pos.X += font.MeasureString(letter).X * scale;
                }
            }
            else if (count >= 0f)
            {
                leftTop = "BONUS " + Number(Bonus);
                leftBottom = "X " + BonusMultiplier;
                centre = Number(Score);
                if (extraBall) rightTop = "EXTRA BALL";
            }
            else
            {
                switch (state)
                {
                    case ScoreDisplayState.Invite:
                        centre = "PRESS START";
                        break;
                    case ScoreDisplayState.Join:
                        leftTop = "PLAYER";
                        for (int i = 0; i < 4; i++) if (joined[i]) leftTop += " " + (i + 1);
                        leftBottom = "JOINED";
                        // The countdown rounds up, so 4.2 seconds left shows 5.
                        centre = ((int)Math.Ceiling(stateTime)).ToString();
                        rightTop = "PRESS START";
                        rightBottom = "TO JOIN";
                        break;
                    case ScoreDisplayState.Plunger:
                        leftTop = "PLAYER " + PlayerNumber;
                        leftBottom = Name;
                        centre = Number(Score);
                        rightTop = "BALL " + BallNumber;
                        break;
                    case ScoreDisplayState.Playing:
                    case ScoreDisplayState.PlayingCrimeSpree:
                        bool spree = state == ScoreDisplayState.PlayingCrimeSpree;
                        leftTop = spree ? "CRIME SPREE" : "PLAYER " + PlayerNumber;
                        // A crime spree replaces the player and ball lines with its remaining
                        // seconds, rounded up.
                        leftBottom = spree ? (int)Math.Ceiling(stateTime) + " SEC" : "BALL " + BallNumber;
                        // TrialLock replaces the score with TRIAL OVER.
                        centre = TrialLock ? "TRIAL OVER" : Number(spree ? CrimeSpreeScore : Score);
                        if (HoldBonus) rightTop = "BONUS HELD";
                        if (Guide.IsTrialMode) rightBottom = "TRIAL " + Math.Max(0, TrialTimer);
                        break;
                    case ScoreDisplayState.Tilt:
                        centre = "TILT";
                        break;
                    case ScoreDisplayState.GameOverWait:
                        centre = "GAME OVER";
                        break;
                    case ScoreDisplayState.GameOver:
                        // One column (name; score and hiscore place) for each joined player, centred
                        int columns = 0;
                        int column = 0;
                        for (int i = 0; i < 4; i++) if (joined[i]) columns++;
                        for (int i = 0; i < 4; i++)
                        {
                            if (!joined[i]) continue;
                            // Columns share 640 px from x 325 through integer division: with three
                            // players x is 325, 538 and 751, each 203 px wide.
                            var rectangle = new Rectangle(325 + 640 * column++ / columns, y + 6, 640 / columns - 10, 34);
                            Text(sb, names[i], rectangle, 0.5f, Lit);
                            rectangle.Y += 34;
                            // placements is zero-based, so 0 shows "#1".
                            Text(sb, Number(finalScores[i]) + (placements[i] >= 0 ? "  #" + (placements[i] + 1) : ""), rectangle, 0.5f, Lit);
                        }
                        break;
                }
            }

            // Within the middle 640 pixels, which the sidebars of every zoom leave free
            Text(sb, leftTop, new Rectangle(330, y + 8, 170, 30), 0f, Lit);
            Text(sb, leftBottom, new Rectangle(330, y + 42, 170, 30), 0f, Lit);
            Text(sb, centre, new Rectangle(510, y + 4, 260, 72), 0.5f, Lit);
            Text(sb, rightTop, new Rectangle(780, y + 8, 170, 30), 1f, Lit);
            Text(sb, rightBottom, new Rectangle(780, y + 42, 170, 30), 1f, Lit);
        }

        public void RenderForMenu(SpriteBatch sb, float visibility, bool local, int page)
        {
            if (visibility <= 0f) return;
            var color = new Color(1f, 1f, 1f, visibility);
            // Each page holds five entries: page 1 shows indices 5..9 as ranks 6..10, in rows 48
            // px apart from y 400.
            for (int i = page * 5; i < page * 5 + 5; i++)
            {
                long score = local ? Settings.HiscoreScores[i] : PinballGame.ScoreShare.Scores[i];
                // Empty slots hold score 0 and are skipped, which leaves gaps in the row
                // positions.
                if (score == 0) continue;
                int y = 400 + (i % 5) * 48;
                Text(sb, (i + 1) + ".", new Rectangle(555, y, 50, 32), 0f, color);
                Text(sb, local ? Settings.HiscoreNames[i] : PinballGame.ScoreShare.Names[i], new Rectangle(610, y, 330, 32), 0f, color);
                Text(sb, Number(score), new Rectangle(950, y, 210, 32), 1f, color);
            }
        }

        // Draws text inside the rectangle, scaled to fit (at most twice), aligned 0 left .. 1 right, centred vertically
        void Text(SpriteBatch sb, string text, Rectangle rectangle, float align, Color color)
        {
            if (string.IsNullOrEmpty(text)) return;
            var size = font.MeasureString(text);
            // A 100×20 string in a 170×30 rectangle gets scale min(2, 1.7, 1.5) = 1.5; at align 1
            // it lands 20 px in from the left.
            float scale = Math.Min(2f, Math.Min(rectangle.Width / size.X, rectangle.Height / size.Y));
            var pos = new Vector2(rectangle.X + (rectangle.Width - size.X * scale) * align, rectangle.Y + (rectangle.Height - size.Y * scale) / 2f);
            sb.DrawString(font, text, pos, color, 0f, Vector2.Zero, scale, SpriteEffects.None, 0f);
        }

        // 12345678 -> "12 345 678"
        static string Number(long value)
        {
            // The invariant culture groups digits with commas, which become spaces; 0 prints "0".
            return value.ToString("#,0", CultureInfo.InvariantCulture).Replace(',', ' ');
        }
    }
}
