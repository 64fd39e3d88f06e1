/*
 * Read-only description and ID of a partial address.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	[ComVisible(true)]
	public interface IPartialAddress
	{
		string Description { get; }

		string ID { get; }
	}
}
