/*
 * Drives the host window's frame routine in a headless ImGui context, so tests can feed key and
 * mouse events and inspect the result. Start resets the context and the static panel list, and
 * every input helper spreads its events over whole frames. Test parallelization is disabled for
 * the assembly because every test shares this one global context.
 */
using System.Numerics;
using ImGuiNET;
using RecompOne.Runtime.Host.Window;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TenchuSARecomp.Tests;

/// <summary>Runs the host's frame routine in a headless ImGui context, with keys and clicks.</summary>
internal static class Gui {
    /// <summary>
    /// Any earlier context is destroyed first so each test starts fresh, and a 1280x720 display at
    /// 60 fps is set before the first frame runs.
    /// </summary>
    public static void Start(string? glyphFont = null) {
        if (ImGui.GetCurrentContext() != System.IntPtr.Zero) ImGui.DestroyContext();
        HostWindow.Panels.Clear();
        HostWindow.CreateContext(null, glyphFont);
        ImGuiIOPtr io = ImGui.GetIO();
        io.DisplaySize = new Vector2(1280, 720);
        io.DeltaTime = 1f / 60f;
        Frame();
    }

    public static void Frame() {
        ImGui.NewFrame();
        HostWindow.Frame();
        ImGui.Render();
    }

    /// <summary>Asked within a frame, at the top level where the host draws popups.</summary>
    public static bool PopupOpen(string id) {
        ImGui.NewFrame();
        HostWindow.Frame();
        bool open = ImGui.IsPopupOpen(id);
        ImGui.Render();
        return open;
    }

    public static void Press(params ImGuiKey[] keys) {
        foreach (ImGuiKey k in keys) {
            // Down and up go in separate frames, so ImGui sees both a press and a release for each
            // key.
            ImGui.GetIO().AddKeyEvent(k, true); Frame();
            ImGui.GetIO().AddKeyEvent(k, false); Frame();
        }
    }

    public static void Click(float x, float y) {
        // The move, press and release each take their own frame, so the click lands at the new
        // position.
        ImGui.GetIO().AddMousePosEvent(x, y); Frame();
        ImGui.GetIO().AddMouseButtonEvent(0, true); Frame();
        ImGui.GetIO().AddMouseButtonEvent(0, false); Frame();
    }
}
