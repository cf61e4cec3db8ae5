// The example: plays the game's part around the real plugins, on the stand-ins in stubs/.
// Usage: dotnet run --project example -- GAME_FOLDER [-nographics] < actions
// It builds a sample world of prefab assets, then reads one action a line and prints what it did:
//   load [without-armory]            BepInEx loads the plugins (and the Valheim Armory stand-in)
//   enter                            enter the world: ObjectDB wakes, items are registered, the player spawns
//   spawn PREFAB / drop ITEM         put a copy of a world object or an item into the world
//   equip ITEM / wear ITEM           the player holds or wears the item
//   set GUID [Section] Key = value   change a setting, as when editing it in the game
//   draw GUID [Section] Key [| control]  draw the entry as the Configuration Manager does, clicking a control
//   show NAME                        each effect on the world objects of that name, else on the prefab asset
//   quit                             the plugins are destroyed
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using Jotunn.Managers;
using UnityEngine;
using Object = UnityEngine.Object;

// Builds a small world of prefab assets in memory, then replays actions from standard input
// against the plugins and echoes each one as "> action" ahead of what it printed. Node and Asset
// build the prefab hierarchies, and Item adds an ItemDrop and collects the prefab in items, which
// _GameMain hands to ObjectDB. Nothing is in the scene until "enter" instantiates _GameMain and
// the player. The config path must be set before "load", because loading binds the plugins'
// settings. "set" and "draw" find a plugin by GUID, so they need "load" first, while "equip" and
// "wear" need "enter" for the player.
Paths.ConfigPath = Path.Combine(args[0], "BepInEx", "config");
var items = new List<GameObject>();
// Walks a slash-separated path below root, reusing a child of each name or creating one, and
// returns the last node. An empty path returns root itself, which is how "particles:" puts
// CryptKey's particles on the item itself. Reparenting an existing child moves it to the end of
// its parent's children, so the branch touched last is listed last. SwordDyrnwyn's attach comes
// after fx_ItemSparkles because its UpgraderGlow effect reattaches it.
GameObject Node(GameObject root, string path)
{
    foreach (string part in path.Split('/', StringSplitOptions.RemoveEmptyEntries))
    {
        var child = root.transform.Find(part)?.gameObject ?? new GameObject(part);
        child.transform.SetParent(root.transform);
        root = child;
    }
    return root;
}
// The root is registered with PrefabManager before its effects are added. Components added here
// never wake, since the root is not in the scene.
GameObject Asset(string name, params string[] effects)
{
    var root = new GameObject(name);
    root.AddComponent<ZNetView>();
    PrefabManager.Instance.AddPrefab(root);
    // Each effect is "kind:path", with material names after a second colon for a glow.
    foreach (string[] effect in effects.Select(effect => effect.Split(':')))
    {
        // The node is created even when the switch below doesn't know the kind, leaving an empty
        // branch.
        var node = Node(root, effect[1]);
        switch (effect[0])
        {
            case "light": node.AddComponent<Light>(); break;
            // A flicker is a light plus its LightFlicker controller on the same node, so Show
            // lists both at one path.
            case "flicker": node.AddComponent<Light>(); node.AddComponent<LightFlicker>(); break;
            case "lod": node.AddComponent<Light>(); node.AddComponent<LightLod>(); break;
            case "particles": node.AddComponent<ParticleSystemRenderer>(); break;
            case "fire":
                // lights is a struct view of the system, so enabling it on this local copy still
                // turns on the system's light module.
                var lights = node.AddComponent<ParticleSystem>().lights;
                lights.enabled = true;
                node.AddComponent<ParticleSystemRenderer>();
                break;
            // Looping and audible, since mute starts false.
            case "hum": node.AddComponent<AudioSource>().loop = true; break;
            case "glow":
                // Each named material gets the _EMISSION keyword and a non-black emission colour,
                // so Show reports it glowing until both are cleared.
                node.AddComponent<Renderer>().sharedMaterials = effect[2].Split(',').Select(materialName =>
                {
                    var material = new Material(Shader.Find("Standard")) { name = materialName };
                    material.EnableKeyword("_EMISSION");
                    material.SetColor("_EmissionColor", new Color(1f, 0.5f, 0.2f));
                    return material;
                }).ToArray();
                break;
        }
    }
    return root;
}
void Item(string name, params string[] effects)
{
    var item = Asset(name, effects);
    // The shared name is "$item_" plus the lower-cased prefab name, such as "$item_swordiron" for
    // SwordIron.
    item.AddComponent<ItemDrop>().m_itemData.m_shared.m_name = "$item_" + name.ToLowerInvariant();
    items.Add(item);
}

