using System;
using System.Linq;
using System.Numerics;
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using Vellavia.Address.Core.Comparer;
using Vellavia.Address.Core.Model;

namespace Vellavia.Address.Core
{
	/// <summary>
	/// Scores two addresses by their elements, each normalised (upper case, abbreviated, without punctuation and junk
	/// words): 0 when they don't match, else 100 less 5 for each relaxation the match needed and 5 when the organisations differ.
	/// </summary>
	[ComVisible(true)]
	public class PafAddressScorer
	{
		/// <summary>
		/// Collapses the runs of whitespace left by normalising, so "HIGH  STREET" and "HIGH
		/// STREET" compare equal.
		/// </summary>
		private static readonly Regex SpacesRegex = new Regex(@"\s+", RegexOptions.Compiled);
		/// <summary>
		/// A whole value that is a number with at most one letter suffix, spaced or not: "12A" and
		/// "12 A" both give number 12 and suffix A.
		/// </summary>
		private static readonly Regex BuildingNumberRegex = new Regex(@"^(?<number>\d+)\s*(?<suffix>[A-Z]?)$", RegexOptions.Compiled);
		/// <summary>
		/// The number at the end of a sub-building name: "UNIT 4B" gives "4B".
		/// </summary>
		private static readonly Regex SubBuildingNumberRegex = new Regex(@"\b(?<number>\d+\s*[A-Z]?)$", RegexOptions.Compiled);

		/// <summary>Both addresses without a locality (where the localities are compared).</summary>
		public bool AllowAllBlankLocalityToMatch { get; set; }

		/// <summary>Both addresses without a premise (sub-building, building name or number, PO box).</summary>
		public bool AllowAllBlankPremiseToMatch { get; set; }

		/// <summary>One address without a premise.</summary>
		public bool AllowBlankPremiseMatch { get; set; }

		/// <summary>A building number with a suffix (12A) and the same number without one.</summary>
		public bool AllowBlankNumberSuffixMatch { get; set; }

		/// <summary>Both addresses without a street.</summary>
		public bool AllowAllBlankThorofareToMatch { get; set; }

		/// <summary>One address without a street.</summary>
		public bool AllowBlankStreetMatch { get; set; }

		/// <summary>A sub-building (flat, unit) in one address only.</summary>
		public bool AllowBlankSubBuildingMatch { get; set; }

		/// <summary>Compare the localities also when the postcodes match (they are always compared when a postcode is missing).</summary>
		public bool CheckLocalitiesMatch { get; set; }

		/// <summary>The words of one organisation all found in the other.</summary>
		public bool AllowPartialOrganisationMatch { get; set; }

		/// <summary>The building name of one address as the organisation of the other, the other's place being blank.</summary>
		public bool AllowBuildingNameOrganisationCrossMatch { get; set; }

		/// <summary>Premises with nothing to compare, such as a building number only against a building name only.</summary>
		public bool AllowPremiseCrossMismatching { get; set; }

		/// <summary>The number of a sub-building (Unit 4) as the building number of the other address.</summary>
		public bool AllowSubBuildingNumberCrossMatch { get; set; }

		/// <summary>The street of one address as the dependent street of the other.</summary>
		public bool AllowStreetCrossMismatching { get; set; }

		/// <summary>
		/// Only Relaxed lets a blank organisation match a filled one; two filled, different
		/// organisations are decided by AllowPartialOrganisationMatch alone.
		/// </summary>
		public OrganisationMatchType OrganisationMatchType { get; set; }

