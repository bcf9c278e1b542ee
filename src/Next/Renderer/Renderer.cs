/*
 * Builds a fixed tree of entity nodes: a scene root holding an entities group and a ui group, with
 * the entities group split into ground, scenery, npcs, projectiles and players layers. Add and
 * Remove route network entities to a layer by class string, and any unmatched class goes to npcs.
 * Other nodes are only logged. Update runs once per frame: the first call records a start time,
 * and each later call passes the frame's delta in milliseconds to every registered tick callback,
 * in the order they were registered.
 */
using System.Collections.Generic;
using UnityEngine;
using Next.EntityPkg;
using Next.Util;

namespace Next.Renderer {
    public class Renderer {

        public const string CLASS_PROP = "Prop";
        public const string CLASS_PROJECTILE = "Projectile";
        public const string CLASS_PLAYER = "Player";
        public const string CLASS_NPC = "Npc";

        protected EntityNode scene;
		public EntityNode followObject;
		public readonly EntityNode entities;
		public readonly EntityNode ground;
		public readonly EntityNode scenery;
		public readonly EntityNode npcs;
		public readonly EntityNode projectiles;
		public readonly EntityNode players;
		public readonly EntityNode ui;

		/// <summary>
		/// Start time in milliseconds; zero means Update has not run yet.
		/// </summary>
		private long firstPerformance;
		/// <summary>
		/// Elapsed time as of the previous Update, so each call can measure its own frame span.
		/// </summary>
		private long lastMsElapsed;

        protected List<TickCallback> tickCallbacks;

        public Renderer() {

            this.tickCallbacks = new List<TickCallback>();

			// NOTE: The order in which these objects are created and attached is
			// important.
            this.scene = new EntityNode();

            this.entities = new EntityNode();

            this.ui = new EntityNode();

			this.ground = new EntityNode();
			this.entities.AddAttachment(this.ground);
			this.scenery = new EntityNode();
			this.entities.AddAttachment(this.scenery);
			this.npcs = new EntityNode();
			this.entities.AddAttachment(this.npcs);
			this.projectiles = new EntityNode();
			this.entities.AddAttachment(this.projectiles);
			this.players = new EntityNode();
			this.entities.AddAttachment(this.players);

			this.scene.AddAttachment(this.entities);
			this.scene.AddAttachment(this.ui);
		}

		public void AddTickCallback(TickCallback callback) {
			this.tickCallbacks.Add(callback);
		}

        public void Update() {

            // The first call only stores the start time and returns, so callbacks first run on the
            // second Update.
            if (this.firstPerformance == 0) {
                this.firstPerformance = Util.Util.GetNowInMillsecond();
                return;
			}

			long now = Util.Util.GetNowInMillsecond();
			long elapsed = now - this.firstPerformance;
			// For example, with a start of 1000, a previous elapsed of 500 and a now of 1520,
			// elapsed is 520 and msElapsed is 20.
			long msElapsed = elapsed - this.lastMsElapsed;
			this.lastMsElapsed = elapsed;

			foreach(TickCallback callback in this.tickCallbacks) {
				// Time.deltaTime is in seconds, so 0.016 becomes 16 ms.
				callback(Time.deltaTime * 1000d);
			}

        }

        /// <summary>
        /// The layer comes from the caller's entityClass, not from the entity. Remove looks up
        /// GetEntityClass instead, so the two must match or Remove targets a different layer.
        /// </summary>
        public void Add(EntityNode data, string entityClass = "") {
            if(data is NetworkEntity) {
				switch(entityClass) {
                    case CLASS_PROP:
                        scenery.AddAttachment(data);
						break;
                    case CLASS_PROJECTILE:
                        projectiles.AddAttachment(data);
						break;
                    case CLASS_NPC:
                        npcs.AddAttachment(data);
						break;
                    case CLASS_PLAYER:
						players.AddAttachment(data);
						break;
                    default:
                        npcs.AddAttachment(data);
                        break;
                }
            } else {
                Debug.LogError("unkonwn entity type");
            }
        }

        public void Remove(EntityNode data) {
            if(data is NetworkEntity) {
                NetworkEntity networkData = (NetworkEntity)data;
				switch(networkData.GetEntityClass()) {
                    case CLASS_PROP:
                        scenery.RemoveAttachment(data);
						break;
                    case CLASS_PROJECTILE:
                        projectiles.RemoveAttachment(data);
						break;
                    case CLASS_NPC:
                        npcs.RemoveAttachment(data);
						break;
                    case CLASS_PLAYER:
						players.RemoveAttachment(data);
						break;
                    default:
                        npcs.RemoveAttachment(data);
                        break;
                }
            } else {
                Debug.LogError("unkonwn entity type");
            }
        }

        /// <summary>
        /// Only stores the node; nothing in this class reads followObject.
        /// </summary>
        public void Follow(EntityNode node) {
            this.followObject = node;
        }
    }
}
