/*
 * Converts a numeric hardware revision and BOM index into a version value, where the BOM is shown
 * as an empty string or a single letter.
 */
using System;
using System.Globalization;
using System.Linq;

namespace Peldador.Gen2.Core
{
	public class HardwareVersion
	{
		private const string CHARACTERS_MAP = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";


		#region Properties

		public int Revision { get; private set; }

		public string Bom { get; private set; }

		#endregion

		#region Constructors
		
		/// <param name="revision">Revision</param>
		/// <param name="bom">BOM</param>
		/// <exception cref="System.ArgumentException">Thrown if the BOM number is invalid</exception>
		public HardwareVersion(int revision, int bom)
		{
			// The valid BOM range is 1 to 27, which is 26 letters plus the plain value 1. For
			// example, 28 throws an exception and 0 throws an exception.
			if (bom < 1 || 
			    bom > CHARACTERS_MAP.Length + 1)
			{
				throw new ArgumentException(String.Format("Invalid BOM revision {0}", bom), "bom");
			}
			Revision = revision;

			// BOM 1 has no letter suffix.
			if (bom == 1)
			{
				Bom = String.Empty;
			}
			else
			{
				// Index is bom minus 2, so 2 gives "A", 3 gives "B" and 27 gives "Z".
				Bom = CHARACTERS_MAP.ElementAt(bom - 2).ToString(CultureInfo.InvariantCulture);
			}
		}
		#endregion
	}
}
