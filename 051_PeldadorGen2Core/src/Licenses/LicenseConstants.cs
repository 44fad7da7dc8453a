/*
 * Day-count origin for encoded dates and the fixed byte length of a plain license.
 */
using System;

namespace Peldador.Gen2.Core.Licenses
{
    internal static class LicenseConstants
    {
        internal static readonly DateTime REFERENCE_DATE = new DateTime(2000, 1, 1);
        internal static readonly UInt16 LICENSE_SIZE = 8;
    }
}
