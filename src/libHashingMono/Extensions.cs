/*
 * Adds a sample standard deviation over any sequence, computed in one pass with Welford's running
 * mean and running sum of squared deviations.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Linq;

namespace libHashingMono
{
    public static class Extensions
    {
        public static double StdDev<T>(this IEnumerable<T> list, Func<T, double> values)
        {
            double ret = 0;
            double aMean = 0;
            double aS = 0;
            int aK = 0;

            foreach ( var val in list.Select(values))
            {

                double aX = val;
                aK++;
                double aTemp = aX - aMean;
                aMean = aMean + aTemp / aK;
                aS = aS + aTemp * (aX - aMean);

            }
            // Fewer than two values return 0. Dividing by aK - 1 gives the sample deviation: for 2
            // and 4 the mean is 3, aS is 2 and the result is sqrt(2).
            if (1 < aK)

                ret = Math.Sqrt(aS / (aK - 1));

            return ret;
        }
    }
}
