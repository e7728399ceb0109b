using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Utilities
{
    /// <summary>
    /// Named stopwatches. Each end adds the time since the matching start to the probe's total
    /// (Seconds) and to its current window; once a window holds FrameInterval timings, their mean
    /// becomes AverageTime and a new window starts. Times come from GetTimeInSeconds unless the
    /// caller passes its own "now" read from it. Probes may be used from loading threads.
    /// </summary>
    public static class TimeProbe
    {
        private class Probe
        {
            public float StartTime;
            public float TotalTime;
            public float WindowTime;
            public int WindowCount;
            public float Average = -1;
        }

        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static readonly Dictionary<string, Probe> Probes = new Dictionary<string, Probe>();

        public static float GetTimeInSeconds()
        {
            return (float)Clock.Elapsed.TotalSeconds;
        }

        public static void start(string Name)
        {
            start(Name, GetTimeInSeconds());
        }

        public static void start(string Name, float Now)
        {
            lock (Probes)
            {
                Probe P;
                if (!Probes.TryGetValue(Name, out P))
                {
                    P = new Probe();
                    Probes.Add(Name, P);
                }
                P.StartTime = Now;
            }
        }

        public static void end(string Name, int FrameInterval)
        {
            end(Name, false, FrameInterval, GetTimeInSeconds());
        }

        public static void end(string Name, bool Print)
        {
            end(Name, Print, int.MaxValue, GetTimeInSeconds());
        }

        public static void end(string Name, bool Print, float Now)
        {
            end(Name, Print, int.MaxValue, Now);
        }

        /// <summary>
        /// An end without a start is ignored. Print writes the timing to the debug output.
        /// </summary>
        public static void end(string Name, bool Print, int FrameInterval, float Now)
        {
            lock (Probes)
            {
                Probe P;
                if (!Probes.TryGetValue(Name, out P))
                    return;

                float Elapsed = Now - P.StartTime;
                P.TotalTime += Elapsed;
                P.WindowTime += Elapsed;
                P.WindowCount++;

                if (P.WindowCount >= FrameInterval)
                {
                    P.Average = P.WindowTime / P.WindowCount;
                    P.WindowTime = 0;
                    P.WindowCount = 0;
                }

                if (Print)
                {
                    Debug.WriteLine(Name + " : " + Elapsed + "s");
                }
            }
        }

        /// <summary>
        /// Mean seconds per timing over the last full window, or over the timings so far before
        /// the first window is full. An unknown or untimed probe gives 0.
        /// </summary>
        public static float AverageTime(string Name)
        {
            lock (Probes)
            {
                Probe P;
                if (!Probes.TryGetValue(Name, out P))
                    return 0;
                if (P.Average >= 0)
                    return P.Average;
                return P.WindowCount > 0 ? P.WindowTime / P.WindowCount : 0;
            }
        }

        /// <summary>
        /// Total seconds of every timing of the probe since the last ClearAll; 0 when unknown.
        /// </summary>
        public static float Seconds(string Name)
        {
            lock (Probes)
            {
                Probe P;
                return Probes.TryGetValue(Name, out P) ? P.TotalTime : 0;
            }
        }

        public static void ClearAll()
        {
            lock (Probes)
            {
                Probes.Clear();
            }
        }
    }
}
