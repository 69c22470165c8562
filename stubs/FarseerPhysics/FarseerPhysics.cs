// Stand-in for Farseer Physics 3, which no package registry serves: written from this program's calls.
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using FarseerPhysics.Collision.Shapes;
using FarseerPhysics.Common;
using FarseerPhysics.Dynamics;
using FarseerPhysics.Dynamics.Contacts;

namespace FarseerPhysics
{
    public static class Settings
    {
        /// <summary>
        /// Neither iteration count is read by this stub's World.Step, which pushes bodies apart
        /// directly, whereas Farseer's solver uses them to set how many velocity and position
        /// passes each step makes.
        /// </summary>
        public static int PositionIterations = 3;
        public static int VelocityIterations = 8;
    }

    [Flags]
    public enum DebugViewFlags
    {
        Shape = 1
    }

    public abstract class DebugView
    {
        /// <summary>
        /// The world argument is ignored here, unlike Farseer's DebugView, which keeps it.
        /// </summary>
        protected DebugView(World world)
        {
        }

        public DebugViewFlags Flags { get; set; }

        public abstract void DrawTransform(ref Transform transform);
        public abstract void DrawPolygon(Vector2[] vertices, int count, float red, float green, float blue);
        public abstract void DrawSolidPolygon(Vector2[] vertices, int count, float red, float green, float blue);
        public abstract void DrawCircle(Vector2 center, float radius, float red, float green, float blue);
        public abstract void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, float red, float green, float blue);
        public abstract void DrawSegment(Vector2 start, Vector2 end, float red, float green, float blue);
    }
}

namespace FarseerPhysics.Common
{
    public class Vertices : List<Vector2>
    {
    }

    /// <summary>
    /// Empty in this stub, unlike Farseer's Transform, which holds a position and a rotation.
    /// </summary>
    public struct Transform
    {
    }
}

namespace FarseerPhysics.Collision
{
    public enum PointState
    {
        Null,
        Add,
        Persist,
        Remove
    }
}

namespace FarseerPhysics.Collision.Shapes
{
    public abstract class Shape
    {
        internal float Area, Reach;

        protected Shape(float density)
        {
            Density = density;
        }

        public float Density { get; set; }
    }

    public class CircleShape : Shape
    {
        public CircleShape(float radius, float density)
            : base(density)
        {
            Radius = radius;
            Area = MathHelper.Pi * radius * radius;
        }

        public float Radius { get; private set; }

        public Vector2 Position
        {
            get { return position; }
            set
            {
                position = value;
                Reach = value.Length() + Radius;
            }
        }
        private Vector2 position;
    }

    /// <summary>A convex polygon; its vertices are kept counter-clockwise (in x right, y up terms).</summary>
    public class PolygonShape : Shape
    {
        internal Vector2[] Normals;

        public PolygonShape(Vertices vertices, float density)
            : base(density)
        {
            Vertices = new Vertices();
            Vertices.AddRange(vertices);
            for (int i = 0; i < vertices.Count; i++)
            {
                Area += Cross(vertices[i], vertices[(i + 1) % vertices.Count]) / 2f;
                Reach = Math.Max(Reach, vertices[i].Length());
            }
            if (Area < 0f)
            {
                Vertices.Reverse();
                Area = -Area;
            }
            Normals = new Vector2[Vertices.Count];
            for (int i = 0; i < Normals.Length; i++)
            {
                var e = Vertices[(i + 1) % Normals.Length] - Vertices[i];
                Normals[i] = Vector2.Normalize(new Vector2(e.Y, -e.X));
            }
        }

        public Vertices Vertices { get; private set; }

        internal static float Cross(Vector2 a, Vector2 b)
        {
            return a.X * b.Y - a.Y * b.X;
        }
    }
}

namespace FarseerPhysics.Dynamics.Contacts
{
    public class Contact
    {
        internal bool Enabled;

        internal Contact(Fixture a, Fixture b)
        {
            FixtureA = a;
            FixtureB = b;
        }

        public Fixture FixtureA { get; private set; }
        public Fixture FixtureB { get; private set; }
    }
}

namespace FarseerPhysics.Dynamics
{
    public delegate bool CollisionFilterDelegate(Fixture fixtureA, Fixture fixtureB);
    public delegate bool BeginContactDelegate(Contact contact);

    public enum BodyType
    {
        Static,
        Kinematic,
        Dynamic
    }

    public class ContactManager
    {
        public CollisionFilterDelegate ContactFilter;
        public BeginContactDelegate BeginContact;
    }