		/// <summary>
		/// Both addresses are normalised first, so raw text may be passed. Any failed check returns
		/// 0 with options None; otherwise options holds the relaxations the match used.
		/// </summary>
		public int ScoreAddresses(IPafAddress address1, IPafAddress address2, out PafAddressScorerOptions options)
		{
			options = PafAddressScorerOptions.None;
			var a = NormaliseAddress(address1);
			var b = NormaliseAddress(address2);

			// the same delivery point of the same postcode is the same premise on the same street
			var deliveryPoints = a.Postcode != "" && b.Postcode != "" && a.Dps != "" && b.Dps != "";
			// When both sides have a postcode and a delivery point, the comparer alone settles
			// premise and street: unequal gives 0, and equal skips PremisesMatch and
			// ThorofaresMatch below.
			if (deliveryPoints && !PostcodeDpsComparer.Instance.Equals(a, b))
			{
				options = PafAddressScorerOptions.None;
				return 0;
			}

			// The checks short-circuit in this order, so a failed postcode check adds no premise
			// or street flags.
			if (!PostcodesAndLocalitiesMatch(a, b, ref options)
				|| !deliveryPoints && (!PremisesMatch(a, b, ref options) || !ThorofaresMatch(a, b, ref options))
				|| !OrganisationsMatch(a, b, ref options))
			{
				options = PafAddressScorerOptions.None;
				return 0;
			}

			// Each flag is one bit and costs 5, and a different organisation costs 5 more even
			// when allowed. Example: a blank premise on one side plus a partial organisation match
			// gives 100 - 5*2 - 5 = 85.
			return 100 - 5 * BitOperations.PopCount((uint)options) - (a.Organisation == b.Organisation ? 0 : 5);
		}

		private bool PostcodesAndLocalitiesMatch(IPafAddress a, IPafAddress b, ref PafAddressScorerOptions options)
		{
			// Only two present postcodes can rule a match out; a missing one hands the decision to
			// the localities.
			var postcodes = a.Postcode != "" && b.Postcode != "";
			if (postcodes && a.Postcode != b.Postcode)
				return false;
			if (postcodes && !CheckLocalitiesMatch)
				return true;

			var localities1 = new[] { a.DoubleDependantLocality, a.DependantLocality, a.Locality }.Where(l => l != "").ToArray();
			var localities2 = new[] { b.DoubleDependantLocality, b.DependantLocality, b.Locality }.Where(l => l != "").ToArray();
			if (localities1.Length == 0 && localities2.Length == 0)
				return Allow(AllowAllBlankLocalityToMatch, PafAddressScorerOptions.AllowAllBlankLocalityToMatch, ref options);
			// One side without any locality passes only when both postcodes are present, and by
			// now equal.
			if (localities1.Length == 0 || localities2.Length == 0)
				return postcodes;
			// The two sets of localities must share a value at any level, and the Locality values
			// must not differ when both are given. Example: HADLEY WOOD, BARNET against BARNET
			// matches on BARNET.
			return !Conflict(a.Locality, b.Locality) && localities1.Intersect(localities2).Any();
		}

