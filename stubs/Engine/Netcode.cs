// Stand-in for Unity Netcode for GameObjects (Unity.Netcode, Unity.Collections.Allocator): a host and its
// clients on 127.0.0.1, one TCP connection per client, named messages and the server's clock. A message
// arrives at the frame after it is sent or received; clients talk only to the server.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using UnityEngine;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }
}

namespace Unity.Netcode
{
    public class NetworkBehaviour : MonoBehaviour
    {
        // Stand-in: the start marks the local player's objects as owned and numbers placed objects.
        public bool IsOwner { get; set; }
        public ulong NetworkObjectId { get; set; }
    }

    public class NetworkVariable<T>
    {
        /// <summary>
        /// A plain field: nothing is sent to other peers and no change event fires, unlike NGO,
        /// where the server's value reaches every client.
        /// </summary>
        public T Value;
        public NetworkVariable(T value = default) { Value = value; }
    }

    public enum NetworkDelivery { Unreliable, UnreliableSequenced, Reliable, ReliableSequenced, ReliableFragmentedSequenced }

    public struct NetworkTime { public double Time; }

    public sealed class FastBufferWriter : IDisposable
    {
        internal readonly MemoryStream stream = new MemoryStream();
        readonly BinaryWriter writer;
        readonly int capacity;
        public FastBufferWriter(int size, Collections.Allocator allocator, int maxSize = -1) { writer = new BinaryWriter(stream); capacity = Math.Max(size, maxSize); }
        // A length and UTF-16 characters, as NGO writes them; a write past the buffer throws, as in NGO.
        public void WriteValueSafe(string s, bool oneByteChars = false)
        {
            // oneByteChars is ignored here and in ReadValueSafe; in NGO, true writes and reads one
            // byte per character.
            if (stream.Length + 4 + 2 * s.Length > capacity) throw new OverflowException("Writing past the end of the buffer");
            writer.Write(s.Length); foreach (char c in s) writer.Write((ushort)c);
        }
        public void Dispose() => writer.Dispose();
    }

    public sealed class FastBufferReader
    {
        readonly BinaryReader reader;
        internal FastBufferReader(byte[] data) { reader = new BinaryReader(new MemoryStream(data)); }
        public void ReadValueSafe(out string s, bool oneByteChars = false) { var chars = new char[reader.ReadInt32()]; for (int i = 0; i < chars.Length; i++) chars[i] = (char)reader.ReadUInt16(); s = new string(chars); }
    }

    public sealed class CustomMessagingManager
    {
        public delegate void HandleNamedMessageDelegate(ulong senderClientId, FastBufferReader messagePayload);
        internal readonly Dictionary<string, HandleNamedMessageDelegate> handlers = new Dictionary<string, HandleNamedMessageDelegate>();
        readonly NetworkManager manager;
        internal CustomMessagingManager(NetworkManager manager) { this.manager = manager; }
        public void RegisterNamedMessageHandler(string name, HandleNamedMessageDelegate handler) => handlers[name] = handler;
        public void UnregisterNamedMessageHandler(string name) => handlers.Remove(name);
        /// <summary>
        /// The delivery argument is ignored: every message goes over TCP, so unreliable ones are
        /// never dropped or reordered, as they can be in NGO.
        /// </summary>
        public void SendNamedMessage(string name, ulong clientId, FastBufferWriter writer, NetworkDelivery delivery = NetworkDelivery.ReliableSequenced) => manager.Send(name, clientId, writer.stream.ToArray());
        public void SendNamedMessageToAll(string name, FastBufferWriter writer, NetworkDelivery delivery = NetworkDelivery.ReliableSequenced)
        {
            if (!manager.IsServer) { Debug.LogError("Only the server can send a named message to all."); return; }
            manager.Send(name, NetworkManager.All, writer.stream.ToArray());
        }
    }

