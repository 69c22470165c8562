/*
 * Runs the playable table. LoadContent puts up the loading screen, builds the physics tweaker and
 * the table, and holds the loading image for at least 800 ms before starting an Open fade. Each
 * frame then updates and renders the table first and the tweaker after it.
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
using Pinball360.Base;
using FarseerPhysics.Factories;

namespace Pinball360
{
    public class GameState_Game : GameState
    {
        PinballTable table;
        PhysicsTweaker tweaker;

        public override void LoadContent(ContentManager content, GraphicsDevice dev)
        {
            base.LoadContent(content, dev);

            // This starts the stopwatch that WaitForLoadingScreen reads below, so it must come
            // first.
            RenderLoadingScreen();

            tweaker = new PhysicsTweaker();
            tweaker.LoadContent(dev, content);

            table = new Pinball.PinballTable_Silo(Timers, dev);
            table.GameStateManager = GameStateManager;
            table.EnableDebugRenderer(dev);
            table.LoadContent(content);
            table.Invite();

            // Forces a collection so garbage left from setup is reclaimed before play begins.
            GC.Collect();

            WaitForLoadingScreen(800);

            Fade(FadeState.Open, Color.Black, 300, null);

            AudioService.UpdateSettings();
        }

        public override bool Update(float dt)
        {
            base.Update(dt);

            table.Update(dt);
            tweaker.Update();

            return true;
        }

        public override void Render(SpriteBatch sb, float dt)
        {
            table.Render();
            tweaker.Draw();
        }
    }
}
