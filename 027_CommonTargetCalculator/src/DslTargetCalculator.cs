/*
 * Computes hearing-aid targets by passing each ear's audiometry to a DslWrapper and reading curves
 * back from it. Before each curve query, UpdateAudiometryData copies the usable air-conduction,
 * bone and UCL points, plus the stored RECD and REUG for that ear, into the wrapper. The wrapper
 * holds one ear's data at a time, so the copy and the query run together under a lock.
 * CalculateTarget routes each FittingCurveType to a wrapper curve, a predicted RECD or REUG, or an
 * audiogram in SPL. Settings changes are passed to the wrapper, and edits to the DSL settings
 * trigger OnSettingsChanged.
 */
namespace Common.TargetCalculator
{
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using System.IO;
	using System.Linq;
	using System.Reflection;

	using Common.Config.TestSettings.Rem.Fitting;
	using Common.Data.Aud.Audiometry;
	using Common.Data.Helpers;
	using Common.Fitting;
	using Common.Interfaces.Configuration;
	using Common.Interfaces.Core.Aud;
	using Common.Interfaces.Core.Common;
	using Common.Interfaces.Enums;
	using Common.Interfaces.Targets;

	internal class DslTargetCalculator : BaseTargetCalculator
	{
		/// <summary>
		/// Keeps an RECD curve together with its parameters so both reach SetRECD as one pair.
		/// </summary>
		private class RecdData
		{
			public IList<GainPoint> Recd;
			public IRecdParams Params;
		}

		private readonly DslWrapper m_dslWrapper;
		/// <summary>
		/// One slot per ear, indexed by earside.Index(). These are filled by SetRecd and SetReug
		/// and read on every UpdateAudiometryData.
		/// </summary>
		private readonly RecdData[] m_recd = new RecdData[2];
		private readonly IList<GainPoint>[] m_reug = new IList<GainPoint>[2];

		/// <summary>
		/// Frequency table with 23 entries, read by GetFrequencyByIndex19.
		/// </summary>
		private static readonly short[] c_freqs =
		{
			125, 160, 200, 250, 315, 400, 500, 630, 750, 800, 1000, 1250, 1500, 1600, 2000, 2500, 3000, 3150, 4000,
			5000, 6000, 6300, 8000
		};

		/// <summary>
		/// Curves reported as changed when UpdateTargets gets no list. Pogo90MPO is not among them.
		/// </summary>
		private static readonly FittingCurveType[] c_allTargets =
		{
			FittingCurveType.NALNL1,
			FittingCurveType.NALNL2,
			FittingCurveType.DSLv4,
			FittingCurveType.DSLv4OUT,
			FittingCurveType.DSLv5,
			FittingCurveType.DSLv5OUT,
			FittingCurveType.MPO,
			FittingCurveType.DSLHighMpoMetric
		};

		/// <summary>
		/// The wrapper is built with this calculator and with the directory of the executing
		/// assembly as its install path.
		/// </summary>
		public DslTargetCalculator() : base(new List<FittingCurveType>(8)
		{
			FittingCurveType.DSLv4,
			FittingCurveType.DSLv4OUT,
			FittingCurveType.DSLv5,
			FittingCurveType.DSLv5OUT,
			FittingCurveType.NALNL1,
			FittingCurveType.NALNL2,
			FittingCurveType.MPO,
			FittingCurveType.DSLHighMpoMetric
		}) => m_dslWrapper = new DslWrapper(this) { ApplicationInstallPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) };

		/// <summary>
		/// Reads the product version of DSLmio.dll in the configured install path. It gives null
		/// when no IConfiguration resolves or when any step throws.
		/// </summary>
		public override string Version
		{
			get
			{
				try
				{
					IConfiguration c = Common.SuiteTools.SuiteProps.Resolve<IConfiguration>();
					if (c != null)
					{
						return FileVersionInfo.GetVersionInfo(Path.Combine(c.InstallPath, "DSLmio.dll"))?.ProductVersion;
					}
				}
				catch
				{
					// ignored
				}
				return null;
			}
		}

		public override FittingPrescriptionType FittingType => FittingPrescriptionType.Dsl;

