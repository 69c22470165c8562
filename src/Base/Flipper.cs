/*
 * Builds a kinematic flipper body and, on each Update, sets its angular velocity toward the raised
 * or the resting angle. The constructor picks the side from the pivot's x and mirrors the shape
 * and the rest angle through Side. Fire and Release only set a flag that the next Update reads.
 * The physics constants are read on every Update, so a change to the swing angle or torque takes
 * effect at once.
 */
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Content;

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace Pinball360.Base
{
    /// <summary>
    /// A flipper: a kinematic tapered bar on layer 0 turning about its pivot. Rotation is the bar's angle
    /// (radians, clockwise on screen) from pointing right (left flipper) or left (right flipper).
    /// </summary>
    public class Flipper
    {
        public const float RestAngle = 0.38f;

        private Body body;
        private PhysicalConstants physics;
        private bool fired;

        public Flipper(World world, Vector2 pivot, PhysicalConstants physics, float length, float baseRadius, float tipRadius)
        {
            this.physics = physics;
            // A pivot left of x 16, the middle of the 32-wide table, makes a left flipper.
            IsLeft = pivot.X < 16f;
            body = BodyFactory.CreateBody(world);
            body.BodyType = BodyType.Kinematic;
            body.Position = pivot;
            body.Rotation = Side * RestAngle;

            // The tip centre sits on the bar's axis, mirrored for a right flipper, so the tip
            // circle's far edge lies exactly length from the pivot.
            float tip = Side * (length - tipRadius);
            var bar = new Vertices();
            bar.Add(new Vector2(0f, -baseRadius));
            bar.Add(new Vector2(tip, -tipRadius));
            bar.Add(new Vector2(tip, tipRadius));
            bar.Add(new Vector2(0f, baseRadius));
            var tipCircle = new CircleShape(tipRadius, 0f);
            tipCircle.Position = new Vector2(tip, 0f);
            // The base circle, the tip circle and the tapered quad between them form the rounded
            // bar; density 0 is enough because a kinematic body needs no mass.
            foreach (var shape in new Shape[] { new CircleShape(baseRadius, 0f), tipCircle, new PolygonShape(bar, 0f) })
            {
                var f = body.CreateFixture(shape);
                f.Restitution = 0.4f;
                // Group 1 is the group the ball takes on layer 0, since the ball sets 1 + layer.
                f.CollisionGroup = 1;
                f.UserData = this;
            }
        }

        public bool IsLeft { get; private set; }

        public Vector2 Position
        {
            get { return body.Position; }
        }

        public float Rotation
        {
            get { return body.Rotation; }
        }

        private float Side
        {
            get { return IsLeft ? 1f : -1f; }
        }

        public void LoadContent(ContentManager content, string folder)
        {
        }

        public void Fire()
        {
            fired = true;
        }

        public void Release()
        {
            fired = false;
        }

        /// <summary>Sets the turn for the next 1/60 s; 500 torque turns it a radian a second.</summary>
        public void Update()
        {
            // With FlipperMaxAngle 50°, up = 0.38 − 0.873 = −0.493 rad, and the mirrored angle a
            // is held between up and RestAngle.
            float up = RestAngle - MathHelper.ToRadians(physics.FlipperMaxAngle);
            float a = MathHelper.Clamp(Side * body.Rotation, up, RestAngle);
            float speed = (IsLeft ? physics.LeftFlipperTorque : physics.RightFlipperTorque) / 500f;
            body.Rotation = Side * a;
            // The gap to the target times 60 is the speed that closes it in one step, capped by
            // the torque speed. Fired from rest, (−0.493 − 0.38) × 60 = −52 is clamped to −15
            // rad/s at torque 7500, so the swing takes about four frames and ends on the limit.
            body.AngularVelocity = Side * MathHelper.Clamp(((fired ? up : RestAngle) - a) * 60f, -speed, speed);
        }
    }
}
