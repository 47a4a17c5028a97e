/*
 * Sets up the Halloween mod under BepInEx. It binds the config settings, registers itself and a
 * Trick or Treat obstacle card with ExtendedCore, adds TreatNetwork and MenuFlair beside itself,
 * and installs Harmony patches through Integration. Each frame it toggles an F8 controls panel
 * whose button labels are rewritten from the config while it is shown. Every two seconds it either
 * asks Integration to find existing objects or, when cosmetics are off, removes all HalloweenSkin
 * components. MineWarning makes a supplied renderer mirror the material, property block and
 * visibility of the most warning-like material slot on a set of native renderers.
 */
using System.Collections.Generic;
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Unity.Mono;
using HarmonyLib;
using TMPro;
using UnityEngine;
using UnityEngine.InputSystem;
using UnityEngine.UI;

namespace CyvoLio.Halloween
{
    [BepInPlugin(Guid, "CyvoLio.Halloween", "0.1.12")]
    [BepInDependency("cyvolio.extendedcore", ">=1.0.3 <2.0.0")]
    [BepInDependency("cyvolio.expanded", BepInDependency.DependencyFlags.SoftDependency)]
    public sealed class Plugin : BaseUnityPlugin
    {
        public const string Guid = "cyvolio.halloween";
        /// <summary>
        /// Static handle polled by MenuFlair. It is cleared in OnDestroy, so readers check it
        /// before use.
        /// </summary>
        internal static Plugin Instance;
        internal ConfigEntry<bool> Enabled, Decorations, MenuDecorations, Music, Gameplay;
        internal ConfigEntry<int> TreatChance;
        internal ConfigEntry<float> Cooldown;
        internal TreatNetwork Treats;
        internal MenuFlair Menu;
        /// <summary>
        /// Label updaters collected by BuildSettings and Toggle; all of them run every frame while
        /// the panel is visible.
        /// </summary>
        readonly List<System.Action> refresh = new List<System.Action>();
        Harmony harmony;
        bool show;
        GameObject settingsCanvas;
        /// <summary>
        /// Unscaled time at which the next cosmetic scan is due.
        /// </summary>
        float scanAt;
        /// <summary>
        /// Card cosmetics need both the master switch and the card decoration switch.
        /// </summary>
        internal bool Cosmetics => Enabled.Value && Decorations.Value;
        internal bool IsMenu => CyvoLio.ExtendedCore.CoreGame.IsState(Game.GameManager.GameState.IN_MENU);

        void Awake()
        {
            // Set before the components below are added, so their code already finds the plugin.
            Instance = this;
            Enabled = Config.Bind("Halloween", "Enabled", true, "Local decoration switch; on the host also controls candy gameplay. F8 opens controls.");
            Decorations = Config.Bind("Visuals", "CardDecorations", true, "Local cosmetic skins for Expanded. Does not change collision or gameplay.");
            MenuDecorations = Config.Bind("Visuals", "MenuDecorations", true, "Pumpkins, bats, leaves and drifting ghosts in the menu margins.");
            Music = Config.Bind("Audio", "SpookyMenuAmbience", false, "Optional original synthesized ambience. Plays quietly alongside menu audio; disable other menu music if preferred.");
            Gameplay = Config.Bind("Trick or Treat", "Enabled", true, "Host switch for candy bucket collection. Card remains in the catalog to keep all clients compatible.");
            TreatChance = Config.Bind("Trick or Treat", "TreatChancePercent", 65, new ConfigDescription("Host: chance of a treat. Remaining chance gives a harmless trick.", new AcceptableValueRange<int>(0, 100)));
            Cooldown = Config.Bind("Trick or Treat", "RefillSeconds", 10f, new ConfigDescription("Host: bucket refill time. Drivers must leave and re-enter.", new AcceptableValueRange<float>(3, 60)));
            CyvoLio.ExtendedCore.CorePlugin.Instance.RegisterModule(Guid, "0.1.12");

            // Both components live on the plugin's GameObject and are destroyed explicitly in
            // OnDestroy.
            Treats = gameObject.AddComponent<TreatNetwork>();
            Menu = gameObject.AddComponent<MenuFlair>();
            CyvoLio.ExtendedCore.CoreCards.Register(new CyvoLio.ExtendedCore.CardDefinition
            {
                Id = "b84b7910-bace-46c0-9fe2-0d8b0c017001", ModuleId = Guid,
                Name = "Trick or Treat",
                Description = "Place a candy bucket. Drive through for a short sugar rush, a gentle sticky slowdown, or a ghostly costume. Refills between visits.",
                Template = CyvoLio.ExtendedCore.CardTemplate.SmallObstacle, Rarity = Obstacles.ObstacleDescription.ObstacleRarity.COMMON,
                LoadArtwork = () => Art.Icon(),
                Attach = (CyvoLio.ExtendedCore.CorePlacedObject item) => item.Obstacle.gameObject.AddComponent<CandyBucket>().Init(item.Obstacle, item.Visual)
            });
            harmony = new Harmony(Guid); Integration.Install(harmony, Logger);
            Logger.LogInfo("Halloween 0.1.12 loaded. F8: controls. Expanded cosmetics optional; ExtendedCore required.");
        }

