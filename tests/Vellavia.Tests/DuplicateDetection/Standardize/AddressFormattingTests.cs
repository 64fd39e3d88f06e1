/*
 * Exercises address standardising: the PAF and Eircode formatters, casing and line merging in the
 * default formatter, the shared part of several raw addresses, string helpers for proper case,
 * initials, phonetic keys and business names, and grid references and coordinate transforms. The
 * formatter tests all share the one sample from Address(), so changing it moves every expected
 * line.
 */
using System;
using Vellavia.Address.Core;
using Vellavia.Address.Core.Formatting;
using Vellavia.Address.Core.Model;
using Vellavia.Utilities.Common;
using Vellavia.Utilities.Location;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Standardize
{
    public class AddressFormattingTests
    {
        static PafAddress Address() => new PafAddress
        {
            Organisation = "ACME LTD", BuildingName = "ROSE HOUSE", BuildingNo = "10", Thorofare = "HIGH STREET",
            Locality = "LONDON", County = "GREATER LONDON", Postcode = "sw1a1aa"
        };

        [Fact]
        public void PafStandardFormatterLaysOutThePafLines()
        {
            // The county is left out, the number joins the thoroughfare, and the lower-case,
            // unspaced postcode comes out as SW1A 1AA.
            Assert.Equal(new[] { "ACME LTD", "ROSE HOUSE", "10 HIGH STREET", "LONDON", "SW1A 1AA" }, new PAFStandardFormatter().Format(Address()));
        }

        [Theory]
        [InlineData(AddressElementCase.CountryDefault, AddressElementCase.CountryDefault, "Acme Ltd|Rose House|10 High Street||LONDON|Greater London|SW1A 1AA")]
        [InlineData(AddressElementCase.Upper, AddressElementCase.Proper, "ACME LTD|ROSE HOUSE|10 HIGH STREET||London|GREATER LONDON|SW1A 1AA")]
        [InlineData(AddressElementCase.Lower, AddressElementCase.Lower, "acme ltd|rose house|10 high street||london|greater london|SW1A 1AA")]
        [InlineData(AddressElementCase.Invariant, AddressElementCase.CountryDefault, "ACME LTD|ROSE HOUSE|10 HIGH STREET||LONDON|GREATER LONDON|SW1A 1AA")]
        public void DefaultFormatterAppliesTheCasing(AddressElementCase casing, AddressElementCase townCasing, string expected)
        {
            // Casing covers most lines and TownCasing the locality; in every row the postcode
            // stays upper case and the empty fourth line keeps its place.
            var formatter = new DefaultFormatter { Casing = casing, TownCasing = townCasing };

            Assert.Equal(expected, string.Join("|", formatter.Format(Address())));
        }

        [Fact]
        public void DefaultFormatterMergesLinesToFitAndFixesTheBuildingLine()
        {
            var formatter = new DefaultFormatter { MaxLines = 4, FixBuilding = true, Casing = AddressElementCase.Invariant };

            // Here the organisation is folded into the thoroughfare line and FixBuilding puts the
            // number after the building name, leaving five entries.
            Assert.Equal(new[] { "ROSE HOUSE, 10", "ACME LTD, HIGH STREET", "LONDON", "GREATER LONDON", "SW1A 1AA" }, formatter.Format(Address()));
        }

        [Theory]
        [InlineData(false, "APARTMENT 3 5 MAIN STREET|DUBLIN|CO. DUBLIN|D02 AF30")]
        [InlineData(true, "APARTMENT 3 5|MAIN STREET|DUBLIN|CO. DUBLIN|D02 AF30")]
        public void EircodeFormatterKeepsTheSubBuildingWithTheNumber(bool fixBuilding, string expected)
        {
            var address = new PafAddress { SubBuildingName = "APARTMENT 3", BuildingNo = "5", Thorofare = "MAIN STREET", Locality = "DUBLIN", County = "DUBLIN", Postcode = "d02af30" };

            // Without FixBuilding the sub-building, number and street share one line; with it the
            // street moves to its own line.
            var lines = EircodeStandardFormatter.FormatAddressLines(address, fixBuilding).Values;

            Assert.Equal(expected, string.Join("|", lines));
        }

        [Fact]
        public void CommonPartOfSeveralRawAddressesDescribesItselfByOutcode()
        {
            var first = new RawPafAddress(true) { BuildingNumber = 10, ThoroughfareName = "HIGH STREET", Locality = "LONDON", Postcode = "SW1A 1AA" };
            var second = new RawPafAddress(true) { BuildingNumber = 12, ThoroughfareName = "HIGH STREET", Locality = "LONDON", Postcode = "SW1A 1AA" };

            // Built from several addresses, it keeps only what they share, so the differing
            // building numbers drop out.
            IPartialAddress common = new RawPafAddress(new[] { first, second });

            // Only the outward half of the postcode is kept, with a trailing space.
            Assert.Equal("High Street, LONDON, SW1A ", common.Description);
        }

        [Theory]
        [InlineData("FLAT 2, 1ST FLOOR", "Flat 2, 1st Floor")]
        [InlineData("22ND AVENUE", "22nd Avenue")]
        [InlineData("MCDONALD HOUSE", "McDonald House")]
        public void ToProperCasesWordsOrdinalsAndNames(string input, string expected)
        {
            // Ordinal suffixes go to lower case, and a Mc prefix capitalises the letter after it.
            Assert.Equal(expected, input.ToProper(true, System.Globalization.CultureInfo.InvariantCulture));
        }

        [Theory]
        [InlineData("J R R Tolkien", "JRR Tolkien")]
        [InlineData("A B.C Ltd", "AB.C Ltd")]
        public void CombineInitialsJoinsSpacedCapitals(string input, string expected)
        {
            // A lone capital is joined to the initial that follows it, even when that initial
            // carries a dot.
            Assert.Equal(expected, input.CombineInitials());
        }

        [Theory]
        [InlineData("COOPER", "COUPER")]
        [InlineData("LOOOK", "LOOK")]
        public void PSoundexCollapsesVowelsAndRepeats(string a, string b)
        {
            // Only the keys are compared, so each pair must produce the same key.
            Assert.Equal(a.ToPSoundex(), b.ToPSoundex());
        }

        [Fact]
        public void NormalizeAbbreviatesAndRemovesJunk()
        {
            Assert.Equal("10 HIGH ST", Normalize.Abbreviate("10 High Street"));
            Assert.Equal("ACME", Normalize.NormalizeBusinessName("The Acme Company Ltd."));
            Assert.True(Normalize.IsBusinessName("ACME SERVICES"));
            // An empty input yields one empty result rather than an empty array.
            Assert.Equal(new[] { "" }, Normalize.AbbreviateWithPossibleWordCompletions("", NormalizeOptions.None));
        }

        [Theory]
        [InlineData(315904, 234671, "O 159 346")]
        [InlineData(100000, 600000, "")]
        public void IrishGridNamesThe100KmSquare(double easting, double northing, string expected)
        {
            // Precision 6 gives three truncated digits per axis: 315904 leaves 15904 inside its
            // 100 km square, giving 159, and 234671 leaves 34671, giving 346 rather than a rounded
            // 347.
            Assert.Equal(expected, IrishGrid.Instance.ToGridReference(new Point(easting, northing, CoordinateSystems.Osni1952), 6));
        }

        [Fact]
        public void PointsTransformBetweenCoordinateSystems()
        {
            var london = new Point(-0.1276, 51.5072, CoordinateSystems.Wgs1984).TransformTo(CoordinateSystems.Osgb1936);

            Assert.InRange(london.X, 529900, 530200);
            Assert.InRange(london.Y, 180300, 180600);
            Assert.Equal("TQ300803", NationalGrid.Instance.ToGridReference(london, 6));
            // The second point lies 0.01 degrees further north, about 1.11 km, and is given in WGS
            // 1984 while london is in OSGB 1936.
            Assert.InRange(london.MetresFrom(new Point(-0.1276, 51.5172, CoordinateSystems.Wgs1984)), 1100, 1125);
        }
    }
}
