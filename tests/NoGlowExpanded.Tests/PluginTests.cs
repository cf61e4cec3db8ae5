/*
 * Runs a scripted game session through Game in each test and checks the text each command printed.
 * The tests cover plugin loading, saved defaults, live setting changes, logging levels, shutdown
 * and a run without graphics. xUnit builds a new class instance per test, so each test gets its
 * own Game and disposes it afterwards. Output indices match command positions: output[0] is what
 * "load" printed, output[1] the next command, and so on.
 */
namespace NoGlowExpanded.Tests;

/// <summary>Start, live changes, logging level, shutdown and the dedicated server (jobs 1, 4, 12, 14, 15).</summary>
public sealed class PluginTests : IDisposable
{
    private readonly Game _game = new();

    public void Dispose() => _game.Dispose();

    [Fact]
    public void StartLoadsThePluginsInOrderBindsTheGlobalSettingsAndAppliesOnceItemsAreRegistered()
    {
        // SwordDyrnwyn is shown before and after "enter" to separate the state before applying
        // from the state after, and the spawn checks an object created later.
        var output = _game.Run("load", "show SwordDyrnwyn", "enter", "show SwordDyrnwyn", "spawn Pickable_Thistle", "show Pickable_Thistle(Clone)");
        // (?s) lets .* cross newlines, so the three loading lines must appear in this order
        // anywhere in the load output.
        Assert.Matches(@"(?s)Loading \[No Glow Expanded 1\.1\.1\].*Loading \[No Glow Expanded - Valheim Armory.*Loading \[No Glow Expanded - Vanilla Gear", output[0]);
        Assert.Equal("true", _game.Saved("NoGlowExpanded", "Defaults", "Suppress world light"));
        Assert.Equal("", _game.Saved("NoGlowExpanded", "Custom Prefabs", "Hide particles"));
        Assert.Equal("Off", _game.Saved("NoGlowExpanded", "Debug", "Logging level"));
        // output[1] comes from the show before "enter", when the light is still untouched.
        Assert.Contains("light attach/Point Light: on", output[1]);
        Assert.Contains("light attach/Point Light: off", output[3]);
        // Spawned after the first Apply: only the ZNetView.Awake patch reaches it.
        Assert.Contains("light Point Light: off", output[5]);
    }

    [Fact]
    public void ChangingASettingWhilePlayingAppliesAtOnceAndBringsBackWhatIsNoLongerSelected()
    {
        // The default is switched off and then on again, so output[3] checks the state after false
        // and output[5] the state after true.
        var output = _game.Run("load", "enter", "set NoGlowExpanded [Defaults] Suppress world light = false", "show SwordDyrnwyn",
            "set NoGlowExpanded [Defaults] Suppress world light = true", "show SwordDyrnwyn");
        Assert.Contains("light attach/Point Light: on", output[3]);
        // The flames stay hidden while world light suppression is off, so particle hiding does not
        // depend on that setting.
        Assert.Contains("particles attach/flames: hidden", output[3]);
        Assert.Contains("light attach/Point Light: off", output[5]);
    }

    [Theory]
    [InlineData("Off", false, false)]
    [InlineData("Basic", true, false)]
    [InlineData("Verbose", true, true)]
    public void LoggingLevelGatesTheDiagnosticsButNotTheWarnings(string level, bool summary, bool perItem)
    {
        // The config is written before "load" so the level applies from the start, and the unknown
        // prefab NoSuchThing triggers the warning.
        _game.WriteConfig("NoGlowExpanded", $"[Debug]\nLogging level = {level}\n\n[Custom Prefabs]\nHide particles = NoSuchThing\n");
        string entered = _game.Run("load", "enter")[1];
        Assert.Equal(summary, entered.Contains("ValheimArmory: 5/167 candidates"));
        Assert.Equal(perItem, entered.Contains("'SwordDyrnwyn': disabled 1 light(s), 1 light controller(s), and 1 particle light module(s)."));
        Assert.Equal(perItem, entered.Contains("Skipped 'VAFlint_Sword'"));
        // This assertion holds for all three levels, including Off.
        Assert.Contains("[Warning:No Glow Expanded] 'NoSuchThing' did not resolve to an item prefab.", entered);
    }

    [Fact]
    public void ShutdownPutsEverythingBackAndRemovesThePatches()
    {
        // Several kinds of change are put in place before "quit": refinement glow hiding, a
        // dropped sword and a spawned mushroom. output[6] to output[9] then check that each is
        // restored, and the spawn after quit checks that new objects are left alone.
        var output = _game.Run("load", "enter", "set NoGlowExpanded [Defaults] Hide Forge of Potential glow = true", "drop SwordMistwalker", "spawn Pickable_Mushroom_yellow",
            "quit", "show SwordDyrnwyn", "show VADual_SwordDyrnwyn", "show SwordMistwalker(Clone)", "show Pickable_Mushroom_yellow(Clone)", "spawn Pickable_Thistle", "show Pickable_Thistle(Clone)");
        Assert.DoesNotContain(": off", output[6]);
        Assert.DoesNotContain("hidden", output[6]);
        Assert.Contains("SwordDyrnwyn_mat glowing", output[6]);
        Assert.Contains("Dyrnwyn_mat glowing", output[7]);
        Assert.Contains("refinement glow attach/UpgraderGlow: shown", output[8]);
        Assert.Contains("mushroom_yellow_mat glowing", output[9]);
        Assert.Contains("light Point Light: on", output[9]);
        Assert.Contains("light Point Light: on", output[11]);
    }

    [Fact]
    public void WithNoGraphicsDeviceNothingIsBoundOrApplied()
    {
        // The leading true starts the session in the mode this test name describes.
        var output = _game.Run(true, "load", "enter", "show SwordDyrnwyn", "show VAStaff_Druid_Fire");
        foreach (string guid in new[] { "NoGlowExpanded", "NoGlowExpanded.VanillaGear", "NoGlowExpanded.ValheimArmory" })
            Assert.DoesNotContain(" = ", File.ReadAllText(_game.Config(guid)));
        Assert.DoesNotContain(": off", output[2]);
        // The staff's hum is still looping and audible, so nothing was applied to sounds either.
        Assert.Contains("sound attach/hum: looping, audible", output[3]);
    }
}
