using System;

using Xbim.Ifc;
using Xbim.Ifc4.Interfaces;
using Xbim.Ifc4.StructuralElementsDomain;
using Xbim.IO;
using BELDABEX.Models;

namespace PSCADtoIFC
{
    public static class ExtensionMethods
    {
        /// <summary>
        /// Returns <c>true</c> if the two specified doubles are sufficiently close to be considered the same.
        /// </summary>
        public static bool EqualsBinary(this double d1, double d2)
        {
            // Comparing raw bit patterns works because same-sign doubles order like their integer
            // bits, so a difference below 4 means within 3 units in the last place.
            long i1 = BitConverter.DoubleToInt64Bits(d1);
            long i2 = BitConverter.DoubleToInt64Bits(d2);
            // Opposite signs fall back to exact equality, so 0.0 and -0.0 still match while tiny
            // values of opposite sign never do.
            if (i1 >> 63 != i2 >> 63)
                return d1.Equals(d2);
            return Math.Abs(i1 - i2) < 4;
        }

        /// <summary>
        /// Returns a <see cref="SplitEnumerator"/> that enumerates the results of a search for the specified <paramref name="delimiter"/>.
        /// </summary>
        public static SplitEnumerator EnumerateSplits(this ReadOnlySpan<char> s, char delimiter) => new SplitEnumerator(s, delimiter);
    }
}
