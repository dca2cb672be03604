/*
 * TimeSpan.Multiply, which the framework this program is built for lacks.
 */
using System;

namespace OMN2Core.Utils
{
    public static class TimeSpanExtensions
    {
        public static TimeSpan Multiply(this TimeSpan aTimeSpan, double aFactor)
        {
            return TimeSpan.FromTicks((long)Math.Round(aTimeSpan.Ticks * aFactor));
        }
    }
}
