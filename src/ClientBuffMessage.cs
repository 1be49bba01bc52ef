/*
 * Carries a request to set one buff's stack count on a networked character. The request is encoded
 * as network id, buff index and count, and it is applied only when the server receives it.
 */
using R2API.Networking.Interfaces;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace SeekingTheVoid
{
    public class ClientBuffMessage : INetMessage
    {
        private NetworkInstanceId netId;
        private BuffIndex buffIdx;
        private int number;

        public ClientBuffMessage()
        {
        }

        public ClientBuffMessage(NetworkInstanceId netId, BuffIndex buffIdx, int number)
        {
            this.netId = netId;
            this.buffIdx = buffIdx;
            this.number = number;
        }
        /// <summary>
        /// Reads the fields in the same order Serialize writes them, so the two methods must change
        /// together.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            netId = reader.ReadNetworkId();
            buffIdx = reader.ReadBuffIndex();
            number = reader.ReadInt32();
        }

        public void OnReceived()
        {
            // Only the server applies the count; on a client, receiving the message does nothing.
            if (NetworkServer.active)
            {
                GameObject networkedObject = Util.FindNetworkObject(netId);
                // If the id no longer resolves to an object, the message is dropped.
                if (!networkedObject)
                {
                    return;
                }

                CharacterBody body = networkedObject.GetComponent<CharacterBody>();
                // Sets an absolute count, so a repeated message gives the same result.
                body.SetBuffCount(buffIdx, number);
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(netId);
            writer.WriteBuffIndex(buffIdx);
            writer.Write(number);
        }
    }
}
