using System;

namespace Valravex.NoGlowExpanded;

internal static class GearSorting
{
    private static readonly string[] Biomes = ["Meadows", "Black Forest", "Swamp", "Mountains", "Plains", "Mistlands", "Ashlands", "Deep North"];

    /// <summary>
    /// The part before " - " is the config section, so "Deep North - Thunderblood" is stored under
    /// "Deep North". A category without it is used whole.
    /// </summary>
    internal static string ConfigSection(string category)
    {
        int separator = category.IndexOf(" - ", StringComparison.Ordinal);
        return separator >= 0 ? category[..separator] : category;
    }

    /// <summary>
    /// The biome's place in the game's order. Any other category, such as "Uncategorized", comes
    /// after them all.
    /// </summary>
    internal static int BiomeOrder(string category)
    {
        int index = Array.IndexOf(Biomes, ConfigSection(category));
        return index >= 0 ? index : Biomes.Length;
    }

    /// <summary>
    /// Higher ranks are listed first: mushrooms, then meads and CryptKey, then weapon families by
    /// prefix. Anything else, such as "Sword", "Shield" or "", ranks last.
    /// </summary>
    internal static int WeaponOrder(string family)
    {
        if (family is "Pickable_Mushroom_JotunPuffs" or "Pickable_Mushroom_Magecap" or "Pickable_Mushroom_yellow") return 150;
        if (family.StartsWith("Mead", StringComparison.Ordinal) || family == "CryptKey") return 140;
        string[] prefixes = ["Staff", "Atgeir", "Axe", "Bow", "Crossbow", "Knife", "Battleaxe", "THSword", "Fist", "Mace", "Sledge", "Spear"];
        int index = Array.FindIndex(prefixes, prefix => family.StartsWith(prefix, StringComparison.Ordinal));
        return index >= 0 ? 130 - index * 10 : 10;
    }
}
