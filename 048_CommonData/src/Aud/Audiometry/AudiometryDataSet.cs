using System.Collections.Generic;
using System.Linq;
using Common.Interfaces.Enums;
using Common.Data.Aud.Common;
using Common.Interfaces.Core.Aud;
using Common.Interfaces.Data;
using TestId = Common.Interfaces.Enums.TestId;

namespace Common.Data.Aud.Audiometry;

/// <summary>
///  The data for a full audiometry session
/// </summary>
public class AudiometryDataSet : BaseAudDataSet<AudiometryCurveData>
{
	/// <summary>
	///  Constructor - used for property grids
	/// </summary>
	public AudiometryDataSet() : this(null)
	{}

	/// <summary>
	///  Constructor - only to be used by SessionRecord and dbKey will remain null if the owning session is not yet saved to the database
	/// </summary>
	/// <param name="session"></param>
	/// <param name="dbKey"></param>
	internal AudiometryDataSet(ISession session, object dbKey = null) : base(TestId.Audiometry, session, dbKey)
	{
	}

	/// <summary>
	///  Creates a new audiometry curve for adding to the data set.
	/// </summary>
	public AudiometryCurveData CreateCurve()
	{
		return new AudiometryCurveData(Dispatcher);
	}

	/// <summary>
	///  Returns the audiogram for earside, transducer, audio mode, threshold, and aided level.  Nulls make the match non-specific
	/// </summary>
	/// <param name="earside"></param>
	/// <param name="transducer"></param>
	/// <param name="audioMode"></param>
	/// <param name="thresholdType"></param>
	/// <param name="aided"></param>
	/// <returns></returns>
	public AudiometryCurveData GetAudiogram(Earside earside, ITransducer transducer = null, AudioMode audioMode = AudioMode.HL, ThresholdType thresholdType = ThresholdType.Threshold, bool? aided = null)
	{
		// A null transducer becomes TransducerType.Undefined, which matches any transducer below.
		return GetAudiogram(earside, transducer == null ? TransducerType.Undefined : transducer.Type, audioMode, thresholdType, aided);
	}

	/// <summary>
	///  Returns the audiogram for earside, transducer, audio mode, threshold, and aided level.  Nulls make the match non-specific
	/// </summary>
	/// <param name="earside"></param>
	/// <param name="transducerType"></param>
	/// <param name="audioMode"></param>
	/// <param name="thresholdType"></param>
	/// <param name="aided"></param>
	/// <returns></returns>
	public AudiometryCurveData GetAudiogram(Earside earside, TransducerType transducerType = TransducerType.Undefined, AudioMode audioMode = AudioMode.HL, ThresholdType thresholdType = ThresholdType.Threshold, bool? aided = null)
	{
		// Returns the first match in set order. When a transducer type is given, a curve without
		// transducer data does not match.
		return this.FirstOrDefault(c => c != null && c.Earside == earside &&
										(transducerType == TransducerType.Undefined || c.TransducerData?.Type == transducerType) &&
										c.ThresholdType == thresholdType &&
										c.AudioMode == audioMode && 
										(aided == null || aided == c.IsAided));
	}

	/// <summary>
	/// Without a transducer, bone conduction curves are skipped and AC curves, or curves with no
	/// transducer data, are chosen. Among matches a curve that has masked points wins.
	/// </summary>
	public AudiometryCurveData GetCommonAudiogram(Earside earside, ITransducer transducer = null, ThresholdType thresholdType = ThresholdType.Threshold, AudioMode audioMode = AudioMode.HL)
	{
		if (Count == 0)
			return null;

		IEnumerable<AudiometryCurveData> set = null!;
		if (transducer != null)
		{
			// A transducer with no Id is matched by type; otherwise it is matched by its Id.
			if (string.IsNullOrEmpty(transducer.Id))
				set = this.Where(c => c != null && c.TransducerData?.Type == transducer.Type && c.Earside == earside && c.ThresholdType == thresholdType && c.AudioMode == audioMode);
			else
				set = this.Where(c => c != null && c.TransducerData?.Transducer?.Id == transducer.Id && c.Earside == earside && c.ThresholdType == thresholdType && c.AudioMode == audioMode);
		}
		else
		{
			var all = this.Where(c => 
									  c.Earside == earside &&
									  c.TransducerData?.Type.IsBC() != true &&
									  c.ThresholdType == thresholdType &&
									  c.AudioMode == audioMode);
			if (all == null)
				return null;
			set = all.Where(c => c?.TransducerData == null || c.TransducerData.Type.IsAC());

			if (!set.Any())
				set = all.Where(c => c?.TransducerData != null && c.TransducerData.Type.IsFF());
		}

		// in the set, it should be either AC or FF but not both.  If both somehow exists there will be duplicates
		return set?.FirstOrDefault(c => c != null && c.HaveMasked) ?? set?.FirstOrDefault();
	}

}
