/*
 * Lets listed items, meads and world objects keep or suppress their light, particles and material
 * glow through BepInEx config entries, with global defaults and three comma-separated custom
 * prefab lists. Bind registers every dedicated entry in GearChoices and hooks each SettingChanged
 * to OnSettingChanged, which does nothing until the first Apply call sets _prefabsReady. Apply
 * always calls Restore first, then works out which item prefabs to change and edits those shared
 * prefabs, recording each disabled component and swapped material array so Restore can put them
 * back. World objects are handled per live instance by ApplyWorldEffects, both through a scene
 * scan in Apply and through a Harmony postfix on ZNetView.Awake for objects spawned later.
 * Shutdown restores everything and destroys the cached muted materials.
 */
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using Jotunn.Managers;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace OBBELOR.NoGlow
{
    /// <summary>
    /// All state is static, so a single Apply/Restore cycle is shared by every entry; call Bind
    /// before any Apply, because Apply reads the config entries Bind creates.
    /// </summary>
    internal static class NoGlowExpanded
    {
        /// <summary>
        /// Only the three custom prefab lists use this section; dedicated entries take their
        /// section from the part of the category before " - ", and the global switches use
        /// "Defaults".
        /// </summary>
        private const string Section = "Extra gear effects";
        private const string DyrnwynPrefab = "SwordDyrnwyn";
        /// <summary>
        /// Has no setting of its own: Apply drops it from all three custom lists and then copies
        /// Dyrnwyn's light, particle and glow results onto it, so it only ever follows Dyrnwyn.
        /// </summary>
        private const string LegacyDyrnwynPrefab = "SwordIronFire";
        private const string GaldrTable = "piece_magetable";
        private const string JotunPuffs = "Pickable_Mushroom_JotunPuffs";
        private const string Magecap = "Pickable_Mushroom_Magecap";
        private const string Thistle = "Pickable_Thistle";
        private const string YellowMushroom = "Pickable_Mushroom_yellow";
        private const string ArtisanTable = "piece_artisanstation";
        /// <summary>
        /// False until the first Apply and again after Shutdown; while false, setting changes,
        /// armory registrations and the ZNetView postfix do not touch any object.
        /// </summary>
        private static bool _prefabsReady;
        /// <summary>
        /// These six prefabs are changed on live scene instances in ApplyWorldEffects, not on item
        /// prefabs, so Apply's light and particle pass skips them and GetGear is never used for
        /// them.
        /// </summary>
        private static bool IsWorldObject(string prefab) =>
            prefab == GaldrTable || prefab == JotunPuffs || prefab == Magecap || prefab == Thistle ||
            prefab == YellowMushroom || prefab == ArtisanTable;

        /// <summary>
        /// Returns false for a fixed set of prefabs, for every prefab in WorldEmissionRenderers and
        /// for anything starting with "Mead"; those entries hide the particle toggle, and Apply and
        /// ApplyWorldEffects never hide their particles from a dedicated or default choice.
        /// </summary>
        private static bool HasParticleControl(string prefab) =>
            prefab != "MaceNeedle" && prefab != JotunPuffs &&
            prefab != "AncientSeed" && prefab != "DragonEgg" &&
            prefab != "SurtlingCore" && prefab != "BattleaxeSkullSplittur" &&
            !WorldEmissionRenderers.ContainsKey(prefab) &&
            !prefab.StartsWith("Mead", System.StringComparison.Ordinal);
        /// <summary>
        /// False only for prefabs in LightlessGear; Apply then never adds them to the light list
        /// from their dedicated or default choice, and the drawer hides the light toggle.
        /// </summary>
        private static bool HasLightControl(string prefab) => !LightlessGear.Contains(prefab);
        /// <summary>
        /// Each prefab may be bound only once, because BindGear adds it to GearChoices with
        /// Dictionary.Add, which throws on a duplicate key.
        /// </summary>
        internal static void Bind(ConfigFile config, ManualLogSource logger)
        {
            _logger = logger;
            // The three defaults apply only to entries whose value is UseDefaults; entries set to
            // KeepOriginalEffects or to a custom mix ignore them.
            _defaultLights = config.Bind("Defaults", "Suppress world light", true,
                "Turn off light cast onto nearby surfaces for gear set to Use defaults.");
            _defaultParticles = config.Bind("Defaults", "Hide particles", true,
                "Hide attached particle visuals for gear set to Use defaults.");
            _defaultEmission = config.Bind("Defaults", "Suppress material glow", true,
                "Suppress verified emissive materials for gear set to Use defaults.");
            // Mistlands consumables in EarlierGear are held back here and bound by the second loop
            // below, after BindMistlands has run.
            foreach (var item in EarlierGear)
            {
                if (item.Category == "Mistlands - Consumables")
                    continue;
                // A token that already starts with "$" is used unchanged, e.g.
                // "$piece_artisanstation"; otherwise it gets "$item_" in front, so
                // "mushroomyellow" becomes "$item_mushroomyellow".
                BindGear(config, item.Prefab, item.Prefab,
                    item.Token.StartsWith("$", System.StringComparison.Ordinal)
                        ? item.Token : "$item_" + item.Token,
                    item.Fallback, item.Category);
            }

            BindMistlands(config);
            foreach (var item in EarlierGear)
            {
                if (item.Category != "Mistlands - Consumables")
                    continue;
                BindGear(config, item.Prefab, item.Prefab, "$item_" + item.Token,
                    item.Fallback, item.Category);
            }

            BindAshlands(config);
            // Deep North items and staves get single entries here; their gold weapon pairs come
            // from BindVariants below.
            BindGear(config, "BloodGoldKey", "BloodGoldKey",
                "$item_bloodgoldkey", "Intricate Key", "Deep North - Items");
            BindGear(config, "StaffFrostOrbs", "Frost Orbs Staff",
                "$item_staff_frostorbs", "Northern Vengeance", "Deep North - Staves");
            BindGear(config, "StaffSpiritCaller", "Spirit Caller",
                "$item_staff_spiritcaller", "Spirit Caller", "Deep North - Staves");
            BindGear(config, "SwordGold_BloodLightning", "BloodLightning Sword",
                "$item_sword_gold_bloodlightning", "Thunderblood Sword",
                "Deep North - Thunderblood");
            BindGear(config, "SwordGold_FrostFire", "FrostFire Sword",
                "$item_sword_gold_frostfire", "Frostfire Sword",
                "Deep North - Frostfire");
            BindVariants(config, "Atgeir", "Atgeir", "atgeir");
            BindVariants(config, "Axe", "Axe", "axe");
            BindVariants(config, "Battleaxe", "Greataxe", "axe2h");
            BindVariants(config, "Bow", "Bow", "bow");
            // Both flags set: the tokens become "$item_crossbow_bloodlightning_gold" and
            // "$item_crossbow_frostfire_gold" instead of the "gold_..." form the other families
            // use.
            BindVariants(config, "Crossbow", "Crossbow", "crossbow",
                true, true);
            // Only the Frostfire token is flipped here: "$item_fistweapon_frostfire_gold", but
            // still "$item_fistweapon_gold_bloodlightning".
            BindVariants(config, "Fist", "Knucklechains", "fistweapon", true);
            BindVariants(config, "Knife", "Dagger", "knife");
            BindVariants(config, "Mace", "Mace", "mace");
            BindVariants(config, "Sledge", "Sledge", "mace2h");
            BindVariants(config, "Spear", "Spear", "spear");
            BindVariants(config, "THSword", "Greatsword", "sword2h");
            // An empty token skips localization and shows the fallback name; the entry is advanced
            // and defaults to KeepOriginalEffects, so the defaults never touch this prefab until
            // the user changes it.
            BindGear(config, "SwordCheat", "SwordCheat", "", "Cheat Sword",
                "Debug and Tests", true, EffectChoice.KeepOriginalEffects);
            // These lists reach prefabs with no dedicated entry; any prefab that has one is
            // removed from them in Apply, which is what "Dedicated settings take precedence"
            // means.
            _lights = config.Bind(Section, "DisableLights", "",
                new ConfigDescription("Comma-separated prefab IDs. Turns off light cast onto nearby surfaces. " +
                    "Dedicated settings take precedence. Re-equip to apply.", null,
                    new ConfigurationManagerAttributes { Category = "Custom Prefabs", IsAdvanced = true, DispName = "Suppress world light", Order = 3 }));
            _particles = config.Bind(Section, "HideParticles", "",
                new ConfigDescription("Comma-separated prefab IDs. Hides attached sparks, smoke, and similar particles. " +
                    "Dedicated settings take precedence. Re-equip to apply.", null,
                    new ConfigurationManagerAttributes { Category = "Custom Prefabs", IsAdvanced = true, DispName = "Hide particles", Order = 2 }));
            _emission = config.Bind(Section, "SuppressMaterialGlow", "",
                new ConfigDescription("Comma-separated prefab IDs. Dims supported glowing surfaces, such as runes or blades. " +
                    "Dedicated settings take precedence. Re-equip to apply.", null,
                    new ConfigurationManagerAttributes { Category = "Custom Prefabs", IsAdvanced = true, DispName = "Suppress material glow", Order = 1 }));
            // Any change to a default or a custom list reruns the whole Apply, which starts by
            // undoing the previous pass.
            _defaultLights.SettingChanged += OnSettingChanged;
            _defaultParticles.SettingChanged += OnSettingChanged;
            _defaultEmission.SettingChanged += OnSettingChanged;
            _lights.SettingChanged += OnSettingChanged;
            _particles.SettingChanged += OnSettingChanged;
            _emission.SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// The Galdr Table and the two mushrooms are world objects, so their tokens get only "$" in
        /// front; everything else gets "$item_".
        /// </summary>
        private static void BindMistlands(ConfigFile config)
        {
            (string Prefab, string Token, string Fallback, string Biome)[] gear =
            {
                (GaldrTable, GaldrTable, "Galdr Table", "Structures"),
                (JotunPuffs, "item_mushroom_jotunpuffs", "Jotun Puffs", "Consumables"),
                (Magecap, "item_mushroom_magecap", "Magecap", "Consumables"),
                ("AtgeirHimminAfl", "atgeir_himminafl", "Himminafl", "Weapons"),
                ("BattleaxeSkullSplittur", "battleaxe_skullsplittur", "Skull Splittur", "Weapons"),
                ("AxeJotunBane", "axe_jotunbane", "Jotun Bane", "Weapons"),
                ("BowSpineSnap", "bow_snipesnap", "Spinesnap", "Weapons"),
                ("SwordMistwalker", "sword_mistwalker", "Mistwalker", "Weapons"),
                ("BombBile", "bilebomb", "Bile Bomb", "Weapons"),
                ("StaffSkeleton", "staffskeleton", "Dead Raiser", "Staves"),
                ("StaffFireball", "stafffireball", "Staff of Embers", "Staves"),
                ("StaffIceShards", "stafficeshards", "Staff of Frost", "Staves"),
                ("StaffShield", "staffshield", "Staff of Protection", "Staves")
            };
            foreach (var item in gear)
            {
                // E.g. JotunPuffs with token "item_mushroom_jotunpuffs" gives
                // "$item_mushroom_jotunpuffs", while "sword_mistwalker" gives
                // "$item_sword_mistwalker"; the category becomes "Mistlands - Weapons", which
                // BindGear splits into section "Mistlands".
                BindGear(config, item.Prefab, item.Prefab,
                    IsWorldObject(item.Prefab) ? "$" + item.Token : "$item_" + item.Token,
                    item.Fallback, "Mistlands - " + item.Biome);
            }

            BindGear(config, "CapeFeather", "CapeFeather", "$item_cape_feather",
                "Feather Cape", "Mistlands - Armor");
        }

        /// <summary>
        /// Binds the Ashlands mead, Dyrnwyn and bombs one by one, then staves and the Blood,
        /// Lightning and Nature weapon sets from the table, each under "Ashlands - " plus its
        /// group.
        /// </summary>
        private static void BindAshlands(ConfigFile config)
        {
            BindGear(config, "MeadEitrLingering", "MeadEitrLingering",
                "$item_mead_eitr_lingering", "Lingering Eitr Mead",
                "Ashlands - Consumables");
            BindGear(config, DyrnwynPrefab, DyrnwynPrefab, "$item_sword_dyrnwyn",
                "Dyrnwyn", "Ashlands - Weapons");
            BindGear(config, "BombDynamite", "BombDynamite", "$item_bomb_dynamite",
                "Ember Charge", "Ashlands - Weapons");
            BindGear(config, "BombLava", "BombLava", "$item_lavabomb",
                "Basalt Bomb", "Ashlands - Weapons");
            (string Prefab, string Token, string Fallback, string Biome)[] gear =
            {
                ("StaffLightning", "staff_lightning", "Dundr", "Staves"),
                ("StaffRedTroll", "staffredtroll", "Trollstav", "Staves"),
                ("StaffGreenRoots", "staffgreenroots", "Staff of the Wild", "Staves"),
                ("AxeBerzerkrBlood", "axe_berzerkr_blood", "Bleeding Berserkir Axes", "Blood"),
                ("AxeBerzerkrLightning", "axe_berzerkr_lightning", "Thundering Berserkir Axes", "Lightning"),
                ("AxeBerzerkrNature", "axe_berzerkr_nature", "Primal Berserkir Axes", "Nature"),
                ("BowAshlandsBlood", "bow_ashlandsblood", "Blood Fang", "Blood"),
                ("BowAshlandsStorm", "bow_ashlandsstorm", "Storm Fang", "Lightning"),
                ("BowAshlandsRoot", "bow_ashlandsroot", "Root Fang", "Nature"),
                ("CrossbowRipperBlood", "crossbow_ripper_blood", "Wound Ripper", "Blood"),
                ("CrossbowRipperLightning", "crossbow_ripper_lightning", "Storm Ripper", "Lightning"),
                ("CrossbowRipperNature", "crossbow_ripper_nature", "Root Ripper", "Nature"),
                ("MaceEldnerBlood", "mace_eldner_blood", "Bloodgeon", "Blood"),
                ("MaceEldnerLightning", "mace_eldner_lightning", "Storm Star", "Lightning"),
                ("MaceEldnerNature", "mace_eldner_nature", "Klossen", "Nature"),
                ("SpearSplitner_Blood", "spear_splitner_blood", "Splitnir the Bleeding", "Blood"),
                ("SpearSplitner_Lightning", "spear_splitner_lightning", "Splitnir the Storming", "Lightning"),
                ("SpearSplitner_Nature", "spear_splitner_nature", "Splitnir the Primal", "Nature"),
                ("SwordNiedhoggBlood", "sword_niedhogg_blood", "Nidhögg the Bleeding", "Blood"),
                ("SwordNiedhoggLightning", "sword_niedhogg_lightning", "Nidhögg the Thundering", "Lightning"),
                ("SwordNiedhoggNature", "sword_niedhogg_nature", "Nidhögg the Primal", "Nature"),
                ("THSwordSlayerBlood", "sword_slayer_blood", "Brutal Slayer", "Blood"),
                ("THSwordSlayerLightning", "sword_slayer_lightning", "Scourging Slayer", "Lightning"),
                ("THSwordSlayerNature", "sword_slayer_nature", "Primal Slayer", "Nature")
            };

            foreach (var item in gear)
            {
                BindGear(config, item.Prefab, item.Prefab, "$item_" + item.Token,
                    item.Fallback, "Ashlands - " + item.Biome);
            }
        }

        /// <summary>
        /// Builds the two gold variant prefab names from a family prefix; e.g. family "Axe" gives
        /// "AxeGold_BloodLightning" with token "$item_axe_gold_bloodlightning" and fallback
        /// "Thunderblood Axe", and "AxeGold_FrostFire" with "$item_axe_gold_frostfire".
        /// </summary>
        private static void BindVariants(ConfigFile config, string family,
            string weaponName, string tokenFamily,
            bool frostfireGoldSuffix = false, bool bloodlightningGoldSuffix = false)
        {
            var bloodlightning = family + "Gold_BloodLightning";
            var frostfire = family + "Gold_FrostFire";
            var bloodlightningSuffix = bloodlightningGoldSuffix ? "bloodlightning_gold" : "gold_bloodlightning";
            var frostfireSuffix = frostfireGoldSuffix ? "frostfire_gold" : "gold_frostfire";
            BindGear(config, bloodlightning, bloodlightning,
                "$item_" + tokenFamily + "_" + bloodlightningSuffix,
                "Thunderblood " + weaponName, "Deep North - Thunderblood");
            BindGear(config, frostfire, frostfire, "$item_" + tokenFamily + "_" + frostfireSuffix,
                "Frostfire " + weaponName, "Deep North - Frostfire");
        }

        /// <summary>
        /// Binds an extra prefab only if it has no entry yet, so repeat calls are harmless; once
        /// Apply has run, it reapplies at once so the new entry takes effect.
        /// </summary>
        internal static void RegisterArmoryGear(ConfigFile config, string prefab,
            string token, string fallbackName, string biome)
        {
            if (!GearChoices.ContainsKey(prefab))
                BindGear(config, prefab, prefab, token, fallbackName, biome);
            if (_prefabsReady)
                Apply();
        }

        /// <summary>
        /// Creates one enum entry per prefab, keyed by "key" in the section before " - " in the
        /// category, and stores it in GearChoices under the prefab name, which is what Apply and
        /// ApplyWorldEffects look up.
        /// </summary>
        private static void BindGear(ConfigFile config, string prefab,
            string key, string token, string fallbackName,
            string category, bool advanced = false,
            EffectChoice defaultChoice = EffectChoice.UseDefaults)
        {
            // Captured by the drawer lambda, so each entry keeps its own open or closed state
            // across redraws while DrawGearChoice changes it through ref.
            var editorOpen = false;
            // Localized text is used only if it differs from the token, is not blank and does not
            // start with "["; otherwise, or with no localization instance or an empty token, the
            // fallback name is shown.
            var localized = token.Length > 0
                ? Localization.instance?.Localize(token) : null;
            var name = string.IsNullOrWhiteSpace(localized) || localized == token ||
                localized.StartsWith("[", System.StringComparison.Ordinal)
                    ? fallbackName : localized;
            // E.g. "Deep North - Frostfire" gives section "Deep North"; a category without " - ",
            // such as "Debug and Tests", is used whole.
            var separator = category.IndexOf(" - ", System.StringComparison.Ordinal);
            var section = separator >= 0 ? category.Substring(0, separator) : category;
            var entry = config.Bind(section, key, defaultChoice,
                new ConfigDescription(IsWorldObject(prefab)
                    ? "Changes apply to supported loaded world objects immediately."
                    : "Visual effects for " + prefab + ". Re-equip after changing. Suppress options override Defaults.", null,
                    new ConfigurationManagerAttributes { DispName = name, Category = category,
                        IsAdvanced = advanced, Order = WeaponOrder(prefab),
                        CustomDrawer = setting => DrawGearChoice((ConfigEntry<EffectChoice>)setting, ref editorOpen,
                            EmissionRenderers.ContainsKey(prefab) || WorldEmissionRenderers.ContainsKey(prefab),
                            HasLightControl(prefab), HasParticleControl(prefab))
                    }));
            GearChoices.Add(prefab, entry);
            entry.SettingChanged += OnSettingChanged;
        }

        /// <summary>
        /// Gives each entry a display order by prefix, checked top to bottom: e.g. "JotunPuffs"
        /// 150, "MeadEitrMinor" 140, "StaffFireball" 130, "THSwordSlayerBlood" 60, and anything
        /// unmatched such as "SwordMistwalker" or "BombBile" 10.
        /// </summary>
        private static int WeaponOrder(string prefab)
        {
            // Returns the given order when the prefab starts with the prefix, otherwise -1, so
            // each test below is a simple prefix check.
            int Rank(string prefix, int order)
            {
                return prefab.StartsWith(prefix, System.StringComparison.Ordinal) ? order : -1;
            }

            return prefab == JotunPuffs || prefab == Magecap || prefab == YellowMushroom ? 150 :
                prefab.StartsWith("Mead", System.StringComparison.Ordinal) || prefab == "CryptKey" ? 140 :
                Rank("Staff", 130) >= 0 ? 130 :
                Rank("Atgeir", 120) >= 0 ? 120 :
                Rank("Axe", 110) >= 0 ? 110 :
                Rank("Bow", 100) >= 0 ? 100 :
                Rank("Crossbow", 90) >= 0 ? 90 :
                Rank("Knife", 80) >= 0 ? 80 :
                Rank("Battleaxe", 70) >= 0 ? 70 :
                Rank("THSword", 60) >= 0 ? 60 :
                Rank("Fist", 50) >= 0 ? 50 :
                Rank("Mace", 40) >= 0 ? 40 :
                Rank("Sledge", 30) >= 0 ? 30 :
                Rank("Spear", 20) >= 0 ? 20 : 10;
        }

        /// <summary>
        /// Draws a fold-out with a summary button; when open, it offers the two fixed choices and,
        /// for custom values, one toggle per supported effect, writing the result straight back
        /// into the entry.
        /// </summary>
        private static void DrawGearChoice(ConfigEntry<EffectChoice> entry,
            ref bool open, bool supportsEmission, bool supportsLight,
            bool supportsParticles)
        {
            GUILayout.BeginVertical();
            var summary = entry.Value switch
            {
                EffectChoice.UseDefaults => "Use defaults",
                EffectChoice.KeepOriginalEffects => "Keep original effects",
                                       _ => "Custom"
            };
            if (GUILayout.Button((open ? "▼ " : "▶ ") + summary))
                open = !open;
            if (open)
            {
                if (GUILayout.Button("Use defaults"))
                    entry.Value = EffectChoice.UseDefaults;
                if (GUILayout.Button("Keep original effects"))
                    entry.Value = EffectChoice.KeepOriginalEffects;
                // Shown only while the entry holds one of the two fixed choices, so a custom value
                // is never reset by this button.
                if ((entry.Value == EffectChoice.UseDefaults || entry.Value == EffectChoice.KeepOriginalEffects) &&
                    GUILayout.Button("Customize effects"))
                {
                    // Starts from every supported suppression; e.g. a prefab with light and
                    // particle support but no emission gets SuppressLight | SuppressParticles,
                    // which is SuppressBoth.
                    entry.Value = (supportsEmission ? EffectChoice.SuppressMaterialGlow : 0) |
                        (supportsLight ? EffectChoice.SuppressLight : 0) |
                        (supportsParticles ? EffectChoice.SuppressParticles : 0);
                }
                // Any value other than the two fixed choices counts as custom, so an unsupported
                // flag left in the value is dropped when it is rebuilt from the toggles below.
                if (entry.Value != EffectChoice.UseDefaults && entry.Value != EffectChoice.KeepOriginalEffects)
                {
                    var light = supportsLight && GUILayout.Toggle(HasEffect(entry.Value, EffectChoice.SuppressLight),
                        "Suppress world light");
                    var particles = supportsParticles && GUILayout.Toggle(
                        HasEffect(entry.Value, EffectChoice.SuppressParticles),
                        "Hide particles");
                    var emission = supportsEmission && GUILayout.Toggle(
                        HasEffect(entry.Value, EffectChoice.SuppressMaterialGlow), "Suppress material glow");
                    var value = (light ? EffectChoice.SuppressLight : 0) |
                        (particles ? EffectChoice.SuppressParticles : 0) |
                        (emission ? EffectChoice.SuppressMaterialGlow : 0);
                    // A zero mix would equal UseDefaults, so clearing every toggle is stored as
                    // KeepOriginalEffects instead of silently falling back to the defaults.
                    entry.Value = value == 0 ? EffectChoice.KeepOriginalEffects : value;
                }
            }
            GUILayout.EndVertical();
        }

        /// <summary>
        /// True if any bit of the effect is set; UseDefaults and KeepOriginalEffects contain no
        /// suppress bits, so they never match a suppression here.
        /// </summary>
        private static bool HasEffect(EffectChoice choice, EffectChoice effect)
            => (choice & effect) != 0;
        /// <summary>
        /// Shared handler for every entry; it reapplies only after the first Apply, so changes made
        /// during Bind or before the game's prefabs are loaded do nothing.
        /// </summary>
        private static void OnSettingChanged(object sender, System.EventArgs args)
        {
            if (_prefabsReady)
                Apply();
        }

        /// <summary>
        /// Rebuilds every suppression from scratch: undo the last pass, build the light, particle
        /// and emission name sets, edit the item prefabs, then walk loaded scene objects for world
        /// objects.
        /// </summary>
        internal static void Apply()
        {
            // Set first so later setting changes, armory registrations and spawned world objects
            // reapply from now on.
            _prefabsReady = true;
            // Every later step records what it changes; restoring first means switching a setting
            // back re-enables what the last pass turned off.
            Restore();
            var lights = ReadNames(_lights.Value);
            var particles = ReadNames(_particles.Value);
            var emission = ReadNames(_emission.Value);
            // Custom glow names lose any prefab with a dedicated entry, since those go through
            // EmissionRenderers below.
            emission.ExceptWith(GearChoices.Keys);
            emission.Remove(LegacyDyrnwynPrefab);
            // These names are always removed from the custom light and particle lists, along with
            // legacy Dyrnwyn, which only mirrors Dyrnwyn.
            lights.Remove("StaffThunderBlood");
            lights.Remove("StaffOrbofAhri");
            lights.Remove(LegacyDyrnwynPrefab);
            particles.Remove("StaffThunderBlood");
            particles.Remove("StaffOrbofAhri");
            particles.Remove(LegacyDyrnwynPrefab);
            foreach (var setting in GearChoices)
            {
                // The dedicated entry replaces any custom-list mention: the name is removed and
                // added back only if its own choice, or UseDefaults with the default on, asks for
                // it.
                lights.Remove(setting.Key);
                particles.Remove(setting.Key);
                var choice = setting.Value.Value;
                // World objects are left to ApplyWorldEffects, which works on live instances
                // instead of item prefabs.
                if (!IsWorldObject(setting.Key))
                {
                    if (HasLightControl(setting.Key) &&
                        (HasEffect(choice, EffectChoice.SuppressLight) ||
                         (choice == EffectChoice.UseDefaults && _defaultLights.Value)))
                        lights.Add(setting.Key);
                    if (HasParticleControl(setting.Key) &&
                        (HasEffect(choice, EffectChoice.SuppressParticles) ||
                         (choice == EffectChoice.UseDefaults && _defaultParticles.Value)))
                        particles.Add(setting.Key);
                }
            }
            // E.g. if Dyrnwyn's light is suppressed, "SwordIronFire" is added to the light set as
            // well, so both prefabs match.
            if (lights.Contains(DyrnwynPrefab))
                lights.Add(LegacyDyrnwynPrefab);
            if (particles.Contains(DyrnwynPrefab))
                particles.Add(LegacyDyrnwynPrefab);

            // Custom glow names have no known renderer, so every non-particle renderer outside
            // pickup and upgrade effects on the item prefab is checked.
            foreach (var name in emission)
            {
                var gear = GetGear(name);
                if (gear != null)
                    SuppressEmission(gear, name, null);
            }

            foreach (var renderer in EmissionRenderers)
            {
                // Indexing instead of TryGetValue relies on every EmissionRenderers key having a
                // dedicated entry; each one is bound in Bind, so adding a key without binding it
                // would throw here.
                var choice = GearChoices[renderer.Key].Value;
                if (HasEffect(choice, EffectChoice.SuppressMaterialGlow) ||
                    (choice == EffectChoice.UseDefaults && _defaultEmission.Value))
                {
                    SuppressEmission(renderer.Key, renderer.Value);
                    // The legacy prefab's glow is muted on its own renderer name whenever
                    // Dyrnwyn's is.
                    if (renderer.Key == DyrnwynPrefab)
                        SuppressEmission(LegacyDyrnwynPrefab, "Viking_Sword (1)");
                }
            }

            foreach (var name in lights)
            {
                // GetGear logs a warning and returns null for names that are not item prefabs, so
                // typos in the custom list are skipped without stopping the loop.
                var gear = GetGear(name); if (gear == null) continue;
                var off = 0;
                foreach (var controller in gear.GetComponentsInChildren<LightLod>(true))
                    if (!IsPickupOrUpgradeEffect(controller, gear) && DisableLightController(controller)) off++;
                foreach (var controller in gear.GetComponentsInChildren<LightFlicker>(true))
                    if (!IsPickupOrUpgradeEffect(controller, gear) && DisableLightController(controller)) off++;
                var enabled = 0;
                foreach (var light in gear.GetComponentsInChildren<Light>(true))
                {
                    // A light is counted only if it was on and not already recorded, so a light
                    // listed under two names is switched off and counted once.
                    if (IsPickupOrUpgradeEffect(light, gear) || !light.enabled || !DisabledLights.Add(light)) continue;
                    light.enabled = false; enabled++;
                }
                _logger.LogInfo($"Extra gear effects: disabled {enabled} enabled light(s) on '{name}'.");
                _logger.LogInfo($"Extra gear effects: disabled {off} light controller(s) on '{name}'.");
                var particleLights = 0;
                foreach (var system in gear.GetComponentsInChildren<ParticleSystem>(true))
                {
                    if (IsPickupOrUpgradeEffect(system, gear))
                        continue;
                    // The lights module is a struct handle; setting enabled on this copy changes
                    // the particle system itself.
                    var module = system.lights;
                    if (!module.enabled || !DisabledParticleLights.Add(system))
                        continue;
                    module.enabled = false;
                    particleLights++;
                }
                _logger.LogInfo($"Extra gear effects: disabled {particleLights} particle light module(s) on '{name}'.");
            }

            foreach (var name in particles)
            {
                var gear = GetGear(name); if (gear == null) continue;
                var hidden = 0;
                foreach (var renderer in gear.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    if (IsPickupOrUpgradeEffect(renderer, gear))
                        continue;
                    // For DragonTear only the renderers named "flare", "smoke_expl" and "pixel
                    // flakes" are hidden; any other particle renderer on it is left visible.
                    if (name == "DragonTear" && renderer.name is not ("flare" or "smoke_expl" or "pixel flakes"))
                        continue;
                    // For the two keys, a particle renderer on the prefab's root object is kept
                    // visible; only child renderers are hidden.
                    if (name is "CryptKey" or "BloodGoldKey" && renderer.gameObject == gear)
                        continue;
                    if (!renderer.enabled || !DisabledParticles.Add(renderer)) continue;
                    renderer.enabled = false; hidden++;
                }
                _logger.LogInfo($"Extra gear effects: hid {hidden} enabled particle renderer(s) on '{name}'.");
            }

            // Visits every transform in loaded scenes, inactive ones included; ApplyWorldEffects
            // filters them by name, so only world-object roots are changed.
            foreach (var root in Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None))
                ApplyWorldEffects(root.gameObject);
        }

        /// <summary>
        /// Applies one world object's entry to a live instance: glow first, then lights and
        /// particles, each recorded so Restore can undo it.
        /// </summary>
        private static void ApplyWorldEffects(GameObject root)
        {
            var prefab = root.name;
            // Removes the 7-character "(Clone)" suffix, e.g. "Pickable_Thistle(Clone)" becomes
            // "Pickable_Thistle".
            if (prefab.EndsWith("(Clone)", System.StringComparison.Ordinal))
                prefab = prefab.Substring(0, prefab.Length - 7);
            // Objects named "MushroomYellow" follow the yellow mushroom pickable's entry.
            if (prefab == "MushroomYellow")
                prefab = YellowMushroom;
            // Only the six world-object names go further, and only when the object belongs to a
            // valid scene.
            if (!IsWorldObject(prefab) || !root.scene.IsValid())
                return;
            // Every world-object name has a dedicated entry from Bind, so this lookup does not
            // fail for names that passed IsWorldObject.
            var choice = GearChoices[prefab].Value;
            var lights = HasEffect(choice, EffectChoice.SuppressLight) ||
                (choice == EffectChoice.UseDefaults && _defaultLights.Value);
            var particles = HasParticleControl(prefab) &&
                (HasEffect(choice, EffectChoice.SuppressParticles) ||
                 (choice == EffectChoice.UseDefaults && _defaultParticles.Value));
            // Glow is handled before the early return below, so it can be muted even when lights
            // and particles are kept.
            if (WorldEmissionRenderers.TryGetValue(prefab, out var emissionRenderer) &&
                (HasEffect(choice, EffectChoice.SuppressMaterialGlow) ||
                 (choice == EffectChoice.UseDefaults && _defaultEmission.Value)))
            {
                SuppressEmission(root, prefab, emissionRenderer);
            }

            // Nothing to disable, so the recorded sets are not even pruned.
            if (!lights && !particles)
                return;
            // Destroyed instances compare equal to null in Unity; pruning them stops these sets
            // growing as world objects spawn and despawn.
            DisabledLights.RemoveWhere(light => light == null);
            DisabledLightControllers.RemoveWhere(controller => controller == null);
            DisabledParticles.RemoveWhere(renderer => renderer == null);
            if (lights)
            {
                foreach (var light in root.GetComponentsInChildren<Light>(true))
                {
                    // Only lights that IsWorldEffect accepts are touched; their LightLod and
                    // LightFlicker on the same object are disabled and recorded too.
                    if (!IsWorldEffect(light, root, prefab, "Point Light")) continue;
                    var lod = light.GetComponent<LightLod>();
                    if (lod != null)
                        DisableLightController(lod);
                    var flicker = light.GetComponent<LightFlicker>();
                    if (flicker != null)
                        DisableLightController(flicker);
                    if (light.enabled && DisabledLights.Add(light))
                        light.enabled = false;
                }
            }
            if (particles)
            {
                foreach (var renderer in root.GetComponentsInChildren<ParticleSystemRenderer>(true))
                {
                    // Thistle matches by name only, any renderer called "flare" or "bees" in any
                    // case, with no ancestor check.
                    var matches = prefab == Thistle
                        ? renderer.name.Equals("flare", System.StringComparison.OrdinalIgnoreCase) ||
                          renderer.name.Equals("bees", System.StringComparison.OrdinalIgnoreCase)
                        : IsWorldEffect(renderer, root, prefab, "Particle System");
                    if (!matches)
                        continue;
                    if (!renderer.enabled || !DisabledParticles.Add(renderer))
                        continue;
                    renderer.enabled = false;
                }
            }
        }

        /// <summary>
        /// Decides whether a light or particle renderer belongs to the world object's effect:
        /// plants match the given target name, the Artisan Table needs one of four names under a
        /// "Tear" object, and the Galdr Table needs any name under an "Effects" object.
        /// </summary>
        private static bool IsWorldEffect(Component effect, GameObject root,
            string prefab, string plantTarget)
        {
            if (prefab == ArtisanTable)
            {
                if (!effect.name.Equals("Point Light", System.StringComparison.OrdinalIgnoreCase) &&
                    !effect.name.Equals("flare", System.StringComparison.OrdinalIgnoreCase) &&
                    !effect.name.Equals("smoke_expl", System.StringComparison.OrdinalIgnoreCase) &&
                    !effect.name.Equals("pixel flakes", System.StringComparison.OrdinalIgnoreCase))
                    return false;
            }
            else if (prefab != GaldrTable)
                return effect.name.Equals(plantTarget, System.StringComparison.OrdinalIgnoreCase);
            // The ancestor walk includes the effect's own object and stops before the root, so the
            // root's own name never counts.
            var required = prefab == ArtisanTable ? "Tear" : "Effects";
            for (var transform = effect.transform; transform != null &&
                transform != root.transform; transform = transform.parent)
                if (transform.name.Equals(required, System.StringComparison.OrdinalIgnoreCase)) return true;
            return false;
        }

        /// <summary>
        /// Looks the prefab up by name and does nothing if it is not found; unlike GetGear it does
        /// not require an ItemDrop.
        /// </summary>
        private static void SuppressEmission(string prefabName, string rendererName)
        {
            var prefab = PrefabManager.Instance.GetPrefab(prefabName);
            if (prefab != null)
                SuppressEmission(prefab, prefabName, rendererName);
        }

        /// <summary>
        /// Swaps each emissive material on matching renderers for a muted copy, storing the
        /// original array first so Restore can put it back.
        /// </summary>
        private static void SuppressEmission(GameObject prefab, string prefabName, string rendererName)
        {
            foreach (var renderer in prefab.GetComponentsInChildren<Renderer>(true))
            {
                if (rendererName != null &&
                    !renderer.name.Equals(rendererName, System.StringComparison.OrdinalIgnoreCase))
                    continue;
                // With no renderer name, particle renderers and pickup or upgrade effects are
                // skipped; a named renderer is taken as given.
                if (rendererName == null && renderer is ParticleSystemRenderer)
                    continue;
                if (rendererName == null && IsPickupOrUpgradeEffect(renderer, prefab))
                    continue;
                // A renderer already swapped keeps its first recorded array, so a later call can
                // never record the muted materials as the originals.
                if (OriginalMaterials.ContainsKey(renderer))
                    continue;
                var original = renderer.sharedMaterials;
                // Works on a copy so the original array stays intact for OriginalMaterials and
                // unchanged slots keep their material.
                var muted = (Material[])original.Clone();
                var changed = false;
                for (var i = 0; i < original.Length; i++)
                {
                    var material = original[i];
                    if (material == null)
                        continue;
                    var hasEmission = material.IsKeywordEnabled("_EMISSION");
                    // The Skeleton staff and Skull Splittur materials count as glowing by name and
                    // an emission color property even when the _EMISSION keyword is off.
                    var hasSkeletonGlow = prefabName == "StaffSkeleton" &&
                        material.name.StartsWith("SkeletonItem_mat", System.StringComparison.Ordinal) &&
                        material.HasProperty("_EmissionColor");
                    var hasBattleaxeCore = prefabName == "BattleaxeSkullSplittur" &&
                        material.name.StartsWith("battleaxe_mistlands_mat", System.StringComparison.Ordinal) &&
                        material.HasProperty("_EmissionColor");
                    // In the unnamed case, "Custom/Creature" materials count as glowing only when
                    // their emission color has a channel above zero.
                    var hasCustomEmission = rendererName == null && material.shader != null &&
                        material.shader.name == "Custom/Creature" &&
                        material.HasProperty("_EmissionColor") &&
                        material.GetColor("_EmissionColor").maxColorComponent > 0f;
                    if (!hasEmission && !hasSkeletonGlow && !hasBattleaxeCore && !hasCustomEmission)
                        continue;
                    // One muted copy per source material, shared by every renderer and kept across
                    // Apply passes until Shutdown destroys it.
                    if (!MutedMaterials.TryGetValue(material, out var replacement))
                    {
                        replacement = new Material(material);
                        replacement.DisableKeyword("_EMISSION");
                        if (replacement.HasProperty("_EmissionColor"))
                            replacement.SetColor("_EmissionColor", Color.black);
                        MutedMaterials.Add(material, replacement);
                    }
                    muted[i] = replacement;
                    changed = true;
                }
                // Renderers with no emissive material are not recorded, so Restore never touches
                // them.
                if (!changed) continue;
                OriginalMaterials.Add(renderer, original);
                renderer.sharedMaterials = muted;
            }
        }

        /// <summary>
        /// Walks from the component up to, but not including, the prefab root, and returns true if
        /// any object on the way is named "fx_ItemSparkles" or "UpgraderGlow" in any case.
        /// </summary>
        private static bool IsPickupOrUpgradeEffect(Component component, GameObject prefab)
        {
            for (var transform = component.transform; transform != null &&
                transform != prefab.transform; transform = transform.parent)
                if (transform.name.Equals("fx_ItemSparkles", System.StringComparison.OrdinalIgnoreCase) ||
                    transform.name.Equals("UpgraderGlow", System.StringComparison.OrdinalIgnoreCase))
                    return true;
            return false;
        }

        /// <summary>
        /// Undoes every recorded change, skipping objects destroyed in the meantime, then clears
        /// the records; the muted material cache stays for reuse.
        /// </summary>
        internal static void Restore()
        {
            foreach (var material in OriginalMaterials)
                if (material.Key != null) material.Key.sharedMaterials = material.Value;
            OriginalMaterials.Clear();
            foreach (var light in DisabledLights)
                if (light != null) light.enabled = true;
            foreach (var renderer in DisabledParticles)
                if (renderer != null) renderer.enabled = true;
            foreach (var particles in DisabledParticleLights)
            {
                if (particles == null)
                    continue;
                var module = particles.lights;
                module.enabled = true;
            }
            foreach (var controller in DisabledLightControllers)
                if (controller != null) controller.enabled = true;
            DisabledLights.Clear();
            DisabledLightControllers.Clear();
            DisabledParticleLights.Clear();
            DisabledParticles.Clear();
        }
        /// <summary>
        /// Clears the ready flag first so no handler or spawn reapplies while tearing down.
        /// </summary>
        internal static void Shutdown()
        {
            _prefabsReady = false;
            Restore();
            // Safe to destroy only after Restore, since renderers no longer hold these copies once
            // their original arrays are back.
            foreach (var material in MutedMaterials.Values)
                Object.Destroy(material);
            MutedMaterials.Clear();
        }

        /// <summary>
        /// Returns true only when the controller was on and is newly recorded, which is what the
        /// per-prefab counts in Apply rely on.
        /// </summary>
        private static bool DisableLightController(Behaviour controller)
        {
            if (!controller.enabled || !DisabledLightControllers.Add(controller))
                return false;
            controller.enabled = false;
            return true;
        }

        /// <summary>
        /// Splits on commas, trims and drops empty parts, and matches names case-sensitively; e.g.
        /// " A, B,,A" gives {"A", "B"}.
        /// </summary>
        private static HashSet<string> ReadNames(string value)
        {
            var names = new HashSet<string>(System.StringComparer.Ordinal);
            foreach (var name in value.Split(','))
            {
                var trimmed = name.Trim();
                if (trimmed.Length > 0)
                {
                    names.Add(trimmed);
                }
            }

            return names;
        }

        /// <summary>
        /// Tries the prefab manager first, then the object database, and accepts a result only if
        /// it has an ItemDrop.
        /// </summary>
        private static GameObject GetGear(string name)
        {
            var prefab = PrefabManager.Instance.GetPrefab(name);
            if (prefab != null && prefab.GetComponent<ItemDrop>() != null) return prefab;
            prefab = ObjectDB.instance?.GetItemPrefab(name);
            if (prefab != null && prefab.GetComponent<ItemDrop>() != null) return prefab;
            _logger.LogWarning($"Extra gear effects: '{name}' did not resolve to an item prefab.");
            return null;
        }

        /// <summary>
        /// The three custom lists, read fresh from these entries on each Apply.
        /// </summary>
        private static ConfigEntry<string> _lights = null!;
        private static ConfigEntry<string> _particles = null!;
        private static ConfigEntry<string> _emission = null!;
        /// <summary>
        /// Global switches used only by entries set to UseDefaults.
        /// </summary>
        private static ConfigEntry<bool> _defaultLights = null!;
        private static ConfigEntry<bool> _defaultParticles = null!;
        private static ConfigEntry<bool> _defaultEmission = null!;
        /// <summary>
        /// Renderer to its material array before muting; the key for Restore and for the
        /// already-swapped check.
        /// </summary>
        private static readonly Dictionary<Renderer, Material[]> OriginalMaterials = new();
        /// <summary>
        /// Source material to its muted copy.
        /// </summary>
        private static readonly Dictionary<Material, Material> MutedMaterials = new();
        /// <summary>
        /// Prefab name to the one renderer name whose glow a dedicated entry may mute; a key here
        /// also turns on the glow toggle in the drawer.
        /// </summary>
        private static readonly Dictionary<string, string> EmissionRenderers =
            new(System.StringComparer.Ordinal)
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
            ["BattleaxeSkullSplittur"] = "battleaxe"
        };
        /// <summary>
        /// World objects whose glow is muted per instance; being here also removes particle control
        /// for that prefab.
        /// </summary>
        private static readonly Dictionary<string, string> WorldEmissionRenderers =
            new(System.StringComparer.Ordinal)
        {
            ["Pickable_Mushroom_yellow"] = "visual"
        };
        /// <summary>
        /// Prefabs that have no light toggle and never get light suppression from their dedicated
        /// or default choice.
        /// </summary>
        private static readonly HashSet<string> LightlessGear =
            new(System.StringComparer.Ordinal)
        {
            "StaffShield",
            "BombBile",
            "BombLava",
            "BombDynamite",
            "BombBlob_Frost",
            "MaceSilver",
            "CapeFeather",
            "SwordCheat",
            "BloodGoldKey"
        };
        /// <summary>
        /// Prefab, localization token, fallback name and "Biome - Group" category for gear bound in
        /// the two loops in Bind.
        /// </summary>
        private static readonly (string Prefab, string Token, string Fallback, string Category)[] EarlierGear =
        {
            ("MeadStaminaMinor", "mead_stamina_minor", "Minor Stamina Mead", "Meadows - Consumables"),
            ("Pickable_Mushroom_yellow", "mushroomyellow", "Yellow Mushroom", "Black Forest - Consumables"),
            ("MeadPoisonResist", "mead_poisonres", "Poison Resistance Mead", "Black Forest - Consumables"),
            ("Pickable_Thistle", "thistle", "Thistle", "Black Forest - Ingredients"),
            ("AncientSeed", "ancientseed", "Ancient Seed", "Black Forest - Items"),
            ("SurtlingCore", "surtlingcore", "Surtling Core", "Black Forest - Items"),
            ("CryptKey", "cryptkey", "Swamp Key", "Swamp - Items"),
            ("MeadFrostResist", "mead_frostres", "Frost Resistance Mead", "Swamp - Consumables"),
            ("DragonEgg", "dragonegg", "Dragon Egg", "Mountains - Items"),
            ("DragonTear", "dragontear", "Dragon Tear", "Mountains - Items"),
            ("BattleaxeCrystal", "battleaxe_crystal", "Crystal Battleaxe", "Mountains - Weapons"),
            ("BowDraugrFang", "bow_draugrfang", "Draugr Fang", "Mountains - Weapons"),
            ("MaceSilver", "mace_silver", "Frostner", "Mountains - Weapons"),
            ("BombBlob_Frost", "bombblob_frost", "Blob Bomb: Frost", "Mountains - Weapons"),
            ("piece_artisanstation", "$piece_artisanstation", "Artisan Table", "Plains - Structures"),
            ("MeadStaminaMedium", "mead_stamina_medium", "Medium Stamina Mead", "Plains - Consumables"),
            ("MaceNeedle", "mace_needle", "Porcupine", "Plains - Weapons"),
            ("MeadEitrMinor", "mead_eitr_minor", "Minor Eitr Mead", "Mistlands - Consumables"),
            ("MeadStaminaLingering", "mead_stamina_lingering", "Lingering Stamina Mead", "Mistlands - Consumables")
        };
        /// <summary>
        /// Prefab name to its dedicated entry; keys compare case-sensitively, like the custom list
        /// names.
        /// </summary>
        private static readonly Dictionary<string, ConfigEntry<EffectChoice>> GearChoices =
            new(System.StringComparer.Ordinal);
        private static ManualLogSource _logger = null!;
        /// <summary>
        /// Every component disabled by the current pass, kept so Restore can re-enable exactly
        /// these and so the same one is never counted twice.
        /// </summary>
        private static readonly HashSet<Light> DisabledLights = new();
        private static readonly HashSet<Behaviour> DisabledLightControllers = new();
        private static readonly HashSet<ParticleSystem> DisabledParticleLights = new();
        private static readonly HashSet<ParticleSystemRenderer> DisabledParticles = new();

        /// <summary>
        /// Its field names match the ones the configuration manager reads by name, so display name,
        /// category, order, advanced flag and custom drawer reach the settings window.
        /// </summary>
        private sealed class ConfigurationManagerAttributes
        {
            public bool? IsAdvanced;
            public string DispName;
            public string Category;
            public int? Order;
            public System.Action<ConfigEntryBase> CustomDrawer;
        }

        /// <summary>
        /// Runs after each network object's Awake so world objects spawned after Apply get the same
        /// treatment as those found by the scene scan.
        /// </summary>
        [HarmonyPatch(typeof(ZNetView), "Awake")]
        private static class ApplyVisualsToSpawnedWorldObject
        {
            /// <summary>
            /// Harmony skips the patch when this returns false, so a missing Awake method means no
            /// patch instead of a failure.
            /// </summary>
            private static bool Prepare() => AccessTools.Method(typeof(ZNetView), "Awake") is not null;

            private static void Postfix(ZNetView __instance)
            {
                if (!_prefabsReady)
                    return;
                if (__instance.gameObject.scene.IsValid())
                    ApplyWorldEffects(__instance.gameObject);
            }
        }

        /// <summary>
        /// Bit flags: the three suppress bits combine, and each mix has its own member name.
        /// </summary>
        private enum EffectChoice
        {
            /// <summary>
            /// Zero, so a value with no bits set means "follow the defaults".
            /// </summary>
            UseDefaults = 0,
            SuppressLight = 1 << 0,
            SuppressParticles = 1 << 1,
            SuppressBoth = SuppressLight | SuppressParticles,
            SuppressMaterialGlow = 1 << 2,
            SuppressLightAndGlow = SuppressLight | SuppressMaterialGlow,
            SuppressParticlesAndGlow = SuppressParticles | SuppressMaterialGlow,
            SuppressAll = SuppressLight | SuppressParticles | SuppressMaterialGlow,
            /// <summary>
            /// A separate bit with no suppress bits, so HasEffect is false for all three effects
            /// and the defaults are ignored.
            /// </summary>
            KeepOriginalEffects = 1 << 3
        }
    }
}
