using System;
using System.Diagnostics.CodeAnalysis;
using Newtonsoft.Json;
using Common.Interfaces.Core.Common;
using Common.Interfaces.Core.RemHit;
using Common.Interfaces.Enums;

#nullable enable

namespace Cores.AudCalibration.ViewModels
{
    /// <summary>
    /// An equalizer point repreented in a view model.
    /// </summary>
    /// <remarks>
    /// Primerily used to allow sorting and enble/disable
    /// </remarks>
    [SuppressMessage("ReSharper", "RedundantNameQualifier")]
    public class EqPointViewModel : EqPoint, IComparable<EqPointViewModel>
    {
        /// <summary>
        /// Orders are clamped to the range 1 to 48.
        /// </summary>
        private const int MaxOrder = 48;

        /// <summary>
        /// Parameterless constructor.
        /// </summary>
        public EqPointViewModel()
        {
        }

        /// <summary>
        /// Primary constructor
        /// </summary>
        /// <param name="p"></param>
        public EqPointViewModel(EqPoint? p) : base(p)
        {
        }

        private bool m_isSelected;

        private bool m_isDisabled;

        /// <summary>
        /// Determines if the point is selected.
        /// </summary>
        [JsonIgnore]
        public bool IsSelected
        {
            get => m_isSelected;
            set => SetProperty(value, ref m_isSelected);

        }

        /// <summary>
        /// Determines if the point is disabled.
        /// </summary>
        [JsonIgnore]
        public bool IsDisabled
        {
            get => m_isDisabled;
            set => SetProperty(value, ref m_isDisabled);
        }

        /// <summary>
        /// Sort the equalizer points.
        /// </summary>
        /// <param name="eqPoint"></param>
        /// <returns></returns>
        public int CompareTo(EqPointViewModel? eqPoint) => Frequency - eqPoint!.Frequency;

        /// <inheritdoc />
        public new FilterType Filter
        {
            get => base.Filter;
            set
            {
                if (value == Filter)
                    return;
                using (new EqSuspendUpdate())
                {
                    base.Filter = value;
                    if (value.IsHighOrder())
                    {
                        // High-order filters store the order in Q, so the current order (at least
                        // 1) is written into it when switching.
                        base.Q = Order;
                    }
                    OnPropertyChanged(nameof(IsOrder));
                }
            }
        }

        /// <summary>
        /// Determines if filter charactristics is described by order.
        /// </summary>
        [JsonIgnore]
        public bool IsOrder => Filter.IsHighOrder();

        /// <summary>
        /// Rounds, then clamps; for example 0.3 gives 1, 2.5 gives 2 (banker's rounding) and 60
        /// gives 48.
        /// </summary>
        private int GetOrder(double value) => (int)Math.Min(Math.Max(1.0, Math.Round(value)), MaxOrder);

        /// <inheritdoc />
        public new double Q
        {
            // Falls back to the Q derived from the stored bandwidth and then to 0.7071 when Q is unset.
            get => base.Q ?? (base.Bandwidth is double bw ? CalcQ(bw) : 0.7071);
            set
            {
                // In order mode the value is always rounded and rewritten, skipping the equality
                // shortcut.
                if (IsOrder)
                    value = GetOrder(value);
                else if (base.Q == value)
                    return;
                // Negative values are floored to zero.
                if (value < 0)
                    value = 0;
                using (new EqSuspendUpdate())
                {
                    base.Q = value;
                    if (IsOrder)
                        OnPropertyChanged(nameof(Order));
                    else
                        OnPropertyChanged(nameof(Bandwidth));
                }
            }
        }

        /// <inheritdoc />
        public new double Bandwidth
        {
            get => CalcBandwidth(Q);
            set
            {
                // Bandwidth is writable only when no Q is stored and the filter is not high-order;
                // otherwise writes are ignored.
                if (base.Q != null || IsOrder)
                    return;
                Q = CalcQ(value);
            }
        }

        /// <summary>
        /// Determines the filter order if using a high order filter
        /// </summary>
        public int Order
        {
            get => GetOrder(Q);
            set
            {
                // The comparison uses the clamped value, so 60 and 48 count as the same order.
                var newOrder = GetOrder(value);
                if (Order == newOrder)
                    return;
                using (new EqSuspendUpdate())
                {
                    Q = newOrder;
                    OnPropertyChanged(nameof(Order));
                }
            }
        }

        /// <summary>
        /// Determines if the order property should be serialized.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeOrder() => IsOrder;

        /// <summary>
        /// Determines if the Q property should be serialized.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeQ() => !IsOrder;

        /// <summary>
        /// Determines if the bandwidth property should be serialized.
        /// </summary>
        /// <returns></returns>
        public bool ShouldSerializeBandwidth() => !IsOrder;
    }
}
