// Stand-in for WPF's Color and Colors under Mono, for the unit tests only (see UIElement.cs): view
// models that keep colours load only when these exist. Only the members reached are declared: a
// colour is its four channels, and the named colours are those the tests meet.
namespace System.Windows.Media
{
    public struct Color : IEquatable<Color>
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        public static Color FromRgb(byte r, byte g, byte b) => FromArgb(0xFF, r, g, b);

        public bool Equals(Color other) => A == other.A && R == other.R && G == other.G && B == other.B;

        public override bool Equals(object obj) => obj is Color other && Equals(other);

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;

        public static bool operator ==(Color left, Color right) => left.Equals(right);

        public static bool operator !=(Color left, Color right) => !left.Equals(right);
    }

    public sealed class Colors
    {
        public static Color LightSeaGreen => Color.FromArgb(0xFF, 0x20, 0xB2, 0xAA);
        public static Color DarkSalmon => Color.FromArgb(0xFF, 0xE9, 0x96, 0x7A);
        public static Color LightCoral => Color.FromArgb(0xFF, 0xF0, 0x80, 0x80);
        public static Color CornflowerBlue => Color.FromArgb(0xFF, 0x64, 0x95, 0xED);
        public static Color MediumTurquoise => Color.FromArgb(0xFF, 0x48, 0xD1, 0xCC);
        public static Color Peru => Color.FromArgb(0xFF, 0xCD, 0x85, 0x3F);
        public static Color Black => Color.FromArgb(0xFF, 0x00, 0x00, 0x00);
        public static Color Blue => Color.FromArgb(0xFF, 0x00, 0x00, 0xFF);
        public static Color Red => Color.FromArgb(0xFF, 0xFF, 0x00, 0x00);
        public static Color Green => Color.FromArgb(0xFF, 0x00, 0x80, 0x00);
        public static Color DarkOrange => Color.FromArgb(0xFF, 0xFF, 0x8C, 0x00);
        public static Color Purple => Color.FromArgb(0xFF, 0x80, 0x00, 0x80);
        public static Color Teal => Color.FromArgb(0xFF, 0x00, 0x80, 0x80);
        public static Color Brown => Color.FromArgb(0xFF, 0xA5, 0x2A, 0x2A);
        public static Color Magenta => Color.FromArgb(0xFF, 0xFF, 0x00, 0xFF);
        public static Color Olive => Color.FromArgb(0xFF, 0x80, 0x80, 0x00);
        public static Color SteelBlue => Color.FromArgb(0xFF, 0x46, 0x82, 0xB4);
        public static Color Gray => Color.FromArgb(0xFF, 0x80, 0x80, 0x80);
        public static Color DarkGray => Color.FromArgb(0xFF, 0xA9, 0xA9, 0xA9);
    }
}

namespace System.Windows.Media
{
    /// <summary>Only the name: graph view models keep a brush field that the tests never paint with.</summary>
    public abstract class Brush
    {
    }
}
