/*
 * Orders geocoded addresses by PointStdDev, descending, because the sign flip puts the largest
 * spread first. The shared Instance is the only way to get one.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Comparer
{
    [ComVisible(true)]
    public class AreaComparer : IComparer<Core.Model.IGeocodedAddress>
    {
        private AreaComparer() { }

        public int Compare(Core.Model.IGeocodedAddress x, Core.Model.IGeocodedAddress y)
        {
            return -1 * (x.PointStdDev.CompareTo(y.PointStdDev));
        }

        public static AreaComparer Instance { get; } = new AreaComparer();
    }
}
