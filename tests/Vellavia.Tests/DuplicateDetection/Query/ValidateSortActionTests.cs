/*
 * Runs the sort-validation plug-in through the scenario host against a contact with typed
 * attributes, and checks the Error output for each sort list.
 */
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Query
{
    /// <summary>
    /// Joins the xUnit collection named Expressions, so this class never runs in parallel with
    /// other classes in it.
    /// </summary>
    [Collection("Expressions")]
    public class ValidateSortActionTests
    {
        const string Job = """
            { "plugin": "Vellavia.DuplicateDetectionPlus.ValidateSortAction", "message": "vellavia_ValidateSort",
              "inputs": { "TargetName": "contact", "Sort": SORT },
              "metadata": [ { "logicalName": "contact", "primaryId": "contactid", "primaryName": "fullname",
                "attributes": { "contactid": "Uniqueidentifier", "firstname": "String", "lastname": "String",
                  "createdon": "DateTime", "numberofchildren": "Integer", "parentcustomerid": "Lookup" } } ] }
            """;

        [Theory]
        [InlineData("lastname DESC, createdon, numberofchildren * 2 asc", "")]
        [InlineData("middlename", "Field 'middlename' is not defined")]
        [InlineData("parentcustomerid", "Expression returns value of type EntityReference, expected value of type IComparable")]
        [InlineData("lastname DESC,", "The parse operation was cancelled.")]
        public void ValidatesASortListAgainstTheEntitysFields(string sort, string error)
        {
            // JsonConvert.ToString quotes and escapes the sort text, so it replaces SORT as a
            // valid JSON string.
            var result = Scenario.Run(Job.Replace("SORT", Newtonsoft.Json.JsonConvert.ToString(sort)));

            // A rejected sort still runs without a host error; the problem comes back in the Error
            // output, which is empty when the list is valid.
            Assert.Null(result.Error);
            Assert.Equal(error, result.Outputs["Error"]);
        }
    }
}
