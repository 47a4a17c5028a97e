using System.Collections.Generic;
using System.Linq;
using CyvoLio.PickupLifecycle;
using Unity.Collections;
using Unity.Netcode;
using UnityEngine;

namespace CyvoLio.Halloween
{
    /// <summary>
    /// The candy rules run on the host alone. Every client, the host's own included, acts only on the
    /// state the host sends, so all of them show the same candies.
    /// </summary>
    public sealed class TreatNetwork : MonoBehaviour
    {
        const string Channel = "CyvoLio.Halloween";
        readonly PickupLives lives = new PickupLives();
        readonly List<CandyEffect> effects = new List<CandyEffect>();
        readonly Dictionary<ulong, double> buckets = new Dictionary<ulong, double>();
        NetworkManager registered;
        CandyPacket kept;
        string session; int sequence, epoch; bool racing, open, granted; float resendAt;

        internal bool IsHost => NetworkManager.Singleton && NetworkManager.Singleton.IsHost;
        internal double Now => NetworkManager.Singleton ? NetworkManager.Singleton.ServerTime.Time : 0;
        /// <summary>Whether the host's rules give candy now, as its last state says.</summary>
        internal bool Open => kept != null && kept.enabled && kept.racing;
        internal double ReadyAt(ulong bucket) => kept?.buckets?.FirstOrDefault(b => b.id == bucket)?.until ?? 0;
        internal bool Holds(CandyEffect e) => kept?.effects?.Any(k => k.player == e.player && k.kind == e.kind && k.until == e.until) == true;
        internal static Player.PlayerInfo Local => Game.GameManager.Players.FirstOrDefault(p => p && p.IsOwner);
        static string Version => Plugin.Instance.Info.Metadata.Version.ToString();

        void Update()
        {
            var net = NetworkManager.Singleton;
            if (!net || !net.IsListening)
            {
                // A stopped host or client forgets its session; the next one starts afresh.
                if (registered) registered.CustomMessagingManager.UnregisterNamedMessageHandler(Channel);
                registered = null; kept = null; session = null; return;
            }
            if (registered != net) { net.CustomMessagingManager.RegisterNamedMessageHandler(Channel, Receive); registered = net; }
            if (net.IsServer) Rule();
            foreach (var e in kept?.effects ?? System.Array.Empty<CandyEffect>())
            {
                var car = Game.GameManager.Players.FirstOrDefault(p => p && p.playerIndex.Value == e.player)?.controller;
                if (car && !car.GetComponents<Candy>().Any(c => c.Effect.kind == e.kind && c.Effect.until == e.until)) car.gameObject.AddComponent<Candy>().Init(e);
            }
        }

        void Rule()
        {
            bool changed = granted; granted = false;
            if (session == null) { session = System.Guid.NewGuid().ToString("N"); sequence = epoch = 0; racing = false; effects.Clear(); buckets.Clear(); changed = true; }
            bool race = CyvoLio.ExtendedCore.CoreGame.IsState(Game.GameManager.GameState.RACING), rules = Plugin.Instance.Enabled.Value && Plugin.Instance.Gameplay.Value;
            // Each race starts clean: the last race's deaths, candies and refills are dropped.
            if (race && !racing) { epoch++; lives.Clear(); effects.Clear(); buckets.Clear(); }
            changed |= race != racing || rules != open; racing = race; open = rules;
            foreach (var p in Game.GameManager.Players)
                if (p && lives.Died(p.playerIndex.Value, p.lives.Value))
                    changed |= effects.RemoveAll(e => e.player == p.playerIndex.Value && !lives.Allows(e.player, e.life)) > 0;
            changed |= effects.RemoveAll(e => e.until <= Now) > 0;
            if (changed) sequence++;
            // Sent again every second for clients that join late; they drop the repeats.
            if (changed || Time.unscaledTime >= resendAt) Send(new CandyPacket { kind = "state", session = session, sequence = sequence, epoch = epoch, enabled = open, racing = racing, effects = effects.ToArray(), buckets = buckets.Select(b => new BucketState { id = b.Key, until = b.Value }).ToArray() });
        }

        /// <summary>
        /// Asks the host for the local player's candy; the host's own request goes through the same
        /// message.
        /// </summary>
        internal void Collect(ulong bucket)
        {
            var me = Local; if (!me) return;
            Send(new CandyPacket { kind = "collect", player = me.playerIndex.Value, life = me.lives.Value, buckets = new[] { new BucketState { id = bucket } } });
        }

        void Send(CandyPacket packet)
        {
            packet.version = Version;
            using var writer = new FastBufferWriter(1024, Allocator.Temp, 65536);
            writer.WriteValueSafe(JsonUtility.ToJson(packet));
            var messages = NetworkManager.Singleton.CustomMessagingManager;
            if (packet.kind == "state") { messages.SendNamedMessageToAll(Channel, writer); resendAt = Time.unscaledTime + 1; }
            else messages.SendNamedMessage(Channel, NetworkManager.ServerClientId, writer);
        }

        void Receive(ulong sender, FastBufferReader reader)
        {
            reader.ReadValueSafe(out string json);
            var packet = JsonUtility.FromJson<CandyPacket>(json);
            // Both ends must run the same rules, so a packet of another version is ignored.
            if (packet == null || packet.version != Version) return;
            if (packet.kind == "collect" && NetworkManager.Singleton.IsServer) Grant(packet);
            else if (packet.kind == "state" && CandyRules.AcceptSnapshot(sender == NetworkManager.ServerClientId, kept?.session, packet.session, kept?.sequence ?? 0, packet.sequence)) kept = packet;
        }

        void Grant(CandyPacket asked)
        {
            var p = Plugin.Instance; double now = Now;
            ulong id = asked.buckets?.FirstOrDefault()?.id ?? 0;
            if (!p.Enabled.Value || !p.Gameplay.Value || !CyvoLio.ExtendedCore.CoreGame.IsState(Game.GameManager.GameState.RACING)) return;
            bool placed = FindObjectsOfType<CandyBucket>().Any(b => b.Id == id && b.Placed);
            if (!CandyRules.CanCollect(placed, true, false, buckets.TryGetValue(id, out var ready) ? ready : 0, now) || !lives.Allows(asked.player, asked.life)) return;
            int kind = CandyRules.Outcome(UnityEngine.Random.Range(0, 100), p.TreatChance.Value, UnityEngine.Random.Range(0, 100));
            // A new candy replaces the player's current one.
            effects.RemoveAll(e => e.player == asked.player);
            effects.Add(new CandyEffect { player = asked.player, kind = kind, life = lives.Stamp(asked.player, asked.life), until = now + CandyRules.Duration(kind) });
            buckets[id] = now + p.Cooldown.Value;
            // Messages arrive before Update, so Rule sends the new state in this same frame.
            granted = true;
        }

        void OnDestroy() { if (registered) registered.CustomMessagingManager.UnregisterNamedMessageHandler(Channel); }
    }
}