        void Update()
        {
            // Keyboard.current is null when no keyboard is present, hence the check.
            if (Keyboard.current != null && Keyboard.current.f8Key.wasPressedThisFrame) show = !show;
            // The panel is built once, on the first F8 press, and afterwards only shown or hidden.
            if (show && !settingsCanvas) BuildSettings();
            if (settingsCanvas)
            {
                settingsCanvas.SetActive(show);
                // Labels and host-only interactability are refreshed every visible frame. Edits
                // made elsewhere, or a change in host status, therefore appear without reopening
                // the panel.
                if (show) foreach (var r in refresh) r();
            }
            // Scans are throttled to once every two unscaled seconds, so a zero time scale does
            // not stop them.
            if (Time.unscaledTime < scanAt) return;
            scanAt = Time.unscaledTime + 2;
            // With cosmetics on, existing objects are looked up again. With them off, every
            // HalloweenSkin in the scene is destroyed, so switching off removes decorations within
            // about two seconds.
            if (Cosmetics) Integration.FindExisting();
            else foreach (var s in FindObjectsOfType<HalloweenSkin>()) Destroy(s);
        }

        void BuildSettings()
        {
            settingsCanvas = UI.Canvas("Halloween controls", 31000, true);
            RectTransform p = UI.Rect(settingsCanvas.transform, "Halloween panel", new Vector2(0, 1), new Vector2(24, -90), new Vector2(400, 440));
            p.gameObject.AddComponent<Image>().color = new Color(.06f, .035f, .09f, .98f);
            UI.Label(p, "HALLOWEEN 0.1.12 — F8", new Vector2(.5f, 1), new Vector2(0, -10), new Vector2(380, 30), 22);
            Toggle(p, "Halloween enabled", Enabled, -50);
            Toggle(p, "Expanded card decorations", Decorations, -85);
            Toggle(p, "Menu decorations", MenuDecorations, -120);
            Toggle(p, "Quiet menu ambience", Music, -155);
            Button game = Toggle(p, "Trick or Treat (host)", Gameplay, -190);
            // Raises the chance by 5 and wraps: 95 becomes 100, and 100 becomes 0.
            Button chance = UI.Button(p, "", -225, () => { TreatChance.Value = TreatChance.Value + 5 > 100 ? 0 : TreatChance.Value + 5; });
            // Adds one second; at 60 or more it wraps back to 3, the bottom of the allowed range.
            Button delay = UI.Button(p, "", -260, () => { Cooldown.Value = Cooldown.Value >= 60 ? 3 : Cooldown.Value + 1; });
            // Only the host may change candy rules. The three host buttons are disabled on clients
            // and while TreatNetwork is missing.
            refresh.Add(() => { bool host = Treats && Treats.IsHost; chance.interactable = delay.interactable = game.interactable = host; chance.GetComponentInChildren<TMP_Text>().text = "Treat chance: " + TreatChance.Value + "%  (+5 / wrap)"; delay.GetComponentInChildren<TMP_Text>().text = "Bucket refill: " + Cooldown.Value.ToString("0") + "s  (+1 / wrap)"; });
            UI.Label(p, "Decorations are local. Candy rules belong to the host.\nSugar rush 5s · Sticky wheels 4s · Ghost costume 5s", new Vector2(.5f, 1), new Vector2(0, -304), new Vector2(380, 60), 15);
            // Writes the config file; the panel then hides on the next Update because show is
            // false.
            UI.Button(p, "Save and close", -385, () => { Config.Save(); show = false; });
        }
        /// <summary>
        /// Adds a button that flips the given bool setting and registers a label updater showing
        /// its ON/OFF state. The button is returned so callers can set its interactability.
        /// </summary>
        Button Toggle(Transform p, string title, ConfigEntry<bool> s, float y) { Button b = UI.Button(p, "", y, () => s.Value = !s.Value); refresh.Add(() => b.GetComponentInChildren<TMP_Text>().text = title + ": " + (s.Value ? "ON" : "OFF")); return b; }
        void OnDestroy()
        {
            // Removes the patches applied under this plugin's Harmony id before the components are
            // torn down.
            if (harmony != null) harmony.UnpatchSelf();
            foreach (var s in FindObjectsOfType<HalloweenSkin>()) Destroy(s);
            if (Treats) Destroy(Treats);
            if (Menu) Destroy(Menu);
            if (settingsCanvas) Destroy(settingsCanvas);
            // Clearing Instance makes MenuFlair's Update return early from then on.
            Art.Dispose(); Instance = null;
        }
    }

