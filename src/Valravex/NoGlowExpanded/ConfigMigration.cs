using System.Collections.Generic;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;

namespace Valravex.NoGlowExpanded;

/// <summary>
/// Carries settings saved by the older layout over. Values not bound yet are BepInEx's orphaned
/// entries, which are non-public, so they are reached through AccessTools.
/// </summary>
internal static class ConfigMigration
{
    private const string OldListSection = "Extra gear effects";
    private static readonly (string OldKey, string NewKey)[] ListKeys =
    [
        ("DisableLights", "Suppress world light"), ("HideParticles", "Hide particles"), ("SuppressMaterialGlow", "Suppress material glow"),
    ];
    private static readonly ConfigDefinition CheatSword = new("Debug and Tests", "SwordCheat");

    private static Dictionary<ConfigDefinition, string> OrphanedEntries(ConfigFile config)
        => (Dictionary<ConfigDefinition, string>)AccessTools.Property(typeof(ConfigFile), "OrphanedEntries").GetValue(config)!;

    /// <summary>
    /// Moves each old list value to its "Custom Prefabs" key unless that key already has a value.
    /// The old key is dropped either way.
    /// </summary>
    internal static void MigrateGlobalSettings(ConfigFile config, ManualLogSource logger)
    {
        var orphans = OrphanedEntries(config);
        bool changed = false;
        foreach (var (oldKey, newKey) in ListKeys)
        {
            var oldDefinition = new ConfigDefinition(OldListSection, oldKey);
            if (!orphans.Remove(oldDefinition, out string? value)) continue;
            changed = true;
            if (!orphans.TryAdd(new ConfigDefinition("Custom Prefabs", newKey), value)) continue;
            logger.LogInfo($"Moved '{OldListSection}.{oldKey}' to 'Custom Prefabs.{newKey}'.");
        }
        if (changed) config.Save();
    }

    /// <summary>
    /// Moves each gear setting that the old config still holds unbound into the new config,
    /// unless the new config already has a value for it. The old entry is dropped either way.
    /// </summary>
    internal static void MoveGearSettings(ConfigFile oldConfig, ConfigFile config, IEnumerable<ConfigDefinition> definitions, ManualLogSource logger)
    {
        var oldValues = OrphanedEntries(oldConfig);
        var newValues = OrphanedEntries(config);
        int moved = 0;
        bool changed = false;
        foreach (var definition in definitions)
        {
            if (!oldValues.Remove(definition, out string? value)) continue;
            changed = true;
            if (newValues.TryAdd(definition, value)) moved++;
        }
        if (changed) oldConfig.Save();
        if (moved == 0) return;
        config.Save();
        logger.LogInfo($"Moved {moved} gear setting(s) from {Path.GetFileName(oldConfig.ConfigFilePath)} to {Path.GetFileName(config.ConfigFilePath)}.");
    }

    internal static void RemoveCheatSword(ConfigFile config)
    {
        if (OrphanedEntries(config).Remove(CheatSword)) config.Save();
    }
}
