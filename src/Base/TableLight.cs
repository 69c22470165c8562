/*
 * Models a table lamp whose brightness is recomputed each frame. Set picks a state, and optionally
 * an oscillator, a period and a starting phase. Update advances CurrentTime, wraps it into the
 * period and turns it into an Intensity between 0 and 1. LightState snapshots a lamp's state and
 * period, and ShapeInfo pairs an id with a layer.
 */
using System;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

namespace Pinball360.Base
{
    /// <summary>
    /// Copies only State and FlickerPeriod from a light; the oscillator, timing and geometry are
    /// not captured.
    /// </summary>
    public struct LightState
    {
        public TableLightState State;

        public float FlickerPeriod;

        public LightState(TableLight light)
        {
            this.State = light.State;
            this.FlickerPeriod = light.FlickerPeriod;
        }
    }

    public class TableLight
    {
        private TableLightState state;

        public int Id { get; set; }

        public TableLightState State
        {
            get { return state; }
            set
            {
                state = value;
            }
        }
        public float FlickerPeriod { get; set; }

        public float Intensity { get; private set; }

        public TableLightOscillator Oscillator { get; set; }

        public Vector2 Position { get; set; }
        public int X { get; set; }
        public int Y { get; set; }
        public int Width { get; private set; }
        public int Height { get; private set; }

        public Rectangle SourceRect { get; private set; }

        public float PulseWidth { get; set; }

        public Vector2 Correction { get; set; }

        public float CurrentTime { get; set; }

        public TableLight(TableLight rhs)
        {
            this.Correction = rhs.Correction;
            this.Id = rhs.Id;
            this.state = rhs.State;
            this.FlickerPeriod = rhs.FlickerPeriod;
            this.Intensity = rhs.Intensity;
            this.Oscillator = rhs.Oscillator;
            this.Position = rhs.Position;
            this.X = rhs.X;
            this.Y = rhs.Y;
            this.Width = rhs.Width;
            this.Height = rhs.Height;
            this.SourceRect = rhs.SourceRect;
            this.PulseWidth = rhs.PulseWidth;
            this.CurrentTime = rhs.CurrentTime;
        }

        public TableLight(int id, int x, int y, int w, int h)
        {
            Correction = Vector2.Zero;
            Id = id;
            // Position is the coordinate divided by 32, so x = 64 gives 2.0; the source rectangle
            // uses the same x and y.
            Position = new Vector2(x * 0.03125f, y * 0.03125f);
            SourceRect = new Rectangle(x, y, w, h);
            X = x;
            Y = y;
            Width = w;
            Height = h;
            PulseWidth = 1.0f;
        }

        public TableLight(int id, int x, int y, int sx, int sy, int w, int h)
        {
            Correction = Vector2.Zero;
            Id = id;
            // Position is the coordinate divided by 60, so x = 120 gives 2.0, and the sprite comes
            // from the separate (sx, sy) source rectangle.
            Position = new Vector2(x * 0.016666668f, y * 0.016666668f);
            X = x;
            Y = y;
            SourceRect = new Rectangle(sx, sy, w, h);
            // SourceRect is built before this scaling, so outside full HD it keeps the full-size
            // source. Width and Height shrink to two thirds (w = 30 becomes 20), and the position
            // moves 1/60 to the right.
            if (!PinballGame.FullHD)
            {
                Position = new Vector2(Position.X + 0.016666668f, Position.Y);
                w = (int)(w * 2.0 / 3.0);
                h = (int)(h * 2.0 / 3.0);
            }
            Width = w;
            Height = h;
            PulseWidth = 1.0f;
        }

        public void Update(float dt)
        {
            CurrentTime += dt;
            // Wrapping keeps CurrentTime at most FlickerPeriod for the oscillators below; with no
            // positive period it just keeps growing.
            if (FlickerPeriod > 0)
            {
                while (CurrentTime > FlickerPeriod)
                {
                    CurrentTime -= FlickerPeriod;
                }
            }
            if (State == TableLightState.On)
            {
                Intensity = 1.0f;
            }
            else if (State == TableLightState.Off)
            {
                Intensity = 0.0f;
            }
            else
            {
                switch (Oscillator)
                {
                    case TableLightOscillator.Square:
                        // Square is on for the first FlickerPeriod * PulseWidth / 2 of each
                        // period: period 1 and pulse width 1 give 0.5 s on and 0.5 s off.
                        Intensity = CurrentTime < (FlickerPeriod * PulseWidth * 0.5f) ? 1.0f : 0.0f;
                        break;
                    case TableLightOscillator.RampUp:
                        // The ramps scale linearly with the phase and PulseWidth: at t = 0.25 with
                        // period 1 and pulse width 1 this is 0.25, and RampDown gives 0.75.
                        Intensity = CurrentTime / FlickerPeriod * PulseWidth;
                        break;
                    case TableLightOscillator.RampDown:
                        Intensity = 1.0f - (CurrentTime / FlickerPeriod * PulseWidth);
                        break;
                    case TableLightOscillator.Sine:
                        // This is half a sine wave per period, peaking at mid-period. The variants
                        // below raise it to the 4th, 10th and 30th power to narrow the peak: at a
                        // quarter period sine is about 0.71, giving 0.25, 0.03 and almost 0.
                        Intensity = (float)Math.Sin((CurrentTime / FlickerPeriod) * Math.PI);
                        break;
                    case TableLightOscillator.Sine2:
                        Intensity = (float)Math.Sin((CurrentTime / FlickerPeriod) * Math.PI);
                        Intensity *= Intensity;
                        Intensity *= Intensity;
                        break;
                    case TableLightOscillator.Sine3:
                        Intensity = (float)Math.Sin((CurrentTime / FlickerPeriod) * Math.PI);
                        Intensity = (float)Math.Pow(Intensity, 10);
                        break;
                    case TableLightOscillator.Sine6:
                        Intensity = (float)Math.Sin((CurrentTime / FlickerPeriod) * Math.PI);
                        Intensity = (float)Math.Pow(Intensity, 30);
                        break;
                    default:
                        Intensity = 0.0f;
                        break;
                }
                // Clamping bounds ramps whose PulseWidth pushes them above 1 or below 0.
                if (Intensity > 1.0f)
                {
                    Intensity = 1.0f;
                }
                else if (Intensity < 0.0f)
                {
                    Intensity = 0.0f;
                }
            }
        }

        public void Set(TableLightState state)
        {
            State = state;
            // Restarting the phase at 0 makes a change of state begin a fresh cycle.
            CurrentTime = 0;
        }

        public void Set(TableLightState state, float flickerPeriod)
        {
            Set(state, flickerPeriod, 0.0f);
        }

        public void Set(TableLightState state, float flickerPeriod, float t)
        {
            // Calling Set(state) first lets t override its reset to zero, so a light can start
            // partway through a cycle.
            Set(state);
            FlickerPeriod = flickerPeriod;
            CurrentTime = t;
        }

        public void Set(TableLightState state, TableLightOscillator oscillator, float flickerPeriod, float t)
        {
            Set(state);
            Oscillator = oscillator;
            FlickerPeriod = flickerPeriod;
            CurrentTime = t;
        }
    }

    public class ShapeInfo
    {
        public int Id
        {
            get;
            set;
        }
        public int Layer
        {
            get;
            set;
        }

        public ShapeInfo(int id, int layer)
        {
            Id = id;
            Layer = layer;
        }
    }
}
