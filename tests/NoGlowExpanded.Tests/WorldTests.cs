/*
 * Checks how world pieces, pickables and refinement glow on items and the player respond to
 * settings, using the same scripted Game session with one output per command. Some objects are
 * spawned before "load" to test instances that already exist. Others are spawned after a setting
 * change to test the spawn path. Glows pulls the refinement glow lines out of a show dump so they
 * can be counted or checked on their own.
 */
namespace NoGlowExpanded.Tests;

/// <summary>World objects and refinement glow (jobs 6, 7).</summary>
public sealed class WorldTests : IDisposable
{
    private readonly Game _game = new();

    public void Dispose() => _game.Dispose();

    /// <summary>
    /// Splits on '\n' and keeps only lines containing "refinement glow", so checks ignore light and
    /// particle lines in the same dump.
    /// </summary>
    private static string[] Glows(string shown) => shown.Split('\n').Where(line => line.Contains("refinement glow")).ToArray();

    [Fact]
    public void WorldObjectsFollowTheirSettingsOnEveryLoadedInstance()
    {
        string[] objects = ["piece_magetable", "piece_artisanstation", "Pickable_Mushroom_JotunPuffs", "Pickable_Mushroom_Magecap", "Pickable_Thistle", "Pickable_Mushroom_yellow"];
        // The six spawns come first, followed by load and enter, so the shows start at output[8].
        // The set at position 14 makes output[15] the show of piece_magetable after
        // KeepOriginalEffects.
        var output = _game.Run([.. objects.Select(name => "spawn " + name), "load", "enter", .. objects.Select(name => $"show {name}(Clone)"),
            "set NoGlowExpanded.VanillaGear [Mistlands] piece_magetable = KeepOriginalEffects", "show piece_magetable(Clone)"]);
        // The mage table keeps "Fire Light" on while its Effects light, the LightLod controller
        // and the particles go off. The blank line at the end is part of the expected dump.
        Assert.Equal("""
            piece_magetable(Clone) (world)
              light Effects/Point Light: off
              light controller LightLod Effects/Point Light: off
              particles Effects/Particle System: hidden
              light Fire Light: on

            """, output[8]);
        // Of the Tear particles, only dust stays shown.
        Assert.Equal("""
            piece_artisanstation(Clone) (world)
              light Tear/Point Light: off
              particles Tear/flare: hidden
              particles Tear/smoke_expl: hidden
              particles Tear/pixel flakes: hidden
              particles Tear/dust: shown

            """, output[9]);
        // output[10] is Pickable_Mushroom_JotunPuffs: its light is off but its particles are
        // shown, unlike Magecap at output[11].
        Assert.Contains("light Point Light: off", output[10]);
        Assert.Contains("particles Particle System: shown", output[10]);
        Assert.Contains("particles Particle System: hidden", output[11]);
        Assert.Contains("particles bees: hidden", output[12]);
        Assert.Contains("particles pollen: shown", output[12]);
        // output[13] is the yellow mushroom, whose material glow goes dark.
        Assert.Contains("glow visual: mushroom_yellow_mat dark", output[13]);
        Assert.DoesNotContain(": off", output[15]);
        Assert.DoesNotContain("hidden", output[15]);
    }

    [Fact]
    public void WorldObjectsSpawnedAfterAChangeFollowTheNewSetting()
    {
        // Both settings change before the spawns, so the new objects are created under the new
        // values. output[6] is the thistle and output[7] the mushroom.
        var output = _game.Run("load", "enter", "set NoGlowExpanded.VanillaGear [Black Forest] Pickable_Thistle = SuppressLight",
            "set NoGlowExpanded.VanillaGear [Black Forest] Pickable_Mushroom_yellow = SuppressMaterialGlow", "spawn Pickable_Thistle", "spawn Pickable_Mushroom_yellow",
            "show Pickable_Thistle(Clone)", "show Pickable_Mushroom_yellow(Clone)");
        // SuppressLight turns the light off but leaves the flare shown, while SuppressMaterialGlow
        // darkens the material but leaves the light on.
        Assert.Contains("light Point Light: off", output[6]);
        Assert.Contains("particles flare: shown", output[6]);
        Assert.Contains("light Point Light: on", output[7]);
        Assert.Contains("mushroom_yellow_mat dark", output[7]);
    }

    [Fact]
    public void RefinementGlowToggleHidesEveryGlowNodeAndShowsThemAgain()
    {
        // Glow nodes exist on a dropped item, the right-hand attach and the cape's skin attach
        // before the toggle is enabled, so the toggle must reach nodes that already exist.
        // Equipping SwordDyrnwyn afterwards checks a newly equipped item at output[9].
        var output = _game.Run("load", "enter", "drop SwordMistwalker", "equip SwordMistwalker", "wear CapeFeather",
            "set NoGlowExpanded [Defaults] Hide Forge of Potential glow = true", "show SwordMistwalker(Clone)", "show Player(Clone)", "equip SwordDyrnwyn", "show Player(Clone)",
            "set NoGlowExpanded [Defaults] Hide Forge of Potential glow = false", "show SwordMistwalker(Clone)", "show Player(Clone)");
        Assert.Contains("refinement glow attach/UpgraderGlow: hidden", output[6]);
        Assert.Contains("refinement glow RightHand/attach(Clone)/UpgraderGlow: hidden", output[7]);
        Assert.Contains("refinement glow attach_skin(Clone)/UpgraderGlow: hidden", output[7]);
        Assert.All(Glows(output[9]), line => Assert.EndsWith(": hidden", line));
        // After disabling, output[11] and output[12] together must show exactly four glow lines as
        // shown.
        Assert.Equal(4, Glows(output[11] + output[12]).Count(line => line.EndsWith(": shown")));
    }

    [Fact]
    public void RefinementGlowListHidesOnlyTheListedItems()
    {
        // The list names only SwordMistwalker, and it is set before the drops. SwordDyrnwyn and
        // the cape are the unlisted controls, so their glow stays shown.
        var output = _game.Run("load", "enter", "set NoGlowExpanded [Custom Prefabs] Hide Forge of Potential glow = SwordMistwalker", "drop SwordMistwalker", "drop SwordDyrnwyn",
            "equip SwordMistwalker", "wear CapeFeather", "show SwordMistwalker(Clone)", "show SwordDyrnwyn(Clone)", "show Player(Clone)");
        Assert.Contains("refinement glow attach/UpgraderGlow: hidden", output[7]);
        Assert.Contains("refinement glow attach/UpgraderGlow: shown", output[8]);
        Assert.Contains("refinement glow RightHand/attach(Clone)/UpgraderGlow: hidden", output[9]);
        Assert.Contains("refinement glow attach_skin(Clone)/UpgraderGlow: shown", output[9]);
    }
}
