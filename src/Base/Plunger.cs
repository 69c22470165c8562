/*
 * Drives the ball launcher. Retract and Release record how far the plunger was pulled back. Each
 * Update lowers Retraction while it is held and springs it back to 1 once let go. If a ball is
 * waiting when it snaps home, one upward impulse with a small random sideways part is applied to
 * the pinball.
 */
using Microsoft.Xna.Framework;
using System;

namespace Pinball360.Base
{
    public class Plunger
    {
        private Pinball pinball;
        private PhysicalConstants physics;

        float launchForce;

        public float Retraction { get; set; }

        public Vector2 Position { get; set; }

        public bool IsRetracting { get; set; }

        public bool IsPinballWaiting { get; set; }

        public Plunger(Vector2 position, Pinball pinball, PhysicalConstants physics)
        {
            this.pinball = pinball;
            Position = position;
            this.physics = physics;

            Retraction = 1.0f;
            launchForce = 0.0f;
            IsPinballWaiting = true;
        }

        public void Update(float dt)
        {
            if (IsRetracting)
            {
                // A full pull from 1 to 0 takes about 0.83 s (1 / 1.2), while the return at 45 per
                // second takes about 22 ms.
                Retraction -= dt * 1.2f;
                if (Retraction < 0f)
                {
                    Retraction = 0f;
                }
            }
            else if (Retraction < 1.0f)
            {
                Retraction += dt * 45f;
                if (Retraction > 1.0f)
                {
                    Retraction = 1.0f;
                    if (IsPinballWaiting)
                    {
                        // Next() % 1001 gives 0 to 1000, so x falls in [-0.5, 0.5].
                        float x = (((float)(new System.Random()).Next() % 1001) / 1000.0f) - 0.5f;

                        Vector2 force = new Vector2(x, -GetForce());

                        launchForce = 0.0f;

                        pinball.ApplyImpulse(force);
                    }
                }
            }
        }

        private float GetForce()
        {
            return physics.PlungerForce * launchForce;
        }

        public void Retract()
        {
            IsRetracting = true;
        }

        public void Release(bool ballOnPlunger)
        {
            if (IsRetracting)
            {
                if (ballOnPlunger)
                {
                    // Releasing at Retraction 0.4 gives a launch force of 0.6 times PlungerForce.
                    launchForce = 1.0f - Retraction;
                }
                AudioService.PlaySound("Plunger", 1.0f - (Retraction * 0.5f));
            }
            IsRetracting = false;
        }
    }
}
