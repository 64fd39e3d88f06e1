/*
 * Treats two raw PAF addresses as the same record when their address key, organisation key and
 * postcode type all match. Two nulls are equal, and one null against a value is not. The hash XORs
 * the same three fields, so equal records hash alike.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Comparer
{
    [ComVisible(true)]
    public class AddressKeyComparer : IEqualityComparer<RawPafAddress>
    {
        private AddressKeyComparer() { }

        public bool Equals(RawPafAddress x, RawPafAddress y)
        {
            if (x == null && y == null)
            {
                return true;
            }

            if (x == null || y == null)
            {
                return false;
            }

            return x.AddressKey == y.AddressKey && x.OrganisationKey == y.OrganisationKey && x.PostcodeType == y.PostcodeType;
        }

        public int GetHashCode(RawPafAddress obj)
        {
            return obj.AddressKey.GetHashCode() ^ obj.OrganisationKey.GetHashCode() ^ obj.PostcodeType.GetHashCode();
        }

        public static AddressKeyComparer Instance { get; } = new AddressKeyComparer();
    }
}
