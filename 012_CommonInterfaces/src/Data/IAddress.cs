/*
 * Observable postal and contact details, inherited by both IClient and IClientData. CountryId
 * keeps an integer country key next to the Country text.
 */
namespace Common.Interfaces.Data
{
    public interface IAddress : System.ComponentModel.INotifyPropertyChanged
    {
        string Address1 { get; set; }
        string Address2 { get; set; }
        string City { get; set; }
        string ZipCode { get; set; }
        string State { get; set; }
        string Country { get; set; }

        int CountryId { get; set; }

        string HomePhone { get; set; }
        string MobilePhone { get; set; }
        string Email { get; set; }
    }
}
