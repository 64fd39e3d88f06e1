/*
 * Loads every name/value row of the company information configuration entity once, at
 * construction, and answers all later reads from that in-memory list. Credentials are derived
 * values: a stored API key takes precedence and yields the username "apikey-" plus the key and an
 * empty password; otherwise the stored username and password are returned. Each boolean flag is
 * true only when its stored value is exactly "1". SetSetting writes through to the organization
 * service and keeps the cached list in step, so reads after a write see the new value.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.Crm.CompanyInformation
{
    public class BusinessInsightsConfiguration
    {
        IOrganizationService Org { get; set; }
        List<Entity> Configurations { get; set; }

        public BusinessInsightsConfiguration(IOrganizationService org)
        {
            Org = org;
            var query = new QueryExpression("vellavia_companyinformationconfiguration")
            {
                ColumnSet = new ColumnSet("vellavia_name", "vellavia_value"),
            };
            // Snapshot of all configuration rows; rows changed elsewhere after construction are
            // not reflected, because every getter reads this list rather than querying again.
            Configurations = org.RetrieveMultiple(query).Entities.ToList();
        }

        public string ServerAjaxAPIKey
        {
            get { return GetConfigSettings("ServerAjaxAPIKey"); }
        }

        public string Username
        {
            get
            {
                // An API key wins over any username: with key "abc" this returns "apikey-abc", and
                // Password returns "" even if a password row exists.
                if (!string.IsNullOrEmpty(GetConfigSettings("ServerAjaxAPIKey")))
                {
                    return "apikey-" + GetConfigSettings("ServerAjaxAPIKey");
                }
                if (!string.IsNullOrEmpty(GetConfigSettings("Username")))
                {
                    // A username without a password is treated as incomplete configuration and
                    // throws; with neither key nor username the result is null.
                    if (string.IsNullOrEmpty(GetConfigSettings("Password")))
                    {
                        throw new InvalidPluginExecutionException("Missing configuration, please configure the solution first.");
                    }
                    return GetConfigSettings("Username");
                }
                return null;
            }
        }

        public string Password
        {
            get
            {
                if (!string.IsNullOrEmpty(GetConfigSettings("ServerAjaxAPIKey")))
                {
                    // Empty string rather than null, so key-based credentials still have a
                    // non-null password value.
                    return "";
                }
                if (!string.IsNullOrEmpty(GetConfigSettings("Password")))
                {
                    return GetConfigSettings("Password");
                }
                return null;
            }
        }

        public bool AddDirectors
        {
            // Only the exact text "1" enables a flag; a missing row, a null value, "true" or "Yes"
            // all read as false. The same rule applies to every flag below.
            get { return GetConfigSettings("AddDirectors") == "1"; }
        }

        public bool ExcludeCCJ
        {
            get { return GetConfigSettings("ExcludeCCJ") == "1"; }
        }

        public bool ExcludeCreditLimits
        {
            get { return GetConfigSettings("ExcludeCreditLimits") == "1"; }
        }

        public bool ExcludeCreditRatings
        {
            get { return GetConfigSettings("ExcludeCreditRatings") == "1"; }
        }

        public bool ExcludeDirectors
        {
            get { return GetConfigSettings("ExcludeDirectors") == "1"; }
        }

        public bool ExcludeEstimated
        {
            get { return GetConfigSettings("ExcludeEstimated") == "1"; }
        }

        public bool ExcludeFinancials
        {
            get { return GetConfigSettings("ExcludeFinancials") == "1"; }
        }

        public bool ExcludeGroupStructure
        {
            get { return GetConfigSettings("ExcludeGroupStructure") == "1"; }
        }

        public bool ExcludeImageReports
        {
            get { return GetConfigSettings("ExcludeImageReports") == "1"; }
        }

        public bool ExcludeMortgageFull
        {
            get { return GetConfigSettings("ExcludeMortgageFull") == "1"; }
        }

        public bool ExcludeMortgageSummary
        {
            get { return GetConfigSettings("ExcludeMortgageSummary") == "1"; }
        }

        public bool ExcludePreviousNames
        {
            get { return GetConfigSettings("ExcludePreviousNames") == "1"; }
        }

        public bool ExcludeRecordOfPayments
        {
            get { return GetConfigSettings("ExcludeRecordOfPayments") == "1"; }
        }

        public bool ExcludeShareholders
        {
            get { return GetConfigSettings("ExcludeShareholders") == "1"; }
        }

        public bool ExcludeStatusHistory
        {
            get { return GetConfigSettings("ExcludeStatusHistory") == "1"; }
        }

        public bool ExcludeTradingAddresses
        {
            get { return GetConfigSettings("ExcludeTradingAddresses") == "1"; }
        }

        string GetConfigSettings(string name)
        {
            // SingleOrDefault throws InvalidOperationException if two rows share the same name; a
            // missing row, or a row with no value, gives null.
            var e = Configurations.SingleOrDefault(c => c.GetAttributeValue<string>("vellavia_name") == name);

            if (e != null)
            {
                return e.GetAttributeValue<string>("vellavia_value");
            }
            return null;
        }

        internal void SetSetting(string name, string value)
        {
            var e = Configurations.SingleOrDefault(c => c.GetAttributeValue<string>("vellavia_name") == name);
            // No row with this name yet, so one is created and added to the cache so later reads
            // and writes in this instance find it.
            if(e == null)
            {
                e = new Entity("vellavia_companyinformationconfiguration")
                {
                    ["vellavia_name"] = name,
                    ["vellavia_value"] = value,
                };
                // The Id returned by Create is kept so a later SetSetting for the same name can
                // Update this cached entity.
                e.Id = Org.Create(e);
                Configurations.Add(e);
                return;
            }

            // The cached entity is changed in place, so GetConfigSettings sees the new value at
            // once, then the change is saved.
            e["vellavia_value"] = value;
            Org.Update(e);
        }
    }
}
