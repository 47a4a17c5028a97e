/*
 * Checks how the plugin reskins placed workshop and chaos objects, how it restores them and how it
 * unhooks on quit, as well as the assembly lookup in ExpandedTypes. Scene tests place objects by
 * name and read their parts back through World.Show. The last space-separated token of each line
 * is either hidden or a colour string. Parts drops the first matched line, which belongs to the
 * placed object, and leaves its child parts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Reflection.Emit;
using CyvoLio.Halloween;
using HarmonyLib;
using SlipSkid.ChaosSystems;
using SlipSkid.RaceWorkshop;
using Xunit;

public class SkinTests
{
    /// <summary>
    /// Colour that every skinned mailbox part and the visible wing parts end with.
    /// </summary>
    const string Purple = "#521F6EFF";
    // The placed object's own line is the first.
    static string[] Parts(string name) => World.Show(name).Skip(1).ToArray();

    [Fact]
    public void HooksSkinCardObjectsAndTurningDecorationsOffRestoresThem()
    {
        World.Load();
        World.Run("state race");
        World.Run("player 0 local");
        World.Run("place Mailbox 0 10");
        World.Run("place Tank Mine 0 40");
        World.Run("place Flight 20 0");
        Assert.All(Parts("Mailbox "), l => Assert.EndsWith(Purple, l));
        // The wing parts alternate: two are hidden and two take Purple.
        Assert.Equal(new[] { "hidden", Purple, "hidden", Purple }, World.Show(" wing (").Select(l => l.Split(' ').Last()));
        // The mine's own shell and warning light are both hidden while the decoration stands in.
        Assert.Equal(new[] { "hidden", "hidden" }, World.Show("Mine shell").Concat(World.Show("Warning light")).Select(l => l.Split(' ').Last()));
        // The stem takes the native warning light's red material.
        Assert.Contains(World.Show("Halloween stem"), l => l.EndsWith("#FF0D0DFF"));

        // One frame after decorations turn off, every Halloween object is gone and the mailbox
        // parts get back their native colours, in order.
        Plugin.Instance.Decorations.Value = false; Launcher.Frames(1);
        Assert.Empty(World.Show("Halloween"));
        Assert.Equal(new[] { "#FFFFFFFF", "#FFFFFFFF", "#FF0D0DFF", "#808085FF" }, Parts("Mailbox ").Select(l => l.Split(' ').Last()));
        Assert.EndsWith("#FF0D0DFF", World.Show("Warning light").Single());

        // Turning decorations on again and running 101 frames reskins the mailbox.
        Plugin.Instance.Decorations.Value = true; Launcher.Frames(101);
        Assert.All(Parts("Mailbox "), l => Assert.EndsWith(Purple, l));
        // After the car drives through the mine's spot and 100 frames pass, no mine decoration
        // remains.
        World.Run("drive 0 0 40 20"); Launcher.Frames(100);
        Assert.Empty(World.Show("Halloween mine decoration"));
    }

    [Fact]
    public void QuitRemovesHooksSkinsPanelAndMenuArt()
    {
        World.Load();
        World.Run("place Mailbox 0 10");
        World.Run("key f8");
        // Before quit, the plugin's Harmony id has live patches.
        Assert.True(Harmony.HasAnyPatches(Plugin.Guid));
        // The quit output names nothing Halloween, and afterwards that Harmony id holds no
        // patches.
        Assert.DoesNotContain("Halloween", Launcher.Run("quit"));
        Assert.False(Harmony.HasAnyPatches(Plugin.Guid));
        // A mailbox placed after quit keeps its native colours.
        World.Run("place Mailbox 0 20");
        Assert.DoesNotContain(Parts("Mailbox "), l => l.EndsWith(Purple));
    }

    [Fact]
    public void ExpandedTypesSearchOnlyTheFirstExactlyNamedAssemblyAndCacheMisses()
    {
        // Builds an in-memory assembly with the given name and no types, to sit ahead of the real
        // one in the list.
        Assembly Empty(string name) => AssemblyBuilder.DefineDynamicAssembly(new AssemblyName(name), AssemblyBuilderAccess.Run);
        var expanded = typeof(WorkshopMailbox).Assembly;
        const string mailbox = "SlipSkid.RaceWorkshop.WorkshopMailbox";
        // An empty assembly with the exact name comes first, and the result is null, so the search
        // stops at the first exact match and never reaches the real assembly.
        Assert.Null(ExpandedTypes.FindInAssembly(new[] { Empty("CyvoLio.Expanded"), expanded }, "CyvoLio.Expanded", mailbox));
        // An assembly whose name differs only in case is passed over, so the real assembly is
        // found.
        Assert.Same(typeof(WorkshopMailbox), ExpandedTypes.FindInAssembly(new[] { Empty("cyvolio.expanded"), expanded }, "CyvoLio.Expanded", mailbox));
        // Type names must match case as well.
        Assert.Null(ExpandedTypes.FindInAssembly(new[] { expanded }, "CyvoLio.Expanded", mailbox.ToLowerInvariant()));

        Assert.Null(ExpandedTypes.Find("SlipSkid.RaceWorkshop.Missing"));
        // Reads the private static cache by reflection to show that a failed lookup is stored
        // under its name too.
        var cache = (Dictionary<string, Type>)typeof(ExpandedTypes).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
        Assert.True(cache.ContainsKey("SlipSkid.RaceWorkshop.Missing"));
    }

    [Fact]
    public void DepotKindsPotatoPadCardAndBridgeRailCountDecideTheSkins()
    {
        World.Load();
        World.Run("place Parts Depot 0 10");
        World.Run("place Fuel Depot 10 10");
        World.Run("place Unclaimed Depot 20 10");
        // Labels follow placement order: kinds 0 and 1 hide the label and kind 2 shows it.
        Assert.Equal(new[] { true, true, false }, World.Show("Depot label").Select(l => l.Contains("hidden")));
        // Switching the kind-2 depot to kind 1 hides its label within one frame.
        UnityEngine.Object.FindObjectsOfType<WorkshopObject>().Single(d => d.kind == 2).SetDepotKind(1); Launcher.Frames(1);
        Assert.All(World.Show("Depot label"), l => Assert.Contains("hidden", l));
        // Switching the first depot from kind 0 to 2 makes its label show.
        UnityEngine.Object.FindObjectsOfType<WorkshopObject>().Single(d => d.kind == 0).SetDepotKind(2); Launcher.Frames(1);
        Assert.Equal(new[] { false, true, true }, World.Show("Depot label").Select(l => l.Contains("hidden")));

        World.Run("place Hot Potato 0 30");
        World.Run("place Holographic Bomb 10 30");
        // Only the hot potato's hologram carries a HalloweenSkin; the holographic bomb's hologram
        // stays plain.
        Assert.Equal(new[] { true, false }, UnityEngine.Object.FindObjectsOfType<ChaosPlaced>().Select(p => p.hologram.GetComponent<HalloweenSkin>() != null));

        // Six guardrails: pumpkins on the first four, gravestones by the first two.
        World.Run("place Drawbridge 0 50");
        Assert.Equal(4, World.Show("Halloween cemetery rail marker").Length);
        Assert.Equal(2, World.Show("Halloween deck gravestone").Length);
    }
}
