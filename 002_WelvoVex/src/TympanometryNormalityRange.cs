/*
 * Holds one tympanometry normality window as maximum and minimum pressure and compliance values
 * that cannot change after construction. The parameterless constructor sets all four to zero; the
 * other takes them in max-before-min order without checking that each minimum stays below its
 * maximum.
 */
using System;

namespace WelvoVex
{
    public class TympanometryNormalityRange
    {
        public TympanometryNormalityRange()
        {
            this.MaxPressure = 0;
            this.MinPressure = 0;
            this.MaxCompliance = 0;
            this.MinCompliance = 0;
        }

        public TympanometryNormalityRange(Int16 maxPressure, Int16 minPressure, 
                                          Int16 maxCompliance, Int16 minCompliance)
        {
            this.MaxPressure = maxPressure;
            this.MinPressure = minPressure;
            this.MaxCompliance = maxCompliance;
            this.MinCompliance = minCompliance;
        }

        public Int16 MaxPressure { get; private set; }
        public Int16 MinPressure { get; private set; }
        public Int16 MaxCompliance { get; private set; }
        public Int16 MinCompliance { get; private set; }
    }
}