		private bool PremisesMatch(IPafAddress a, IPafAddress b, ref PafAddressScorerOptions options)
		{
			if (a.IsPremiseBlank() && b.IsPremiseBlank())
				return Allow(AllowAllBlankPremiseToMatch, PafAddressScorerOptions.AllowAllBlankPremiseToMatch, ref options);
			if (a.IsPremiseBlank() || b.IsPremiseBlank())
				return Allow(AllowBlankPremiseMatch, PafAddressScorerOptions.AllowBlankPremiseMatch, ref options);
			if (Conflict(a.PoBox, b.PoBox))
				return false;
			// compared records whether some premise element matched on a present value, not merely
			// failed to conflict.
			var compared = Same(a.PoBox, b.PoBox);

			string name1, name2;
			var number1 = GetBuildingNumber(a, out name1);
			var number2 = GetBuildingNumber(b, out name2);
			var sub1 = a.SubBuildingName;
			var sub2 = b.SubBuildingName;
			// This runs before the sub-building checks because it clears the sub-building it turns
			// into a number, so "UNIT 4" against number 4 is no longer a lone sub-building.
			if (AllowSubBuildingNumberCrossMatch && (CrossMatchSubBuilding(ref sub1, ref number1, sub2, number2) || CrossMatchSubBuilding(ref sub2, ref number2, sub1, number1)))
				options |= PafAddressScorerOptions.AllowSubBuildingNumberCrossMatch;

			if (Conflict(sub1, sub2))
				return false;
			// Different without a conflict means one side is blank.
			if (sub1 != sub2 && !Allow(AllowBlankSubBuildingMatch, PafAddressScorerOptions.AllowBlankSubBuildingMatch, ref options))
				return false;

			if (number1 != "" && number2 != "")
			{
				var match1 = BuildingNumberRegex.Match(number1);
				var match2 = BuildingNumberRegex.Match(number2);
				// A number outside the number-and-suffix pattern, such as "1-3", must match
				// exactly.
				if (!match1.Success || !match2.Success)
				{
					if (number1 != number2)
						return false;
				}
				else
				{
					var suffix1 = match1.Groups["suffix"].Value;
					var suffix2 = match2.Groups["suffix"].Value;
					if (match1.Groups["number"].Value != match2.Groups["number"].Value || Conflict(suffix1, suffix2))
						return false;
					// Suffixes that differ without a conflict mean one side has none: 12 against
					// 12A.
					if (suffix1 != suffix2 && !Allow(AllowBlankNumberSuffixMatch, PafAddressScorerOptions.AllowBlankNumberSuffixMatch, ref options))
						return false;
				}
				compared = true;
			}

			// This runs before the name conflict check, so a borrowed name counts towards
			// compared.
			if (AllowBuildingNameOrganisationCrossMatch && (CrossMatchName(ref name1, name2, a.Organisation) || CrossMatchName(ref name2, name1, b.Organisation)))
				options |= PafAddressScorerOptions.AllowBuildingNameOrganisationCrossMatch;
			if (Conflict(name1, name2))
				return false;
			compared |= Same(name1, name2);

			// When nothing was compared, such as a number only against a name only, the premises
			// pass only with AllowPremiseCrossMismatching.
			return compared || Allow(AllowPremiseCrossMismatching, PafAddressScorerOptions.AllowPremiseCrossMismatching, ref options);
		}

		private bool ThorofaresMatch(IPafAddress a, IPafAddress b, ref PafAddressScorerOptions options)
		{
			if (a.IsThorofareBlank() && b.IsThorofareBlank())
				return Allow(AllowAllBlankThorofareToMatch, PafAddressScorerOptions.AllowAllBlankThorofareToMatch, ref options);
			if (a.IsThorofareBlank() || b.IsThorofareBlank())
				return Allow(AllowBlankStreetMatch, PafAddressScorerOptions.AllowBlankStreetMatch, ref options);
			// Street and dependent street must not conflict, and at least one must be present and
			// equal.
			if (!Conflict(a.Thorofare, b.Thorofare) && !Conflict(a.DependantThorofare, b.DependantThorofare)
				&& (Same(a.Thorofare, b.Thorofare) || Same(a.DependantThorofare, b.DependantThorofare)))
				return true;
			// Allow with a false condition returns false and adds no flag.
			return Allow(AllowStreetCrossMismatching && (Same(a.Thorofare, b.DependantThorofare) || Same(a.DependantThorofare, b.Thorofare)),
				PafAddressScorerOptions.AllowStreetCrossMismatching, ref options);
		}

