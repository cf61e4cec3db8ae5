/*
 * Checks the vanilla gear config file and its layout, the effects each setting leaves on an item,
 * per-item special rules, how the Custom Prefabs lists combine with an item's own setting, the
 * gear drawer's clicks, and carrying settings over from the older single-file layout. Output is
 * read by action index, with index 0 for "load", 1 for "enter" and so on, and the show listings
 * are compared as exact text where order matters.
 */
namespace NoGlowExpanded.Tests;

/// <summary>Vanilla gear settings, suppression, Custom Prefabs lists, the gear drawer and the upgrade (jobs 2, 3, 5, 10, 11).</summary>
public sealed class GearTests : IDisposable
{
    private const string VanillaGear = "NoGlowExpanded.VanillaGear";
    private readonly Game _game = new();

    public void Dispose() => _game.Dispose();

    [Fact]
    public void VanillaGearIsBoundOneEntryPerItemInItsBiomeSectionInBiomeOrder()
    {
        // Loading alone writes the file, with eight biome sections in biome order.
        _game.Run("load");
        var lines = File.ReadAllLines(_game.Config(VanillaGear));
        Assert.Equal(["[Meadows]", "[Black Forest]", "[Swamp]", "[Mountains]", "[Plains]", "[Mistlands]", "[Ashlands]", "[Deep North]"], lines.Where(line => line.StartsWith('[')));
        // The 88 entries include world objects such as Pickable_Thistle. Some keys are display
        // names ("Frost Orbs Staff") and others prefab IDs ("CrossbowGold_FrostFire").
        Assert.Equal(88, lines.Count(line => line.EndsWith(" = UseDefaults")));
        Assert.Equal("UseDefaults", _game.Saved(VanillaGear, "Deep North", "Frost Orbs Staff"));
        Assert.Equal("UseDefaults", _game.Saved(VanillaGear, "Deep North", "CrossbowGold_FrostFire"));
        Assert.Equal("UseDefaults", _game.Saved(VanillaGear, "Black Forest", "Pickable_Thistle"));
    }

    [Fact]
    public void GearOnUseDefaultsLosesItsEffectsButNotSparklesOrRefinementGlowAndKeepOriginalKeepsAll()
    {
        // Indices 2, 4 and 6 are the shows after UseDefaults, KeepOriginalEffects and
        // SuppressParticles.
        var output = _game.Run("load", "enter", "show SwordDyrnwyn", $"set {VanillaGear} [Ashlands] SwordDyrnwyn = KeepOriginalEffects", "show SwordDyrnwyn",
            $"set {VanillaGear} [Ashlands] SwordDyrnwyn = SuppressParticles", "show SwordDyrnwyn");
        // On defaults the sword's own light, its flicker controller, the flames and the material
        // glow are all off. fx_ItemSparkles and everything under UpgraderGlow stay on.
        Assert.Equal("""
            SwordDyrnwyn (prefab)
              particles fx_ItemSparkles: shown
              glow attach/default: SwordDyrnwyn_mat dark
              light attach/Point Light: off
              light controller LightFlicker attach/Point Light: off
              particle light module attach/flames: off
              particles attach/flames: hidden
              refinement glow attach/UpgraderGlow: shown
              particle light module attach/UpgraderGlow: on
              particles attach/UpgraderGlow: shown

            """, output[2]);
        // Keeping the original effects leaves nothing off or hidden anywhere on the sword.
        Assert.DoesNotContain(": off", output[4]);
        Assert.DoesNotContain("hidden", output[4]);
        Assert.Contains("SwordDyrnwyn_mat glowing", output[4]);
        // SuppressParticles brings the light and glow back while the flames stay hidden.
        Assert.Contains("light attach/Point Light: on", output[6]);
        Assert.Contains("particles attach/flames: hidden", output[6]);
        Assert.Contains("SwordDyrnwyn_mat glowing", output[6]);
    }

