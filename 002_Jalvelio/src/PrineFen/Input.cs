using System;
using System.Linq;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Microsoft.Xna.Framework.Media;

namespace PrineFen
{
    /// <summary>
    /// Contains all the input commands wrapped into an easy-to-use class.
    /// Alter contents of this class to easily change the key/button mapping
    /// throughout the game.
    ///
    /// Basically, we map all user inputs to one of the game's
    /// commands. We do this because, obviously, we want the users to be able
    /// to submit various inputs and have them all do the same thing.
    /// </summary>
    class Input
    {
        /// <summary>
        /// One slot per gamepad, indexed as PlayerIndex 0 to 3.
        /// </summary>
        static GamePadState[] oldGamePadState = new GamePadState[4];
        static GamePadState[] newGamePadState = new GamePadState[4];
        static Dictionary<int, int>[] repeatCountersPad = new Dictionary<int, int>[4];
        static Dictionary<int, bool>[] repeatFlagsPad = new Dictionary<int, bool>[4];
        /// <summary>
        /// Time in milliseconds between repeats while a button is held.
        /// </summary>
        static int repeatPeriodPad = 150;
        /// <summary>
        /// Indexed by (int)Command, so the order of entries must match the Command values. A
        /// command is active if any button in its entry is.
        /// </summary>
        static List<List<Buttons>> buttons;
        static int[] rumbleTimer = new int[4];
        static int[] allEnumButtons;

        static Input()
        {
            allEnumButtons = Utils.GetEnumInts<Buttons>(typeof(Buttons));
            buttons = new List<List<Buttons>>() {
                // Up
                new List<Buttons>() {
                    // Each block of four directions runs Up, Left, Down, Right, so Rotate's step
                    // of one is a quarter turn anticlockwise.
                    Buttons.DPadUp, Buttons.LeftThumbstickUp
                },
                // Left
                new List<Buttons>() {
                    Buttons.DPadLeft, Buttons.LeftThumbstickLeft
                },
                // Down
                new List<Buttons>() {
                    Buttons.DPadDown, Buttons.LeftThumbstickDown
                },
                // Right
                new List<Buttons>() {
                    Buttons.DPadRight, Buttons.LeftThumbstickRight
                },

                // Directional pad only
                new List<Buttons>() {
                    Buttons.DPadUp
                },
                new List<Buttons>() {
                    Buttons.DPadLeft
                },
                new List<Buttons>() {
                    Buttons.DPadDown
                },
                new List<Buttons>() {
                    Buttons.DPadRight
                },

                // Left thumbstick only
                new List<Buttons>() {
                    Buttons.LeftThumbstickUp
                },
                new List<Buttons>() {
                    Buttons.LeftThumbstickLeft
                },
                new List<Buttons>() {
                    Buttons.LeftThumbstickDown
                },
                new List<Buttons>() {
                    Buttons.LeftThumbstickRight
                },

                // Face buttons
                new List<Buttons>() {
                    Buttons.A
                },
                new List<Buttons>() {
                    Buttons.B
                },
                new List<Buttons>() {
                    Buttons.X
                },
                new List<Buttons>() {
                    Buttons.Y
                },

                // Triggers
                new List<Buttons>() {
                    Buttons.LeftTrigger
                },
                new List<Buttons>() {
                    Buttons.RightTrigger
                },

                // Shoulders
                new List<Buttons>() {
                    Buttons.LeftShoulder
                },
                new List<Buttons>() {
                    Buttons.RightShoulder
                },

                // Right thumbstick
                new List<Buttons>() {
                    Buttons.RightThumbstickUp
                },
                new List<Buttons>() {
                    Buttons.RightThumbstickRight
                },
                new List<Buttons>() {
                    Buttons.RightThumbstickDown
                },
                new List<Buttons>() {
                    Buttons.RightThumbstickLeft
                },

                // Start
                new List<Buttons>() {
                    Buttons.Start
                }
            };
            // Every enum button gets an entry on every pad so the lookups in Update never miss.
            for (int i = 0; i < 4; i++)
            {
                repeatCountersPad[i] = new Dictionary<int, int>();
                repeatFlagsPad[i] = new Dictionary<int, bool>();
                foreach (int b in allEnumButtons)
                {
                    repeatCountersPad[i].Add(b, 0);
                    repeatFlagsPad[i].Add(b, false);
                }
            }
            for (int i = 0; i < 4; i++)
            {
                oldGamePadState[i] = new GamePadState();
                newGamePadState[i] = new GamePadState();
            }
        }

        /// <returns>Command rotated by 90 degrees anticlockwise each time it is
        /// incremented.</returns>
        public static Command Rotate(Command command, int rotation)
        {
            // Rotation stays inside the command's block of four. For example, command 6 with
            // rotation 3 gives (9 % 4) + 4 = 5. A negative sum has a negative remainder in C#,
            // which leaves the block.
            return (Command)((((int)command + rotation) % 4) + (4 * ((int)command / 4)));
        }

        /// <summary>
        /// Calls Repeat with default argument Index = -1, meaning any connected
        /// gamepad would activate the command.  Index is set to -1 instead of 0
        /// because Player 1 doesn't necessarily have to use game pad 1, and so
        /// we allow Repeat to be called for any active controller.
        /// </summary>
        public static bool Repeat(Command command)
        {
            return Repeat(command, -1, out _);
        }
        public static bool Repeat(Command command, int index)
        {
            return Repeat(command, index, out _);
        }
        public static bool Repeat(Command command, int index, out int activeIndex)
        {
            if (index == -1)
            {
                // Short-circuits on the lowest-numbered pad that matches. If none matches,
                // activeIndex ends as 3, the last one tried.
                return Repeat(command, 0, out activeIndex)
                    || Repeat(command, 1, out activeIndex)
                    || Repeat(command, 2, out activeIndex)
                    || Repeat(command, 3, out activeIndex);
            }

            activeIndex = index;
            bool repeat = false;
            foreach(Buttons button in buttons[(int)command])
            {
                repeat = repeat || repeatFlagsPad[index][(int)button];
            }

            // Counting Trigger too means the first press fires at once, and holding fires again
            // each period after that.
            return (Trigger(command, index) ? true : repeat);
        }