// The sample world: vanilla items, a few with their effects, the rest bare.
Item("SwordDyrnwyn", "glow:attach/default:SwordDyrnwyn_mat", "flicker:attach/Point Light", "fire:attach/flames", "particles:fx_ItemSparkles", "fire:attach/UpgraderGlow");
Item("SwordIronFire", "glow:attach/Viking_Sword (1):SwordIronFire_mat", "flicker:attach/Point Light", "fire:attach/flames");
Item("DragonTear", "light:Point Light", "particles:flare", "particles:smoke_expl", "particles:pixel flakes", "particles:glow");
Item("CryptKey", "particles:", "particles:sparks", "light:Point Light");
Item("StaffShield", "glow:attach/default:StaffShield_mat", "light:attach/Point Light", "particles:attach/bubbles");
Item("SwordMistwalker", "light:attach/Point Light", "particles:attach/UpgraderGlow");
Item("CapeFeather", "particles:attach_skin/feathers", "particles:attach_skin/UpgraderGlow");
Item("SwordIron", "light:attach/Point Light", "particles:attach/sparks", "glow:attach/blade:SwordIron_mat", "hum:attach/hum");
// The named list plus, for each of the eleven weapon families, a Gold_BloodLightning and a
// Gold_FrostFire variant, such as AtgeirGold_BloodLightning and AtgeirGold_FrostFire.
foreach (string name in ("MeadStaminaMinor MeadPoisonResist AncientSeed SurtlingCore MeadFrostResist DragonEgg BattleaxeCrystal BowDraugrFang MaceSilver " +
    "BombBlob_Frost MeadStaminaMedium MaceNeedle AtgeirHimminAfl BattleaxeSkullSplittur AxeJotunBane BowSpineSnap BombBile StaffSkeleton StaffFireball " +
    "StaffIceShards MeadEitrMinor MeadStaminaLingering MeadEitrLingering BombDynamite BombLava StaffLightning StaffRedTroll StaffGreenRoots " +
    "AxeBerzerkrBlood AxeBerzerkrLightning AxeBerzerkrNature BowAshlandsBlood BowAshlandsStorm BowAshlandsRoot CrossbowRipperBlood CrossbowRipperLightning " +
    "CrossbowRipperNature MaceEldnerBlood MaceEldnerLightning MaceEldnerNature SpearSplitner_Blood SpearSplitner_Lightning SpearSplitner_Nature " +
    "SwordNiedhoggBlood SwordNiedhoggLightning SwordNiedhoggNature THSwordSlayerBlood THSwordSlayerLightning THSwordSlayerNature BloodGoldKey " +
    "StaffFrostOrbs StaffSpiritCaller SwordGold_BloodLightning SwordGold_FrostFire").Split(' ')
    .Concat("Atgeir Axe Battleaxe Bow Crossbow Fist Knife Mace Sledge Spear THSword".Split(' ').SelectMany(family => new[] { family + "Gold_BloodLightning", family + "Gold_FrostFire" })))
    Item(name);
