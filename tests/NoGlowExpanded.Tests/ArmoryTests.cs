/*
 * Runs the plugins through the Game helper, one fresh game per test, disposed afterwards. Each
 * test checks console output by action index and the saved config files. The tests cover settings
 * for Valheim Armory gear in biome sections, nothing registered when the armory is absent, muting
 * of an idle hum, and the Debug effect audit.
 */
namespace NoGlowExpanded.Tests;

/// <summary>Valheim Armory gear, idle sound and the effect audit (jobs 8, 9, 13).</summary>
public sealed class ArmoryTests : IDisposable
{
    /// <summary>
    /// GUID whose config file holds the Valheim Armory gear settings.
    /// </summary>
    private const string Armory = "NoGlowExpanded.ValheimArmory";
    private readonly Game _game = new();

    public void Dispose() => _game.Dispose();

    [Fact]
    public void ArmoryWeaponsWithAttachedEffectsGetSettingsInTheirBiomeSections()
    {
        // Verbose logging makes the per-item skip lines appear; index 1 is what "enter" printed,
        // when the items get registered.
        _game.WriteConfig("NoGlowExpanded", "[Debug]\nLogging level = Verbose\n");
        string entered = _game.Run("load", "enter")[1];
        var lines = File.ReadAllLines(_game.Config(Armory));
        Assert.Equal(["[Meadows]", "[Swamp]", "[Ashlands]", "[Uncategorized]"], lines.Where(line => line.StartsWith('[')));
        Assert.Equal("UseDefaults", _game.Saved(Armory, "Ashlands", "VADual_SwordDyrnwyn"));
        Assert.Equal("UseDefaults", _game.Saved(Armory, "Uncategorized", "VAStormMace"));
        // Five settings match "5/167 candidates"; the other 162 are the skipped ones.
        Assert.Equal(5, lines.Count(line => line.EndsWith(" = UseDefaults")));
        Assert.Contains("ValheimArmory: 5/167 candidates have effect settings; 162 skipped. Uncategorized: 1/1 candidates have settings.", entered);
        Assert.Contains("Skipped 'VAAntler_Sword': no supported lights, particles, or looping audio on the attached model.", entered);
        Assert.Contains("Skipped 'VAFlint_Sword': no supported lights, particles, or looping audio on the attached model.", entered);
        Assert.Contains("Skipped 'VAatgeir_antler': prefab was not registered.", entered);
    }

    [Fact]
    public void WithoutValheimArmoryNothingIsRegistered()
    {
        _game.WriteConfig("NoGlowExpanded", "[Debug]\nLogging level = Verbose\n");
        string entered = _game.Run("load without-armory", "enter")[1];
        // With the armory left out, its config file holds no entry at all.
        Assert.DoesNotContain(" = ", File.ReadAllText(_game.Config(Armory)));
        Assert.DoesNotContain("ValheimArmory:", entered);
    }

    [Fact]
    public void IdleSoundIsMutedByDefaultAndUnmutedWhenDeselected()
    {
        // Index 2 is the first show and index 4 the show after the set: choosing
        // KeepOriginalEffects for the staff makes its hum audible again.
        var output = _game.Run("load", "enter", "show VAStaff_Druid_Fire", $"set {Armory} [Swamp] VAStaff_Druid_Fire = KeepOriginalEffects", "show VAStaff_Druid_Fire");
        Assert.Contains("sound attach/hum: looping, muted", output[2]);
        Assert.Contains("sound attach/hum: looping, audible", output[4]);
    }

    [Fact]
    public void UncategorizedWeaponOnUseDefaultsFollowsTheCustomPrefabsListThatNamesIt()
    {
        // On UseDefaults the mace's light is off. Once the mace is named only under Hide
        // particles, its light comes back on, so a list naming an item replaces the defaults for
        // it instead of adding to them.
        var output = _game.Run("load", "enter", "show VAStormMace", "set NoGlowExpanded [Custom Prefabs] Hide particles = VAStormMace", "show VAStormMace");
        Assert.Contains("light attach/Point Light: off", output[2]);
        Assert.Contains("light attach/Point Light: on", output[4]);
    }

    [Fact]
    public void EffectAuditLogsEachEffectOfTheListedPrefabsWithPathAndState()
    {
        var output = _game.Run("load", "enter", "set NoGlowExpanded [Debug] Audit prefabs = SwordIron, VAFlint_Axe, NoSuchPrefab");
        Assert.Contains("Effect audit: 'SwordIron' has 4 effect(s): light attach/Point Light (on); particle renderer attach/sparks (on); " +
            "glowing renderer attach/blade (on; materials: SwordIron_mat); looping sound attach/hum (on)", output[2]);
        // The flint axe's light and its LightFlicker share one node and are already off when the
        // audit reads the prefab.
        Assert.Contains("Effect audit: 'VAFlint_Axe' has 2 effect(s): light attach/Point Light (off); light controller LightFlicker attach/Point Light (off)", output[2]);
        // Warnings carry the plugin's name in the log prefix.
        Assert.Contains("[Warning:No Glow Expanded] Effect audit: 'NoSuchPrefab' did not resolve to a prefab.", output[2]);
    }

    [Fact]
    public void EffectAuditWaitsForTheItemsToBeRegistered()
    {
        _game.WriteConfig("NoGlowExpanded", "[Debug]\nAudit prefabs = VASwordFader\n");
        var output = _game.Run("load", "enter");
        // The value is in the file before loading, but "load" logs no audit; it comes with
        // "enter", once items are registered.
        Assert.DoesNotContain("Effect audit", output[0]);
        // A particle system with its light module on and its renderer on the same node count as
        // two effects.
        Assert.Contains("Effect audit: 'VASwordFader' has 2 effect(s): particle light module attach/embers (on); particle renderer attach/embers (on)", output[1]);
    }
}
