/*
 * Pairs a VRAPoint with the ear side and transducer type that identify its logging column. The
 * point's frequency, level, result and NST flag are exposed directly, and the Equals overloads
 * match a point against a column key.
 */
using Common.Data.VROA;
using Common.Interfaces.Enums;
using System;

namespace Modules.VROAModule.ViewModels
{
    public readonly struct LoggingPointViewModel
    {
        public LoggingPointViewModel(VRAPoint vraPoint, Earside earside, TransducerType transducerType)
        {
            VRAPoint = vraPoint;
            Earside = earside;
            TransducerType = transducerType;
        }

        /// <summary>
        /// Creates a new point stamped with the current time in ticks; the logging code orders
        /// points by that timestamp.
        /// </summary>
        public LoggingPointViewModel(Earside earside, TransducerType transducerType, int frequency, double level, VRAResult result, bool isNst)
        {
            Earside = earside;
            TransducerType = transducerType;
            VRAPoint = new VRAPoint { Frequency = frequency, Level = level, Result = result, IsNst = isNst, CreatedTime = DateTime.Now.Ticks };
        }

        public VRAPoint VRAPoint { get; }

        public int Frequency => VRAPoint.Frequency;
        public double Level => VRAPoint.Level;
        public VRAResult Result => VRAPoint.Result;
        public bool IsNst => VRAPoint.IsNst;

        public Earside Earside { get; }

        public TransducerType TransducerType { get; }

        /// <summary>
        /// Level matching is left to VRAPoint.Equals; the four-argument overload additionally
        /// requires the same ear side and transducer type.
        /// </summary>
        public bool Equals(int frequency, double level) => VRAPoint.Equals(frequency, level);

        public bool Equals(int frequency, double level, Earside earside, TransducerType transducerType) =>
            earside == Earside && transducerType == TransducerType && VRAPoint.Equals(frequency, level);

        public override string ToString() => $"{Earside} {VRAPoint}";
    }
}
