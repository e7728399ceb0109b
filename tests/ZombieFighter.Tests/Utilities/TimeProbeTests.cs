/*
 * Runs static timing probes with explicit timestamps, so totals and per-window averages can be
 * checked exactly.
 */
using Utilities;
using Xunit;

namespace ZombieFighter.Tests.Utilities
{
    public class TimeProbeTests
    {
        [Fact]
        public void ProbesTotalTheirTimesAndAveragePerFrameWindow()
        {
            // Probes are static, so earlier runs would otherwise add to these totals.
            TimeProbe.ClearAll();
            TimeProbe.start("Render", 1f);
            TimeProbe.end("Render", false, 2, 1.5f);
            TimeProbe.start("Render", 2f);
            TimeProbe.end("Render", false, 2, 2.25f);
            TimeProbe.start("Render", 3f);
            TimeProbe.end("Render", false, 2, 4f);

            // The first full window of two frames averages 0.5 and 0.25; the third frame has
            // started a new window.
            Assert.Equal(0.375f, TimeProbe.AverageTime("Render"));
            // The three spans 0.5, 0.25 and 1 add up to 1.75.
            Assert.Equal(1.75f, TimeProbe.Seconds("Render"));
            // A name that was never timed reads as zero instead of failing.
            Assert.Equal(0f, TimeProbe.AverageTime("NeverTimed"));

            TimeProbe.ClearAll();
            Assert.Equal(0f, TimeProbe.Seconds("Render"));
        }
    }
}
