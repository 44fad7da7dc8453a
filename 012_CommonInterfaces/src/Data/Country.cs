/*
 * Plain data holder that pairs a numeric country id with its name.
 */
namespace Common.Interfaces.Data
{
    public class Country
    {
        public int CountryId { get; set; }
        public string CountryName { get; set; }
    }
}
