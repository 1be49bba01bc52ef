// Stand-in for Unity's networking (UNet) as the game uses it. The host is a listen server, both
// server and client in one process: objects are spawned into a table by id, and messages are
// written to bytes and read back here.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine.Networking
{
    public struct NetworkInstanceId
    {
        public NetworkInstanceId(uint value)
        {
            Value = value;
        }

        public uint Value { get; }

        public override string ToString() => Value.ToString();
    }

    public class NetworkIdentity : MonoBehaviour
    {
        /// <summary>
        /// A writable field in this stub; in Unity, netId is a read-only property that spawning
        /// assigns.
        /// </summary>
        public NetworkInstanceId netId;
        public bool localPlayerAuthority;

        private void OnDestroy()
        {
            if (NetworkServer.objects.TryGetValue(netId, out NetworkIdentity spawned) && spawned == this)
            {
                NetworkServer.objects.Remove(netId);
            }
        }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public NetworkInstanceId netId => GetComponent<NetworkIdentity>().netId;
        public bool localPlayerAuthority => GetComponent<NetworkIdentity>().localPlayerAuthority;
    }

    public static class NetworkServer
    {
        private static uint lastId;

        /// <summary>Set by the host.</summary>
        public static bool active;

        public static readonly Dictionary<NetworkInstanceId, NetworkIdentity> objects = new Dictionary<NetworkInstanceId, NetworkIdentity>();

        /// <summary>
        /// Spawns even when active is false and throws when the object lacks a NetworkIdentity;
        /// Unity's NetworkServer.Spawn instead logs an error and returns without spawning in both
        /// cases.
        /// </summary>
        public static void Spawn(GameObject obj)
        {
            NetworkIdentity identity = obj.GetComponent<NetworkIdentity>();
            if (!identity)
            {
                throw new InvalidOperationException(obj.name + " has no NetworkIdentity and cannot be spawned");
            }
            identity.netId = new NetworkInstanceId(++lastId);
            objects[identity.netId] = identity;
        }
    }

    public class NetworkWriter
    {
        private readonly MemoryStream stream = new MemoryStream();
        private readonly BinaryWriter writer;

        public NetworkWriter()
        {
            writer = new BinaryWriter(stream);
        }

        public void Write(int value) => writer.Write(value);
        public void Write(float value) => writer.Write(value);
        public void Write(NetworkInstanceId value) => writer.Write(value.Value);

        public void Write(Vector3 value)
        {
            Write(value.x);
            Write(value.y);
            Write(value.z);
        }

        public byte[] ToArray() => stream.ToArray();
    }

    public class NetworkReader
    {
        private readonly BinaryReader reader;

        public NetworkReader(byte[] buffer)
        {
            reader = new BinaryReader(new MemoryStream(buffer));
        }

        public int ReadInt32() => reader.ReadInt32();
        public float ReadSingle() => reader.ReadSingle();
        public NetworkInstanceId ReadNetworkId() => new NetworkInstanceId(reader.ReadUInt32());
        public Vector3 ReadVector3() => new Vector3(ReadSingle(), ReadSingle(), ReadSingle());
    }
}
