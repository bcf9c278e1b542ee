/*
 * Keeps a client clock that runs 90 ms behind the server's tick timeline, and releases buffered
 * entity snapshots once that clock reaches their tick time. init registers OnEnterWorld and
 * OnEntityUpdate with the game's network and OnRenderTick with its renderer. OnEnterWorld is
 * needed before snapshots arrive, because it sets msPerTick and clears all state. OnEntityUpdate
 * buffers each snapshot and re-anchors the clocks. OnRenderTick advances the clocks by each
 * frame's duration and calls UpdateTick, which passes due snapshots to the target callback.
 */
using System;
using System.Collections.Generic;
using Next.Game;
using Next.Packets;
using Next.Renderer;
using Next.Util;
using UnityEngine;
using TickCallback = Next.Renderer.TickCallback;

namespace Next.Network
{
    public class Replication
    {
        /// <summary>
        /// Last snapshot released by UpdateTick; null until then and again after OnEnterWorld.
        /// </summary>
        EntityUpdate currentTick;
        /// <summary>
        /// Snapshots received but not yet due, in arrival order.
        /// </summary>
        List<EntityUpdate> ticks;

        /// <summary>
        /// Client clock in ms on the server's tick timeline; tick N becomes due when this reaches N
        /// * msPerTick.
        /// </summary>
        double shiftedGameTime;
        bool receivedFirstTick;
        /// <summary>
        /// Estimated server time in ms: the latest tick's time plus ping, advanced by frame time
        /// between packets.
        /// </summary>
        double serverTime;
        double msPerTick;
        double msInThisTick;
        /// <summary>
        /// Called for each snapshot as it becomes due. UpdateTick calls it without a null check, so
        /// it must be set before any snapshot is due.
        /// </summary>
        TickUpdateCallback tickUpdateCallback;

        /// <summary>
        /// Optional; gets every snapshot as soon as it arrives, before buffering.
        /// </summary>
        TickUpdateCallback latestTickUpdateCallback;

        /// <summary>
        /// Frame time left over below one 20 ms step, used only for stutter counting.
        /// </summary>
        double msElapsed;

        double lastMsElapsed;

        double ping;
        double lastPing;



        /// <summary>
        /// Wall-clock time of the first snapshot; null until that snapshot arrives.
        /// </summary>
        DateTime? startTime;
        double startShiftedGameTime;

        int frameStutters;

        /// <summary>
        /// Durations of up to the last 10 frames, oldest first.
        /// </summary>
        List<double> frameTimes;

        bool interpolation = false;

        public Replication()
        {
            frameTimes = new List<double>();
            ticks = new List<EntityUpdate>();
        }

        public void init()
        {
            Game.Game.currentGame.network.AddEnterWorldHandler(OnEnterWorld);
            Game.Game.currentGame.network.AddEntityUpdateHandler(OnEntityUpdate);
            Game.Game.currentGame.renderer.AddTickCallback(OnRenderTick);
        }

        public void SetTargetTickUpdateCallback(TickUpdateCallback callback)
        {
            this.tickUpdateCallback = callback;
        }


        public void SetLatestTickUpdateCallback(TickUpdateCallback callback)
        {
            this.latestTickUpdateCallback = callback;
        }

        public double GetMsInThisTick()
        {
            return this.msInThisTick;
        }

        public float GetMsPerTick()
        {
            return (float)msPerTick;
        }

        /// <summary>
        /// Returns how many ms the client clock is past the start of a tick; the default adds a
        /// 2-tick offset. For example, with msPerTick 50, clock 5120 and tick 100: with the offset
        /// 5120 - 102 * 50 = 20, without it 5120 - 5000 = 120. A negative result means the tick is
        /// still ahead.
        /// </summary>
        public float GetMsSinceTick(uint tick, bool useInterpolationOffset = true)
        {
            if (useInterpolationOffset)
            {
                tick += 2;
            }

            return (float)(this.shiftedGameTime - (tick * this.msPerTick));
        }

        public double GetServerTime()
        {
            return this.serverTime;
        }

