// Stand-in for the RecompOne runtime (served by no registry): its notices, and a boot that does
// not run the recompiled game but shows a plain game screen naming what it booted, until the
// window closes.

using System.Numerics;
using ImGuiNET;
using RecompOne.Runtime.Host.Window;

namespace RecompOne.Runtime;

public static class Runtime {
    private const string NoticeId = "Notice##runtime";
    private static string _notice = "";
    private static bool _noticeRequested;

    /// <summary>A modal notice with OK, drawn by the host from the next frame on.</summary>
    public static void ShowNotice(string text) { _notice = text; _noticeRequested = true; }

    internal static void DrawNotice() {
        if (_noticeRequested) { ImGui.OpenPopup(NoticeId); _noticeRequested = false; }
        if (!ImGui.BeginPopupModal(NoticeId)) return;
        ImGui.TextUnformatted(_notice);
        ImGui.Spacing();
        if (ImGui.Button("OK", new Vector2(120, 0))) ImGui.CloseCurrentPopup();
        ImGui.EndPopup();
    }

    /// <summary>Boots bootExe from the disc and runs until the window closes.</summary>
    public static void Boot(string disc, string bootExe) {
        HostWindow.Panels.Add(new GameScreen($"Booted {bootExe} from {disc}"));
        HostWindow.RunWhile(() => true);
        HostWindow.Close();
    }

    private sealed class GameScreen(string text) : IPanel {
        public string Name => "Game";
        public bool IsOpen { get; set; } = true;

        public void Draw() {
            ImGuiViewportPtr vp = ImGui.GetMainViewport();
            ImGui.SetNextWindowPos(vp.WorkPos);
            ImGui.SetNextWindowSize(vp.WorkSize);
            if (ImGui.Begin("##game", ImGuiWindowFlags.NoDecoration | ImGuiWindowFlags.NoSavedSettings |
                    ImGuiWindowFlags.NoBringToFrontOnFocus))
                ImGui.TextUnformatted(text);
            ImGui.End();
        }
    }
}
