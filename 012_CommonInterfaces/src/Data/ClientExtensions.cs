using System;
using System.Linq;

namespace Common.Interfaces.Data
{
    public static class ClientExtensions
    {
        /// <summary>First, middle and last name, the empty ones left out</summary>
        public static string GetFullName(this IClientData client)
        {
            return Join(" ", client.FirstName, client.MiddleName, client.LastName);
        }

        /// <summary>
        /// Street lines, "postal code city", state and country, the empty ones left out; one a
        /// line, or separated by ", " when <paramref name="multiLine"/> is false.
        /// </summary>
        public static string GetFullAddress(this IAddress address, bool multiLine)
        {
            return Join(multiLine ? Environment.NewLine : ", ", address.Address1, address.Address2,
                Join(" ", address.ZipCode, address.City), address.State, address.Country);
        }

        private static string Join(string separator, params string[] parts)
        {
            return string.Join(separator, parts.Where(p => !string.IsNullOrWhiteSpace(p)));
        }
    }
}
