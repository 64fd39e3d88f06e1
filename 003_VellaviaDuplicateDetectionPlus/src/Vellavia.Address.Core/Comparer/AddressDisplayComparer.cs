/*
 * Sorts PAF and partial addresses for display by turning each address into a fixed list of sort
 * keys and comparing the lists key by key. ExtractNumber splits the building number, building name
 * and sub-building name into a number, which is compared numerically, and the text that remains.
 * Callers use the shared Instance because the constructor is private.
 */
using System;
using System.Runtime.InteropServices;

namespace Vellavia.Address.Core.Comparer
{
    [ComVisible(true)]
    public class AddressDisplayComparer : System.Collections.Generic.IComparer<Address.Core.Model.IPafAddress>, System.Collections.Generic.IComparer<Address.Core.Model.IPartialAddress>
    {
        private static readonly char[] BuildingNoSplitDelimiters = { ' ', '/' };

        private AddressDisplayComparer() { }

        public int Compare(Address.Core.Model.IPafAddress x, Address.Core.Model.IPafAddress y)
        {
            IComparable[] range1 = GetValues(x);
            IComparable[] range2 = GetValues(y);

            // Both arrays come from GetValues and so have the same length. The first unequal key
            // decides the result, and a null key sorts before any value.
            for (int i = 0; i < range1.Length; i++)
            {
                int comparison;

                if (range1[i] == null && range2[i] != null)
                {
                    comparison = -1;
                }
                else if (range1[i] != null && range2[i] == null)
                {
                    comparison = 1;
                }
                else if (range1[i] == null && range2[i] == null)
                {
                    comparison = 0;
                }
                else
                {
                    // Numbers compare numerically, so building 2 sorts before building 10. Strings
                    // use their own ordering.
                    comparison = range1[i].CompareTo(range2[i]);
                }

                if (comparison != 0)
                {
                    return comparison;
                }
            }

            return 0;
        }

        public int Compare(Address.Core.Model.IPartialAddress x, Address.Core.Model.IPartialAddress y)
        {
            // The cast needs the partial address to also be an IPafAddress, otherwise it throws
            // InvalidCastException.
            return Compare((Address.Core.Model.IPafAddress)x, (Address.Core.Model.IPafAddress)y);
        }

        private static void ExtractNumber(string text, out uint num, out string name)
        {
            var buildingNoSegments = text.Split(BuildingNoSplitDelimiters);

            // The last segment is tried first, with the first segment as a fallback. "Flat 3"
            // gives 3 and "". For "12A Rose", the segment "Rose" fails, so the result is 12 and
            // "A".
            if (ExtractNumberWorker(buildingNoSegments[buildingNoSegments.Length - 1], out num, out name))
            {
                return;
            }

            if (buildingNoSegments.Length != 0)
            {
                ExtractNumberWorker(buildingNoSegments[0], out num, out name);
            }
        }

        /// <summary>
        /// Reads the leading digits of text. It returns false, with num 0 and name set to the whole
        /// text, when text is empty or starts with a non-digit.
        /// </summary>
        private static bool ExtractNumberWorker(string text, out uint num, out string name)
        {
            num = 0;
            name = text;

            for (int i = 0; i < text.Length; ++i)
            {
                if (!char.IsDigit(text[i]))
                {
                    if (i <= 0)
                    {
                        break;
                    }

                    // A run of digits larger than uint.MaxValue makes uint.Parse throw
                    // OverflowException.
                    num = uint.Parse(text.Substring(0, i));
                    name = text.Substring(i);
                    return true;
                }
                else if (i == text.Length - 1)
                {
                    // All the characters are digits, so "42" gives 42 with an empty name.
                    num = uint.Parse(text);
                    name = "";
                    return true;
                }
            }

            return false;
        }

        private IComparable[] GetValues(Address.Core.Model.IPafAddress address)
        {
            uint bldNo;
            string bldNameNo;
            ExtractNumber(address.BuildingNo, out bldNo, out bldNameNo);

            uint bldName;
            string bldNameName;
            ExtractNumber(address.BuildingName, out bldName, out bldNameName);

            uint subBldName;
            string subBldNameName;
            ExtractNumber(address.SubBuildingName, out subBldName, out subBldNameName);

            // The key order sets the sort priority: the locality levels, then PO box and streets,
            // then the building parts, organisation, postcode and Dps last.
            return new IComparable[]
            {
                address.Locality,
                address.DependantLocality,
                address.DoubleDependantLocality,
                address.PoBox,
                address.Thorofare,
                address.DependantThorofare,
                bldNo,
                bldNameNo,
                bldName,
                bldNameName,
                subBldName,
                subBldNameName,
                address.Organisation,
                address.Department,
                address.Postcode,
                address.Dps
            };
        }

        public static AddressDisplayComparer Instance { get; } = new AddressDisplayComparer() ;
    }
}
