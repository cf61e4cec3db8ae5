/*
 * Adds No Glow Expanded effect settings for Valheim Armory weapons, but only in clients that
 * render and only when Armory is loaded. Awake subscribes RegisterGear to Jotunn's
 * items-registered event. Each time that event fires, GetCandidates supplies the hand-written
 * catalog followed by any other Armory item prefabs. RegisterGear sorts these by biome, resolves
 * each to a prefab with an ItemDrop and hands it to NoGlowExpanded.RegisterArmoryGear. A summary
 * of linked, skipped and uncategorized counts is logged, and _lastLogged suppresses a repeat of an
 * unchanged summary. A shared gear refresh follows whenever at least one entry linked.
 */
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;

namespace Valravex.NoGlowExpanded
{
    /// <summary>
    /// The hard dependency stops this plugin from loading without the main NoGlowExpanded plugin.
    /// The soft one only orders loading after Valheim Armory when Armory is installed, so Awake
    /// still checks whether Armory actually loaded.
    /// </summary>
    [BepInPlugin("NoGlowExpanded.ValheimArmory", "No Glow Expanded - Valheim Armory", "1.1.1")]
    [BepInDependency("NoGlowExpanded", BepInDependency.DependencyFlags.HardDependency)]
    [BepInDependency(ArmoryGuid, BepInDependency.DependencyFlags.SoftDependency)]
    internal sealed class ValheimArmoryIntegration : BaseUnityPlugin
    {
        /// <summary>
        /// Used twice: to find the loaded Armory plugin in Awake, and to ask Jotunn's ModRegistry
        /// for the items that plugin registered.
        /// </summary>
        private const string ArmoryGuid = "MidnightsFX.ValheimArmory";