// The six world objects.
Asset("piece_magetable", "lod:Effects/Point Light", "particles:Effects/Particle System", "light:Fire Light");
Asset("piece_artisanstation", "light:Tear/Point Light", "particles:Tear/flare", "particles:Tear/smoke_expl", "particles:Tear/pixel flakes", "particles:Tear/dust");
Asset("Pickable_Mushroom_JotunPuffs", "light:Point Light", "particles:Particle System");
Asset("Pickable_Mushroom_Magecap", "light:Point Light", "particles:Particle System");
Asset("Pickable_Thistle", "light:Point Light", "particles:flare", "particles:bees", "particles:pollen");
Asset("Pickable_Mushroom_yellow", "light:Point Light", "glow:visual:mushroom_yellow_mat");
var gameMain = new GameObject("_GameMain");
// ObjectDB stays asleep on this asset; only the copy that "enter" instantiates wakes, with the
// full items list.
gameMain.AddComponent<ObjectDB>().m_items.AddRange(items);
var playerPrefab = new GameObject("Player");
playerPrefab.AddComponent<VisEquipment>();
// The attach point that "equip" hands to AttachItem.
Node(playerPrefab, "RightHand");
// Null until "enter", so "equip" or "wear" before that fails on player!.
GameObject? player = null;
Localization.instance.AddWord("item_sword_dyrnwyn", "Dyrnwyn");

// The groups are the GUID, the section, the key, and an optional value after " = " or control
// after " | ". The lazy key stops at the first separator. For "NoGlowExpanded [Custom Prefabs]
// Hide particles = SwordIron" they are NoGlowExpanded, Custom Prefabs, Hide particles and
// SwordIron. With no separator, group 4 fails and the value is null.
var entryLine = new Regex(@"^(\S+) \[([^\]]+)\] (.+?)(?: [=|] ?(.*))?$");
ConfigEntryBase Entry(string text, out string? value)
{
    var match = entryLine.Match(text);
    value = match.Groups[4].Success ? match.Groups[4].Value : null;
    // Looks the plugin up among those already loaded, so this works only after "load".
    return Chainloader.PluginInfos[match.Groups[1].Value].Instance.Config[match.Groups[2].Value, match.Groups[3].Value];
}
// Climbs from node to root, prepending each name; the root itself is ".".
string PathOf(Transform node, Transform root)
{
    var parts = new List<string>();
    for (; node != root; node = node.parent) parts.Insert(0, node.name);
    return parts.Count == 0 ? "." : string.Join("/", parts);
}
// Prints one line per effect under root, inactive nodes included, in the traversal order: each
// node's components in the order they were added, then its children. A Transform is every node's
// first component, so a refinement glow line precedes the other effects on its node.
void Show(GameObject root, string where)
{
    Console.WriteLine($"{root.name} ({where})");
    foreach (var component in root.GetComponentsInChildren<Component>(true))
    {
        string path = PathOf(component.transform, root.transform);
        // Arms are tried in order, so ParticleSystemRenderer must come before Renderer, which it
        // derives from, or particle renderers would print as glow. A material counts as glowing
        // while its _EMISSION keyword is on or any emission channel is above zero.
        string? line = component switch
        {
            Light light => $"light {path}: {(light.enabled ? "on" : "off")}",
            LightLod or LightFlicker => $"light controller {component.GetType().Name} {path}: {(((Behaviour)component).enabled ? "on" : "off")}",
            ParticleSystem system => $"particle light module {path}: {(system.lights.enabled ? "on" : "off")}",
            ParticleSystemRenderer particles => $"particles {path}: {(particles.enabled ? "shown" : "hidden")}",
            Renderer renderer => $"glow {path}: " + string.Join(", ", renderer.sharedMaterials.Select(material =>
                $"{material.name} {(material.IsKeywordEnabled("_EMISSION") || material.GetColor("_EmissionColor").maxColorComponent > 0f ? "glowing" : "dark")}")),
            AudioSource sound => $"sound {path}: {(sound.loop ? "looping" : "once")}, {(sound.mute ? "muted" : "audible")}",
            Transform node when node.name.StartsWith("UpgraderGlow") => $"refinement glow {path}: {(node.gameObject.activeSelf ? "shown" : "hidden")}",
            _ => null,
        };
        // Components with no arm, such as ZNetView, ItemDrop or an ordinary Transform, print
        // nothing.
        if (line != null) Console.WriteLine("  " + line);
    }
}

