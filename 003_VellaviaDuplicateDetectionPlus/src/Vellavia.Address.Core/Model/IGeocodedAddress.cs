/*
 * Adds a location Point and its PointStdDev to an address.
 */
using System.Runtime.InteropServices;
using Vellavia.Utilities.Location;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IGeocodedAddress
	{
		Point Point { get; set; }

		int PointStdDev { get; set; }
	}
}
