// Launcher-only splash screen: title, version, Play / About / Exit.

using System;
using System.Numerics;
using ImGuiNET;
using RecompOne.Runtime.Host.Window;

namespace TenchuSARecomp;

/// <summary>
/// Fullscreen launcher panel that draws either the title menu or the About page each frame while
/// IsOpen; pressing Play or Exit stores the choice and clears IsOpen, after which Draw returns at
/// once.
/// </summary>
public sealed class SplashScreen : IPanel {
    public string Name => "Launcher";
    public bool IsOpen { get; set; } = true;
    /// <summary>
    /// Written only by Close, so it stays None while the panel is still open.
    /// </summary>
    public SplashChoice Choice { get; private set; } = SplashChoice.None;

    private readonly KujiBackground _kuji = new();
    /// <summary>
    /// Focus is requested only on the first drawn frame; asking every frame would keep pulling
    /// focus back to this window.
    /// </summary>
    private bool _focusWindowPending = true;
    /// <summary>
    /// Selects the page: About sets it, Back clears it, and Draw checks it each frame.
    /// </summary>
    private bool _credits;
    /// <summary>
    /// Starts true and is set again by Back, so Play gets keyboard focus on first show and after
    /// each return from About.
    /// </summary>
    private bool _focusPending = true;

    /// <summary>How far the title's two lines are pulled together. It follows
    /// the size of the display face, so the gap tracks it instead of staying a
    /// magic number that looks right at one size.</summary>
    private static float TitleLineTighten =>
        (HostFonts.Title.HasValue ? HostFonts.TitleSize : 20f) * 0.34f;

    private const string TitleTop = "TENCHU";
    private const string TitleBottom = "STEALTH ASSASSINS";
    private const string Subtitle = "Recompilation";
    private const string AppVersion = "0.1.0";
    private const string WindowId = "##splash";

    private static readonly Vector4 Bg        = new(0.110f, 0.110f, 0.120f, 1f);
    private static readonly Vector4 Text      = new(0.940f, 0.940f, 0.950f, 1f);
    private static readonly Vector4 Dim       = new(0.720f, 0.730f, 0.750f, 1f);
    private static readonly Vector4 Accent    = new(0.920f, 0.720f, 0.350f, 1f);
    private static readonly Vector4 Btn       = new(0.220f, 0.230f, 0.260f, 1f);
    private static readonly Vector4 BtnHov    = new(0.340f, 0.360f, 0.400f, 1f);
    private static readonly Vector4 BtnAct    = new(0.480f, 0.510f, 0.560f, 1f);
    private static readonly Vector4 Border    = new(0.450f, 0.470f, 0.510f, 1f);
    private static readonly Vector4 Warn      = new(1.000f, 0.760f, 0.300f, 1f);

    // Title colours: a warm near-white core over a dark red glow.
    private static readonly Vector4 TitleCore = new(0.98f, 0.97f, 0.96f, 1f);
    /// <summary>
    /// Also used as the navigation highlight in Draw, so the keyboard focus frame around a button
    /// takes the title's red.
    /// </summary>
    private static readonly Vector4 TitleGlow = new(0.78f, 0.16f, 0.18f, 1f);

