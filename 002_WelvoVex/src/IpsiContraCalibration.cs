/*
 * Holds calibration levels for one transducer; the constructor sizes Tones to eight zeroed
 * entries, so indexes 0 to 7 work at once.
 */
using System;

namespace WelvoVex
{
	public class IpsiContraCalibration
	{
		public Int16 Transducer { get; set; }
		public Int16[] Tones { get; set; }
		public Int16 BBN { get; set;}
		public Int16 LPN { get; set; }
		public Int16 HPN { get; set; }
        public IpsiContraCalibration()
        {
            Tones = new Int16[8];
        }
	}
}