		private bool OrganisationsMatch(IPafAddress a, IPafAddress b, ref PafAddressScorerOptions options)
		{
			if (a.Organisation == b.Organisation)
				return true;
			if (a.Organisation != "" && b.Organisation != "")
			{
				var words1 = a.Organisation.Split(' ');
				var words2 = b.Organisation.Split(' ');
				// Every word of one organisation must appear in the other: SMITH against SMITH
				// JONES passes, and SMITH BROWN against SMITH JONES does not.
				return Allow(AllowPartialOrganisationMatch && (!words1.Except(words2).Any() || !words2.Except(words1).Any()),
					PafAddressScorerOptions.AllowPartialOrganisationMatch, ref options);
			}
			// Exactly one organisation is blank here.
			if (AllowBuildingNameOrganisationCrossMatch && (Same(a.Organisation, b.BuildingName) || Same(a.BuildingName, b.Organisation)))
			{
				options |= PafAddressScorerOptions.AllowBuildingNameOrganisationCrossMatch;
				return true;
			}
			return OrganisationMatchType == OrganisationMatchType.Relaxed;
		}

		/// <summary>The building number, or a building name that is one (12A); name is the building name left.</summary>
		private static string GetBuildingNumber(IPafAddress address, out string name)
		{
			name = address.BuildingName;
			// A building name counts as the number only when BuildingNo is blank and the whole
			// name fits the pattern: name "12A" gives number "12A" and name "".
			if (address.BuildingNo != "" || !BuildingNumberRegex.IsMatch(address.BuildingName))
				return address.BuildingNo;
			name = "";
			return address.BuildingName;
		}

		/// <summary>A sub-building's number (Unit 4) taken as the building number the other address has without a sub-building.</summary>
		private static bool CrossMatchSubBuilding(ref string sub1, ref string number1, string sub2, string number2)
		{
			var match = SubBuildingNumberRegex.Match(sub1);
			// This applies only when this side has a sub-building and no number, and the other has
			// a number and no sub-building. Spaces are ignored, so "UNIT 4 B" matches "4B".
			if (number1 != "" || sub2 != "" || number2 == "" || !match.Success || match.Groups["number"].Value.Replace(" ", "") != number2.Replace(" ", ""))
				return false;
			number1 = number2;
			sub1 = "";
			return true;
		}

		/// <summary>A blank building name taken from the address's organisation when that is the other's building name.</summary>
		private static bool CrossMatchName(ref string name1, string name2, string organisation1)
		{
			// Only a blank name is filled, and only when this address's organisation equals the
			// other's building name.
			if (name1 != "" || !Same(organisation1, name2))
				return false;
			name1 = name2;
			return true;
		}

		private static bool Allow(bool allowed, PafAddressScorerOptions option, ref PafAddressScorerOptions options)
		{
			if (allowed)
				options |= option;
			return allowed;
		}

		private static bool Same(string value1, string value2)
		{
			// A blank value is never the same as anything, not even another blank.
			return value1 != "" && value1 == value2;
		}

		private static bool Conflict(string value1, string value2)
		{
			// A blank value never conflicts.
			return value1 != "" && value2 != "" && value1 != value2;
		}

		private static IPafAddress NormaliseAddress(IPafAddress address)
		{
			var normalised = new PafAddress();
			// the elements of a PAF address come before its country
			foreach (var element in Enum.GetValues(typeof(PAFAddressElements)).Cast<PAFAddressElements>().TakeWhile(e => e != PAFAddressElements.Country))
			{
				// Every element is abbreviated and stripped of junk words and punctuation, so all
				// later checks compare normalised text.
				var value = Normalize.Abbreviate(address.GetElement(element), NormalizeOptions.RemoveJunkWords | NormalizeOptions.RemoveAddressOnlyJunkWords | NormalizeOptions.RemovePunctuation);
				normalised.SetElement(element, SpacesRegex.Replace(value, " ").Trim());
			}
			// A postcode that parses takes its sort format; one that doesn't keeps its normalised
			// text with the spaces removed.
			normalised.Postcode = Postcode.TryParse(address.Postcode, true, out var postcode) ? postcode.ToSortFormat() : normalised.Postcode.Replace(" ", "");
			// A null DPS becomes "", which the delivery-point check reads as absent.
			normalised.Dps = (address.Dps ?? "").Trim().ToUpperInvariant();
			return normalised;
		}
	}
}