    [Fact]
    public void SpecialRulesHold()
    {
        // Indices 2 to 6 are DragonTear, CryptKey, SwordIronFire, VADual_SwordDyrnwyn and
        // StaffShield; index 8 is SwordIronFire after SwordDyrnwyn's setting changed.
        var output = _game.Run("load", "enter", "show DragonTear", "show CryptKey", "show SwordIronFire", "show VADual_SwordDyrnwyn", "show StaffShield",
            $"set {VanillaGear} [Ashlands] SwordDyrnwyn = KeepOriginalEffects", "show SwordIronFire");
        Assert.Contains("particles flare: hidden", output[2]);
        Assert.Contains("particles smoke_expl: hidden", output[2]);
        Assert.Contains("particles pixel flakes: hidden", output[2]);
        // Of DragonTear's particles, only the one named glow stays shown.
        Assert.Contains("particles glow: shown", output[2]);
        // A particle renderer on CryptKey's root stays shown while its sparks are hidden.
        Assert.Contains("particles .: shown", output[3]);
        Assert.Contains("particles sparks: hidden", output[3]);
        Assert.Contains("light attach/Point Light: off", output[4]);
        Assert.Contains("SwordIronFire_mat dark", output[4]);
        // One renderer can keep some materials glowing: the hilt material glows while Dyrnwyn_mat
        // goes dark.
        Assert.Contains("glow attach/blade: Dyrnwyn_mat dark, Dyrnwyn_hilt_mat glowing", output[5]);
        Assert.Contains("light attach/Point Light: on", output[6]);
        // StaffShield's defaults keep its light on but hide its bubbles.
        Assert.Contains("particles attach/bubbles: hidden", output[6]);
        Assert.Contains("light attach/Point Light: on", output[8]);
        // SwordIronFire has no setting of its own here; its effects come back once SwordDyrnwyn
        // keeps its original effects.
        Assert.Contains("SwordIronFire_mat glowing", output[8]);
    }

    [Fact]
    public void CustomPrefabsListsReachAnyItemAndAnItemsOwnSettingTakesPrecedence()
    {
        // SwordDyrnwyn gets its own SuppressParticles before the Suppress world light list names
        // it, and index 8 shows its light still on. Index 6 is the Mute idle sound set that names
        // piece_magetable.
        var output = _game.Run("load", "enter", $"set {VanillaGear} [Ashlands] SwordDyrnwyn = SuppressParticles",
            "set NoGlowExpanded [Custom Prefabs] Suppress world light = SwordIron, SwordDyrnwyn", "set NoGlowExpanded [Custom Prefabs] Hide particles = SwordIron",
            "set NoGlowExpanded [Custom Prefabs] Suppress material glow = SwordIron", "set NoGlowExpanded [Custom Prefabs] Mute idle sound = SwordIron,piece_magetable",
            "show SwordIron", "show SwordDyrnwyn");
        // Named in all four lists, SwordIron loses its light, particles, glow and hum together.
        Assert.Equal("""
            SwordIron (prefab)
              light attach/Point Light: off
              particles attach/sparks: hidden
              glow attach/blade: SwordIron_mat dark
              sound attach/hum: looping, muted

            """, output[7]);
        Assert.Contains("light attach/Point Light: on", output[8]);
        // The lists accept only item prefabs; a world object named in one is warned about and
        // otherwise passed over.
        Assert.Contains("'piece_magetable' did not resolve to an item prefab.", output[6]);
    }

    [Fact]
    public void GearDrawerCustomizesEveryEffectTheItemSupportsAndTheItemFollowsAtOnce()
    {
        const string entry = $"draw {VanillaGear} [Ashlands] SwordDyrnwyn";
        // Each draw clicks one control and shows the value after it: the plain draw, opening the ▶
        // button, choosing Customize effects, then unticking Hide particles.
        var output = _game.Run("load", "enter", entry, $"{entry} | ▶ Use defaults", $"{entry} | Customize effects", $"{entry} | Hide particles", "show SwordDyrnwyn");
        Assert.Equal("Dyrnwyn: [▶ Use defaults]\nvalue: UseDefaults\n", output[2]);
        Assert.Equal("Dyrnwyn: [▶ Use defaults] [Use defaults] [Keep original effects] [Customize effects]\nvalue: UseDefaults\n", output[3]);
        // Customize starts with every supported box ticked, which is SuppressAll.
        Assert.Contains("[x] Suppress world light [x] Hide particles [x] Suppress material glow\nvalue: SuppressAll", output[4]);
        // Clicking a ticked box unticks it, so dropping particles from SuppressAll leaves
        // SuppressLightAndGlow.
        Assert.EndsWith("value: SuppressLightAndGlow\n", output[5]);
        Assert.Contains("particles attach/flames: shown", output[6]);
        // The show right after the click already reflects the new value: flames are back, and the
        // light is still off.
        Assert.Contains("light attach/Point Light: off", output[6]);
    }

