using System;
using System.ComponentModel;
using System.Reflection;
using Peldador.Gen2.Protocol;

namespace Peldador.Gen2.Core
{
    public static class ExtensionMethods
    {
        /// <summary> Method to return the unique enums 'Description' attribute set to the enums in the declaration
        /// </summary>
        /// <param name="en">The enum, for which you want to get the Description. </param>
        /// <returns>Description attribute string value if <code>Description</code> attributes are set and if no, Name of the enum value</returns>
        /// <exception cref="ArgumentNullException">The passed enum is null</exception>
        public static string ToDescription(this Enum en)
        {
            // An Enum parameter is a boxed reference, so null is possible when called as a static
            // method.
            if (en == null)
            {
                throw new ArgumentNullException("en", "Enum cannot be null");
            }

            var type = en.GetType();
            // A value with no named member, such as an undeclared integer or a combined flags
            // value, gives an empty array, and the method returns ToString().
            var memInfo = type.GetMember(en.ToString());

            string enumValueDescription = en.ToString();

            if (memInfo != null && memInfo.Length > 0)
            {
                var attrs = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);
                if (attrs != null && attrs.Length > 0)
                {
                    enumValueDescription = ((DescriptionAttribute)attrs[0]).Description;
                }
            }

            return enumValueDescription;
        }


        /// <summary>
        /// Try to get the enum that matches the given description.
        /// </summary>
        /// <param name="description">Description to search for</param>
        /// <typeparam name="TEnum">Generic type cannot be null or not an enum</typeparam>
        /// <returns>Matching item is found nullable if item not found</returns>
        /// <exception cref="ArgumentException">description empty or null</exception>
        /// <exception cref="InvalidOperationException">TEnum is not an enum</exception>
        public static TEnum? TryGetEnumFromDescription<TEnum>(this string description) where TEnum : struct, IConvertible
        {
            if (string.IsNullOrEmpty(description))
            {
                throw new ArgumentException("Description cannot be null or empty", "description");
            }

            Type enumType = typeof(TEnum);
            if (!enumType.IsEnum)
            {
                throw new InvalidOperationException("Generic type parameter is not an enum");
            }

            // Only public static fields are returned, so only declared members are matched. The
            // first match in declaration order wins.
            foreach (FieldInfo info in enumType.GetFields())
            {
                DescriptionAttribute attribute
                    = Attribute.GetCustomAttribute(
                        info, typeof(DescriptionAttribute)) as DescriptionAttribute;

                if (attribute != null)
                {
                    // A member that has a Description is matched only by that text. Its field name
                    // is never tried.
                    if (attribute.Description.Equals(description,
                                                             StringComparison.Ordinal))
                    {
                        return (TEnum)info.GetValue(null);
                    }
                }
                else
                {
                    if (info.Name.Equals(description,
                                          StringComparison.Ordinal))
                    {
                        return (TEnum)info.GetValue(null);
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Checks if a number has not more than 'count' decimals
        /// </summary>
        /// <param name="number">the number to check</param>
        /// <param name="count">1 for one decimal, 2 for 2 decimals, ...</param>
        /// <returns>True if number has not more than the given count of decimals</returns>
        /// <exception cref="ArgumentException">Unhandled decimal places count</exception>
        /// <exception cref="OverflowException">The number is too large to be checked</exception>
        public static bool IsDecimalPlacesCount(this double number, int count)
        {
            bool isOk = true;
            int multiplyingFactor;
            switch (count)
            {
                case 1:
                    multiplyingFactor = 10;
                    break;
                case 2:
                    multiplyingFactor = 100;
                    break;
                case 3:
                    multiplyingFactor = 1000;
                    break;
                default:
                    throw new ArgumentException(string.Format("Unhandled decimal places count: {0}", count), "count");
            }
            // Decimal is used so that the round trip is exact. For 1.25 with count 1, 12.5 rounds
            // to 12, and 1.2 minus 1.25 is not zero, so the result is false.
            var numberReduced = Convert.ToDecimal(number);
            // Convert.ToInt32 rounds half to even and throws OverflowException when number times
            // factor is outside the Int32 range.
            if ((((decimal)Convert.ToInt32(numberReduced * multiplyingFactor) / multiplyingFactor) - numberReduced) != 0)
            {
                isOk = false;
            }

            return isOk;
        }



        /// <summary>
        /// Method to query a string for a substring in case sensitive or insensitive mode
        /// </summary>
        /// <param name="source">The source string</param>
        /// <param name="toCheck">The substring to check inside the source string</param>
        /// <param name="comp">Mode to query for. Possible Values:
        /// CurrentCulture = 0,
        /// CurrentCultureIgnoreCase = 1,
        /// InvariantCulture = 2,
        /// InvariantCultureIgnoreCase = 3,
        /// Ordinal = 4,
        /// OrdinalIgnoreCase = 5
        /// </param>
        /// <returns>True if the string could be found</returns>
        public static bool Contains(this string source, string toCheck, StringComparison comp)
        {
            // An empty toCheck gives false here, whereas string.IndexOf would report a match at
            // position 0.
            if (String.IsNullOrEmpty(source) ||
                String.IsNullOrEmpty(toCheck))
            {
                return false;
            }

            return source.IndexOf(toCheck, comp) >= 0;
        }



        /// <exception cref="ArgumentException">No value found for the specified 
        /// ProtocolReturnValue value</exception>
        internal static ReturnValue AsReturnValue(this ProtocolReturnValue protocolReturnValue)
        {
            ReturnValue returnValue;
            switch (protocolReturnValue)
            {
                case ProtocolReturnValue.NONE:
                    returnValue = ReturnValue.NONE;
                    break;
                case ProtocolReturnValue.SUCCESS:
                    returnValue = ReturnValue.SUCCESS;
                    break;
                case ProtocolReturnValue.UNKNOWN:
                    returnValue = ReturnValue.UNKNOWN;
                    break;
                case ProtocolReturnValue.BUSY:
                    returnValue = ReturnValue.BUSY;
                    break;
                case ProtocolReturnValue.EXE_ERROR:
                    returnValue = ReturnValue.EXE_ERROR;
                    break;
                case ProtocolReturnValue.BAD_STATE:
                    returnValue = ReturnValue.BAD_STATE;
                    break;
                case ProtocolReturnValue.BAD_PARAM:
                    returnValue = ReturnValue.BAD_PARAM;
                    break;
                case ProtocolReturnValue.EXE_PENDING:
                    returnValue = ReturnValue.EXE_PENDING;
                    break;
                case ProtocolReturnValue.HW_ERROR:
                    returnValue = ReturnValue.HW_ERROR;
                    break;
                default:
                    throw new ArgumentException(
                        String.Format("Unhandled protocol return value: {0}",
                            protocolReturnValue), "protocolReturnValue");
            }

            return returnValue;
        }
    };
}