    /// <summary>
    /// Moves dynamic circles under gravity and pushes them out of every other body's fixtures,
    /// in substeps short enough that no body moves more than MaxMove at once.
    /// </summary>
    public class World
    {
        /// <summary>
        /// Friction is one fixed coefficient for every contact here, while Farseer mixes a friction
        /// value set on each fixture.
        /// </summary>
        const float MaxMove = 0.1f, Slop = 0.01f, RestitutionThreshold = 1f, Friction = 0.05f;

        private Vector2 gravity;
        private List<Body> bodies = new List<Body>();

        public World(Vector2 gravity)
        {
            this.gravity = gravity;
            ContactManager = new ContactManager();
            ContactList = new List<Contact>();
        }

        public ContactManager ContactManager { get; private set; }

        /// <summary>The contacts touching now.</summary>
        public List<Contact> ContactList { get; private set; }

        internal void Add(Body body)
        {
            bodies.Add(body);
        }

        public void Step(float dt)
        {
            if (dt <= 0f) return;
            float speed = 0f;
            foreach (var b in bodies)
            {
                if (b.BodyType != BodyType.Static) speed = Math.Max(speed, b.LinearVelocity.Length() + Math.Abs(b.AngularVelocity) * b.Reach);
            }
            int n = (int)MathHelper.Clamp((float)Math.Ceiling((speed + gravity.Length() * dt) * dt / MaxMove), 1f, 200f);
            float h = dt / n;
            for (int i = 0; i < n; i++)
            {
                foreach (var b in bodies)
                {
                    if (b.BodyType == BodyType.Dynamic && !b.IgnoreGravity) b.LinearVelocity += gravity * h;
                    if (b.BodyType != BodyType.Static)
                    {
                        b.Position += b.LinearVelocity * h;
                        b.Rotation += b.AngularVelocity * h;
                    }
                    b.Sync();
                }
                foreach (var b in bodies)
                {
                    if (b.BodyType != BodyType.Dynamic) continue;
                    foreach (var o in bodies)
                    {
                        // Dynamic bodies are tested only against static and kinematic ones, so two
                        // dynamic bodies pass through each other here, unlike Farseer, which
                        // collides them.
                        if (o.BodyType == BodyType.Dynamic) continue;
                        foreach (var fa in b.Fixtures)
                        {
                            foreach (var fb in o.Fixtures) Touch(fa, fb);
                        }
                    }
                }
            }
        }

        private void Touch(Fixture fa, Fixture fb)
        {
            var normal = Vector2.Zero;
            float depth = 0f;
            bool touching = fa.Min.X <= fb.Max.X + Slop && fb.Min.X <= fa.Max.X + Slop && fa.Min.Y <= fb.Max.Y + Slop && fb.Min.Y <= fa.Max.Y + Slop;
            touching = touching && Filter(fa, fb) && Collide(fa, fb, out normal, out depth);
            Contact c = null;
            foreach (var x in ContactList)
            {
                if (x.FixtureA == fa && x.FixtureB == fb) c = x;
            }
            if (!touching)
            {
                if (c != null) ContactList.Remove(c);
                return;
            }
            if (c == null)
            {
                c = new Contact(fa, fb);
                ContactList.Add(c);
                c.Enabled = true;
                if (ContactManager.BeginContact != null)
                {
                    foreach (BeginContactDelegate d in ContactManager.BeginContact.GetInvocationList()) c.Enabled &= d(c);
                }
                // A handler may have moved the body or changed its layer.
                if (!Filter(fa, fb) || !Collide(fa, fb, out normal, out depth)) return;
            }
            if (!c.Enabled || fa.IsSensor || fb.IsSensor || depth <= 0f) return;

            var a = fa.Body;
            var o = fb.Body;
            a.Position += normal * depth;
            a.Sync();
            var r = fa.Center - normal * fa.Radius - o.Position;
            var v = a.LinearVelocity - o.LinearVelocity - o.AngularVelocity * new Vector2(-r.Y, r.X);
            float vn = Vector2.Dot(v, normal);
            if (vn >= 0f) return;
            float j = (vn < -RestitutionThreshold ? 1f + Math.Max(fa.Restitution, fb.Restitution) : 1f) * -vn;
            var vt = v - vn * normal;
            float t = vt.Length();
            // Only the linear velocity changes, so unlike Farseer a contact here never applies
            // torque and a body never gains spin from a hit.
            a.LinearVelocity += j * normal - (t > 0f ? vt * (Math.Min(t, Friction * j) / t) : Vector2.Zero);
        }

        private bool Filter(Fixture a, Fixture b)
        {
            if (ContactManager.ContactFilter == null) return true;
            foreach (CollisionFilterDelegate d in ContactManager.ContactFilter.GetInvocationList())
            {
                if (!d(a, b)) return false;
            }
            return true;
        }