    public void Draw() {
        if (!IsOpen) return;

        // One fullscreen window rather than a modal popup.
        ImGuiViewportPtr vp = ImGui.GetMainViewport();
        // Position and size are set every frame to the viewport's work area, so the window keeps
        // covering it after the host window changes size.
        ImGui.SetNextWindowPos(vp.WorkPos);
        ImGui.SetNextWindowSize(vp.WorkSize);
        if (_focusWindowPending) { ImGui.SetNextWindowFocus(); _focusWindowPending = false; }

        ImGui.PushStyleColor(ImGuiCol.WindowBg, Bg);
        ImGui.PushStyleColor(ImGuiCol.Text, Text);
        ImGui.PushStyleColor(ImGuiCol.Button, Btn);
        ImGui.PushStyleColor(ImGuiCol.ButtonHovered, BtnHov);
        ImGui.PushStyleColor(ImGuiCol.ButtonActive, BtnAct);
        ImGui.PushStyleColor(ImGuiCol.Border, Border);
        ImGui.PushStyleColor(ImGuiCol.NavHighlight, TitleGlow);
        // Seven colours and two style variables are pushed here; the PopStyleColor(7) and
        // PopStyleVar(2) after End must change with any push added or removed.
        ImGui.PushStyleVar(ImGuiStyleVar.FrameBorderSize, 1f);
        ImGui.PushStyleVar(ImGuiStyleVar.FrameRounding, 3f);

        // NoSavedSettings keeps the window out of ImGui's saved layout, and NoNavFocus keeps
        // navigation from moving focus to it.
        if (ImGui.Begin(WindowId, ImGuiWindowFlags.NoTitleBar | ImGuiWindowFlags.NoResize |
                ImGuiWindowFlags.NoMove | ImGuiWindowFlags.NoScrollbar | ImGuiWindowFlags.NoCollapse |
                ImGuiWindowFlags.NoSavedSettings | ImGuiWindowFlags.NoNavFocus)) {
            // The seal ring, behind the menu.
            Vector2 winSize = ImGui.GetContentRegionAvail();
            // Drawn before the menu on the same draw list, so the menu lands on top. For a 1280 by
            // 720 content region the ring is centred at (640, 374.4) from the window position with
            // radius 216; no text is passed, so KujiBackground picks the seal glyphs or its Latin
            // fallback.
            _kuji.Draw(ImGui.GetWindowDrawList(),
                       ImGui.GetWindowPos() + new Vector2(winSize.X * 0.5f, winSize.Y * 0.52f),
                       MathF.Min(winSize.X, winSize.Y) * 0.30f, 0.55f, font: HostFonts.Ui);

            if (_credits) DrawCredits();
            else DrawMenu();
        }
        // End is called whether or not Begin returned true, as ImGui requires, and the style pops
        // follow it to match the pushes made before Begin.
        ImGui.End();

        ImGui.PopStyleVar(2);
        ImGui.PopStyleColor(7);
    }

    /// <summary>
    /// The calling button still finishes drawing the current frame; the cleared IsOpen only takes
    /// effect on the next Draw.
    /// </summary>
    private void Close(SplashChoice choice) {
        Choice = choice;
        IsOpen = false;
    }

    private void DrawMenu() {
        float width = ImGui.GetContentRegionAvail().X;

        // Title: "TENCHU" over "STEALTH ASSASSINS", each line centred and
        // drawn with a glow.
        ImGui.Dummy(new Vector2(0, ImGui.GetContentRegionAvail().Y * 0.18f));

        // Push and Pop test the same nullable font, so with no title font loaded both do nothing
        // and the line uses the current font.
        Push(HostFonts.Title);
        GlowCentered(TitleTop, width, TitleCore, TitleGlow);
        Pop(HostFonts.Title);
        // Pull the two title lines closer together.
        ImGui.SetCursorPosY(ImGui.GetCursorPosY() - TitleLineTighten);
        // The cursor was just pulled up by TitleLineTighten: with no title font that is 20 × 0.34
        // = 6.8 pixels, so this line sits closer under TENCHU.
        Push(HostFonts.Subtitle);
        GlowCentered(TitleBottom, width, TitleCore, TitleGlow);
        Pop(HostFonts.Subtitle);

        ImGui.Dummy(new Vector2(0, 10));
        Push(HostFonts.Ui);
        ImGui.PushStyleColor(ImGuiCol.Text, Accent);
        Centered(Subtitle, width);
        ImGui.PopStyleColor();
        Pop(HostFonts.Ui);

        ImGui.Dummy(new Vector2(0, 40));
        Push(HostFonts.Ui);
        // Buttons are 58 pixels tall when the UI font is loaded and 46 without it; the width is
        // 320 either way.
        var buttonSize = new Vector2(320f, HostFonts.Ui.HasValue ? 58f : 46f);
        if (CenteredButton("Play Game", buttonSize, width)) Close(SplashChoice.Play);
        // SetKeyboardFocusHere(-1) applies to the last item, so it must directly follow the Play
        // button. Unlike SetItemDefaultFocus it also works when the window is not appearing, as
        // after Back, and shows the focus so the first Enter presses Play.
        if (_focusPending) { ImGui.SetKeyboardFocusHere(-1); _focusPending = false; }
        ImGui.Dummy(new Vector2(0, 8));
        // The About page appears from the next frame; the rest of this menu is still drawn in the
        // current one.
        if (CenteredButton("About", buttonSize, width)) _credits = true;
        ImGui.Dummy(new Vector2(0, 8));
        if (CenteredButton("Exit", buttonSize, width)) Close(SplashChoice.Exit);
        Pop(HostFonts.Ui);

        ImGui.Dummy(new Vector2(0, 28));
        // Centered never wraps, so in a region narrower than this line the offset is zero and the
        // text runs from the left edge.
        Centered("Requires your own Tenchu: Stealth Assassins (USA) disc. No game data is distributed.", width, dim: true);
    }

