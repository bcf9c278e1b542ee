/*
 * Defines the entity snapshot payload. Entity keeps its attributes nullable so that null means the
 * attribute was not present in this update. fillField sets one attribute from a name and a loosely
 * typed value, converting numbers to the field's type. FillMissField then copies every attribute
 * still null from the entity's previous state. EntityUpdate groups one server tick's entities with
 * the tick index and a byte size, which Replication reports through its getters.
 */
using System;
using System.Collections.Generic;
using Next.Util;

namespace Next.Packets
{
    public class Entity
    {
        /// <summary>
        /// Nullable so that absent differs from zero: a field sent as 0 stays 0 through
        /// FillMissField, while a null one is filled in.
        /// </summary>
        public uint? uid;
        public string name;
        /// <summary>
        /// Position is a class, so filling it from last makes both entities share one Position
        /// object.
        /// </summary>
        public Position position;
        public uint? scale;
        public string model;
        public string entityClass;
        /// <summary>
        /// yaw and aimingYaw are signed, unlike the other integer fields, so negative values
        /// convert without OverflowException.
        /// </summary>
        public int? yaw;
        public uint? interpolatedYaw;
        public int? aimingYaw;
        public uint? health;
        public uint? maxHealth;
        public uint? energy;
        public uint? maxEnergy;
        public string reconnectSecret;
        public uint? score;
        public uint? armor;
        public uint? speedAttribute;
        public uint? damage;
        public uint? availableSkillPoints;
        public uint? collisionRadius;
        public uint? width;
        public uint? height;
        public uint? level;
        public uint? kills;
        public uint? dead;
        public float? timeDead;
        public uint? timeAlive;
        public uint? tier;
        public uint? teamId;
        public uint? dots;
        public uint? maxDots;
        public uint? totalDots;
        public uint? boosting;
        public uint? textureId;
        public uint? spawnTick;
        public uint? whirlPoolTick;
        public uint? animationDeadTick;
        public uint? invincible;
        public Byte? type;
        public float? reward;

        /// <summary>
        /// Fills only fields that are null, using the previous entity's values; fields set in this
        /// update win even when 0. For example, if this has health 80 and no maxHealth while last
        /// has 100 and 120, the result is 80 and 120. last must not be null, since every line reads
        /// from it.
        /// </summary>
        public void FillMissField(Entity last)
        {
            this.uid = this.uid ?? last.uid;
            // An empty string counts as present: ?? replaces only null, so a name of "" is not
            // taken from last.
            this.name = this.name ?? last.name;
            this.position = this.position ?? last.position;
            this.scale = this.scale ?? last.scale;
            this.model = this.model ?? last.model;
            this.entityClass = this.entityClass ?? last.entityClass;
            this.yaw = this.yaw ?? last.yaw;
            this.interpolatedYaw = this.interpolatedYaw ?? last.interpolatedYaw;
            this.aimingYaw = this.aimingYaw ?? last.aimingYaw;
            this.health = this.health ?? last.health;
            this.maxHealth = this.maxHealth ?? last.maxHealth;
            this.energy = this.energy ?? last.energy;
            this.maxEnergy = this.maxEnergy ?? last.maxEnergy;
            this.reconnectSecret = this.reconnectSecret ?? last.reconnectSecret;
            this.score = this.score ?? last.score;
            this.armor = this.armor ?? last.armor;
            this.speedAttribute = this.speedAttribute ?? last.speedAttribute;
            this.damage = this.damage ?? last.damage;
            this.availableSkillPoints = this.availableSkillPoints ?? last.availableSkillPoints;
            this.collisionRadius = this.collisionRadius ?? last.collisionRadius;
            this.width = this.width ?? last.width;
            this.height = this.height ?? last.height;
            this.level = this.level ?? last.level;
            this.kills = this.kills ?? last.kills;
            this.dead = this.dead ?? last.dead;
            this.timeDead = this.timeDead ?? last.timeDead;
            this.timeAlive = this.timeAlive ?? last.timeAlive;
            this.tier = this.tier ?? last.tier;
            this.teamId = this.teamId ?? last.teamId;
            this.dots = this.dots ?? last.dots;
            this.maxDots = this.maxDots ?? last.maxDots;
            this.totalDots = this.totalDots ?? last.totalDots;
            this.boosting = this.boosting ?? last.boosting;
            this.textureId = this.textureId ?? last.textureId;
            this.spawnTick = this.spawnTick ?? last.spawnTick;
            this.whirlPoolTick = this.whirlPoolTick ?? last.whirlPoolTick;
            this.animationDeadTick = this.animationDeadTick ?? last.animationDeadTick;
            this.type = this.type ?? last.type;
            this.reward = this.reward ?? last.reward;
            this.invincible = this.invincible ?? last.invincible;
        }

