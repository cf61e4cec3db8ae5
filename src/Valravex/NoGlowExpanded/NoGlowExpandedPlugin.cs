using System.Linq;
using BepInEx;
using HarmonyLib;
using Jotunn.Managers;

namespace Valravex.NoGlowExpanded
{
    [BepInPlugin("NoGlowExpanded", "No Glow Expanded", "1.1.1")]
    internal sealed class NoGlowExpandedPlugin : BaseUnityPlugin
    {
        private readonly Harmony _harmony = new("NoGlowExpanded");

        private void Awake()
        {
            // With no graphics device there is nothing to render, so nothing is bound or patched.
            if (UnityEngine.SystemInfo.graphicsDeviceType == UnityEngine.Rendering.GraphicsDeviceType.Null)
            {
                return;
            }

            NoGlowExpanded.Bind(Config, Logger);
            // Only this namespace's patches: the older class built into the same assembly stays unused.
            foreach (var type in AccessTools.GetTypesFromAssembly(GetType().Assembly).Where(type => type.Namespace == GetType().Namespace))
            {
                _harmony.CreateClassProcessor(type).Patch();
            }
            ItemManager.OnItemsRegistered += OnItemsRegistered;
        }

        private static void OnItemsRegistered() => NoGlowExpanded.Apply();

        private void OnDestroy()
        {
            ItemManager.OnItemsRegistered -= OnItemsRegistered;
            _harmony.UnpatchAll(_harmony.Id);
            NoGlowExpanded.Shutdown();
        }
    }
}
