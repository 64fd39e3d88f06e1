using Vellavia.Address.Core;
using Vellavia.Address.Core.Formatting;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Query
{
    public class InternationalAddressFormatterTests
    {
        // The country formats are read from GRCAddressFormats.txt by DelimitedReader: tab separated, no header row (GB is the first line).
        [Theory]
        [InlineData("GB", "Acme|10 Rue De La Paix|PARIS|Ile De France|75002|")]
        [InlineData("DE", "Acme|Rue De La Paix 10|75002 PARIS|Ile De France|")]
        public void FormatsAnAddressInTheCountrysLayout(string country, string expected)
        {
            // The input is all upper case. The expected lines come out in proper case, except the
            // town, which stays upper case.
            var address = new PafAddress { Organisation = "ACME", BuildingNo = "10", Thorofare = "RUE DE LA PAIX", Locality = "PARIS", County = "ILE DE FRANCE", Postcode = "75002" };

            // Lines are joined with '|'. Both layouts end with an empty line, so the trailing '|'
            // is part of the expected text.
            Assert.Equal(expected, string.Join("|", new InternationalAddressFormatter { Country = country }.Format(address)));
        }
    }
}
