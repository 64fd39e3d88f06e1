using Vellavia.Address.Core.Model;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Comparer
{
    /// <summary>
    /// Treats two PAF addresses as the same delivery point when both Postcode and Dps match; other
    /// fields are ignored. Use Instance, since the constructor is private.
    /// </summary>
    [ComVisible(true)]
    public class PostcodeDpsComparer : IEqualityComparer<IPafAddress>
    {
        #region Static

        public static PostcodeDpsComparer Instance { get; } = new PostcodeDpsComparer();

        #endregion

        private PostcodeDpsComparer()
        {

        }

        #region Implementation of IEqualityComparer<in IPafAddress>

        /// <summary>Determines whether the specified objects are equal.</summary>
        /// <returns>true if the specified objects are equal; otherwise, false.</returns>
        /// <param name="x">The first object of type <paramref name="T" /> to compare.</param>
        /// <param name="y">The second object of type <paramref name="T" /> to compare.</param>
        public bool Equals(IPafAddress x, IPafAddress y)
        {
            // Two nulls are equal; one null never equals a non-null address.
            if (x == null && y == null)
            {
                return true;
            }
            if (x == null || y == null)
            {
                return false;
            }
            return x.Postcode == y.Postcode && x.Dps == y.Dps;
        }

        /// <summary>Returns a hash code for the specified object.</summary>
        /// <returns>A hash code for the specified object.</returns>
        /// <param name="obj">The <see cref="T:System.Object" /> for which a hash code is to be returned.</param><exception cref="T:System.ArgumentNullException">The type of <paramref name="obj" /> is a reference type and <paramref name="obj" /> is null.</exception>
        public int GetHashCode(IPafAddress obj)
        {
            // XOR of both hashes stays consistent with Equals; obj must not be null.
            return obj.Postcode.GetHashCode() ^ obj.Dps.GetHashCode();
        }

        #endregion
    }
}
