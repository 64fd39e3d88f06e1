using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core
{
	/// <summary>How two <see cref="CompaniesHouseName"/> objects are compared (stored by name in CRM configuration).</summary>
	[Flags]
	[ComVisible(true)]
	public enum CompaniesHouseNameMatchOptions
	{
		/// <summary>
		/// Bits combine. The Parse* values and DontApplySRuleForShortName also switch on the
		/// matching parse steps during construction.
		/// </summary>
		None = 0,
		ScoreAllowLevenshtein = 0x1,
		ScoreAllowBlankLegalTerminator = 0x2,
		ScoreAllowBlankGenericBusinessTerminator = 0x4,
		ScoreIgnoreBusinessTerminators = 0x8,
		EnsureLegalIdentifiersMatch = 0x10,
		ParseUseExtendedBusinessIdentifiers = 0x20,
		ParseIgnoreContentsOfBrackets = 0x40,
		DontApplySRuleForShortName = 0x80
	}
}
