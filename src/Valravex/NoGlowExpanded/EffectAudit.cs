/*
 * Logs, for each prefab the Debug "Audit prefabs" setting names, its lights, light controllers,
 * active particle light modules, particle renderers, glowing renderers and looping sounds, each
 * with its path and state. Bind keeps the logger and the setting and hooks two triggers. Jotunn's
 * items-registered event opens a gate and runs the first audit, and later edits of the setting
 * re-run it only once that gate is open. A name is looked up in PrefabManager first, then among
 * ObjectDB's item prefabs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Managers;
using UnityEngine;

namespace Valravex.NoGlowExpanded;

/// <summary>
/// Logs the effects found on the prefabs that the Debug setting names, so a player can fill the
/// Custom Prefabs lists and see which renderer glows.
/// </summary>
internal static class EffectAudit
{
    private static ConfigEntry<string> _auditPrefabs = null!;
    private static ManualLogSource _logger = null!;
    /// <summary>
    /// Prefabs are looked up only once the game's items are registered.
    /// </summary>
    private static bool _itemsRegistered;

    internal static void Bind(ConfigFile config, ManualLogSource logger)
    {
        _logger = logger;
        _auditPrefabs = config.Bind("Debug", "Audit prefabs", "", new ConfigDescription(
            "Comma-separated prefab IDs. Logs each light, light controller, particle system, glowing material and looping sound on them, with its path and state.",
            null,
            new NoGlowExpanded.ConfigurationManagerAttributes { IsAdvanced = true, Order = 99 }));
        _auditPrefabs.SettingChanged += (_, _) => { if (_itemsRegistered) Audit(); };
        // The flag is set before auditing, so the value saved in the config is audited exactly
        // once at registration. Edits made before then log nothing.
        ItemManager.OnItemsRegistered += () => { _itemsRegistered = true; Audit(); };
    }

    private static void Audit()
    {
        foreach (string name in NoGlowExpanded.ReadNames(_auditPrefabs.Value))
        {
            // Falls back to ObjectDB only when PrefabManager has no such prefab. The Unity bool
            // test below treats both null and destroyed as missing.
            var prefab = PrefabManager.Instance.GetPrefab(name) ?? ObjectDB.instance?.GetItemPrefab(name);
            if (!prefab)
            {
                _logger.LogWarning($"Effect audit: '{name}' did not resolve to a prefab.");
                continue;
            }
            var found = new List<string>();
            // Inactive children are included, so effects the plugin has turned off still appear
            // with their state.
            foreach (var component in prefab!.GetComponentsInChildren<Component>(true))
            {
                string path = PathOf(component.transform, prefab.transform);
                // The first matching case wins. A ParticleSystem is listed only while its light
                // module is on, and ParticleSystemRenderer is tested before Renderer so particle
                // renderers are never counted as glowing ones. A plain Renderer is listed only if
                // at least one material glows, which is how SwordIron comes to 4 effects.
                switch (component)
                {
                    case Light light: found.Add($"light {path} ({OnOff(light.enabled)})"); break;
                    case LightLod or LightFlicker: found.Add($"light controller {component.GetType().Name} {path} ({OnOff(((Behaviour)component).enabled)})"); break;
                    case ParticleSystem system when system.lights.enabled: found.Add($"particle light module {path} (on)"); break;
                    case ParticleSystemRenderer particles: found.Add($"particle renderer {path} ({OnOff(particles.enabled)})"); break;
                    case Renderer renderer when renderer.sharedMaterials.Where(IsGlowing).Select(material => material.name).ToArray() is { Length: > 0 } glowing:
                        found.Add($"glowing renderer {path} ({OnOff(renderer.enabled)}; materials: {string.Join(", ", glowing)})"); break;
                    case AudioSource source when source.loop: found.Add($"looping sound {path} ({(source.mute ? "muted" : "on")})"); break;
                }
            }
            // With nothing found it reads "'X' has 0 effect(s)." and ends on the full stop.
            _logger.LogInfo($"Effect audit: '{name}' has {found.Count} effect(s){(found.Count > 0 ? ": " : ".")}{string.Join("; ", found)}");
        }
    }

    /// <summary>
    /// A missing or destroyed material is not glowing. The colour test is guarded by HasProperty,
    /// so the result rests on the keyword alone when the material has no _EmissionColor.
    /// </summary>
    private static bool IsGlowing(Material material) => material && (material.IsKeywordEnabled("_EMISSION")
        || (material.HasProperty("_EmissionColor") && material.GetColor("_EmissionColor").maxColorComponent > 0f));

    private static string OnOff(bool on) => on ? "on" : "off";

    /// <summary>
    /// The path under the prefab, such as "attach/Point Light"; the prefab itself is ".".
    /// </summary>
    private static string PathOf(Transform node, Transform root)
    {
        var parts = new List<string>();
        for (; node != root; node = node.parent) parts.Insert(0, node.name);
        return parts.Count == 0 ? "." : string.Join("/", parts);
    }
}
