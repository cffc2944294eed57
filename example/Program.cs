// Plays the host's part for FootColorPlugin through the stand-ins: a small scene, the plug-in loaded
// as BepInEx does, then frames from typed lines "KEY SECONDS".
using System;
using System.Globalization;
using System.Linq;
using FeetColorMod;
using TMPro;
using Unity.Netcode;
using UnityEngine;

CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
GameObject local = Scene.Player("LocalPlayer", true, Scene.Skin(new Color(0.5f, 0.5f, 0.5f)));
GameObject other = Scene.Player("OtherPlayer", false, Scene.Skin(new Color(0.2f, 0.4f, 0.8f)));
new TMP_FontAsset { name = "LiberationSans SDF", material = new Material() };
GameObject plugin = Scene.LoadPlugin();

TextMeshProUGUI label = null;
string line;
while ((line = Console.ReadLine()) != null)
{
    string[] words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
    if (words.Length != 2) continue;
    Scene.Play(Enum.Parse<KeyCode>(words[0], true), float.Parse(words[1]));
    foreach (GameObject player in new[] { local, other })
        foreach (Renderer foot in player.transform.GetComponentsInChildren<Renderer>(true))
            Console.WriteLine($"{player.name} {foot.name}: {Scene.Shown(foot)}");
    label = UnityEngine.Object.FindObjectsOfType<TextMeshProUGUI>().FirstOrDefault();
    Console.WriteLine(label == null ? "label: none" : $"label: \"{label.text}\", alpha {label.color.a:0.00}");
}

// Quitting destroys the plug-in's GameObject.
UnityEngine.Object.Destroy(plugin);
Console.WriteLine(label == null ? "label gone" : "label still there");

public static class Scene
{
    public static Material Skin(Color color)
    {
        Material skin = new Material("_BaseColor", "_BaseMap");
        skin.SetColor("_BaseColor", color);
        return skin;
    }

    public static GameObject Player(string name, bool isLocal, Material skin)
    {
        GameObject player = new GameObject(name);
        player.AddComponent<NetworkObject>().IsLocalPlayer = isLocal;
        player.AddComponent<PlayerNetworking>();
        GameObject controller = new GameObject("Controller");
        controller.transform.SetParent(player.transform, false);
        controller.AddComponent<PlayerController>();
        foreach (string foot in new[] { "LeftFoot", "RightFoot" })
        {
            GameObject part = new GameObject(foot);
            part.transform.SetParent(player.transform, false);
            part.AddComponent<Renderer>().sharedMaterials = new[] { skin };
        }
        return player;
    }

    // As BepInEx does: the plug-in on a GameObject of its own, whose AddComponent runs Awake.
    public static GameObject LoadPlugin()
    {
        GameObject host = new GameObject("FootColorPlugin");
        host.AddComponent<FootColorPlugin>();
        return host;
    }

    // Holds the key for that long in frames of 0.1 s, then lets go in one more frame.
    public static void Play(KeyCode key, float seconds)
    {
        for (int i = 0; i < Math.Round(seconds / 0.1f); i++) Engine.Frame(0.1f, key);
        Engine.Frame(0.1f);
    }

    public static MaterialPropertyBlock Block(Renderer foot)
    {
        MaterialPropertyBlock block = new MaterialPropertyBlock();
        foot.GetPropertyBlock(block, 0);
        return block;
    }

    // What a foot shows: its property block's _BaseColor where set, else its material's.
    public static Color Shown(Renderer foot)
    {
        Color set = Block(foot).GetColor("_BaseColor");
        return set == default ? foot.sharedMaterials[0].GetColor("_BaseColor") : set;
    }
}
