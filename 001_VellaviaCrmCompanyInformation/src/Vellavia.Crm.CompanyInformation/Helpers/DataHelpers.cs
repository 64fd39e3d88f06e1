/*
 * Keeps one list of vellavia_company column names so every reader works from the same set.
 * Readonly fixes only the array reference, so writing into an element changes the list for every
 * later reader in the process.
 */
namespace Vellavia.Crm.CompanyInformation.Helpers
{
    /// <summary>
    /// It has no instance members: the array is built once, when the class is first used, and that
    /// same instance is handed to every caller.
    /// </summary>
    public static class DataHelpers
    {
        /// <summary>
        /// The vellavia_company columns that are copied to linked records: the full details the mappings read, the
        /// currency of its money values and the fields GetCompanyInformationPlugin fills from the report.
        /// </summary>
        public static readonly string[] CompanyFields =
        {
            "vellavia_fulldetails",
            "transactioncurrencyid",
            "vellavia_companynumber",
            "vellavia_country",
            "vellavia_name",
            "vellavia_accountsfilingdate",
            "vellavia_accountstype",
            "vellavia_address1_line1",
            "vellavia_address1_line2",
            "vellavia_address1_line3",
            "vellavia_address1_city",
            "vellavia_address1_stateorprovince",
            "vellavia_address1_postalcode",
            "vellavia_address1_country",
            "vellavia_annualreturndate",
            "vellavia_companystatus",
            "vellavia_companytype",
            "vellavia_incorporationdate",
            "vellavia_latestaccountsdate",
            "vellavia_siccode",
            "vellavia_sicdescription",
            "vellavia_telephone1",
            "vellavia_website",
            "vellavia_ccjsummaryenddate",
            "vellavia_ccjsummarystartdate",
            "vellavia_numberofccjs",
            "vellavia_numberofwrits",
            "vellavia_totalccjvalue",
            "vellavia_outstandingmortgages",
            "vellavia_satisfiedmortgages",
            "vellavia_sharecapital",
            "vellavia_latestcreditlimit",
            "vellavia_latestcreditrating",
            "vellavia_estimatedemployees",
            "vellavia_estimatedturnover",
        };
    }
}
