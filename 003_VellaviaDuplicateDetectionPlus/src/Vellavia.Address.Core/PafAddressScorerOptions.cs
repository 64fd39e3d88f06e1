using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core
{
	/// <summary>
	/// The options of a PafAddressScorer, one flag each; ScoreAddresses gives back the relaxations among them that a match needed.
	/// </summary>
	[Flags]
	[ComVisible(true)]
	public enum PafAddressScorerOptions
	{
		None = 0,
		/// <summary>
		/// Each value is its own bit, and ScoreAddresses takes 5 for each bit set, so any new value
		/// must be a single unused bit.
		/// </summary>
		AllowAllBlankLocalityToMatch = 0x1,
		AllowAllBlankPremiseToMatch = 0x2,
		AllowBlankPremiseMatch = 0x4,
		AllowBlankNumberSuffixMatch = 0x8,
		AllowAllBlankThorofareToMatch = 0x10,
		AllowBlankStreetMatch = 0x20,
		AllowBlankSubBuildingMatch = 0x40,
		CheckLocalitiesMatch = 0x80,
		AllowPartialOrganisationMatch = 0x100,
		AllowBuildingNameOrganisationCrossMatch = 0x200,
		AllowPremiseCrossMismatching = 0x400,
		AllowSubBuildingNumberCrossMatch = 0x800,
		AllowStreetCrossMismatching = 0x1000
	}
}
