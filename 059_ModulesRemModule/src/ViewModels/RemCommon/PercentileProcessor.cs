using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Common.Data.Helpers.Calc;
using Common.Data.Rem.Percentile;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

namespace Modules.RemModule.ViewModels.RemCommon {

	/// <summary>
	/// Helper class for processing percentile data. Processor needs lots of internal data
	/// and therefore should not be used everywhere.
	/// </summary>
	public class PercentileProcessor {

		/// <summary>
		/// What is collected for one ear: per frequency the sorted input and output levels of the
		/// frames, their power sums, the frames in order of arrival (to drop those older than the
		/// process time) and the power sums of the LTAS frames.
		/// </summary>
		private class EarData {
			public readonly List<LinkedList<float>> Inputs = new List<LinkedList<float>>();
			public readonly List<LinkedList<float>> Outputs = new List<LinkedList<float>>();
			public readonly Queue<(DateTime Time, ProbePoint[] Points)> Frames = new Queue<(DateTime, ProbePoint[])>();
			public ProbePoint[] Averages;
			public int Count;
			public ProbePoint[] LtasSums;
			public int LtasCount;
		}

		private readonly Dictionary<Earside, EarData> m_ears = new Dictionary<Earside, EarData>();
		private readonly Earside m_earside = Earside.None;

		private readonly IMeasurement m_measurement;

		private IList<int> m_percentages;
		private bool m_isActive;

		/// <summary>
		/// Fires when new Rem points are available
		/// </summary>
		public event Action<Earside, PercentileDataPoint[]> NewRemPointsAvailable;

