#!/usr/bin/python3
"""Rebuilds every placeholder asset in this folder as MonoGame DesktopGL .xnb files.

Run from anywhere:  /usr/bin/python3 Content/make_content.py
Needs Debian's python3-pil (for the font) and fonts-dejavu-core. Everything else (textures,
sounds, effects) is computed here. XNB: uncompressed, platform 'd', version 5. Effects are
hand-written GLSL in MonoGame's MGFX v10 container (OpenGL profile 0)."""
import math, os, random, struct, sys, zlib
try:
    from PIL import Image, ImageDraw, ImageFont
except ImportError:  # a non-Debian python3 (e.g. pyenv) can still use Debian's Pillow
    sys.path.append('/usr/lib/python3/dist-packages')
    from PIL import Image, ImageDraw, ImageFont

OUT = os.path.dirname(os.path.abspath(__file__))
FONT = '/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf'
FONT_PX = 16
NS = 'Microsoft.Xna.Framework.Content.'
i32 = lambda v: struct.pack('<i', v)
u8 = lambda v: struct.pack('<B', v)

def s7(n):  # 7-bit encoded int
    b = b''
    while n >= 0x80:
        b += u8(n & 0x7f | 0x80); n >>= 7
    return b + u8(n)

def st(t):  # .NET BinaryWriter string
    t = t.encode(); return s7(len(t)) + t

def xnb(name, readers, body):
    data = s7(len(readers)) + b''.join(st(NS + r) + i32(0) for r in readers) + s7(0) + s7(1) + body
    path = os.path.join(OUT, *name.split('/')) + '.xnb'
    os.makedirs(os.path.dirname(path), exist_ok=True)
    with open(path, 'wb') as f:
        f.write(b'XNBd' + u8(5) + u8(0) + i32(10 + len(data)) + data)

# ---------------------------------------------------------------- textures
def tex_body(w, h, px):  # px: bytes RGBA, premultiplied; SurfaceFormat.Color, 1 level
    return i32(0) + i32(w) + i32(h) + i32(1) + i32(len(px)) + bytes(px)

def texture(name, w, h, px):
    xnb(name, ['Texture2DReader'], tex_body(w, h, px))

def shape(name, w, h, f, ss=4):
    """f(x, y) -> (r, g, b) or None at a point in pixel units; supersampled coverage, premultiplied."""
    px = bytearray()
    for y in range(h):
        for x in range(w):
            acc = [0, 0, 0, 0]
            for j in range(ss):
                for i in range(ss):
                    c = f(x + (i + .5) / ss, y + (j + .5) / ss)
                    if c:
                        acc = [acc[0] + c[0], acc[1] + c[1], acc[2] + c[2], acc[3] + 255]
            px += bytes(round(v / ss / ss) for v in acc)
    texture(name, w, h, px)

def grey(name, w, h, f):  # f(x, y) -> 0..1, opaque grey
    px = bytearray()
    for y in range(h):
        for x in range(w):
            v = round(3 + 249 * min(1, max(0, f(x, y))))  # 3..252: never exactly 0 or 1
            px += bytes((v, v, v, 255))
    texture(name, w, h, px)

def value_noise(size, cells, seed):
    """Tileable smooth value noise, fBm of 4 octaves starting at `cells` lattice cells, 0..1."""
    rnd = random.Random(seed)
    octs = [(cells << o, [[rnd.random() for _ in range(cells << o)] for _ in range(cells << o)], .5 ** o)
            for o in range(4)]
    norm = sum(a for _, _, a in octs)
    def f(x, y):
        t = 0
        for n, g, a in octs:
            u, v = x * n / size, y * n / size
            i, j = int(u), int(v); fu, fv = u - i, v - j
            fu, fv = fu * fu * (3 - 2 * fu), fv * fv * (3 - 2 * fv)
            g00, g10 = g[j % n][i % n], g[j % n][(i + 1) % n]
            g01, g11 = g[(j + 1) % n][i % n], g[(j + 1) % n][(i + 1) % n]
            t += a * ((g00 * (1 - fu) + g10 * fu) * (1 - fv) + (g01 * (1 - fu) + g11 * fu) * fv)
        return t / norm
    return f