        /// <summary>
        /// Calls Trigger with default argument Index = -1, meaning any connected
        /// gamepad would activate the command.  Index is set to -1 instead of 0
        /// because Player 1 doesn't necessarily have to use game pad 1, and so
        /// we allow Trigger to be called for any active controller.
        /// </summary>
        public static bool Trigger(Command command)
        {
            return Trigger(command, -1, out _);
        }
        public static bool Trigger(Command command, int index)
        {
            return Trigger(command, index, out _);
        }
        public static bool Trigger(Command command, int index, out int activeIndex)
        {
            if (index == -1)
            {
                return Trigger(command, 0, out activeIndex)
                    || Trigger(command, 1, out activeIndex)
                    || Trigger(command, 2, out activeIndex)
                    || Trigger(command, 3, out activeIndex);
            }

            activeIndex = index;
            bool trigger = false;
            foreach (Buttons button in buttons[(int)command])
            {
                // Fires only on the Update where the button went from up to down.
                trigger = trigger
                    || (newGamePadState[index].IsButtonDown(button)
                        && !oldGamePadState[index].IsButtonDown(button));
            }

            return trigger;
        }

        /// <summary>
        /// Calls Pressed with default argument Index = -1, meaning any connected
        /// gamepad would activate the command.  Index is set to -1 instead of 0
        /// because Player 1 doesn't necessarily have to use game pad 1, and so
        /// we allow Pressed to be called for any active controller.
        /// </summary>
        public static bool Pressed(Command command)
        {
            return Pressed(command, -1, out _);
        }
        public static bool Pressed(Command command, int index)
        {
            return Pressed(command, index, out _);
        }
        public static bool Pressed(Command command, int index, out int activeIndex)
        {
            if (index == -1)
            {
                return Pressed(command, 0, out activeIndex)
                    || Pressed(command, 1, out activeIndex)
                    || Pressed(command, 2, out activeIndex)
                    || Pressed(command, 3, out activeIndex);
            }

            activeIndex = index;
            bool pressed = false;
            foreach (Buttons button in buttons[(int)command])
            {
                pressed = pressed || newGamePadState[index].IsButtonDown(button);
            }

            return pressed;
        }

        public static void Update(GameTime gameTime)
        {
            // A radial dead zone on the left stick, applied on top of the per-axis one, so slight
            // drift is not read as a direction.
            float deadZone = .35f;
            for (int i = 0; i < 4; i++)
            {
                // Moves data from new gamepad state to old one.
                oldGamePadState[i] = newGamePadState[i];

                // Read in new gamepad state.
                GamePadState state = GamePad.GetState((PlayerIndex)i, GamePadDeadZone.IndependentAxes);
                Vector2 leftThumbInDeadZone = state.ThumbSticks.Left;
                if (leftThumbInDeadZone.Length() <= deadZone)
                    leftThumbInDeadZone = Vector2.Zero;

                newGamePadState[i] = new GamePadState(
                    new GamePadThumbSticks(leftThumbInDeadZone, state.ThumbSticks.Right),
                    state.Triggers,
                    state.Buttons,
                    state.DPad);
            }

            // Truncated to whole milliseconds below; at 60 frames per second, 16.67 becomes 16.
            float ms = (float)gameTime.ElapsedGameTime.TotalMilliseconds;
            for (int i = 0; i < 4; i++)
            {
                foreach (int bi in allEnumButtons)
                {
                    repeatFlagsPad[i][bi] = false;
                    if (newGamePadState[i].IsButtonDown((Buttons)bi)
                        && oldGamePadState[i].IsButtonDown((Buttons)bi))
                    {
                        // Counting starts on the second frame of a hold, since the first frame has
                        // the button up in the old state. For example, at 16 ms per frame a
                        // counter of 144 becomes 160, which is over 150, so the flag is set and
                        // the counter wraps to 10.
                        if (repeatCountersPad[i][bi] + (int)ms > repeatPeriodPad)
                        {
                            repeatFlagsPad[i][bi] = true;
                        }
                        repeatCountersPad[i][bi] = (repeatCountersPad[i][bi] + (int)ms) % repeatPeriodPad;
                    }
                    // Releasing resets the counter, so each new hold waits a full period before
                    // repeating.
                    if (!newGamePadState[i].IsButtonDown((Buttons)bi))
                    {
                        repeatCountersPad[i][bi] = 0;
                    }
                }
            }

            for (int i = 0; i < 4; i++)
            {
                // turn off rumble after certain duration
                rumbleTimer[i] = (int)Math.Max(0f, rumbleTimer[i] - ms);
                if (rumbleTimer[i] == 0)
                {
                    RumbleOff(i);
                }
            }
        }

        /// <summary>
        /// Both motors at full strength until Update counts the duration down.
        /// </summary>
        public static void Rumble(int index, int milliseconds)
        {
            rumbleTimer[index] = milliseconds;
            GamePad.SetVibration((PlayerIndex)index, 1f, 1f);
        }

        public static void RumbleOff(int index)
        {
            GamePad.SetVibration((PlayerIndex)index, 0f, 0f);
        }
    }
}