        /// <summary>Circle a against circle or convex polygon b: the normal points from b to a.</summary>
        private static bool Collide(Fixture a, Fixture b, out Vector2 normal, out float depth)
        {
            var c = a.Center;
            float r = a.Radius;
            Vector2 v;
            if (b.Points == null)
            {
                r += b.Radius;
                v = b.Center;
            }
            else
            {
                int best = 0;
                float sep = float.MinValue;
                for (int i = 0; i < b.Points.Length; i++)
                {
                    float s = Vector2.Dot(b.Normals[i], c - b.Points[i]);
                    if (s > sep)
                    {
                        sep = s;
                        best = i;
                    }
                }
                normal = b.Normals[best];
                depth = r - sep;
                var v1 = b.Points[best];
                var v2 = b.Points[(best + 1) % b.Points.Length];
                if (sep <= 0f || (Vector2.Dot(c - v1, v2 - v1) > 0f && Vector2.Dot(c - v2, v1 - v2) > 0f)) return depth > -Slop;
                v = Vector2.Dot(c - v1, v2 - v1) <= 0f ? v1 : v2;
            }
            normal = c - v;
            float d = normal.Length();
            depth = r - d;
            normal = d > 0f ? normal / d : -Vector2.UnitY;
            return depth > -Slop;
        }
    }

    public class Body
    {
        internal List<Fixture> Fixtures = new List<Fixture>();
        internal float Reach;
        private Vector2 syncPosition;
        private float syncRotation = float.NaN;

        internal Body(World world)
        {
            world.Add(this);
        }

        public BodyType BodyType { get; set; }
        public Vector2 Position { get; set; }
        public float Rotation { get; set; }
        public Vector2 LinearVelocity { get; set; }
        public float AngularVelocity { get; set; }
        public bool IgnoreGravity { get; set; }
        public float Mass { get; private set; }

        public Fixture CreateFixture(Shape shape)
        {
            var f = new Fixture(this, shape);
            Fixtures.Add(f);
            Mass += shape.Density * shape.Area;
            Reach = Math.Max(Reach, shape.Reach);
            syncRotation = float.NaN;
            return f;
        }

        public void ApplyLinearImpulse(Vector2 impulse)
        {
            // A dynamic body whose fixtures add up to zero mass ignores impulses here, whereas
            // Farseer gives a dynamic body with no mass a mass of one.
            if (BodyType == BodyType.Dynamic && Mass > 0f) LinearVelocity += impulse / Mass;
        }

        internal void Sync()
        {
            if (Position == syncPosition && Rotation == syncRotation) return;
            syncPosition = Position;
            syncRotation = Rotation;
            var m = Matrix.CreateRotationZ(Rotation) * Matrix.CreateTranslation(Position.X, Position.Y, 0f);
            foreach (var f in Fixtures) f.Sync(m);
        }
    }

    public class Fixture
    {
        // World geometry: a circle's Center and Radius, or a polygon's Points and outward Normals; bounds Min, Max.
        internal Vector2 Center, Min, Max;
        internal float Radius;
        internal Vector2[] Points, Normals;

        internal Fixture(Body body, Shape shape)
        {
            Body = body;
            Shape = shape;
            var p = shape as PolygonShape;
            if (p != null)
            {
                Points = new Vector2[p.Vertices.Count];
                Normals = new Vector2[Points.Length];
            }
            else Radius = ((CircleShape)shape).Radius;
        }

        public Body Body { get; private set; }
        public Shape Shape { get; private set; }
        public float Restitution { get; set; }
        /// <summary>
        /// Stored but never read by this stub, unlike Farseer, where fixtures sharing a negative
        /// group never collide and fixtures sharing a positive one always do.
        /// </summary>
        public short CollisionGroup { get; set; }
        public bool IsSensor { get; set; }
        public object UserData { get; set; }

        internal void Sync(Matrix m)
        {
            if (Points == null)
            {
                Center = Vector2.Transform(((CircleShape)Shape).Position, m);
                Min = Center - new Vector2(Radius);
                Max = Center + new Vector2(Radius);
                return;
            }
            var p = (PolygonShape)Shape;
            Min = new Vector2(float.MaxValue);
            Max = -Min;
            for (int i = 0; i < Points.Length; i++)
            {
                Points[i] = Vector2.Transform(p.Vertices[i], m);
                Normals[i] = Vector2.TransformNormal(p.Normals[i], m);
                Min = Vector2.Min(Min, Points[i]);
                Max = Vector2.Max(Max, Points[i]);
            }
        }
    }
}

namespace FarseerPhysics.Factories
{
    public static class BodyFactory
    {
        public static Body CreateBody(World world)
        {
            return new Body(world);
        }
    }
}
