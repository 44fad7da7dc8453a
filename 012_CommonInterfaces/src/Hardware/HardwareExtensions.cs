using System;
using System.Collections.Generic;

namespace Common.Interfaces.Hardware
{
    /// <summary>Extensions to get information from a datatypes describing the role of an input pin on a Patient</summary>
    public static class InputPinTypeExtensions
    {
        /// <summary>Returns the left = 0 or right = 1 side of the pin or -1 if this pin is in the middle</summary>
        public static int Side(this InputPinType type)
        {
            switch (type)
            {
                case InputPinType.Usb1:
                case InputPinType.Mic1:
                case InputPinType.RefLeft:
                case InputPinType.TubeLeft:
                case InputPinType.Reference:
                    return 0;
                case InputPinType.Usb2:
                case InputPinType.Mic2:
                case InputPinType.RefRight:
                case InputPinType.TubeRight:
                case InputPinType.Coupler:
                    return 1;
            }
            return -1;
        }

        /// <summary>return true is the input is for an USB HIT</summary>
        public static bool IsUsb(this InputPinType type)
        {
            return (type == InputPinType.Usb1 || type == InputPinType.Usb2);
        }

        /// <summary>return true is the input is for a microphone (entry hall, or measurement microphone)</summary>
        public static bool IsMicrophone(this InputPinType type)
        {
            return (type == InputPinType.Mic1 || type == InputPinType.Mic2);
        }

        /// <summary>return true is the input is for a REM device</summary>
        public static bool IsRem(this InputPinType type)
        {
            return (type == InputPinType.RefLeft || type == InputPinType.RefRight ||
                    type == InputPinType.TubeLeft || type == InputPinType.TubeRight);
        }

        /// <summary>return true is the input is for a Hit device</summary>
        public static bool IsHit(this InputPinType type)
        {
            return (type == InputPinType.Coupler || type == InputPinType.Reference);
        }
    }

    /// <summary>Extensions to get information from a datatypes describing the role of an output pin on a Patient</summary>
    public static class OutputPinTypeExtensions
    {
        /// <summary>Splits the <see cref="OutputPinType"/> into its pure "from" component: Instructions,... IncomingHigh,... Usb1,...</summary>
        public static OutputPinType Output(this OutputPinType type)
        {
            // Clears only the two pipeline flags; all other bits, including the side bits, stay.
            return type & ~(OutputPinType.Pipeline1 | OutputPinType.Pipeline2);
        }

        /// <summary>Splits the <see cref="OutputPinType"/> into its pure "to" component: Left, Right, Both,... Headphone1, Bone, Speaker</summary>
        public static OutputPinType Side(this OutputPinType type)
        {
            // Keeps only the bits of OutputPinType.Both, so a value without side bits gives zero.
            return type & OutputPinType.Both;
        }

        /// <summary>Converts an <see cref="OutputPinType"/> into an <see cref="Enums.Earside"/></summary>
        public static Enums.Earside Earside(this OutputPinType type)
        {
            // Both is tested first because it contains the Left and Right bits; testing Left first
            // would map Both to Left.
            if ((type & OutputPinType.Both) == OutputPinType.Both)
            {
                return Enums.Earside.Both;
            }
            if ((type & OutputPinType.Left) == OutputPinType.Left)
            {
                return Enums.Earside.Left;
            }
            if ((type & OutputPinType.Right) == OutputPinType.Right)
            {
                return Enums.Earside.Right;
            }
            return Enums.Earside.None;
        }

        /// <summary>returns true if the specified <see cref="OutputPinType"/> is an airbone transducer (i.e. AC1 or AC2)</summary>
        public static bool IsAC(this OutputPinType type)
        {
            return ((type & (OutputPinType.AC1 | OutputPinType.AC2)) != 0);
        }

        /// <summary>returns true if the specified <see cref="OutputPinType"/> is an bonebone transducer (i.e. only BC)</summary>
        public static bool IsBC(this OutputPinType type)
        {
            return ((type & OutputPinType.BC) != 0);
        }

        /// <summary>returns true if the specified <see cref="OutputPinType"/> is an soundfield transducer (i.e. FF or FFAmp)</summary>
        public static bool IsFF(this OutputPinType outputType)
        {
            return ((outputType & (OutputPinType.FF | OutputPinType.FFAmp)) != 0);

        }

        /// <summary>returns true if the specified <see cref="OutputPinType"/> is any transducer defined (<see cref="IsAC"/>, <see cref="IsBC"/> or <see cref="IsFF"/>)</summary>
        public static bool IsTransducer(this OutputPinType type)
        {
            return IsAC(type) || IsBC(type) || IsFF(type);
        }
    }

    /// <summary>Extensions class to enaable simple access to option values of a <see cref="IHardware"/></summary>
    public static class IHardwareExtensions
    {
        /// <summary>Return true if the specified <see cref="IHardware"/> <paramref name="hw"/> has an option called <paramref name="option"/>.
        /// If <paramref name="value"/> is not null, it must have this value as well.</summary>
        public static bool CheckOption(this IHardware hw, string option, string value = null)
        {
            // A null hardware, missing options or empty option name give false instead of
            // throwing.
            if (hw?.Options == null || string.IsNullOrEmpty(option))
            {
                return false;
            }
            // An option that is present but has an empty value counts as absent, even when value
            // is null.
            if (!hw.Options.TryGetValue(option, out var val) || string.IsNullOrEmpty(val))
            {
                return false;
            }
            // With value null, any non-empty option value matches; otherwise the comparison
            // ignores case.
            return value == null || value.Equals(val, StringComparison.OrdinalIgnoreCase);
        }

        public static IList<string> HardwareIds(this IHardware hw)
        {
            // Falls back to a one-element list holding HardwareId; hw must not be null.
            return (hw.HardwareIds ?? new[] { hw.HardwareId });
        }
    }
}
