/*
 * Draws the scene into an offscreen target the size of the back buffer, then copies that target to
 * the screen through the Shaders effect's "PostProcess" technique. The expected order is
 * construct, LoadContent, then each frame call Prepare before drawing the scene and Render after
 * it.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace Pinball360
{
    public class PostProcess
    {
        Effect effect;
        public Effect Effect { get { return effect; } }

        RenderTarget2D rt;
        
        GraphicsDevice dev;
        SpriteBatch sb;

        public PostProcess(GraphicsDevice dev)
        {
            this.dev = dev;
            sb = new SpriteBatch(dev);
            PresentationParameters pp = dev.PresentationParameters;
            // PreserveContents keeps the target's pixels when the device switches to another
            // render target.
            rt = new RenderTarget2D(dev, pp.BackBufferWidth, pp.BackBufferHeight, false, pp.BackBufferFormat, pp.DepthStencilFormat, pp.MultiSampleCount, RenderTargetUsage.PreserveContents);
        }

        public void LoadContent(ContentManager content)
        {
            effect = content.Load<Effect>("Shaders");
            effect.CurrentTechnique = effect.Techniques["PostProcess"];
            // Viewport size is sent once at load, so a later resolution change would not update
            // it.
            effect.Parameters["Viewport"].SetValue(new Vector2(dev.Viewport.Width, dev.Viewport.Height));
        }

        public void Prepare()
        {
            dev.SetRenderTarget(rt);
        }

        public void Render()
        {
            // The technique is reselected each frame because Effect is public and other code can
            // change it.
            effect.CurrentTechnique = effect.Techniques["PostProcess"];
            // A ColorCorrection setting of 5, for example, sends 0.6 to the shader.
            effect.Parameters["CorrectionLevel"].SetValue(Settings.ColorCorrection * 0.12f);

            dev.SetRenderTarget(null);
            dev.Clear(Color.Black);

            // Immediate mode applies the effect to this draw call, and PointClamp copies texels
            // one-to-one when the sizes match.
            sb.Begin(SpriteSortMode.Immediate, BlendState.AlphaBlend, SamplerState.PointClamp, DepthStencilState.None, RasterizerState.CullNone, effect);
            sb.Draw(rt, new Rectangle(0, 0, rt.Width, rt.Height), Color.White);
            sb.End();
        }
    }
}