		/// <summary>
		/// Default constructor
		/// </summary>
		public PercentileProcessor() {
			// Initialise SETTINGS
			m_isActive = false;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public PercentileProcessor(IList<int> percentages, bool isActive = true) {
			// Initialise SETTINGS
			m_percentages = percentages;
			m_isActive = isActive;
		}

		/// <summary>
		/// Processor of the ears in <paramref name="earside"/>, each collected on its own.
		/// </summary>
		public PercentileProcessor(IList<int> percentages, Earside earside, bool isActive = true) : this(percentages, isActive) {
			m_earside = earside;
		}

		/// <summary>
		/// Default constructor
		/// </summary>
		public PercentileProcessor(IMeasurement measurement, IList<int> percentages, bool isActive = true) : this(percentages, isActive) {

			m_measurement = measurement;

			if (m_measurement != null) {
				m_measurement.NewDataAvailable += OnMeasurementNewDataAvailable;
			}
		}

		// Public properties //

		/// <summary>
		/// Gets or sets the percentiles
		/// </summary>
		public IList<int> Percentages {
			get => m_percentages;
			set {
				m_percentages = value;
				// Assigning percentages always clears the collected data, even if the list is
				// unchanged.
				Reset();
			}
		}

		/// <summary>
		/// Returns whether master control is active
		/// </summary>
		public bool IsActive {
			get => m_isActive;
			set {
				// Setting the same value keeps the collected data; only a real change clears it.
				if (value == m_isActive) return;

				m_isActive = value;
				Reset();
			}
		}

		/// <summary>
		/// Frames older than this are dropped from the percentiles (a sliding window); null keeps
		/// every frame since the last reset.
		/// </summary>
		public TimeSpan? ProcessTime { get; set; }

		/// <summary>Whether the input (reference) levels are collected beside the output levels.</summary>
		public bool ProcessInput { get; set; } = true;

		private void OnPercentileSettingsChanged(object sender, NotifyCollectionChangedEventArgs args) {
			if (m_percentages == null) {
				Reset();
			}
		}

		/// <summary>
		/// Resets the module
		/// </summary>
		public void Reset() {
			m_ears.Clear();
		}

		/// <summary>Clears what was collected for one ear (for both with Both).</summary>
		public void Reset(Earside earside) {
			foreach (var ear in m_ears.Keys.Where(e => e == earside || earside.IsDualSide() && e.IsSingleSide()).ToList())
				m_ears.Remove(ear);
		}

		private EarData Ear(Earside earside) {
			if (!m_ears.TryGetValue(earside, out var ear)) m_ears[earside] = ear = new EarData();
			return ear;
		}

		/// <summary>Whether frames of the ear are collected: the ears named at construction (any, when none).</summary>
		private bool Handles(Earside earside) =>
			m_earside == Earside.None || earside == Earside.None || m_earside == earside || m_earside.IsDualSide() && earside.IsSingleSide();

		private IEnumerable<LinkedListNode<float>> ListNodes(LinkedList<float> list) {
			var node = list.First;

			while (node != null) {
				yield return node;
				node = node.Next;
			}
		}

		private void Insert(LinkedList<float> list, double value) {
			// Keeps each list sorted ascending with one entry per processed frame, so a percentile
			// is read directly by position. Equal values go before existing ones.
			var insertNode = ListNodes(list).FirstOrDefault(n => n.Value >= value);

			if (insertNode == null) {
				list.AddLast((float) value);
				return;
			}

			list.AddBefore(insertNode, (float) value);
		}

		private void Remove(LinkedList<float> list, double value) {
			var node = ListNodes(list).FirstOrDefault(n => n.Value == (float) value);
			if (node != null) list.Remove(node);
		}

		/// <summary>
		/// Advances the node from fromIndex to index and keeps both through ref, so ascending
		/// percentiles share one pass over the list. A lower index returns the current node
		/// unchanged.
		/// </summary>
		private double GetValue(ref LinkedListNode<float> fromNode, ref int fromIndex, int index) {

			while (fromIndex < index) {
				fromNode = fromNode.Next;
				fromIndex++;
			}

			return fromNode.Value;
		}

		/// <summary>
		/// Percentile calculation
		///
		/// Source: https://en.wikipedia.org/wiki/Percentile
		///
		/// index = p/100N
		/// PX(p) = v1, if index denotes a whole integer
		///		  = round(v(i+1)), if index is not whole integer
		/// </summary>
		public void Process(ProbePoint[] points) => Process(Earside.None, points);

		/// <summary>Collects one frame of an ear for its percentiles.</summary>
		public void Process(Earside earside, ProbePoint[] points) {
			// Inactive or unconfigured processors ignore frames entirely, so the count stays at
			// zero and GetPercentiles reports nothing.
			if (!m_isActive || m_percentages == null || points == null || !Handles(earside)) {
				return;
			}
			var ear = Ear(earside);

			// Ensure correct setup
			if (ear.Inputs.Count != points.Length) {
				ear.Inputs.Clear();
				ear.Outputs.Clear();
				ear.Frames.Clear();

				for (var i = 0; i < points.Length; i++) {
					ear.Inputs.Add(new LinkedList<float>());
					ear.Outputs.Add(new LinkedList<float>());
				}

				ear.Averages = new ProbePoint[points.Length];
				// The averages of a new layout start from zero power at the frame's frequencies.
				for (var i = 0; i < points.Length; i++) ear.Averages[i] = new ProbePoint(points[i].Frequency, 0.0, 0.0);
				ear.Count = 0;
			}

			// Frames older than the process time leave the window before the new one comes in.
			var now = DateTime.Now;
			while (ProcessTime != null && ear.Frames.Count > 0 && now - ear.Frames.Peek().Time > ProcessTime.Value) {
				var old = ear.Frames.Dequeue().Points;
				for (var i = 0; i < old.Length; i++) {
					ear.Averages[i].Input -= Calc.Db2Pow(old[i].Input);
					ear.Averages[i].Output -= Calc.Db2Pow(old[i].Output);
					if (ProcessInput) Remove(ear.Inputs[i], old[i].Input);
					Remove(ear.Outputs[i], old[i].Output);
				}
				ear.Count--;
			}
			if (ProcessTime != null) ear.Frames.Enqueue((now, (ProbePoint[]) points.Clone()));

			// Add points
			for (var i = 0; i < points.Length; i++) {
				// Averages accumulate in linear power, not dB, so the reported long-term average
				// is a power mean converted back by Pow2Db.
				ear.Averages[i].Input += Calc.Db2Pow(points[i].Input);
				ear.Averages[i].Output += Calc.Db2Pow(points[i].Output);

				if (ProcessInput) Insert(ear.Inputs[i], points[i].Input);
				Insert(ear.Outputs[i], points[i].Output);
			}

			// Count up
			ear.Count++;
		}

		/// <summary>
		/// Collects one frame of an ear for its long-term average only; once such frames come in,
		/// they give the LTAS of the ear's percentiles.
		/// </summary>
		public void ProcessLtas(Earside earside, ProbePoint[] points) {
			if (!m_isActive || points == null || !Handles(earside)) return;
			var ear = Ear(earside);
			if (ear.LtasSums == null || ear.LtasSums.Length != points.Length) {
				ear.LtasSums = points.Select(p => new ProbePoint(p.Frequency, 0.0, 0.0)).ToArray();
				ear.LtasCount = 0;
			}
			for (var i = 0; i < points.Length; i++) {
				ear.LtasSums[i].Input += Calc.Db2Pow(points[i].Input);
				ear.LtasSums[i].Output += Calc.Db2Pow(points[i].Output);
			}
			ear.LtasCount++;
		}

		/// <summary>
		/// Calculates percentiles
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public bool GetPercentiles(ref PercentileDataPoint[] points) => GetPercentiles(Earside.None, ref points);

		/// <summary>
		/// The percentiles of an ear, in <paramref name="points"/> when its length fits, else in a
		/// new array; false while nothing is collected for the ear.
		/// </summary>
		public bool GetPercentiles(Earside earside, ref PercentileDataPoint[] points) {
			// With no frames there is nothing to divide by or index into.
			if (!m_ears.TryGetValue(earside, out var ear) || ear.Count == 0) {
				return false;
			}
			var averages = ear.Averages;
			bool useLtas = ear.LtasCount > 0 && ear.LtasSums.Length == averages.Length;

			// The caller's array is reused only when its length matches; otherwise it is replaced,
			// which is why it is passed by ref.
			if (points == null || points.Length != averages.Length) {
				points = new PercentileDataPoint[averages.Length];
			}

			for (var i = 0; i < averages.Length; i++) {
				points[i] = new PercentileDataPoint {
					Frequency = averages[i].Frequency,
					InputLtas = useLtas ? Calc.Pow2Db(ear.LtasSums[i].Input / ear.LtasCount) : Calc.Pow2Db(averages[i].Input / ear.Count),
					OutputLtas = useLtas ? Calc.Pow2Db(ear.LtasSums[i].Output / ear.LtasCount) : Calc.Pow2Db(averages[i].Output / ear.Count),
					Percentages = Percentages.ToArray()
				};

				var percentileCount = points[i].Percentages.Length;

				points[i].InputPercentiles = new double[percentileCount];
				points[i].OutputPercentiles = new double[percentileCount];

				var inputCompareNode = ear.Inputs[i].First;
				var outputCompareNode = ear.Outputs[i].First;

				var inputCompareIndex = 0;
				var outputCompareIndex = 0;

				var percentileIndex = 0;
				// Percentile p maps to position floor(p/100 * count), at most the last frame. With
				// 10 frames, 50 gives 5 and 90 gives 9. Percentages must be ascending, because the
				// walk below only moves forward.
				var indexMap = Percentages.Select(n => Math.Min(ear.Count - 1, (int) ((n/100d)*ear.Count)));
				foreach (var index in indexMap) {
					if (inputCompareNode != null) points[i].InputPercentiles[percentileIndex] = GetValue(ref inputCompareNode, ref inputCompareIndex, index);
					points[i].OutputPercentiles[percentileIndex] = GetValue(ref outputCompareNode, ref outputCompareIndex, index);
					percentileIndex++;
				}
			}

			return true;
		}

		/// <summary>
		/// Calculates percentiles
		/// </summary>
		/// <returns></returns>
		public PercentileDataPoint[] GetPercentiles() {
			if (!m_isActive || !m_ears.TryGetValue(Earside.None, out var ear) || ear.Averages == null || ear.Averages.Length == 0) {
				return null;
			}

			PercentileDataPoint[] points = null;
			if (!GetPercentiles(ref points)) {
				return null;
			}

			return points;
		}

		private void OnMeasurementNewDataAvailable(Earside earside, ProbePoint[] points) {
			// Without subscribers the frame is skipped and not accumulated.
			if (NewRemPointsAvailable == null) {
				return;
			}

			Process(points);

			var data = GetPercentiles();
			if (data != null) {
				NewRemPointsAvailable(earside, data);
			}
		}

	}

}
