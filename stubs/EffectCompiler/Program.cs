// Stands in for MonoGame's mgfxc effect compiler, which can't run on these machines (it needs Wine and
// Windows' shader compiler). It writes only what this game's two effects need: one technique with one
// pass that keeps SpriteBatch's vertex shader and uses a GLSL pixel shader taken as written, as an
// MGFX (version 10, OpenGL profile) effect inside an .xnb that MonoGame's EffectReader loads.
// Source: GLSL with a "// technique Name" line; each "uniform float|vec2|vec3|vec4 Name;" becomes an
// effect parameter packed into ps_uniforms_vec4, each "uniform sampler2D Name;" a texture parameter
// on the next sampler slot (declare the sprite's own texture first: slot 0).
// Usage: EffectCompiler <out dir> <source.glsl>...   writes <out dir>/<source name>.xnb
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

static class Program
{
    static int Main(string[] args)
    {
        Directory.CreateDirectory(args[0]);
        for (int i = 1; i < args.Length; i++)
        {
            var xnb = Path.Combine(args[0], Path.GetFileNameWithoutExtension(args[i]) + ".xnb");
            File.WriteAllBytes(xnb, Xnb(Mgfx(File.ReadAllLines(args[i]))));
            Console.WriteLine("EffectCompiler: " + args[i] + " -> " + xnb);
        }
        return 0;
    }

    static readonly Regex Uniform = new Regex(@"^\s*uniform\s+(float|vec2|vec3|vec4|sampler2D)\s+(\w+)\s*;");

    static byte[] Mgfx(string[] lines)
    {
        string technique = "Technique1";
        var pars = new List<(string name, int cols)>(); // cols 0: texture
        var glsl = new StringBuilder();
        int regs = 0, arrayLine = -1;
        foreach (var line in lines)
        {
            var t = Regex.Match(line, @"^\s*//\s*technique\s+(\w+)");
            if (t.Success) technique = t.Groups[1].Value;
            var m = Uniform.Match(line);
            if (!m.Success || m.Groups[1].Value == "sampler2D")
            {
                if (m.Success) pars.Add((m.Groups[2].Value, 0));
                glsl.Append(line).Append('\n');
                continue;
            }
            int cols = m.Groups[1].Value == "float" ? 1 : m.Groups[1].Value[3] - '0';
            if (arrayLine < 0) arrayLine = glsl.Length;
            glsl.Append("#define " + m.Groups[2].Value + " ps_uniforms_vec4[" + regs++ + "]" + (cols < 4 ? ".xyz".Substring(0, cols + 1) : "") + "\n");
            pars.Add((m.Groups[2].Value, cols));
        }
        if (arrayLine >= 0) glsl.Insert(arrayLine, "uniform vec4 ps_uniforms_vec4[" + regs + "];\n");

        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        // Constant buffers: one holding every numeric parameter, one vec4 register each.
        w.Write(regs > 0 ? 1 : 0);
        if (regs > 0)
        {
            w.Write("ps_uniforms_vec4");
            w.Write((short)(regs * 16));
            w.Write(regs);
            for (int p = 0, r = 0; p < pars.Count; p++)
                if (pars[p].cols > 0) { w.Write(p); w.Write((ushort)(16 * r++)); }
        }
        // Shaders: the pixel shader only.
        w.Write(1);
        w.Write(false); // not a vertex shader
        var code = Encoding.ASCII.GetBytes(glsl.ToString());
        w.Write(code.Length);
        w.Write(code);
        var samplers = pars.FindAll(p => p.cols == 0);
        w.Write((byte)samplers.Count);
        for (int s = 0; s < samplers.Count; s++)
        {
            w.Write((byte)0); // Sampler2D
            w.Write((byte)s); // texture slot
            w.Write((byte)s); // sampler slot
            w.Write(false); // no sampler state of its own
            w.Write(samplers[s].name);
            w.Write((byte)pars.IndexOf(samplers[s]));
        }
        w.Write((byte)(regs > 0 ? 1 : 0));
        if (regs > 0) w.Write((byte)0);
        w.Write((byte)0); // no vertex attributes
        // Parameters.
        w.Write(pars.Count);
        foreach (var p in pars)
        {
            w.Write((byte)(p.cols == 0 ? 3 : p.cols == 1 ? 0 : 1)); // Object / Scalar / Vector
            w.Write((byte)(p.cols == 0 ? 7 : 3)); // Texture2D / Single
            w.Write(p.name);
            w.Write(""); // semantic
            w.Write(0); // annotations
            w.Write((byte)(p.cols == 0 ? 0 : 1)); // rows
            w.Write((byte)p.cols);
            w.Write(0); // elements
            w.Write(0); // struct members
            // Every numeric parameter starts at 0. Unlike mgfxc, which writes the initial values a
            // .fx source declares, this stub reads no initial values from the GLSL.
            for (int c = 0; c < p.cols; c++) w.Write(0f);
        }
        // One technique, one pass: vertex shader -1 (SpriteBatch's), pixel shader 0, no states.
        w.Write(1);
        w.Write(technique);
        w.Write(0);
        w.Write(1);
        w.Write("P0");
        w.Write(0);
        w.Write(-1);
        w.Write(0);
        w.Write(false); w.Write(false); w.Write(false);
        w.Write(0x5846474D); // "MGFX" closes the effect
        var body = ms.ToArray();

        uint key = 2166136261; // FNV-1a: the effect cache key
        foreach (var b in body) key = (key ^ b) * 16777619;
        var o = new MemoryStream();
        var h = new BinaryWriter(o);
        h.Write(0x5846474D); h.Write((byte)10); h.Write((byte)0); h.Write(key); h.Write(body);
        return o.ToArray();
    }

    static byte[] Xnb(byte[] mgfx)
    {
        var ms = new MemoryStream();
        var w = new BinaryWriter(ms);
        w.Write(Encoding.ASCII.GetBytes("XNBd"));
        w.Write((byte)5); w.Write((byte)0);
        w.Write(0); // file size, set below
        w.Write((byte)1); // one type reader
        w.Write("Microsoft.Xna.Framework.Content.EffectReader, Microsoft.Xna.Framework.Graphics");
        w.Write(0);
        w.Write((byte)0); // no shared resources
        w.Write((byte)1); // the object, read by reader 1
        w.Write(mgfx.Length);
        w.Write(mgfx);
        var x = ms.ToArray();
        BitConverter.GetBytes(x.Length).CopyTo(x, 6);
        return x;
    }
}
