// Stand-in for the Valheim Armory mod (GUID MidnightsFX.ValheimArmory), which can't be had here.
// It adds a few weapons, built in code, through Jotunn's ItemManager: catalog weapons with a light,
// particles or a looping sound under "attach", Dual Dyrnwyn with Dyrnwyn_mat on its blade, one with
// effects only outside the attach points, one with none, and one that the catalog does not list.
using System;
using BepInEx;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;

namespace ValheimArmory
{
    [BepInPlugin("MidnightsFX.ValheimArmory", "Valheim Armory", "1.0.0")]
    internal sealed class ValheimArmoryPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            Add("VAFlint_Axe", "attach/Point Light", typeof(Light), typeof(LightFlicker));
            Add("VASwordFader", "attach/embers", typeof(ParticleSystem), typeof(ParticleSystemRenderer));
            Add("VAStaff_Druid_Fire", "attach/hum", typeof(AudioSource));
            var dual = Add("VADual_SwordDyrnwyn", "attach/flames", typeof(ParticleSystemRenderer));
            var blade = new GameObject("blade");
            blade.transform.SetParent(dual.transform.Find("attach"));
            blade.AddComponent<Renderer>().sharedMaterials = [Glowing("Dyrnwyn_mat"), Glowing("Dyrnwyn_hilt_mat")];
            Add("VAAntler_Sword", "trail/sparks", typeof(ParticleSystemRenderer));
            Add("VAFlint_Sword", null);
            Add("VAStormMace", "attach/Point Light", typeof(Light));
        }

        private static GameObject Add(string name, string? effectPath, params Type[] effects)
        {
            var item = new GameObject(name);
            item.AddComponent<ZNetView>();
            item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
            if (effectPath != null)
            {
                var parent = item;
                foreach (string part in effectPath.Split('/'))
                {
                    var node = new GameObject(part);
                    node.transform.SetParent(parent.transform);
                    parent = node;
                }
                foreach (var effect in effects) parent.AddComponent(effect);
                if (parent.GetComponent<AudioSource>() is { } sound) sound.loop = true;
                if (parent.GetComponent<ParticleSystem>() is { } particles) { var lights = particles.lights; lights.enabled = true; }
            }
            ItemManager.Instance.AddItem(new CustomItem(item, true));
            return item;
        }

        private static Material Glowing(string name)
        {
            var material = new Material(Shader.Find("Standard")) { name = name };
            material.EnableKeyword("_EMISSION");
            material.SetColor("_EmissionColor", new Color(1f, 0.4f, 0.1f));
            return material;
        }
    }
}
