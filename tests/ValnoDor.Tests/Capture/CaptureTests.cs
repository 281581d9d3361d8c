/*
 * Checks the force-plate capture path and the replay file format. The first test runs
 * KistlerDataProvider's acquisition into a DataBuffer, then checks sample timing, channel lengths,
 * the vertical-force sum and the Differentiate helper; it finally reads the private acquisition
 * object's Measuring flag by reflection to see that an acquisition left to run ends by itself. The
 * second test zips a Readouts.json, passes it through FileRepository's encryption and signature
 * check, decrypts it and reads the readouts back with a different JSON serializer.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using ValnoDor.ApplicationLogic.Helpers;
using ValnoDor.DataProvider;
using ValnoDor.Models;
using ValnoDor.Models.Entities;
using Xunit;

namespace ValnoDor.Tests.Capture
{
    public class CaptureTests
    {
        [Fact]
        public void Plates_RecordSimulatedLoadIntoBuffer()
        {
            // With RefreshRate 50 and Init(1) the provider asks for 200 samples, which at 200 Hz
            // is one second.
            var dp = new KistlerDataProvider { RefreshRate = 50 };
            var buffer = new DataBuffer(800);
            dp.NewData = buffer.Add;
            dp.Init(1);
            Assert.Equal(200, dp.SamplesToObtain);

            dp.Start();
            var sw = Stopwatch.StartNew();
            // Polls until the newest timestamp reaches 0.9 s, with a 5 s cap so a stalled
            // acquisition fails the asserts instead of hanging.
            while (buffer.Take().TimeStamp.LastOrDefault() < 0.9f && sw.ElapsedMilliseconds < 5000)
                Thread.Sleep(50);
            dp.Stop();

            var r = buffer.Take();
            // Scan 0 is never read, so sample i is scan i + 1 at 200 Hz, with no gap or repeat.
            Assert.InRange(r.TimeStamp.Length, 180, 199);
            for (int i = 0; i < r.TimeStamp.Length; i++)
                Assert.Equal((i + 1) / 200f, r.TimeStamp[i], 4);
            Assert.All(new[] { r.Fz2, r.Mx1, r.My2, r.Left_raw_Fz4 }, x => Assert.Equal(r.TimeStamp.Length, x.Length));
            // The summed vertical force equals the four left raw cells added, to one decimal
            // place, checked at sample 10.
            Assert.Equal(r.Fz1[10], r.Left_raw_Fz1[10] + r.Left_raw_Fz2[10] + r.Left_raw_Fz3[10] + r.Left_raw_Fz4[10], 1);
            // A single sample has no slope, and no sample gives none.
            Assert.Equal(new[] { 0f }, r.Fz1.Take(1).ToArray().Differentiate());
            Assert.Empty(new float[0].Differentiate(10));

            // An acquisition that ends by itself switches the plates' measuring off.
            var ended = new KistlerDataProvider { RefreshRate = 50, NewData = x => { } };
            // Reads the private acquisition object and its Measuring property by reflection, since
            // neither is public.
            var daq = typeof(KistlerDataProvider).GetField("_daq", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(ended);
            bool Measuring() => (bool)daq.GetType().GetProperty("Measuring", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(daq);
            ended.Init(1);
            ended.Start();
            sw.Restart();
            while (Measuring() && sw.ElapsedMilliseconds < 3000)
                Thread.Sleep(50);
            Assert.False(Measuring());
        }

        [Fact]
        public void S2mfpFile_WrittenAndReadBack()
        {
            // A new GUID folder keeps runs apart; it is deleted at the end.
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            Directory.CreateDirectory(dir);
            string zip = Path.Combine(dir, "tmp.tmp"), file = Path.Combine(dir, "a.s2mfp"), vid = Path.Combine(dir, "a.vid");
            var readouts = new ReadoutsEntity { TimeStamp = new[] { 0f, 0.005f }, Fz1 = new[] { 300.5f, 310f }, Mx2 = new[] { 1f, -2f }, PlayerWeight = 800 };
            using (var archive = new ZipArchive(File.Create(zip), ZipArchiveMode.Create))
            using (var writer = new StreamWriter(archive.CreateEntry("Readouts.json").Open()))
                writer.Write(new JsonSerializer().Serialize(readouts));

            var repo = new FileRepository();
            repo.EncryptFile(zip, file);
            Assert.True(repo.CheckSignature(file));
            // The plain zip fails the signature check, so the check tells encrypted files from
            // other files.
            Assert.False(repo.CheckSignature(zip));
            repo.DecryptFile(file, vid);

            ReadoutsEntity back;
            using (var archive = new ZipArchive(File.OpenRead(vid)))
            using (var reader = new StreamReader(archive.GetEntry("Readouts.json").Open()))
                back = new JavaScriptSerializer().Deserialize<ReadoutsEntity>(reader.ReadToEnd());
            Assert.Equal(readouts.Fz1, back.Fz1);
            Assert.Equal(readouts.Mx2, back.Mx2);
            Assert.Equal(800, back.PlayerWeight);
            Directory.Delete(dir, true);
        }
    }
}
