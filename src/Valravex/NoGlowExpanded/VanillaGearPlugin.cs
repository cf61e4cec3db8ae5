/*
 * On clients that render, binds vanilla-gear effect settings through
 * NoGlowExpanded.BindVanillaGear, using this plugin's config, the main plugin's config and this
 * logger.
 */
using BepInEx;

namespace Valravex.NoGlowExpanded
{
    [BepInPlugin("NoGlowExpanded.VanillaGear", "No Glow Expanded - Vanilla Gear", "1.1.1")]
    [BepInDependency("NoGlowExpanded", BepInDependency.DependencyFlags.HardDependency)]
    internal sealed class VanillaGearPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            if (UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }

            // The dictionary indexer requires the main plugin's GUID to be present, which the hard
            // dependency guarantees.
            var host = BepInEx.Bootstrap.Chainloader.PluginInfos["NoGlowExpanded"].Instance;
            NoGlowExpanded.BindVanillaGear(Config, host.Config, Logger);
        }
    }
}