def textures():
    W = (235, 235, 235)
    dist = lambda x, y, cx, cy: math.hypot(x - cx, y - cy)
    shape('Textures/Brick', 64, 64, lambda x, y: (255,) * 3 if min(x, y, 64 - x, 64 - y) < 4 else (200,) * 3)
    # Mirror: right angle bottom-left, hypotenuse top-left to bottom-right (faces right and up).
    shape('Textures/Triangle', 64, 64, lambda x, y: W if x > 2 and y < 62 and y - x > 2 else None)
    shape('Textures/LaserSource', 64, 64,
          lambda x, y: W if dist(x, y, 32, 32) < 18 or (x > 32 and abs(y - 32) < 5) else None)
    def receptor(x, y):  # "C" open to the right, with a small core
        d, a = dist(x, y, 32, 32), math.degrees(math.atan2(y - 32, x - 32))
        return W if (14 < d < 25 and abs(a) > 45) or d < 7 else None
    shape('Textures/LaserReceptor', 64, 64, receptor)
    shape('Textures/LaserFilter', 64, 64, lambda x, y: W if 24 < x < 40 else None)
    def circle(x, y):  # dark level button with a lighter rim
        d = dist(x, y, 12, 12)
        return None if d > 11.5 else (150, 150, 165) if d > 10 else (50, 50, 60)
    shape('Textures/Circle', 24, 24, circle)
    # Lock and logo art is missing: a plain filled square and a blank plate.
    shape('Textures/Lock', 24, 24, lambda x, y: (170, 170, 180) if 5 <= x <= 19 and 5 <= y <= 19 else None)
    shape('Textures/Logo', 256, 96, lambda x, y: (128, 128, 128), 1)
    grey('Textures/Perlin', 128, 128, value_noise(128, 4, 1))
    grey('Textures/Noise', 64, 64, value_noise(64, 8, 2))
    grey('Textures/Motion', 64, 64, lambda x, y: .5 + .5 * math.sin(2 * math.pi * (x / 64 + .1 * math.sin(2 * math.pi * y / 64))))

# ---------------------------------------------------------------- font
def font():
    f = ImageFont.truetype(FONT, FONT_PX)
    asc, desc = f.getmetrics()
    line = asc + desc
    chars = [chr(c) for c in range(32, 127)]
    glyphs, x, y, rowh = [], 1, 1, 0
    atlas = Image.new('L', (256, 128))
    for ch in chars:
        adv = round(f.getlength(ch))
        cell = Image.new('L', (adv + 8, line + 8))
        ImageDraw.Draw(cell).text((4, 4), ch, font=f, fill=255)
        bb = cell.getbbox() or (4, 4, 5, 5)  # a space keeps one empty pixel
        g = cell.crop(bb)
        gw, gh = g.size
        if x + gw + 1 > 256:
            x, y, rowh = 1, y + rowh + 1, 0
        atlas.paste(g, (x, y))
        lsb = bb[0] - 4
        glyphs.append(((x, y, gw, gh), (0, bb[1] - 4, gw, line), (lsb, gw, adv - lsb - gw)))
        x, rowh = x + gw + 1, max(rowh, gh)
    assert y + rowh < 128
    px = bytearray()
    for a in atlas.getdata():
        px += bytes((a, a, a, a))  # white, premultiplied
    rect = lambda r: b''.join(i32(v) for v in r)
    body = s7(2) + tex_body(256, 128, px)
    body += s7(3) + i32(len(glyphs)) + b''.join(rect(g[0]) for g in glyphs)
    body += s7(3) + i32(len(glyphs)) + b''.join(rect(g[1]) for g in glyphs)
    body += s7(5) + i32(len(chars)) + b''.join(c.encode() for c in chars)
    body += i32(line) + struct.pack('<f', 0)
    body += s7(7) + i32(len(glyphs)) + b''.join(struct.pack('<3f', *g[2]) for g in glyphs)
    body += u8(1) + b'?'
    xnb('MainFont', ['SpriteFontReader', 'Texture2DReader',
                     'ListReader`1[[Microsoft.Xna.Framework.Rectangle, Microsoft.Xna.Framework]]', 'RectangleReader',
                     'ListReader`1[[System.Char, mscorlib]]', 'CharReader',
                     'ListReader`1[[Microsoft.Xna.Framework.Vector3, Microsoft.Xna.Framework]]', 'Vector3Reader'], body)

# ---------------------------------------------------------------- sounds
RATE = 44100

