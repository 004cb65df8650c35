/*
 * Runs LANTICK against a local HTTP server for each test and checks the raw page, the parsed
 * states and counters, and the read tallies. Module picks a free port and writes the reply file,
 * which the server reads again at every request, so tests change replies mid-run with Write.
 * Polling tests start LANTICK, use WaitFor until a state shows up, assert, and call Stop in
 * finally so a failed assertion does not leave the poller running.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Xunit;

namespace WindowsFormsApplication1.Tests
{
    /// <summary>
    /// The module stand-in on a free loopback port, serving a status file that the test writes.
    /// </summary>
    class Module : IDisposable
    {
        public string IP;
        /// <summary>
        /// GetTempFileName creates the file; Dispose deletes it after stopping the server.
        /// </summary>
        string FILE = Path.GetTempFileName();
        LanTickDevice device;

        public Module(string reply)
        {
            Write(reply);
            // Port 0 makes the OS choose an unused port, read back from LocalEndpoint; the
            // listener is stopped so LanTickDevice can bind that port itself.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            IP = "127.0.0.1:" + port;
            device = new LanTickDevice(port, "admin", "secret", FILE);
            device.Start();
        }

        public void Write(string reply)
        {
            File.WriteAllText(FILE, reply);
        }

        public void Dispose()
        {
            device.Stop();
            File.Delete(FILE);
        }
    }

    public class LANTICKTests
    {
        /// <summary>
        /// The tests expect the rightmost character of each bit string as index 0: in 00000101 sets
        /// DigitalIN[0] and [2], and out 00010000 sets DigitalOUT[4].
        /// </summary>
        const string PE44 = "<response><prod_name>PE-4-4</prod_name><in>00000101</in><out>00010000</out><on>00000011</on>"
            + "<counter1>11</counter1><counter2>22</counter2><counter3>33</counter3><counter4>44</counter4>"
            + "<counter5>55</counter5><counter6>66</counter6><counter7>77</counter7><counter8>88</counter8></response>";

        // A poll takes about two seconds, a failed one four.
        static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                // The assertion inside the loop fails the test with "timed out" after 15 seconds
                // instead of hanging.
                Assert.True(watch.Elapsed.TotalSeconds < 15, "timed out");
                Thread.Sleep(50);
            }
        }

        [Fact]
        public void GetDataFromLanTickReturnsTheStatusPage()
        {
            using (Module module = new Module(PE44))
            {
                // This LANTICK is never started, so only the direct request runs and its text must
                // match the file exactly.
                Assert.Equal(PE44, new LANTICK(module.IP, "admin", "secret").GetDataFromLanTick(module.IP, "admin", "secret").ToString());
            }
        }

        [Fact]
        public void PollingKeepsTheModuleStates()
        {
            using (Module module = new Module(PE44))
            {
                LANTICK lantick = new LANTICK(module.IP, "admin", "secret");
                lantick.Start();
                try
                {
                    // Both conditions hold the asserts until two reads are counted and the out
                    // bits are parsed.
                    WaitFor(() => lantick.ReadGood >= 2 && lantick.DigitalOUT[4]);
                    Assert.Equal("PE-4-4", lantick.ModuleName);
                    Assert.Equal("00000101", lantick.ModuleIN);
                    Assert.Equal("00010000", lantick.ModuleOUT);
                    Assert.Equal("00000011", lantick.ModuleON);
                    Assert.Equal(PE44, lantick.Msg);
                    Assert.Equal(new[] { true, false, true, false, false, false, false, false }, lantick.DigitalIN);
                    Assert.Equal(new[] { false, false, false, false, true, false, false, false }, lantick.DigitalOUT);
                    Assert.Equal(new[] { 11, 22, 33, 44, 55, 66, 77, 88 }, lantick.ModuleCounter);
                    Assert.Equal(0, lantick.ReadBad);

                    // Two reads have passed, so this one shows that polling goes on.
                    module.Write(PE44.Replace("<in>00000101</in>", "<in>00001010</in>"));
                    WaitFor(() => lantick.DigitalIN[3]);
                    // DigitalOldIN keeps the previous read's inputs, while the new in 00001010
                    // sets bits 1 and 3.
                    Assert.Equal(new[] { true, false, true, false, false, false, false, false }, lantick.DigitalOldIN);
                    Assert.Equal(new[] { false, true, false, true, false, false, false, false }, lantick.DigitalIN);
                }
                finally
                {
                    lantick.Stop();
                }
            }
        }

        [Fact]
        public void FailedAndShortRepliesAreCounted()
        {
            using (Module good = new Module(PE44))
            using (Module partial = new Module(PE44.Replace("<on>00000011</on>", "")))
            {
                // Three pollers at once: a wrong password against the full reply, a reply without
                // the on tag, and a reply that is later replaced with "busy".
                LANTICK wrong = new LANTICK(good.IP, "admin", "wrong");
                LANTICK missing = new LANTICK(partial.IP, "admin", "secret");
                LANTICK shortReply = new LANTICK(good.IP, "admin", "secret");
                wrong.Start();
                missing.Start();
                shortReply.Start();
                try
                {
                    WaitFor(() => shortReply.DigitalOUT[4]);
                    good.Write("busy");
                    WaitFor(() => shortReply.Msg == "busy");
                    // The count taken after "busy" is seen proves that later reads of it still
                    // count as good.
                    decimal reads = shortReply.ReadGood;
                    WaitFor(() => shortReply.ReadGood > reads && wrong.ReadBad > 0 && missing.ReadBad > 0);

                    // A rejected request sets Error to 1 and keeps the request's message, and no
                    // read counts as good.
                    Assert.Equal(1, wrong.Error);
                    Assert.Equal("The remote server returned an error: (401) Unauthorized.", wrong.ExceptionMessage);
                    Assert.Equal(0, wrong.ReadGood);

                    // A reply missing a tag counts both as a good read and as a bad one.
                    Assert.True(missing.ReadGood > 0);

                    // The short reply counts no bad reads and leaves the states parsed from the
                    // full reply in place.
                    Assert.Equal(0, shortReply.ReadBad);
                    Assert.Equal("00000101", shortReply.ModuleIN);
                    Assert.Equal(new[] { true, false, true, false, false, false, false, false }, shortReply.DigitalIN);
                }
                finally
                {
                    wrong.Stop();
                    missing.Stop();
                    shortReply.Stop();
                }
            }
        }

        [Fact]
        public void PEDSTemperatureIsReadWithAPoint()
        {
            CultureInfo culture = CultureInfo.DefaultThreadCurrentCulture;
            // DefaultThreadCurrentCulture applies to threads created afterwards, so the poller
            // reads 23.5 under en-US; finally restores the old value.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("en-US");
            using (Module module = new Module("<response><prod_name>PE-DS</prod_name><in>00000000</in><out>00000000</out><on>0</on>"
                + "<temp1>23.5</temp1><counter1>42</counter1></response>"))
            {
                LANTICK lantick = new LANTICK(module.IP, "admin", "secret");
                lantick.Start();
                try
                {
                    // Counter 42 shows the reply has been parsed before the temperature is
                    // checked.
                    WaitFor(() => lantick.ModuleCounter[0] == 42);
                    Assert.Equal(23.5, lantick.ModuleTemp);
                }
                finally
                {
                    lantick.Stop();
                    CultureInfo.DefaultThreadCurrentCulture = culture;
                }
            }
        }
    }
}
