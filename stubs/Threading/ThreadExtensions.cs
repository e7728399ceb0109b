// Stands in for the Xbox 360 .NET Compact Framework's Thread.SetProcessorAffinity, which pins a
// thread to one of the console's six hardware threads. The desktop scheduler places threads
// itself, so the requested hardware threads are checked and left to it.
using System;

namespace System.Threading
{
    public static class ThreadExtensions
    {
        extension(Thread thread)
        {
            /// <summary>
            /// HardwareThreads are indices 0 to 5, as on the console.
            /// </summary>
            public void SetProcessorAffinity(params int[] HardwareThreads)
            {
                foreach (int HardwareThread in HardwareThreads)
                {
                    if (HardwareThread < 0 || HardwareThread > 5)
                        throw new ArgumentOutOfRangeException("HardwareThreads");
                }
            }
        }
    }
}
