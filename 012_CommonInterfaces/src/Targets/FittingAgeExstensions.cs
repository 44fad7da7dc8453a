/*
 * Converts between birth dates, month counts and FittingAge buckets, and derives a ClientType and
 * an approximate birth date from a bucket. ToMonths turns a birth date into whole calendar months
 * against the local clock. ToFittingAge sorts that count into a bucket, and a missing or default
 * birth date falls back to Adult. ToDateOfBirth runs the other way, stepping back the bucket's
 * month value from now. Feeding its result into ToFittingAge returns the same bucket for every
 * value from Month1 upward.
 */
using System;

namespace Common.Interfaces.Targets
{
    public static class FittingAgeExstensions
    {
        /// <summary>
        /// The bucket's numeric value is already a month count, so the cast is the whole
        /// conversion; Undefined gives -1 and None gives 0.
        /// </summary>
        public static int ToMonths(
            this FittingAge fittingAge)
        {
            return (int)fittingAge;
        }
        public static int ToMonths(
            this DateTime birthDate)
        {
            // A default DateTime is treated as no birth date and rejected rather than converted.
            if (birthDate == default(DateTime))
            {
                throw new ArgumentException("BirthDate is not defined");
            }
            var n = DateTime.Now;
            // Counts calendar month boundaries only and ignores the day, so a birth on the last
            // day of one month checked on the first day of the next gives 1. A birth later this
            // month gives 0, and a birth in a future month gives a negative count.
            return 12 * (n.Year - birthDate.Year) + n.Month - birthDate.Month;
        }
        public static FittingAge ToFittingAge(
            this DateTime birthDate)
        {
            // Unlike ToMonths, a default birth date does not throw here but falls back to Adult.
            if (birthDate == default(DateTime))
            {
                return FittingAge.Adult;
            }
            var age = ToMonths(birthDate);
            // Months 1 to 12 map straight onto their enum values; born this month counts as Month1.
            if(age <= 12)
            {
                // Math.Max also lifts the negative counts of future birth dates to Month1.
                return (FittingAge)Math.Max(age, 1);
            }
            // Up to 24 months each range is closed at its top, so 13 to 15 months gives
            // Months13To15 and 25 is the first count past these checks.
            if(age <= 15)
            {
                return FittingAge.Months13To15;
            }
            if(age <= 18)
            {
                return FittingAge.Months16To18;
            }
            if(age <= 21)
            {
                return FittingAge.Months19To21;
            }
            if(age <= 24)
            {
                return FittingAge.Months22To24;
            }
            // From here each bucket starts at its own value and runs to just below the next one:
            // 25 to 47 months gives Years3, and 48 to 59 gives Years4, so 50 months gives Years4.
            if (age < 48)
            {
                return FittingAge.Years3;
            }
            if (age < 60)
            {
                return FittingAge.Years4;
            }
            if (age < 72)
            {
                return FittingAge.Years5;
            }
            if (age < 84)
            {
                return FittingAge.Years6;
            }
            if (age < 96)
            {
                return FittingAge.Years7;
            }
            if (age < 108)
            {
                return FittingAge.Years8;
            }
            if (age < 120)
            {
                return FittingAge.Years9;
            }
            if (age < 132)
            {
                return FittingAge.Years10;
            }
            if (age < 144)
            {
                return FittingAge.Years11;
            }
            if (age < 156)
            {
                return FittingAge.Years12;
            }
            if (age < 168)
            {
                return FittingAge.Years13;
            }
            if (age < 180)
            {
                return FittingAge.Years14;
            }
            if (age < 192)
            {
                return FittingAge.Years15;
            }
            if (age < 204)
            {
                return FittingAge.Years16;
            }
            if (age < 216)
            {
                return FittingAge.Years17;
            }
            // Years18 covers 216 to 227 months; 228 or more falls through to Adult.
            if (age < 228)
            {
                return FittingAge.Years18;
            }
            return FittingAge.Adult;
        }
        public static FittingAge ToFittingAge(
            this DateTime? birthDate)
        {
            // A null birth date gives Adult, matching the default-date case of the overload it
            // calls.
            if (!birthDate.HasValue)
            {
                return FittingAge.Adult;
            }
            return birthDate.Value.ToFittingAge();
        }
        public static ClientType ToClientType(
            this FittingAge fittingAge)
        {
            // Compares the underlying month values, so Undefined, None and every month bucket
            // through Months22To24 count as Pediatric, while Years3 and above, Adult included,
            // count as Adult.
            if (fittingAge < FittingAge.Years3)
            {
                return ClientType.Pediatric;
            }
            return ClientType.Adult;
        }
        public static DateTime ToDateOfBirth(
            this FittingAge fittingAge)
        {
            // Steps back from the local current time by the bucket's month value, so Years3 gives
            // a date 36 months ago and Adult one 720 months ago. AddMonths clamps the day when the
            // target month is shorter.
            return DateTime.Now.AddMonths(-(int)fittingAge);
        }
    }
}
