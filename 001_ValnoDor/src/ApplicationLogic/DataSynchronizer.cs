/*
 * Lazily pairs each readout timestamp with the camera frame whose timestamp is nearest, after
 * scaling the readout value by 125000000 and the offset by 125000; an empty camera buffer makes
 * Aggregate throw.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ValnoDor.Models;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic
{
    public static class DataSynchronizer
    {
        public static IEnumerable<CameraFrame> SynchronizeCamera(this IEnumerable<CameraFrame> cameraBuffer, ReadoutsEntity readouts, long offset = 0)
        {
            foreach (var s in readouts.TimeStamp)
            {
                var readoutsTimestamp = s * 125000000 + offset * 125000;

                yield return cameraBuffer.Aggregate((x, y) => Math.Abs(x.TimeStamp - readoutsTimestamp) < Math.Abs(y.TimeStamp - readoutsTimestamp) ? x : y);
            }
        }
    }
}
