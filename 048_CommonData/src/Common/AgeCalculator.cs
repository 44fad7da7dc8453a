using System;

namespace Common.Data.Common
{
    /// <summary>
    /// A client's age in whole years and the months past them.
    /// </summary>
    public static class AgeCalculator
    {
        public class Age
        {
            public Age(int years, int months)
            {
                Years = years;
                Months = months;
            }

            public int Years { get; }

            public int Months { get; }
        }

        /// <summary>The age today; null for a date of birth after today</summary>
        public static Age Calculate(DateTime dateOfBirth)
        {
            var today = DateTime.Today;
            int months = (today.Year - dateOfBirth.Year) * 12 + today.Month - dateOfBirth.Month;
            if (today.Day < dateOfBirth.Day)
            {
                months--;
            }
            return months < 0 ? null : new Age(months / 12, months % 12);
        }
    }
}
