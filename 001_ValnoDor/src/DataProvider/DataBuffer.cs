/*
 * Holds a rolling window of readout chunks and assembles their latest samples into one readout.
 * Add enqueues a chunk and drops the oldest once more than Capacity chunks are held. Take reads
 * every queued chunk without removing any. It joins each per-channel array in queue order, keeps
 * only the trailing samples, and then sets the sensor geometry from its arguments.
 */
using ValnoDor.ApplicationLogic;
using ValnoDor.Models.Entities;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace ValnoDor.DataProvider
{
    public class DataBuffer : IBufferable<ReadoutsEntity>
    {
        private ConcurrentQueue<ReadoutsEntity> list;
        /// <summary>
        /// Chunk count kept beside the queue. It rises on each Add and falls only when a trimming
        /// dequeue succeeds, so Capacity counts chunks, not samples.
        /// </summary>
        private int count;

        public DataBuffer(int Capacity)
        {
            this.Capacity = Capacity;
            list = new ConcurrentQueue<ReadoutsEntity>();
        }

        public int Capacity { get; }

        public void Add(ReadoutsEntity entity)
        {
            // The entity is enqueued before the trim, so the queue briefly holds Capacity + 1
            // chunks.
            list.Enqueue(entity);
            count++;
            ReadoutsEntity tmp;
            if (count > Capacity)
            {
                if (list.TryDequeue(out tmp))
                    count--;
            }
        }

        /// <summary>
        /// Each channel is flattened across chunks from oldest to newest, reversed, cut to
        /// numberOfSamples and reversed back, which gives the newest samples in time order. For
        /// example, TimeStamp chunks [1,2,3] and [4,5] with numberOfSamples 4 give [2,3,4,5], and
        /// fewer stored samples than requested returns them all. The defaults 420 and 520 put X1 at
        /// -210, X2 at 210, Y1 at 260 and Y2 at -260.
        /// </summary>
        public ReadoutsEntity Take(int numberOfSamples = 800, float sensorSpacingX = 420,
            float sensorSpacingY = 520, float platesDistance = 5)
        {
            // Each channel enumerates the queue separately, and ConcurrentQueue enumerates a
            // snapshot taken at that moment, so an Add during Take does not throw. Take leaves the
            // foot position fields unset.
            return new ReadoutsEntity
            {
                TimeStamp = list.SelectMany(x => x.TimeStamp).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                SensorX1 = -sensorSpacingX / 2,
                SensorX2 = sensorSpacingX / 2,
                SensorY1 = sensorSpacingY / 2,
                SensorY2 = -sensorSpacingY / 2,
                Distance = platesDistance,
                Fx1 = list.SelectMany(x => x.Fx1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Fx2 = list.SelectMany(x => x.Fx2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Fy1 = list.SelectMany(x => x.Fy1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Fy2 = list.SelectMany(x => x.Fy2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Fz1 = list.SelectMany(x => x.Fz1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Fz2 = list.SelectMany(x => x.Fz2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Mx1 = list.SelectMany(x => x.Mx1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Mx2 = list.SelectMany(x => x.Mx2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                My1 = list.SelectMany(x => x.My1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                My2 = list.SelectMany(x => x.My2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Mz1 = list.SelectMany(x => x.Mz1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Mz2 = list.SelectMany(x => x.Mz2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Tz1 = list.SelectMany(x => x.Tz1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Tz2 = list.SelectMany(x => x.Tz2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFx1 = list.SelectMany(x => x.CoFx1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFx2 = list.SelectMany(x => x.CoFx2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFy1 = list.SelectMany(x => x.CoFy1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFy2 = list.SelectMany(x => x.CoFy2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFxy1 = list.SelectMany(x => x.CoFxy1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                CoFxy2 = list.SelectMany(x => x.CoFxy2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Left_raw_Fz1 = list.SelectMany(x => x.Left_raw_Fz1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Left_raw_Fz2 = list.SelectMany(x => x.Left_raw_Fz2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Left_raw_Fz3 = list.SelectMany(x => x.Left_raw_Fz3).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Left_raw_Fz4 = list.SelectMany(x => x.Left_raw_Fz4).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Right_raw_Fz1 = list.SelectMany(x => x.Right_raw_Fz1).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Right_raw_Fz2 = list.SelectMany(x => x.Right_raw_Fz2).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Right_raw_Fz3 = list.SelectMany(x => x.Right_raw_Fz3).Reverse().Take(numberOfSamples).Reverse().ToArray(),
                Right_raw_Fz4 = list.SelectMany(x => x.Right_raw_Fz4).Reverse().Take(numberOfSamples).Reverse().ToArray()
            };
        }
    }
}