    private void DrawCredits() {
        ImGui.Dummy(new Vector2(0, 12));
        float width = ImGui.GetContentRegionAvail().X;
        ImGui.PushStyleColor(ImGuiCol.Text, Accent);
        Centered("About Recompilation", width);
        ImGui.PopStyleColor();
        Centered("v" + AppVersion, width, dim: true);
        ImGui.Separator();

        // The child takes all height but 60 pixels, leaving room for the separator and Back
        // button; longer credits scroll inside it. EndChild follows whatever BeginChild returns.
        if (ImGui.BeginChild("##creditsbody", new Vector2(0, ImGui.GetContentRegionAvail().Y - 60f))) {
            Section("Work in progress");
            ImGui.PushStyleColor(ImGuiCol.Text, Warn);
            ImGui.TextWrapped("This is an early, incomplete recompilation and it has not been played through. Expect to run into problems, including ones serious enough to block progress. Save often, and keep more than one save.");
            ImGui.PopStyleColor();

            Section("Recompilation engine");
            Item("RecompOne", "by Northgate Studio -- the recompiler and runtime this is built on (MIT). This project uses a fork of it, shared with the Alien Resurrection recompilation. Not affiliated with or endorsed by them.");

            Section("Original game");
            Item("Tenchu: Stealth Assassins", "developed by Acquire, published by Activision in North America. All game code, assets and trademarks belong to their respective owners. This launcher distributes none of them -- it recompiles the disc you already own, on your own machine.");

            Section("Libraries");
            Item("Dear ImGui", "by Daniel Verhoef and contributors (MIT)");
            Item("Silk.NET", "by the .NET Foundation and contributors (MIT)");
            Item("NativeFileDialogSharp", "bindings for nativefiledialog (zlib)");
            Item("MonoMod", "runtime detour library (MIT)");
            Item(".NET / Roslyn", "by Microsoft (MIT)");

            Section("Assets");
            Item("SDL_GameControllerDB", "community controller mappings");
            Item("Shinonome 16dot font", "by Haruto Kimura (public domain), maintained by /efont/ -- the source of the BIOS character fonts");
            if (HostFonts.Loaded) Item("Display font", "supplied by you; not distributed with this launcher.");

            Section("This port");
            Item("Engine fixes and launcher", "built on the RecompOne fork maintained for this project.");
            ImGui.Dummy(new Vector2(0, 8));
            ImGui.TextWrapped("Licenses differ between components. See each project's own license for the terms that apply to it.");
        }
        ImGui.EndChild();

        ImGui.Separator();
        // Back also re-arms _focusPending, so on the menu's next frame keyboard focus lands on
        // Play again.
        if (CenteredButton("Back", new Vector2(160f, 34f), ImGui.GetContentRegionAvail().X)) {
            _credits = false;
            _focusPending = true;
        }
    }

