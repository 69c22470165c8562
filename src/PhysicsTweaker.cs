/*
 * Shows a live on-screen readout of the flipper tuning values and lets keyboard keys nudge them up
 * or down. LoadContent must run before Update or Draw, because it creates the sprite batch, loads
 * the font and fetches the PhysicalConstants.Instance object that both methods read and write.
 * Update runs once per frame to detect key edges, and Draw renders the three values unless the
 * readout is hidden.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Input;
using Pinball360.Base;

namespace Pinball360
{
    public class PhysicsTweaker
    {
        SpriteFont font;
        SpriteBatch sb;
        /// <summary>
        /// Current and previous keyboard snapshots; comparing them lets a held key count as one
        /// press.
        /// </summary>
        KeyboardState ks, pks;

        PhysicalConstants physics;

        bool visible;

        public void LoadContent(GraphicsDevice dev, ContentManager content)
        {
            sb = new SpriteBatch(dev);
            font = content.Load<SpriteFont>("DebugFont");
            physics = PhysicalConstants.Instance;
            visible = true;
        }

        bool IsKeyPressed(Keys key)
        {
            return (ks.IsKeyDown(key) && !pks.IsKeyDown(key));
        }

        public void Update()
        {
            // Each press changes the angle by 0.5 and a torque by 500. Comma raises the angle and
            // period lowers it, semicolon and quote adjust the right torque, and the brackets
            // adjust the left.
            float flipperAngleMod = 0.5f;
            float flipperTorqueMod = 500.0f;
            ks = Keyboard.GetState();
            if (IsKeyPressed(Keys.T))
                visible = !visible;
            if (IsKeyPressed(Keys.OemComma))
                physics.FlipperMaxAngle += flipperAngleMod;
            if (IsKeyPressed(Keys.OemPeriod))
                physics.FlipperMaxAngle -= flipperAngleMod;
            if (IsKeyPressed(Keys.OemSemicolon))
                physics.RightFlipperTorque += flipperTorqueMod;
            if (IsKeyPressed(Keys.OemQuotes))
                physics.RightFlipperTorque -= flipperTorqueMod;
            if (IsKeyPressed(Keys.OemOpenBrackets))
                physics.LeftFlipperTorque += flipperTorqueMod;
            if (IsKeyPressed(Keys.OemCloseBrackets))
                physics.LeftFlipperTorque -= flipperTorqueMod;
            // Saving the snapshot last makes IsKeyPressed true only on the frame the key went
            // down.
            pks = ks;
        }

        public void Draw()
        {
            if (!visible)
                return;
            sb.Begin();
            DrawStr(string.Format("FLIPPER ANGLE: {0:0.0}", physics.FlipperMaxAngle), 80, 80);
            DrawStr(string.Format("LEFT TORQUE: {0:0}", physics.LeftFlipperTorque), 80, 105);
            DrawStr(string.Format("RIGHT TORQUE: {0:0}", physics.RightFlipperTorque), 80, 130);
            sb.End();
        }

        void DrawStr(string str, int x, int y)
        {
            float scale = 1.0f;
            Vector2 v = new Vector2(x, y);
            // Four translucent black copies offset one pixel diagonally are drawn under the white
            // text, forming a dark outline that keeps it readable over the table.
            sb.DrawString(font, str, v + new Vector2(1, 1), new Color(0, 0, 0, 190), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, str, v + new Vector2(-1, 1), new Color(0, 0, 0, 190), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, str, v + new Vector2(1, -1), new Color(0, 0, 0, 190), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, str, v + new Vector2(-1, -1), new Color(0, 0, 0, 190), 0, Vector2.Zero, scale, SpriteEffects.None, 0);
            sb.DrawString(font, str, v, Color.White, 0, Vector2.Zero, scale, SpriteEffects.None, 0);
        }
    }
}