    public sealed class NetworkManager : MonoBehaviour
    {
        public const ulong ServerClientId = 0;
        internal const ulong All = ulong.MaxValue;
        public static NetworkManager Singleton { get; private set; }
        // Stand-in: every connection is on 127.0.0.1 at the port that the start sets.
        public int Port = 7777;
        public bool IsServer { get; private set; }
        public bool IsClient { get; private set; }
        public bool IsHost => IsServer && IsClient;
        public bool IsListening => IsServer || IsClient;
        public ulong LocalClientId { get; private set; }
        public CustomMessagingManager CustomMessagingManager { get; private set; }
        // The host's clock; a client learns its offset when it connects.
        public NetworkTime ServerTime => new NetworkTime { Time = UnityEngine.Time.timeAsDouble + offset };
        double offset;
        TcpListener listener;
        TcpClient server;
        readonly Dictionary<ulong, TcpClient> clients = new Dictionary<ulong, TcpClient>();
        readonly ConcurrentQueue<(string name, ulong sender, byte[] data)> inbox = new ConcurrentQueue<(string, ulong, byte[])>();

        void Awake() { Singleton = this; CustomMessagingManager = new CustomMessagingManager(this); }
        void OnDestroy() { Shutdown(); if (Singleton == this) Singleton = null; }

        public bool StartHost()
        {
            try { listener = new TcpListener(IPAddress.Loopback, Port); listener.Start(); }
            catch (SocketException e) { Debug.LogError("Host failed: " + e.Message); return false; }
            IsServer = IsClient = true; LocalClientId = ServerClientId; offset = 0;
            var accepting = listener;
            new Thread(() => Accept(accepting)) { IsBackground = true }.Start();
            return true;
        }

        void Accept(TcpListener accepting)
        {
            try
            {
                for (ulong id = 1; ; id++)
                {
                    var client = accepting.AcceptTcpClient();
                    var welcome = new BinaryWriter(client.GetStream()); welcome.Write(id); welcome.Write(UnityEngine.Time.timeAsDouble); welcome.Flush();
                    lock (clients) clients[id] = client;
                    new Thread(() => Read(client, id)) { IsBackground = true }.Start();
                }
            }
            catch (Exception) { } // the listener was stopped
        }

        public bool StartClient()
        {
            try
            {
                server = new TcpClient(); server.Connect(IPAddress.Loopback, Port);
                var welcome = new BinaryReader(server.GetStream()); LocalClientId = welcome.ReadUInt64(); offset = welcome.ReadDouble() - UnityEngine.Time.timeAsDouble;
            }
            catch (Exception e) { Debug.LogError("Join failed: " + e.Message); server?.Close(); return false; }
            IsClient = true;
            var connection = server;
            new Thread(() => Read(connection, ServerClientId)) { IsBackground = true }.Start();
            return true;
        }

        void Read(TcpClient connection, ulong from)
        {
            try { var reader = new BinaryReader(connection.GetStream()); while (true) inbox.Enqueue((reader.ReadString(), from, reader.ReadBytes(reader.ReadInt32()))); }
            catch (Exception) { lock (clients) clients.Remove(from); }
        }

        internal void Send(string name, ulong target, byte[] data)
        {
            if (!IsListening) return;
            if (!IsServer) { if (target == ServerClientId) Write(server, name, data); return; }
            if (target == All || target == ServerClientId) inbox.Enqueue((name, ServerClientId, data));
            KeyValuePair<ulong, TcpClient>[] peers; lock (clients) peers = clients.ToArray();
            foreach (var peer in peers) if (target == All || target == peer.Key) Write(peer.Value, name, data);
        }

        static void Write(TcpClient connection, string name, byte[] data)
        {
            try { var writer = new BinaryWriter(connection.GetStream()); writer.Write(name); writer.Write(data.Length); writer.Write(data); writer.Flush(); }
            catch (Exception e) { Debug.LogWarning("Send failed: " + e.Message); }
        }

        /// <summary>Called by the frame: hands out what arrived before it began.</summary>
        internal void Deliver()
        {
            for (int n = inbox.Count; n > 0 && inbox.TryDequeue(out var m); n--)
                if (CustomMessagingManager.handlers.TryGetValue(m.name, out var handler))
                    try { handler(m.sender, new FastBufferReader(m.data)); } catch (Exception e) { Debug.LogError(m.name + ": " + e); }
        }

        public void Shutdown()
        {
            IsServer = IsClient = false;
            listener?.Stop(); listener = null; server?.Close(); server = null;
            lock (clients) { foreach (var c in clients.Values) c.Close(); clients.Clear(); }
            inbox.Clear();
        }
    }
}