    // -- helpers -------------------------------------------------------------

    private static void Push(ImFontPtr? f) { if (f is { } h) ImGui.PushFont(h); }
    private static void Pop(ImFontPtr? f) { if (f is not null) ImGui.PopFont(); }

    /// <summary>
    /// A line with a dark red glow behind a warm near-white core. ImGui has no
    /// shadows or blur, so the halo is the same text repeated offset in a ring at
    /// low alpha. Centered by hand within the given width.
    /// </summary>
    private static void GlowCentered(string text, float width, Vector4 core, Vector4 glow) {
        // Measured with whatever font the caller has pushed, so that font must be pushed before
        // this call.
        Vector2 ts = ImGui.CalcTextSize(text);
        Vector2 p = ImGui.GetCursorScreenPos();
        // For a width of 800 and text 300 wide the line starts 250 pixels in; text wider than the
        // width starts at the left edge.
        p.X += MathF.Max(0f, (width - ts.X) * 0.5f);
        ImDrawListPtr dl = ImGui.GetWindowDrawList();

        // Two rings: a wide soft one, then a tighter brighter one.
        (float radius, float alpha)[] rings = { (4f, 0.16f), (2f, 0.30f) };
        // Each ring draws the text 8 times at 45 degree steps around the centre, 16 glow copies in
        // all, before the core copy goes on top.
        foreach (var (r, a) in rings) {
            // Only the alpha of the glow colour is replaced: 0.16 for the wide ring, 0.30 for the
            // tight one.
            uint c = ImGui.GetColorU32(glow with { W = a });
            const int steps = 8;
            for (int i = 0; i < steps; i++) {
                float ang = MathF.Tau * i / steps;
                dl.AddText(p + new Vector2(MathF.Cos(ang) * r, MathF.Sin(ang) * r), c, text);
            }
        }
        dl.AddText(p, ImGui.GetColorU32(core), text);
        // Draw list calls do not move the layout cursor, so this Dummy reserves the text's size
        // and the next item goes below it.
        ImGui.Dummy(ts);
    }

    private static void Section(string s) {
        ImGui.Dummy(new Vector2(0, 6));
        ImGui.PushStyleColor(ImGuiCol.Text, Accent);
        ImGui.TextUnformatted(s);
        ImGui.PopStyleColor();
        ImGui.Spacing();
    }

    private static void Item(string name, string detail) {
        ImGui.Bullet(); ImGui.SameLine(); ImGui.TextUnformatted(name);
        ImGui.Indent();
        ImGui.PushStyleColor(ImGuiCol.Text, Dim);
        ImGui.TextWrapped(detail);
        ImGui.PopStyleColor();
        ImGui.Unindent();
    }

    private static void Centered(string text, float width, bool dim = false) {
        Vector2 ts = ImGui.CalcTextSize(text);
        // Shifts the cursor by half the spare width, clamped at zero, so text is centred but never
        // pushed left of where the cursor was.
        ImGui.SetCursorPosX(ImGui.GetCursorPosX() + MathF.Max(0f, (width - ts.X) * 0.5f));
        if (dim) ImGui.PushStyleColor(ImGuiCol.Text, Dim);
        ImGui.TextUnformatted(text);
        if (dim) ImGui.PopStyleColor();
    }

    private static bool CenteredButton(string label, Vector2 size, float width) {
        // Same centring by the button's fixed width: a 320 wide button in an 800 wide region moves
        // 240 pixels right.
        ImGui.SetCursorPosX(ImGui.GetCursorPosX() + MathF.Max(0f, (width - size.X) * 0.5f));
        return ImGui.Button(label, size);
    }
}