string? input;
// Runs until input ends, one action per line.
while ((input = Console.ReadLine()) != null)
{
    // Only the action word is split off, so the argument keeps its spaces: "set A [B] C = D" gives
    // "set" and "A [B] C = D". A blank line gives an empty word and "unknown action".
    string[] words = input.Trim().Split(' ', 2);
    string argument = words.Length > 1 ? words[1] : "";
    Console.WriteLine("> " + input.Trim());
    switch (words[0])
    {
        case "load":
            var assemblies = new List<Assembly> { Assembly.Load("NoGlowExpanded") };
            // Unless without-armory is given, the assembly that defines ObjectDB is loaded too;
            // per the usage notes it also brings Valheim Armory.
            if (argument != "without-armory") assemblies.Add(typeof(ObjectDB).Assembly);
            Chainloader.Start(assemblies.ToArray());
            break;
        case "enter":
            // Instantiating wakes the copy's MonoBehaviours, so ObjectDB's Awake runs here, on the
            // copy rather than the asset.
            Object.Instantiate(gameMain);
            player = Object.Instantiate(playerPrefab);
            Console.WriteLine($"entered the world: {ObjectDB.instance.m_items.Count} items");
            break;
        case "spawn" or "drop":
            // The copy enters the scene with "(Clone)" appended to its root's name; the asset
            // keeps its own name.
            Console.WriteLine("spawned " + Object.Instantiate(PrefabManager.Instance.GetPrefab(argument)).name);
            break;
        case "equip" or "wear":
            var equipment = player!.GetComponent<VisEquipment>();
            // "equip" attaches one item to RightHand, wrapped in a collection so both branches
            // share a type; "wear" prints whatever AttachArmor returns.
            var attached = words[0] == "equip"
                ? [equipment.AttachItem(argument.GetStableHashCode(), 0, player.transform.Find("RightHand"))]
                : equipment.AttachArmor(argument.GetStableHashCode(), 0);
            Console.WriteLine($"{words[0]} {argument}: {string.Join(", ", attached.Select(item => item.name))}");
            break;
        case "set":
            var entry = Entry(argument, out string? value);
            // The value goes through the entry's string form, as an edited config line would, and
            // is read back so the output shows what the entry stored.
            entry.SetSerializedValue(value!);
            Console.WriteLine($"[{entry.Definition.Section}] {entry.Definition.Key} = {entry.GetSerializedValue()}");
            break;
        case "draw":
            // As the Configuration Manager does: the display name, then the CustomDrawer read by field name.
            var drawn = Entry(argument, out string? control);
            // Matched by type name rather than by type, so any plugin's class of that name is
            // found.
            object? attributes = drawn.Description.Tags.FirstOrDefault(tag => tag.GetType().Name == "ConfigurationManagerAttributes");
            var drawer = (Action<ConfigEntryBase>?)attributes?.GetType().GetField("CustomDrawer")?.GetValue(attributes);
            // The control named after "|", if any, counts as clicked while the drawer runs;
            // without one, the drawer draws with nothing clicked.
            GUILayout.BeginFrame(control);
            if (drawer != null) drawer(drawn);
            // DispName wins over the key when the attributes set it; Drawn lists what the drawer
            // put on screen.
            Console.WriteLine($"{attributes?.GetType().GetField("DispName")?.GetValue(attributes) ?? drawn.Definition.Key}: {string.Join(" ", GUILayout.Drawn)}");
            Console.WriteLine($"value: {drawn.GetSerializedValue()}");
            break;
        case "show":
            // Finds every node in the scene at any depth, inactive ones included, whose name
            // equals the argument exactly. Only when none matches is the prefab asset shown.
            var found = Object.FindObjectsByType<Transform>(FindObjectsInactive.Include, FindObjectsSortMode.None).Where(node => node.name == argument).ToArray();
            foreach (var node in found) Show(node.gameObject, "world");
            if (found.Length == 0) Show(PrefabManager.Instance.GetPrefab(argument), "prefab");
            break;
        case "quit":
            // The plugins' OnDestroy runs within this call, before the next line prints.
            Object.Destroy(Chainloader.ManagerObject);
            Console.WriteLine("plugins destroyed");
            break;
        default:
            Console.WriteLine("unknown action");
            break;
    }
}