    [Fact]
    public void GearDrawerRules()
    {
        const string staff = "draw NoGlowExpanded.ValheimArmory [Swamp] VAStaff_Druid_Fire", shield = $"draw {VanillaGear} [Mistlands] StaffShield";
        // Indices 2 to 5 act on StaffShield and 6 to 7 on the druid staff.
        var output = _game.Run("load", "enter", $"{shield} | ▶ Use defaults", $"{shield} | Customize effects", $"{shield} | Hide particles", $"{shield} | Suppress material glow",
            $"{staff} | ▶ Use defaults", $"{staff} | Customize effects");
        // StaffShield's customize view has no world-light box, so it starts at
        // SuppressParticlesAndGlow.
        Assert.DoesNotContain("Suppress world light", output[3]);
        Assert.EndsWith("value: SuppressParticlesAndGlow\n", output[3]);
        // Unticking both remaining boxes yields KeepOriginalEffects, and that value is saved to
        // the file at once.
        Assert.EndsWith("value: KeepOriginalEffects\n", output[5]);
        Assert.Equal("KeepOriginalEffects", _game.Saved(VanillaGear, "Mistlands", "StaffShield"));
        // The druid staff's only box is the idle sound.
        Assert.EndsWith("[x] Mute idle sound\nvalue: MuteIdleSound\n", output[7]);
    }

    [Fact]
    public void SettingsOfTheOlderLayoutCarryOver()
    {
        // Older layout: the [Extra gear effects] lists, biome sections in the main file, and a
        // [Debug and Tests] entry.
        _game.WriteConfig("NoGlowExpanded", "[Extra gear effects]\nDisableLights = SwordIron\nHideParticles = SwordIron\n\n[Ashlands]\nSwordDyrnwyn = KeepOriginalEffects\n\n" +
            "[Deep North]\nFrost Orbs Staff = SuppressLight\n\n[Debug and Tests]\nSwordCheat = KeepOriginalEffects\n");
        var output = _game.Run("load", "enter", "show SwordDyrnwyn", "show SwordIron");
        // The DisableLights and HideParticles lists reappear under their Custom Prefabs names.
        Assert.Equal("SwordIron", _game.Saved("NoGlowExpanded", "Custom Prefabs", "Suppress world light"));
        Assert.Equal("SwordIron", _game.Saved("NoGlowExpanded", "Custom Prefabs", "Hide particles"));
        Assert.DoesNotContain("Extra gear effects", File.ReadAllText(_game.Config("NoGlowExpanded")));
        // The old list section and the SwordCheat entry are both gone from the main file.
        Assert.DoesNotContain("SwordCheat", File.ReadAllText(_game.Config("NoGlowExpanded")));
        Assert.Equal("KeepOriginalEffects", _game.Saved(VanillaGear, "Ashlands", "SwordDyrnwyn"));
        Assert.Equal("SuppressLight", _game.Saved(VanillaGear, "Deep North", "Frost Orbs Staff"));
        Assert.Null(_game.Saved("NoGlowExpanded", "Ashlands", "SwordDyrnwyn"));
        Assert.Null(_game.Saved("NoGlowExpanded", "Deep North", "Frost Orbs Staff"));
        // Only the two biome entries count as moved to the gear file; the renamed lists and the
        // dropped entry don't.
        Assert.Contains("Moved 2 gear setting(s) from NoGlowExpanded.cfg to NoGlowExpanded.VanillaGear.cfg.", output[0]);
        Assert.Contains("light attach/Point Light: on", output[2]);
        // The carried values act at once: SwordDyrnwyn keeps its light, and SwordIron's is
        // suppressed through the renamed list.
        Assert.Contains("light attach/Point Light: off", output[3]);
    }

    [Fact]
    public void UpgradeKeepsValuesThatTheNewLayoutAlreadyHas()
    {
        _game.WriteConfig("NoGlowExpanded", "[Extra gear effects]\nDisableLights = SwordIron\n\n[Custom Prefabs]\nSuppress world light = CryptKey\n\n[Ashlands]\nSwordDyrnwyn = KeepOriginalEffects\n");
        _game.WriteConfig(VanillaGear, "[Ashlands]\nSwordDyrnwyn = SuppressLight\n");
        var output = _game.Run("load");
        // Where the new layout already has a value, it wins over the old one, and the old key is
        // still removed.
        Assert.Equal("CryptKey", _game.Saved("NoGlowExpanded", "Custom Prefabs", "Suppress world light"));
        Assert.Null(_game.Saved("NoGlowExpanded", "Extra gear effects", "DisableLights"));
        Assert.Equal("SuppressLight", _game.Saved(VanillaGear, "Ashlands", "SwordDyrnwyn"));
        Assert.Null(_game.Saved("NoGlowExpanded", "Ashlands", "SwordDyrnwyn"));
        // Since no value ended up in the gear file, no move is reported.
        Assert.DoesNotContain("Moved", output[0]);
    }

    [Fact]
    public void AConfigWithNothingToMoveIsLeftAsItIs()
    {
        _game.Run("load");
        string before = File.ReadAllText(_game.Config(VanillaGear));
        var output = _game.Run("load");
        Assert.DoesNotContain("Moved", output[0]);
        // A second load with nothing to carry over leaves the gear file exactly as it was.
        Assert.Equal(before, File.ReadAllText(_game.Config(VanillaGear)));
    }
}
