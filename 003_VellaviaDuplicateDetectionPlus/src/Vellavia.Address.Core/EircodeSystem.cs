/*
 * Eircode rules for an IPostcodeSystem, shared through a single Instance: postcodes are normalised
 * by dropping spaces and upper-casing, the outcode is the first three characters of that form, and
 * validity is a fixed seven-character pattern check.
 */
using System.Runtime.InteropServices;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Common;

namespace Vellavia.Address.Core
{
	[ComVisible(true)]
	public class EircodeSystem : IPostcodeSystem
	{
		public static EircodeSystem Instance { get; } = new EircodeSystem();

		private EircodeSystem() { }

		public string GetCommonSubPostcode(string postcode1, string postcode2)
		{
			string outcode1 = GetOutcode(postcode1);
			string outcode2 = GetOutcode(postcode2);

			if (outcode1 == outcode2)
				return outcode1;

			return string.Empty;
		}

		public string GetOutcode(string postcode)
		{
			postcode = ToSortFormat(postcode);
			return postcode.SafeLeft(3);
		}

		public string ToSortFormat(string postcode)
		{
			return postcode.Replace(" ", "").ToUpper();
		}

		/// <summary>
		/// E.g. "a65 f4e2" becomes "A65F4E2", then "A65 F4E2"; three characters or fewer get no
		/// space.
		/// </summary>
		public string ToDisplayFormat(string postcode)
		{
			postcode = ToSortFormat(postcode);

			if (postcode.Length > 3)
			{
				postcode = postcode.Insert(3, " ");
			}

			return postcode;
		}

		public bool UseOutcodeForPartialAddresses { get { return false; } }

		/// <summary>
		/// After removing spaces the code needs exactly seven characters: a letter from the allowed
		/// set, a digit, a digit or W, then four characters that are each a digit or an allowed
		/// letter.
		/// </summary>
		public bool IsValid(string postcode)
		{
			postcode = postcode.Replace(" ", "").ToUpper();

			if (postcode.Length != 7)
				return false;

			if (!postcode[0].In("ACDEFHKNPRTVWXY".ToCharArray()))
				return false;

			if (postcode[1] < '0' || postcode[1] > '9')
				return false;

			if ((postcode[2] < '0' || postcode[2] > '9') && postcode[2] != 'W')
				return false;

			for (int i = 3; i <= 6; i++)
			{
				if ((postcode[i] < '0' || postcode[i] > '9') && !postcode[i].In("ACDEFHKNPRTVWXY".ToCharArray()))
					return false;
			}

			return true;
		}
	}
}
