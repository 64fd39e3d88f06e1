/*
 * Compares IPartialAddress values by their ID alone, through one shared Instance because the
 * constructor is private. Two nulls count as equal and a single null as unequal, so no ID is read
 * unless both sides are present.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core.Comparer
{
    [ComVisible(true)]
    public class PartialAddressEqualityComparer : IEqualityComparer<IPartialAddress>
    {
        #region Static

        public static PartialAddressEqualityComparer Instance { get; } = new PartialAddressEqualityComparer();

        #endregion

        private PartialAddressEqualityComparer()
        {

        }

        #region Implementation of IEqualityComparer<in IPartialAddress>

        public bool Equals(IPartialAddress x, IPartialAddress y)
        {
            if (x == null)
            {
                return y == null;
            }
            if (y == null)
            {
                return false;
            }
            return x.ID == y.ID;
        }

        /// <summary>
        /// Hashes ID only, so addresses that Equals treats as equal share a hash code; a null obj
        /// throws here.
        /// </summary>
        public int GetHashCode(IPartialAddress obj)
        {
            return obj.ID.GetHashCode();
        }
        #endregion
    }
}
