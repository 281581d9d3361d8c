// Stand-in for the DataServer COM server of the force-plate amplifier (coclass DataServerLib.DataServer),
// which cannot be had here. It simulates two plates under one body whose weight shifts between them.
using System;
using System.Collections;
using System.Diagnostics;
using System.Linq;

namespace DataServerLib
{
    public class DataServer : IDataServer
    {
        public object CreateDaqObject(string config_filename, BoardType board_type, int board_nbr)
        {
            return new DaqControl();
        }
    }

    /// <summary>
    /// Scans are taken at the rate given to Start from the software trigger on, until the sample
    /// count is reached or Stop is called.
    /// </summary>
    internal class DaqControl : IDaqControl, IDeviceCollection
    {
        private readonly Plate[] _plates;
        private readonly Stopwatch _clock = new Stopwatch();
        private int _rate;
        private int _samples;
        private bool _started;
        private bool _measuring;

        public DaqControl()
        {
            _plates = new[] { new Plate(this, "Plate 1", 1), new Plate(this, "Plate 2", -1) };
        }

        public void MeasureOn() { _measuring = true; }

        public void MeasureOff() { _measuring = false; }

        /// <summary>
        /// The simulated sensors have no offset to read.
        /// </summary>
        public void ReadOffsets(RangeType range) { }

        public void Start(int rate_per_chan, int samples_per_chan, TriggerType trigger, RangeType range)
        {
            _rate = rate_per_chan;
            _samples = samples_per_chan;
            _started = true;
            _clock.Reset();
        }

        public void trigger() { _clock.Start(); }

        public void Stop()
        {
            _clock.Stop();
            _started = false;
        }

        public int LastAvailableScan
        {
            get { return _started ? Math.Min((int)(_clock.Elapsed.TotalSeconds * _rate), _samples) - 1 : -1; }
        }

        public bool Running
        {
            get { return _started && LastAvailableScan < _samples - 1; }
        }

        public object GetDeviceCollection() { return this; }

        public object get_DeviceByName(string str_name) { return _plates.FirstOrDefault(x => x.Name == str_name); }

        public IEnumerator GetEnumerator() { return _plates.GetEnumerator(); }

        internal int Rate { get { return _rate; } }

        internal bool Measuring { get { return _measuring; } }
    }

    /// <summary>
    /// A body of 800 N stands on both plates, and its share on plate 1 swings between 25 % and 75 %
    /// every 2 s. Each plate's centre of pressure sways along X, and the four corner sensors carry
    /// the load in proportion to it. Sensors sit at X ±210 mm and Y ±260 mm: Fz1 (-X, +Y), Fz2
    /// (+X, +Y), Fz3 (+X, -Y) and Fz4 (-X, -Y).
    /// </summary>
    internal class Plate : IKistlerPlate
    {
        private const float Weight = 800, HalfX = 210, HalfY = 260;
        private readonly DaqControl _daq;
        private readonly int _side;

        public Plate(DaqControl daq, string name, int side)
        {
            _daq = daq;
            Name = name;
            _side = side;
        }

        public string Name { get; }

        private float Time(int scan) { return (float)scan / _daq.Rate; }

        private float Fz(int scan)
        {
            return _daq.Measuring ? Weight * (0.5f + _side * 0.25f * (float)Math.Sin(Math.PI * Time(scan))) : 0;
        }

        private float CoPX(int scan) { return 0.3f * HalfX * (float)Math.Sin(2 * Math.PI * Time(scan)); }

        private float CoPY(int scan) { return 0.1f * HalfY * _side; }

        private float Corner(int scan, int signX, int signY)
        {
            return Fz(scan) * (1 + signX * CoPX(scan) / HalfX) / 2 * (1 + signY * CoPY(scan) / HalfY) / 2;
        }

        private Array Read(int scan_start, int scan_end, Func<int, float> value)
        {
            int end = Math.Min(scan_end, _daq.LastAvailableScan);
            return Enumerable.Range(scan_start, Math.Max(end - scan_start + 1, 0)).Select(value).ToArray();
        }

        public Array arrTime(int rate, int scan_start, int scan_end) { return Read(scan_start, scan_end, x => (float)x / rate); }

        public Array arrFx(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => 0f); }

        public Array arrFy(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => 0f); }

        public Array arrFz(int scan_start, int scan_end) { return Read(scan_start, scan_end, Fz); }

        public Array arrMx(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => Fz(x) * CoPY(x) / 1000); }

        public Array arrMy(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => -Fz(x) * CoPX(x) / 1000); }

        public Array arrMz(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => 0f); }

        public Array arrTz(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => 0f); }

        public Array arrCOFx(int scan_start, int scan_end) { return Read(scan_start, scan_end, CoPX); }

        public Array arrCOFy(int scan_start, int scan_end) { return Read(scan_start, scan_end, CoPY); }

        public Array arrCOFxy(int scan_start, int scan_end)
        {
            return Read(scan_start, scan_end, x => (float)Math.Sqrt(CoPX(x) * CoPX(x) + CoPY(x) * CoPY(x)));
        }

        public Array arrFz1(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => Corner(x, -1, 1)); }

        public Array arrFz2(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => Corner(x, 1, 1)); }

        public Array arrFz3(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => Corner(x, 1, -1)); }

        public Array arrFz4(int scan_start, int scan_end) { return Read(scan_start, scan_end, x => Corner(x, -1, -1)); }
    }
}
