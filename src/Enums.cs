/*
 * Declares the state and mode enumerations that the game's menus, table, score display and lights
 * switch on.
 */
namespace Pinball360
{
    public enum FadeState { None, In, Out, Open, Close }

    public enum Menu { Main, Options, Instructions, None, Exit }

    public enum MenuState { Appear, Active, Disappear }
}

namespace Pinball360.Base
{
    public enum PinballTableState { StateIdle, StateInvite, StateQuit, StateNewGame, StateNewBall, StateBallOut, StatePlunger, StatePlay, StateGameOver }

    /// <summary>
    /// SetState treats Jackpot and ExtraBall as messages only and never stores them as the current
    /// state.
    /// </summary>
    public enum ScoreDisplayState { Invite, Join, Plunger, Playing, PlayingCrimeSpree, Tilt, Jackpot, ExtraBall, GameOverWait, GameOver }

    public enum TableLightState { On, Off, Flicker }

    public enum TableLightOscillator { Square, RampUp, RampDown, Sine, Sine2, Sine3, Sine6 }
}
