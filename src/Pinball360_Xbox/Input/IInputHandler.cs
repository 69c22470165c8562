/*
 * Declares the input queries for one player's controller. An implementation is tied to a pad
 * through PlayerIndex, advanced with Update(dt) and given vibration requests through Vibrate(freq,
 * time). Its queries cover flippers, plunger, peek, zoom, nudge and display controls, four Start
 * buttons, yes/no and quit prompts, and menu navigation. Most are booleans, but Nudge is a
 * Vector2, and IsQuitPressed and IsMenuStartPressed are integers.
 */
using Microsoft.Xna.Framework;

namespace Pinball360_Xbox.Input
{
    public interface IInputHandler
    {
        PlayerIndex PlayerIndex { get; set; }
        void Update(float dt);
        void Vibrate(float freq, float time);

        bool IsLeftFlipperPressed { get; }
        bool IsRightFlipperPressed { get; }
        bool IsLeftFlipperDown { get; }
        bool IsRightFlipperDown { get; }
        bool IsPlungerDown { get; }
        bool IsPeekDown { get; }
        bool IsChangeZoomPressed { get; }
        bool IsAnyChangeZoomPressed { get; }
        bool IsNudgePressed { get; }
        Vector2 Nudge { get; }
        bool IsSelectPressed { get; }
        bool IsDisplayDownDown { get; }
        bool IsDisplayUpDown { get; }
        bool IsAnyDisplayDownDown { get; }
        bool IsAnyDisplayUpDown { get; }
        bool IsAbortGamePressed { get; }
        int IsQuitPressed { get; }
        bool IsYesPressed { get; }
        bool IsNoPressed { get; }
        bool IsBackToMenuPressed { get; }
        bool IsStart1Down { get; }
        bool IsStart2Down { get; }
        bool IsStart3Down { get; }
        bool IsStart4Down { get; }
        bool IsStart1Pressed { get; }
        bool IsStart2Pressed { get; }
        bool IsStart3Pressed { get; }
        bool IsStart4Pressed { get; }

        bool IsMenuDownPressed { get; }
        bool IsMenuUpPressed { get; }
        bool IsMenuLeftPressed { get; }
        bool IsMenuRightPressed { get; }
        bool IsMenuRotatePressed { get; }
        int IsMenuStartPressed { get; }
        bool IsMenuBackPressed { get; }
        bool IsMenuSwitchScoreboardPressed { get; }
        bool IsMenuNextScoreboardPagePressed { get; }
    }
}
