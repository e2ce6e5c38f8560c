/*
 * Reports whether a double's magnitude is below 0.1; exactly 0.1 is not.
 */
using System;

namespace Ralrazo.Utilities
{
    public class NumberUtil
    {
        public static bool IsDoubleNearlyZero(double num)
        {
            return Math.Abs(num) < 0.1;
        }
    }
}
