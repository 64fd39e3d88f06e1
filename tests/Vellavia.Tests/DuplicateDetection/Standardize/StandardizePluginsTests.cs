/*
 * Runs the phone and company-name standardising plug-ins through the scenario host. Each gets one
 * configuration record that names the entity, the source attribute and the attribute that receives
 * the standardised value, and the tests check what the plug-in writes onto the target at the
 * pre-operation stage.
 */
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Standardize
{
    public class StandardizePluginsTests
    {
        /// <summary>
        /// MESSAGE and NUMBER are replaced as plain text, so a number must not contain characters
        /// that break the JSON string.
        /// </summary>
        const string PhoneScenario = """
            { "plugin": "Vellavia.DuplicateDetectionPlus.StandardizePhoneNumbersPlugin", "message": "MESSAGE", "stage": 20,
              "records": [ { "logicalName": "vellavia_phonenumberfield", "attributes": {
                "vellavia_entityname": "contact", "vellavia_attributename": "telephone1", "vellavia_standardizedattributename": "vellavia_telephone1std",
                "vellavia_defaultcountrycode": 44, "vellavia_currentcountryformattype": { "option": 2 }, "vellavia_defaultformattype": { "option": 3 },
                "vellavia_formatpunctuation": true, "statecode": { "option": 0 }, "statuscode": { "option": 1 } } } ],
              "inputs": { "Target": { "logicalName": "contact", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "telephone1": "NUMBER" } } } }
            """;

        /// <summary>
        /// A number in the default country is rewritten in national form and another country's
        /// keeps its international form; the standardised value is the international digits, and a
        /// number that does not parse is left as given in both attributes.
        /// </summary>
        [Theory]
        [InlineData("Create", "01234 567890", "01234 567890", "+441234567890")]
        [InlineData("Update", "+44 (0)20 7946 0018", "020 7946 0018", "+442079460018")]
        [InlineData("Create", "+33 1 23 45 67 89", "+33 1 23 45 67 89", "+33123456789")]
        [InlineData("Update", "12345", "12345", "12345")]
        public void StandardizePhoneNumbersWritesTheFormattedAndStandardisedNumber(string message, string number, string formatted, string standardized)
        {
            var result = Scenario.Run(PhoneScenario.Replace("MESSAGE", message).Replace("NUMBER", number));

            Assert.Null(result.Error);
            var target = (Entity)result.Target;
            Assert.Equal(formatted, target["telephone1"]);
            Assert.Equal(standardized, target["vellavia_telephone1std"]);
        }

        [Theory]
        [InlineData("The Acme Trading Company Limited")]
        [InlineData("ACME TRADING CO LTD")]
        public void StandardizeCompanyNamesWritesTheParsedBusinessName(string name)
        {
            // Both spellings parse to the same business name, and that name, not the full text, is
            // written to vellavia_namestd.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.DuplicateDetectionPlus.StandardizeCompanyNamesPlugin", "message": "Create", "stage": 20,
                  "records": [ { "logicalName": "vellavia_companynamefield", "attributes": {
                    "vellavia_entityname": "account", "vellavia_attributename": "name", "vellavia_standardizedattributename": "vellavia_namestd",
                    "vellavia_parseoptions": "Default", "vellavia_matchoptions": "ScoreAllowBlankLegalTerminator, ScoreAllowLevenshtein", "vellavia_ignorespaces": false,
                    "statuscode": { "option": 1 } } } ],
                  "inputs": { "Target": { "logicalName": "account", "attributes": { "name": "NAME" } } } }
                """.Replace("NAME", name));

            Assert.Null(result.Error);
            Assert.Equal("ACME", ((Entity)result.Target)["vellavia_namestd"]);
        }
    }
}
