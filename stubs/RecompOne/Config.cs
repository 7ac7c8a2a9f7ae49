// Stand-in for the RecompOne recompiler's config (the recompiler is served by no registry): only
// what the launcher reads, loaded from the user's plain JSON file. sample-config.json shows one.

using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace RecompOne.Recompiler.Config;

public sealed class RecompOneConfig {
    /// <summary>The executable the console boots first, as the game names it.</summary>
    public string BootExe { get; set; } = "";
    public List<OverlayConfig> Overlays { get; set; } = new();

    public static RecompOneConfig Load(string path) =>
        JsonSerializer.Deserialize<RecompOneConfig>(File.ReadAllText(path),
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true })
        ?? throw new InvalidDataException($"{path}: no config");
}

public sealed class OverlayConfig {
    /// <summary>The overlay's file on the disc; blank for an overlay that is not loaded from one.</summary>
    public string? File { get; set; }
}
