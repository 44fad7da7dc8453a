using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Input;

namespace Common.Interfaces.ModuleInterface
{
    /// <summary>
    /// A key with the modifiers held with it; written as text ("F1", "Control, Shift+F1") so that it
    /// can key a key map in a settings file.
    /// </summary>
    [TypeConverter(typeof(KeyEventConverter))]
    public struct KeyEvent
    {
        public KeyEvent(Key key, ModifierKeys modifiers = ModifierKeys.None)
        {
            Key = key;
            Modifiers = modifiers;
        }

        public Key Key { get; }

        public ModifierKeys Modifiers { get; }

        public override string ToString() => Modifiers == ModifierKeys.None ? Key.ToString() : Modifiers + "+" + Key;

        public static KeyEvent Parse(string text)
        {
            var plus = text.LastIndexOf('+');
            var key = (Key)Enum.Parse(typeof(Key), text.Substring(plus + 1).Trim());
            return plus < 0 ? new KeyEvent(key) : new KeyEvent(key, (ModifierKeys)Enum.Parse(typeof(ModifierKeys), text.Substring(0, plus)));
        }
    }

    /// <summary>Reads a <see cref="KeyEvent"/> from its text.</summary>
    public class KeyEventConverter : TypeConverter
    {
        public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType) => sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);

        public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value) => value is string text ? KeyEvent.Parse(text) : base.ConvertFrom(context, culture, value);
    }
}
