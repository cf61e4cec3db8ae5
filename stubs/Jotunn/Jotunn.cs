// Stand-in for Jotunn, the Valheim modding library: its prefab cache, the custom items that mods
// add (joined to ObjectDB when it wakes) and the registry of which mod added which item.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using BepInEx;
using Jotunn.Entities;
using UnityEngine;

namespace Jotunn.Entities
{
    public class CustomItem
    {
        /// <summary>fixReference asks Jotunn to fix references to the game's assets; the stand-in has none to fix.</summary>
        public CustomItem(GameObject itemPrefab, bool fixReference) => ItemPrefab = itemPrefab;

        public GameObject ItemPrefab { get; }
        /// <summary>The plugin that added the item.</summary>
        public BepInPlugin SourceMod { get; internal set; } = null!;
    }
}

namespace Jotunn.Managers
{
    public sealed class PrefabManager
    {
        private readonly Dictionary<string, GameObject> _prefabs = new();

        public static PrefabManager Instance { get; } = new();

        /// <summary>Adds a prefab asset, the game's or a mod's, under its name.</summary>
        public void AddPrefab(GameObject prefab) => _prefabs[prefab.name] = prefab;

        public GameObject GetPrefab(string name) => _prefabs.TryGetValue(name, out var prefab) && prefab ? prefab : null!;
    }

    public sealed class ItemManager
    {
        internal readonly List<CustomItem> Items = new();

        public static ItemManager Instance { get; } = new();

        /// <summary>Raised once the custom items have joined ObjectDB.</summary>
        public static event Action? OnItemsRegistered;

        /// <summary>Remembers the item with the plugin of the calling assembly.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool AddItem(CustomItem customItem)
        {
            customItem.SourceMod = Assembly.GetCallingAssembly().GetTypes()
                .Select(type => type.GetCustomAttribute<BepInPlugin>()).First(metadata => metadata != null)!;
            Items.Add(customItem);
            PrefabManager.Instance.AddPrefab(customItem.ItemPrefab);
            return true;
        }

        /// <summary>What Jotunn's hook on ObjectDB.Awake does: custom items join ObjectDB, then the event is raised.</summary>
        internal void RegisterItems(ObjectDB objectDB)
        {
            objectDB.m_items.AddRange(Items.Select(item => item.ItemPrefab).Except(objectDB.m_items));
            objectDB.UpdateItemHashes();
            OnItemsRegistered?.Invoke();
        }
    }
}

namespace Jotunn.Utils
{
    public static class ModRegistry
    {
        public static IEnumerable<CustomItem> GetItems(string modGuid) => Managers.ItemManager.Instance.Items.Where(item => item.SourceMod.GUID == modGuid);
    }
}
