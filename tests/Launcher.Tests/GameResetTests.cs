using ImGuiNET;
using Xunit;

namespace TenchuSARecomp.Tests;

public class GameResetTests {
    private const string ConfirmId = "Reset game##gamereset";

    static GameResetTests() => GameReset.Register();

    /// <summary>Opens Game in the main menu bar and clicks its nth item.</summary>
    private static void ChooseGameItem(int n) {
        Gui.Start();
        Gui.Click(20, 9);
        Gui.Click(40, 33 + 17 * n);
    }

    [Fact]
    public void Reset_game_opens_the_confirm_and_Cancel_closes_it_without_restarting() {
        ChooseGameItem(0);
        Assert.True(Gui.PopupOpen(ConfirmId));
        // Reset has the focus when the modal opens; Cancel is to its right.
        Gui.Press(ImGuiKey.RightArrow, ImGuiKey.Space);
        Assert.False(Gui.PopupOpen(ConfirmId));
    }

    [Fact]
    public void Recompiled_game_location_opens_the_build_picker() {
        ChooseGameItem(1);
        Assert.True(Gui.PopupOpen("Recompiled game location##buildpicker"));
        Assert.False(Gui.PopupOpen(ConfirmId));
    }
}
