// Stand-in for the RecompOne runtime's host window (the runtime is served by no registry): a
// raylib window that draws Dear ImGui, the panels, menus and popups the launcher hands it, and
// the fonts the user supplies. One frame routine, Frame, draws everything; tests drive it headless.

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using ImGuiNET;
using Raylib_cs;

namespace RecompOne.Runtime.Host.Window;

/// <summary>Something the host draws every frame while it is open.</summary>
public interface IPanel {
    string Name { get; }
    bool IsOpen { get; set; }
    void Draw();
}

/// <summary>
/// Fonts the user supplies; the host ships none. A display font gives Title, Subtitle and Ui; a
/// font with the seal glyphs is merged into Ui, or into ImGui's default font without a display font.
/// </summary>
public static class HostFonts {
    public const float TitleSize = 64f;
    public static ImFontPtr? Title { get; private set; }
    public static ImFontPtr? Subtitle { get; private set; }
    public static ImFontPtr? Ui { get; private set; }
    public static bool Loaded { get; private set; }
    public static bool ExtraGlyphsAvailable { get; private set; }

    internal static unsafe void Load(ImFontAtlasPtr atlas, string? display, string? glyphs) {
        atlas.AddFontDefault();
        Title = Subtitle = Ui = null;
        Loaded = display != null;
        ExtraGlyphsAvailable = glyphs != null;
        if (display != null) Ui = atlas.AddFontFromFileTTF(Need(display), 24f);
        if (glyphs != null) {
            var merge = new ImFontConfigPtr(ImGuiNative.ImFontConfig_ImFontConfig()) { MergeMode = true, OversampleH = 1 };
            atlas.AddFontFromFileTTF(Need(glyphs), Ui.HasValue ? 24f : 13f, merge, atlas.GetGlyphRangesJapanese());
            merge.Destroy();
        }
        if (display == null) return;
        Title = atlas.AddFontFromFileTTF(display, TitleSize);
        Subtitle = atlas.AddFontFromFileTTF(display, 30f);
    }

    private static string Need(string path) =>
        File.Exists(path) ? path : throw new FileNotFoundException("font not found", path);
}

/// <summary>Menus for the main menu bar, one per name, and windows drawn every frame.</summary>
public static class MenuRegistry {
    internal static readonly List<(string Name, Action Draw)> Menus = new();
    internal static readonly List<Action> Windows = new();

    public static void Register(string name, Action drawItems) => Menus.Add((name, drawItems));
    public static void RegisterWindow(Action draw) => Windows.Add(draw);
}

/// <summary>The popup with the folder where the recompiled build is kept.</summary>
public sealed class BuildPickerPopup {
    private const string PopupId = "Recompiled game location##buildpicker";
    public static BuildPickerPopup? Instance { get; internal set; }
    public string Folder { get; private set; }
    private string _edit = "";
    private bool _requested;

    public BuildPickerPopup(string folder) { Folder = folder; }

    public void Show() { _edit = Folder; _requested = true; }

    internal void Draw() {
        if (_requested) { ImGui.OpenPopup(PopupId); _requested = false; }
        if (!ImGui.BeginPopupModal(PopupId)) return;
        ImGui.TextUnformatted("Folder where the recompiled build is kept:");
        ImGui.SetNextItemWidth(520f);
        ImGui.InputText("##folder", ref _edit, 1024);
        if (ImGui.Button("OK", new Vector2(120, 0))) { Folder = _edit; ImGui.CloseCurrentPopup(); }
        ImGui.SameLine();
        if (ImGui.Button("Cancel", new Vector2(120, 0))) ImGui.CloseCurrentPopup();
        ImGui.EndPopup();
    }
}

public static class HostWindow {
    public static readonly List<IPanel> Panels = new();
    private static readonly (KeyboardKey Raylib, ImGuiKey ImGui)[] Keys = {
        (KeyboardKey.Up, ImGuiKey.UpArrow), (KeyboardKey.Down, ImGuiKey.DownArrow),
        (KeyboardKey.Left, ImGuiKey.LeftArrow), (KeyboardKey.Right, ImGuiKey.RightArrow),
        (KeyboardKey.Enter, ImGuiKey.Enter), (KeyboardKey.Space, ImGuiKey.Space),
        (KeyboardKey.Escape, ImGuiKey.Escape), (KeyboardKey.Tab, ImGuiKey.Tab),
        (KeyboardKey.Backspace, ImGuiKey.Backspace), (KeyboardKey.Delete, ImGuiKey.Delete),
    };

