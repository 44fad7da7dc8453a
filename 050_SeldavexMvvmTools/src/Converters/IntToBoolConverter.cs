using System;
using System.Globalization;

namespace Seldavex.MvvmTools.Converters
{
    public partial class IntToBoolConverter
    {
        /// <summary>
        /// The number that stands for the bool: the parameter (an int or its text) for true, 1 for
        /// true without a parameter, and 0 for false.
        /// </summary>
        private static int GetParam(object parameter, bool value)
        {
            if (!value)
            {
                return 0;
            }
            return parameter == null ? 1 : System.Convert.ToInt32(parameter, CultureInfo.InvariantCulture);
        }
    }
}
