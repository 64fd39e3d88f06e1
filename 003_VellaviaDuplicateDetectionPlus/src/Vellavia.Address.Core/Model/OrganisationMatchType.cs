using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Model
{
	/// <summary>
	/// How the organisations of two addresses must agree for the addresses to match.
	/// </summary>
	[ComVisible(true)]
	public enum OrganisationMatchType
	{
		/// <summary>The organisations are the same, or both blank.</summary>
		Strict,
		/// <summary>As Strict, or the organisation of one address is blank.</summary>
		Relaxed
	}
}
