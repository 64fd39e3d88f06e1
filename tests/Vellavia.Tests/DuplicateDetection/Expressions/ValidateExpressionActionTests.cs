/*
 * Runs the expression validation action on one contact entity described by metadata, checking each
 * expression against that entity's fields and the expected result type. Success and all three
 * kinds of failure (type mismatch, syntax, unknown field) come back in the "Error" output as text,
 * not as a failure of the run.
 */
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Expressions
{
    [Collection("Expressions")]
    public class ValidateExpressionActionTests
    {
        /// <summary>
        /// EXPRESSION is a placeholder for a JSON string, filled in by each case.
        /// </summary>
        const string Job = """
            { "plugin": "Vellavia.DuplicateDetectionPlus.ValidateExpressionAction", "message": "vellavia_ValidateExpression",
              "inputs": { "TargetName": "contact", "Expression": EXPRESSION, "ExpectedType": "System.String" },
              "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "primaryName": "fullname",
                "attributes": { "contactid": "Uniqueidentifier", "firstname": "String", "lastname": "String",
                  "numberofchildren": "Integer", "creditlimit": "Money", "donotemail": "Boolean" } } ] }
            """;

        [Theory]
        [InlineData("CASE WHEN numberofchildren > 2 THEN lastname || ' family' ELSE Trim(firstname) END", "")]
        [InlineData("creditlimit * 2", "Expression returns value of type Decimal, expected value of type String")]
        [InlineData("firstname ||", "Unexpected token '<EOF>'")]
        [InlineData("middlename", "Field 'middlename' is not defined")]
        public void ValidatesAnExpressionAgainstTheEntitysFields(string expression, string error)
        {
            // JsonConvert.ToString quotes and escapes the expression so its single quotes and
            // symbols make a valid JSON string.
            var result = Scenario.Run(Job.Replace("EXPRESSION", Newtonsoft.Json.JsonConvert.ToString(expression)));

            Assert.Null(result.Error);
            // An empty string means the expression is valid. creditlimit is Money, so creditlimit
            // * 2 is a Decimal and fails the expected String type.
            Assert.Equal(error, result.Outputs["Error"]);
        }
    }
}