        /// <summary>
        /// Sets the one field whose name matches exactly (ordinal, case-sensitive); an unknown name
        /// changes nothing. Numeric fields go through Convert, so a double rounds to nearest with
        /// ties to even (2.5 becomes 2, 3.5 becomes 4). A negative or too large value throws
        /// OverflowException, and a null val becomes 0 rather than staying absent.
        /// </summary>
        public void fillField(string name, object val)
        {
            if (name.Equals("uid"))
            {
                this.uid = Convert.ToUInt32(val);
            }
            else if (name.Equals("name"))
            {
                this.name = (string)val;
            }
            else if (name.Equals("position"))
            {
                // A cast, not a conversion: val must already be a Next.Packets.Position, or
                // InvalidCastException is thrown.
                this.position = (Next.Packets.Position)val;
            }
            else if (name.Equals("scale"))
            {
                this.scale = Convert.ToUInt32(val);
            }
            else if (name.Equals("model"))
            {
                this.model = (string)val;
            }
            else if (name.Equals("entityClass"))
            {
                this.entityClass = (string)val;
            }
            else if (name.Equals("yaw"))
            {
                this.yaw = Convert.ToInt32(val);
            }
            else if (name.Equals("interpolatedYaw"))
            {
                this.interpolatedYaw = Convert.ToUInt32(val);
            }
            else if (name.Equals("aimingYaw"))
            {
                this.aimingYaw = Convert.ToInt32(val);
            }
            else if (name.Equals("health"))
            {
                this.health = Convert.ToUInt32(val);
            }
            else if (name.Equals("maxHealth"))
            {
                this.maxHealth = Convert.ToUInt32(val);
            }
            else if (name.Equals("energy"))
            {
                this.energy = Convert.ToUInt32(val);
            }
            else if (name.Equals("maxEnergy"))
            {
                this.maxEnergy = Convert.ToUInt32(val);
            }
            else if (name.Equals("reconnectSecret"))
            {
                this.reconnectSecret = (string)val;
            }
            else if (name.Equals("score"))
            {
                this.score = Convert.ToUInt32(val);
            }
            else if (name.Equals("armor"))
            {
                this.armor = Convert.ToUInt32(val);
            }
            else if (name.Equals("speedAttribute"))
            {
                this.speedAttribute = Convert.ToUInt32(val);
            }
            else if (name.Equals("damage"))
            {
                this.damage = Convert.ToUInt32(val);
            }
            else if (name.Equals("availableSkillPoints"))
            {
                this.availableSkillPoints = Convert.ToUInt32(val);
            }
            else if (name.Equals("collisionRadius"))
            {
                this.collisionRadius = Convert.ToUInt32(val);
            }
            else if (name.Equals("width"))
            {
                this.width = Convert.ToUInt32(val);
            }
            else if (name.Equals("height"))
            {
                this.height = Convert.ToUInt32(val);
            }
            else if (name.Equals("level"))
            {
                this.level = Convert.ToUInt32(val);
            }
            else if (name.Equals("kills"))
            {
                this.kills = Convert.ToUInt32(val);
            }
            else if (name.Equals("dead"))
            {
                this.dead = Convert.ToUInt32(val);
            }
            else if (name.Equals("timeDead"))
            {
                // timeDead and reward are the only single-precision fields, so doubles lose
                // precision beyond about 7 significant digits.
                this.timeDead = Convert.ToSingle(val);
            }
            else if (name.Equals("timeAlive"))
            {
                this.timeAlive = Convert.ToUInt32(val);
            }
            else if (name.Equals("tier"))
            {
                this.tier = Convert.ToUInt32(val);
            }
            else if (name.Equals("teamId"))
            {
                this.teamId = Convert.ToUInt32(val);
            }
            else if (name.Equals("dots"))
            {
                this.dots = Convert.ToUInt32(val);
            }
            else if (name.Equals("maxDots"))
            {
                this.maxDots = Convert.ToUInt32(val);
            }
            else if (name.Equals("totalDots"))
            {
                this.totalDots = Convert.ToUInt32(val);
            }
            else if (name.Equals("boosting"))
            {
                this.boosting = Convert.ToUInt32(val);
            }
            else if (name.Equals("textureId"))
            {
                this.textureId = Convert.ToUInt32(val);
            }
            else if (name.Equals("spawnTick"))
            {
                this.spawnTick = Convert.ToUInt32(val);
            }
            else if (name.Equals("whirlPoolTick"))
            {
                this.whirlPoolTick = Convert.ToUInt32(val);
            }
            else if (name.Equals("animationDeadTick"))
            {
                this.animationDeadTick = Convert.ToUInt32(val);
            }
            else if (name.Equals("type"))
            {
                // Convert.ToByte throws OverflowException for values above 255.
                this.type = Convert.ToByte(val);
            }
            else if (name.Equals("reward"))
            {
                this.reward = Convert.ToSingle(val);
            }
            else if (name.Equals("invincible"))
            {
                this.invincible = Convert.ToUInt32(val);
                // This field alone also logs its new value when set.
                UnityEngine.Debug.Log("invincible :" + invincible.Value);
            }
        }
    }

    public class EntityUpdate : NetworkMessagePackets
    {
        /// <summary>
        /// Tick index; Replication multiplies it by msPerTick to place the snapshot in time.
        /// </summary>
        public uint tick;
        /// <summary>
        /// Entities keyed by a uint id; Replication.GetTickEntities reports the count.
        /// </summary>
        public Dictionary<uint, Entity> entities;
        /// <summary>
        /// Reported as is by Replication.GetTickByteSize.
        /// </summary>
        public long byteSize;
    }
}
