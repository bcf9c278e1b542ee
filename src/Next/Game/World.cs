/*
 * Keeps the client's entities keyed by uid and brings them in line with each snapshot the
 * Replication object delivers to OnEntityUpdate. Entities missing from a snapshot lose their model
 * and are dropped, present ones get the new tick, and new uids get a NetworkEntity with a model.
 * The enter-world reply sets map size, tick timing and the local uid. OnRendererTick moves every
 * entity each frame using the replicator's time into the current tick.
 */
using Next.EntityPkg;
using Next.Input;
using Next.Network;
using Next.Packets;
using Next.Renderer;
using System.Collections.Generic;
using UnityEngine;

namespace Next.Game
{
    public class World
    {
        protected Dictionary<uint, NetworkEntity> entities;

        protected bool inWorld;

        protected uint myUid;

        // World width
        public int width;

        // World height
        public int height;

        public string effectiveDisplayName;

        protected uint tickRate;

        protected float msPerTick;

        protected NetworkAdapter network;

        protected Renderer.Renderer renderer;

        protected Replication replicator;

        protected LocalPlayer localPlayer;

        private List<uint> tmpRemoveList = new List<uint>(3);

        /// <summary>
        /// Reads network and renderer from currentGame, so Game.Init must create those first.
        /// </summary>
        public World()
        {
            entities = new Dictionary<uint, NetworkEntity>(200);
            network = Game.currentGame.network;
            renderer = Game.currentGame.renderer;
            replicator = new Replication();
            localPlayer = new LocalPlayer();
        }

        public void Init()
        {
            replicator.SetTargetTickUpdateCallback(OnEntityUpdate);
            replicator.init();
            network.AddEnterWorldHandler(OnEnterWorld);
        }

        public float GetMsPerTick()
        {
            return msPerTick;
        }

        protected void OnEntityUpdate(EntityUpdate data)
        {
            // Remove entities
            foreach (var kv in entities)
            {
                Entity tick;
                if (!data.entities.TryGetValue(kv.Key, out tick))
                {
                    RemoveEntity(kv.Key);
                    kv.Value.cleanModel();
                    // Removal waits until after the loop, because removing from a dictionary while
                    // enumerating it throws.
                    tmpRemoveList.Add(kv.Key);
                }
                else
                {
                    UpdateEntity(kv.Value, tick);
                }
            }


            foreach (var uid in tmpRemoveList)
            {
                entities.Remove(uid);
            }
            // Cleared so the reused list starts empty for the next snapshot.
            tmpRemoveList.Clear();

            // Add or update entities
            foreach (var kv in data.entities)
            {
                NetworkEntity networkEntity;
                // Entities already present were updated in the first loop; only new uids are
                // created here, with their tick as the first target.
                if (!entities.TryGetValue(kv.Key, out networkEntity))
                {
                    networkEntity = CreateEntity(kv.Value);    // Get client entity from server tick
                }

                // The local player also receives the tick of its entity, whether new or existing.
                if (localPlayer != null && localPlayer.GetEntity() == networkEntity)
                {
                    localPlayer.SetTargetTick(kv.Value);
                }
            }
        }

        public Replication GetReplicator()
        {
            return replicator;
        }

        public LocalPlayer getLocalPlayer()
        {
            return localPlayer;
        }

        public bool GetInWorld()
        {
            return inWorld;
        }

        protected void OnEnterWorld(EnterWorldRespond data)
        {
            // A rejected entry leaves size, timing and myUid unchanged.
            if (data.allowed == 0)
                return;
            width = (int)data.x2;
            height = (int)data.y2;
            tickRate = data.tickRate;
            // For example, a tickRate of 20 gives 50 ms per tick.
            msPerTick = 1000f / data.tickRate;
            inWorld = true;
            myUid = data.uid;
        }

        protected NetworkEntity CreateEntity(Entity data)
        {
            var networkEntity = LoadEntity(data);

            // myUid is 0 until the enter-world reply. The matching entity becomes the local player
            // and the camera follow object.
            if (data.uid.Value == myUid)
            {
                localPlayer.SetEntity(networkEntity);
                Game.currentGame.followObject = networkEntity;
            }

            entities[data.uid.Value] = networkEntity;
            return networkEntity;
        }

        protected void UpdateEntity(NetworkEntity networkEntity, Entity data)
        {
            networkEntity.SetTargetTick(data);
        }

        protected void RemoveEntity(uint uid)
        {
        }

        protected NetworkEntity LoadEntity(Entity data)
        {
            var modelName = data.model;
            var networkEntity = new NetworkEntity(data);
            networkEntity.refreshModel(modelName, data);


            return networkEntity;
        }

        public void OnRendererTick()
        {
            // The same time into the tick is used for every entity.
            double msInThisTick = replicator.GetMsInThisTick();
            foreach (var entity in entities)
            {
                entity.Value.Tick((float)msInThisTick, msPerTick);
            }
        }
    }

}
