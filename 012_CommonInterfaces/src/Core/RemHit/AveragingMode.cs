namespace Common.Interfaces.Core.RemHit
{
	/// <summary>
	/// Members are numbered implicitly from 0. Inserting one shifts every later value.
	/// </summary>
	public enum AveragingMode
	{
		/// <summary>
		/// 0: averaging disabled.
		/// </summary>
		None,                   // Disable all averaging
		/// <summary>
		/// Values averaged in dB with a 0.5 exponential factor. ExponentialLinear does the same on
		/// linear values.
		/// </summary>
		Exponential,            // Average in dB 50% Exponential
		ExponentialLinear,      // Average in Lin 50% Exponential
		/// <summary>
		/// Ltas modes average over a user-set time rather than exponentially. The dB and linear
		/// variants differ the same way as the exponential pair.
		/// </summary>
		Ltas,                   // Average in dB Linear Term Average Spectrum, user defined times
		LtasLinear,
		SevenPassPointWise // Seven passes, each point averaged on its own              // Average in Lin Linear Term Average Spectrum, user defined times
    }
}
