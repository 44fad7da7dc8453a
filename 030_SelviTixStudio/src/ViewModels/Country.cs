/*
 * Plain data holder pairing a numeric country identifier with its display name.
 */
namespace SelviTix.Studio.ViewModels
{
    public class Country
    {
        public int CountryId
        {
            get;
            set;
        }
        public string CountryName { get; set; }
    }
}
