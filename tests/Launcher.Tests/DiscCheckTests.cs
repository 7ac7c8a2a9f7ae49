/*
 * Tests that DiscCheck.FindMissing reports which configured boot and overlay files a cue/bin disc
 * image lacks, and that CueFs.Locate gives a file's sector and size. MakeDisc builds an ISO 9660
 * image with DiscUtils, writes it to a bin as MODE1/2048 or padded MODE2/2352 sectors, and writes
 * a one-track cue beside it. Each test then reads the disc back only through CueFs.
 */
using System.IO;
using System.Linq;
using DiscUtils.Iso9660;
using RecompOne.Recompiler.Config;
using RecompOne.Runtime.Cdrom;
using Xunit;

namespace TenchuSARecomp.Tests;

public class DiscCheckTests {
    private const string Boot = @"cdrom:\MAIN.EXE;1";

    /// <summary>Writes a .cue and .bin holding the files, as an ISO 9660 data track in the mode.</summary>
    private static string MakeDisc(string mode, params string[] files) {
        var iso = new CDBuilder();
        foreach (string f in files) iso.AddFile(f, System.Text.Encoding.ASCII.GetBytes("data of " + f));
        var built = new MemoryStream();
        iso.Build(built);
        byte[] image = built.ToArray();
        string dir = Directory.CreateTempSubdirectory("disc").FullName;
        using (FileStream bin = File.Create(Path.Combine(dir, "game.bin"))) {
            // Each 2048-byte block of the image becomes one sector, and MODE2/2352 pads it to 24 +
            // 2048 + 280 = 2352 bytes, so sector s starts at s * 2352 in the bin.
            for (int s = 0; s < image.Length / 2048; s++) {
                // MODE2 sectors: sync, header and subheader before the data, EDC/ECC after it.
                if (mode == "MODE2/2352") bin.Write(new byte[24]);
                bin.Write(image, s * 2048, 2048);
                if (mode == "MODE2/2352") bin.Write(new byte[280]);
            }
        }
        // One binary file holds a single track in the given mode, with index 01 at 00:00:00, so
        // sector 0 is the bin's first byte.
        File.WriteAllText(Path.Combine(dir, "game.cue"), $"FILE \"game.bin\" BINARY\n  TRACK 01 {mode}\n    INDEX 01 00:00:00\n");
        return Path.Combine(dir, "game.cue");
    }

    /// <summary>
    /// One overlay is made per argument, with null and empty names kept so tests can check that
    /// they are skipped.
    /// </summary>
    private static RecompOneConfig Config(params string?[] overlays) =>
        new() { BootExe = Boot, Overlays = overlays.Select(f => new OverlayConfig { File = f }).ToList() };

    [Fact]
    public void Complete_disc_lacks_nothing_whatever_the_name_form() {
        var fs = new CueFs(MakeDisc("MODE2/2352", "MAIN.EXE", @"OVL\STAGE1.BIN", "README.TXT"));
        // The same files are named with a leading backslash, in lower case with forward slashes,
        // and with a ;1 suffix, and all of them must match.
        Assert.Empty(DiscCheck.FindMissing(fs, Boot, Config(@"\OVL\STAGE1.BIN", "ovl/stage1.bin", "README.TXT;1")));
    }

    [Fact]
    public void Missing_files_are_listed_boot_first_repeats_kept_blanks_skipped() {
        var fs = new CueFs(MakeDisc("MODE2/2352", @"OVL\STAGE1.BIN"));
        var cfg = Config(@"cdrom:\OVL\STAGE2.BIN;1", "", @"cdrom:\OVL\STAGE1.BIN;1", @"cdrom:\OVL\STAGE2.BIN;1", null, "STAGE3.BIN");
        // The boot file comes first although it is absent, STAGE2 appears twice because repeats
        // are kept, the blank and null entries are dropped, and STAGE1 is left out because it is
        // on the disc.
        Assert.Equal(new[] { Boot, @"cdrom:\OVL\STAGE2.BIN;1", @"cdrom:\OVL\STAGE2.BIN;1", "STAGE3.BIN" },
                     DiscCheck.FindMissing(fs, Boot, cfg));
    }

    [Fact]
    public void Unreadable_images_list_every_file() {
        string truncated = MakeDisc("MODE2/2352", "MAIN.EXE", "STAGE1.BIN");
        // The bin is cut off partway through a raw sector, so the image can no longer be read
        // whole.
        using (FileStream bin = File.OpenWrite(Path.ChangeExtension(truncated, ".bin"))) bin.SetLength(17 * 2352 + 100);
        string noBin = MakeDisc("MODE1/2048", "MAIN.EXE", "STAGE1.BIN");
        File.Delete(Path.ChangeExtension(noBin, ".bin"));
        string noCue = Path.Combine(Path.GetTempPath(), "no-such-disc.cue");
        // A short bin, a missing bin and a missing cue must each yield the boot file and every
        // overlay.
        foreach (string cue in new[] { truncated, noBin, noCue })
            Assert.Equal(new[] { Boot, "STAGE1.BIN" }, DiscCheck.FindMissing(new CueFs(cue), Boot, Config("STAGE1.BIN")));
    }

    [Theory]
    [InlineData("MODE1/2048", 2048, 0)]
    [InlineData("MODE2/2352", 2352, 24)]
    public void Locate_gives_the_sector_and_size_of_the_file(string mode, int raw, int skip) {
        string cue = MakeDisc(mode, "MAIN.EXE", @"OVL\STAGE1.BIN");
        Assert.True(new CueFs(cue).Locate(@"cdrom:\OVL\STAGE1.BIN;1", out uint sector, out uint size));
        byte[] bin = File.ReadAllBytes(Path.ChangeExtension(cue, ".bin"));
        // The file's bytes start at sector * raw + skip; in MODE2, sector 20 gives 20 * 2352 + 24
        // = 47064.
        Assert.Equal(@"data of OVL\STAGE1.BIN", System.Text.Encoding.ASCII.GetString(bin, (int)sector * raw + skip, (int)size));
    }
}