		/// <summary>
		/// Rebuilds the wrapper's per-ear inputs from scratch, keeping only points whose status
		/// allows fitting. Without a data set or a matching curve, the list is empty rather than
		/// null.
		/// </summary>
		private void UpdateAudiometryData(Earside earside)
		{
			//Bort med alla konfidenshängare
			AudiometryCurveData audioGram = m_dataSet?.GetCommonAudiogram(earside);

			IList<GainPoint> ac = new List<GainPoint>();
			if (audioGram != null)
			{
				foreach (AudiometryDataPoint point in audioGram)
				{
					if (point.Status.CanUseForFitting())
					{
						ac.Add(new GainPoint(point.Frequency, point.Level));
					}
				}
			}

			//Bort med alla konfidenshängare
			IList<GainPoint> bc = new List<GainPoint>();
			// Bone points are sent only when bone use is enabled. Only the first bone threshold
			// curve for this ear is used.
			if (FittingSettings.FittingOutputSettings.UseBone)
			{
				AudiometryCurveData boneGram = m_dataSet?.FirstOrDefault(n => (
					                                                              n.TransducerData?.Transducer?.Type ==
					                                                              TransducerType.Bone) &&
				                                                              n.Earside == earside &&
				                                                              n.ThresholdType == ThresholdType.Threshold);
				if (boneGram != null)
				{
					foreach (AudiometryDataPoint point in boneGram)
					{
						if (point.Status.CanUseForFitting())
						{
							bc.Add(new GainPoint(point.Frequency, point.Level));
						}
					}
				}
			}

			//Bort med alla konfidenshängare
			AudiometryCurveData uclGram = m_dataSet?.FirstOrDefault(n => n.Earside == earside && n.ThresholdType == ThresholdType.UCL);
			IList<GainPoint> ucl = new List<GainPoint>();
			if (uclGram != null)
			{
				foreach (AudiometryDataPoint point in uclGram)
				{
					if (point.Status.CanUseForFitting())
					{
						ucl.Add(new GainPoint(point.Frequency, point.Level));
					}
				}
			}

			// These assignments overwrite whatever the wrapper held for the other ear, so they
			// must run before each query.
			m_dslWrapper.ACAudiogram = ac;
			m_dslWrapper.BCAudiogram = bc;
			m_dslWrapper.UCLAudiogram = ucl;
			// If SetRecd was never called for this ear, no RECD is handed over.
			m_dslWrapper.SetRECD(m_recd[earside.Index()]?.Recd, m_recd[earside.Index()]?.Params);
			m_dslWrapper.REUGValues = m_reug[earside.Index()];
		}

