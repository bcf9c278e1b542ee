/*
 * Client-side copy of one server entity: it takes a stream of snapshot ticks and interpolates
 * between the last two. SetTargetTick moves the previous target into fromTick and keeps the new
 * tick as the target, and it reloads the view model when the model name changes. Tick then places
 * position and yaw between the two ticks. The entity stays invisible until a second tick arrives,
 * because Tick needs both ticks. The resulting postion, yaw and scale are what a bound
 * NetworkModel reads to place itself.
 */
using Next.Packets;
using UnityEngine;
using Next.Renderer;
using Next.Util;

namespace Next.EntityPkg

{
    public class NetworkEntity : EntityNode
    {
        /// <summary>
        /// Copied from the first tick, and stamped on each model that refreshModel loads.
        /// </summary>
        public uint uid;

        protected NetworkModel currentModel;
        private string entityClass;
        private Vector2 gridSize = new Vector2(1.0f, 1.0f);
        private Entity fromTick;
        private Entity targetTick;
        /// <summary>
        /// Server-space position written by Tick; NetworkModel converts it to client space before
        /// drawing.
        /// </summary>
        public Vector2 postion = new Vector2(0.0f, 0.0f);
        public float yaw;
        public float scale;

        /// <summary>
        /// The tick passed here becomes the first target, and fromTick is left null.
        /// </summary>
        public NetworkEntity(Entity tick)
        {
            uid = tick.uid.Value;

            SetShouldCull(true);
            // Init with invisible status
            SetVisible(false);
            SetTargetTick(tick);
        }

        public NetworkModel GetModel()
        {
            return currentModel;
        }

        public void SetModel(NetworkModel model)
        {
            currentModel = model;
        }

        public string GetEntityClass()
        {
            return entityClass;
        }

        public void OverrideFromTick(Entity tick)
        {
            fromTick = tick;
        }

        public void OverrideTargetTick(Entity tick)
        {
            targetTick = tick;
        }

        public Entity GetTargetTick()
        {
            return targetTick;
        }

        public Entity GetFromTick()
        {
            return fromTick;
        }

        public void SetTargetTick(Entity tick)
        {
            // First time add the tick
            if (targetTick == null)
            {
                // On the first tick only the class and target are set. fromTick stays null, so
                // Tick does nothing until the next tick. No model is loaded here; World.LoadEntity
                // calls refreshModel after construction.
                entityClass = tick.entityClass;
                targetTick = tick;
                return;
            }

            // Fill the miss fields of the new tick
            tick.FillMissField(targetTick);

            // Change target and fromTick
            fromTick = targetTick;
            // After this shift, fromTick holds the previous target. The new tick, already
            // completed from that target by FillMissField, is the target.
            targetTick = tick;

            // Update variables
            if (tick.scale.HasValue)
            {
                // Scale changes only when the tick carries one; otherwise the last value stays.
                SetScale((float)tick.scale.Value);
            }

            // Compares the model names of the two ticks; a change disposes the old model and loads
            // the new one.
            if (fromTick.model != targetTick.model)
            {
                refreshModel(targetTick.model, targetTick);
            }

            entityClass = targetTick.entityClass;
        }

        private void addMissTickFields(Entity tick, Entity lastTick)
        {
            tick.FillMissField(lastTick);
        }

        public bool IsLocal()
        {
            return false;
        }

        /// <summary>
        /// Any existing model is removed first. If the loader returns null, an error is logged and
        /// the entity is left with no model.
        /// </summary>
        public void refreshModel(string networkModelName, Entity data)
        {
            cleanModel();
            var model = Next.Game.Game.currentGame.GetModelLoader().LoadModel(networkModelName, data);
            if (model == null)
            {
                Debug.LogError("Attempted to create unkonw model: " + networkModelName);
                return;
            }

            currentModel = model;
            currentModel.uid = uid;
            currentModel.SetEntity(this);
        }

        /// <summary>
        /// Returns the model to the loader and clears the reference, so a later call with no model
        /// does nothing.
        /// </summary>
        public void cleanModel()
        {
            if (currentModel != null)
            {
                Next.Game.Game.currentGame.GetModelLoader().RemoveModel(currentModel);
                currentModel = null;
            }
        }

        /// <summary>
        /// Runs every renderer frame. With msPerTick 50 and 20 ms into the tick, ratio is 0.4, and
        /// that ratio is passed to Lerp for both axes. Rotation is not given the ratio, and it
        /// reads yaw.Value from both ticks, so both ticks need a yaw.
        /// </summary>
        public void Tick(float msInThisTick, float msPerTick)
        {
            if (fromTick == null)
            {
                // wait second tick
                return;
            }

            // Visibility is turned on only once two ticks exist.
            SetVisible(true);
            var ratio = msInThisTick / msPerTick;
            // Apply position interpolation
            SetPositionX(Util.Util.Lerp((float)fromTick.position.x, (float)targetTick.position.x, ratio));
            SetPositionY(Util.Util.Lerp((float)fromTick.position.y, (float)targetTick.position.y, ratio));
            // apply rotation interpolation
            SetRotation(Util.Util.interpolateYaw(targetTick.yaw.Value, fromTick.yaw.Value));
        }

        public void SetPositionX(float x)
        {
            postion.x = x;
        }

        public void SetPositionY(float y)
        {
            postion.y = y;
        }

        public void SetRotation(float yaw)
        {
            this.yaw = yaw;
        }

        public void SetScale(float scale)
        {
            this.scale = scale;
        }
    }
}
