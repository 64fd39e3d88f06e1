using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core
{
	/// <summary>The steps <see cref="CompaniesHouseName"/> takes to parse a business name (stored by name in CRM configuration).</summary>
	[Flags]
	[ComVisible(true)]
	public enum CompaniesHouseNameParseOptions
	{
		None = 0,
		Punctuation = 0x1,
		LegalTerminators = 0x2,
		NumbersSymbols = 0x4,
		GenericBusinessTerminators = 0x8,
		TerminatingS = 0x10,
		SixtyCharLimit = 0x20,
		LeadingWords = 0x40,
		Spaces = 0x80,
		IgnoreSpaces = 0x100,
		IgnoreContentsOfBrackets = 0x200,
		ExtendedGenericBusinessTerminators = 0x400,
		DontApplySRuleForShortName = 0x800,
		/// <summary>
		/// Default leaves out IgnoreSpaces, IgnoreContentsOfBrackets,
		/// ExtendedGenericBusinessTerminators and DontApplySRuleForShortName. The bit values do not
		/// set the order in which the steps run.
		/// </summary>
		Default = Punctuation | LegalTerminators | NumbersSymbols | GenericBusinessTerminators | TerminatingS | SixtyCharLimit | LeadingWords | Spaces
	}
}
