/*
 * Summarises a readouts sample per foot. It keeps the mean centre-of-pressure coordinates, and a
 * foot angle taken from the line between the mean point of the half of CoP points with the lowest
 * Y and the mean of the half with the highest Y.
 */
using System;
using System.Linq;
using System.Windows;
using ValnoDor.Models.Entities;

namespace ValnoDor.ApplicationLogic
{
    public class FeetSynchronizer
    {
        public double AngleLeft => _angleLeft;

        public double CopXLeft => _copXLeft;

        public double CopYLeft => _copYLeft;

        public double AngleRight => _angleRight;

        public double CopXRight => _copXRight;

        public double CopYRight => _copYRight;

        public FeetSynchronizer(ReadoutsEntity sample)
        {
            _copXLeft = sample.LeftCoPXCoordinate.Average();
            _copYLeft = sample.LeftCoPYCoordinate.Average();
            _copXRight = sample.RightCoPXCoordinate.Average();
            _copYRight = sample.RightCoPYCoordinate.Average();

            var lSortedlCoP = sample.LeftCoP.OrderBy(x => x.Y);
            var rSortedlCoP = sample.RightCoP.OrderBy(x => x.Y);

            // Each foot is split at half its own count. With 10 points, front is the 5 highest Y
            // and back the 5 lowest. With fewer than two points the halves are empty and Average
            // throws.
            var minCountItems = lSortedlCoP.Count()/2;
            // An odd count leaves the middle point out of both halves: 11 points give halves of 5.
            var minCountItemsRight = rSortedlCoP.Count()/2;

            var leftFrontAx = lSortedlCoP.Reverse().Take(minCountItems).Average(x => x.X);
            var leftBackAx = lSortedlCoP.Take(minCountItems).Average(x => x.X);

            var leftFrontAy = lSortedlCoP.Reverse().Take(minCountItems).Average(x => x.Y);
            var leftBackAy = lSortedlCoP.Take(minCountItems).Average(x => x.Y);

            var rightFrontAx = rSortedlCoP.Reverse().Take(minCountItemsRight).Average(x => x.X);
            var rightBackAx = rSortedlCoP.Take(minCountItemsRight).Average(x => x.X);

            var rightFrontAy = rSortedlCoP.Reverse().Take(minCountItemsRight).Average(x => x.Y);
            var rightBackAy = rSortedlCoP.Take(minCountItemsRight).Average(x => x.Y);

            // Front mean minus back mean gives the foot's direction vector, with X in lb and Y in
            // la (rb and ra on the right).
            var lb = leftFrontAx - leftBackAx;
            var la = leftFrontAy - leftBackAy;

            var rb = rightFrontAx - rightBackAx;
            var ra = rightFrontAy - rightBackAy;

            // Atan2 takes Y first, and subtracting 90 degrees makes a vector straight along +Y
            // read 0. Example: front (1, 10) minus back (0, 0) gives atan2(10, 1) = 84.29 degrees,
            // so the angle is -5.71.
            _angleLeft = (Math.Atan2(la, lb) * 180 / Math.PI) - 90;
            _angleRight = (Math.Atan2(ra, rb) * 180 / Math.PI) - 90;
        }

        private double _angleLeft;
        private double _copXLeft;
        private double _copYLeft;
        private double _angleRight;
        private double _copXRight;
        private double _copYRight;
    }
}
