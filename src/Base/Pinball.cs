using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Graphics;

using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Factories;

namespace Pinball360.Base
{
    /// <summary>
    /// The ball: a dynamic circle of mass 0.1 that meets only the table's shapes on its layer.
    /// </summary>
    public class Pinball
    {
        private const float Radius = 0.38f;

        private Body body;
        private Fixture fixture;
        private int layer;
        private Vector2 trailStart;
        private bool jump;

        public Pinball(World world, PhysicalConstants physics)
        {
            body = BodyFactory.CreateBody(world);
            body.BodyType = BodyType.Dynamic;
            // The density is mass over area, so the circle always weighs 0.1 whatever its radius.
            fixture = body.CreateFixture(new CircleShape(Radius, 0.1f / (MathHelper.Pi * Radius * Radius)));
            fixture.UserData = this;
        }

        public Vector2 Position
        {
            get { return body.Position; }
            // Moving the ball also moves the trail start, so the motion blur draws no streak from
            // the old spot.
            set { body.Position = trailStart = value; }
        }

        /// <summary>Speed in table units a second.</summary>
        public float Velocity
        {
            get { return body.LinearVelocity.Length(); }
        }

        public bool HasContact { get; set; }

        /// <summary>While either is set the ball is held where it is.</summary>
        public bool Frozen1 { get; set; }
        public bool Frozen2 { get; set; }

        public int Layer
        {
            get { return layer; }
            set
            {
                layer = value;
                // Table fixtures use group 1 + their layer and the contact filter needs equal
                // groups, so the ball only meets shapes on its own layer.
                fixture.CollisionGroup = (short)(1 + value);
            }
        }

        public void Stop()
        {
            body.LinearVelocity = Vector2.Zero;
        }

        public void ApplyImpulse(Vector2 impulse)
        {
            body.ApplyLinearImpulse(impulse);
        }

        /// <summary>The table is bumped in direction; the ball lags behind.</summary>
        public void Nudge(Vector2 direction)
        {
            // The impulse is opposite to the bump and half its size.
            body.ApplyLinearImpulse(direction * -0.5f);
        }

        /// <summary>Kicks the ball up at the next Update, once it has bounced off what it touched.</summary>
        public void Jump()
        {
            jump = true;
        }

        public void Update(float dt)
        {
            trailStart = body.Position;
            // -18 is upward because y grows downward; the sideways speed is kept.
            if (jump) body.LinearVelocity = new Vector2(body.LinearVelocity.X, -18f);
            jump = false;
            // While frozen, gravity is off and the speed is zeroed on every update, so the ball
            // stays put.
            body.IgnoreGravity = Frozen1 || Frozen2;
            if (body.IgnoreGravity) Stop();
        }

        /// <summary>Draw i of 50 along the path covered since the last Update (motion blur).</summary>
        public void Render(SpriteBatch sb, Texture2D tex, int i, float scrollPosition, bool shadow)
        {
            // i = 0 draws at the trail start and i = 49 at the current position; fifty draws at
            // alpha 0.1 build up the ball.
            var p = Vector2.Lerp(trailStart, body.Position, i / 49f);
            if (shadow) p += new Vector2(0.1f, 0.25f);
            // At full scale a table unit is 60 pixels; zoom 0 draws at 2/3, zoom 1 at 1/2 and zoom
            // 2 at 1/3, with 160 or 320 pixels of left margin, as ProjectVector does.
            float s = PinballGame.FullHD ? 1f : Settings.ZoomOut == 0 ? 2f / 3f : 1f / (1 + Settings.ZoomOut);
            var v = new Vector2((PinballGame.FullHD ? 0 : 160 * Settings.ZoomOut) + p.X * 60f * s, ((p.Y + scrollPosition - 4.8f) * 60f - 135f) * s);
            sb.Draw(tex, v, null, new Color(1f, 1f, 1f, 0.1f), 0f, new Vector2(tex.Width, tex.Height) / 2f, s, SpriteEffects.None, 0f);
        }
    }
}
