/*
 * Hides chosen glow effects on item prefabs and a few world objects: lights and their controllers,
 * particle renderers and particle light modules, emissive material glow, looping attached sounds,
 * and the refinement glow object. Bind creates the global and comma-list settings, and
 * BindVanillaGear and RegisterArmoryGear add one EffectChoice entry per item to GearChoices. Apply
 * acts only after it has been called once and vanilla gear is bound. It restores every recorded
 * change, then works out the targets again from the settings and edits prefabs and loaded objects.
 * Harmony postfixes cover spawned and equipped instances, and Shutdown undoes all changes and
 * destroys the muted material copies.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace Valravex.NoGlowExpanded;

internal static class NoGlowExpanded
{
    /// <summary>
    /// Attached as the tag object of every ConfigDescription built here. Each call site sets only
    /// the fields it needs and leaves the rest null.
    /// </summary>
    internal sealed class ConfigurationManagerAttributes
    {
        public bool? IsAdvanced;
        public string? DispName;
        public string? Category;
        public int? Order;
        public Action<ConfigEntryBase>? CustomDrawer;
    }

    /// <summary>
    /// Per-item choice stored as flags. UseDefaults (0) means the item follows the Defaults
    /// section. The Suppress bits combine, so SuppressAll is 1|2|4 = 7. KeepOriginalEffects (8)
    /// shares no bit with any suppress or mute flag, so it suppresses nothing and also blocks the
    /// defaults. MuteIdleSound (16) adds to any visual combination.
    /// </summary>
    [Flags] private enum EffectChoice
    {
        UseDefaults = 0, SuppressLight = 1 << 0, SuppressParticles = 1 << 1,
        SuppressBoth = SuppressLight | SuppressParticles,
        SuppressMaterialGlow = 1 << 2,
        SuppressLightAndGlow = SuppressLight | SuppressMaterialGlow,
        SuppressParticlesAndGlow = SuppressParticles | SuppressMaterialGlow,
        SuppressAll = SuppressLight | SuppressParticles | SuppressMaterialGlow,
        KeepOriginalEffects = 1 << 3,
        MuteIdleSound = 1 << 4,
    }

    /// <summary>
    /// Each value becomes the Order attribute of a setting, so the same effect type lines up at the
    /// same position in the Defaults and Custom Prefabs sections.
    /// </summary>
    private enum EffectOrder
    {
        RefinementGlow = 1,
        IdleSound = 2,
        MaterialGlow = 3,
        Particles = 4,
        WorldLight = 5,
    }

    /// <summary>
    /// Comma-separated prefab lists from the Custom Prefabs section. Apply reads them through
    /// ReadNames on every run.
    /// </summary>
    private static ConfigEntry<string> _lights = null!, _particles = null!, _emission = null!;
    /// <summary>
    /// Global toggles that apply to any item whose choice is UseDefaults, plus the global
    /// refinement-glow toggle.
    /// </summary>
    private static ConfigEntry<bool> _defaultLights = null!, _defaultParticles = null!, _defaultEmission = null!, _hideForgeGlow = null!;
    /// <summary>
    /// _prefabsReady is set by the first Apply and cleared by Shutdown. _vanillaGearBound is set by
    /// BindVanillaGear. Apply changes nothing until both are true, so it does not matter which of
    /// the two callers runs first.
    /// </summary>
    private static bool _prefabsReady, _vanillaGearBound;
    /// <summary>
    /// Maps a renderer to the sharedMaterials array it had before muting. It also marks the
    /// renderer as already handled, so a second SuppressEmission call never records the muted array
    /// as the original. Restore writes the arrays back and clears the map.
    /// </summary>
    private static readonly Dictionary<Renderer, Material[]> OriginalMaterials = new();
    /// <summary>
    /// Caches one emission-free copy per source material, so repeated Apply runs reuse copies
    /// instead of creating new ones. Restore leaves this map alone; only Shutdown destroys and
    /// clears the copies.
    /// </summary>
    private static readonly Dictionary<Material, Material> MutedMaterials = new();
    /// <summary>
    /// Maps a prefab name to its per-item entry, for vanilla and registered armory gear alike. A
    /// key being present is what makes RegisterArmoryGear report AlreadyRegistered.
    /// </summary>
    private static readonly Dictionary<string, ConfigEntry<EffectChoice>> GearChoices = new();
    /// <summary>
    /// Effects detected at registration time. Any key found here switches HasLightControl,
    /// HasParticleControl and HasIdleSoundControl to the detected values, makes IsGearEffect use
    /// the stricter attach test, and changes GetGear's lookup order.
    /// </summary>
    private static readonly Dictionary<string, (bool Light, bool Particles, bool IdleSound)> ArmoryEffects = new(StringComparer.Ordinal);
    /// <summary>
    /// Armory items registered under the Uncategorized category. While such an item is on
    /// UseDefaults and is named in any custom light, particle or glow list, Apply leaves those
    /// lists as written for it.
    /// </summary>
    private static readonly HashSet<string> DiscoveredArmoryGear = new(StringComparer.Ordinal);
    private static ManualLogSource _logger = null!;
    private enum DiagnosticLevel
    {
        Off,
        Basic,
        Verbose,
    }
    private static ConfigEntry<DiagnosticLevel> _loggingLevel = null!;
    /// <summary>
    /// Uses null-conditional access, so both checks read false if they run before Bind has created
    /// the entry.
    /// </summary>
    internal static bool BasicLoggingEnabled => _loggingLevel?.Value is DiagnosticLevel.Basic or DiagnosticLevel.Verbose;
    internal static bool VerboseLoggingEnabled => _loggingLevel?.Value == DiagnosticLevel.Verbose;
    /// <summary>
    /// The four sets below hold only components this code switched off. Add returning false stops
    /// double counting, and Restore re-enables only what is listed.
    /// </summary>
    private static readonly HashSet<Light> DisabledLights = [];
    private static readonly HashSet<Behaviour> DisabledLightControllers = [];
    private static readonly HashSet<ParticleSystem> DisabledParticleLights = [];
    private static readonly HashSet<ParticleSystemRenderer> DisabledParticles = [];
    /// <summary>
    /// Maps an item prefab to the renderer whose materials lose their glow. Apply indexes
    /// GearChoices directly with each key, so every key must also be bound as a gear entry.
    /// </summary>
    private static readonly Dictionary<string, string> EmissionRenderers = new(StringComparer.Ordinal)
    {
        ["SwordDyrnwyn"] = "default",
        ["StaffFireball"] = "default (1)",
        ["StaffIceShards"] = "default (1)",
        ["StaffShield"] = "default",
        ["StaffSkeleton"] = "fi_vil_combs_props_bone_skull",
        ["BattleaxeCrystal"] = "default",
        ["MeadFrostResist"] = "default",
        ["MeadEitrMinor"] = "potion",
        ["MeadStaminaLingering"] = "potion",
        ["AncientSeed"] = "model",
        ["DragonEgg"] = "model",
        ["BattleaxeSkullSplittur"] = "battleaxe",
    };
    /// <summary>
    /// The world-object counterpart, applied to loaded scene instances in ApplyWorldEffects. A key
    /// here also removes the item's particle control and shows the glow toggle in the UI.
    /// </summary>
    private static readonly Dictionary<string, string> WorldEmissionRenderers = new(StringComparer.Ordinal)
    {
        ["Pickable_Mushroom_yellow"] = "visual"
    };

    /// <summary>
    /// For these items HasLightControl is false unless armory detection says otherwise. The light
    /// toggle is hidden, and Apply never adds them to the light list from a per-item choice,
    /// although a custom list can still name them.
    /// </summary>
    private static readonly HashSet<string> LightlessGear =
    [
        "StaffShield", "BombBile", "BombLava", "BombDynamite", "BombBlob_Frost", "MaceSilver",
        "CapeFeather", "BloodGoldKey",
    ];

    /// <summary>
    /// Prefab is used for lookups and as the GearChoices key, and Key is the config key; they
    /// differ only for the last four Deep North entries. Token is localized for the display name,
    /// with Name as the fallback, and Category drives the section and sort order.
    /// </summary>
    private static readonly (string Prefab, string Key, string Token, string Name, string Category)[] VanillaGear =
    [
        ("MeadStaminaMinor", "MeadStaminaMinor", "$item_mead_stamina_minor", "Minor Stamina Mead", "Meadows - Consumables"),
        ("Pickable_Mushroom_yellow", "Pickable_Mushroom_yellow", "$item_mushroomyellow", "Yellow Mushroom", "Black Forest - Consumables"),
        ("MeadPoisonResist", "MeadPoisonResist", "$item_mead_poisonres", "Poison Resistance Mead", "Black Forest - Consumables"),
        ("Pickable_Thistle", "Pickable_Thistle", "$item_thistle", "Thistle", "Black Forest - Ingredients"),
        ("AncientSeed", "AncientSeed", "$item_ancientseed", "Ancient Seed", "Black Forest - Items"),
        ("SurtlingCore", "SurtlingCore", "$item_surtlingcore", "Surtling Core", "Black Forest - Items"),
        ("CryptKey", "CryptKey", "$item_cryptkey", "Swamp Key", "Swamp - Items"),
        ("MeadFrostResist", "MeadFrostResist", "$item_mead_frostres", "Frost Resistance Mead", "Swamp - Consumables"),
        ("DragonEgg", "DragonEgg", "$item_dragonegg", "Dragon Egg", "Mountains - Items"),
        ("DragonTear", "DragonTear", "$item_dragontear", "Dragon Tear", "Mountains - Items"),
        ("BattleaxeCrystal", "BattleaxeCrystal", "$item_battleaxe_crystal", "Crystal Battleaxe", "Mountains - Weapons"),
        ("BowDraugrFang", "BowDraugrFang", "$item_bow_draugrfang", "Draugr Fang", "Mountains - Weapons"),
        ("MaceSilver", "MaceSilver", "$item_mace_silver", "Frostner", "Mountains - Weapons"),
        ("BombBlob_Frost", "BombBlob_Frost", "$item_bombblob_frost", "Blob Bomb: Frost", "Mountains - Weapons"),
        ("piece_artisanstation", "piece_artisanstation", "$piece_artisanstation", "Artisan Table", "Plains - Structures"),
        ("MeadStaminaMedium", "MeadStaminaMedium", "$item_mead_stamina_medium", "Medium Stamina Mead", "Plains - Consumables"),
        ("MaceNeedle", "MaceNeedle", "$item_mace_needle", "Porcupine", "Plains - Weapons"),
        ("piece_magetable", "piece_magetable", "$piece_magetable", "Galdr Table", "Mistlands - Structures"),
        ("Pickable_Mushroom_JotunPuffs", "Pickable_Mushroom_JotunPuffs", "$item_mushroom_jotunpuffs", "Jotun Puffs", "Mistlands - Consumables"),
        ("Pickable_Mushroom_Magecap", "Pickable_Mushroom_Magecap", "$item_mushroom_magecap", "Magecap", "Mistlands - Consumables"),
        ("AtgeirHimminAfl", "AtgeirHimminAfl", "$item_atgeir_himminafl", "Himminafl", "Mistlands - Weapons"),
        ("BattleaxeSkullSplittur", "BattleaxeSkullSplittur", "$item_battleaxe_skullsplittur", "Skull Splittur", "Mistlands - Weapons"),
        ("AxeJotunBane", "AxeJotunBane", "$item_axe_jotunbane", "Jotun Bane", "Mistlands - Weapons"),
        ("BowSpineSnap", "BowSpineSnap", "$item_bow_snipesnap", "Spinesnap", "Mistlands - Weapons"),
        ("SwordMistwalker", "SwordMistwalker", "$item_sword_mistwalker", "Mistwalker", "Mistlands - Weapons"),
        ("BombBile", "BombBile", "$item_bilebomb", "Bile Bomb", "Mistlands - Weapons"),
        ("StaffSkeleton", "StaffSkeleton", "$item_staffskeleton", "Dead Raiser", "Mistlands - Staves"),
        ("StaffFireball", "StaffFireball", "$item_stafffireball", "Staff of Embers", "Mistlands - Staves"),
        ("StaffIceShards", "StaffIceShards", "$item_stafficeshards", "Staff of Frost", "Mistlands - Staves"),
        ("StaffShield", "StaffShield", "$item_staffshield", "Staff of Protection", "Mistlands - Staves"),
        ("CapeFeather", "CapeFeather", "$item_cape_feather", "Feather Cape", "Mistlands - Armor"),
        ("MeadEitrMinor", "MeadEitrMinor", "$item_mead_eitr_minor", "Minor Eitr Mead", "Mistlands - Consumables"),
        ("MeadStaminaLingering", "MeadStaminaLingering", "$item_mead_stamina_lingering", "Lingering Stamina Mead", "Mistlands - Consumables"),
        ("MeadEitrLingering", "MeadEitrLingering", "$item_mead_eitr_lingering", "Lingering Eitr Mead", "Ashlands - Consumables"),
        ("SwordDyrnwyn", "SwordDyrnwyn", "$item_sword_dyrnwyn", "Dyrnwyn", "Ashlands - Weapons"),
        ("BombDynamite", "BombDynamite", "$item_bomb_dynamite", "Ember Charge", "Ashlands - Weapons"),
        ("BombLava", "BombLava", "$item_lavabomb", "Basalt Bomb", "Ashlands - Weapons"),
        ("StaffLightning", "StaffLightning", "$item_staff_lightning", "Dundr", "Ashlands - Staves"),
        ("StaffRedTroll", "StaffRedTroll", "$item_staffredtroll", "Trollstav", "Ashlands - Staves"),
        ("StaffGreenRoots", "StaffGreenRoots", "$item_staffgreenroots", "Staff of the Wild", "Ashlands - Staves"),
        ("AxeBerzerkrBlood", "AxeBerzerkrBlood", "$item_axe_berzerkr_blood", "Bleeding Berserkir Axes", "Ashlands - Blood"), ("AxeBerzerkrLightning", "AxeBerzerkrLightning", "$item_axe_berzerkr_lightning", "Thundering Berserkir Axes", "Ashlands - Lightning"), ("AxeBerzerkrNature", "AxeBerzerkrNature", "$item_axe_berzerkr_nature", "Primal Berserkir Axes", "Ashlands - Nature"),
        ("BowAshlandsBlood", "BowAshlandsBlood", "$item_bow_ashlandsblood", "Blood Fang", "Ashlands - Blood"), ("BowAshlandsStorm", "BowAshlandsStorm", "$item_bow_ashlandsstorm", "Storm Fang", "Ashlands - Lightning"), ("BowAshlandsRoot", "BowAshlandsRoot", "$item_bow_ashlandsroot", "Root Fang", "Ashlands - Nature"),
        ("CrossbowRipperBlood", "CrossbowRipperBlood", "$item_crossbow_ripper_blood", "Wound Ripper", "Ashlands - Blood"), ("CrossbowRipperLightning", "CrossbowRipperLightning", "$item_crossbow_ripper_lightning", "Storm Ripper", "Ashlands - Lightning"), ("CrossbowRipperNature", "CrossbowRipperNature", "$item_crossbow_ripper_nature", "Root Ripper", "Ashlands - Nature"),
        ("MaceEldnerBlood", "MaceEldnerBlood", "$item_mace_eldner_blood", "Bloodgeon", "Ashlands - Blood"), ("MaceEldnerLightning", "MaceEldnerLightning", "$item_mace_eldner_lightning", "Storm Star", "Ashlands - Lightning"), ("MaceEldnerNature", "MaceEldnerNature", "$item_mace_eldner_nature", "Klossen", "Ashlands - Nature"),
        ("SpearSplitner_Blood", "SpearSplitner_Blood", "$item_spear_splitner_blood", "Splitnir the Bleeding", "Ashlands - Blood"), ("SpearSplitner_Lightning", "SpearSplitner_Lightning", "$item_spear_splitner_lightning", "Splitnir the Storming", "Ashlands - Lightning"), ("SpearSplitner_Nature", "SpearSplitner_Nature", "$item_spear_splitner_nature", "Splitnir the Primal", "Ashlands - Nature"),
        ("SwordNiedhoggBlood", "SwordNiedhoggBlood", "$item_sword_niedhogg_blood", "Nidhögg the Bleeding", "Ashlands - Blood"), ("SwordNiedhoggLightning", "SwordNiedhoggLightning", "$item_sword_niedhogg_lightning", "Nidhögg the Thundering", "Ashlands - Lightning"), ("SwordNiedhoggNature", "SwordNiedhoggNature", "$item_sword_niedhogg_nature", "Nidhögg the Primal", "Ashlands - Nature"),
        ("THSwordSlayerBlood", "THSwordSlayerBlood", "$item_sword_slayer_blood", "Brutal Slayer", "Ashlands - Blood"), ("THSwordSlayerLightning", "THSwordSlayerLightning", "$item_sword_slayer_lightning", "Scourging Slayer", "Ashlands - Lightning"), ("THSwordSlayerNature", "THSwordSlayerNature", "$item_sword_slayer_nature", "Primal Slayer", "Ashlands - Nature"),
        ("BloodGoldKey", "BloodGoldKey", "$item_bloodgoldkey", "Intricate Key", "Deep North - Items"),
        ("StaffFrostOrbs", "Frost Orbs Staff", "$item_staff_frostorbs", "Northern Vengeance", "Deep North - Staves"),
        ("StaffSpiritCaller", "Spirit Caller", "$item_staff_spiritcaller", "Spirit Caller", "Deep North - Staves"),
        ("SwordGold_BloodLightning", "BloodLightning Sword", "$item_sword_gold_bloodlightning", "Thunderblood Sword", "Deep North - Thunderblood"),
        ("SwordGold_FrostFire", "FrostFire Sword", "$item_sword_gold_frostfire", "Frostfire Sword", "Deep North - Frostfire"),
    ];

    /// <summary>
    /// The dual-wield prefab gets glow suppression only on the material named below, and only if it
    /// has been registered as gear.
    /// </summary>
    private const string DualDyrnwynPrefab = "VADual_SwordDyrnwyn";
    private const string DyrnwynBladeMaterial = "Dyrnwyn_mat";
    private const string DyrnwynPrefab = "SwordDyrnwyn";
    /// <summary>
    /// Has no entry of its own. Apply strips this name from every custom list and then mirrors the
    /// SwordDyrnwyn light, particle and glow results onto it.
    /// </summary>
    private const string LegacyDyrnwynPrefab = "SwordIronFire";

    private const string GaldrTable = "piece_magetable";
    private const string JotunPuffs = "Pickable_Mushroom_JotunPuffs";
    private const string Magecap = "Pickable_Mushroom_Magecap";
    private const string Thistle = "Pickable_Thistle";
    private const string YellowMushroom = "Pickable_Mushroom_yellow";
    private const string ArtisanTable = "piece_artisanstation";
    /// <summary>
    /// Each flag moves the gold part of the localization token to the end. Crossbow yields
    /// "$item_crossbow_frostfire_gold" and "$item_crossbow_bloodlightning_gold", while Fist yields
    /// "$item_fistweapon_frostfire_gold" but "$item_fistweapon_gold_bloodlightning".
    /// </summary>
    private static readonly (string Family, string Name, string Item, bool FrostFireGoldLast, bool BloodLightningGoldLast)[] DeepNorthVariants =
    [
        ("Atgeir", "Atgeir", "atgeir", false, false), ("Axe", "Axe", "axe", false, false), ("Battleaxe", "Greataxe", "axe2h", false, false), ("Bow", "Bow", "bow", false, false), ("Crossbow", "Crossbow", "crossbow", true, true), ("Fist", "Knucklechains", "fistweapon", true, false), ("Knife", "Dagger", "knife", false, false), ("Mace", "Mace", "mace", false, false), ("Sledge", "Sledge", "mace2h", false, false), ("Spear", "Spear", "spear", false, false), ("THSword", "Greatsword", "sword2h", false, false),
    ];

    /// <summary>
    /// Returns the fixed list first and then the generated Deep North entries, where prefab and key
    /// are the same string.
    /// </summary>
    private static IEnumerable<(string Prefab, string Key, string Token, string Name, string Category)> GetVanillaGear()
    {
        foreach (var gear in VanillaGear) yield return gear;
        // Adds a Thunderblood and a Frostfire entry per family, so the 11 families add 22 entries.
        foreach (var (family, name, item, frostFireGoldLast, bloodLightningGoldLast) in DeepNorthVariants)
        {
            string thunder = family + "Gold_BloodLightning", frost = family + "Gold_FrostFire";
            // Battleaxe with both flags false gives prefab "BattleaxeGold_BloodLightning", token
            // "$item_axe2h_gold_bloodlightning" and name "Thunderblood Greataxe".
            string thunderRune = bloodLightningGoldLast ? "bloodlightning_gold" : "gold_bloodlightning";
            string frostRune = frostFireGoldLast ? "frostfire_gold" : "gold_frostfire";
            yield return (thunder, thunder, $"$item_{item}_{thunderRune}", "Thunderblood " + name, "Deep North - Thunderblood");
            yield return (frost, frost, $"$item_{item}_{frostRune}", "Frostfire " + name, "Deep North - Frostfire");
        }
    }

    /// <summary>
    /// Armory items use their detected particle flag. Any other item has particle control unless it
    /// is one of the six listed names, a world-emission object, or a name starting with "Mead". So
    /// "MeadFrostResist" gives false and "StaffFireball" gives true.
    /// </summary>
    private static bool HasParticleControl(string prefab) => ArmoryEffects.TryGetValue(prefab, out var effects)
        ? effects.Particles
        : prefab is not ("MaceNeedle" or JotunPuffs or "AncientSeed" or "DragonEgg" or "SurtlingCore" or "BattleaxeSkullSplittur")
            && !WorldEmissionRenderers.ContainsKey(prefab) && !prefab.StartsWith("Mead", StringComparison.Ordinal);

    /// <summary>
    /// Armory items use their detected light flag. Any other item has light control unless it is in
    /// LightlessGear.
    /// </summary>
    private static bool HasLightControl(string prefab) => ArmoryEffects.TryGetValue(prefab, out var effects) ? effects.Light : !LightlessGear.Contains(prefab);

    private static ConfigEntry<T> BindEffectSetting<T>(ConfigFile config, string section, string key, T defaultValue, string description, EffectOrder order, string? displayName = null)
        => config.Bind(section, key, defaultValue, new ConfigDescription(description, null, new ConfigurationManagerAttributes { Order = (int)order, DispName = displayName }));

    /// <summary>
    /// Must run before any other entry point, because every config field starts as null!. Migration
    /// runs before any entry in this method is bound.
    /// </summary>
    internal static void Bind(ConfigFile config, ManualLogSource logger)
    {
        _logger = logger;
        ConfigMigration.MigrateGlobalSettings(config, logger);
        _defaultLights = BindEffectSetting(config, "Defaults", "Suppress world light", true, "Turn off light cast onto nearby surfaces for gear set to Use defaults.", EffectOrder.WorldLight);
        _defaultParticles = BindEffectSetting(config, "Defaults", "Hide particles", true, "Hide attached particle visuals for gear set to Use defaults.", EffectOrder.Particles);
        _defaultEmission = BindEffectSetting(config, "Defaults", "Suppress material glow", true, "Suppress verified emissive materials for gear set to Use defaults.", EffectOrder.MaterialGlow);
        _hideForgeGlow = BindEffectSetting(config, "Defaults", ForgeGlowKey, false, "Hide the glow added by Forge of Potential refinement. This setting applies independently of each item's effect settings.", EffectOrder.RefinementGlow, "Hide refinement glow");
        // Refinement glow changes take effect at once through RefreshForgeGlow rather than through
        // Apply.
        _hideForgeGlow.SettingChanged += (_, _) => RefreshForgeGlow();
        _lights = BindEffectSetting(config, "Custom Prefabs", "Suppress world light", "", "Comma-separated prefab IDs. Turns off light cast onto nearby surfaces. Dedicated settings take precedence. Re-equip to apply.", EffectOrder.WorldLight);
        _particles = BindEffectSetting(config, "Custom Prefabs", "Hide particles", "", "Comma-separated prefab IDs. Hides attached sparks, smoke, and similar particles. Dedicated settings take precedence. Re-equip to apply.", EffectOrder.Particles);
        _emission = BindEffectSetting(config, "Custom Prefabs", "Suppress material glow", "", "Comma-separated prefab IDs. Dims supported glowing surfaces, such as runes or blades. Dedicated settings take precedence. Re-equip to apply.", EffectOrder.MaterialGlow);
        // These handlers go through OnSettingChanged, which does nothing until the first Apply has
        // run.
        _defaultLights.SettingChanged += OnSettingChanged;
        _defaultParticles.SettingChanged += OnSettingChanged;
        _defaultEmission.SettingChanged += OnSettingChanged;
        _lights.SettingChanged += OnSettingChanged;
        _particles.SettingChanged += OnSettingChanged;
        _emission.SettingChanged += OnSettingChanged;
        // Bound before ReadForgeGlowPrefabs runs, because that method reads this entry's value to
        // build the hash set.
        _forgeGlowPrefabs = BindEffectSetting(config, "Custom Prefabs", ForgeGlowKey, "", "Comma-separated prefab IDs. Hide Forge of Potential refinement glow even when the global toggle is off. Re-equip to apply to held gear.", EffectOrder.RefinementGlow, "Hide refinement glow");
        // Apply reads both audio entries, so they have to exist before any SettingChanged handler
        // can fire Apply.
        BindAudioSettings(config);
        ReadForgeGlowPrefabs();
        _forgeGlowPrefabs.SettingChanged += (_, _) => { ReadForgeGlowPrefabs(); RefreshForgeGlow(); };
        // Bound after the effect settings. The logging checks use null-conditional access, so they
        // read false until this runs.
        _loggingLevel = config.Bind(
            "Debug",
            "Logging level",
            DiagnosticLevel.Off,
            new ConfigDescription(
                "Off hides diagnostics. Basic shows registration totals. Verbose adds per-item effect counts and skip reasons. Warnings and errors are always logged.",
                null,
                new ConfigurationManagerAttributes { IsAdvanced = true, Order = 100 }));

        EffectAudit.Bind(config, logger);
    }

    /// <summary>
    /// Detection only counts components under an attach, attach_back or attach_skin child of the
    /// root, and not under a pickup or refinement-glow node. Light comes from a Light or a
    /// ParticleSystem with an enabled light module, particles from any ParticleSystemRenderer, and
    /// idle sound from a looping AudioSource. A prefab with none of these gets no config entry.
    /// </summary>
    internal static ArmoryRegistration RegisterArmoryGear(ConfigFile config, string prefab, GameObject root, string token, string fallbackName, string category, string weaponType)
    {
        // Detection is not repeated for a name already bound, whether it came from vanilla gear or
        // from an earlier registration.
        if (GearChoices.ContainsKey(prefab)) return ArmoryRegistration.AlreadyRegistered;

        bool hasLight = Array.Exists(root.GetComponentsInChildren<Light>(true), component => IsAttachedGearEffect(component, root))
            || Array.Exists(root.GetComponentsInChildren<ParticleSystem>(true), component => component.lights.enabled && IsAttachedGearEffect(component, root));
        bool hasParticles = Array.Exists(root.GetComponentsInChildren<ParticleSystemRenderer>(true), component => IsAttachedGearEffect(component, root));
        bool hasIdleSound = Array.Exists(root.GetComponentsInChildren<AudioSource>(true), source => IsIdleAudio(source, root));
        if (!hasLight && !hasParticles && !hasIdleSound) return ArmoryRegistration.NoSupportedEffects;

        // Recorded before BindGear because BindGear's description reads DiscoveredArmoryGear and
        // its drawer reads the control flags taken from ArmoryEffects.
        ArmoryEffects.Add(prefab, (hasLight, hasParticles, hasIdleSound));
        if (category == "Uncategorized") DiscoveredArmoryGear.Add(prefab);
        BindGear(config, prefab, prefab, token, fallbackName, category, weaponType);
        return ArmoryRegistration.Added;
    }

    /// <summary>
    /// Passes armoryRefresh, so verbose per-item logs from this run cover only armory items.
    /// </summary>
    internal static void RefreshRegisteredGear() { if (_prefabsReady) Apply(true); }
    internal enum ArmoryRegistration
    {
        Added,
        AlreadyRegistered,
        NoSupportedEffects,
    }

    /// <summary>
    /// The local open is captured by the drawer lambda and passed by ref, so each entry keeps its
    /// own expanded or collapsed state between GUI frames. sortFamily lets armory items sort by
    /// weapon type instead of by prefab name.
    /// </summary>
    private static void BindGear(ConfigFile config, string prefab, string key, string token, string fallbackName, string category, string? sortFamily = null)
    {
        bool open = false;
        // An empty token skips localization entirely. A localization that comes back unchanged,
        // blank, or starting with "[" is treated as missing, and fallbackName is used instead.
        string localized = token.Length == 0 ? null : Localization.instance?.Localize(token);
        string name = string.IsNullOrWhiteSpace(localized) || localized == token || localized.StartsWith("[", StringComparison.Ordinal) ? fallbackName : localized;
        string section = GearSorting.ConfigSection(category);
        string description = IsWorldObject(prefab)
            ? "Changes apply to supported loaded world objects immediately."
            : $"Visual effects for {prefab}. Re-equip after changing. Suppress options override Defaults.";
        if (DiscoveredArmoryGear.Contains(prefab)) description += " Use defaults respects any matching Custom Prefabs lists first.";
        // The drawer flags are evaluated on every draw, so they reflect ArmoryEffects and the
        // emission tables at that moment.
        var entry = config.Bind(section, key, EffectChoice.UseDefaults, new ConfigDescription(
            description, null,
            new ConfigurationManagerAttributes { DispName = name, Category = category, Order = GearSorting.WeaponOrder(sortFamily ?? prefab), CustomDrawer = setting => DrawGearChoice((ConfigEntry<EffectChoice>)setting, ref open,
                EmissionRenderers.ContainsKey(prefab) || WorldEmissionRenderers.ContainsKey(prefab) || prefab == DualDyrnwynPrefab, HasLightControl(prefab), HasParticleControl(prefab), HasIdleSoundControl(prefab)) }));
        // Dictionary.Add throws on a repeated prefab, so each prefab can be bound only once.
        GearChoices.Add(prefab, entry);
        entry.SettingChanged += OnSettingChanged;
    }

    /// <summary>
    /// Draws a collapsible header for one item. When expanded it shows buttons for the two presets
    /// and, in custom mode, one toggle for each effect this item supports.
    /// </summary>
    private static void DrawGearChoice(ConfigEntry<EffectChoice> entry, ref bool open, bool supportsEmission, bool supportsLight, bool supportsParticles, bool supportsIdleSound)
    {
        GUILayout.BeginVertical();
        string label = entry.Value == EffectChoice.UseDefaults ? "Use defaults" : entry.Value == EffectChoice.KeepOriginalEffects ? "Keep original effects" : "Custom";
        if (GUILayout.Button((open ? "▼ " : "▶ ") + label)) open = !open;
        if (open)
        {
            if (GUILayout.Button("Use defaults")) entry.Value = EffectChoice.UseDefaults;
            if (GUILayout.Button("Keep original effects")) entry.Value = EffectChoice.KeepOriginalEffects;
            if (entry.Value == EffectChoice.UseDefaults || entry.Value == EffectChoice.KeepOriginalEffects)
                if (GUILayout.Button("Customize effects"))
                {
                    // Switching to custom starts with every supported visual effect suppressed. If
                    // no visual effect is supported but idle sound is, MuteIdleSound is chosen.
                    // For example, light and particles but no glow gives SuppressBoth (3). With
                    // nothing supported the value stays UseDefaults, so no toggles appear.
                    EffectChoice converted = (supportsEmission ? EffectChoice.SuppressMaterialGlow : EffectChoice.UseDefaults) | (supportsLight ? EffectChoice.SuppressLight : EffectChoice.UseDefaults) | (supportsParticles ? EffectChoice.SuppressParticles : EffectChoice.UseDefaults);
                    entry.Value = converted == EffectChoice.UseDefaults && supportsIdleSound ? EffectChoice.MuteIdleSound : converted;
                }
            if (entry.Value != EffectChoice.UseDefaults && entry.Value != EffectChoice.KeepOriginalEffects)
            {
                // An unsupported effect reads as false without drawing a toggle, so any bit stored
                // for it is dropped the next time the value is written back.
                bool light = supportsLight && GUILayout.Toggle(HasEffect(entry.Value, EffectChoice.SuppressLight), "Suppress world light");
                bool particles = supportsParticles && GUILayout.Toggle(HasEffect(entry.Value, EffectChoice.SuppressParticles), "Hide particles");
                bool glow = supportsEmission && GUILayout.Toggle(HasEffect(entry.Value, EffectChoice.SuppressMaterialGlow), "Suppress material glow");
                bool sound = supportsIdleSound && GUILayout.Toggle(HasEffect(entry.Value, EffectChoice.MuteIdleSound), MuteIdleSoundLabel);
                var selected = (light ? EffectChoice.SuppressLight : EffectChoice.UseDefaults) | (particles ? EffectChoice.SuppressParticles : EffectChoice.UseDefaults) |
                    (glow ? EffectChoice.SuppressMaterialGlow : EffectChoice.UseDefaults) | (sound ? EffectChoice.MuteIdleSound : EffectChoice.UseDefaults);
                // Clearing every toggle stores KeepOriginalEffects rather than 0. That keeps the
                // entry in custom mode instead of silently falling back to the defaults.
                entry.Value = selected == EffectChoice.UseDefaults ? EffectChoice.KeepOriginalEffects : selected;
            }
        }
        GUILayout.EndVertical();
    }

    /// <summary>
    /// True when any bit overlaps. UseDefaults never matches anything, and KeepOriginalEffects
    /// matches none of the suppress or mute flags.
    /// </summary>
    private static bool HasEffect(EffectChoice choice, EffectChoice effect) => (choice & effect) != 0;

    /// <summary>
    /// Setting changes that arrive before the first Apply are ignored. That first Apply reads every
    /// current value anyway.
    /// </summary>
    private static void OnSettingChanged(object sender, EventArgs args) { if (_prefabsReady) Apply(); }

    /// <summary>
    /// Setting _prefabsReady before the bound check records that prefabs are ready, so
    /// BindVanillaGear can run Apply later.
    /// </summary>
    internal static void Apply(bool armoryRefresh = false)
    {
        _prefabsReady = true;
        if (!_vanillaGearBound) return;
        // Undoing everything first lets each run rebuild the full set of changes from the current
        // settings, so cleared settings take effect without separate bookkeeping.
        Restore();
        var resolvedGear = new Dictionary<string, GameObject>(StringComparer.Ordinal);
        // Caches GetGear per name for this run only, including failed lookups, so a missing prefab
        // is looked up and warned about once per run.
        GameObject? Resolve(string name) => resolvedGear.TryGetValue(name, out var prefab) ? prefab : resolvedGear[name] = GetGear(name);
        var lights = ReadNames(_lights.Value);
        var particles = ReadNames(_particles.Value);
        var emissions = ReadNames(_emission.Value);
        var idleSounds = ReadNames(_idleSoundPrefabs.Value);
        // Removing these names means the custom lists cannot target them directly. The legacy
        // Dyrnwyn name is added back below only through SwordDyrnwyn.
        emissions.Remove(LegacyDyrnwynPrefab); lights.Remove("StaffThunderBlood"); lights.Remove("StaffOrbofAhri"); lights.Remove(LegacyDyrnwynPrefab);
        particles.Remove("StaffThunderBlood"); particles.Remove("StaffOrbofAhri"); particles.Remove(LegacyDyrnwynPrefab);
        foreach (var item in GearChoices)
        {
            EffectChoice choice = item.Value.Value;
            // Idle sound: UseDefaults adds the item when the global mute is on and a loop was
            // detected, but keeps any custom-list mention. An explicit choice removes the custom
            // mention and adds the item back only if MuteIdleSound is set.
            if (choice == EffectChoice.UseDefaults) { if (_defaultMuteIdleSound.Value && HasIdleSoundControl(item.Key)) idleSounds.Add(item.Key); }
            else { idleSounds.Remove(item.Key); if (HasEffect(choice, EffectChoice.MuteIdleSound) && HasIdleSoundControl(item.Key)) idleSounds.Add(item.Key); }
            // This skip keeps the custom lists as written for an uncategorized armory item on
            // UseDefaults.
            if (choice == EffectChoice.UseDefaults && DiscoveredArmoryGear.Contains(item.Key) && (lights.Contains(item.Key) || particles.Contains(item.Key) || emissions.Contains(item.Key))) continue;
            // Otherwise a bound item's own setting overrides the custom lists. For example, with a
            // light list of "StaffFireball, MyItem" and StaffFireball set to KeepOriginalEffects,
            // only MyItem remains. Glow for bound items is handled through the emission tables
            // rather than through this list.
            lights.Remove(item.Key); particles.Remove(item.Key); emissions.Remove(item.Key);
            // World objects are handled per loaded instance in ApplyWorldEffects, not on their
            // prefab.
            if (IsWorldObject(item.Key)) continue;
            if (HasLightControl(item.Key) && (HasEffect(choice, EffectChoice.SuppressLight) || (choice == EffectChoice.UseDefaults && _defaultLights.Value))) lights.Add(item.Key);
            if (HasParticleControl(item.Key) && (HasEffect(choice, EffectChoice.SuppressParticles) || (choice == EffectChoice.UseDefaults && _defaultParticles.Value))) particles.Add(item.Key);
        }
        if (lights.Contains(DyrnwynPrefab)) lights.Add(LegacyDyrnwynPrefab);
        if (particles.Contains(DyrnwynPrefab)) particles.Add(LegacyDyrnwynPrefab);

        // Custom glow names pass a null renderer name, so every non-particle renderer outside
        // pickup and refinement-glow nodes is checked.
        foreach (string name in emissions) { var prefab = Resolve(name); if (prefab) SuppressEmission(prefab, name, null); }
        foreach (var item in EmissionRenderers)
        {
            // Indexes without checking, which relies on every EmissionRenderers key being bound
            // gear.
            EffectChoice effectChoice = GearChoices[item.Key].Value;
            if (HasEffect(effectChoice, EffectChoice.SuppressMaterialGlow) || (effectChoice == EffectChoice.UseDefaults && _defaultEmission.Value))
            {
                SuppressEmission(item.Key, item.Value);
                // The legacy sword's glowing renderer has a different name, so it is targeted
                // separately whenever SwordDyrnwyn glow is suppressed.
                if (item.Key == DyrnwynPrefab) SuppressEmission(LegacyDyrnwynPrefab, "Viking_Sword (1)");
            }
        }
        if (GearChoices.TryGetValue(DualDyrnwynPrefab, out var dual) && (HasEffect(dual.Value, EffectChoice.SuppressMaterialGlow) || (dual.Value == EffectChoice.UseDefaults && _defaultEmission.Value)))
        {
            var prefab = Resolve(DualDyrnwynPrefab);
            if (prefab)
            {
                // The count difference gives the number of renderers this call recorded.
                // OriginalMaterials only grows during SuppressEmission.
                int before = OriginalMaterials.Count;
                SuppressEmission(prefab, DualDyrnwynPrefab, null, DyrnwynBladeMaterial);
                if (VerboseLoggingEnabled) _logger.LogInfo($"Dual Dyrnwyn: suppressed material glow on {OriginalMaterials.Count - before} renderer(s).");
            }
        }

        foreach (string name in lights)
        {
            var prefab = Resolve(name); if (!prefab) continue;
            int controllers = 0;
            int directLights = 0;
            // LightLod and LightFlicker components on a gear effect are switched off and recorded,
            // the same way as the lights themselves.
            foreach (var source in prefab.GetComponentsInChildren<LightLod>(true))
            {
                if (!IsGearEffect(name, source, prefab) || !DisableLightController(source)) continue;
                controllers++;
            }
            foreach (var source in prefab.GetComponentsInChildren<LightFlicker>(true))
            {
                if (!IsGearEffect(name, source, prefab) || !DisableLightController(source)) continue;
                controllers++;
            }
            foreach (var source in prefab.GetComponentsInChildren<Light>(true))
            {
                // A light counts only if it is enabled and not already recorded, so it is never
                // re-enabled by Restore unless this code turned it off.
                if (IsGearEffect(name, source, prefab) && source.enabled && DisabledLights.Add(source))
                {
                    source.enabled = false;
                    directLights++;
                }
            }
            int effectLights = 0;
            foreach (var source in prefab.GetComponentsInChildren<ParticleSystem>(true))
                if (IsGearEffect(name, source, prefab))
                {
                    // The lights module is a struct handle onto the particle system, so setting
                    // enabled on this copy changes the system itself.
                    var module = source.lights;
                    if (module.enabled && DisabledParticleLights.Add(source))
                    {
                        module.enabled = false;
                        effectLights++;
                    }
                }
            // During an armory refresh only armory names are logged, which avoids repeating
            // vanilla counts on every registration refresh.
            if (VerboseLoggingEnabled && (!armoryRefresh || ArmoryEffects.ContainsKey(name))) _logger.LogInfo($"'{name}': disabled {directLights} light(s), {controllers} light controller(s), and {effectLights} particle light module(s).");
        }
        foreach (string name in particles)
        {
            var prefab = Resolve(name); if (!prefab) continue;
            int hidden = 0;
            foreach (var renderer in prefab.GetComponentsInChildren<ParticleSystemRenderer>(true))
                if (IsGearEffect(name, renderer, prefab))
                {
                    // For DragonTear only renderers named flare, smoke_expl or pixel flakes are
                    // hidden, and the rest are kept.
                    bool dragonTear = name == "DragonTear" && renderer.name is not ("flare" or "smoke_expl" or "pixel flakes");
                    // For the two keys, a particle renderer on the prefab root itself is kept.
                    bool crypt = name is ("CryptKey" or "BloodGoldKey") && renderer.gameObject == prefab;
                    if (!dragonTear && !crypt && renderer.enabled && DisabledParticles.Add(renderer))
                    {
                        renderer.enabled = false; hidden++;
                    }
                }
            if (VerboseLoggingEnabled && (!armoryRefresh || ArmoryEffects.ContainsKey(name))) _logger.LogInfo($"'{name}': hid {hidden} particle renderer(s).");
        }

        foreach (string name in idleSounds)
        {
            var prefab = Resolve(name);
            if (prefab) MuteIdleAudio(name, prefab, VerboseLoggingEnabled && (!armoryRefresh || ArmoryEffects.ContainsKey(name)));
        }

        // Destroyed glows are dropped first. The scan then includes inactive objects, and
        // HideForgeGlow records only objects that are still active, so nothing is recorded twice.
        HiddenForgeGlows.RemoveWhere(glow => glow == null);
        foreach (var node in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
        {
            ApplyWorldEffects(node.gameObject);
            ApplyWorldForgeGlow(node);
        }
    }

    /// <summary>
    /// Strips Unity's "(Clone)" suffix of 7 characters, so "Pickable_Thistle(Clone)" becomes
    /// "Pickable_Thistle". Other names pass through unchanged.
    /// </summary>
    private static string PrefabName(string name) => name.EndsWith("(Clone)", StringComparison.Ordinal) ? name[..^7] : name;

    private static void ApplyWorldEffects(GameObject root)
    {
        // An instance named "MushroomYellow" is looked up under the yellow mushroom's gear key.
        string prefab = PrefabName(root.name) == "MushroomYellow" ? YellowMushroom : PrefabName(root.name);
        // Only loaded scene instances of the six world objects that have a bound entry are
        // changed.
        if (!IsWorldObject(prefab) || !root.scene.IsValid() || !GearChoices.TryGetValue(prefab, out var entry)) return;
        EffectChoice choice = entry.Value;
        bool hideLight = HasEffect(choice, EffectChoice.SuppressLight) || (choice == EffectChoice.UseDefaults && _defaultLights.Value);
        bool hideParticles = HasParticleControl(prefab) &&
            (HasEffect(choice, EffectChoice.SuppressParticles) || (choice == EffectChoice.UseDefaults && _defaultParticles.Value));
        // Glow is handled before the early return, so it applies even when light and particles are
        // left alone.
        if (WorldEmissionRenderers.TryGetValue(prefab, out string? emissionRenderer) && (HasEffect(choice, EffectChoice.SuppressMaterialGlow) || (choice == EffectChoice.UseDefaults && _defaultEmission.Value)))
            SuppressEmission(root, prefab, emissionRenderer);
        if (!hideLight && !hideParticles) return;
        // Entries for destroyed components are pruned before new ones are added, which keeps the
        // sets from growing as objects unload.
        DisabledLights.RemoveWhere(light => light == null);
        DisabledLightControllers.RemoveWhere(controller => controller == null);
        DisabledParticles.RemoveWhere(renderer => renderer == null);
        if (hideLight) foreach (var source in root.GetComponentsInChildren<Light>(true))
            if (IsWorldEffect(source, root, prefab, "Point Light"))
            {
                if (source.GetComponent<LightLod>() is { } lod) DisableLightController(lod);
                if (source.GetComponent<LightFlicker>() is { } flicker) DisableLightController(flicker);
                if (source.enabled && DisabledLights.Add(source)) source.enabled = false;
            }
        if (hideParticles) foreach (var renderer in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
            if ((prefab == Thistle
                ? (renderer.name.Equals("flare", StringComparison.OrdinalIgnoreCase) || renderer.name.Equals("bees", StringComparison.OrdinalIgnoreCase))
                : IsWorldEffect(renderer, root, prefab, "Particle System"))
                && renderer.enabled && DisabledParticles.Add(renderer)) renderer.enabled = false;
    }

    /// <summary>
    /// The artisan table needs one of four effect names and a "Tear" ancestor. The Galdr table
    /// accepts any component under an "Effects" ancestor. Every other world object needs the
    /// component itself to be named plantTarget.
    /// </summary>
    private static bool IsWorldEffect(Component effect, GameObject root, string prefab, string plantTarget)
    {
        if (prefab == ArtisanTable)
        {
            if (!effect.name.Equals("Point Light", StringComparison.OrdinalIgnoreCase) && !effect.name.Equals("flare", StringComparison.OrdinalIgnoreCase) && !effect.name.Equals("smoke_expl", StringComparison.OrdinalIgnoreCase) && !effect.name.Equals("pixel flakes", StringComparison.OrdinalIgnoreCase)) return false;
        }
        else if (prefab != GaldrTable) return effect.name.Equals(plantTarget, StringComparison.OrdinalIgnoreCase);
        string expectedParent = prefab == ArtisanTable ? "Tear" : "Effects";
        // The walk starts at the effect's own transform and stops before the root, so the root's
        // own name never counts as the expected parent.
        for (var node = effect.transform; node != null && node != root.transform; node = node.parent)
            if (node.name.Equals(expectedParent, StringComparison.OrdinalIgnoreCase)) return true;
        return false;
    }

    /// <summary>
    /// Looks only in PrefabManager, and silently does nothing when the prefab is not found.
    /// </summary>
    private static void SuppressEmission(string prefabName, string? rendererName)
    {
        var prefab = PrefabManager.Instance.GetPrefab(prefabName);
        if (prefab) SuppressEmission(prefab, prefabName, rendererName);
    }

    /// <summary>
    /// Swaps glowing materials on matching renderers for cached emission-free copies, recording
    /// each renderer's original array. rendererName limits the work to one renderer name. Without
    /// it, particle renderers and pickup or refinement-glow parts are skipped. materialName limits
    /// it to attached renderers and one material name.
    /// </summary>
    private static void SuppressEmission(GameObject prefab, string prefabName, string? rendererName, string? materialName = null)
    {
        foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
        {
            if (rendererName != null && !renderer.name.Equals(rendererName, StringComparison.OrdinalIgnoreCase)) continue;
            if (rendererName == null && (renderer is ParticleSystemRenderer || IsPickupOrUpgradeEffect(renderer, prefab))) continue;
            if (materialName != null && !IsAttachedGearEffect(renderer, prefab)) continue;
            // A renderer that is already recorded is left alone, so the original array is never
            // overwritten by a muted one.
            if (OriginalMaterials.ContainsKey(renderer)) continue;
            var materials = renderer.sharedMaterials;
            Material[]? muted = null;
            for (int i = 0; i < materials.Length; i++)
            {
                var material = materials[i];
                // Runtime instance materials carry an " (Instance)" suffix, so both name forms
                // match materialName.
                if (material == null || (materialName != null && !(material.name.Equals(materialName, StringComparison.OrdinalIgnoreCase) || material.name.Equals(materialName + " (Instance)", StringComparison.OrdinalIgnoreCase)))) continue;
                bool hasEmission = material.IsKeywordEnabled("_EMISSION");
                // These prefabs' materials qualify by name prefix and the presence of
                // _EmissionColor, even when the _EMISSION keyword is off.
                bool exactSkeleton = prefabName == "StaffSkeleton" && material.name.StartsWith("SkeletonItem_mat", StringComparison.Ordinal) && material.HasProperty("_EmissionColor");
                bool exactSkullSplittur = prefabName == "BattleaxeSkullSplittur" && material.name.StartsWith("battleaxe_mistlands_mat", StringComparison.Ordinal) && material.HasProperty("_EmissionColor");
                // Only when no renderer name is given, Custom/Creature materials qualify if their
                // emission color has any component above zero.
                bool customCreatureGlow = rendererName == null && material.shader != null && material.shader.name == "Custom/Creature" && material.HasProperty("_EmissionColor") && material.GetColor("_EmissionColor").maxColorComponent > 0f;
                bool namedMaterialGlow = materialName != null && material.HasProperty("_EmissionColor");
                if (!hasEmission && !exactSkeleton && !exactSkullSplittur && !customCreatureGlow && !namedMaterialGlow) continue;

                if (!MutedMaterials.TryGetValue(material, out Material? mutedMaterial))
                {
                    // Keep every sheet texture and PBR input. Only glow control differs.
                    mutedMaterial = new Material(material);
                    mutedMaterial.DisableKeyword("_EMISSION");
                    if (mutedMaterial.HasProperty("_EmissionColor")) mutedMaterial.SetColor("_EmissionColor", Color.black);
                    // Keyed by the source material, so every renderer sharing it ends up sharing
                    // one muted copy.
                    MutedMaterials.Add(material, mutedMaterial);
                }
                // The array is cloned only when the first slot changes. For [A glowing, B] the
                // renderer gets [A muted, B] and the recorded original stays [A, B].
                muted ??= (Material[])materials.Clone();
                muted[i] = mutedMaterial;
            }
            if (muted != null)
            {
                // A renderer is recorded only if at least one slot changed.
                OriginalMaterials.Add(renderer, materials);
                renderer.sharedMaterials = muted;
            }
        }
    }

    private static bool IsPickupOrUpgradeEffect(Component component, GameObject prefab)
    {
        // True if the component or any ancestor below the root is a sparkle or refinement-glow
        // node.
        for (Transform node = component.transform; node != null && node != prefab.transform; node = node.parent)
            if (IsPickupOrUpgradeNode(node)) return true;
        return false;
    }

    private static bool IsPickupOrUpgradeNode(Transform node) =>
        node.name.Equals("fx_ItemSparkles", StringComparison.OrdinalIgnoreCase) || IsForgeGlow(node);

    /// <summary>
    /// Armory items accept only attached effects. Other items accept anything not under a pickup or
    /// refinement-glow node.
    /// </summary>
    private static bool IsGearEffect(string name, Component effect, GameObject root)
        => ArmoryEffects.ContainsKey(name)
            ? IsAttachedGearEffect(effect, root)
            : !IsPickupOrUpgradeEffect(effect, root);

    // Reject any ancestor marked by an upgrade/pickup.
    private static bool IsAttachedGearEffect(Component effect, GameObject root)
    {
        // The first ancestor that is a direct child of the root decides the result: it must be
        // named attach, attach_back or attach_skin. A component on the root itself, or one with no
        // such child in its chain, gives false. For example, root/attach/blade gives true and
        // root/fx/spark gives false.
        for (Transform node = effect.transform; node != null && node != root.transform; node = node.parent)
        {
            if (IsPickupOrUpgradeNode(node)) return false;
            if (node.parent == root.transform) return node.name is "attach" or "attach_back" or "attach_skin";
        }
        return false;
    }

    private static void Restore()
    {
        RestoreIdleAudio();
        // Unity's boolean check skips destroyed renderers and lights. Everything is cleared
        // afterwards, while MutedMaterials is kept for reuse.
        foreach (var item in OriginalMaterials) if (item.Key) item.Key.sharedMaterials = item.Value;
        OriginalMaterials.Clear();
        foreach (var light in DisabledLights) if (light) light.enabled = true;
        foreach (var renderer in DisabledParticles) if (renderer) renderer.enabled = true;
        foreach (var source in DisabledParticleLights) { if (source == null) continue; var module = source.lights; module.enabled = true; }
        foreach (var controller in DisabledLightControllers) if (controller) controller.enabled = true;
        DisabledLights.Clear(); DisabledLightControllers.Clear(); DisabledParticleLights.Clear(); DisabledParticles.Clear();
    }

    /// <summary>
    /// Clearing _prefabsReady stops setting handlers and the spawn postfix. Restore runs before the
    /// copies are destroyed, so no renderer is left pointing at a destroyed material.
    /// </summary>
    internal static void Shutdown()
    {
        _prefabsReady = false;
        RestoreForgeGlow();
        SelectedForgeGear.Clear();
        Restore();
        foreach (var material in MutedMaterials.Values) UnityEngine.Object.Destroy(material);
        MutedMaterials.Clear();
    }

    /// <summary>
    /// Returns true only when this call turned the controller off. Controllers that were already
    /// disabled are never recorded, so Restore will not enable them.
    /// </summary>
    private static bool DisableLightController(Behaviour controller)
    {
        if (!controller.enabled || !DisabledLightControllers.Add(controller)) return false;
        controller.enabled = false;
        return true;
    }

    /// <summary>
    /// Splits on commas, trims, drops empty pieces and removes duplicates with case-sensitive
    /// matching. For example, " A, ,B,A" gives {A, B}, and an empty string gives an empty set.
    /// </summary>
    internal static HashSet<string> ReadNames(string value)
    {
        var result = new HashSet<string>(StringComparer.Ordinal);
        foreach (string name in value.Split(','))
        {
            string trimmed = name.Trim();
            if (trimmed.Length > 0) result.Add(trimmed);
        }
        return result;
    }

    /// <summary>
    /// Armory names try the game's item database first and then PrefabManager. Other names try
    /// PrefabManager first. Only prefabs with an ItemDrop component are accepted, and anything else
    /// logs a warning and returns null.
    /// </summary>
    private static GameObject? GetGear(string name)
    {
        bool armory = ArmoryEffects.ContainsKey(name);
        if (armory && ObjectDB.instance?.GetItemPrefab(name) is { } registered && registered.GetComponent<ItemDrop>()) return registered;
        if (PrefabManager.Instance.GetPrefab(name) is { } prefab && prefab.GetComponent<ItemDrop>()) return prefab;
        if (!armory && ObjectDB.instance?.GetItemPrefab(name) is { } vanilla && vanilla.GetComponent<ItemDrop>()) return vanilla;
        _logger.LogWarning($"'{name}' did not resolve to an item prefab.");
        return null;
    }

    /// <summary>
    /// The fixed set of objects that are changed per loaded instance instead of on their prefab.
    /// </summary>
    private static bool IsWorldObject(string prefab) => prefab is GaldrTable or JotunPuffs or Magecap or Thistle or YellowMushroom or ArtisanTable;

    internal static void BindVanillaGear(ConfigFile config, ConfigFile oldConfig, ManualLogSource logger)
    {
        // LINQ OrderBy is stable, so entries in the same biome keep the order they have in
        // VanillaGear.
        var orderedGear = GetVanillaGear().OrderBy(entry => GearSorting.BiomeOrder(entry.Category)).ToArray();
        var definitions = orderedGear.Select(item => new ConfigDefinition(GearSorting.ConfigSection(item.Category), item.Key));
        // Old settings are moved before any gear entry is bound.
        ConfigMigration.MoveGearSettings(oldConfig, config, definitions, logger);
        ConfigMigration.RemoveCheatSword(oldConfig);
        foreach (var item in orderedGear) BindGear(config, item.Prefab, item.Key, item.Token, item.Name, item.Category);
        _vanillaGearBound = true;
        // Runs the Apply that was requested before vanilla gear had been bound.
        if (_prefabsReady) Apply();
    }

    private static void BindAudioSettings(ConfigFile config)
    {
        // Called from Bind so that both audio entries exist before any handler can run Apply.
        _defaultMuteIdleSound = BindEffectSetting(config, "Defaults", MuteIdleSoundLabel, true, "Mute detected looping equipment sounds on gear set to Use defaults. Re-equip to apply.", EffectOrder.IdleSound);
        _idleSoundPrefabs = BindEffectSetting(config, "Custom Prefabs", MuteIdleSoundLabel, "", "Comma-separated prefab IDs. Mutes attached looping audio. Explicit item overrides take precedence. Re-equip to apply.", EffectOrder.IdleSound);
        _defaultMuteIdleSound.SettingChanged += OnSettingChanged;
        _idleSoundPrefabs.SettingChanged += OnSettingChanged;
    }

    private static bool IsIdleAudio(AudioSource source, GameObject prefab) => source.loop && IsAttachedGearEffect(source, prefab);
    /// <summary>
    /// Only armory items can have idle sound control, so vanilla gear is muted only when a custom
    /// list names it while it is on UseDefaults.
    /// </summary>
    private static bool HasIdleSoundControl(string prefab) => ArmoryEffects.TryGetValue(prefab, out var effects) && effects.IdleSound;

    private static void MuteIdleAudio(string name, GameObject prefab, bool log)
    {
        int muted = 0;
        foreach (var source in prefab.GetComponentsInChildren<AudioSource>(true))
            if (!source.mute && IsIdleAudio(source, prefab) && MutedIdleAudio.Add(source)) { source.mute = true; muted++; }
        if (log) _logger.LogInfo($"'{name}': muted {muted} looping audio source(s).");
    }

    private static void RestoreIdleAudio()
    {
        foreach (var source in MutedIdleAudio) if (source) source.mute = false;
        MutedIdleAudio.Clear();
    }

    private const string MuteIdleSoundLabel = "Mute idle sound";
    private static ConfigEntry<bool> _defaultMuteIdleSound = null!;
    private static ConfigEntry<string> _idleSoundPrefabs = null!;
    private static readonly HashSet<AudioSource> MutedIdleAudio = new();

    private const string ForgeGlowName = "UpgraderGlow";
    private const string ForgeGlowKey = "Hide Forge of Potential glow";
    private static ConfigEntry<string> _forgeGlowPrefabs = null!;
    /// <summary>
    /// HiddenForgeGlows holds the glow objects this code deactivated. SelectedForgeGear maps
    /// equipped instances of listed items to their item hash so RefreshForgeGlow can hide their
    /// glow again. ForgeGlowPrefabHashes holds stable hashes of the listed prefab names.
    /// </summary>
    private static readonly HashSet<GameObject> HiddenForgeGlows = [];
    private static readonly Dictionary<GameObject, int> SelectedForgeGear = [];
    private static readonly HashSet<int> ForgeGlowPrefabHashes = [];

    /// <summary>
    /// Brings every hidden glow back, hides it again on the remembered equipped gear, and scans all
    /// loaded transforms only when the global toggle is on or the list is non-empty.
    /// </summary>
    private static void RefreshForgeGlow()
    {
        RestoreForgeGlow();
        foreach (var item in SelectedForgeGear) if (item.Key) HideAttachedForgeGlow(item.Key, item.Value);
        if (_hideForgeGlow?.Value != true && ForgeGlowPrefabHashes.Count == 0) return;
        foreach (var transform in UnityEngine.Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
            ApplyWorldForgeGlow(transform);
    }

    private static void ReadForgeGlowPrefabs()
    {
        ForgeGlowPrefabHashes.Clear();
        // Names are compared by GetStableHashCode, the same hash used for item hashes and for
        // dropped item names.
        foreach (string name in ReadNames(_forgeGlowPrefabs.Value)) ForgeGlowPrefabHashes.Add(name.GetStableHashCode());
        PruneSelectedForgeGear();
    }

    private static void PruneSelectedForgeGear()
    {
        List<GameObject>? staleEntries = null;
        // Collects keys first because the dictionary cannot change while it is being enumerated.
        // Destroyed instances and items no longer listed are both removed.
        foreach (var item in SelectedForgeGear) if (item.Key == null || !ForgeGlowPrefabHashes.Contains(item.Value)) (staleEntries ??= []).Add(item.Key);
        if (staleEntries == null) return;
        foreach (var stale in staleEntries) SelectedForgeGear.Remove(stale);
    }

    private static void ApplyWorldForgeGlow(Transform node)
    {
        // The global toggle hides any glow node. Without it, only dropped items whose name hash is
        // listed are affected.
        if (_hideForgeGlow?.Value == true) HideForgeGlow(node);
        else if (ForgeGlowPrefabHashes.Count > 0) ApplyDroppedForgeGlow(node.gameObject);
    }

    private static void ApplyDroppedForgeGlow(GameObject root)
    {
        if (!root.TryGetComponent<ItemDrop>(out _)) return;
        // The hash comes from the object's name with "(Clone)" removed, so it matches the hashes
        // of the listed prefab names.
        HideAttachedForgeGlow(root, PrefabName(root.name).GetStableHashCode());
    }

    private static void HideForgeGlow(Transform node)
    {
        // Only active glow objects are recorded, so restoring never activates a glow that was
        // already inactive.
        if (!IsForgeGlow(node) || !node.gameObject.activeSelf) return;
        HiddenForgeGlows.Add(node.gameObject);
        node.gameObject.SetActive(false);
    }

    private static bool IsForgeGlow(Transform node) => node.name.Equals(ForgeGlowName, StringComparison.OrdinalIgnoreCase)
        || node.name.Equals("UpgraderGlow(Clone)", StringComparison.OrdinalIgnoreCase);

    private static void RestoreForgeGlow()
    {
        foreach (var glow in HiddenForgeGlows) if (glow) glow.SetActive(true);
        HiddenForgeGlows.Clear();
    }

    private static void HideAttachedForgeGlow(GameObject root, int itemHash)
    {
        // Leaves the glow alone unless the global toggle is on or this item's hash is listed.
        if (_hideForgeGlow?.Value != true && !ForgeGlowPrefabHashes.Contains(itemHash)) return;
        HiddenForgeGlows.RemoveWhere(glow => glow == null);
        foreach (var node in root.GetComponentsInChildren<Transform>(true)) HideForgeGlow(node);
    }

    private static void ApplyEquippedForgeGlow(int itemHash, GameObject? root)
    {
        if (root == null) return;
        // Only listed items are remembered, and stale entries are pruned first so destroyed
        // instances do not build up.
        if (ForgeGlowPrefabHashes.Contains(itemHash)) { PruneSelectedForgeGear(); SelectedForgeGear[root] = itemHash; }
        HideAttachedForgeGlow(root, itemHash);
    }

    [HarmonyPatch(typeof(ZNetView), "Awake")]
    private static class ApplyVisualsToSpawnedWorldObject
    {
        /// <summary>
        /// Harmony skips this patch class when Prepare returns false, so a missing Awake method
        /// does not break patching.
        /// </summary>
        private static bool Prepare() => AccessTools.Method(typeof(ZNetView), "Awake") != null;

        private static void Postfix(ZNetView __instance)
        {
            // Skipped before the first Apply and for objects not in a valid scene, such as prefab
            // templates.
            if (!_prefabsReady || !__instance.gameObject.scene.IsValid()) return;
            ApplyWorldEffects(__instance.gameObject);
            if (_hideForgeGlow?.Value == true || ForgeGlowPrefabHashes.Count > 0)
                ApplyDroppedForgeGlow(__instance.gameObject);
        }
    }

    [HarmonyPatch(typeof(VisEquipment), "AttachItem")]
    private static class HideHeldForgeGlow
    {
        /// <summary>
        /// __result is the attached item instance, and the item hash is used to check it against
        /// the glow list.
        /// </summary>
        private static void Postfix(int itemHash, GameObject __result) => ApplyEquippedForgeGlow(itemHash, __result);
    }

    [HarmonyPatch(typeof(VisEquipment), "AttachArmor")]
    private static class HideWornForgeGlow
    {
        /// <summary>
        /// AttachArmor may return null. Each returned instance is checked against the same item
        /// hash.
        /// </summary>
        private static void Postfix(int itemHash, List<GameObject> __result)
        {
            if (__result == null) return;
            foreach (var item in __result) ApplyEquippedForgeGlow(itemHash, item);
        }
    }
}