def sound(name, samples):
    pcm = b''.join(struct.pack('<h', max(-32767, min(32767, int(v * 32767)))) for v in samples)
    fmt = struct.pack('<hhiihhh', 1, 1, RATE, RATE * 2, 2, 16, 0)  # WAVEFORMATEX, PCM mono 16-bit
    n = len(samples)
    xnb(name, ['SoundEffectReader'], i32(len(fmt)) + fmt + i32(len(pcm)) + pcm
        + i32(0) + i32(n) + i32(n * 1000 // RATE))  # loop start, loop length, duration ms

def tone(name, hz, seconds, volume=.3, fade=True):
    """One plain sine tone; a looped sound (fade False) gets whole cycles and no fades."""
    n = int(RATE * seconds)
    ramp = lambda i: min(1, i / 220, (n - i) / 220) if fade else 1
    sound(name, [volume * ramp(i) * math.sin(2 * math.pi * hz * i / RATE) for i in range(n)])

def sounds():
    # The sounds are missing: each is one plain tone of its length; the guitar notes at their pitch.
    tone('Audio/Crackle', 220, 1)
    tone('Audio/MadeContact', 330, 1, fade=False)  # looped
    tone('Audio/Swoosh', 440, .3)
    tone('Audio/Vibrate', 60, .5, fade=False)  # looped
    for note, fr in zip('CDEFGAB', (261.63, 293.66, 329.63, 349.23, 392.00, 440.00, 493.88)):
        tone('Audio/Guitar/' + note, fr, 1.5, .2)  # quiet enough for 3-note chords

# ---------------------------------------------------------------- effects (MGFX v10, GLSL)
# Parameter: (name, class, type, rows, cols). class 0 scalar 1 vector 2 matrix 3 object; type 3 float 7 texture2D.
MAT, V2, V4, F, T = (2, 3, 4, 4), (1, 3, 1, 2), (1, 3, 1, 4), (0, 3, 1, 1), (3, 7, 0, 0)
HEAD = '#ifdef GL_ES\nprecision highp float;\nprecision mediump int;\n#endif\n'
VS = HEAD + '''uniform vec4 vs_uniforms_vec4[12];
uniform vec4 posFixup;
attribute vec4 vs_v0;
attribute vec4 vs_v1;
attribute vec4 vs_v2;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
#define M(i) mat4(vs_uniforms_vec4[i], vs_uniforms_vec4[i + 1], vs_uniforms_vec4[i + 2], vs_uniforms_vec4[i + 3])
void main()
{
\tgl_Position = ((vs_v0 * M(0)) * M(4)) * M(8);
\tvFrontColor = vs_v1;
\tvTexCoord0 = vs_v2;
\tgl_Position.y = gl_Position.y * posFixup.y;
\tgl_Position.xy += posFixup.zw * gl_Position.ww;
\tgl_Position.z = gl_Position.z * 2.0 - gl_Position.w;
}
'''
PS = HEAD + '''uniform vec4 ps_uniforms_vec4[%d];
uniform sampler2D ps_s0;
uniform sampler2D ps_s1;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
#define C(i) ps_uniforms_vec4[i]
void main()
{
%s
}
'''
DISSOLVE = '''\tvec2 uv = vTexCoord0.xy;
\tvec4 scene = texture2D(ps_s0, uv) * vFrontColor;
\tfloat n = texture2D(ps_s1, uv * vec2(1.0, 0.6) + C(0).xy + vec2(C(1).x)).x;
\tfloat p = C(2).x;
\tvec4 edge = vec4(1.0, 0.55, 0.15, 1.0) * (1.0 - (n - p) / 0.04);
\tgl_FragColor = n < p ? scene : (n < p + 0.04 ? edge * step(0.001, p) : vec4(0.0, 0.0, 0.0, 1.0));'''
LASER = '''\tfloat across = 1.0 - abs(vTexCoord0.y * 2.0 - 1.0);
\tfloat n = texture2D(ps_s0, vTexCoord0.xy * 0.25 + C(0).xy / 64.0).x + texture2D(ps_s0, vTexCoord0.yx * 0.25 + C(1).xy / 64.0).x;
\tfloat m = texture2D(ps_s1, vec2(vTexCoord0.x - C(2).x, vTexCoord0.y)).x;
\tfloat glow = pow(across, 4.0) * (0.7 + 0.15 * n + 0.25 * m);
\tfloat core = pow(across, 40.0);
\tgl_FragColor = vec4(vFrontColor.rgb * glow + vec3(core * 0.3), vFrontColor.a);'''
ENTANGLE = '''\tfloat across = 1.0 - abs(vTexCoord0.y * 2.0 - 1.0);
\tfloat k = across * across * (0.55 + 0.45 * sin(vTexCoord0.x * 6.2832 - C(0).x));
\tgl_FragColor = vec4(vFrontColor.rgb * k, k);'''

def shader(vertex, glsl, samplers, cbufs):
    b = u8(vertex) + i32(len(glsl)) + glsl.encode() + u8(len(samplers))
    for slot, param in samplers:  # 2D sampler, texture slot = sampler slot, no fixed state
        b += u8(0) + u8(slot) + u8(slot) + u8(0) + st('ps_s%d' % slot) + u8(param)
    b += u8(len(cbufs)) + b''.join(u8(c) for c in cbufs)
    attrs = [(0, 0), (1, 1), (2, 2)] if vertex else []  # vs_vN: Position, Color, TextureCoordinate
    return b + u8(len(attrs)) + b''.join(st('vs_v%d' % n) + u8(u) + u8(0) + struct.pack('<h', 0) for n, u in attrs)

def effect(name, params, cbufs, shaders, vs, ps, cull_none):
    """cbufs: [(glsl name, [param names])] packed one vec4 register per vector, four per matrix."""
    idx = {p[0]: i for i, p in enumerate(params)}
    b = i32(len(cbufs))
    for cname, names in cbufs:
        offs, o = [], 0
        for n in names:
            offs.append(o); o += 64 if params[idx[n]][1] == 2 else 16
        b += st(cname) + struct.pack('<h', o) + i32(len(names))
        b += b''.join(i32(idx[n]) + struct.pack('<H', off) for n, off in zip(names, offs))
    b += i32(len(shaders)) + b''.join(shaders) + i32(len(params))
    for n, cls, typ, r, c in params:
        b += u8(cls) + u8(typ) + st(n) + st('') + i32(0) + u8(r) + u8(c) + i32(0) + i32(0)
        b += b'\0' * (4 * r * c if typ == 3 else 0)
    raster = u8(1) + u8(0) + struct.pack('<f', 0) + u8(0) + u8(1) + u8(0) + struct.pack('<f', 0)
    b += i32(1) + st(name) + i32(0) + i32(1) + st('P0') + i32(0) + i32(vs) + i32(ps)
    b += u8(0) + u8(0) + (raster if cull_none else u8(0))
    mgfx = b'MGFX' + u8(10) + u8(0) + i32(zlib.crc32(b) - (1 << 31)) + b + b'MGFX'
    xnb('Effects/' + name, ['EffectReader'], i32(len(mgfx)) + mgfx)

def effects():
    # Dissolve: pixel shader only, so SpriteBatch's own vertex shader (and varyings) stay in place.
    ps = PS % (3, DISSOLVE)
    effect('Dissolve', [('Texture',) + T, ('DissolveNoise',) + T, ('PerlinOffset',) + V4, ('PerlinSeed',) + F,
                        ('Progression',) + F],
           [('ps_uniforms_vec4', ['PerlinOffset', 'PerlinSeed', 'Progression'])],
           [shader(0, ps, [(0, 0), (1, 1)], [0])], -1, 0, False)
    wvp = ['World', 'View', 'Projection']
    effect('Laser', [('World',) + MAT, ('View',) + MAT, ('Projection',) + MAT, ('NoiseTexture',) + T,
                     ('MotionTexture',) + T, ('NoisePosition1',) + V2, ('NoisePosition2',) + V2, ('MotionOffset',) + F],
           [('vs_uniforms_vec4', wvp), ('ps_uniforms_vec4', ['NoisePosition1', 'NoisePosition2', 'MotionOffset'])],
           [shader(0, PS % (3, LASER), [(0, 3), (1, 4)], [1]), shader(1, VS, [], [0])], 1, 0, True)
    effect('Entanglement', [('World',) + MAT, ('View',) + MAT, ('Projection',) + MAT, ('Phase',) + F],
           [('vs_uniforms_vec4', wvp), ('ps_uniforms_vec4', ['Phase'])],
           [shader(0, PS % (1, ENTANGLE), [], [1]), shader(1, VS, [], [0])], 1, 0, True)

if __name__ == '__main__':
    textures(); font(); sounds(); effects()
    print('wrote assets under', OUT)