    /// <summary>
    /// The ImGui context with keyboard navigation, no ini file, the user's fonts and a built atlas,
    /// and the build picker.
    /// </summary>
    public static unsafe void CreateContext(string? displayFont, string? glyphFont) {
        ImGui.CreateContext();
        ImGuiIOPtr io = ImGui.GetIO();
        io.NativePtr->IniFilename = null;
        io.ConfigFlags |= ImGuiConfigFlags.NavEnableKeyboard;
        HostFonts.Load(io.Fonts, displayFont, glyphFont);
        io.Fonts.Build();
        BuildPickerPopup.Instance = new BuildPickerPopup(Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "RecompOne", "build"));
    }

    /// <summary>Everything the host draws in one frame, between NewFrame and Render.</summary>
    public static void Frame() {
        if (MenuRegistry.Menus.Count > 0 && ImGui.BeginMainMenuBar()) {
            foreach (string name in MenuRegistry.Menus.Select(m => m.Name).Distinct()) {
                if (!ImGui.BeginMenu(name)) continue;
                foreach (var m in MenuRegistry.Menus.Where(m => m.Name == name)) m.Draw();
                ImGui.EndMenu();
            }
            ImGui.EndMainMenuBar();
        }
        foreach (IPanel p in Panels) if (p.IsOpen) p.Draw();
        foreach (Action w in MenuRegistry.Windows) w();
        Runtime.DrawNotice();
        BuildPickerPopup.Instance?.Draw();
    }

    public static unsafe void Open(string title, string? displayFont, string? glyphFont) {
        Raylib.SetConfigFlags(ConfigFlags.ResizableWindow | ConfigFlags.VSyncHint);
        Raylib.InitWindow(1280, 720, title);
        // Escape belongs to ImGui's navigation, not to closing the window.
        Raylib.SetExitKey(KeyboardKey.Null);
        Raylib.SetTargetFPS(60);
        CreateContext(displayFont, glyphFont);
        ImFontAtlasPtr fonts = ImGui.GetIO().Fonts;
        fonts.GetTexDataAsRGBA32(out byte* pixels, out int w, out int h);
        Texture2D tex = Raylib.LoadTextureFromImage(new Image {
            Data = pixels, Width = w, Height = h, Mipmaps = 1, Format = PixelFormat.UncompressedR8G8B8A8,
        });
        fonts.SetTexID((IntPtr)tex.Id);
    }

    /// <summary>Runs frames while keepGoing holds. False when the user closed the window.</summary>
    public static bool RunWhile(Func<bool> keepGoing) {
        while (keepGoing()) {
            if (Raylib.WindowShouldClose()) return false;
            ImGuiIOPtr io = ImGui.GetIO();
            io.DisplaySize = new Vector2(Raylib.GetScreenWidth(), Raylib.GetScreenHeight());
            io.DeltaTime = MathF.Max(Raylib.GetFrameTime(), 1e-4f);
            io.AddMousePosEvent(Raylib.GetMouseX(), Raylib.GetMouseY());
            for (int b = 0; b < 3; b++) io.AddMouseButtonEvent(b, Raylib.IsMouseButtonDown((MouseButton)b));
            io.AddMouseWheelEvent(0, Raylib.GetMouseWheelMove());
            // ImGui 1.89 presses a focused button with Space only; Enter presses it too here.
            foreach (var k in Keys)
                io.AddKeyEvent(k.ImGui, Raylib.IsKeyDown(k.Raylib) ||
                    (k.ImGui == ImGuiKey.Space && Raylib.IsKeyDown(KeyboardKey.Enter)));
            for (int c; (c = Raylib.GetCharPressed()) != 0;) io.AddInputCharacter((uint)c);

            ImGui.NewFrame();
            Frame();
            ImGui.Render();
            Raylib.BeginDrawing();
            Raylib.ClearBackground(Color.Black);
            Draw(ImGui.GetDrawData());
            Raylib.EndDrawing();
        }
        return true;
    }

    public static void Close() => Raylib.CloseWindow();

    /// <summary>ImGui's triangles through raylib's batch: one draw per command, clipped to its rectangle.</summary>
    private static unsafe void Draw(ImDrawDataPtr data) {
        Rlgl.DrawRenderBatchActive();
        Rlgl.DisableBackfaceCulling();
        Rlgl.EnableScissorTest();
        for (int n = 0; n < data.CmdListsCount; n++) {
            ImDrawListPtr list = data.CmdListsRange[n];
            var verts = (ImDrawVert*)list.VtxBuffer.Data;
            var indices = (ushort*)list.IdxBuffer.Data;
            for (int c = 0; c < list.CmdBuffer.Size; c++) {
                ImDrawCmdPtr cmd = list.CmdBuffer[c];
                Vector4 r = cmd.ClipRect;
                // GL's scissor counts from the bottom of the window.
                Rlgl.Scissor((int)r.X, Raylib.GetScreenHeight() - (int)r.W, (int)(r.Z - r.X), (int)(r.W - r.Y));
                // Begin resets the batch's texture when the mode changes, so the texture comes after.
                Rlgl.Begin((int)DrawMode.Triangles);
                Rlgl.SetTexture((uint)cmd.TextureId);
                for (uint i = 0; i < cmd.ElemCount; i++) {
                    if (i % 3 == 0) Rlgl.CheckRenderBatchLimit(3);
                    ImDrawVert v = verts[cmd.VtxOffset + indices[cmd.IdxOffset + i]];
                    Rlgl.Color4ub((byte)v.col, (byte)(v.col >> 8), (byte)(v.col >> 16), (byte)(v.col >> 24));
                    Rlgl.TexCoord2f(v.uv.X, v.uv.Y);
                    Rlgl.Vertex2f(v.pos.X, v.pos.Y);
                }
                Rlgl.End();
                Rlgl.DrawRenderBatchActive();
            }
        }
        Rlgl.SetTexture(0);
        Rlgl.DisableScissorTest();
        Rlgl.EnableBackfaceCulling();
    }
}
