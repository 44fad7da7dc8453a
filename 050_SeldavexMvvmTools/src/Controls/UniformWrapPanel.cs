/*
 * Makes a WrapPanel give every child the same slot size by setting ItemWidth (horizontal) or
 * ItemHeight (vertical) to the largest desired size among the children before the base measure
 * runs. With FillPanel, ItemWidth is then widened so a whole number of items fills the available
 * width.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// UniformWrapPanel, use instead of WrapPanel for uniform width/height of items.
    /// </summary>
    public class UniformWrapPanel : WrapPanel
    {
        /// <summary>
        /// Fill panel dependency property
        /// </summary>
        public static readonly DependencyProperty FillPanelProperty =
            DependencyProperty.Register(nameof(FillPanel), typeof(bool), typeof(UniformWrapPanel), new PropertyMetadata(false));

        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="UniformWrapPanel"/> fill.
        /// </summary>
        /// <value>
        ///   <c>true</c> if fill; otherwise, <c>false</c>.
        /// </value>
        public bool FillPanel
        {
            get => (bool)GetValue(FillPanelProperty);
            set => SetValue(FillPanelProperty, value);
        }

        /// <inheritdoc />
        protected override Size MeasureOverride(Size constraint)
        {

            if (Orientation == Orientation.Horizontal)
            {
                // Reset to 0 on each pass so the slot can shrink when children get smaller;
                // infinite or NaN desired widths are ignored.
                ItemWidth = 0;
                foreach (UIElement child in Children)
                {
                    child.Measure(constraint);
                    var width = child.DesiredSize.Width;
                    if (double.IsInfinity(width) || double.IsNaN(width) || width <= ItemWidth)
                        continue;
                    ItemWidth = width;
                }
            }
            else
            {
                ItemHeight = 0;
                foreach (UIElement child in Children)
                {
                    child.Measure(constraint);
                    var height = child.DesiredSize.Height;
                    if (double.IsInfinity(height) || double.IsNaN(height) || height <= ItemHeight)
                        continue;
                    ItemHeight = height;
                }
            }

            // Example: 350 available and a widest child of 100 fit 3 items, so each slot becomes
            // 350/3 ≈ 116.7. At least one item per row is kept, so a child wider than the panel
            // gets the full width. Skipped when the width is unbounded.
            if (FillPanel && ItemWidth > 0 && !double.IsInfinity(constraint.Width))
            {
                int ItemsPerRow = System.Math.Max(1, (int) (constraint.Width / ItemWidth));
                ItemWidth = constraint.Width / ItemsPerRow;
            }
                
            // The base WrapPanel then measures and wraps using the uniform slot size set above.
            return base.MeasureOverride(constraint);
        }
    }
}
