/*
 * Streams readings from two force plates through the DataServerLib acquisition object. The
 * constructor opens the device from a configuration file, switches measuring on, reads offsets and
 * looks up "Plate 1" and "Plate 2". Callers set RefreshRate, then call Init with a duration and
 * then Start, which runs ProcessData on its own thread. Each pass of that loop reads the scans
 * acquired since the last delivery from both plates and packs them into one ReadoutsEntity for
 * NewData, which must be assigned first because it is invoked without a null check. Stop halts the
 * device, turns measuring off and aborts the thread.
 */
using ValnoDor.Models.Entities;
using System;
using System.Configuration;
using System.Diagnostics;
using System.Threading;
using DataServerLib;
using System.ComponentModel.Composition;
using Caliburn.Micro;
using Action = System.Action;

namespace ValnoDor.DataProvider
{
    public class KistlerDataProvider 
    {
        IPlate _plate1;
        IPlate _plate2;
        IKistlerPlate _plate1_raw;
        IKistlerPlate _plate2_raw;
        IDaqControl _daq;
        Thread _dataProcess;

        int _lastAvailableScan;
        /// <summary>
        /// Updates per second. The default 50 leaves _refreshInterval and PointsPerRefresh at 0
        /// until the RefreshRate setter runs, so RefreshRate must be set before Init.
        /// </summary>
        private int _refreshRate = 50;

        public Action Started { get; set; }

        public Action<ReadoutsEntity> NewData { get; set; }
        private int _refreshInterval;
        private int _lastTakenScan;

        public int PointsPerRefresh { get; protected internal set; }
        public int SamplesToObtain { get; protected internal set; }
        /// <summary>
        /// Fixed at 5 ms. PointsPerRefresh counts how many 5 ms steps fit in one refresh interval.
        /// </summary>
        public int DataObtainingInterval { get { return 5; } }
        public bool SwapPlates { get; set; }
        public int RefreshRate
        {
            get { return _refreshRate; }
            set
            {
                // Values outside 1 to 10000 are ignored and leave all three values unchanged.
                // Integer division applies: at 50 the interval is 1000 / 50 = 20 ms and
                // PointsPerRefresh is 20 / 5 = 4. At 300 the interval is 3 ms and PointsPerRefresh
                // is 0, and above 1000 both are 0.
                if (value >= 1 && value <= 10000)
                {
                    _refreshRate = value;
                    _refreshInterval = 1000 / value;
                    PointsPerRefresh = (1000 / value) / DataObtainingInterval;
                }
            }
        }

        private readonly float _sensorSpacingY;
        private readonly float _sensorSpacingX;
        private readonly float _platesDistance;

        /// <summary>
        /// The spacing and distance values are only stored here and passed, with SwapPlates, into
        /// each ReadoutsEntity.
        /// </summary>
        public KistlerDataProvider(float sensorSpacingY = 520, float sensorSpacingX = 420, float platesDistance = 5, bool swapPlates = false)
        {
            IDataServer l_server = new DataServerLib.DataServer();
            // The plates' configuration that the force-plate settings page and the account sync edit.
            string l_recPath = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "CALDAVIKForcePlates", "config.xml");

            // Runs in this order: the device object is built from the configuration file,
            // measuring is switched on and offsets are read in the ±5 V range, and only then are
            // the plates fetched by name.
            _daq = (IDaqControl)l_server.CreateDaqObject(l_recPath, BoardType.brdKistler5695A1, 0);
            _daq.MeasureOn();
            _daq.ReadOffsets(RangeType.rngBIP5VOLTS);
            IDeviceCollection l_devices = (IDeviceCollection)_daq.GetDeviceCollection();
            _plate1 = (IPlate)l_devices.get_DeviceByName("Plate 1");
            _plate2 = (IPlate)l_devices.get_DeviceByName("Plate 2");
            _plate1_raw = _plate1 as IKistlerPlate;
            _plate2_raw = _plate2 as IKistlerPlate;
            _sensorSpacingY = sensorSpacingY;
            _sensorSpacingX = sensorSpacingX;
            _platesDistance = platesDistance;
            SwapPlates = swapPlates;
        }


        /// <summary>
        /// Configures the acquisition and builds the reading thread without starting it. The rate
        /// is not always 200: at RefreshRate 30, PointsPerRefresh is 33 / 5 = 6 and the rate is 6 *
        /// 30 = 180.
        /// </summary>
        public void Init(Int16 dataObtainingTime)
        {
            // With RefreshRate 50 the rate per channel is 4 * 50 = 200, and this is 200 * t.
            int ratePerChannel = PointsPerRefresh * RefreshRate;
            SamplesToObtain = ratePerChannel * dataObtainingTime;

            // The device waits for the software trigger that ProcessData sends, so acquisition
            // begins only once the thread runs.
            _daq.Start(ratePerChannel, SamplesToObtain, TriggerType.trigSoftware, RangeType.rngBIP5VOLTS);

            _dataProcess = new Thread(() => ProcessData(ratePerChannel));
        }