        public double GetClientTime()
        {
            return this.shiftedGameTime;
        }

        /// <summary>
        /// Client time from the wall clock rather than from summed frame times: the clock value at
        /// the first snapshot plus the real ms since then.
        /// </summary>
        public double GetRealClientTime()
        {
            if (this.startTime == null)
                return 0;
            var elapsed = (DateTime.Now - this.startTime.GetValueOrDefault()).TotalMilliseconds;
            return this.startShiftedGameTime + elapsed;
        }

        public int GetFrameStutters()
        {
            return frameStutters;
        }

        /// <summary>
        /// Frames per second over the last frames; 0 before any frame.
        /// </summary>
        public float GetFps()
        {
            double sum = 0;
            foreach (var i in frameTimes)
            {
                sum += i;
            }
            if (sum == 0)
            {
                return 0;
            }
            // For example, 10 frames totalling 200 ms give 1000 * 10 / 200 = 50.
            return (float)((1000f * frameTimes.Count) / sum);
        }

        public bool GetInterpolating()
        {
            return interpolation;
        }

        public long GetTickByteSize()
        {
            if (currentTick == null) return 0;
            return this.currentTick.byteSize;
        }

        public int GetTickEntities()
        {
            if (currentTick == null) return 0;
            return this.currentTick.entities.Count;
        }

        public int GetTickIndex()
        {
            if (currentTick == null) return 0;
            return (int)this.currentTick.tick;
        }

        public double GetLastMsElapsed()
        {
            return lastMsElapsed;
        }

        public void ResetClientLag()
        {
            // Snaps the frame-driven clock to the wall-clock estimate, dropping any difference
            // built up between the two.
            this.shiftedGameTime = GetRealClientTime();
        }

        private void OnRenderTick(double msElapsed)
        {
            this.msElapsed += msElapsed;
            this.lastMsElapsed = msElapsed;

            this.frameTimes.Add(msElapsed);
            if (this.frameTimes.Count > 10)
            {
                this.frameTimes.RemoveAt(0);
            }

            // Counts how many 20 ms steps the accumulated time covers; more than one step in a
            // single frame is a stutter. For example, a leftover of 5 plus a 38 ms frame is 43:
            // two steps, one stutter, 3 ms left over.
            var frame = 0;
            int interval = 20;
            while (this.msElapsed >= interval)
            {
                this.msElapsed -= interval;
                frame++;
            }
            if (frame > 1)
            {
                this.frameStutters++;
            }

            // Uses the parameter, the full frame time, not the leftover field of the same name.
            this.serverTime += msElapsed;
            this.shiftedGameTime += msElapsed;
            this.msInThisTick += msElapsed;

            this.UpdateTick();
        }

        private void UpdateTick()
        {
            // Releases every buffered snapshot whose tick time has been reached, in arrival order.
            // The i-- after RemoveAt keeps the next item from being skipped. If several are due,
            // currentTick ends as the last one released.
            for (int i = 0; i < ticks.Count; i++)
            {
                var tick = ticks[i];
                var tt = msPerTick * tick.tick;
                if (this.shiftedGameTime >= tt)
                {
                    this.currentTick = tick;
                    // Time into the released tick: a clock of 5030 with tick 100 at 50 ms per tick
                    // gives 30.
                    this.msInThisTick = this.shiftedGameTime - tt;
                    tickUpdateCallback(tick);
                    this.ticks.RemoveAt(i);
                    i--;
                }
            }

            if (this.currentTick != null)
            {

                // Interpolating while the clock is still before the next tick's start. For tick
                // 100 at 50 ms, the next tick starts at 5050, so a clock of 5030 interpolates and
                // 5060 does not.
                var nextTickTime = this.msPerTick * (this.currentTick.tick + 1);
                if (this.shiftedGameTime >= nextTickTime)
                {
                    interpolation = false;
                }
                else
                {
                    interpolation = true;
                }

                // Counts updates where the server estimate leads the client clock by less than
                // ping. Right after anchoring, it leads by ping plus 90.
                if ((this.serverTime - this.shiftedGameTime) < this.ping)
                {
                    ticksDesynced++;
                }
            }
        }