        // Weapons are matched by prefab name. Every other weapon that Valheim Armory
        // has registered gets an "Uncategorized" entry named after its prefab.
        private static readonly (string prefab, string name, string biome, string type)[] Catalog =
        [
            // Meadows
            ("VAatgeir_antler", "Antler Atgeir", "Meadows - Weapons", "Atgeir"),
            ("VAAtgeir_Flint", "Flint Atgeir", "Meadows - Weapons", "Atgeir"),
            ("VAFlint_Axe", "Flint Axe", "Meadows - Weapons", "Axe"),
            ("VAFlint_dualaxes", "Flint Dualaxes", "Meadows - Weapons", "Axe"),
            ("VAAntler_Bow", "Antler Bow", "Meadows - Weapons", "Bow"),
            ("VACrossbowWood", "Wood Crossbow", "Meadows - Weapons", "Crossbow"),
            ("VAAntler_dagger", "Antler Dagger", "Meadows - Weapons", "Knife"),
            ("VADagger_Flint_2h", "Flint Knives", "Meadows - Weapons", "Knife"),
            ("VAAntler_greataxe", "Antler Greataxe", "Meadows - Weapons", "Battleaxe"),
            ("VAFlint_greataxe", "Flint Greataxe", "Meadows - Weapons", "Battleaxe"),
            ("VAFlint_Greatsword", "Flint Greatsword", "Meadows - Weapons", "THSword"),
            ("VAFist_Flint", "Flint Knuckles", "Meadows - Weapons", "Fist"),
            ("VAFlintMace", "Flint Mace", "Meadows - Weapons", "Mace"),
            ("VADual_Club", "Dual Club", "Meadows - Weapons", "Mace"),
            ("VADual_VAFlintMace", "Dual Flint Mace", "Meadows - Weapons", "Mace"),
            ("VASpearFlint", "Flint Spear", "Meadows - Weapons", "Spear"),
            ("VAAntler_Sword", "Antler Sword", "Meadows - Weapons", "Sword"),
            ("VADual_VAAntler_Sword", "Dual Antler Sword", "Meadows - Weapons", "Sword"),
            ("VAFlint_Sword", "Flint Sword", "Meadows - Weapons", "Sword"),
            ("VADual_SwordWood", "Dual Wooden Sword", "Meadows - Weapons", "Sword"),
            ("VADual_VAFlint_Sword", "Dual Flint Sword", "Meadows - Weapons", "Sword"),

            // Black Forest
            ("VABronze_dualaxes", "Bronze Dualaxes", "Black Forest - Weapons", "Axe"),
            ("VACrossbowElder", "Vine Crossbow", "Black Forest - Weapons", "Crossbow"),
            ("VACrossbowBronze", "Bronze Crossbow", "Black Forest - Weapons", "Crossbow"),
            ("VAdagger_copper_2h", "Copper Knives", "Black Forest - Weapons", "Knife"),
            ("VAbronze_battleaxe", "Bronze Lumber Axe", "Black Forest - Weapons", "Battleaxe"),
            ("VAbronze_greatsword", "Bronze Greatsword", "Black Forest - Weapons", "THSword"),
            ("VAFist_Bronze", "Bronze Knuckles", "Black Forest - Weapons", "Fist"),
            ("VAElder_mace", "Vine Mace", "Black Forest - Weapons", "Mace"),
            ("VADual_VAElder_mace", "Dual Vine Mace", "Black Forest - Weapons", "Mace"),
            ("VADual_MaceBronze", "Dual Bronze Mace", "Black Forest - Weapons", "Mace"),
            ("VAElderHammer", "Vine Hammer", "Black Forest - Weapons", "Sledge"),
            ("VABronzeSledge", "Bronze Sledge", "Black Forest - Weapons", "Sledge"),
            ("VAVine_Sword", "Vine Sword", "Black Forest - Weapons", "Sword"),
            ("VADual_VAVine_Sword", "Dual Vine Sword", "Black Forest - Weapons", "Sword"),
            ("VASwordChitin", "Chitin Sword", "Black Forest - Weapons", "Sword"),
            ("VADual_SwordBronze", "Dual Bronze Sword", "Black Forest - Weapons", "Sword"),
            ("VADual_VASwordChitin", "Dual Abyssal Sword", "Black Forest - Weapons", "Sword"),
            ("VAElderRoundShield", "Vine Shield", "Black Forest - Weapons", "Shield"),
            ("VABlood_Bones_pickaxe", "Blood Bone Battlepick", "Black Forest - Weapons", "Pickaxe"),

            // Swamp
            ("VABone_axe", "Bonerot Axe", "Swamp - Weapons", "Axe"),
            ("VABone_dualaxes", "Bonerot Dualaxes", "Swamp - Weapons", "Axe"),
            ("VAIron_dualaxes", "Iron Dualaxes", "Swamp - Weapons", "Axe"),
            ("VACrossbowIron", "Iron Crossbow", "Swamp - Weapons", "Crossbow"),
            ("VABonemassDagger", "Bonerot Knife", "Swamp - Weapons", "Knife"),
            ("VAdagger_iron", "Iron Knife", "Swamp - Weapons", "Knife"),
            ("VAdagger_iron_2h", "Iron Knives", "Swamp - Weapons", "Knife"),
            ("VAdagger_chitin_2h", "Chitin Knives", "Swamp - Weapons", "Knife"),
            ("VABonemassGreatsword", "Bonerot Greatsword", "Swamp - Weapons", "THSword"),
            ("VAiron_greatsword", "Iron Greatsword", "Swamp - Weapons", "THSword"),
            ("VAFist_Iron", "Iron Knuckles", "Swamp - Weapons", "Fist"),
            ("VADual_MaceIron", "Dual Iron Mace", "Swamp - Weapons", "Mace"),
            ("VABonemassWarhammer", "Bonerot Sledge", "Swamp - Weapons", "Sledge"),
            ("VABonemassSword", "Bonerot Sword", "Swamp - Weapons", "Sword"),
            ("VADual_VABonemassSword", "Dual Bonerot Sword", "Swamp - Weapons", "Sword"),
            ("VADual_SwordIron", "Dual Iron Sword", "Swamp - Weapons", "Sword"),
            ("VAserpent_buckler", "Serpent Scale Buckler", "Swamp - Weapons", "Shield"),

            // Swamp staves
            ("VAStaff_Druid_Fire", "Druidic Staff of Fire", "Swamp - Staves", "Staff"),
            ("VAStaff_Druid_Poison", "Druidic Staff of Poison", "Swamp - Staves", "Staff"),
            ("VAStaff_Druid_Spirit", "Druidic Staff of Spirit", "Swamp - Staves", "Staff"),

            // Mountains
            ("VAAtgeirChitin", "Royal Abyssal Atgeir", "Mountains - Weapons", "Atgeir"),
            ("VASilverAtgeir", "Silver Atgeir", "Mountains - Weapons", "Atgeir"),
            ("VAModer_Axe", "Dragonfrost Axe", "Mountains - Weapons", "Axe"),
            ("VAModer_dualaxes", "Dragonfrost Dual Axes", "Mountains - Weapons", "Axe"),
            ("VAcrystal_axe", "Silver Axe", "Mountains - Weapons", "Axe"),
            ("VACrystal_dualaxes", "Crystal Dualaxes", "Mountains - Weapons", "Axe"),
            ("VABlood_bone_bow", "Blood Bone Bow", "Mountains - Weapons", "Bow"),
            ("VACrossbowModerNew", "Dragonfrost Crossbow", "Mountains - Weapons", "Crossbow"),
            ("VACrossbowModer", "Dragonfrost Crossbow (Legacy)", "Mountains - Weapons", "Crossbow"),
            ("VACrossbowSilver", "Draugr Claw", "Mountains - Weapons", "Crossbow"),
            ("VAdagger_moder", "Dragonfrost Knife", "Mountains - Weapons", "Knife"),
            ("VAdagger_moder_2h", "Dragonfrost Dual Knives", "Mountains - Weapons", "Knife"),
            ("VAdagger_silver_2h", "Silver Knives", "Mountains - Weapons", "Knife"),
            ("VAModer_greatsword", "Dragonfrost Greatsword", "Mountains - Weapons", "THSword"),
            ("VAsilver_greatsword", "Silver Greatsword", "Mountains - Weapons", "THSword"),
            ("VADual_MaceSilver", "Dual Frostner", "Mountains - Weapons", "Mace"),
            ("VASilverSledge", "Silver Sledge", "Mountains - Weapons", "Sledge"),
            ("VASpearModer", "Dragonfrost Spear", "Mountains - Weapons", "Spear"),
            ("VASwordModer", "Dragonfrost Sword", "Mountains - Weapons", "Sword"),
            ("VADual_VASwordModer", "Dual Dragonfrost Sword", "Mountains - Weapons", "Sword"),
            ("VADual_SwordSilver", "Dual Silver Sword", "Mountains - Weapons", "Sword"),
            ("VAModer_shield", "Dragonfrost Shield", "Mountains - Weapons", "Shield"),
            ("VAModer_RoundShield", "Dragonfrost Buckler", "Mountains - Weapons", "Shield"),
            ("VAsilver_tower", "Silver Tower Shield", "Mountains - Weapons", "Shield"),

            // Mountain staves
            ("VAStaff_Druid_Ice", "Druidic Staff of Ice", "Mountains - Staves", "Staff"),

            // Plains
            ("VAYagluthAtgeir", "Goblin King Atgeir", "Plains - Weapons", "Atgeir"),
            ("VABlackmetal_dualaxes", "Blackmetal Dualaxes", "Plains - Weapons", "Axe"),
            ("VABlackmetal_bow", "Blackmetal Bow", "Plains - Weapons", "Bow"),
            ("VACrossbowBlackmetal", "Blackmetal Crossbow", "Plains - Weapons", "Crossbow"),
            ("VAArbalistBronze", "Bronze Arbalist", "Plains - Weapons", "Crossbow"),
            ("VAknife_blackmetal", "Blackmetal Knives", "Plains - Weapons", "Knife"),
            ("VAblackmetal_2h_axe", "Blackmetal Greataxe", "Plains - Weapons", "Battleaxe"),
            ("VAblackmetal_battleaxe", "Herkirs Wrath", "Plains - Weapons", "Battleaxe"),
            ("VAYagluth_greatsword", "Goblin King Greatsword", "Plains - Weapons", "THSword"),
            ("VABlackmetal_greatsword", "Blackmetal Greatsword", "Plains - Weapons", "THSword"),
            ("VAFist_Yagluth", "Goblin King Knuckles", "Plains - Weapons", "Fist"),
            ("VADual_MaceNeedle", "Dual Porcupine", "Plains - Weapons", "Mace"),
            ("VAblackmetal_sledge", "Skyshatter", "Plains - Weapons", "Sledge"),
            ("VASpearBlackmetal", "Blackmetal Spear", "Plains - Weapons", "Spear"),
            ("VADual_SwordBlackmetal", "Dual Black Metal Sword", "Plains - Weapons", "Sword"),

            // Mistlands
            ("VAJotunn_single_axe", "Jotuns Bane (Half)", "Mistlands - Weapons", "Axe"),
            ("VAJotunn_dualaxes", "Jotun Dualaxes", "Mistlands - Weapons", "Axe"),
            ("VAHeavy_Blood_Bone_Bow", "Carapace Blood Bow", "Mistlands - Weapons", "Bow"),
            ("VAQueen_bow", "Pincer Greatbow", "Mistlands - Weapons", "Bow"),
            ("VAdagger_queen", "Carapace Dagger", "Mistlands - Weapons", "Knife"),
            ("VAdagger_blackmetal_mistlands", "Hati Knife", "Mistlands - Weapons", "Knife"),
            ("VAJotunn_2h_axe", "Jotuns Greataxe", "Mistlands - Weapons", "Battleaxe"),
            ("VAQueen_greatsword", "Pincer Greatsword", "Mistlands - Weapons", "THSword"),
            ("VAmistland_mace", "Blackmarble Mace", "Mistlands - Weapons", "Mace"),
            ("VADual_VAmistland_mace", "Dual Blackmarble Mace", "Mistlands - Weapons", "Mace"),
            ("VADual_SwordMistwalker", "Dual Mistwalker", "Mistlands - Weapons", "Sword"),
            ("VADual_VASwordQueen", "Dual Carapace Sword", "Mistlands - Weapons", "Sword"),
            ("VASwordQueen", "Carapace Sword", "Mistlands - Weapons", "Sword"),
            ("VAdverger_tower", "Dverger Towershield", "Mistlands - Weapons", "Shield"),

            // Mistlands staves
            ("VAStaff_Poison", "Staff of Poison", "Mistlands - Staves", "Staff"),
            ("VAStaff_Spirit", "Staff of Spirit", "Mistlands - Staves", "Staff"),

            // Ashlands
            ("VAMeteorAtgeir", "Flametal Atgeir", "Ashlands - Weapons", "Atgeir"),
            ("VAFlametal_Axe", "Flametal Axe", "Ashlands - Weapons", "Axe"),
            ("VASoulStealer", "Soulstealer", "Ashlands - Weapons", "Knife"),
            ("VAdagger_meteor_2h", "Assassin's Knives", "Ashlands - Weapons", "Knife"),
            ("VAdagger_meteor", "Flametal Knife", "Ashlands - Weapons", "Knife"),
            ("VAFlametalAxe_2h", "Flametal Battleaxe", "Ashlands - Weapons", "Battleaxe"),
            ("VAGreatswordFader", "Dreadfire Greatsword", "Ashlands - Weapons", "THSword"),
            ("VADual_MaceEldner", "Dual Flametal Mace", "Ashlands - Weapons", "Mace"),
            ("VAflametal_sledge", "Flametal Sledge", "Ashlands - Weapons", "Sledge"),
            ("VASpearFader", "Dreadfire Spear", "Ashlands - Weapons", "Spear"),
            ("VASwordFader", "Dreadfire Sword", "Ashlands - Weapons", "Sword"),
            ("VADual_VASwordFader", "Dual Dreadfire Sword", "Ashlands - Weapons", "Sword"),
            ("VADual_SwordDyrnwyn", "Dual Dyrnwyn", "Ashlands - Weapons", "Sword"),
            ("VADual_SwordNiedhogg", "Dual Nidhögg", "Ashlands - Weapons", "Sword"),

            // Ashlands set gear
            ("VAMeteorAtgeir_blood", "Flametal Blood Atgeir", "Ashlands - Blood", "Atgeir"),
            ("VAFlametal_Axe_Blood", "Flametal Blood Axe", "Ashlands - Blood", "Axe"),
            ("VAdagger_meteor_2h_blood", "Assassin's Blood Knives", "Ashlands - Blood", "Knife"),
            ("VAdagger_meteor_blood", "Flametal Blood Knife", "Ashlands - Blood", "Knife"),
            ("VAFlametalAxe_blood_2h", "Flametal Blood Battleaxe", "Ashlands - Blood", "Battleaxe"),
            ("VADual_MaceEldnerBlood", "Dual Bloodgeon", "Ashlands - Blood", "Mace"),
            ("VAflametal_sledge_blood", "Deathblow", "Ashlands - Blood", "Sledge"),
            ("VADual_SwordNiedhoggBlood", "Dual Nidhögg the Bleeding", "Ashlands - Blood", "Sword"),

            ("VAMeteorAtgeir_lightning", "Flametal Lightning Atgeir", "Ashlands - Lightning", "Atgeir"),
            ("VAFlametal_Axe_Lightning", "Flametal Lightning Axe", "Ashlands - Lightning", "Axe"),
            ("VAdagger_meteor_2h_lightning", "Assassin's Lightning Knives", "Ashlands - Lightning", "Knife"),
            ("VAdagger_meteor_lightning", "Flametal Lightning Knife", "Ashlands - Lightning", "Knife"),
            ("VAFlametalAxe_lightning_2h", "Flametal Lightning Battleaxe", "Ashlands - Lightning", "Battleaxe"),
            ("VADual_MaceEldnerLightning", "Dual Storm Star", "Ashlands - Lightning", "Mace"),
            ("VAflametal_sledge_lightning", "Thundermaker", "Ashlands - Lightning", "Sledge"),
            ("VADual_SwordNiedhoggLightning", "Dual Nidhögg the Thundering", "Ashlands - Lightning", "Sword"),

            ("VAMeteorAtgeir_nature", "Flametal Primal Atgeir", "Ashlands - Nature", "Atgeir"),
            ("VAFlametal_Axe_Primal", "Flametal Primal Axe", "Ashlands - Nature", "Axe"),
            ("VAdagger_meteor_2h_nature", "Assassin's Primal Knives", "Ashlands - Nature", "Knife"),
            ("VAdagger_meteor_nature", "Flametal Primal Knife", "Ashlands - Nature", "Knife"),
            ("VAFlametalAxe_primal_2h", "Flametal Primal Battleaxe", "Ashlands - Nature", "Battleaxe"),
            ("VADual_MaceEldnerNature", "Dual Klossen", "Ashlands - Nature", "Mace"),
            ("VAflametal_sledge_nature", "Earthshaker", "Ashlands - Nature", "Sledge"),
            ("VADual_SwordNiedhoggNature", "Dual Nidhögg the Primal", "Ashlands - Nature", "Sword"),

            // Deep North
            ("VAGold_dualaxes", "Nord Dualaxes", "Deep North - Weapons", "Axe"),
            ("VAknife_gold", "Nord Daggers", "Deep North - Weapons", "Knife"),
            ("VADual_MaceGold", "Dual Nord Mace", "Deep North - Weapons", "Mace"),
            ("VADual_SwordGold", "Dual Nord Sword", "Deep North - Weapons", "Sword"),

            // Deep North set gear
            ("VAGold_dualaxes_thunderblood" , "Thunderblood Dualaxes", "Deep North - Thunderblood", "Axe"),
            ("VAknife_gold_thunderblood", "Thunderblood Daggers", "Deep North - Thunderblood", "Knife"),
            ("VADual_MaceGold_BloodLightning", "Dual Thunderblood Mace", "Deep North - Thunderblood", "Mace"),
            ("VADual_SwordGold_BloodLightning", "Dual Thunderblood Sword", "Deep North - Thunderblood", "Sword"),

            ("VAGold_dualaxes_frostfire", "Frostfire Dualaxes", "Deep North - Frostfire", "Axe"),
            ("VAknife_gold_frostfire", "Frostfire Daggers", "Deep North - Frostfire", "Knife"),
            ("VADual_MaceGold_FrostFire", "Dual Frostfire Mace", "Deep North - Frostfire", "Mace"),
            ("VADual_SwordGold_FrostFire", "Dual Frostfire Sword", "Deep North - Frostfire", "Sword")
        ];

