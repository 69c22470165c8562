/*
 * Draws one frame of the Silo table inside a single sprite batch: the background, lights and a
 * first ball pass, then the plunger, then a sequence that depends on the ball's layer, then
 * shadowed flippers, the score display and grey side panels for zoomed-out views. The nudge value
 * moves the table vertically through renderOffsetY. The ZoomOut setting and the FullHD flag choose
 * the sizes and positions of the table, plunger and flippers. Draw order is painter's order, so
 * each later draw covers the earlier ones, and every draw must fall between Begin and End.
 */
using System;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework.Audio;

namespace Pinball
{
    public partial class PinballTable_Silo : Pinball360.Base.PinballTable
    {
        public override void Render()
        {
            // Deferred mode queues the draws and sends them at End in call order. NonPremultiplied
            // blending suits textures with straight, unmultiplied alpha.
            spriteBatch.Begin(
               SpriteSortMode.Deferred,
               BlendState.NonPremultiplied,
               SamplerState.LinearClamp,
               null,
               null);
            Color color = Color.White;
            // Shake amplitude peaks mid-nudge: nudge 0.5 gives sin(π/2)*40 = 40, and nudge 0 or 1
            // gives 0. Below FullHD this is scaled by 2/3, so 40 becomes about 26.7.
            float defaultOffsetY = (float)(Math.Sin(nudge * Math.PI) * 40);
            if (!Pinball360.PinballGame.FullHD)
            {
                defaultOffsetY *= 2.0f / 3.0f;
            }
            #region Draw Table
            // The amplitude is scaled again by nudge and inverted, so nudge 0.5 moves the table up
            // by 20 pixels in FullHD, or by 13 pixels otherwise.
            int renderOffsetY = (int)(nudge * -defaultOffsetY);

            Rectangle destRect = new Rectangle(0, renderOffsetY, dev.Viewport.Width, dev.Viewport.Height);

            // ZoomOut 0 stretches the table across the whole viewport. ZoomOut 1 uses a 960-wide
            // strip starting at x=160, and ZoomOut 2 uses a 640-wide strip starting at x=320.
            // These strips meet the side panels drawn near the end of Render.
            if (Pinball360.Settings.ZoomOut == 1)
                destRect = new Rectangle(160, renderOffsetY, 660 + 300, dev.Viewport.Height);
            else
                if (Pinball360.Settings.ZoomOut == 2)
                    destRect = new Rectangle(320, renderOffsetY, 300 + 340, dev.Viewport.Height);

            spriteBatch.Draw(backgroundTexture, destRect, sourceRenderRectangle, color);

            // DrawLights and DrawPinball are called here with true and again later with false. The
            // later calls come after the foreground texture, so they land on top of it.
            DrawLights(spriteBatch, renderOffsetY, true);
            
            DrawPinball(spriteBatch, true);

            // plungerVector keeps the projected plunger position for the size and offset
            // calculations below.
            plungerVector = this.ProjectVector(plunger.Position);

            if (Pinball360.PinballGame.FullHD)
            {
                // Retraction 1 adds no downward shift, and 0 shifts the sprite down by the full
                // 132 pixels. For example, 0.5 gives 66. The FullHD branch does not look at
                // ZoomOut.
                int retraction = (int)((1 - plunger.Retraction) * 132);
                plungerDestRect = new Rectangle((dev.Viewport.Width - TableWidth) / 2 + (int)plungerVector.X, (int)plungerVector.Y + retraction - 5, 78, 149);
            }
            else
                if (Pinball360.Settings.ZoomOut == 0)
                {
                    int retraction = (int)((1 - plunger.Retraction) * 88);
                    // Below FullHD, widths 52, 39 and 26 and travels 88, 66 and 44 give the same 1
                    // : 0.75 : 0.5 ratio as the zoom levels. The x offset adds 320 plus the left
                    // edge of the zoomed strip plus half the spare width.
                    plungerDestRect = new Rectangle(320 + (dev.Viewport.Width - TableWidth) / 2 + (int)plungerVector.X, (int)(plungerVector.Y + retraction - 2), 52, 100);

                }
                else
                    if (Pinball360.Settings.ZoomOut == 1)
                    {
                        int retraction = (int)((1 - plunger.Retraction) * 66);
                        plungerDestRect = new Rectangle(320 + 160 + (960 - TableWidth) / 2 + (int)plungerVector.X, (int)(plungerVector.Y + retraction - 2), 39, 75);
                    }
                    else
                    {
                        int retraction = (int)((1 - plunger.Retraction) * 44);
                        plungerDestRect = new Rectangle(320 + 320 + (640 - TableWidth) / 2 + (int)plungerVector.X, (int)(plungerVector.Y + retraction), 26, 50);
                    }
            spriteBatch.Draw(plungerTexture, plungerDestRect, color);



            // On any layer other than 2 or 3, the ball is drawn before the bumpers and the
            // foreground texture, so the foreground covers it.
            if (pinball.Layer != 2 && pinball.Layer != 3)
            {
                DrawPinball(spriteBatch, false);
                DrawMushroomBumpers(spriteBatch, renderOffsetY);
                spriteBatch.Draw(foregroundTexture, destRect, sourceRenderRectangle, color);
                DrawBounceBoxes(spriteBatch, renderOffsetY);
                DrawLights(spriteBatch, renderOffsetY, false);
            }
            // With enteredRamp set, the ball is drawn after the foreground and lights, so it shows
            // on top of them. Overlays 0 and 2 still cover the ball. Without enteredRamp, the ball
            // is drawn first and ends up beneath everything.
            if (pinball.Layer == 2)
            {
                if (enteredRamp)
                {
                    DrawMushroomBumpers(spriteBatch, renderOffsetY);
                    spriteBatch.Draw(foregroundTexture, destRect, sourceRenderRectangle, color);
                    DrawBounceBoxes(spriteBatch, renderOffsetY);
                    DrawLights(spriteBatch, renderOffsetY, false);
                    DrawPinball(spriteBatch, false);
                    DrawForeground(spriteBatch, 0, renderOffsetY);
                    DrawForeground(spriteBatch, 2, renderOffsetY);
                }
                else
                {
                    DrawPinball(spriteBatch, false);
                    DrawMushroomBumpers(spriteBatch, renderOffsetY);
                    spriteBatch.Draw(foregroundTexture, destRect, sourceRenderRectangle, color);
                    DrawBounceBoxes(spriteBatch, renderOffsetY);
                    DrawLights(spriteBatch, renderOffsetY, false);
                    DrawForeground(spriteBatch, 0, renderOffsetY);
                    DrawForeground(spriteBatch, 2, renderOffsetY);
                }
            }

            // Layer 3 follows the same two orders as layer 2 but adds only overlay 1.
            if (pinball.Layer == 3)
            {
                if (enteredRamp)
                {
                    DrawMushroomBumpers(spriteBatch, renderOffsetY);
                    spriteBatch.Draw(foregroundTexture, destRect, sourceRenderRectangle, color);
                    DrawBounceBoxes(spriteBatch, renderOffsetY);
                    DrawLights(spriteBatch, renderOffsetY, false);
                    DrawPinball(spriteBatch, false);
                    DrawForeground(spriteBatch, 1, renderOffsetY);
                }
                else
                {
                    DrawPinball(spriteBatch, false);
                    DrawMushroomBumpers(spriteBatch, renderOffsetY);
                    spriteBatch.Draw(foregroundTexture, destRect, sourceRenderRectangle, color);
                    DrawBounceBoxes(spriteBatch, renderOffsetY);
                    DrawLights(spriteBatch, renderOffsetY, false);
                    DrawForeground(spriteBatch, 1, renderOffsetY);
                }
            }

            #region Flippers
            // Every flipper uses the full 512x512 source. Its origin of (251,256) for left
            // flippers or (257,256) for right ones becomes the pivot that lands at the destination
            // X,Y.
            flipperSourceRect = new Rectangle(0, 0, 512, 512);
            Color shadowColor = new Color(0, 0, 0, 0.55f);
            foreach (Pinball360.Base.Flipper flipper in flippers)
            { 
                // Flipper positions include renderOffsetY, so the flippers shake with the table.
                flipperVector = ProjectVector(flipper.Position);

                if (Pinball360.PinballGame.FullHD)
                    flipperDestRect = new Rectangle((int)flipperVector.X, (int)flipperVector.Y + renderOffsetY, 450, 450);
                else
                    if (Pinball360.Settings.ZoomOut == 0)
                        flipperDestRect = new Rectangle((int)flipperVector.X, (int)flipperVector.Y + renderOffsetY, 300, 300);
                    else
                        if (Pinball360.Settings.ZoomOut == 1)
                            flipperDestRect = new Rectangle((int)flipperVector.X, (int)flipperVector.Y + renderOffsetY, 225, 225);
                        else
                            flipperDestRect = new Rectangle((int)flipperVector.X, (int)flipperVector.Y + renderOffsetY, 150, 150);

                // The shadow drops 18 pixels at ZoomOut 0 and at any other value not matched here,
                // 14 at ZoomOut 1 and 9 at ZoomOut 2. It is drawn before the flipper so the
                // flipper covers most of it.
                int shadowOffset = Pinball360.Settings.ZoomOut == 1 ? 14 : (Pinball360.Settings.ZoomOut == 2 ? 9 : 18);
                Rectangle shadowDestRect = new Rectangle(flipperDestRect.X, flipperDestRect.Y + shadowOffset, flipperDestRect.Width, flipperDestRect.Height);
                // The rotation adds RestAngle for right flippers and subtracts it for left ones.
                // Right flippers reuse the same texture, mirrored with FlipHorizontally.
                spriteBatch.Draw(flipperShadowTexture, shadowDestRect, flipperSourceRect, shadowColor, flipper.Rotation + Pinball360.Base.Flipper.RestAngle * (flipper.IsLeft ? -1 : 1),
                    new Vector2((256 - (flipper.IsLeft ? 5 : -1)), 256), flipper.IsLeft ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0);

                spriteBatch.Draw(flipperTexture, flipperDestRect, flipperSourceRect, color, flipper.Rotation +  Pinball360.Base.Flipper.RestAngle * (flipper.IsLeft ? -1 : 1), 
                    new Vector2( (256 - (flipper.IsLeft ? 5 : -1)), 256), flipper.IsLeft ? SpriteEffects.None : SpriteEffects.FlipHorizontally, 0);
            }
            #endregion

            #endregion

            #region DrawMenu
            #region Draw Scores
            // The score display is told whether the table is in StateQuit.
            scoreDisplay.Render(spriteBatch, state == Pinball360.Base.PinballTableState.StateQuit);
            #endregion

            #region Draw Sprites that should stick out

            #region Draw Black Edges
            // The panels are drawn after the scores, so they cover anything outside the table
            // strip. At ZoomOut 1 the 160-wide panels at x=0 and x=1120 frame the strip from 160
            // to 1120 and are tinted to 80% grey.
            if (Pinball360.Settings.ZoomOut == 1)
            {
                Color border = new Color(80/100.0f, 80/100.0f, 80/100.0f, 1.0f);
                spriteBatch.Draw(sidebarTexture, new Rectangle(0, 0, 160, 720), new Rectangle(160, 0, 160, 720), border);
                spriteBatch.Draw(sidebarTexture, new Rectangle(1120, 0, 160, 720), new Rectangle(320, 0, 160, 720), border);
            }
            else
                if (Pinball360.Settings.ZoomOut == 2)
                {
                    // At ZoomOut 2 the 320-wide panels sit at x=0 and x=960, around the strip from
                    // 320 to 960, and are tinted to 50% grey.
                    Color border = new Color(50 / 100.0f, 50 / 100.0f, 50 / 100.0f, 1.0f);
                    spriteBatch.Draw(sidebarTexture, new Rectangle(0, 0, 320, 720), new Rectangle(0, 0, 320, 720), border);
                    spriteBatch.Draw(sidebarTexture, new Rectangle(960, 0, 320, 720), new Rectangle(320, 0, 320, 720), border);
                }
            #endregion

            // End sends all the queued draws in the order they were made.
            spriteBatch.End();
            #endregion
            #endregion
        }
    }
}
