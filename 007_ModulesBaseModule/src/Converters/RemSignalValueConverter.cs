/*
 * Maps a signal type value to a new icon control for WPF bindings. It falls back to a help icon,
 * styled from application resources, when the value is not a signal type or has no case. Because
 * ProvideValue returns the converter itself, XAML can use it inline as a markup extension instead
 * of declaring it as a resource.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Common.Icons;

namespace Modules.BaseModule.Converters
{
    public class RemSignalValueConverter : MarkupExtension, IValueConverter
    {

        /// <summary>
        /// Each call creates a fresh icon, so each bound element gets its own visual. Several types
        /// share an icon: WhiteNoise and NarrowBand both yield SignalWhiteIcon, and Pop reuses the
        /// pink-noise icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {

            if (!(value is Common.Interfaces.Enums.SignalType) && !(value is Common.Interfaces.Core.Hit.HitSignalType))
            {
                // FindResource throws if no HelpIcon key can be found, so that style must exist in
                // the application resources.
                return new ContentControl {Style = (Style) Application.Current.FindResource("HelpIcon")};
            }

            switch ((Common.Interfaces.Enums.SignalType) value)
            {
                case Common.Interfaces.Enums.SignalType.Microphone:
                    return new SignalMicIcon();
                    
                case Common.Interfaces.Enums.SignalType.Wave:
                    return new SignalWaveIcon();

                case Common.Interfaces.Enums.SignalType.Cd:
                    return new CdIcon();

                case Common.Interfaces.Enums.SignalType.WhiteNoise:
                case Common.Interfaces.Enums.SignalType.NarrowBand:
                    return new SignalWhiteIcon();

                case Common.Interfaces.Enums.SignalType.PinkNoise:
                    return new SignalPinkIcon();

                case Common.Interfaces.Enums.SignalType.BroadbandNoise:
                case Common.Interfaces.Enums.SignalType.StaticBbn:
                    return new SignalBryneIcon();

                case Common.Interfaces.Enums.SignalType.Aba:
                case Common.Interfaces.Enums.SignalType.ContinuousAba:
                    return new SignalAnsiIcon();

                case Common.Interfaces.Enums.SignalType.Pop:
                    return new SignalPinkIcon();

                case Common.Interfaces.Enums.SignalType.Chirp:
                    return new SignalChirpIcon();

                case Common.Interfaces.Enums.SignalType.Icra:
                    return new SignalIcraIcon();

                case Common.Interfaces.Enums.SignalType.Ists:
                    return new SignalIstsIcon();

                case Common.Interfaces.Enums.SignalType.ToneSweep:
                    return new SignalToneSweepIcon();

                // Signal values with no case here get the same help icon as non-signal input.
                default:                   
                    return new ContentControl { Style = (Style)Application.Current.FindResource("HelpIcon") };             
             
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    
        /// <summary>
        /// Returning this lets XAML reference the converter directly inside a binding.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

    }
}