        public void OnEnterWorld(EnterWorldRespond data)
        {
            // A refused entry leaves all timing state unchanged.
            if (data.allowed == 0)
            {
                return;
            }
            uint tickRate = data.tickRate;
            Debug.Log("Effective tick rate:" + data.effectiveTickRate);

            // tickRate 20 gives 50, and 30 gives 33.3.
            this.msPerTick = (1000.0 / tickRate);
            // Full reset for a new world; the first snapshot after this re-anchors the clocks.
            this.ticks.Clear();
            this.currentTick = null;
            this.msInThisTick = 0;
            this.shiftedGameTime = 0;
            this.serverTime = 0;
            this.receivedFirstTick = false;
            this.msElapsed = 0;
            this.lastMsElapsed = 0;
            // In this class, ping is read from the adapter only here; every later snapshot uses
            // this value for serverTime.
            this.ping = Game.Game.currentGame.network.GetPing();
            this.lastPing = this.ping;
            this.startTime = null;
            this.startShiftedGameTime = 0;
            this.interpolation = false;
        }

        public void OnEntityUpdate(EntityUpdate data)
        {
            if(this.latestTickUpdateCallback != null){
                this.latestTickUpdateCallback(data);
            }

            // Server time is estimated as the tick's own time plus one ping.
            this.serverTime = (data.tick * this.msPerTick) + (ping);

            this.ticks.Add(data);

            if (!this.receivedFirstTick)
            {
                this.receivedFirstTick = true;
                this.startTime = DateTime.Now;

                Debug.LogFormat("Initializing replicator...");
                Debug.LogFormat("Start time: {0}", this.startTime);
                Debug.LogFormat("Tick index: {0}", data.tick);
                Debug.LogFormat("MS per tick: {0}", this.msPerTick);
                Debug.LogFormat("Ping: {0}ms", ping);

                // The first snapshot anchors the client clock 90 ms before its tick: tick 200 at
                // 50 ms per tick gives 10000 - 90 = 9910. The start values feed GetRealClientTime.
                this.shiftedGameTime = (data.tick * this.msPerTick) - 90;
                this.startShiftedGameTime = this.shiftedGameTime;
                clientTimeResets = 0;
            }
            else
            {
                // delta is how far the client clock is from where this tick says it should be. A
                // gap of 40 ms or more counts as desynced; any smaller gap restarts the run.
                var delta = (data.tick * this.msPerTick) - 90 - this.shiftedGameTime;
                if (Math.Abs(delta) >= 40)
                {
                    ticksDesyncedInRow++;
                }
                else
                {
                    ticksDesyncedInRow = 0;
                }
                // After 10 desynced snapshots in a row, the clock jumps to the target and
                // msInThisTick moves by the same amount. For example, clock 9850 and target 9910
                // both gain 60.
                if (ticksDesyncedInRow >= 10)
                {
                    Debug.LogFormat("Resetting client time");
                    Debug.LogFormat("Difference in client time: {0} ({1} -> {2})", delta, this.shiftedGameTime, (data.tick * this.msPerTick) - 90);
                    // Perform a reset
                    var oldShifted = this.shiftedGameTime;
                    this.shiftedGameTime = (data.tick * this.msPerTick) - 90;
                    this.msInThisTick += (this.shiftedGameTime - oldShifted);
                    clientTimeResets++;
                    this.ticksDesyncedInRow = 0;
                }
            }
        }

        /// <summary>
        /// Updates where the server estimate led the client clock by less than ping.
        /// </summary>
        int ticksDesynced;
        /// <summary>
        /// Consecutive snapshots with a clock gap of at least 40 ms; 10 in a row trigger a reset.
        /// </summary>
        int ticksDesyncedInRow;
        /// <summary>
        /// Client clock resets since the first snapshot.
        /// </summary>
        int clientTimeResets;
    }
}