		/// <summary>
		/// Gives null when there is no data set, and also for the non-curve types listed below. A
		/// type not listed throws.
		/// </summary>
		private IList<FittingPoint> GetTarget(Earside earside, int inputLevel, FittingCurveType fittingCurveType)
		{
			if (m_dataSet == null)
			{
				return null;
			}

			// The wrapper holds per-ear state, so loading it and the library call are serialized
			// across threads.
			lock (this)
			{
				UpdateAudiometryData(earside);
				switch (fittingCurveType)
				{
					case FittingCurveType.NALNL1:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.NALNL1, inputLevel);
					case FittingCurveType.NALNL2:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.NALNL2, inputLevel);
					case FittingCurveType.DSLv4:
					case FittingCurveType.DSLv4OUT:
						// Both DSLv4 variants ask the wrapper for the DSLv4OUT curve.
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DSLv4OUT, inputLevel);
					case FittingCurveType.DSLv5:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DSLv5, inputLevel);
					case FittingCurveType.DSLv5OUT:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DSLv5OUT, inputLevel);
					case FittingCurveType.MPO:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.MPO, inputLevel);
					case FittingCurveType.DSLHighMpoMetric:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.DSLHighMpoMetric, inputLevel);
					// Pogo90MPO always uses input level 90 and ignores inputLevel.
					case FittingCurveType.Pogo90MPO:
						return m_dslWrapper.GetTargetCurve(earside, FittingCurveType.Pogo90MPO, 90);
					case FittingCurveType.None:
					case FittingCurveType.PredictedRecd:
					case FittingCurveType.PredictedReug:
					case FittingCurveType.AcInSpl:
					case FittingCurveType.UclInSpl:
						break;
					default:
						throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
				}
			}
			return null;
		}

		/// <summary>
		/// Asks for the pediatric prediction and gives null when the wrapper returns nothing or an
		/// empty list. Coupler and earpiece types come from the RecdType setting, and the result is
		/// flagged as calculated.
		/// </summary>
		private TargetData PredictedRecdValues(Earside earside)
		{
			IList<FittingPoint> points = m_dslWrapper.GetPredictedRECDValues(ClientType.Pediatric)?.Select(p => (FittingPoint)p)
				.ToList();

			if (points == null || !points.Any())
			{
				return null;
			}

			return new TargetData
			{
				Target = points,
				Params = new RecdParams
				{
					IsCalculated = true,
					CouplerType = FittingSettings.FittingOutputSettings.RecdType.ToCouplerType(),
					EarpieceType = FittingSettings.FittingOutputSettings.RecdType.ToEarpieceType()
				}
			};
		}

		private TargetData PredictedReugValues()
		{
			List<FittingPoint> points = m_dslWrapper.GetPredictedREUGValues(ClientType.Pediatric)?.Select(p => (FittingPoint)p).ToList();

			if (points == null || !points.Any())
			{
				return null;
			}
			return new TargetData
			{
				Target = points
			};
		}

		/// <summary>
		/// Loads this ear into the wrapper under the lock, then reads its SPL conversion. The
		/// result is null if the wrapper gives null.
		/// </summary>
		private IList<FittingPoint> ACAudiogramInSpl(Earside earside)
		{
			lock (this)
			{
				UpdateAudiometryData(earside);
				return m_dslWrapper.ACAudiogramInSPL?.Select(p => (FittingPoint)p).ToList();
			}
		}

		private IList<FittingPoint> UclAudiogramInSpl(Earside earside)
		{
			lock (this)
			{
				UpdateAudiometryData(earside);
				return m_dslWrapper.UCLAudiogramInSPL?.Select(p => (FittingPoint) p).ToList();
			}
		}

		protected override void UpdateHearingAidSetting() => base.UpdateHearingAidSetting();

		/// <summary>
		/// Packs the date of birth as a decimal yyyymmdd number, so 7 March 2010 becomes 20100307.
		/// </summary>
		private int ConvertDateOfBirth(FittingAge age)
		{
			DateTime dob = age.ToDateOfBirth();
			return dob.Year * 10000 + dob.Month * 100 + dob.Day;
		}

		/// <summary>
		/// Any index outside the table gives 125, the first entry.
		/// </summary>
		private int GetFrequencyByIndex19(int idx)
		{
			if (idx < 0 || idx >= c_freqs.Length)
			{
				return 125;
			}

			return c_freqs[idx];
		}

		/// <summary>
		/// Only the Adult prediction maps to the adult client. Every other prediction type uses the
		/// pediatric client.
		/// </summary>
		private static ClientType _ToClientType(PredictionType predictionType) =>
			predictionType == PredictionType.Adult ? ClientType.Adult : ClientType.Pediatric;

		/// <summary>
		/// Returns true only when the stored curve for the ear changed.
		/// </summary>
		public override bool SetReug(Earside earside, IList<GainPoint> reug, PredictionType predictionType = PredictionType.Undefined)
		{
			// A null curve, or any prediction type but Undefined, is replaced by the library's
			// prediction.
			if (reug == null || predictionType != PredictionType.Undefined)
			{
				reug = m_dslWrapper.GetPredictedREUGValues(_ToClientType(predictionType));
			}

			// This == compares list references, so a new list with equal values still counts as a
			// change.
			if (m_reug[earside.Index()] == reug)
			{
				return false;
			}

			m_reug[earside.Index()] = reug;
			return true;
		}

		/// <summary>
		/// Works like SetReug, but stores the curve together with its parameters.
		/// </summary>
		public override bool SetRecd(Earside earside, IList<GainPoint> recd, IRecdParams recdParams, PredictionType predictionType = PredictionType.Undefined)
		{
			if (recd == null || predictionType != PredictionType.Undefined)
			{
				recd = m_dslWrapper.GetPredictedRECDValues(_ToClientType(predictionType));
			}

			// If the curve reference is the same, the call returns false and the new recdParams
			// are not stored.
			if (m_recd[earside.Index()]?.Recd == recd)
			{
				return false;
			}

			m_recd[earside.Index()] = new RecdData { Recd = recd, Params = recdParams };
			return true;
		}

		public override Common.Interfaces.Setup.ISettings Settings
		{
			get
			{
				return base.Settings;
			}

			// A value that is not a FittingSettings gives the wrapper null.
			set
			{
				if (Settings == value)
				{
					return;
				}

				m_dslWrapper.PrescriptionSetting = value as FittingSettings;

				// FittingSettings is read before and after base.Settings is assigned. This unhooks
				// the handler from the outgoing DSL settings and hooks it to the incoming ones, so
				// only the current object raises OnSettingsChanged.
				if (FittingSettings?.FittingDslSettings != null)
				{
					FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
				}

				base.Settings = value;

				if (FittingSettings?.FittingDslSettings != null)
				{
					FittingSettings.FittingDslSettings.PropertyChanged += OnDslSettingsPropertyChanged;
				}
			}
		}

		private void OnDslSettingsPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args) =>
			OnSettingsChanged();

		protected override void UpdateTargets(IList<FittingCurveType> changedCurves = null)
		{
			if (!CanInvokeTargetsUpdated)
			{
				return;
			}

			// A null list means every curve in c_allTargets is reported.
			changedCurves ??= c_allTargets;
			InvokeTargetsUpdated(changedCurves);
		}

		/// <summary>
		/// The wrapper gets the new client settings before the base class reacts to the change.
		/// </summary>
		protected override void OnClientChanged()
		{
			m_dslWrapper.SetClient(FittingSettings.FittingClientSettings);
			base.OnClientChanged();
		}

		/// <summary>
		/// The DSL and NAL curves, MPO and DSLHighMpoMetric go through GetTarget, so they can yield
		/// a TargetData whose Target is null. None yields an empty list, and any type not listed
		/// throws.
		/// </summary>
		public override TargetData CalculateTarget(Earside earside, FittingCurveType fittingCurveType, int inputLevel)
		{
			switch (fittingCurveType)
			{
				case FittingCurveType.NALNL1:
				case FittingCurveType.NALNL2:
				case FittingCurveType.DSLv4:
				case FittingCurveType.DSLv4OUT:
				case FittingCurveType.DSLv5:
				case FittingCurveType.DSLv5OUT:
				case FittingCurveType.MPO:
					return new TargetData { Target = GetTarget(earside, inputLevel, fittingCurveType) };
				case FittingCurveType.PredictedRecd:
					return PredictedRecdValues(earside);
				case FittingCurveType.PredictedReug:
					return PredictedReugValues();
				case FittingCurveType.AcInSpl:
					return new TargetData { Target = ACAudiogramInSpl(earside) };
				case FittingCurveType.UclInSpl:
					return new TargetData { Target = UclAudiogramInSpl(earside) };
				case FittingCurveType.DSLHighMpoMetric:
					return new TargetData { Target = GetTarget(earside, inputLevel, fittingCurveType) };
				case FittingCurveType.Pogo90MPO:
					return new TargetData { Target = GetTarget(earside, 90, fittingCurveType) };
				case FittingCurveType.None:
					return new TargetData { Target = new List<FittingPoint>() };
				default:
					throw new ArgumentOutOfRangeException(nameof(fittingCurveType));
			}
		}

		/// <summary>
		/// Detaches the DSL settings handler before the base class disposes.
		/// </summary>
		public override void Dispose()
		{
			if (FittingSettings?.FittingDslSettings != null)
			{
				FittingSettings.FittingDslSettings.PropertyChanged -= OnDslSettingsPropertyChanged;
			}
			base.Dispose();
		}
	}
}
