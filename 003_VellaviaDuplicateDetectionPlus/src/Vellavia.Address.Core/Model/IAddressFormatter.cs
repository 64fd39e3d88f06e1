/*
 * Contract for turning a PAF address into text lines, with a reported maximum line count.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IAddressFormatter
	{
		string[] Format(IPafAddress address);

		int MaxOutputLines { get; }
	}
}
