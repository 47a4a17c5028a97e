/*
 * Drives the loaded plugin through the World and Launcher text commands and checks four things:
 * its startup registration, its settings file, the F8 settings panel, and the menu art and
 * ambience. Each test calls World.Load first, then issues commands such as key, click, state and
 * host. It reads the results back from World.Show lines, Run output and Plugin.Instance settings.
 * Launcher.Frames advances the game so that setting changes and animations take effect before the
 * next assertion, and Launcher.Load restarts the plugin so that saved values can be checked.
 */
using System.IO;
using System.Linq;
using CyvoLio.Halloween;
using Xunit;

public class PluginTests
{
    [Fact]
    public void LoadRegistersTheCardAndWritesTheDefaults()
    {
        World.Load();
        Assert.Contains("Trick or Treat (cyvolio.halloween) artwork 128x128", World.Run("cards").Split('\n'));
        // Only lines holding " = " are kept, which drops headers and comments. The expected array
        // is in file order, and Enabled appears twice because the file holds two such keys.
        var settings = File.ReadAllLines("BepInEx/config/cyvolio.halloween.cfg").Where(l => l.Contains(" = ")).ToArray();
        Assert.Equal(new[] { "Enabled = True", "CardDecorations = True", "MenuDecorations = True", "SpookyMenuAmbience = False", "Enabled = True", "TreatChancePercent = 65", "RefillSeconds = 10" }, settings);
    }

    [Fact]
    public void F8PanelFlipsSettingsGatesHostButtonsAndSavesAcrossARestart()
    {
        World.Load();
        World.Run("key f8");
        World.Run("click Halloween enabled");
        Assert.Contains(World.Show("Halloween enabled"), l => l.EndsWith("\"Halloween enabled: OFF\""));
        // Before this game hosts, the treat chance button refuses clicks and the value stays at
        // its default of 65.
        Assert.Equal("not interactable: Treat chance", World.Run("click Treat chance"));
        Assert.Equal(65, Plugin.Instance.TreatChance.Value);
        World.Run("host 7811");
        // 65 steps by 5 to 100, then wraps to 0; refill 10 steps to 60, then wraps to 3.
        for (int i = 0; i < 8; i++) World.Run("click Treat chance");
        // Fifty clicks take the refill from 10 to 60 and the fifty-first wraps it to 3.
        for (int i = 0; i < 51; i++) World.Run("click Bucket refill");
        Assert.Equal(0, Plugin.Instance.TreatChance.Value);
        Assert.Equal(3, Plugin.Instance.Cooldown.Value);
        // Save and close removes the panel, and F8 brings back exactly one.
        World.Run("click Save and close");
        Assert.Empty(World.Show("Halloween panel"));
        World.Run("key f8");
        Assert.Single(World.Show("Halloween panel"));

        // After the restart the values match what was saved, not the defaults.
        Launcher.Load();
        Assert.False(Plugin.Instance.Enabled.Value);
        Assert.Equal(0, Plugin.Instance.TreatChance.Value);
    }

    [Fact]
    public void MenuDecorationsShowOnlyInTheMenuAndTheLeavesFall()
    {
        World.Load();
        World.Run("state menu");
        var pictures = World.Show("picture Halloween original");
        // Expected counts are 2 pumpkins, 3 bats, 2 ghosts and 12 leaves, which makes the 19
        // pictures checked below.
        Assert.Equal(new[] { 2, 3, 2, 12 }, new[] { "pumpkin", "bat", "ghost", "leaf" }.Select(kind => pictures.Count(l => l.Contains("original " + kind + " "))));
        Launcher.Frames(50);
        // After 50 frames the leaf lines no longer match the snapshot, so the leaves have moved.
        Assert.NotEqual(pictures.Where(l => l.Contains("leaf")), World.Show("leaf"));
        World.Run("state race");
        // Race state removes every picture, and returning to the menu rebuilds all 19.
        Assert.Empty(World.Show("picture"));
        World.Run("state menu");
        Assert.Equal(19, World.Show("picture").Length);
        // One frame after the setting turns off, the art is gone, so the setting is read while
        // running.
        Plugin.Instance.MenuDecorations.Value = false; Launcher.Frames(1);
        Assert.Empty(World.Show("picture"));
    }

    [Fact]
    public void AmbiencePlaysOnlyInTheMenuWithTheSettingOn()
    {
        World.Load();
        World.Run("state menu");
        // With Music at its default off, nothing plays in the menu.
        Assert.Empty(World.Show("playing"));
        Plugin.Instance.Music.Value = true; Launcher.Frames(1);
        // The clip is 12 s at 22050 Hz, which is 264600 samples.
        Assert.EndsWith("playing \"Halloween original soft ambience\" 12s 22050Hz 264600 samples volume 0.08 loop", World.Show("playing").Single());
        World.Run("state race");
        Assert.Empty(World.Show("playing"));
        // Leaving the menu removes the AudioSource itself, not just its playback.
        Assert.Null(Plugin.Instance.Menu.GetComponent<UnityEngine.AudioSource>());
    }
}
