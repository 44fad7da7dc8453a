/*
 * Plain data holder for a clinic's name, postal address, phone, fax, email and VAT number, all as
 * settable strings with no checks or defaults.
 */
namespace Impedance.Titan.ApplicationData
{
    public class Clinic
    {
        public string Name { get; set; }
        public string Address { get; set; }
        public string Address2 { get; set; }
        public string City { get; set; }
        public string State { get; set; }
        public string ZipCode { get; set; }
        public string Country { get; set; }
        public string Telephone { get; set; }
        public string Fax { get; set; }
        public string Email { get; set; }
        public string VatNo { get; set; }
    }
}
