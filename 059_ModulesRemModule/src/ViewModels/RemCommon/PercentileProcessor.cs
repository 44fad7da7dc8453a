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

		private readonly List<LinkedList<float>> m_inputs = new List<LinkedList<float>>();
		private readonly List<LinkedList<float>> m_outputs = new List<LinkedList<float>>();

		private readonly IMeasurement m_measurement;

		private IList<int> m_percentages;
		private ProbePoint[] m_averages;
		private int m_count;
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

		private void OnPercentileSettingsChanged(object sender, NotifyCollectionChangedEventArgs args) {
			if (m_percentages == null) {
				Reset();
			}
		}

		/// <summary>
		/// Resets the module
		/// </summary>
		public void Reset() {
			m_inputs.Clear();
			m_outputs.Clear();
			m_averages = null;
			m_count = 0;
		}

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
		public void Process(ProbePoint[] points) {
			// Inactive or unconfigured processors ignore frames entirely, so the count stays at
			// zero and GetPercentiles reports nothing.
			if (!m_isActive || m_percentages == null) {
				return;
			}

			// Ensure correct setup
			if (m_inputs.Count != points.Length) {
				m_inputs.Clear();
				m_outputs.Clear();

				for (var i = 0; i < points.Length; i++) {
					m_inputs.Add(new LinkedList<float>());
					m_outputs.Add(new LinkedList<float>());
				}

				m_averages = new ProbePoint[points.Length];
				// The averages of a new layout start from zero power at the frame's frequencies.
				for (var i = 0; i < points.Length; i++) m_averages[i] = new ProbePoint(points[i].Frequency, 0.0, 0.0);
				m_count = 0;
			}

			// Add points
			for (var i = 0; i < points.Length; i++) {
				// Averages accumulate in linear power, not dB, so the reported long-term average
				// is a power mean converted back by Pow2Db.
				m_averages[i].Input += Calc.Db2Pow(points[i].Input);
				m_averages[i].Output += Calc.Db2Pow(points[i].Output);

				Insert(m_inputs[i], points[i].Input);
				Insert(m_outputs[i], points[i].Output);
			}

			// Count up
			m_count++;
		}

		/// <summary>
		/// Calculates percentiles
		/// </summary>
		/// <param name="points"></param>
		/// <returns></returns>
		public bool GetPercentiles(ref PercentileDataPoint[] points) {
			// With no frames there is nothing to divide by or index into.
			if (m_count == 0) {
				return false;
			}

			// The caller's array is reused only when its length matches; otherwise it is replaced,
			// which is why it is passed by ref.
			if (points == null || points.Length != m_averages.Length) {
				points = new PercentileDataPoint[m_averages.Length];
			}

			for (var i = 0; i < m_averages.Length; i++) {
				points[i] = new PercentileDataPoint {
					Frequency = m_averages[i].Frequency,
					InputLtas = Calc.Pow2Db(m_averages[i].Input / m_count),
					OutputLtas = Calc.Pow2Db(m_averages[i].Output / m_count),
					Percentages = Percentages.ToArray()
				};

				var percentileCount = points[i].Percentages.Length;

				points[i].InputPercentiles = new double[percentileCount];
				points[i].OutputPercentiles = new double[percentileCount];

				var inputCompareNode = m_inputs[i].First;
				var outputCompareNode = m_outputs[i].First;

				var inputCompareIndex = 0;
				var outputCompareIndex = 0;

				var percentileIndex = 0;
				// Percentile p maps to position floor(p/100 * count). With 10 frames, 50 gives 5
				// and 90 gives 9. Percentages must be ascending, because the walk below only moves
				// forward.
				var indexMap = Percentages.Select(n => (int) ((n/100d)*m_count));
				foreach (var index in indexMap) {
					points[i].InputPercentiles[percentileIndex] = GetValue(ref inputCompareNode, ref inputCompareIndex, index);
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
			if (!m_isActive || m_averages == null || m_averages.Length == 0) {
				return null;
			}

			var points = new PercentileDataPoint[m_averages.Length];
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
