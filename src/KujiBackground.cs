// The nine kuji seals drawn as a slowly rotating ring of medallions over a
// soft halo, used as the launcher's backdrop.

using System;
using System.Numerics;
using ImGuiNET;
using RecompOne.Runtime.Host.Window;

namespace TenchuSARecomp;

/// <summary>
/// Stateful. Every Draw call advances the phase, so calling Draw more than once per frame on one
/// instance speeds the ring up.
/// </summary>
public sealed class KujiBackground {
    /// <summary>
    /// The text printed on the seals.
    /// </summary>
    public const string Kuji = "臨兵闘者皆陣列在前";

    /// <summary>
    /// What to draw when the host has no font that carries these glyphs.
    /// </summary>
    public const string LatinFallback = "TENCHU-98";

    private static readonly Vector3 Core = new(1.00f, 0.97f, 0.86f);
    private static readonly Vector3 Disc = new(1.00f, 0.66f, 0.16f);
    private static readonly Vector3 Ember = new(0.85f, 0.32f, 0.05f);
    private static readonly Vector3 Ink = new(0.09f, 0.03f, 0.00f);

    private float _phase;

    /// <summary>Rotation speed of the ring, in radians per second.</summary>
    public float Speed = 0.16f;

    /// <summary>
    /// Fit the seal set to the nine medallions: cut or pad to nine, so a longer
    /// string cannot shift its medallions off the ring -- the text past the
    /// ninth is never drawn.
    /// </summary>
    private static string Fit(string s) {
        // Lengths are UTF-16 code units. Example: "ABC" becomes "ABC" plus six spaces, giving
        // three glyphs and six blank medallions. A 12-character string keeps its first 9.
        if (s.Length == 9) return s;
        if (s.Length > 9) return s[..9];
        return s.PadRight(9, ' ');
    }

    public void Draw(ImDrawListPtr dl, Vector2 centre, float radius, float alpha = 1f,
                     string? text = null, ImFontPtr? font = null) {
        // A stall longer than 0.1 s advances the ring by at most 0.1 s, so it never jumps.
        float dt = Math.Clamp(ImGui.GetIO().DeltaTime, 0f, 0.1f);
        // The phase advances before the alpha test, so the ring keeps turning while hidden.
        _phase += dt * Speed;
        alpha = Math.Clamp(alpha, 0f, 1f);
        if (alpha <= 0.002f) return;

        Halo(dl, centre, radius, alpha);
        Medallions(dl, centre, radius, alpha, Fit(text ?? Glyphs()), font);
    }

    /// <summary>
    /// The seal text when the host fonts carry its glyphs, the Latin fallback
    /// otherwise.
    /// </summary>
    public static string Glyphs() =>
        HostFonts.ExtraGlyphsAvailable ? Kuji : LatinFallback;

    private void Halo(ImDrawListPtr dl, Vector2 c, float r, float a) {
        const int rings = 22;
        // Drawn from the outermost, dimmest disc inward. Example: k=22 gives radius 1.85r, pure
        // Ember, alpha 0.010a. k=1 gives about 0.37r, near Core, alpha about 0.060a.
        for (int k = rings; k >= 1; k--) {
            float f = k / (float)rings;
            float rad = r * (0.3f + 1.55f * f);
            float e = (1 - f) * (1 - f);
            Vector3 col = Vector3.Lerp(Ember, Core, e);
            dl.AddCircleFilled(c, rad, Col(col, 0.055f * e * a + 0.010f * a), 48);
        }
    }

    private void Medallions(ImDrawListPtr dl, Vector2 c, float r, float a,
                            string glyphs, ImFontPtr? font) {
        // With nine glyphs, step = 40° (0.698 rad) and s ≈ 0.28r. The neighbour is 0.684r away, so
        // the discs (0.56r across at most) never touch; only their glows overlap.
        float step = MathF.PI * 2f / glyphs.Length;
        float s = r * step * 0.40f;
        for (int i = 0; i < glyphs.Length; i++) {
            // Minus π/2 puts the first glyph at the top at phase 0, since screen Y points down.
            float ang = _phase + i * step - MathF.PI / 2f;
            var p = new Vector2(c.X + MathF.Cos(ang) * r, c.Y + MathF.Sin(ang) * r);
            // Size pulses between 0.8 and 1.0. The 0.7 rad offset per medallion keeps them out of
            // step.
            float pulse = 0.9f + 0.1f * MathF.Sin(_phase * 3.1f + i * 0.7f);
            float sd = s * pulse;

            // Four glow rings, largest first, at 2.2, 1.9, 1.6 and 1.3 times the disc.
            for (int k = 4; k >= 1; k--)
                dl.AddCircleFilled(p, sd * (1f + k * 0.3f), Col(Ember, 0.05f * a), 32);

            dl.AddCircleFilled(p, sd, Col(Disc, 0.96f * a), 32);
            dl.AddCircleFilled(p, sd * 0.74f, Col(Vector3.Lerp(Disc, Core, 0.5f), 0.95f * a), 32);
            dl.AddCircle(p, sd, Col(Core, 0.55f * a), 32, Math.Max(1f, sd * 0.06f));

            char ch = glyphs[i];
            if (ch != ' ') {
                // The given font is pushed so the glyph is measured and drawn
                // with it rather than with whatever font is current.
                string glyph = ch.ToString();
                if (font is { } f) ImGui.PushFont(f);
                Vector2 ts = ImGui.CalcTextSize(glyph);
                dl.AddText(new Vector2(p.X - ts.X * 0.5f, p.Y - ts.Y * 0.5f),
                           Col(Ink, MathF.Min(1f, a * 1.6f)), glyph);
                if (font is not null) ImGui.PopFont();
            }
        }
    }

    /// <summary>
    /// Every colour here passes through this helper, so any alpha product is clamped to 0..1.
    /// </summary>
    private static uint Col(Vector3 rgb, float a) =>
        ImGui.ColorConvertFloat4ToU32(new Vector4(rgb.X, rgb.Y, rgb.Z, Math.Clamp(a, 0f, 1f)));
}
