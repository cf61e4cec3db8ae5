// Stand-in for the parts of Valheim (global namespace) that the plugin uses: the item database,
// items, network views, equipment visuals, localization and light controllers. The game itself
// can't be had here; these keep its data and do the same steps on it.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Jotunn.Managers;
using UnityEngine;

public class ObjectDB : MonoBehaviour
{
    private Dictionary<int, GameObject> _itemsByHash = new();

    public static ObjectDB instance { get; private set; } = null!;

    public List<GameObject> m_items = new();

    public GameObject GetItemPrefab(string name) => GetItemPrefab(name.GetStableHashCode());
    public GameObject GetItemPrefab(int hash) => _itemsByHash.TryGetValue(hash, out var item) ? item : null!;

    internal void UpdateItemHashes() => _itemsByHash = m_items.ToDictionary(item => item.name.GetStableHashCode());

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake()
    {
        instance = this;
        ItemManager.Instance.RegisterItems(this);
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new();

    public class ItemData
    {
        public SharedData m_shared = new();

        public class SharedData
        {
            public string m_name = "";
        }
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>The game registers the object on the network here; spawned objects all pass it.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Awake() { }
}

public class VisEquipment : MonoBehaviour
{
    /// <summary>Attaches the item's "attach" node, or the whole item, to the joint and returns that instance.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject AttachItem(int itemHash, int variant, Transform joint)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(itemHash);
        if (!prefab) return null!;
        var attach = prefab.transform.Find("attach");
        var instance = Instantiate(attach ? attach.gameObject : prefab);
        instance.transform.SetParent(joint);
        return instance;
    }

    /// <summary>Attaches each "attach_skin" node of the item to the body and returns the instances.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public List<GameObject> AttachArmor(int itemHash, int variant)
    {
        var prefab = ObjectDB.instance.GetItemPrefab(itemHash);
        var instances = new List<GameObject>();
        if (!prefab) return instances;
        foreach (var node in prefab.GetComponentsInChildren<Transform>(true).Where(node => node.name == "attach_skin"))
        {
            var instance = Instantiate(node.gameObject);
            instance.transform.SetParent(transform);
            instances.Add(instance);
        }
        return instances;
    }
}

public class Localization
{
    private readonly Dictionary<string, string> _words = new();

    public static Localization instance { get; } = new();

    public void AddWord(string key, string word) => _words[key] = word;

    /// <summary>A known "$token" gives its word, an unknown one "[token]"; other text stays as it is.</summary>
    public string Localize(string text) => !text.StartsWith('$') ? text : _words.TryGetValue(text[1..], out var word) ? word : $"[{text[1..]}]";
}

public class LightLod : MonoBehaviour { }

public class LightFlicker : MonoBehaviour { }

public static class StringExtensionMethods
{
    /// <summary>A hash that stays the same across runs, unlike string.GetHashCode.</summary>
    public static int GetStableHashCode(this string text)
    {
        unchecked
        {
            int hash = 5381;
            foreach (char character in text) hash = hash * 33 ^ character;
            return hash;
        }
    }
}
