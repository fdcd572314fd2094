/*
 * Drives SDTCAN through opening the only listed channel, reading the module's clock and setting it
 * to GMT and then to local time. Every time reported through ModuleDateTimeChanged goes into a
 * BlockingCollection, and each step waits until a reported time meets its condition.
 */
using System;
using System.Collections.Concurrent;
using LorvaNo.Tools.DataLogger.ToolSuite.View_Models.SetDateTime;
using Xunit;

namespace LorvaNo.Tools.DataLogger.ToolSuite.Tests
{
    /// <summary>
    /// Runs SDTCAN against stubs/canlib32.c, the stand-in for Kvaser's driver and the logger
    /// module on its bus.
    /// </summary>
    public class SetModuleDateTimeTests
    {
        private static DateTime WaitForModuleTime(BlockingCollection<DateTime> times, Func<DateTime, bool> wanted)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(10);
            DateTime time;
            // TryTake waits up to 500 ms each round. A take that times out leaves time at
            // default(DateTime), which the check below skips, so the loop just tries again until
            // the deadline passes.
            while (times.TryTake(out time, 500) || DateTime.UtcNow < deadline)
            {
                if (time != default(DateTime) && wanted(time))
                    return time;
            }
            throw new TimeoutException("The module's clock never came as wanted.");
        }

        private static bool Near(DateTime time, DateTime expected)
        {
            // A reading counts as near when it is within 5 seconds either way.
            return Math.Abs((time - expected).TotalSeconds) < 5;
        }

        [Fact]
        public void ModuleClockIsReadAndSetOverCAN()
        {
            // Local time and GMT five hours apart, so that the two set commands can be told apart.
            string zone = Environment.GetEnvironmentVariable("TZ");
            // Names in the Etc zone group use a reversed sign, so Etc/GMT-5 is five hours ahead of
            // UTC. ClearCachedData makes TimeZoneInfo.Local read the new TZ.
            Environment.SetEnvironmentVariable("TZ", "Etc/GMT-5");
            TimeZoneInfo.ClearCachedData();
            var sdt = new SDTCAN();
            var times = new BlockingCollection<DateTime>();
            sdt.ModuleDateTimeChanged += (sender, e) => times.Add(e.CurrentDateTime);
            try
            {
                Assert.Single(sdt.AvailablePortNames);
                sdt.Open(sdt.AvailablePortNames[0]);

                // Before any set command, the module is expected to report a clock earlier than
                // 2000.
                WaitForModuleTime(times, time => time.Year < 2000);

                sdt.SetModuleDateTimeGMT();
                WaitForModuleTime(times, time => Near(time, DateTime.UtcNow));

                sdt.SetModuleDateTimeCurrent();
                WaitForModuleTime(times, time => Near(time, DateTime.Now));
            }
            finally
            {
                // Close and the TZ restore sit in finally, so the channel is released and the zone
                // restored even when a wait throws TimeoutException.
                sdt.Close();
                Environment.SetEnvironmentVariable("TZ", zone);
                TimeZoneInfo.ClearCachedData();
            }
        }

        [Fact]
        public void OpenOfAnUnlistedPortThrows()
        {
            var sdt = new SDTCAN();

            // ThrowsAny accepts any exception type for a name that is not in AvailablePortNames.
            Assert.ThrowsAny<Exception>(() => sdt.Open("no such port"));
        }
    }
}