        /// <summary>
        /// Biome label given to generated entries. RegisterGear compares each entry's biome against
        /// it to tell generated entries from catalog ones, so a catalog entry using this exact text
        /// would be handled as generated.
        /// </summary>
        internal const string Uncategorized = "Uncategorized";
        /// <summary>
        /// Holds the counts of the last written summary, in the order linked, total, uncategorized,
        /// uncategorized total. Tuple equality compares positionally, so the element names need not
        /// match. It is null until the first log, so the first summary is always written when basic
        /// logging is on.
        /// </summary>
        private (int registered, int candidates, int uncategorized, int uncategorizedCandidates)? _lastLogged;

        /// <summary>
        /// Subscribes only when a graphics device exists and Valheim Armory has a live plugin
        /// instance. Otherwise the plugin stays idle and RegisterGear never runs.
        /// </summary>
        private void Awake()
        {
            // A Null graphics device means the process runs without rendering, such as a dedicated
            // server, where there are no lights or particles to configure.
            if (SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }

            // Skip when Valheim Armory is not loaded
            if (!Chainloader.PluginInfos.TryGetValue(ArmoryGuid, out PluginInfo armoryInfo) || armoryInfo.Instance == null)
            {
                // A soft dependency can be installed yet fail to instantiate, so a PluginInfo with
                // a null Instance is treated the same as a missing plugin.
                return;
            }

            // Register once Jotunn has registered its items.
            ItemManager.OnItemsRegistered += RegisterGear;
        }

