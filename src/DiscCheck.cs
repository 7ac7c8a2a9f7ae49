// Before loading, check that the parts of the original disc the recompiled
// game will ask for are actually there.
//
// Why bother: a recompiled game running off a corrupt or incomplete image, or
// simply the wrong game, does not fail where the problem is. It fails minutes
// later, somewhere unrelated, and looks like an engine bug. Checking up front
// turns that into one plain sentence instead.
//
// Options to check come from the recompiler's own config, so adding an overlay
// there does not require touching this.
//
// Kept free of UI: it gets the filesystem and a file map and returns what is
// missing.

using System.Collections.Generic;
using RecompOne.Recompiler.Config;
using RecompOne.Runtime.Cdrom;

namespace TenchuSARecomp;

public static class DiscCheck {
    /// <summary>
    /// Paths the checker was asked for but that are not on the disc.
    /// Empty means nothing is known to be missing.
    /// </summary>
    public static IReadOnlyList<string> FindMissing(CueFs fs, string bootExe, RecompOneConfig cfg) {
        var missing = new List<string>();
        // The boot executable goes on the list first. A missing boot file does not stop the scan,
        // so every missing overlay is still reported with it.
        if (!Exists(fs, bootExe)) missing.Add(bootExe);
        // Nothing is deduplicated. Two overlays naming the same missing file put that file on the
        // list twice.
        foreach (OverlayConfig o in cfg.Overlays) {
            // Only overlays that name a file are checked.
            if (!string.IsNullOrWhiteSpace(o.File) && !Exists(fs, o.File)) missing.Add(o.File);
        }
        return missing;
    }

    private static bool Exists(CueFs fs, string path) {
        // Any exception from the lookup counts as "missing", so an unreadable image yields a list
        // and never a throw. Where the file sits is discarded; only presence matters.
        try { return fs.Locate(path, out _, out _); }
        catch { return false; }
    }
}
