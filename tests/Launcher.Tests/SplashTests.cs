/*
 * Tests the splash screen's keyboard menu and its seal-ring background through the headless Gui
 * helper. Open starts a fresh context, registers a SplashScreen as a host panel and draws it once.
 * Key presses then move the focus and activate items. As the arrow counts show, Play is focused
 * first, About is one step down and Exit is two. Results are read from IsOpen, Choice and the
 * number of ImGui draw lists.
 */
using ImGuiNET;
using Xunit;

namespace TenchuSARecomp.Tests;

public class SplashTests {
    private static SplashScreen Open() {
        Gui.Start();
        var splash = new SplashScreen();
        RecompOne.Runtime.Host.Window.HostWindow.Panels.Add(splash);
        Gui.Frame();
        return splash;
    }

    [Fact]
    public void Play_is_focused_and_pressing_it_closes_with_Play() {
        SplashScreen splash = Open();
        Gui.Press(ImGuiKey.Space);
        Assert.False(splash.IsOpen);
        Assert.Equal(SplashChoice.Play, splash.Choice);
    }

    [Fact]
    public void Exit_closes_with_Exit() {
        SplashScreen splash = Open();
        Gui.Press(ImGuiKey.DownArrow, ImGuiKey.DownArrow, ImGuiKey.Space);
        Assert.False(splash.IsOpen);
        Assert.Equal(SplashChoice.Exit, splash.Choice);
    }

    [Fact]
    public void About_shows_the_credits_and_Back_returns_with_Play_focused() {
        SplashScreen splash = Open();
        // The menu's draw-list count is the baseline for telling when the credits window is shown.
        int menuLists = ImGui.GetDrawData().CmdListsCount;
        Gui.Press(ImGuiKey.DownArrow, ImGuiKey.Space);
        // The credits scroll in a child window of their own.
        Assert.Equal(menuLists + 1, ImGui.GetDrawData().CmdListsCount);
        // From the credits, two downs and Space activate Back, which removes the credits child
        // window again.
        Gui.Press(ImGuiKey.DownArrow, ImGuiKey.DownArrow, ImGuiKey.Space);
        Assert.Equal(menuLists, ImGui.GetDrawData().CmdListsCount);
        Assert.True(splash.IsOpen);
        Gui.Press(ImGuiKey.Space);
        Assert.Equal(SplashChoice.Play, splash.Choice);
    }

    [Fact]
    public unsafe void Seal_ring_shows_the_seals_with_a_glyph_font_and_the_fallback_without() {
        // With this glyph font loaded, every kuji character has a real glyph and Glyphs returns
        // Kuji; without it, Glyphs returns the Latin fallback.
        Gui.Start("/usr/share/fonts/opentype/ipafont-gothic/ipag.ttf");
        Assert.Equal(KujiBackground.Kuji, KujiBackground.Glyphs());
        foreach (char c in KujiBackground.Kuji) Assert.True(ImGui.GetFont().FindGlyphNoFallback(c).NativePtr != null);
        Gui.Start();
        Assert.Equal(KujiBackground.LatinFallback, KujiBackground.Glyphs());
    }
}
