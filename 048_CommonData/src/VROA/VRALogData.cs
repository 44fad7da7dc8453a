/*
 * Records the points of one VRA run for a single ear side and transducer; Points stays null until
 * a caller assigns a list.
 */
using System.Collections.Generic;
using Common.Interfaces.Enums;

namespace Common.Data.VROA
{
    public class VRALogData
    {
        public VRALogData() { }

        public VRALogData(Earside earside, TransducerType transducerType)
        {
            Earside = earside;
            TransducerType = transducerType;
        }

        public Earside Earside { get; set; }
        public TransducerType TransducerType { get; set; }

        public IList<VRAPoint> Points { get; set; }
    }
}
