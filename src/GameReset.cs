// "Reset game" from the in-game menu: tear the process down and start a fresh
// one as if the launcher had just been run.
//
// Why restart instead of clearing the machine in place -- the game holds the
// disc, the host window, the audio device and the input subsystem by reference,
// and wiping the bus would not bring those back. A fresh process reaches the
// real cold-boot path, which is what "New" on a console does.
//
// The dialog around it mirrors what the console says about unsaved progress, so
// a reset is never a surprise.

using System;
using System.IO;
using System.Numerics;
using ImGuiNET;
using RecompOne.Runtime;
using RecompOne.Runtime.Host.Window;

namespace TenchuSARecomp;

public static class GameReset {
    /// <summary>
    /// Set by the menu item and read by DrawConfirm. OpenPopup is issued there, under the same
    /// ImGui ID stack as BeginPopupModal, not from inside the menu.
    /// </summary>
    private static bool _requested;
    private const string PopupId = "Reset game##gamereset";

    public static void Register() {
        MenuRegistry.Register("Game", DrawItems);
        MenuRegistry.RegisterWindow(DrawConfirm);
    }

    private static void DrawItems() {
        if (ImGui.MenuItem("Reset game...")) _requested = true;

        // Where the recompiled game itself is held.
        if (ImGui.MenuItem("Recompiled game location..."))
            BuildPickerPopup.Instance?.Show();
        ImGui.Separator();
        ImGui.TextDisabled("Relaunches the launcher for a cold boot.");
        ImGui.TextDisabled("The recompile is cached, so it returns quickly.");
    }

    private static void DrawConfirm() {
        // Cleared as soon as the popup is opened, so one click opens it once.
        if (_requested) { ImGui.OpenPopup(PopupId); _requested = false; }

        ImGuiViewportPtr vp = ImGui.GetMainViewport();
        // Appearing plus a 0.5/0.5 pivot centres the modal on the work area each time it opens,
        // without pinning it on later frames.
        ImGui.SetNextWindowPos(new Vector2(vp.WorkPos.X + vp.WorkSize.X * 0.5f,
            vp.WorkPos.Y + vp.WorkSize.Y * 0.5f), ImGuiCond.Appearing, new Vector2(0.5f, 0.5f));

        if (!ImGui.BeginPopupModal(PopupId)) return;

        ImGui.TextUnformatted("Restart the game from a cold boot?");
        ImGui.Spacing();
        ImGui.TextDisabled("Anything not written to a memory card is lost,");
        ImGui.TextDisabled("exactly as on real hardware.");
        ImGui.Spacing();
        ImGui.Separator();
        ImGui.Spacing();

        if (ImGui.Button("Reset", new Vector2(130, 0))) {
            ImGui.CloseCurrentPopup();
            // On success Restart never returns. On failure it returns here, and EndPopup below
            // still runs.
            Restart();
        }
        ImGui.SameLine();
        if (ImGui.Button("Cancel", new Vector2(130, 0))) ImGui.CloseCurrentPopup();
        ImGui.EndPopup();
    }

    /// <summary>
    /// Start a new instance with the same arguments, then go.
    /// </summary>
    private static void Restart() {
        try {
            // ProcessPath is the dotnet host when launched as `dotnet app.dll`;
            // relaunching with the same arguments covers both that and a host app.
            string exe = Environment.ProcessPath ?? "dotnet";
            // args[0] is the program itself. Under "dotnet app.dll" it is the .dll path.
            string[] args = Environment.GetCommandLineArgs();

            var psi = new System.Diagnostics.ProcessStartInfo {
                FileName = exe,
                UseShellExecute = false,
                WorkingDirectory = Environment.CurrentDirectory,
            };
            // args[0] is the program itself; it is only passed on when the
            // dotnet host needs the .dll to run.
            if (Path.GetFileNameWithoutExtension(exe).Equals("dotnet", StringComparison.OrdinalIgnoreCase))
                psi.ArgumentList.Add(args[0]);
            // Starts at 1 because args[0] was handled above. ArgumentList passes each argument
            // separately, so paths with spaces survive.
            for (int i = 1; i < args.Length; i++) psi.ArgumentList.Add(args[i]);

            Console.WriteLine($"[launcher] reset requested -- relaunching {exe}");
            System.Diagnostics.Process.Start(psi);
        } catch (Exception e) {
            Console.Error.WriteLine($"[launcher] reset failed, staying up: {e.Message}");
            Runtime.ShowNotice("Could not restart:\n" + e.Message);
            // Returning skips Exit, so a failed start leaves this session running.
            return;
        }
        // Reached only after Process.Start returned without throwing.
        Environment.Exit(0);
    }
}
