/*
 * Runs the plug-in end to end on the stub engine and checks the config-driven cycle key, the
 * colour cycle on the local feet, hold-to-reset, the label's fade and font, unloading, and the
 * fallbacks for no local player and detached feet. The constructor points the working directory
 * and Console.Out at per-test places, so the stub's relative config path and its console logger
 * land there, and Dispose restores both. Dispose also destroys leftover GameObjects and font
 * assets, because the stub keeps every object in one static list that the next test's lookups
 * would otherwise find.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using TMPro;
using UnityEngine;
using Xunit;

// Each test builds its own scene in a folder of its own, loads the plug-in as the example does and
// reads what it left on the feet, the label and the log.
public class FootColorPluginTests : IDisposable
{
    private readonly string folder = Directory.CreateTempSubdirectory().FullName;
    private readonly string workingFolder = Directory.GetCurrentDirectory();
    private readonly TextWriter console = Console.Out;
    private readonly StringWriter log = new StringWriter();
    private readonly Color grey = new Color(0.5f, 0.5f, 0.5f);

    public FootColorPluginTests()
    {
        Directory.SetCurrentDirectory(folder);
        // The stub's ManualLogSource prints with Console.WriteLine, so every plug-in log line ends
        // up in log.
        Console.SetOut(log);
    }

    public void Dispose()
    {
        // FindObjectsOfType returns a snapshot, so children already destroyed along with their
        // root compare equal to null, and Destroy returns early for them.
        foreach (GameObject go in UnityEngine.Object.FindObjectsOfType<GameObject>()) UnityEngine.Object.Destroy(go);
        // Font assets hang off no GameObject, so without this they would stay in the live list and
        // skew the next font test.
        foreach (TMP_FontAsset font in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) UnityEngine.Object.Destroy(font);
        TMP_Settings.defaultFontAsset = null;
        Console.SetOut(console);
        Directory.SetCurrentDirectory(workingFolder);
        Directory.Delete(folder, true);
    }

    private static Renderer[] Feet(GameObject player) => player.transform.GetComponentsInChildren<Renderer>(true);

    /// <summary>
    /// SingleOrDefault also checks that at most one label exists; a second one throws.
    /// </summary>
    private static TextMeshProUGUI Label() => UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().SingleOrDefault();

    [Fact]
    public void LoadingLogsTheCycleKeyReadFromTheConfigFile()
    {
        Scene.Player("Local", true, Scene.Skin(grey));
        // This first load leaves a config file holding the default key for the next lines to edit.
        // Destroying its host keeps that copy from also answering key presses.
        UnityEngine.Object.Destroy(Scene.LoadPlugin());
        Assert.Contains("Press F to cycle feet color.", log.ToString());

        string config = Directory.GetFiles(Path.Combine("BepInEx", "config")).Single();
        File.WriteAllText(config, File.ReadAllText(config).Replace("CycleKey = F", "CycleKey = G"));
        Scene.LoadPlugin();
        Assert.Contains("Press G to cycle feet color.", log.ToString());
        // With the key rebound to G, a press of F must produce no label at all.
        Scene.Play(KeyCode.F, 0.1f);
        Assert.Null(Label());
        Scene.Play(KeyCode.G, 0.1f);
        Assert.Equal("Feet Color: Red", Label().text);
    }

    [Fact]
    public void TappingCyclesTheLocalFeetThroughTheColoursThenBackToDefault()
    {
        // The skin declares _Color and _MainTex but not _TintColor or _BaseMap. The asserts below
        // expect red on both declared colour names, the white texture only on _MainTex, and
        // nothing under the undeclared names.
        Material skin = new Material("_BaseColor", "_Color", "_MainTex");
        skin.SetColor("_BaseColor", grey);
        GameObject local = Scene.Player("Local", true, skin);
        GameObject other = Scene.Player("Other", false, Scene.Skin(grey));
        Scene.LoadPlugin();

        Scene.Play(KeyCode.F, 0.1f);
        foreach (Renderer foot in Feet(local))
        {
            MaterialPropertyBlock block = Scene.Block(foot);
            Assert.Equal(Color.red, block.GetColor("_BaseColor"));
            Assert.Equal(Color.red, block.GetColor("_Color"));
            Assert.Equal(default(Color), block.GetColor("_TintColor"));
            Assert.Same(Texture2D.whiteTexture, block.GetTexture("_MainTex"));
            Assert.Null(block.GetTexture("_BaseMap"));
        }
        Assert.Equal("Feet Color: Red", Label().text);

        // 29 more taps make 30 in all and land on Turquoise. The 31st tap wraps back to Default.
        for (int i = 1; i < 30; i++) Scene.Play(KeyCode.F, 0.1f);
        Assert.Equal("Feet Color: Turquoise", Label().text);
        Scene.Play(KeyCode.F, 0.1f);
        Assert.Equal("Feet Color: Default", Label().text);
        Assert.All(Feet(local), foot => Assert.Null(Scene.Block(foot).GetTexture("_MainTex")));
        Assert.All(Feet(other), foot => Assert.Equal(grey, Scene.Shown(foot)));
    }

    [Fact]
    public void HoldingTheKeyResetsOnceAndLettingGoDoesNotCycle()
    {
        GameObject local = Scene.Player("Local", true, Scene.Skin(grey));
        Scene.LoadPlugin();
        Scene.Play(KeyCode.F, 0.1f);

        // Play rounds 3 / 0.1 to 30 held frames, 3 s in all, and then adds one release frame. Only
        // one reset may be logged, and the release must not also cycle.
        Scene.Play(KeyCode.F, 3f);
        Assert.Single(Regex.Matches(log.ToString(), "Reset to default"));
        Assert.Equal("Feet Color: Default", Label().text);
        Assert.All(Feet(local), foot => Assert.Null(Scene.Block(foot).GetTexture("_BaseMap")));

        // After the reset, the cycle starts again from its first colour.
        Scene.Play(KeyCode.F, 0.1f);
        Assert.Equal("Feet Color: Red", Label().text);
    }

    [Fact]
    public void TheLabelFadesOutLinearly()
    {
        Scene.Player("Local", true, Scene.Skin(grey));
        Scene.LoadPlugin();
        Scene.Play(KeyCode.F, 0.1f);

        // No key is held here, and F was let go in Play's last frame, so these frames only advance
        // time. The label is expected at about half alpha after 0.65 s more and fully clear after
        // a further 0.8 s.
        Engine.Frame(0.65f);
        Assert.Equal(0.5f, Label().color.a, 0.01f);
        Engine.Frame(0.8f);
        Assert.Equal(0f, Label().color.a);
    }

    [Fact]
    public void UnloadingRemovesTheLabel()
    {
        Scene.Player("Local", true, Scene.Skin(grey));
        GameObject plugin = Scene.LoadPlugin();
        Scene.Play(KeyCode.F, 0.1f);
        TextMeshProUGUI label = Label();

        UnityEngine.Object.Destroy(plugin);
        // The test uses == instead of Assert.Null because the destroyed label is still a non-null
        // reference, and only the stub's overloaded operator treats it as null.
        Assert.True(label == null);
    }

    [Fact]
    public void WithNoLocalPlayerATapWarnsAndChangesNothing()
    {
        GameObject other = Scene.Player("Other", false, Scene.Skin(grey));
        Scene.LoadPlugin();

        Scene.Play(KeyCode.F, 0.1f);
        Assert.Contains("[Warning:Feet Color Mod] [Feet Color Mod] CycleColor: playerNet == null", log.ToString());
        Assert.Null(Label());
        Assert.All(Feet(other), foot => Assert.Equal(grey, Scene.Shown(foot)));
    }

    [Fact]
    public void FeetOutsideThePlayerAreFoundInTheScene()
    {
        Renderer[] feet = Feet(Scene.Player("Local", true, Scene.Skin(grey)));
        // The feet array was taken before detaching, so the test still holds feet that the
        // player's own child search can no longer reach.
        foreach (Renderer foot in feet) foot.transform.SetParent(null, false);
        Scene.LoadPlugin();

        Scene.Play(KeyCode.F, 0.1f);
        Assert.Contains("Feet not found via playerNet", log.ToString());
        Assert.All(feet, foot => Assert.Equal(Color.red, Scene.Shown(foot)));
    }

    [Theory]
    [InlineData(new[] { "LiberationSans SDF", "Zyzol SDF" }, "Zyzol SDF")]
    [InlineData(new[] { "Other SDF", "LiberationSans SDF" }, "LiberationSans SDF")]
    [InlineData(new[] { "Other SDF" }, "Default SDF")]
    public void TheLabelTakesTheGameFontElseTheDefault(string[] loaded, string expected)
    {
        foreach (string name in loaded) new TMP_FontAsset { name = name, material = new Material() };
        // The default asset is itself a live TMP_FontAsset, so it shows up in searches for loaded
        // fonts alongside the others.
        TMP_Settings.defaultFontAsset = new TMP_FontAsset { name = "Default SDF", material = new Material() };
        Scene.Player("Local", true, Scene.Skin(grey));
        Scene.LoadPlugin();

        Scene.Play(KeyCode.F, 0.1f);
        Assert.Equal(expected, Label().font.name);
        // The label's shared material must be the chosen font's own material object, not a copy.
        Assert.Same(Label().font.material, Label().fontSharedMaterial);
    }
}
