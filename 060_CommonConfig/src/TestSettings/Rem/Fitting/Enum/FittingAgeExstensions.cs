/*
 * Converts between FittingAge values, ages in months, birth dates and client types. The numeric
 * value of a FittingAge is read as an age in months. ToFittingAge turns a birth date into a
 * whole-month age from calendar months only. It then buckets that age: single months up to 12,
 * three-month bands up to 24, yearly bands up to 18 years, and Adult beyond. A missing birth date,
 * either null or DateTime.MinValue, always gives Adult.
 */
using System;

namespace Common.Config.TestSettings.Rem.Fitting.Enum
{
    public static class FittingAgeExstensions
    {
        /// <summary>
        /// Converts FittingAge to actual age in months
        /// </summary>
        public static int ToMonths(this FittingAge fittingAge)
        {
            // A plain cast, so the result is only a month count if the enum values are defined
            // that way.
            return (int)fittingAge;
        }

        public static FittingAge ToFittingAge(this DateTime birthDate) {
            // DateTime.MinValue is taken as an unknown birth date rather than a very old client.
            if(birthDate == DateTime.MinValue)
                return FittingAge.Adult;
            
            // Only calendar months are compared, and the day of the month is ignored. Born 31 Jan,
            // on 1 Feb the result is 1 month. Born in the current month or later gives 0 or less,
            // which is treated as 1 month.
            int ageInMonth = (DateTime.Now.Month - birthDate.Month) + (DateTime.Now.Year - birthDate.Year) * 12;

            // Ages 1 to 12 are cast straight to the enum, so those values must exist as members.
            if (ageInMonth <= 12)
                return (FittingAge)Math.Max(ageInMonth, 1);
            if (ageInMonth <= 15)
                return FittingAge.Months13To15;
            if (ageInMonth <= 18)
                return FittingAge.Months16To18;
            if (ageInMonth <= 21)
                return FittingAge.Months19To21;
            if (ageInMonth <= 24)
                return FittingAge.Months22To24;
            // Each band includes its upper bound. Example: 24 months gives Months22To24, while 25
            // months gives Years3, so Years3 covers 25 to 36 months.
            if (ageInMonth <= 36)
                return FittingAge.Years3;
            if (ageInMonth <= 48)
                return FittingAge.Years4;
            if (ageInMonth <= 60)
                return FittingAge.Years5;
            if (ageInMonth <= 72)
                return FittingAge.Years6;
            if (ageInMonth <= 84)
                return FittingAge.Years7;
            if (ageInMonth <= 96)
                return FittingAge.Years8;

            if (ageInMonth <= 108)
                return FittingAge.Years9;
            if (ageInMonth <= 120)
                return FittingAge.Years10;
            if (ageInMonth <= 132)
                return FittingAge.Years11;
            if (ageInMonth <= 144)
                return FittingAge.Years12;
            if (ageInMonth <= 156)
                return FittingAge.Years13;
            if (ageInMonth <= 168)
                return FittingAge.Years14;
            if (ageInMonth <= 180)
                return FittingAge.Years15;
            if (ageInMonth <= 192)
                return FittingAge.Years16;
            if (ageInMonth <= 204)
                return FittingAge.Years17;
            // 216 months is 18 years; from 217 months the client is Adult.
            if (ageInMonth <= 216)
                return FittingAge.Years18;

            return FittingAge.Adult;
        }

        public static FittingAge ToFittingAge(this DateTime? birthDate)
        {
            return birthDate == null ? FittingAge.Adult : ToFittingAge(birthDate.Value);
        }

        public static ClientType ToClientType(this FittingAge fittingAge)
        {
            // The cut-off is on the numeric value: anything below 36 is Pediatric, and everything
            // from 36 up is Adult.
            return (int)fittingAge < 36 ? ClientType.Pediatric : ClientType.Adult;
        }

        public static DateTime ToDateOfBirth(this FittingAge fittingAge)
        {
            // Goes back from the current time by the enum's numeric value in months, so the result
            // depends on when it is called.
            return DateTime.Now.AddMonths(-(int)fittingAge);
        }
    }
}