        /// <summary>
        /// Detaches the handler so the static Jotunn event keeps no reference to a destroyed
        /// plugin. Removing a handler that Awake never added, because it returned early, does
        /// nothing.
        /// </summary>
        private void OnDestroy()
        {
            ItemManager.OnItemsRegistered -= RegisterGear;
        }

        /// <summary>
        /// Runs once per OnItemsRegistered raise and rebuilds all counters from zero each time. It
        /// relies on RegisterArmoryGear reporting whether a setting is new or already exists.
        /// Worked example: if the catalog had 150 entries and ObjectDB held 4 extra Armory prefabs,
        /// total would be 154. If 140 of them linked, the log would read 140/154 with 14 skipped.
        /// </summary>
        private void RegisterGear()
        {
            // Counts entries that RegisterArmoryGear reported as newly added. Any non-zero value
            // forces the summary to be logged, even when the other counts match the last run.
            int created = 0;
            int linked = 0;
            // Every catalog entry counts here, found or not. A generated entry counts only when
            // ObjectDB returned its prefab.
            int total = 0;
            int uncategorized = 0;
            // The next two counters track only the generated subset, so the log can show how the
            // catch-all entries fared apart from the catalog.
            int uncategorizedTotal = 0;
            // Read once per run and may be null. In that case catalog lookups fall back to
            // Jotunn's PrefabManager, and GetCandidates yields no generated entries.
            ObjectDB objects = ObjectDB.instance;

            // Candidates sorted by biome; entries of the same biome keep their order.
            foreach ((string prefab, string name, string biome, string type) in GetCandidates().OrderBy(entry => GearSorting.BiomeOrder(entry.biome)))
            {
                // A catalog entry whose weapon has been renamed or removed is skipped;
                // it does not stop the remaining catalog entries or generated entries from
                // registering.
                bool generated = biome == Uncategorized;

                // The null-conditional gives null when ObjectDB does not exist, which sends
                // catalog entries to the PrefabManager lookup below.
                GameObject prefabObject = objects?.GetItemPrefab(prefab);
                // A generated entry missing from ObjectDB is dropped without counting or logging.
                // A missing catalog prefab still counts toward total and gets a second lookup.
                if (generated)
                {
                    if (prefabObject == null)
                    {
                        continue;
                    }
                    ++uncategorizedTotal;
                }
                // Counted before the prefab is resolved, so a catalog prefab that cannot be found
                // still adds to total and therefore to the skipped figure.
                ++total;
                if (prefabObject == null)
                {
                    // Second lookup, used only for catalog prefabs that ObjectDB did not return.
                    // Generated entries never reach it with a null prefab.
                    prefabObject = PrefabManager.Instance.GetPrefab(prefab);
                }

                if (prefabObject == null)
                {
                    LogSkipped(prefab, "prefab was not registered");
                    continue;
                }

                // The ItemDrop supplies the shared item name passed to RegisterArmoryGear. A
                // prefab without one cannot be registered and is counted as skipped.
                if (!prefabObject.TryGetComponent(out ItemDrop itemDrop))
                {
                    LogSkipped(prefab, "prefab has no ItemDrop component");
                    continue;
                }

                // Passes this plugin's own Config, so Armory settings are bound in this plugin's
                // config file rather than the main plugin's. For generated entries, name is the
                // prefab name and type is empty.
                NoGlowExpanded.ArmoryRegistration result = NoGlowExpanded.RegisterArmoryGear(Config, prefab, prefabObject, itemDrop.m_itemData.m_shared.m_name, name, biome, type);
                // An entry whose attached model has none of the handled effect kinds counts in
                // total but not in linked.
                if (result == NoGlowExpanded.ArmoryRegistration.NoSupportedEffects)
                {
                    LogSkipped(prefab, "no supported lights, particles, or looping audio on the attached model");
                    continue;
                }

                ++linked;
                if (generated)
                {
                    ++uncategorized;
                }
                // Any result other than NoSupportedEffects counts as linked, but only Added
                // counts as new. Repeated runs that only relink existing settings therefore log
                // nothing unless the counts change.
                if (result == NoGlowExpanded.ArmoryRegistration.Added)
                {
                    ++created;
                }
            }

            // Worked example: a first run with 150 of 160 linked logs once. A later run that again
            // gets 150/160 with nothing added stays silent, while 151/160 or any new setting logs
            // again.
            var summary = (linked, total, uncategorized, uncategorizedTotal);
            if (NoGlowExpanded.BasicLoggingEnabled && (created > 0 || _lastLogged != summary))
            {
                // The skipped figure lumps together missing prefabs, missing ItemDrop components
                // and models without supported effects. Only verbose logging tells these apart.
                Logger.LogInfo($"ValheimArmory: {linked}/{total} candidates have effect settings; {total - linked} skipped. " + 
                    $"Uncategorized: {uncategorized}/{uncategorizedTotal} candidates have settings.");
                // Updated only when a summary is written, so while basic logging is off the
                // comparison keeps using the last logged counts.
                _lastLogged = summary;
            }
            // No refresh happens on a run where nothing linked, for example when every candidate
            // was missing or had no effects.
            if (linked > 0)
            {
                NoGlowExpanded.RefreshRegisteredGear();
            }
        }

