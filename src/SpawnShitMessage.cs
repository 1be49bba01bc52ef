/*
 * Asks the server to spawn a coral pickup orb near a point and link it to an owning network
 * object. The server lifts the point by a random height and instantiates the orb. It then attaches
 * the owner's body, which drives the distance-based despawn. Finally it spawns the orb over the
 * network and plays a spawn effect on it.
 */
using System;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using R2API.Networking.Interfaces;

namespace SeekingTheVoid
{
    public class SpawnShitMessage : INetMessage
    {
        private Vector3 position;
        private NetworkInstanceId owner;

        public SpawnShitMessage()
        {
        }

        public SpawnShitMessage(Vector3 position, NetworkInstanceId owner)
        {
            this.position = position;
            this.owner = owner;
        }

        /// <summary>
        /// Reads position, then owner, matching the order Serialize writes them.
        /// </summary>
        public void Deserialize(NetworkReader reader)
        {
            position = reader.ReadVector3();
            owner = reader.ReadNetworkId();
        }

        public void OnReceived()
        {
            if (NetworkServer.active)
            {
                // Raises the point by 3.5 to 5 units; a point at height 10 yields 13.5 to 15.
                position = position + new Vector3(0.0f, UnityEngine.Random.Range(3.5f, 5f), 0.0f);
                GameObject orbObject = UnityEngine.Object.Instantiate<GameObject>(CoastalCoral.CCPickupOrb, position, Quaternion.identity);
                GameObject networkedObject = Util.FindNetworkObject(owner);
                // If the owner is not found, the orb still spawns, but without ownerBody it is
                // never removed for distance.
                if (networkedObject)
                {
                    orbObject.GetComponent<CoastalCoralPickup>().ownerBody = networkedObject.GetComponent<CharacterBody>();
                }
                // The orb must be network-spawned before the effect refers to it.
                NetworkServer.Spawn(orbObject);
                EffectData effectData = new EffectData();
                effectData.origin = position;
                effectData.SetNetworkedObjectReference(orbObject);
                EffectManager.SpawnEffect(CoastalCoral.CCSpawnVFX, effectData, true);
            }
        }

        public void Serialize(NetworkWriter writer)
        {
            writer.Write(position);
            writer.Write(owner);
        }
    }
}
