using System.Runtime.Serialization;
using Seldavex.MvvmTools.Converters;
using Common.Interfaces.Enums;
using Common.Data.Helpers;
using Newtonsoft.Json;
using NumberPrecisionConverter = Common.Interfaces.JsonConverters.NumberPrecisionConverter;

namespace Common.Data.Aud.Audiometry;

/// <summary>
///  An audiometry data point
/// </summary>
public class AudiometryDataPoint : ObservableData
{
	private int                 m_frequency;
	private double              m_level;

	public AudiometryDataPoint()
	{
	}

	public AudiometryDataPoint(int frequency, double level, AudStatus status = AudStatus.Heard)
	{
		m_frequency = frequency;
		m_level = level;
		m_status = status;
	}

	/// <summary>
	///  The unmodified frequency
	/// </summary>
	public int Frequency
	{
		get => m_frequency;
		set
		{
			// A read-only point ignores writes without reporting them; the same holds for every
			// setter below except ExtraData.
			if (!m_isReadOnly)
				SetProperty(value, ref m_frequency);
		}
	}

	private AudStatus m_status;

	/// <summary>
	///  Current status
	/// </summary>
	public AudStatus Status
	{
		get => m_status;
		set
		{
			if (!m_isReadOnly)
				SetProperty(value, ref m_status);
		}
	}

	private AudStatus? m_unmaskedStatus;

	/// <summary>
	///  Current unmaskedStatus
	/// </summary>
	[JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
	public AudStatus? UnmaskedStatus
	{
		get => m_unmaskedStatus;
		set
		{
			if (!m_isReadOnly)
				SetProperty(value, ref m_unmaskedStatus);
		}
	}

	/// <summary>
	///  Sets the threshold giving consideration to masking and status flags
	/// </summary>
	/// <param name="level"></param>
	/// <param name="status"></param>
	/// <param name="maskingLevel"></param>
	public void SetThreshold(int level, AudStatus status, int? maskingLevel = null)
	{
		// With no masking level, an already masked point keeps its masked result and the new level
		// is stored as its unmasked level.
		if (maskingLevel == null) // not masked
		{
			if (IsMasked)
			{
				// was masked and now isn't
				UnmaskedLevel = level;
				UnmaskedStatus = status;
			}
			else
			{
				Level = level;
				Status = status;
			}

			return;
		}

		// An unmasked point becoming masked keeps its old level and status as the unmasked pair
		// before they are overwritten.
		if (!IsMasked) // old point wasn't masked 
		{
			// was not masked and now is
			// save the old level and status in the unmasked levels and status
			UnmaskedLevel = Level;
			UnmaskedStatus = Status;
		}

		Level = level;
		MaskingLevel = maskingLevel;
		Status = status;
	}

	/// <summary>
	/// Clears the unmasked pair. With keepMasked the point stays masked, now with this level.
	/// </summary>
	public void SetUnmaskedThreshold(int level, AudStatus status, bool keepMasked = false)
	{
		Level = level;
		UnmaskedLevel = null;
		UnmaskedStatus = null;
		if (!keepMasked)
			MaskingLevel = null;
		Status = status;
	}

	/// <summary>
	///  The level in dB.  If masking, its the masked level
	/// </summary>
	[JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
	public double Level
	{
		get => m_level;
		set
		{
			if (!m_isReadOnly)
				SetProperty(value, ref m_level);
		}
	}

	private double? m_maskingLevel;

	/// <summary>
	///  Masking level
	/// </summary>
	[JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
	[JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
	public double? MaskingLevel
	{
		get => m_maskingLevel;
		set
		{
			if (m_isReadOnly)
				return;
			// True only when null changes to a value or a value changes to null, because IsMasked
			// depends only on whether it is null.
			var isMasked = (!m_maskingLevel.HasValue && value.HasValue) || (m_maskingLevel.HasValue && !value.HasValue);
			SetProperty(value, ref m_maskingLevel);
			if (isMasked)
				OnPropertyChanged(nameof(IsMasked));
		}
	}

	private double? m_unmaskedLevel;

	/// <summary>
	///  Secondary unmasked level, used when masked
	/// </summary>
	[JsonConverter(typeof(NumberPrecisionConverter), 1, true)]
	[JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
	public double? UnmaskedLevel
	{
		get => m_unmaskedLevel;
		set
		{
			if (m_isReadOnly)
				return;
			// HaveUnmasked is raised only when the value goes from null to set or from set to
			// null.
			var haveUnmasked = (!m_unmaskedLevel.HasValue && value.HasValue) || (m_unmaskedLevel.HasValue && !value.HasValue);
			SetProperty(value, ref m_unmaskedLevel);
			if (haveUnmasked)
				OnPropertyChanged(nameof(HaveUnmasked));
		}
	}

	/// <summary>
	///  True if masked
	/// </summary>
	[JsonIgnore]
	public bool IsMasked => MaskingLevel != null;

	/// <summary>
	///  True if HaveUnmasked
	/// </summary>
	[JsonIgnore]
	public bool HaveUnmasked => UnmaskedLevel != null;

	private object m_extraData;

	/// <summary>
	///  Data attached to this tone
	/// </summary>
	[JsonProperty( NullValueHandling = NullValueHandling.Ignore)]
	public object ExtraData
	{
		get => m_extraData;
		set => SetProperty(value, ref m_extraData);
	}

	/// <inheritdoc />
	public override string ToString()
	{
		var s = $"{m_frequency}: {m_level:N0}";
		if (m_maskingLevel != null)
			s += $", Mask: {m_maskingLevel:N0}";
		if (m_unmaskedLevel != null)
			s += $", Unmasked: {m_unmaskedLevel:N0}";
		if (!m_status.IsLikeValid())
			s += $", {m_status}";
		return s;
	}

	[OnDeserialized]
	internal void OnDeserialized(StreamingContext context)
	{
		// With no unmasked level, any unmasked status read from the file is dropped so the two
		// stay consistent.
		if (!HaveUnmasked) // was causing inconsistent "have unmasked" scenario after older files read
			UnmaskedStatus = null;
	}
}