        // Every weapon Armory registered: the hand-written catalog first, then
        // the rest as "Uncategorized".
        private static IEnumerable<(string prefab, string name, string biome, string type)> GetCandidates()
        {
            // Ordinal, case-sensitive matching: a registry prefab whose name differs from a
            // catalog prefab only by letter case is yielded again as a generated entry.
            HashSet<string> seen = new HashSet<string>(System.StringComparer.Ordinal);
            // Catalog entries are yielded before ObjectDB is checked, so they can still register
            // through PrefabManager when ObjectDB does not exist.
            foreach ((string prefab, string name, string biome, string type) in Catalog)
            {
                seen.Add(prefab);
                yield return (prefab, name, biome, type);
            }

            // Because this method is an iterator, the check runs when RegisterGear enumerates the
            // result, not when GetCandidates is called. Without ObjectDB only catalog entries come
            // out.
            if (ObjectDB.instance == null)
            {
                yield break;
            }

            // Registry names are sorted ordinally. RegisterGear's OrderBy on biome is stable, so
            // generated entries keep this alphabetical order within their group.
            foreach (string prefab in ModRegistry.GetItems(ArmoryGuid)
                .Where(item => item.ItemPrefab != null)   // skip items not yet processed
                .Select(item => item.ItemPrefab.name)
                .OrderBy(name => name, System.StringComparer.Ordinal))
            {
                // Add returns false for a name already present, which skips catalog prefabs and
                // also repeated registry names.
                if (seen.Add(prefab))
                {
                    // The prefab name doubles as the display name, and the type is left empty.
                    yield return (prefab, prefab, Uncategorized, "");
                }
            }
        }

        /// <summary>
        /// Reports per-prefab skip reasons only when verbose logging is on, so normal logging shows
        /// just the summary line.
        /// </summary>
        private void LogSkipped(string prefab, string reason)
        {
            if (NoGlowExpanded.VerboseLoggingEnabled)
            {
                Logger.LogInfo($"Skipped '{prefab}': {reason}.");
            }
        }
    }
}
