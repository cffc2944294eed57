/*
 * A BepInEx plugin that recolours the local player's foot renderers each time a configurable key
 * is tapped, and restores their look when the key is held. Update locates the local
 * PlayerController, times key presses and fades an on-screen label. A tap, acted on at key
 * release, steps through a fixed palette. A hold of 1.5 seconds resets instead. Both paths find
 * the player's PlayerNetworking, write or clear per-material property blocks on renderers named
 * LeftFoot or RightFoot, and show the chosen colour name in a lazily built TextMeshPro overlay.
 * The foot's pre-mod colour is read once, on the first tap, and reused when the cycle wraps back
 * to Default.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Unity.Netcode;

namespace FeetColorMod
{
    [BepInPlugin("BurglinGnomesMods.com.FeetColorMod", "Feet Color Mod", "1.1.0")]
    public class FootColorPlugin : BaseUnityPlugin
    {
        /// <summary>
        /// Set in Awake so other code can reach the running plugin.
        /// </summary>
        public static FootColorPlugin Instance { get; private set; }
        private static ManualLogSource Log;
        private Harmony harmony;

        // Color cycling
        private static readonly Color[] CycleColors = new Color[]
        {
            Color.red, new Color(1.0f, 0.5f, 0.0f), Color.yellow,
            Color.green, new Color(0.0f, 1.0f, 0.5f), Color.cyan,
            new Color(0.0f, 0.5f, 1.0f), Color.blue, new Color(0.5f, 0.0f, 1.0f),
            Color.magenta, Color.white, Color.black,
            new Color(1.0f, 0.41f, 0.71f), new Color(1.0f, 0.08f, 0.58f),
            new Color(1.0f, 0.27f, 0.18f), new Color(0.98f, 0.5f, 0.45f),
            new Color(1.0f, 0.84f, 0.0f), new Color(0.5f, 1.0f, 0.0f),
            new Color(0.0f, 0.5f, 0.5f), new Color(0.29f, 0.0f, 0.51f),
            new Color(0.56f, 0.0f, 1.0f), new Color(0.55f, 0.27f, 0.07f),
            new Color(0.5f, 0.0f, 0.0f), new Color(0.5f, 0.5f, 0.0f),
            new Color(0.0f, 0.0f, 0.5f), new Color(0.0f, 0.39f, 0.0f),
            new Color(0.75f, 0.75f, 0.75f), new Color(0.96f, 0.96f, 0.86f),
            new Color(0.71f, 0.49f, 0.86f), new Color(0.25f, 0.88f, 0.82f)
        };

        /// <summary>
        /// Paired with CycleColors by index, so ColorNames[i] labels CycleColors[i].
        /// </summary>
        private static readonly string[] ColorNames = new string[]
        {
            "Red", "Orange", "Yellow", "Green", "Mint", "Cyan", "Sky Blue",
            "Blue", "Purple", "Magenta", "White", "Black", "Pink", "Hot Pink",
            "Coral", "Salmon", "Gold", "Lime", "Teal", "Indigo", "Violet",
            "Brown", "Maroon", "Olive", "Navy", "Dark Green", "Silver",
            "Cream", "Lavender", "Turquoise", "Default"
        };

        /// <summary>
        /// -1 means Default. 0 up to CycleColors.Length - 1 selects a palette entry.
        /// </summary>
        private int colorIndex = -1;
        private Color originalColor = Color.white;
        /// <summary>
        /// Becomes true on the first tap, so originalColor is sampled before any property block has
        /// changed the feet.
        /// </summary>
        private bool originalCaptured = false;
        private float holdTimer = 0f;
        /// <summary>
        /// Set once a hold has fired the reset, so the following key release does not also cycle.
        /// </summary>
        private bool holdResetTriggered = false;
        private const float HoldToResetDuration = 1.5f;
        private string currentColorName = "Default";

        // Config
        private ConfigEntry<KeyCode> cycleKey;

        // HUD
        private float hudTimer = 0f;
        /// <summary>
        /// The HUD objects are built on first use by InitHUD, not in Awake.
        /// </summary>
        private bool hudInitialized = false;
        private Canvas hudCanvas;
        private TextMeshProUGUI hudText;
        private const float HudDuration = 1.5f;

        // Local player
        public PlayerController LocalPlayerController { get; private set; }

        // Cached font for the HUD text
        private static TMP_FontAsset _cachedFont = null;

        private void Awake()
        {
            Instance = this;
            Log = Logger;
            // Defaults to F. The bound value is read every frame in Update, so edits to the entry
            // take effect without a restart.
            cycleKey = Config.Bind(
                "General",
                "CycleKey",
                KeyCode.F,
                "Key to cycle through feet colors."
            );
            // Reuses the plugin GUID as the Harmony ID, so UnpatchSelf in OnDestroy removes only
            // patches made under this ID.
            harmony = new Harmony("BurglinGnomesMods.com.FeetColorMod");
            harmony.PatchAll();
            Log.LogInfo($"[Feet Color Mod] Mod loaded! Press {cycleKey.Value} to cycle feet color.");
        }

        private void OnDestroy()
        {
            // The HUD canvas is marked DontDestroyOnLoad, so scene changes do not remove it and it
            // must be destroyed here.
            harmony?.UnpatchSelf();
            if (hudCanvas != null)
                UnityEngine.Object.Destroy(hudCanvas.gameObject);
        }

        private void Update()
        {
            // Keeps rescanning every frame until a local player exists, for example while still in
            // a menu.
            if (LocalPlayerController == null)
                FindLocalPlayer();

            // The hold timer grows only while the key is down. Once it passes HoldToResetDuration,
            // the reset fires a single time for that press.
            if (Input.GetKey(cycleKey.Value))
            {
                holdTimer += Time.deltaTime;
                if (holdTimer >= HoldToResetDuration && !holdResetTriggered)
                {
                    holdResetTriggered = true;
                    ResetToDefault();
                }
            }

            // A tap cycles on release rather than on press, because a press cannot yet be told
            // apart from the start of a hold. Example: release after 0.4 s cycles, while release
            // after 2 s only clears the flags because the reset already ran.
            if (Input.GetKeyUp(cycleKey.Value))
            {
                if (!holdResetTriggered) CycleColor();
                holdTimer = 0f;
                holdResetTriggered = false;
            }

            if (hudTimer > 0f)
            {
                hudTimer -= Time.deltaTime;
                // Linear fade from opaque to clear. With 0.75 s of the 1.5 s left, alpha is 0.5.
                float alpha = Mathf.Clamp01(hudTimer / HudDuration);
                if (hudInitialized && hudText != null)
                {
                    Color c = hudText.color;
                    c.a = alpha;
                    hudText.color = c;
                }
            }
            else if (hudInitialized && hudText != null && hudText.color.a > 0f)
            {
                // Once the timer has run out, alpha is forced to exactly 0, because the last
                // decrement can leave a small leftover value.
                Color c = hudText.color;
                c.a = 0f;
                hudText.color = c;
            }
        }

        private void ResetToDefault()
        {
            PlayerNetworking playerNet = GetLocalPlayerNetworking();
            if (playerNet == null) return;

            colorIndex = -1;
            currentColorName = "Default";
            // With isDefault true, ApplyColorToFeet clears the property blocks rather than
            // painting a colour, so the feet go back to their shared materials.
            ApplyColorToFeet(playerNet, originalCaptured ? originalColor : Color.white, true);

            if (!hudInitialized) InitHUD();
            if (hudText != null) hudText.text = "Feet Color: " + currentColorName;
            hudTimer = HudDuration;

            Log.LogInfo("[Feet Color Mod] Reset to default (hold for 1.5 seconds).");
        }

        // ── Font lookup ────────────────────────────────────────────────
        // Resources.FindObjectsOfTypeAll also finds assets that are loaded
        // in memory but not part of the active scene.
        private static TMP_FontAsset GetGameFont()
        {
            // A null default font is cached as null, so in that case the scan runs again on the
            // next call.
            if (_cachedFont != null) return _cachedFont;

            var all = Resources.FindObjectsOfTypeAll<TMP_FontAsset>();

            // Try exact names first
            foreach (var f in all)
                if (f != null && f.name == "Zyzol SDF") { _cachedFont = f; return _cachedFont; }

            foreach (var f in all)
                if (f != null && f.name == "LiberationSans SDF") { _cachedFont = f; return _cachedFont; }

            // Fall back to TMP_Settings default
            _cachedFont = TMP_Settings.defaultFontAsset;
            return _cachedFont;
        }

        // ── HUD builder ────────────────────────────────────────────────
        // Uses TMP with the game's own font.
        // Setting the font after AddComponent means Awake has already run,
        // so TMP won't warn "font not loaded".
        private void InitHUD()
        {
            GameObject canvasGO = new GameObject("FootColorHUD");
            // Kept across scene loads so one HUD instance serves the whole session.
            UnityEngine.Object.DontDestroyOnLoad(canvasGO);

            hudCanvas = canvasGO.AddComponent<Canvas>();
            hudCanvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // A high sorting order draws the overlay above lower-ordered canvases.
            hudCanvas.sortingOrder = 100;
            canvasGO.AddComponent<CanvasScaler>();

            CanvasGroup cg = canvasGO.AddComponent<CanvasGroup>();
            // The canvas never takes clicks or focus away from the game UI.
            cg.blocksRaycasts = false;
            cg.interactable = false;

            GameObject textGO = new GameObject("FootColorText");
            textGO.transform.SetParent(canvasGO.transform, false);

            hudText = textGO.AddComponent<TextMeshProUGUI>();

            hudText.fontSize = 28f;
            hudText.fontStyle = FontStyles.Bold;
            hudText.alignment = TextAlignmentOptions.BottomRight;
            // Starts fully transparent. Update's fade logic sets its alpha after each change.
            hudText.color = new Color(1f, 1f, 1f, 0f);
            hudText.raycastTarget = false;

            TMP_FontAsset font = GetGameFont();
            if (font != null)
            {
                hudText.font = font;
                // Font and material are set together so the glyph atlas matches the shader
                // material.
                hudText.fontSharedMaterial = font.material;
            }

            // Thin dark outline
            hudText.outlineWidth = 0.2f;
            hudText.outlineColor = new Color32(0, 0, 0, 255);

            RectTransform rt = textGO.GetComponent<RectTransform>();
            rt.anchorMin = Vector2.zero;
            rt.anchorMax = Vector2.one;
            // The text rect fills the screen, inset 60 px from the bottom and 20 px from the right
            // and top. Bottom-right alignment therefore places the label near that corner.
            rt.offsetMin = new Vector2(0, 60);
            rt.offsetMax = new Vector2(-20, -20);

            hudText.text = "";
            hudInitialized = true;
        }

        // ── Color cycling ──────────────────────────────────────────────
        private void CycleColor()
        {
            PlayerNetworking playerNet = GetLocalPlayerNetworking();
            if (playerNet == null)
            {
                Log.LogWarning("[Feet Color Mod] CycleColor: playerNet == null");
                return;
            }

            if (!originalCaptured)
            {
                // Sampled before the first colour is applied, because later reads of the shared
                // material would not see the property-block tint anyway.
                originalColor = ReadCurrentFootColor(playerNet);
                originalCaptured = true;
            }

            colorIndex++;
            Color newColor;

            // Wraps after the last palette entry. From index 29 the increment gives 30, which
            // equals the length, so the index returns to -1 and the captured original is restored.
            if (colorIndex >= CycleColors.Length)
            {
                colorIndex = -1;
                newColor = originalColor;
                currentColorName = "Default";
            }
            else
            {
                newColor = CycleColors[colorIndex];
                currentColorName = ColorNames[colorIndex];
            }

            // The Default step clears overrides rather than painting originalColor.
            ApplyColorToFeet(playerNet, newColor, colorIndex == -1);

            if (!hudInitialized) InitHUD();
            if (hudText != null) hudText.text = "Feet Color: " + currentColorName;
            hudTimer = HudDuration;
            Log.LogInfo($"[Feet Color Mod] Color changed to: {currentColorName}");
        }

        private void ApplyColorToFeet(PlayerNetworking playerNet, Color color, bool isDefault)
        {
            // Includes inactive children, so feet that are currently hidden are still found.
            Renderer[] renderers = playerNet.GetComponentsInChildren<Renderer>(true);

            if (!renderers.Any(r => r.name.Equals("LeftFoot", StringComparison.OrdinalIgnoreCase) ||
                                    r.name.Equals("RightFoot", StringComparison.OrdinalIgnoreCase)))
            {
                Log.LogWarning("[Feet Color Mod] Feet not found via playerNet, falling back to FindObjectsOfType.");
                // Scene-wide fallback. It returns only active renderers and matches every renderer
                // named LeftFoot or RightFoot in the scene, not just the local player's.
                renderers = UnityEngine.Object.FindObjectsOfType<Renderer>();
            }

            string[] targetNames = { "LeftFoot", "RightFoot" };

            foreach (Renderer r in renderers)
            {
                if (!targetNames.Any(t => r.name.Equals(t, StringComparison.OrdinalIgnoreCase))) continue;

                Material[] mats = r.sharedMaterials;
                for (int i = 0; i < mats.Length; i++)
                {
                    Material mat = mats[i];
                    if (mat == null) continue;

                    if (isDefault)
                    {
                        // Passing null clears the override for this material slot, so the shared
                        // material shows again.
                        r.SetPropertyBlock(null, i);
                    }
                    else
                    {
                        MaterialPropertyBlock block = new MaterialPropertyBlock();
                        // Starts from the slot's existing block so other overrides on it are kept.
                        r.GetPropertyBlock(block, i);

                        // Sets whichever common colour property names the shader exposes. Shader
                        // properties that are absent are skipped.
                        foreach (string prop in new[] { "_BaseColor", "_Color", "_TintColor" })
                            if (mat.HasProperty(prop)) block.SetColor(prop, color);

                        foreach (string prop in new[] { "_BaseMap", "_MainTex" })
                            if (mat.HasProperty(prop)) block.SetTexture(prop, Texture2D.whiteTexture);

                        // Property blocks are per renderer slot, so the shared material assets
                        // used by other renderers are not changed.
                        r.SetPropertyBlock(block, i);
                    }
                }
            }
        }

        private Color ReadCurrentFootColor(PlayerNetworking playerNet)
        {
            Renderer[] renderers = playerNet.GetComponentsInChildren<Renderer>(true);
            if (renderers.Length == 0) return Color.white;

            // Prefers the left foot, then the right, among the player's own children.
            Renderer foot = renderers.FirstOrDefault(r => r.name.Equals("LeftFoot", StringComparison.OrdinalIgnoreCase))
                         ?? renderers.FirstOrDefault(r => r.name.Equals("RightFoot", StringComparison.OrdinalIgnoreCase));

            if (foot == null)
                foot = UnityEngine.Object.FindObjectsOfType<Renderer>()
                       .FirstOrDefault(r => r.name.Equals("LeftFoot", StringComparison.OrdinalIgnoreCase));

            if (foot == null) return Color.white;

            // Picks the first material whose name contains "Clothes" or "Skin", falling back to
            // the first non-null slot.
            Material mat = foot.sharedMaterials
                .FirstOrDefault(m => m != null && (m.name.IndexOf("Clothes", StringComparison.OrdinalIgnoreCase) >= 0 ||
                                                   m.name.IndexOf("Skin", StringComparison.OrdinalIgnoreCase) >= 0))
                ?? foot.sharedMaterials.FirstOrDefault(m => m != null);

            if (mat == null) return Color.white;

            // Returns the first colour property found, in the same priority order that
            // ApplyColorToFeet writes. White is used when none of the properties exists.
            foreach (string prop in new[] { "_BaseColor", "_Color", "_TintColor" })
                if (mat.HasProperty(prop)) return mat.GetColor(prop);

            return Color.white;
        }

        private void FindLocalPlayer()
        {
            foreach (PlayerController pc in UnityEngine.Object.FindObjectsOfType<PlayerController>())
            {
                // The NetworkObject may be on the controller itself or on a parent. Only the one
                // flagged as the local player is taken, and the first match ends the scan.
                NetworkObject netObj = pc.GetComponentInParent<NetworkObject>();
                if (netObj != null && netObj.IsLocalPlayer)
                {
                    LocalPlayerController = pc;
                    break;
                }
            }
        }

        private PlayerNetworking GetLocalPlayerNetworking()
        {
            if (LocalPlayerController == null) return null;
            // Searches the controller itself and its parents. Null means the player is not set up
            // yet, and both callers stop early in that case.
            return LocalPlayerController.GetComponentInParent<PlayerNetworking>();
        }
    }
}
