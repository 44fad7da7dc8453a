using System;
using System.Collections.Generic;
using System.Windows;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Enums;

namespace Common.Interfaces.Core.Aud
{
/// <summary>
/// Tinnitus matching signal with per-ear levels and a noise shape; it must be disposed.
/// </summary>
public interface ITinnitusSignal : ISuspendUpdate, IDisposable
{
	///<summary>
	///Earside to output the tinnitus
	///</summary>
	Earside Earside { get; set; }

	/// <summary>
	/// What shape to produce to create the tinnitus
	/// </summary>
	SignalShapeType SignalShape { get; set; }

	/// <summary>
	/// frequency band to use for the tinnitus
	/// </summary>
	double Frequency { get; set; }

	///<summary>
	/// The maximal available level of this tinnitus for the given earside
	///</summary>
	double GetMaxLevel(Earside earside);

	///<summary>
	/// set the desired level of tinnitus
	///</summary>
	void SetLevel(Earside earside, double level);

	///<summary>
	/// gets the actual levels used since max level of SD is maxed out already
	/// may not be the set level, since that may not have been possible to reach
	/// and thus the max has been used
	///</summary>
	double GetLevel(Earside earside);

	///<summary>
	/// If this tinnitus is currently presented or not
	///</summary>
	bool IsPresented { get; set; }

	/// <summary>
	/// Set shape of noise, bandwidth and slope is applied to both noise and broadband signal
	/// </summary>
	/// <param name="noiseShape">ste</param>
	/// <param name="side">0: left, 1: right, 2: both </param>
	void SetNoise(NoiseShape noiseShape, int side = 2);

	/// <summary>
	/// Side uses the same coding as in SetNoise: 0 is left, 1 is right.
	/// </summary>
	NoiseShape GetNoise(int side);

	/// <summary>
	/// Returns absolute attenuation to given correction value
	/// </summary>
	double OrderToAttenuation(int order);

	/// <summary>
	/// returns correction value for given attenuation
	/// </summary>
	int AttenuationToOrder(double attenuation);

	/// <summary>
	/// only used in three level signals
	///</summary>
	double ToneToNoiseRatio { get; set; }

	///<summary>
	/// the time for pulsing in ms, if this is used
	///</summary>
	int PulseTime {
		// Pulse time in ms, used only when the signal pulses.
		get; set;
	}

	/// <summary>
	/// signal type for the noise part(s).
	/// </summary>
	SignalType NoiseSignalType { get; set; }

	/// <summary>
	/// signal type for the masking part of the signal
	/// </summary>
	SignalType MaskingSignalType { get; set; }

	/// <summary>
	/// indicator of signals in presentation
	/// first is the response end, then the level and present
	///
	/// X: fixed points (Warble frequency, Start frequency, End frequency)
	/// Y: fixed points
	/// Z: Noice_0, Noice_1, Noice_2, Noice_3, Noice_4
	/// if (X >= Noice_0) {
	/// 	if (X < Noice_2)
	/// 		bandwidth = Noice_1
	/// 	else
	/// 		bandwidth = Noice_3
	/// } else {
	/// 		bandwidth = Noice_4
	/// }
	/// slope = ((Y / 1000) / Noice_2) * 6 - 6;
	/// </summary>
	IList<Point> Response { get;}


	/// <summary>
	/// How the tinnitus signal is built.
	/// </summary>
	public enum SignalShapeType
	{
		Undefined, 		// no signal is presented
		ToneWithNoise, 	// a tone with a filtered out band, filled up with noise
		Noise,			// just noise of the given bandwidth
		Broadband       // this is the NB variant
	} ;

	/// <summary>
	/// Noise band: the width in octaves and the skirt slope in dB per octave; both default to 0.
	/// </summary>
	public struct NoiseShape
	{
		public double Bandwidth = 0; // octaves
		public double Slope = 0;     // dB/octave

		/// <summary>
		/// An explicit parameterless struct constructor with field initializers needs C# 10 or
		/// later.
		/// </summary>
		public NoiseShape() { }
		public NoiseShape(double bandwidth, double slope)
		{
			Bandwidth = bandwidth;
			Slope = slope;
		}

		/// <summary>
		/// Copies another shape field by field.
		/// </summary>
		public NoiseShape(ITinnitusSignal.NoiseShape noiseShape)
		{
			Bandwidth = noiseShape.Bandwidth;
			Slope = noiseShape.Slope;
		}

		/// <summary>
		/// Exact double comparison, so values that are computed may not compare equal.
		/// </summary>
		public override readonly bool Equals(object o) => o is ITinnitusSignal.NoiseShape noiseShape && noiseShape.Bandwidth == Bandwidth && noiseShape.Slope == Slope;

		/// <summary>
		/// Built from the same two fields as Equals, so equal shapes hash the same.
		/// </summary>
		public override readonly int GetHashCode() => (Bandwidth, Slope).GetHashCode();
	}
}
}
