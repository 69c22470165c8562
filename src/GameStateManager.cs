/*
 * Holds named game states and forwards Update and Render to the current one. Registering a state
 * hands it the shared timers and this manager, and ChangeTo loads the chosen state's content on
 * each switch. ChangeTo must come before Update or Render, because no state is current until then.
 */
using System.Collections.Generic;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.Graphics;

namespace Pinball360
{
    public class GameStateManager
    {
        private GraphicsDevice dev;
        private TimerManager timers;
        private ContentManager content;

        private Dictionary<string, GameState> states = new Dictionary<string, GameState>();
        private GameState current;

        public GameStateManager(GraphicsDevice dev, TimerManager timers, ContentManager content)
        {
            this.dev = dev;
            this.timers = timers;
            this.content = content;
        }

        public void RegisterGameState(string name, GameState state)
        {
            state.Timers = timers;
            state.GameStateManager = this;
            // Registering an existing name replaces the earlier state.
            states[name] = state;
        }

        public void ChangeTo(string name)
        {
            current = states[name];
            // Content is loaded on every switch, including a return to a state that was shown
            // before.
            current.LoadContent(content, dev);
        }

        public bool Update(float dt)
        {
            // Passes back whatever the current state's Update reports.
            return current.Update(dt);
        }

        public void Render(SpriteBatch sb, float dt)
        {
            current.Render(sb, dt);
        }
    }
}
