/*
 * Lets a Slider show its built-in drag tooltip with custom text and, optionally, while the mouse
 * is over it. The tooltip is the base Slider's own, reached through reflection in AutoToolTip and
 * cached; each drag start and step, and each value change while hovering, rewrites its Content
 * through FormatAutoToolTipContent. Hovering opens the tooltip directly, first trying to create it
 * by simulating a drag, and m_isHovering carries the hover state into the value-change and
 * drag-completed handlers.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Input;
using System.Reflection;

namespace Seldavex.MvvmTools.Controls
{
    /// <summary>
    /// Slider control which displays the AutoToolTip in a formatted way
    /// </summary>
    public class FormattedSlider : Slider
    {
        /// <summary>
        /// Stays null, and reflection is repeated on each access, until the base slider has a
        /// tooltip.
        /// </summary>
        private ToolTip m_autoToolTip;

        private bool m_isHovering;

        /// <summary>
        /// The format string dependency property for the AutoToolTip
        /// </summary>
        public static readonly DependencyProperty AutoToolTipFormatProperty =
            DependencyProperty.Register("AutoToolTipFormat",
                typeof(string),
                typeof(FormattedSlider));

        /// <summary>
        /// The value format hook
        /// </summary>
        public static readonly DependencyProperty AutoToolTipFormatConverterProperty =
            DependencyProperty.Register("AutoToolTipFormatConverter",
                typeof(IValueConverter),
                typeof(FormattedSlider),
                        new PropertyMetadata(null));

        /// <summary>
        /// When true, mouse enter and leave open and close the tooltip, apart from any drag.
        /// </summary>
        public static readonly DependencyProperty ShowToolTipOnHoverProperty =
            DependencyProperty.Register("ShowToolTipOnHover",
                typeof(bool),
                typeof(FormattedSlider));

        /// <summary>
        /// Overridden property. If string is not null,
        /// will be applied to internal auto tooltip.
        /// </summary>
        public string AutoToolTipFormat
        {
            get => (string)GetValue(AutoToolTipFormatProperty);
            set => SetValue(AutoToolTipFormatProperty, value);
        }

        /// <summary>
        /// Xaml accesible value format is set as
        /// <c>AutoToolTipFormatConverter="{StaticResource converterName}"</c>
        /// where the converter implements <see cref="IValueConverter"/>
        /// </summary>
        public IValueConverter AutoToolTipFormatConverter
        {
            get => (IValueConverter)GetValue(AutoToolTipFormatConverterProperty);
            set => SetValue(AutoToolTipFormatConverterProperty, value);
        }

        /// <inheritdoc />
        protected override void OnThumbDragStarted(DragStartedEventArgs e)
        {
            base.OnThumbDragStarted(e);
            // Runs after the base handler, so the format applies to whatever Content the base
            // handling left in the tooltip.
            FormatAutoToolTipContent();
        }

        protected override void OnThumbDragDelta(DragDeltaEventArgs e)
        {
            base.OnThumbDragDelta(e);
            FormatAutoToolTipContent();
        }

        /// <summary>
        /// A drag ending with the pointer still over the slider reopens the tooltip through
        /// OnMouseHover.
        /// </summary>
        protected override void OnThumbDragCompleted(DragCompletedEventArgs e)
        {
            base.OnThumbDragCompleted(e);
            if (m_isHovering)
            {
                OnMouseHover(true);
            }
        }

        protected override void OnValueChanged(double oldValue, double newValue)
        {
            base.OnValueChanged(oldValue, newValue);
            
            // While hovering, Content is reset to the plain number with AutoToolTipPrecision
            // decimals and then formatted: precision 1, value 3.456 and format "{0} dB" give "3.5
            // dB", with the current culture's separators.
            if (m_isHovering)
            {
                if (AutoToolTip != null)
                {
                    AutoToolTip.Content = newValue.ToString("N" + AutoToolTipPrecision);
                }
                FormatAutoToolTipContent();
            }
        }

        /// <summary>
        /// A converter takes precedence: it gets Value, target type string, AutoToolTipFormat as
        /// parameter and a null culture, and must return a string or the cast throws. Without one,
        /// a non-empty format receives the current Content as {0}.
        /// </summary>
        private void FormatAutoToolTipContent()
        {
            if (AutoToolTip == null)
                return;

            if (AutoToolTipFormatConverter != null)
            {
                AutoToolTip.Content = (string)AutoToolTipFormatConverter.Convert(
                    Value,
                    typeof(string),
                    AutoToolTipFormat,
                    null);
            }
            else if (!string.IsNullOrEmpty(AutoToolTipFormat))
            {
                AutoToolTip.Content = string.Format(AutoToolTipFormat, AutoToolTip.Content);
            }
        }

        // The slider keeps its auto tool tip in a private field, so it is obtained
        // by reflection and cached for faster access next time.
        private ToolTip AutoToolTip
        {
            get
            {
                if (m_autoToolTip == null)
                {
                    // Reads the slider's private field by name; the result is kept only if it is a
                    // ToolTip.
                    var field = typeof(Slider).GetField(
                         "_autoToolTip",
                         BindingFlags.NonPublic | BindingFlags.Instance);
                    m_autoToolTip = field.GetValue(this) as ToolTip;
                }

                return m_autoToolTip;
            }
        }

        protected override void OnMouseEnter(MouseEventArgs e)
        {
            base.OnMouseEnter(e);
            if (ShowToolTipOnHover)
            {
                OnMouseHover(true);
            }
        }

        protected override void OnMouseLeave(MouseEventArgs e)
        {
            base.OnMouseLeave(e);
            if (ShowToolTipOnHover)
            {
                OnMouseHover(false);
            }
        }

        public bool ShowToolTipOnHover
        {
            get => (bool)GetValue(ShowToolTipOnHoverProperty);
            set => SetValue(ShowToolTipOnHoverProperty, value);
        }

        /// <summary>
        /// Method to force create the tool tip
        /// </summary>
        private void ForceCreateToolTip()
        {
            // Returns the thumb of the template's PART_Track, or null when that part is missing or
            // not a Track.
            Thumb _thumb()
            {
                return Template.FindName("PART_Track", this) is Track track ? track.Thumb : null;
            }

            // A zero-distance drag start and completion run through the overrides with the thumb
            // as source, giving the base drag handling the chance to create its tooltip.
            OnThumbDragStarted(new DragStartedEventArgs(0, 0) { Source = _thumb() });
            OnThumbDragCompleted(new DragCompletedEventArgs(0, 0, true) { Source = _thumb() });
        }

        /// <summary>
        /// true opens and false closes the tooltip; if none exists even after the forced creation,
        /// only the hover flag changes.
        /// </summary>
        private void OnMouseHover(bool mouseIn)
        {
            if (AutoToolTip == null)
            {
                ForceCreateToolTip();
            }

            if (AutoToolTip != null)
            {
                AutoToolTip.IsOpen = mouseIn;
            }

            // OnValueChanged and OnThumbDragCompleted read this flag to refresh and reopen the
            // tooltip while the pointer stays over the slider.
            m_isHovering = mouseIn;
        }
    }
}
