/*
 * Holds per-band tables and the per-band arithmetic behind REMSIICalculator. Each table has 18
 * entries indexed like m_nominalMidbandFreq, from 160 Hz at index 0 to 8000 Hz at index 17.
 * CalcLFA and CalcSFA combine table values for one band, CalcStep1 and CalcStep2 each clamp a
 * result to the range 0 to 1, and CalcVerifit multiplies the two. Index 0 has a NaN minimum
 * audible pressure and zero band importance.
 */
using System;

namespace Common.Data.Helpers.Calc
{
	internal static class REMSII
	{
		public const double UNUSED_VALUE = double.NaN;

		internal static readonly int[] m_nominalMidbandFreq = new int[]
		{
			160, 200, 250, 315, 400, 500, 630, 800, 1000, 1250, 1600, 2000, 2500,
			3150, 4000, 5000, 6300, 8000
		};

		private static readonly double[] m_bandImportanceFunction = new double[]
			{
				0, 0.0096, 0.0151, 0.0292, 0.0444, 0.0583, 0.0659, 0.0717, 0.0825, 0.0851, 0.089, 0.0906, 0.0876,
				0.0851, 0.0778, 0.0532, 0.0367, 0.0187
			};

		private static readonly double[] m_bandwidthAdj = new double[]
		{
			15.65, 16.65, 17.65, 18.65, 19.65, 20.65, 21.65, 22.65, 23.65, 24.65, 25.65, 26.65, 27.65, 28.65, 29.65,
			30.65, 31.65, 32.65
		};

		private static readonly double[] m_freefieldToEardrumTF = new double[]
		{
			0, 0.5, 1, 1.4, 1.5, 1.8, 2.4, 3.1, 2.6, 3, 6.1, 12.0, 16.8, 15, 14.3, 10.7, 6.4, 1.8
		};

		private static readonly double[] m_minimumAudiblePressure = new double[]
		{
			UNUSED_VALUE, 17.5, 17.5, 15.07, 12.55, 10.2, 9.24, 8.71, 9.3, 9.41, 10.28, 12.9, 12.96, 13.39, 15.0,
			15.55,
			16.0, 16.0
		};

		private static readonly double[] m_normalSpeechSpectrumLevel = new double[]
		{
			32.41, 34.48, 34.75, 33.98, 34.59, 34.27, 32.06, 28.3, 25.04, 23, 20.15, 17.32, 13.18, 11.55, 9.33, 5.31,
			2.59, 1.13
		};

		private static readonly double[] m_referenceInternalNoiseSpectrumLevel = new double[]
		{
			0.6, -6.2, -4.4, -7, -8.6, -11.5, -12.6, -12.8, -12.2, -13.1, -16.6, -19.8, -24.7, -25.8, -23.9, -21.0,
			-15.3, -9.1
		};

		/// <summary>
		/// Frequencies an audiogram must hold valid points at before a result is computed.
		/// </summary>
		internal static readonly int[] m_requiredFrequencies = {500, 1000, 2000, 4000};

		/// <summary>
		/// For index 1: 1 + (34.48 + 10 + 16.65 + 0.5) / 160 = 1.3852.
		/// </summary>
		internal static double CalcLFA(int index)
		{
			// we want the index as reference to the studies tables
			double nsm = NormalSpeech(index);
			double bw = Bandwidth(index);
			double ff = FreeField(index);

			return 1 + (nsm + 10 + bw + ff) / 160;
		}

		/// <summary>
		/// For index 1: 15 - 16.65 - 0.5 - (-6.2) + 17.5 = 21.55.
		/// </summary>
		internal static double CalcSFA(int index)
		{
			// we want the index as reference to the studies tables
			double bw = Bandwidth(index);
			double ff = FreeField(index);
			double ril = ReferenceNoise(index);
			double mapi = MinAudiblePressure(index);

			return 15 - bw - ff - ril + mapi;
		}

		/// <summary>
		/// Either frequencyIndex or both precomputed values must be given; with none, 0 is
		/// returned.
		/// </summary>
		internal static double CalcStep1(double input, double toneThreshold, int? frequencyIndex = null,
			double? calculatedMap = null,
			double? calculatedSfa = null)
		{
			if (frequencyIndex == null && calculatedMap == null && calculatedSfa == null)
				return 0;

			double mapi = calculatedMap ?? MinAudiblePressure(frequencyIndex.Value);
			double sfa = calculatedSfa ?? CalcSFA(frequencyIndex.Value);

			// For input 60, threshold 30 at index 1: (60 - 30 - 17.5 + 21.55) / 30 = 1.135,
			// clamped to 1.
			double init = (input - toneThreshold - mapi + sfa) / 30;
			double min = Math.Min(init, 1); // non-negative value

			return Math.Max(min, 0);
		}

		internal static double CalcStep2(double input, int? frequencyIndex = null, double? calculatedLfa = null)
		{
			if (frequencyIndex == null && calculatedLfa == null)
				return 0;

			double lfa = calculatedLfa ?? CalcLFA(frequencyIndex.Value);
			// lfa already holds 1 + (nsm + 10 + bw + ff) / 160, so only the input is divided here.
			double max = Math.Min(lfa - input / 160, 1);

			return Math.Max(max, 0);
		}

		internal static double CalcVerifit(double input, double toneThreshold, int frequencyIndex)
		{
			double step1 = CalcStep1(input, toneThreshold, frequencyIndex);
			double step2 = CalcStep2(input, frequencyIndex);

			return CalcVerifit(step1, step2);
		}

		internal static double CalcVerifit(double calculatedStep1, double calculatedStep2)
		{
			// combine our verifit steps
			return calculatedStep1 * calculatedStep2;
		}

		internal static double MinAudiblePressure(int index)
		{
			return m_minimumAudiblePressure[index];
		}

		internal static double BandImportance(int index)
		{
			return m_bandImportanceFunction[index];
		}


		internal static double Bandwidth(int index)
		{
			return m_bandwidthAdj[index];
		}

		internal static double FreeField(int index)
		{
			return m_freefieldToEardrumTF[index];
		}

		internal static double NormalSpeech(int index)
		{
			return m_normalSpeechSpectrumLevel[index];
		}

		internal static double ReferenceNoise(int index)
		{
			return m_referenceInternalNoiseSpectrumLevel[index];
		}
	}
}
