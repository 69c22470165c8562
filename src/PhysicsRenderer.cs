/*
 * Draws Farseer debug geometry as filled shapes through a BasicEffect, and only solid polygons and
 * solid circles produce vertices. The outline, segment and transform callbacks do nothing. The
 * constructor fixes view and projection so 32 physics units span tableWidth pixels, and
 * ScrollPosition moves the world vertically. Both draw methods reuse one vertex buffer and submit
 * it directly with DrawUserPrimitives.
 */
using System;
using Microsoft.Xna.Framework.Graphics;
using FarseerPhysics.Dynamics;
using Microsoft.Xna.Framework;
using Pinball360.Base;
using FarseerPhysics.Common;

namespace Pinball360
{
    class PhysicsRenderer : FarseerPhysics.DebugView
    {
        GraphicsDevice dev;
        VertexDeclaration decl;
        BasicEffect effect;

        /// <summary>
        /// Shared scratch buffer of 48 entries: DrawSolidCircle fills all of them (16 triangles
        /// times 3 vertices), and DrawSolidPolygon writes its first vertexCount entries.
        /// </summary>
        VertexPositionColor[] vertices;

        public float ScrollPosition
        {
            set
            {
                // Shifts x by -16 to centre the 32-unit table on the origin, and value slides it
                // along y. Example: x = 32 becomes 16, and with tableWidth 640 the view scale puts
                // it 16 * 20 = 320 pixels right of centre.
                effect.World = Matrix.CreateTranslation(-16, -16 + value, 0);
            }
        }

        public PhysicsRenderer(GraphicsDevice dev, int tableWidth, World world) : base(world)
        {
            this.dev = dev;
            if (tableWidth > dev.Viewport.Width)
                tableWidth = dev.Viewport.Width;

            decl = VertexPositionColor.VertexDeclaration;
            effect = new BasicEffect(dev);

            // The negative y scale flips the axis, so larger physics y appears lower on screen
            // under the orthographic projection, whose origin is the viewport centre.
            effect.View = Matrix.CreateScale(tableWidth / 32.0f, -1 * (tableWidth / 32.0f), 1);
            effect.Projection = Matrix.CreateOrthographic(dev.Viewport.Width, dev.Viewport.Height, -1, 1);
            effect.LightingEnabled = false;
            effect.VertexColorEnabled = true;

            vertices = new VertexPositionColor[48];
        }

        public override void DrawTransform(ref Transform xform)
        {
        }

        public override void DrawPolygon(Vector2[] vertices, int vertexCount, float r, float g, float b)
        {
        }

        public override void DrawSolidPolygon(Vector2[] v, int vertexCount, float r, float g, float b)
        {
            for (int i = 0; i < vertexCount; i++)
            {
                int j = i % 2 == 1 ? (i + 1) / 2 : (vertexCount - i / 2) % vertexCount; // outline order to strip order: 0, 1, n-1, 2, n-2...
                vertices[i] = new VertexPositionColor(
                    new Vector3(v[j].X, v[j].Y, 0.0f),
                    new Color(r, g, b));
            }
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                // A strip of n vertices yields n - 2 triangles. For n = 4 the order 0, 1, 3, 2
                // gives triangles (0,1,3) and (1,3,2), which cover the quad.
                dev.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleStrip, vertices, 0, vertexCount - 2);
            }
        }

        public override void DrawCircle(Vector2 center, float radius, float r, float g, float b)
        {
        }

        public override void DrawSolidCircle(Vector2 center, float radius, Vector2 axis, float r, float g, float b)
        {
            vertices[0] = new VertexPositionColor(new Vector3(center.X, center.Y, 0.0f), new Color(r, g, b));
            int numSides = 16;
            for (int i = 1; i < numSides * 3; i++) // a fan as a list: centre, side i, side i + 1
            {
                // For triangle t = i / 3 and corner k = i % 3, corners 1 and 2 sit at t/16 and
                // (t+1)/16 of a turn. For example, i = 46 and 47 give 15/16 and 16/16, which
                // closes the circle.
                float angle = (float)(i / 3 + i % 3 - 1) / numSides;
                float xo = (float)(radius * Math.Cos(angle * Math.PI * 2));
                float yo = (float)(radius * Math.Sin(angle * Math.PI * 2));
                vertices[i] = i % 3 == 0 ? vertices[0] : new VertexPositionColor(
                       new Vector3(center.X + xo, center.Y + yo, 0.0f),
                       Color.SteelBlue);
            }
            foreach (EffectPass pass in effect.CurrentTechnique.Passes)
            {
                pass.Apply();
                dev.DrawUserPrimitives<VertexPositionColor>(PrimitiveType.TriangleList, vertices, 0, numSides);
            }
        }

        public override void DrawSegment(Vector2 p1, Vector2 p2, float r, float g, float b)
        {
        }
    }
}
