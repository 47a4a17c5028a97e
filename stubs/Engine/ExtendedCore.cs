// Stand-in for the ExtendedCore plug-in (CyvoLio.ExtendedCore): modules, the card catalogue, the game
// state, and a stand-in-only Place that does what placing a card in a race does.
using System;
using System.Collections.Generic;
using BepInEx;
using BepInEx.Unity.Mono;
using Game;
using Obstacles;
using UnityEngine;

namespace CyvoLio.ExtendedCore
{
    [BepInPlugin("cyvolio.extendedcore", "ExtendedCore", "1.0.3")]
    public sealed class CorePlugin : BaseUnityPlugin
    {
        public static CorePlugin Instance;
        internal readonly Dictionary<string, string> modules = new Dictionary<string, string>();
        void Awake() { Instance = this; CoreCards.Cards.Clear(); CoreCards.placed = 0; }
        public void RegisterModule(string id, string version) { modules[id] = version; Logger.LogInfo("Module " + id + " " + version + " registered."); }
    }

    public enum CardTemplate { SmallObstacle, LargeObstacle }

    public sealed class CardDefinition
    {
        public string Id, ModuleId, Name, Description;
        public CardTemplate Template;
        public ObstacleDescription.ObstacleRarity Rarity;
        public Func<Texture2D> LoadArtwork;
        public Action<CorePlacedObject> Attach;
        public Texture2D Artwork { get; internal set; }
    }

    public sealed class CorePlacedObject { public Obstacle Obstacle; public GameObject Visual; }

    public static class CoreCards
    {
        public static readonly List<CardDefinition> Cards = new List<CardDefinition>();
        internal static ulong placed;

        public static void Register(CardDefinition card)
        {
            if (!CorePlugin.Instance.modules.ContainsKey(card.ModuleId)) { Debug.LogWarning("Card " + card.Name + " refused: module " + card.ModuleId + " is not registered."); return; }
            card.Artwork = card.LoadArtwork?.Invoke(); Cards.Add(card);
        }

        /// <summary>Stand-in only: makes the card's obstacle with a "Visual" child and attaches the card to it.</summary>
        public static CorePlacedObject Place(CardDefinition card, Vector3 position, int owner)
        {
            var obstacle = new GameObject(card.Name).AddComponent<Obstacle>(); obstacle.transform.position = position;
            // Netcode gives NetworkObjectId only when an object spawns, and from a behaviour it
            // cannot be written; this stub writes it directly, counting 1, 2, 3 from the last
            // CorePlugin.Awake, which resets placed. The obstacle is never spawned and has no
            // NetworkObject.
            obstacle.NetworkObjectId = ++placed; obstacle.playerInfosIndex.Value = owner;
            var visual = new GameObject("Visual"); visual.transform.SetParent(obstacle.transform, false);
            var item = new CorePlacedObject { Obstacle = obstacle, Visual = visual };
            card.Attach?.Invoke(item); return item;
        }
    }

    public static class CoreGame
    {
        public static bool IsState(GameManager.GameState state) => GameManager.instance && GameManager.instance.state == state;
    }
}
