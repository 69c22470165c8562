using Microsoft.Xna.Framework.Input;
using Xunit;

namespace Pinball360.Tests
{
    public class GameTests
    {
        [Fact]
        public void IntroPlaysFiveSecondsThenMenuThenTheMenuStartsTheTable()
        {
            using (var game = new TestGame())
            {
                Assert.IsType<GameState_Intro>(game.State);
                game.Run(4.5f);
                Assert.IsType<GameState_Intro>(game.State);
                game.Run(1.5f);
                Assert.IsType<GameState_Menu>(game.State);

                game.Run(1.5f);
                game.Press(1, Buttons.A);
                game.Run(1f);
                Assert.IsType<GameState_Game>(game.State);
            }
        }
    }
}
