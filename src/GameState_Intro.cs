/*
 * Plays the start-up splash. It fades in from black over a diagonally scrolling background with a
 * fixed image, and an eyes image blinks twice per scroll cycle. After five seconds it fades back
 * to black and switches to the Menu state. Render draws at full HD coordinates, or at two-thirds
 * scale otherwise.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Input;
using FarseerPhysics;
using Microsoft.Xna.Framework.Media;

namespace Pinball360
{
    public class GameState_Intro : GameState
    {
        Texture2D welsatiaTexture;
        Texture2D backgroundTexture;
        Texture2D eyesTexture;

        private float scroll;

        private float time;

        private Action toMenuAction;

        public override void LoadContent(ContentManager content, GraphicsDevice dev)
        {
            base.LoadContent(content, dev);

            welsatiaTexture = content.Load<Texture2D>("Welsatia");
            backgroundTexture = content.Load<Texture2D>("Background");
            eyesTexture = content.Load<Texture2D>("Eyes");

            scroll = 25.0f;
            time = 0.0f;

            Fade(FadeState.In, Color.Black, 0.7f, null);

            toMenuAction = new Action(() =>
            {
                GameStateManager.ChangeTo("Menu");
            });
        }

        public override bool Update(float dt)
        {
            base.Update(dt);

            Timers.Update(dt);

            // Both branches loop in about 4 s: 128 / 32 in full HD and 85.3333 / 21.3 at
            // two-thirds scale, which keeps the blink timing the same.
            if (PinballGame.FullHD)
            {
                scroll += dt * 32;
                while (scroll >= 128.0f)
                    scroll -= 128.0f;
            }
            else
            {
                scroll += dt * 21.3f;
                while (scroll >= 85.3333f)
                    scroll -= 85.3333f;
            }

            // time is set to -1 once five seconds pass, so the fade-out and its menu change start
            // only once.
            if (time >= 0)
            {
                time += dt;
                if (time > 5.0f)
                {
                    time = -1.0f;
                    // toMenuAction runs from the base Update when this 0.7 s fade finishes.
                    Fade(FadeState.Out, Color.Black, 0.7f, toMenuAction);
                }
            }

            return true;
        }

        public override void Render(SpriteBatch sb, float dt)
        {
            if (PinballGame.FullHD)
            {
                sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone);
                // Offsetting the stretched background by scroll - 128 keeps its origin between
                // -128 and 0, so the screen stays covered as it drifts down and right.
                sb.Draw(backgroundTexture, new Rectangle((int)scroll - 128, (int)scroll - 128, 2048, 1208), new Rectangle(0, 0, 32, 19), Color.White);
                sb.Draw(welsatiaTexture, new Vector2(660, 352), Color.White);
                // Each blink fades the eyes in while scroll goes from 100 to 101, holds them fully
                // visible to 102, then fades them out by 103. A second blink repeats this from
                // 105. At 32 units per second each step lasts about 31 ms.
                if (scroll >= 100.0f && scroll < 101.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, scroll - 100.0f));
                else if (scroll >= 101.0f && scroll < 102.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, 1.0f));
                else if (scroll >= 102.0f && scroll < 103.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, 1.0f - (scroll - 102.0f)));
                if (scroll >= 105.0f && scroll < 106.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, scroll - 105.0f));
                else if (scroll >= 106.0f && scroll < 107.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, 1.0f));
                else if (scroll >= 107.0f && scroll < 108.0f)
                    sb.Draw(eyesTexture, new Vector2(960, 405), new Color(1.0f, 1.0f, 1.0f, 1.0f - (scroll - 107.0f)));
            }
            else
            {
                sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.PointWrap, DepthStencilState.None, RasterizerState.CullNone);
                sb.Draw(backgroundTexture, new Rectangle((int)scroll - 85, (int)scroll - 85, 1365, 805), new Rectangle(0, 0, 32, 19), Color.White);

                // Outside full HD the background is drawn with point sampling in its own batch,
                // and the scaled image and eyes get a second batch with linear sampling.
                sb.End();

                sb.Begin(SpriteSortMode.Immediate, BlendState.NonPremultiplied, SamplerState.LinearWrap, DepthStencilState.None, RasterizerState.CullNone);
                sb.Draw(welsatiaTexture, new Rectangle(440, 234, (int)(welsatiaTexture.Width * 0.6666666666666666), (int)(welsatiaTexture.Height * 0.6666666666666666)), Color.White);
                int w = (int)(eyesTexture.Width * 0.6666666666666666);
                int h = (int)(eyesTexture.Height * 0.6666666666666666);
                // Multiplying by 1.5 maps the 85.33 range back to 128 so the same thresholds
                // apply: scroll 67 gives f = 100.5 and the eyes at half alpha.
                float f = scroll * 3.0f / 2.0f;
                if (f >= 100.0f && f < 101.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, f - 100.0f));
                else if (f >= 101.0f && f < 102.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, 1.0f));
                else if (f >= 102.0f && f < 103.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, 1.0f - (f - 102.0f)));
                if (f >= 105.0f && f < 106.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, f - 105.0f));
                else if (f >= 106.0f && f < 107.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, 1.0f));
                else if (f >= 107.0f && f < 108.0f)
                    sb.Draw(eyesTexture, new Rectangle(640, 270, w, h), new Color(1.0f, 1.0f, 1.0f, 1.0f - (f - 107.0f)));
            }

            // The fade overlay is drawn last in the open batch so it covers everything else.
            RenderFade(sb, dt);

            sb.End();
        }
    }
}
