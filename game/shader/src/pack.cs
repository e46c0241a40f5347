// Packs the GLSL beside this file into MonoGame 3.8.1 OpenGL effect files (MGFX version 10).
// Run in this folder: `dotnet run pack.cs`; it writes ../<effect>_GL.mgfxo.
#:property Nullable=disable
#:property ImplicitUsings=disable
using System;
using System.IO;
using System.Linq;
using System.Text;

// Parameter kinds: f float, b bool, 2 Vector2, 3 Vector3, m Matrix, t Texture2D.
P[] lightParams =
{
    new P("ambientLight", '3', "ps_uniforms_vec4", 0), new P("hitFactor", 'f', "ps_uniforms_vec4", 12),
    new P("viewPos", '2', "ps_uniforms_vec4", 16), new P("viewSize", '2', "ps_uniforms_vec4", 24),
    new P("shadowFactor", 'f', "ps_uniforms_vec4", 32), new P("lightFactor0", 'f', "ps_uniforms_vec4", 36),
    new P("lightFactor1", 'f', "ps_uniforms_vec4", 40), new P("lightFactor2", 'f', "ps_uniforms_vec4", 44),
    new P("lightSampler0", 't'), new P("lightSampler1", 't'), new P("lightSampler2", 't'), new P("shadowSampler", 't'),
};
(string, int, string)[] lightSamplers =
{
    ("ps_s1", 1, "lightSampler0"), ("ps_s2", 2, "lightSampler1"), ("ps_s3", 3, "lightSampler2"), ("ps_s4", 4, "shadowSampler"),
};

// Used as a SpriteBatch effect, which draws every pass of the technique: one pass. The code asks
// for no other.
Write("EffectLight", lightParams,
    new[] { new S(false, "light.frag", "", lightSamplers) },
    new[] { ("PassNormal", -1, 0) });

// Applied by name (EffectLightBase.Apply), so both passes share the technique.
Write("EffectLightBasic",
    new[] { new P("world", 'm', "vs_uniforms_vec4", 0), new P("view", 'm', "vs_uniforms_vec4", 64), new P("projection", 'm', "vs_uniforms_vec4", 128) }
        .Concat(lightParams).Append(new P("useTexture", 'b', "ps_uniforms_vec4", 48)).Append(new P("s0", 't')).ToArray(),
    new[]
    {
        new S(true, "basic.vert", "", new (string, int, string)[0]),
        new S(false, "light.frag", "#define BASIC\n", lightSamplers.Prepend(("ps_s0", 0, "s0")).ToArray()),
        new S(false, "light.frag", "#define BASIC\n#define NO_LIGHT\n", new[] { ("ps_s0", 0, "s0") }),
    },
    new[] { ("PassNormal", 0, 1), ("PassNoLight", 0, 2) });

Write("EffectDistortion", new[] { new P("distortionSampler", 't') },
    new[] { new S(false, "distortion.frag", "", new[] { ("ps_s1", 1, "distortionSampler") }) },
    new[] { ("PassNormal", -1, 0) });

static void Write(string name, P[] ps, S[] shaders, (string Name, int Vs, int Ps)[] passes)
{
    var body = new MemoryStream();
    var w = new BinaryWriter(body);
    int Index(string param) => Array.FindIndex(ps, p => p.Name == param);
    int Bytes(P p) => p.Kind == 'm' ? 64 : p.Kind == '3' ? 12 : p.Kind == '2' ? 8 : 4;

    // Constant buffers: one vec4 array uniform each, named after it.
    var buffers = ps.Where(p => p.Buffer != null).Select(p => p.Buffer).Distinct().ToList();
    w.Write(buffers.Count);
    foreach (var b in buffers)
    {
        var members = ps.Where(p => p.Buffer == b).ToList();
        w.Write(b);
        w.Write((ushort)((members.Max(p => p.Offset + Bytes(p)) + 15) / 16 * 16));
        w.Write(members.Count);
        foreach (var p in members)
        {
            w.Write(Index(p.Name));
            w.Write((ushort)p.Offset);
        }
    }

    w.Write(shaders.Length);
    foreach (var s in shaders)
    {
        var code = Encoding.ASCII.GetBytes(s.Defines + File.ReadAllText(s.File));
        w.Write(s.Vertex);
        w.Write(code.Length);
        w.Write(code);
        w.Write((byte)s.Samplers.Length);
        foreach (var (glslName, slot, param) in s.Samplers)
        {
            w.Write((byte)0); // Sampler2D
            w.Write((byte)slot); // texture unit
            w.Write((byte)slot); // sampler state slot
            w.Write(false); // no embedded state
            w.Write(glslName);
            w.Write((byte)Index(param));
        }
        var used = buffers.Where(b => b.StartsWith(s.Vertex ? "vs_" : "ps_")).ToList();
        w.Write((byte)used.Count);
        foreach (var b in used)
            w.Write((byte)buffers.IndexOf(b));
        var attributes = s.Vertex ? new[] { "vs_v0", "vs_v1", "vs_v2" } : new string[0];
        w.Write((byte)attributes.Length);
        for (int i = 0; i < attributes.Length; i++)
        {
            w.Write(attributes[i]);
            w.Write((byte)i); // usage: Position, Color, TextureCoordinate
            w.Write((byte)0); // usage index
            w.Write((short)0); // location, set by MonoGame after linking
        }
    }

    w.Write(ps.Length);
    foreach (var p in ps)
    {
        var (cls, type, rows, cols) = p.Kind switch
        {
            'f' => (0, 3, 1, 1),
            'b' => (0, 1, 1, 1),
            '2' => (1, 3, 1, 2),
            '3' => (1, 3, 1, 3),
            'm' => (2, 3, 4, 4),
            _ => (3, 7, 0, 0),
        };
        w.Write((byte)cls);
        w.Write((byte)type);
        w.Write(p.Name);
        w.Write(""); // semantic
        w.Write(0); // annotations
        w.Write((byte)rows);
        w.Write((byte)cols);
        w.Write(0); // elements
        w.Write(0); // struct members
        for (int i = 0; i < rows * cols; i++)
            w.Write(0f);
    }

    w.Write(1);
    w.Write(name);
    w.Write(0); // annotations
    w.Write(passes.Length);
    foreach (var pass in passes)
    {
        w.Write(pass.Name);
        w.Write(0); // annotations
        w.Write(pass.Vs);
        w.Write(pass.Ps);
        w.Write(false); // no blend, depth-stencil or rasterizer state: the caller's stay
        w.Write(false);
        w.Write(false);
    }
    w.Flush();

    // The effect key must differ between effects: FNV-1a of the body.
    uint key = 2166136261;
    foreach (byte x in body.ToArray())
        key = (key ^ x) * 16777619;

    using var file = new BinaryWriter(File.Create($"../{name}_GL.mgfxo"));
    file.Write(Encoding.ASCII.GetBytes("MGFX"));
    file.Write((byte)10); // version
    file.Write((byte)0); // OpenGL
    file.Write((int)key);
    file.Write(body.ToArray());
    file.Write(Encoding.ASCII.GetBytes("MGFX"));
}

record P(string Name, char Kind, string Buffer = null, int Offset = 0);
record S(bool Vertex, string File, string Defines, (string, int, string)[] Samplers);