        private void ProcessData(int ratePerChannel)
        {
            // Started is raised on the reading thread, not the caller's thread.
            _daq.trigger();
            Started?.Invoke();
            int waitingAttempts = 0;
            var sw = new Stopwatch();
            sw.Start();

            while (_daq.Running)
            {
                // Sleeps only for what remains of the refresh interval after the previous pass,
                // less a 2 ms margin. With a 20 ms interval and 7 ms of work it sleeps 11 ms, and
                // with more than 18 ms of work it does not sleep.
                var sleepInterval = _refreshInterval - (int)sw.ElapsedMilliseconds - 2;
                if (sleepInterval > 0)
                    Thread.Sleep(sleepInterval);
                sw.Restart();
                _lastAvailableScan = _daq.LastAvailableScan;
                // Reading resumes one scan after the last one delivered. Because _lastTakenScan
                // starts at 0, the first range begins at 1.
                int firstScanNo = _lastTakenScan + 1;

                // The strict comparison means a pass delivers only once _lastAvailableScan reaches
                // _lastTakenScan + 2 or more.
                if (_lastAvailableScan > firstScanNo)
                {
                    // Every array covers the same range, firstScanNo to _lastAvailableScan, so
                    // index i refers to the same scan in every channel. The field is read once per
                    // pass, so the range cannot shift between calls.
                    ReadoutsEntity rawNew = new ReadoutsEntity(_sensorSpacingX, _sensorSpacingY, _platesDistance, SwapPlates)
                    {
                        TimeStamp = _plate1.arrTime(ratePerChannel, firstScanNo, _lastAvailableScan) as float[],
                        Fx1 = _plate1.arrFx(firstScanNo, _lastAvailableScan) as float[],
                        Fx2 = _plate2.arrFx(firstScanNo, _lastAvailableScan) as float[],
                        Fy1 = _plate1.arrFy(firstScanNo, _lastAvailableScan) as float[],
                        Fy2 = _plate2.arrFy(firstScanNo, _lastAvailableScan) as float[],
                        Fz1 = _plate1.arrFz(firstScanNo, _lastAvailableScan) as float[],
                        Fz2 = _plate2.arrFz(firstScanNo, _lastAvailableScan) as float[],
                        Mx1 = _plate1.arrMx(firstScanNo, _lastAvailableScan) as float[],
                        Mx2 = _plate2.arrMx(firstScanNo, _lastAvailableScan) as float[],
                        My1 = _plate1.arrMy(firstScanNo, _lastAvailableScan) as float[],
                        My2 = _plate2.arrMy(firstScanNo, _lastAvailableScan) as float[],
                        Mz1 = _plate1.arrMz(firstScanNo, _lastAvailableScan) as float[],
                        Mz2 = _plate2.arrMz(firstScanNo, _lastAvailableScan) as float[],
                        Tz1 = _plate1.arrTz(firstScanNo, _lastAvailableScan) as float[],
                        Tz2 = _plate2.arrTz(firstScanNo, _lastAvailableScan) as float[],
                        CoFx1 = _plate1.arrCOFx(firstScanNo, _lastAvailableScan) as float[],
                        CoFx2 = _plate2.arrCOFx(firstScanNo, _lastAvailableScan) as float[],
                        CoFy1 = _plate1.arrCOFy(firstScanNo, _lastAvailableScan) as float[],
                        CoFy2 = _plate2.arrCOFy(firstScanNo, _lastAvailableScan) as float[],
                        CoFxy1 = _plate1.arrCOFxy(firstScanNo, _lastAvailableScan) as float[],
                        CoFxy2 = _plate2.arrCOFxy(firstScanNo, _lastAvailableScan) as float[],
                        Left_raw_Fz1 = _plate1_raw.arrFz1(firstScanNo, _lastAvailableScan) as float[],
                        Left_raw_Fz2 = _plate1_raw.arrFz2(firstScanNo, _lastAvailableScan) as float[],
                        Left_raw_Fz3 = _plate1_raw.arrFz3(firstScanNo, _lastAvailableScan) as float[],
                        Left_raw_Fz4 = _plate1_raw.arrFz4(firstScanNo, _lastAvailableScan) as float[],
                        Right_raw_Fz1 = _plate2_raw.arrFz1(firstScanNo, _lastAvailableScan) as float[],
                        Right_raw_Fz2 = _plate2_raw.arrFz2(firstScanNo, _lastAvailableScan) as float[],
                        Right_raw_Fz3 = _plate2_raw.arrFz3(firstScanNo, _lastAvailableScan) as float[],
                        Right_raw_Fz4 = _plate2_raw.arrFz4(firstScanNo, _lastAvailableScan) as float[],
                    };

                    // Handlers run on this thread, so their time counts toward the next pass's
                    // elapsed time and shortens its sleep.
                    NewData.Invoke(rawNew);

                    // Advanced only after delivery, so the next range begins right after this one.
                    _lastTakenScan = _lastAvailableScan;
                }
                else
                {
                    // A value of -1 means the device has no scans yet. Five checks each wait 50
                    // ms, and the sixth calls Stop.
                    if (_lastAvailableScan == -1)
                    {
                        if (waitingAttempts++ < 5)
                            Thread.Sleep(50);
                        else
                            Stop();
                    }
                }
            }
            // Reached once _daq.Running turns false, and this call then turns measuring off and
            // ends this thread.
            Stop();
        }

        /// <summary>
        /// Init must have run first, because it creates the thread that this starts.
        /// </summary>
        public void Start()
        {
            _dataProcess.Start();
        }

        public void Stop()
        {
            if (_daq.Running)
            {
                _daq.Stop();
            }
            // Measuring is switched off also after an acquisition that ended by itself.
            _daq.MeasureOff();

            // When ProcessData calls Stop, this aborts the current thread, so nothing after the
            // call runs.
            _dataProcess.Abort();
        }
    }
}
