/*
 * Turns the four Xbox gamepads into the game's named input queries and drives a fading controller
 * rumble. Update must run once per frame before any query: it copies each pad's state into the
 * previous-frame array, reads the new state and re-arms the per-pad stick latches. Button
 * "Pressed" queries compare the two snapshots, so a button counts once when it goes down, while
 * "Down" queries read only the current snapshot. Single-player queries use PlayerIndex, and "Any"
 * queries scan pads 0 to 3 and report the lowest index that matches.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Input;
using Pinball360_Xbox.Input;

namespace Pinball360_Xbox.Xbox
{
    public class XboxInputHandler : IInputHandler
    {

        public PlayerIndex PlayerIndex { get; set; }

        /// <summary>
        /// Indexed 0 to 3 for PlayerIndex One to Four. Both arrays start as default states, so
        /// nothing reads as pressed before the first Update.
        /// </summary>
        GamePadState[] gamePadState;
        GamePadState[] previousGamePadState;

        float vibrationTimeLeft;
        float vibrationFreq;
        float vibrationTime;
        /// <summary>
        /// Starts rumble at strength freq on both motors, and Update then scales it down linearly
        /// to zero over time seconds. With time 0 or less, Update never enters its decay block and
        /// the motors stay at freq.
        /// </summary>
        public void Vibrate(float freq, float time)
        {
            vibrationTimeLeft = time;
            vibrationFreq = freq;
            vibrationTime = time;
            GamePad.SetVibration(PlayerIndex, freq, freq);
        }

        public XboxInputHandler() : base()
        {
            // Single-player queries target the first pad until PlayerIndex is set.
            PlayerIndex = PlayerIndex.One;
            gamePadState = new GamePadState[4];
            previousGamePadState = new GamePadState[4];
            menuUpStick = new bool[4];
            menuDownStick = new bool[4];
            menuLeftStick = new bool[4];
            menuRightStick = new bool[4];
        }

        /// <summary>
        /// Returns the lowest pad index with a fresh press of button, or -1 when no pad has one.
        /// </summary>
        private int IsPressedAny(Buttons button)
        {
            for (int i = 0; i < 4; i++)
                if (IsPressed(button, i))
                    return i;
            return -1;
        }

        private bool IsPressed(Buttons button, int index)
        {
            return gamePadState[index].IsButtonDown(button) && previousGamePadState[index].IsButtonUp(button);
        }

        private bool IsPressed(Buttons button)
        {
            return IsPressed(button, (int)PlayerIndex);
        }

        private int IsDownAny(Buttons button)
        {
            for (int i = 0; i < 4; i++)
                if (IsDown(button, i))
                    return i;
            return -1;
        }

        private bool IsDown(Buttons button, int index)
        {
            return gamePadState[index].IsButtonDown(button);
        }

        private bool IsDown(Buttons button)
        {
            return IsDown(button, (int)PlayerIndex);
        }

        /// <summary>
        /// Stick hysteresis: a push counts at 0.8 of full deflection, and the same direction counts
        /// again only after the stick returns to within 0.1 of centre.
        /// </summary>
        const float MenuStickRegister = 0.8f;
        const float MenuStickReset = 0.1f;
        bool[] menuUpStick, menuDownStick, menuLeftStick, menuRightStick;

        public bool IsLeftFlipperPressed
        {
            get
            {
                // Only the trigger reports a press edge here, while IsLeftFlipperDown also accepts
                // the shoulder button.
                return IsPressed(Buttons.LeftTrigger);
            }
        }

        public bool IsRightFlipperPressed
        {
            get
            {
                return IsPressed(Buttons.RightTrigger);
            }
        }

        public bool IsMenuDownPressed
        {
            get
            {
                if ((IsPressedAny(Buttons.DPadDown) != -1) || (IsPressedAny(Buttons.LeftThumbstickDown) != -1))
                    return true;
                else
                    return false;
            }
        }

        public bool IsMenuUpPressed
        {
            get
            {
                if ((IsPressedAny(Buttons.DPadUp) != -1) || (IsPressedAny(Buttons.LeftThumbstickUp) != -1))
                    return true;
                else
                    return false;
            }
        }

        public bool IsMenuRotatePressed
        {
            get
            {
                return IsPressedAny(Buttons.A) != -1;
            }
        }

        public bool IsMenuLeftPressed
        {
            get
            {
                // Reading this consumes the latch of the first pad found past the threshold. A
                // second read during the same push returns false until Update re-arms the latch
                // after the stick recentres.
                if (IsPressedAny(Buttons.DPadLeft) != -1)
                    return true;
                for (int i = 0; i < 4; i++)
                    if ((gamePadState[i].ThumbSticks.Left.X <= -MenuStickRegister) && menuLeftStick[i])
                    {
                        menuLeftStick[i] = false;
                        return true;
                    }
                return false;
            }
        }

        public bool IsMenuRightPressed
        {
            get
            {
                if (IsPressedAny(Buttons.DPadRight) != -1)
                    return true;
                for (int i = 0; i < 4; i++)
                    if ((gamePadState[i].ThumbSticks.Left.X >= MenuStickRegister) && menuRightStick[i])
                    {
                        menuRightStick[i] = false;
                        return true;
                    }
                return false;
            }
        }

        public int IsMenuStartPressed
        {
            get
            {
                int first = IsPressedAny(Buttons.Start);
                if (first != -1)
                    return first;
                // Start is checked before A, so if any pad pressed Start, its index is returned.
                // For example, pad 2 pressing A and pad 3 pressing Start in one frame returns 3.
                int second = IsPressedAny(Buttons.A);
                if (second != -1)
                    return second;
                return -1;
            }
        }

        public void Update(float dt)
        {
            if (vibrationTimeLeft > 0)
            {
                vibrationTimeLeft -= dt;
                if (vibrationTimeLeft < 0)
                    vibrationTimeLeft = 0;
                // Strength falls linearly with the remaining time. With freq 1 over 0.5 s,
                // strength is 0.5 after 0.25 s, and the call made when the time reaches 0 sets
                // both motors to zero.
                float f = vibrationFreq * (vibrationTimeLeft / vibrationTime);
                GamePad.SetVibration(PlayerIndex, f, f);
            }

            for (int i = 0; i < 4; i++)
            {
                // Shifting before reading is what lets IsPressed see the previous frame. Every
                // query made between two Updates sees the same edge.
                previousGamePadState[i] = gamePadState[i];
                gamePadState[i] = GamePad.GetState((PlayerIndex)i);
                if (!menuDownStick[i])
                    if (gamePadState[i].ThumbSticks.Left.Y >= -MenuStickReset)
                        menuDownStick[i] = true;
                if (!menuUpStick[i])
                    if (gamePadState[i].ThumbSticks.Left.Y <= MenuStickReset)
                        menuUpStick[i] = true;
                // Re-arms the left latch once the stick is near centre or pushed right, that is,
                // when X is at least -0.1. IsMenuLeftPressed is what clears it.
                if (!menuLeftStick[i])
                    if (gamePadState[i].ThumbSticks.Left.X >= -MenuStickReset)
                        menuLeftStick[i] = true;
                if (!menuRightStick[i])
                    if (gamePadState[i].ThumbSticks.Left.X <= MenuStickReset)
                        menuRightStick[i] = true;
            }
        }


        public bool IsLeftFlipperDown
        {
            get
            {
                return IsDown(Buttons.LeftTrigger) || IsDown(Buttons.LeftShoulder);
            }
        }

        public bool IsRightFlipperDown
        {
            get
            {
                return IsDown(Buttons.RightTrigger) || IsDown(Buttons.RightShoulder);
            }
        }

        public bool IsPlungerDown
        {
            get
            {
                return IsDown(Buttons.A);
            }
        }

        public bool IsPeekDown
        {
            get
            {
                return IsDown(Buttons.X);
            }
        }
        public bool IsChangeZoomPressed
        {
            get
            {
                // Checks Y on the active pad only, while IsAnyChangeZoomPressed accepts Y from any
                // pad.
                return IsPressed(Buttons.Y);
            }
        }

        public bool IsAnyChangeZoomPressed
        {
            get
            {
                return IsPressedAny(Buttons.Y) != -1;
            }
        }

        public bool IsPlungerPressed
        {
            get
            {
                return IsPressed(Buttons.A);
            }
        }

        public bool IsNudgePressed
        {
            get
            {
                return IsPressed(Buttons.B);
            }
        }
        public Vector2 Nudge
        {
            get
            {
                // Returns the raw left stick of the active pad, each axis in -1 to 1, from the
                // current snapshot.
                return gamePadState[(int)PlayerIndex].ThumbSticks.Left;
            }
        }

        public bool IsBulletModePressed
        {
            get
            {
                return false;
            }
        }


        /// <summary>
        /// Index 1 or 2 tests whether the left or right shoulder is held on the active pad, and any
        /// other index returns false.
        /// </summary>
        public bool IsCheatPressed(int cheatIndex)
        {
            if (cheatIndex == 1)
            {
                return IsDown(Buttons.LeftShoulder);
            }
            else if (cheatIndex == 2)
            {
                return IsDown(Buttons.RightShoulder);
            }
            else
                return false;
        }

        public bool IsDisplayDownDown
        {
            get
            {
                return IsDown(Buttons.DPadDown);
            }
        }

        public bool IsDisplayUpDown
        {
            get
            {
                return IsDown(Buttons.DPadUp);
            }
        }

        public bool IsAnyDisplayDownDown
        {
            get
            {
                return IsDownAny(Buttons.DPadDown) != -1;
            }
        }

        public bool IsAnyDisplayUpDown
        {
            get
            {
                return IsDownAny(Buttons.DPadUp) != -1;
            }
        }

        public bool IsAbortGamePressed
        {
            get
            {
                // Checks Back or Start on the active pad only; IsQuitPressed instead checks Back
                // on every pad and returns that pad's index.
                return IsPressed(Buttons.Back) || IsPressed(Buttons.Start);
            }
        }

        public int IsQuitPressed
        {
            get
            {
                return IsPressedAny(Buttons.Back);
            }
        }

        public bool IsYesPressed
        {
            get
            {
                return IsPressed(Buttons.A);
            }
        }

        public bool IsNoPressed
        {
            get
            {
                return IsPressed(Buttons.B);
            }
        }

        public bool IsBackToMenuPressed
        {
            get
            {
                return IsPressed(Buttons.X);
            }
        }

        public bool IsStart1Down
        {
            get
            {
                // These four properties read pads 0 to 3 directly and ignore PlayerIndex.
                return IsDown(Buttons.Start, 0);
            }
        }
        public bool IsStart2Down
        {
            get
            {
                return IsDown(Buttons.Start, 1);
            }
        }
        public bool IsStart3Down
        {
            get
            {
                return IsDown(Buttons.Start, 2);
            }
        }
        public bool IsStart4Down
        {
            get
            {
                return IsDown(Buttons.Start, 3);
            }
        }

        public bool IsStart1Pressed
        {
            get
            {
                return IsPressed(Buttons.Start, 0);
            }
        }
        public bool IsStart2Pressed
        {
            get
            {
                return IsPressed(Buttons.Start, 1);
            }
        }
        public bool IsStart3Pressed
        {
            get
            {
                return IsPressed(Buttons.Start, 2);
            }
        }
        public bool IsStart4Pressed
        {
            get
            {
                return IsPressed(Buttons.Start, 3);
            }
        }

        public bool IsMenuSwitchScoreboardPressed
        {
            get
            {
                return IsPressedAny(Buttons.X) != -1;
            }
        }

        public bool IsMenuNextScoreboardPagePressed
        {
            get
            {
                return IsPressedAny(Buttons.Y) != -1;
            }
        }

        public bool IsMenuBackPressed
        {
            get
            {
                return IsPressedAny(Buttons.B) != -1;
            }
        }

        public bool IsPhysics1Pressed
        {
            get
            {
                // The four physics queries map d-pad left, up, right and down on the active pad to
                // the numbers 1 to 4.
                return IsPressed(Buttons.DPadLeft);
            }
        }
        public bool IsPhysics2Pressed
        {
            get
            {
                return IsPressed(Buttons.DPadUp);
            }
        }
        public bool IsPhysics3Pressed
        {
            get
            {
                return IsPressed(Buttons.DPadRight);
            }
        }
        public bool IsPhysics4Pressed
        {
            get
            {
                return IsPressed(Buttons.DPadDown);
            }
        }

        public bool IsSelectPressed
        {
            get
            {
                // RightStick is the click of the right thumbstick on the active pad.
                return IsPressed(Buttons.RightStick);
            }
        }
    }
}