    /// <summary>
    /// A high execution order runs this LateUpdate after most other scripts' LateUpdate, so the
    /// stem copies the indicator's state for the current frame.
    /// </summary>
    [DefaultExecutionOrder(32600)]
    public sealed class MineWarning : MonoBehaviour
    {
        Renderer indicator, stem;
        int slot;
        readonly MaterialPropertyBlock properties = new MaterialPropertyBlock();
        /// <summary>
        /// Scores each material slot of every mesh or skinned renderer. Name keywords add 100, 90,
        /// 80 or 40, and red dominance in the base and emission colours adds up to 30 and 10.
        /// Example: renderer Mine with material Button_Red and a pure red base colour scores 100 +
        /// 30 = 130. The first highest score wins ties, and because best starts at negative
        /// infinity, any valid slot beats none.
        /// </summary>
        internal void Init(Renderer[] native, Renderer target)
        {
            stem = target;
            float best = float.NegativeInfinity;
            foreach (Renderer r in native)
            {
                if (!r || !(r is MeshRenderer || r is SkinnedMeshRenderer)) continue;
                Material[] materials = r.sharedMaterials;
                for (int i = 0; i < materials.Length; i++)
                {
                    Material m = materials[i];
                    if (!m) continue;
                    string name = (r.name + " " + m.name).ToLowerInvariant();
                    float score = 0;
                    if (name.Contains("button")) score += 100;
                    if (name.Contains("blink") || name.Contains("flash")) score += 90;
                    if (name.Contains("warning") || name.Contains("indicator")) score += 80;
                    if (name.Contains("light") || name.Contains("lamp")) score += 40;
                    Color c = m.HasProperty("_BaseColor") ? m.GetColor("_BaseColor") : m.HasProperty("_Color") ? m.GetColor("_Color") : Color.gray;
                    score += Mathf.Max(0,c.r-Mathf.Max(c.g,c.b))*30;
                    if (m.HasProperty("_EmissionColor"))
                    {
                        Color e = m.GetColor("_EmissionColor"); score += Mathf.Max(0,e.r-Mathf.Max(e.g,e.b))*10;
                    }
                    if (score>best) { best=score; indicator=r; slot=i; }
                }
            }
            // indicator stays null when no renderer has a usable material, and LateUpdate then
            // does nothing.
            if (indicator) Debug.Log("Halloween mine stem follows native warning: " + indicator.name + " / " + indicator.sharedMaterials[slot].name);
        }

        void LateUpdate()
        {
            if (!stem || !indicator) return;
            Material[] materials = indicator.sharedMaterials;
            // Checked every frame because the indicator's material array can change or its entries
            // can be destroyed.
            if (slot >= materials.Length || !materials[slot]) return;
            stem.sharedMaterial = materials[slot];
            properties.Clear();
            // Prefers the per-slot property block and falls back to the renderer-wide one when the
            // slot's block is empty.
            indicator.GetPropertyBlock(properties, slot);
            if (properties.isEmpty) indicator.GetPropertyBlock(properties);
            stem.SetPropertyBlock(properties);
            // The stem hides whenever the native indicator is disabled or inactive.
            stem.enabled = indicator.enabled && indicator.gameObject.activeInHierarchy;
        }
    }
}
