/*
 * Defines three ascending lists of Int16 test frequencies as shared static arrays; the standard
 * and high lists both contain 8000 and 12500.
 */
using System;

namespace WelvoVex
{
    public class AudiologyConstants
    {
        public static Int16[] FrequenciesIMP = { 250, 500, 1000, 2000, 3000, 4000, 6000, 8000 };
        public static Int16[] FrequenciesStandard = { 125, 250, 500, 750, 1000, 1500, 2000, 3000, 4000, 6000, 8000, 12500 };
        public static Int16[] FrequenciesHigh = { 8000, 9000, 10000, 11200, 12500, 14000, 16000, 18000, 20000 };
    }
}
