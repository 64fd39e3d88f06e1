/*
 * Fills in a company record from an external business-information web service on Create and
 * Update, in two passes. The pre-operation pass works out the company number and country and
 * checks that the country is allowed and its currency exists. It then calls the service, copies
 * summary values onto the target and stores the whole report as XML in vellavia_fulldetails,
 * shrinking the report if it is too large. The post-operation pass (stage 40) reads that XML back
 * and creates, updates or deletes the child records: image reports, directors, mortgages,
 * shareholders, addresses, financials, credit limits and ratings, previous names, payments and
 * status history. It then writes latest-record lookups back to the company. On Update the
 * pre-operation pass also copies mapped values to linked records named in a configuration table.
 */
using Vellavia.Crm.CompanyInformation.BusinessInformationWS;
using Vellavia.Crm.CompanyInformation.Helpers;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace Vellavia.Crm.CompanyInformation
{
    using CompanyInformation = Vellavia.Crm.CompanyInformation.LeadCaptureWS.CompanyInformation;

    /// <summary>
    /// Keeps no fields, so nothing is shared between the two stages through the instance. The only
    /// thing the post-operation pass receives from the pre-operation pass is what was written onto
    /// the target entity, most importantly vellavia_fulldetails.
    /// </summary>
    public class GetCompanyInformationPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var tracingService = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
            // The organization service is created for context.UserId, so every retrieve, create,
            // update and delete in this class runs with the permissions of the user who sent the
            // message, not a system account.
            var service = ((IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory))).CreateOrganizationService(context.UserId);

            // Every failure below is written to the trace log before it leaves the plugin. Plugin
            // exceptions are rethrown as they are. Any other exception is wrapped into an
            // InvalidPluginExecutionException whose message is the full exception text.
            try
            {
                if (context.MessageName == "Create" || context.MessageName == "Update")
                {
                    // Messages other than Create and Update, and targets that are not entities,
                    // fall through without doing anything and without raising an error.
                    if (context.InputParameters.Contains("Target") && context.InputParameters["Target"] is Entity)
                    {
                        // Reads the service user name and password and the per-section exclusion
                        // switches used further down. The child-record methods build their own
                        // instance instead of receiving this one.
                        var config = new BusinessInsightsConfiguration(service);

                        var target = (Entity)context.InputParameters["Target"];

                        // Any stage other than 40 takes the enrichment path below. That path edits
                        // the target entity in place, so the added attributes are saved with the
                        // record itself.
                        if (context.Stage == 40)
                        {
                            // post-operation: the record exists, add the child records from what the pre-operation stage fetched
                            AddChildRecords(context, service, target);
                            // Returning here stops the post-operation pass from calling the web
                            // service a second time or rebuilding the XML it depends on.
                            return;
                        }

                        // Either value can be null when the message does not carry that column,
                        // which is common for partial updates.
                        var companyNumber = target.GetAttributeValue<string>("vellavia_companynumber");
                        var country = target.GetAttributeValue<OptionSetValue>("vellavia_country");

                        if (context.MessageName == "Update")
                        {
                            // On Update, when either value is missing, both values are taken from
                            // the stored record. On Create no lookup is made, so whatever the
                            // target holds, including null, goes to the service.
                            if (companyNumber == null || country == null)
                            {
                                // partial updates don't have the full picture.
                                var original = service.Retrieve(target.LogicalName, target.Id,
                                    new ColumnSet("vellavia_companynumber", "vellavia_country"));

                                companyNumber = original.GetAttributeValue<string>("vellavia_companynumber");
                                country = original.GetAttributeValue<OptionSetValue>("vellavia_country");

                                // keep the values on the target
                                target["vellavia_companynumber"] = companyNumber;
                                target["vellavia_country"] = country;
                            }
                        }

                        // Defaults used when no country option is set on the record. A company
                        // with no country is treated as UK with GBP.
                        var countryCode = "UK";
                        var currencyCode = "GBP";

                        if (country != null)
                        {
                            // Maps the option-set value to the service's country code and an ISO
                            // currency code. For example, the ROI option gives countryCode "IE"
                            // and currencyCode "EUR". Any other value throws and stops the save.
                            switch (country.Value)
                            {
                                case 181820000: // UK
                                    countryCode = "UK";
                                    currencyCode = "GBP";
                                    break;
                                case 181820001: // ROI
                                    countryCode = "IE";
                                    currencyCode = "EUR";
                                    break;
                                default:
                                    throw new InvalidPluginExecutionException("Unexpected country");
                            }
                        }

                        // Only UK is allowed by default. The configuration lookup below can allow
                        // IE or forbid UK, but only if a configuration record exists for that
                        // country's column.
                        var isValidCountry = countryCode == "UK";

                        try
                        {
                            // The configuration column is named after the lower-cased code, so UK
                            // checks vellavia_uk and IE checks vellavia_ie. Only records where
                            // that column is not null are read. If any of them has true, the
                            // country is allowed. For example, IE with no such records keeps false
                            // and is rejected. UK with one record set to false becomes false and
                            // is rejected too.
                            var countryConfigField = "vellavia_" + countryCode.ToLower();

                            var countryConfigQuery = new QueryExpression("vellavia_companyinformationcountry");
                            countryConfigQuery.ColumnSet = new ColumnSet(countryConfigField);
                            countryConfigQuery.Criteria.AddCondition(countryConfigField, ConditionOperator.NotNull);

                            var countryConfig = service.RetrieveMultiple(countryConfigQuery);
                            if (countryConfig.Entities.Count > 0)
                            {
                                isValidCountry = countryConfig.Entities.Any(configRecord => configRecord.GetAttributeValue<bool>(countryConfigField));
                            }
                        }
                        catch
                        {
                            // eat errors while fetching counry info - if these aren't setup don't give exceptions
                        }

                        // This throw is outside the try above, so a refusal is never swallowed
                        // even though lookup errors are.
                        if (!isValidCountry)
                        {
                            throw new InvalidPluginExecutionException("You are not allowed access to company data for this country");
                        }

                        // Finds the currency record whose ISO code matches, such as GBP or EUR.
                        // The first match is later set as the record's currency.
                        var currencyQuery = new QueryByAttribute("transactioncurrency");
                        currencyQuery.AddAttributeValue("isocurrencycode", currencyCode);
                        var currencies = service.RetrieveMultiple(currencyQuery);
                        if (currencies.Entities.Count == 0)
                        {
                            throw new InvalidPluginExecutionException("Missing required currency '" + currencyCode + "'");
                        }

                        // Sends the service credentials and the company number, plus named
                        // options. Country carries the code resolved above, so a UK company is
                        // sent as "UK" and an ROI company as "IE".
                        var client = new BusinessInformation();
                        var financialOutput = client.GetBusinessFinancials(config.Username, config.Password, companyNumber, new Option[] {
                new Option { Name = "MaxLines", Value = "5" },
                new Option { Name = "FixTownCounty", Value = "True" },
                new Option { Name = "Country", Value = countryCode },
                new Option { Name = "ApplicationName", Value = "MSCRM Plugin" }
            });

                        // A failed status becomes an ApplicationException. The outer catch traces
                        // it and turns it into an InvalidPluginExecutionException carrying the
                        // service's error message inside the exception text.
                        if (!financialOutput.Status.Success)
                        {
                            throw new ApplicationException(financialOutput.Status.ErrorMessage);
                        }

                        // The currency is set only after the service call has succeeded, so a
                        // failed refresh leaves the record's currency untouched.
                        target.Attributes["transactioncurrencyid"] = currencies.Entities[0].ToEntityReference();

                        var report = financialOutput.Report;
                        // Text values go through MaxLength so that none is longer than 100
                        // characters. Dates go through SafeDateTime, which moves anything before
                        // 1900-01-01 up to that date.
                        if (report.BaseInformation != null)
                        {
                            target.Attributes["vellavia_name"] = MaxLength(report.BaseInformation.Name, 100);
                            target.Attributes["vellavia_accountsfilingdate"] = SafeDateTime(report.BaseInformation.AccountsFilingDate);
                            target.Attributes["vellavia_accountstype"] = MaxLength(report.BaseInformation.AccountsType, 100);
                            if (report.BaseInformation.Address != null && report.BaseInformation.Address.Address != null && report.BaseInformation.Address.Address.Lines.Length == 6)
                            {
                                target.Attributes["vellavia_address1_line1"] = MaxLength(report.BaseInformation.Address.Address.Lines[0], 100);
                                target.Attributes["vellavia_address1_line2"] = MaxLength(report.BaseInformation.Address.Address.Lines[1], 100);
                                target.Attributes["vellavia_address1_line3"] = MaxLength(report.BaseInformation.Address.Address.Lines[2], 100);
                                target.Attributes["vellavia_address1_city"] = MaxLength(report.BaseInformation.Address.Address.Lines[3], 100);
                                target.Attributes["vellavia_address1_stateorprovince"] = MaxLength(report.BaseInformation.Address.Address.Lines[4], 100);
                                target.Attributes["vellavia_address1_postalcode"] = MaxLength(report.BaseInformation.Address.Address.Lines[5], 100);
                            }
                            // Set from the resolved country code, not from the service data, and
                            // set even when the address lines above were not copied.
                            switch (countryCode)
                            {
                                case "UK":
                                    target.Attributes["vellavia_address1_country"] = "United Kingdom";
                                    break;
                                case "IE":
                                    target.Attributes["vellavia_address1_country"] = "Ireland";
                                    break;
                            }
                            target.Attributes["vellavia_annualreturndate"] = SafeDateTime(report.BaseInformation.AnnualReturnDate);
                            target.Attributes["vellavia_companystatus"] = MaxLength(report.BaseInformation.CompanyStatus, 100);
                            target.Attributes["vellavia_companytype"] = MaxLength(report.BaseInformation.CompanyType, 100);
                            target.Attributes["vellavia_incorporationdate"] = SafeDateTime(report.BaseInformation.IncorporationDate);
                            target.Attributes["vellavia_latestaccountsdate"] = SafeDateTime(report.BaseInformation.LatestAccountsDate);
                            target.Attributes["vellavia_siccode"] = MaxLength(report.BaseInformation.SicCode, 100);
                            target.Attributes["vellavia_sicdescription"] = MaxLength(report.BaseInformation.SicDescription, 100);
                            target.Attributes["vellavia_telephone1"] = MaxLength(report.BaseInformation.Telephone, 100);
                            target.Attributes["vellavia_website"] = MaxLength(report.BaseInformation.Website, 100);
                        }
                        // Each report section is applied only when the service returned it and the
                        // configuration does not exclude it. Counts are clamped to be at least 0,
                        // so a count of -1 is stored as 0. The CCJ total is clamped to between 0
                        // and 1,000,000,000.
                        if (report.CcjSummary != null && !config.ExcludeCCJ)
                        {
                            target.Attributes["vellavia_ccjsummaryenddate"] = SafeDateTime(report.CcjSummary.ToDate);
                            target.Attributes["vellavia_ccjsummarystartdate"] = SafeDateTime(report.CcjSummary.FromDate);
                            target.Attributes["vellavia_numberofccjs"] = EnsureRange(report.CcjSummary.Number, 0, int.MaxValue);
                            target.Attributes["vellavia_numberofwrits"] = EnsureRange(report.CcjSummary.NumberOfWrits, 0, int.MaxValue);
                            target.Attributes["vellavia_totalccjvalue"] = new Money(EnsureRange(report.CcjSummary.Value, 0m, 1000000000));
                        }

                        if (report.MortgageSummary != null && !config.ExcludeMortgageSummary)
                        {
                            target.Attributes["vellavia_outstandingmortgages"] = EnsureRange(report.MortgageSummary.Outstanding, 0, int.MaxValue);
                            target.Attributes["vellavia_satisfiedmortgages"] = EnsureRange(report.MortgageSummary.Satisfied, 0, int.MaxValue);
                        }
                        if (report.ShareholderSummary != null && !config.ExcludeShareholders)
                        {
                            // Share capital may be negative, so it is clamped to between
                            // -1,000,000,000 and 1,000,000,000 rather than to a lower limit of
                            // zero.
                            target.Attributes["vellavia_sharecapital"] = new Money(EnsureRange(report.ShareholderSummary.ShareCapital, -1000000000, 1000000000));
                        }
                        // Takes the first element of the array as it arrives from the service. No
                        // sorting by date is done at this point.
                        if (report.Limits != null && report.Limits.Length > 0 && !config.ExcludeCreditLimits)
                        {
                            target.Attributes["vellavia_latestcreditlimit"] = GetMoneyValue(report.Limits[0].MonthlyLimit);
                        }
                        if (report.Ratings != null && report.Ratings.Length > 0 && !config.ExcludeCreditRatings)
                        {
                            target.Attributes["vellavia_latestcreditrating"] = report.Ratings[0].Score;
                        }
                        // The group structure is stored as JSON, unlike the full report, which is
                        // stored as XML further down.
                        if (report.GroupStructure != null && !config.ExcludeGroupStructure)
                        {
                            var groupStructureJson = JsonHelpers.SerializeJson(report.GroupStructure);
                            target.Attributes["vellavia_groupstructuredetails"] = groupStructureJson;
                        }
                        if (report.EstimatedInformation != null && !config.ExcludeEstimated)
                        {
                            // Each estimate is written only when present, so a missing estimate
                            // leaves the stored value unchanged instead of clearing it.
                            if (report.EstimatedInformation.Employees != null)
                            {
                                target.Attributes["vellavia_estimatedemployees"] = report.EstimatedInformation.Employees;
                            }
                            if (report.EstimatedInformation.Turnover != null)
                            {
                                // Turnover is converted to decimal and clamped to between
                                // -1,000,000,000 and 1,000,000,000 before it is wrapped as Money.
                                target.Attributes["vellavia_estimatedturnover"] = new Money(EnsureRange(Convert.ToDecimal(report.EstimatedInformation.Turnover), -1000000000, 1000000000));
                            }
                        }

                        // Cleared after every successful fetch, so a refresh request set on the
                        // record is used up by this run.
                        target.Attributes["vellavia_refreshnow"] = false;

                        // Returns null and sets truncateDetails when the XML is too long to store.
                        var fullDetails = SerializeToXml(financialOutput, out var truncateDetails);

                        if (truncateDetails)
                        {
                            // make details smaller - rest of data is captured in seperate fields
                            var detailModifications = new Action<BusinessFinancialsOutput>[]
                            {
                                ReduceShareholderCount,
                                r => { r.Report.Shareholders = null; },
                                r => { r.Report.StatusHistory = null; },
                                r => { r.Report.Mortgages = null; },
                                r => { r.Report.Ratings = new[] { r.Report.Ratings.OrderByDescending(ra => ra.Date).FirstOrDefault() }; },
                                r => { r.Report.Limits = new[] { r.Report.Limits.OrderByDescending(li => li.Date).FirstOrDefault() }; },
                            };

                            // The steps run in order and are cumulative, because each one changes
                            // financialOutput.Report itself. After each step the report is
                            // serialized again, and the loop stops at the first result that fits.
                            // For example, if the XML fits once status history is removed, then
                            // shareholders are already gone, and mortgages, ratings and limits are
                            // kept in full. Whatever is removed here is also missing from the XML
                            // that the post-operation pass uses to create child records.
                            foreach (var reduceData in detailModifications)
                            {
                                reduceData(financialOutput);
                                fullDetails = SerializeToXml(financialOutput, out truncateDetails);

                                if (!truncateDetails)
                                {
                                    break;
                                }
                            }
                        }

                        // Still too long after all six steps means the save is refused. Nothing
                        // from this refresh is stored.
                        if (truncateDetails)
                        {
                            throw new InvalidPluginExecutionException("Details too long to store");
                        }

                        // This XML is the only input the post-operation pass uses to build child
                        // records.
                        target.Attributes["vellavia_fulldetails"] = fullDetails;

                        // Only Update pushes values to linked records, and it does so before the
                        // save. The values are read from the target entity, which holds only the
                        // columns sent in the message plus those set above. Mapped company fields
                        // outside that set come back null and are not copied.
                        if (context.MessageName == "Update")
                        {
                            CopyToParentRecords(service, target);
                        }
                    }
                }
            }
            catch (InvalidPluginExecutionException ex)
            {
                // make sure exception is logged
                tracingService.Trace(ex.ToString());
                // A bare throw keeps the original exception and its stack trace for the platform.
                throw;
            }
            catch (Exception ex)
            {
                // make sure exception is logged
                tracingService.Trace(ex.ToString());
                // Wrapping with OperationStatus.Failed turns any other exception into a failure
                // the platform reports, with the full exception text as its message.
                throw new InvalidPluginExecutionException(OperationStatus.Failed, ex.ToString());
            }
        }

        /// <summary>
        /// First reduction step. It keeps the first 10 shareholders in their existing order and
        /// leaves a null list as it is.
        /// </summary>
        private void ReduceShareholderCount(BusinessFinancialsOutput financialOutput)
        {
            if (financialOutput.Report.Shareholders != null)
            {
                financialOutput.Report.Shareholders = financialOutput.Report.Shareholders.Take(10).ToArray();
            }
        }

        private static string SerializeToXml(BusinessFinancialsOutput result, out bool truncateDetails)
        {
            // Serializes only the report, typed as the LeadCaptureWS CompanyInformation class
            // aliased at the top, so the service status is not stored. AddChildRecords
            // deserializes with the same type, and the two must stay in line.
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(CompanyInformation));

            using (var writer = new System.IO.StringWriter())
            {
                serializer.Serialize(writer, result.Report);

                var output = writer.ToString();

                // The limit is a count of characters in the XML string. For example, an output of
                // 1,048,577 characters is rejected, while 1,048,576 is accepted.
                if (output.Length > 1048576) // field size limit
                {
                    truncateDetails = true;
                    return null;
                }

                truncateDetails = false;
                return output;
            }
        }

        /// <summary>
        /// Runs in the post-operation stage. It rebuilds the report from the XML stored by the
        /// pre-operation pass and brings every child table into line with it. Lookups to the newest
        /// child rows are gathered into one separate update of the company.
        /// </summary>
        internal static void AddChildRecords(IPluginExecutionContext context, IOrganizationService org, Entity target)
        {
            // The target's Id is set from the context so that every query and reference below uses
            // the id of the saved record, which on Create is only known after the save.
            target.Id = context.PrimaryEntityId;
            var report = (CompanyInformation)new System.Xml.Serialization.XmlSerializer(typeof(CompanyInformation)).Deserialize(new System.IO.StringReader(target.GetAttributeValue<string>("vellavia_fulldetails")));
            var currency = target.GetAttributeValue<EntityReference>("transactioncurrencyid");
            // A new entity holding only the id, so the final update sends just the lookup columns
            // the Add methods put into it and does not re-save the whole target.
            var updated = new Entity(target.LogicalName) { Id = target.Id };

            // Image reports come from a separate service call. The other child sets come from the
            // stored report. Financials, credit limits, credit ratings and previous names may also
            // add lookups to the updated entity.
            AddImageReports(context, org, target);
            AddDirectors(context, org, target, report);
            AddMortgages(context, org, target, report);
            AddShareholders(context, org, target, report);
            AddTradingAddresses(context, org, target, report);
            AddFinancials(org, target, updated, report, currency);
            AddCreditLimits(org, target, updated, report, currency);
            AddCreditRatings(org, target, updated, report);
            AddPreviousNames(org, target, updated, report);
            AddRecordOfPayments(org, target, report, currency);
            AddStatusHistory(org, target, report);

            // The update is skipped when no Add method found a newer latest record, which avoids
            // an empty update of the company.
            if (updated.Attributes.Count > 0)
            {
                org.Update(updated);
            }
        }

        /// <summary>
        /// Adds one image-report record for each report identifier the company does not already
        /// have. It never updates or deletes existing image reports.
        /// </summary>
        internal static void AddImageReports(IPluginExecutionContext context, IOrganizationService org, Entity target)
        {
            var result = GetImageReportList(context, org, target);
            if (result == null || !result.Status.Success)
            {
                // reports only supported in the GB, silently fail if there is an error
                return;
            }

            var allReportsQuery = new QueryByAttribute("vellavia_imagereport");
            allReportsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allReportsQuery.ColumnSet = new ColumnSet("vellavia_imagekey");
            // Existing image keys, read across all pages, with empty keys dropped and duplicates
            // collapsed, so a key already stored more than once does not make ToDictionary throw.
            var knownReports = RetrieveAll(org, allReportsQuery).Select(e => e.GetAttributeValue<string>("vellavia_imagekey")).Where(key => !string.IsNullOrEmpty(key)).Distinct().ToDictionary(e => e, e => e);

            foreach (var report in result.Reports)
            {
                // An identifier is skipped if it is null, already stored, or longer than 1,024
                // characters. Dictionary lookups are case-sensitive, so a key that differs only in
                // case counts as new.
                if (report.Identifier != null && !knownReports.ContainsKey(report.Identifier) && report.Identifier.Length <= 1024)
                {
                    var entity = new Entity("vellavia_imagereport");
                    entity.Attributes["vellavia_name"] = MaxLength(report.Description, 100);
                    entity.Attributes["vellavia_imagekey"] = report.Identifier;
                    entity.Attributes["vellavia_formtype"] = MaxLength(report.Name, 100);
                    entity.Attributes["vellavia_documentdate"] = report.Date;
                    entity.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    org.Create(entity);
                }
            }
        }

        /// <summary>
        /// Returns null when image reports are excluded in the configuration. AddImageReports
        /// treats that the same as a failed call.
        /// </summary>
        internal static ImageReportListOutput GetImageReportList(IPluginExecutionContext context, IOrganizationService org, Entity target)
        {
            var config = new BusinessInsightsConfiguration(org);

            if (config.ExcludeImageReports)
            {
                return null;
            }

            var companyNumber = target.GetAttributeValue<string>("vellavia_companynumber");

            // Unlike Execute, on Update this always reads the company number from the stored
            // record. A value on the target is never used in that case.
            if (context.MessageName == "Update")
            {
                // partial updates don't have the full picture.
                var original = org.Retrieve(target.LogicalName, target.Id,
                    new ColumnSet("vellavia_companynumber"));

                companyNumber = original.GetAttributeValue<string>("vellavia_companynumber");
            }

            var client = new BusinessInformation();
            // Unlike the financials call, no Country option is sent, so the service receives no
            // country code for this request.
            return client.GetAvailableImageReports(config.Username, config.Password, companyNumber, new Option[] {
                new Option { Name = "MaxLines", Value = "5" },
                new Option { Name = "FixTownCounty", Value = "True" },
                new Option { Name = "ApplicationName", Value = "MSCRM Plugin" }
            });
        }

        /// <summary>
        /// Overload for callers that only have an id. It loads the company with the
        /// DataHelpers.CompanyFields columns and passes it on.
        /// </summary>
        internal static void CopyToParentRecords(IOrganizationService org, Guid id)
        {
            var company = org.Retrieve("vellavia_company", id, new ColumnSet(DataHelpers.CompanyFields));
            CopyToParentRecords(org, company);
        }

        internal static void CopyToParentRecords(IOrganizationService org, Entity company)
        {
            var fullDetails = new XmlDocument();
            // Throws if the company has no vellavia_fulldetails, because LoadXml needs a
            // well-formed document.
            fullDetails.LoadXml(company.GetAttributeValue<string>("vellavia_fulldetails"));

            var settingsQuery = new QueryExpression("vellavia_companyinformationconfiguration");
            settingsQuery.ColumnSet = new ColumnSet("vellavia_name", "vellavia_value");
            settingsQuery.Criteria.AddCondition("vellavia_value", ConditionOperator.NotNull);
            // Setting names map to setting values. Rows with a null value are left out. Two rows
            // with the same name, or a row with no name, make ToDictionary throw.
            var settings = org.RetrieveMultiple(settingsQuery).Entities.ToDictionary(e => e.GetAttributeValue<string>("vellavia_name"), e => e.GetAttributeValue<string>("vellavia_value"));

            // A setting named like accountCompanyNameField marks account as an entity type to
            // update: the suffix is cut off and what remains is used as the entity name.
            var linkedRecordQueries = settings.Where(s => s.Key.EndsWith("CompanyNameField")).Select(s => s.Key.Substring(0, s.Key.Length - "CompanyNameField".Length)).Select(entityType => new QueryByAttribute(entityType));

            foreach (var query in linkedRecordQueries)
            {
                // Finds every record of that type whose vellavia_companyid points at this company.
                // Each one is filled by CopyToParentRecord and saved with its own update.
                query.AddAttributeValue("vellavia_companyid", company.Id);
                foreach (var entity in org.RetrieveMultiple(query).Entities)
                {
                    CopyToParentRecord(org, company, fullDetails, settings, entity);
                    org.Update(entity);
                }
            }
        }

        /// <summary>
        /// Copies company values into one linked record. Each setting whose name starts with the
        /// record's entity name gives a source field, taken from the rest of the name, and a
        /// destination column, taken from the setting's value.
        /// </summary>
        internal static void CopyToParentRecord(IOrganizationService org, Entity company, XmlDocument fullDetails, Dictionary<string, string> settings, Entity dest)
        {
            var requiresCurrency = false;
            // For example, a setting named accountvellavia_name with value name copies the
            // company's vellavia_name into the account's name. The accountCompanyNameField setting
            // also matches, and CompanyNameField is then looked up like any other field.
            foreach (var setting in settings.Where(s => s.Key.StartsWith(dest.LogicalName)))
            {
                var fieldName = setting.Key.Substring(dest.LogicalName.Length);
                var fieldDestinationName = setting.Value;

                // Null results are skipped, so a missing source value never clears a value already
                // on the destination record.
                var val = GetValue(company, fullDetails, org, fieldName);
                if (val != null)
                {
                    dest.Attributes[fieldDestinationName] = val;

                    if (!requiresCurrency && val is Money)
                    {
                        requiresCurrency = true;
                    }
                }
            }

            // Money columns need a currency on the destination. If any Money value was copied, the
            // company's currency is copied with it.
            if (requiresCurrency)
            {
                // currency is always the same as in the parent company record
                dest.Attributes["transactioncurrencyid"] = company["transactioncurrencyid"];
            }

            // Only account records go on to the director step below. Every other entity type stops
            // here.
            if (dest.LogicalName != "account")
            {
                return;
            }

            // if any directors are also contacts and link can be added, make sure the links are updated on the contact
            var directorsQuery = new QueryByAttribute("vellavia_director");
            // Each director of the company is updated with only the vellavia_createcontact value
            // just read, so the stored data stays the same. Saving it again lets any logic that
            // reacts to director updates run again for this company.
            directorsQuery.ColumnSet = new ColumnSet("vellavia_createcontact");
            directorsQuery.AddAttributeValue("vellavia_companyid", company.Id);
            foreach (var director in org.RetrieveMultiple(directorsQuery).Entities)
            {
                org.Update(director);
            }
        }

        /// <summary>
        /// Brings the stored directors and their directorships into line with the report. Records
        /// that match are updated, new ones are created, and stored ones that no longer appear are
        /// deleted.
        /// </summary>
        internal static void AddDirectors(IPluginExecutionContext context, IOrganizationService org, Entity target, CompanyInformation report)
        {
            if (report.Directors == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeDirectors)
            {
                return;
            }

            var allDirectorsQuery = new QueryByAttribute("vellavia_director");
            allDirectorsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allDirectorsQuery.ColumnSet = new ColumnSet("vellavia_fullname", "vellavia_birthdate");
            var knownDirectors = new Dictionary<string, Entity>();

            // A director's key is the full name, plus " - " and the birth date in yyyy-MM-dd when
            // one is stored. For example, Jane Smith born 5 March 1970 gives "Jane Smith -
            // 1970-03-05", and with no birth date the key is just "Jane Smith".
            foreach (var director in RetrieveAll(org, allDirectorsQuery))
            {
                var key = director.GetAttributeValue<string>("vellavia_fullname");
                if (director.Attributes.ContainsKey("vellavia_birthdate") && director.Attributes["vellavia_birthdate"] != null)
                {
                    key += " - " + director.GetAttributeValue<DateTime>("vellavia_birthdate").ToUniversalTime().ToString("yyyy-MM-dd");
                }

                Entity existingDirector;
                // When two stored directors share a key, the one seen first is deleted and the
                // later one is kept for matching.
                if (knownDirectors.TryGetValue(key, out existingDirector))
                {
                    // duplicates were created at some point, make sure these are removed
                    org.Delete(existingDirector.LogicalName, existingDirector.Id);
                }

                knownDirectors[key] = director;
            }

            foreach (var d in report.Directors)
            {
                // The report key is built the same way as the stored key. SafeDateTime moves birth
                // dates before 1900 to 1900-01-01, the same value it stores, so those keys still
                // match on the next run.
                var directorName = MaxLength(d.Name.Forename + " " + d.Name.Surname, 100);

                if (d.BirthDate != null)
                {
                    directorName += " - " + SafeDateTime(d.BirthDate).Value.ToUniversalTime().ToString("yyyy-MM-dd");
                }

                Entity director;
                // A matched director is removed from the dictionary. Whatever is left in it after
                // the loop is deleted as no longer reported.
                var exists = knownDirectors.TryGetValue(directorName, out director);
                if (exists)
                {
                    knownDirectors.Remove(directorName);
                }
                else
                {
                    director = new Entity("vellavia_director");
                }

                // The address may be missing at any level. AddressLine returns null for lines that
                // are not there, which clears those columns on an existing director.
                var directorLines = d.Address?.Address?.Lines;
                director.Attributes["vellavia_fullname"] = MaxLength(d.Name.Forename + " " + d.Name.Surname, 100);
                director.Attributes["vellavia_address1_street1"] = MaxLength(AddressLine(directorLines, 0), 100);
                director.Attributes["vellavia_address1_street2"] = MaxLength(AddressLine(directorLines, 1), 100);
                director.Attributes["vellavia_address1_street3"] = MaxLength(AddressLine(directorLines, 2), 100);
                director.Attributes["vellavia_address1_city"] = MaxLength(AddressLine(directorLines, 3), 100);
                director.Attributes["vellavia_address1_stateorprovince"] = MaxLength(AddressLine(directorLines, 4), 100);
                director.Attributes["vellavia_address1_postalcode"] = MaxLength(AddressLine(directorLines, 5), 100);
                director.Attributes["vellavia_birthdate"] = SafeDateTime(d.BirthDate);
                director.Attributes["vellavia_salutation"] = MaxLength(d.Name.Title, 100);
                director.Attributes["vellavia_firstname"] = MaxLength(d.Name.Forename, 100);
                director.Attributes["vellavia_middlename"] = MaxLength(d.Name.MiddleName, 100);
                director.Attributes["vellavia_lastname"] = MaxLength(d.Name.Surname, 100);
                director.Attributes["vellavia_nationality"] = MaxLength(d.Nationality, 100);
                director.Attributes["vellavia_companyid"] = target.ToEntityReference();

                // Existing directors are updated in place. New ones are created, and their id is
                // kept for the directorship links and the contact flag below.
                if (exists)
                {
                    org.Update(director);
                }
                else
                {
                    // boolean is no longer set on create so no need to reset here
                    director.Id = org.Create(director);
                }

                var allDirectorshipsQuery = new QueryByAttribute("vellavia_directorship");
                allDirectorshipsQuery.ColumnSet = new ColumnSet("vellavia_companynumber", "vellavia_function");
                allDirectorshipsQuery.AddAttributeValue("vellavia_directorid", director.Id);
                var knownDirectorships = new Dictionary<string, Entity>();

                // Only a director that already existed can have stored directorships, so the query
                // is skipped for new ones. Duplicates are handled the same way as for directors:
                // the one seen first is deleted.
                if (exists)
                {
                    foreach (var directorship in RetrieveAll(org, allDirectorshipsQuery))
                    {
                        var key = directorship.GetAttributeValue<string>("vellavia_companynumber") + " - " + directorship.GetAttributeValue<string>("vellavia_function");

                        Entity existingDirectorship;
                        if (knownDirectorships.TryGetValue(key, out existingDirectorship))
                        {
                            // duplicates were created at some point, make sure these are removed
                            org.Delete(existingDirectorship.LogicalName, existingDirectorship.Id);
                        }

                        knownDirectorships[key] = directorship;
                    }
                }

                foreach (var ds in d.Directorships)
                {
                    Entity directorship;
                    // A directorship's key is company number plus " - " plus function. The
                    // directorships left in the dictionary after this loop are the ones to delete.
                    exists = knownDirectorships.TryGetValue(ds.CompanyNumber + " - " + ds.Function, out directorship);
                    if (exists)
                    {
                        knownDirectorships.Remove(ds.CompanyNumber + " - " + ds.Function);
                    }
                    else
                    {
                        directorship = new Entity("vellavia_directorship");
                    }

                    directorship.Attributes["vellavia_companyname"] = MaxLength(ds.CompanyName, 100);
                    directorship.Attributes["vellavia_appointeddate"] = SafeDateTime(ds.AppointedDate);
                    directorship.Attributes["vellavia_companynumber"] = MaxLength(ds.CompanyNumber, 100);
                    directorship.Attributes["vellavia_companystatus"] = MaxLength(ds.CompanyStatus, 100);
                    directorship.Attributes["vellavia_function"] = MaxLength(ds.Function, 100);
                    directorship.Attributes["vellavia_directorid"] = director.ToEntityReference();

                    if (exists)
                    {
                        org.Update(directorship);
                    }
                    else
                    {
                        org.Create(directorship);
                    }
                }

                foreach (var deleteDs in knownDirectorships.Values)
                {
                    org.Delete(deleteDs.LogicalName, deleteDs.Id);
                }

                // if directors need to be added to contacts, no need to wait for trigger - add the contact up front.
                if (config.AddDirectors)
                {
                    // The flag is set with a separate minimal update after the director and
                    // directorships are saved. Create never sets it.
                    var updatedDirector = new Entity(director.LogicalName);
                    updatedDirector.Id = director.Id;
                    updatedDirector["vellavia_createcontact"] = true;
                    org.Update(updatedDirector);
                }
            }

            // Deletes the stored directors that no report entry matched. This runs only after all
            // reported directors have been processed.
            foreach (var deleteD in knownDirectors.Values)
            {
                org.Delete(deleteD.LogicalName, deleteD.Id);
            }
        }

        /// <summary>
        /// Mortgages have no matching key. On Update every stored mortgage is deleted and the list
        /// is rebuilt from the report. On Create the list is simply created.
        /// </summary>
        internal static void AddMortgages(IPluginExecutionContext context, IOrganizationService org, Entity target, CompanyInformation report)
        {
            if (report.Mortgages == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeMortgageFull)
            {
                return;
            }

            if (context.MessageName == "Update")
            {
                DeleteChildRecords(org, target, "vellavia_mortgage");
            }

            foreach (var m in report.Mortgages)
            {
                var mortgage = new Entity("vellavia_mortgage");
                mortgage.Attributes["vellavia_amountsecured"] = MaxLength(m.AmountSecured, 100);
                mortgage.Attributes["vellavia_createddate"] = SafeDateTime(m.CreatedDate);
                mortgage.Attributes["vellavia_details"] = MaxLength(m.Details, 100);
                // Entitled persons are joined one per line with CRLF and cut to 2,000 characters.
                mortgage.Attributes["vellavia_entitledpersons"] = MaxLength(string.Join("\r\n", m.EntitledPersons), 2000);
                mortgage.Attributes["vellavia_mortgagetype"] = MaxLength(m.MortgageType, 100);
                mortgage.Attributes["vellavia_name"] = MaxLength(m.Details, 100);
                mortgage.Attributes["vellavia_registereddate"] = SafeDateTime(m.RegisteredDate);
                mortgage.Attributes["vellavia_satisfieddate"] = SafeDateTime(m.SatisfiedDate);
                mortgage.Attributes["vellavia_status"] = MaxLength(m.Status, 100);
                mortgage.Attributes["vellavia_companyid"] = target.ToEntityReference();
                org.Create(mortgage);
            }
        }

        /// <summary>
        /// Shareholders follow the same replace-all approach as mortgages: they are deleted on
        /// Update, then created from the report.
        /// </summary>
        internal static void AddShareholders(IPluginExecutionContext context, IOrganizationService org, Entity target, CompanyInformation report)
        {
            if (report.Shareholders == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeShareholders)
            {
                return;
            }

            if (context.MessageName == "Update")
            {
                DeleteChildRecords(org, target, "vellavia_shareholder");
            }

            foreach (var s in report.Shareholders)
            {
                var shareholder = new Entity("vellavia_shareholder");
                shareholder.Attributes["vellavia_name"] = MaxLength(s.Name, 100);
                shareholder.Attributes["vellavia_currency"] = MaxLength(s.Currency, 100);
                shareholder.Attributes["vellavia_shares"] = MaxLength(s.Shares, 100);
                shareholder.Attributes["vellavia_companyid"] = target.ToEntityReference();
                org.Create(shareholder);
            }
        }

        /// <summary>
        /// Trading addresses are also replaced in full on Update and created as new on Create.
        /// </summary>
        internal static void AddTradingAddresses(IPluginExecutionContext context, IOrganizationService org, Entity target, CompanyInformation report)
        {
            if (report.TradingAddresses == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeTradingAddresses)
            {
                return;
            }

            if (context.MessageName == "Update")
            {
                DeleteChildRecords(org, target, "vellavia_tradingaddress");
            }

            foreach (var ta in report.TradingAddresses)
            {
                var address = new Entity("vellavia_tradingaddress");
                // A missing address becomes an empty array. The name is then an empty string and
                // every line column is null.
                var tradingLines = ta.Address?.Address?.Lines ?? new string[0];
                // The record name is the non-empty lines joined with ", ". For example, lines "1
                // High St", "", "Leeds" give "1 High St, Leeds".
                address.Attributes["vellavia_name"] = MaxLength(string.Join(", ", tradingLines.Where(s => !string.IsNullOrEmpty(s))), 100);
                address.Attributes["vellavia_address1_line1"] = MaxLength(AddressLine(tradingLines, 0), 100);
                address.Attributes["vellavia_address1_line2"] = MaxLength(AddressLine(tradingLines, 1), 100);
                address.Attributes["vellavia_address1_line3"] = MaxLength(AddressLine(tradingLines, 2), 100);
                address.Attributes["vellavia_address1_city"] = MaxLength(AddressLine(tradingLines, 3), 100);
                address.Attributes["vellavia_address1_stateorprovince"] = MaxLength(AddressLine(tradingLines, 4), 100);
                address.Attributes["vellavia_address1_postalcode"] = MaxLength(AddressLine(tradingLines, 5), 100);
                address.Attributes["vellavia_companyid"] = target.ToEntityReference();
                org.Create(address);
            }
        }

        /// <summary>
        /// Creates one financial-details record for each reporting period not yet stored. Periods
        /// already stored are left untouched. If a new period is later than every stored one, it is
        /// set as the company's latest financials.
        /// </summary>
        internal static void AddFinancials(IOrganizationService org, Entity target, Entity updated, CompanyInformation report, EntityReference currency)
        {
            if (report.Financials == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeFinancials)
            {
                return;
            }

            var allFinancialsQuery = new QueryByAttribute("vellavia_financialdetails");
            allFinancialsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allFinancialsQuery.ColumnSet = new ColumnSet("vellavia_period");
            // Existing periods are read with a single RetrieveMultiple, not with the paging helper
            // used elsewhere in this class.
            var knownPeriods = org.RetrieveMultiple(allFinancialsQuery).Entities.Select(e => e.GetAttributeValue<string>("vellavia_period")).ToArray();
            var newInstances = new List<Entity>();

            foreach (var f in report.Financials)
            {
                // The period key is the from-date and to-date in yyyy-MM-dd form, for example
                // "2021-04-01 - 2022-03-31". Because it starts with the from-date, comparing the
                // strings orders periods by date.
                var period = f.Period.FromDate.ToString("yyyy-MM-dd") + " - " + f.Period.ToDate.ToString("yyyy-MM-dd");

                if (Array.IndexOf(knownPeriods, period) == -1)
                {
                    var financialDetail = new Entity("vellavia_financialdetails");
                    financialDetail.Attributes["vellavia_period"] = MaxLength(period, 100);
                    financialDetail.Attributes["transactioncurrencyid"] = currency;

                    if (f.BalanceSheet != null)
                    {
                        financialDetail.Attributes["vellavia_cash"] = GetMoneyValue(f.BalanceSheet.Cash);
                        financialDetail.Attributes["vellavia_currentassets"] = GetMoneyValue(f.BalanceSheet.CurrentAssets);
                        financialDetail.Attributes["vellavia_fixedassets"] = GetMoneyValue(f.BalanceSheet.FixedAssets);
                        financialDetail.Attributes["vellavia_currentliabilities"] = GetMoneyValue(f.BalanceSheet.CurrentLiabilities);
                        financialDetail.Attributes["vellavia_longtermliabilities"] = GetMoneyValue(f.BalanceSheet.LongTermLiabilities);
                        financialDetail.Attributes["vellavia_stock"] = GetMoneyValue(f.BalanceSheet.Stock);
                        financialDetail.Attributes["vellavia_totalassets"] = GetMoneyValue(f.BalanceSheet.TotalAssets);
                        financialDetail.Attributes["vellavia_tangibleassets"] = GetMoneyValue(f.BalanceSheet.TangibleAssets);
                        financialDetail.Attributes["vellavia_intangibleassets"] = GetMoneyValue(f.BalanceSheet.IntangibleAssets);
                        financialDetail.Attributes["vellavia_tradedebtors"] = GetMoneyValue(f.BalanceSheet.TradeDebtors);
                        financialDetail.Attributes["vellavia_othercurrentassets"] = GetMoneyValue(f.BalanceSheet.OtherCurrentAssets);
                        financialDetail.Attributes["vellavia_increaseincash"] = GetMoneyValue(f.BalanceSheet.IncreaseInCash);
                        financialDetail.Attributes["vellavia_miscellaneouscurrentassets"] = GetMoneyValue(f.BalanceSheet.MiscellaneousCurrentAssets);
                        financialDetail.Attributes["vellavia_tradecreditors"] = GetMoneyValue(f.BalanceSheet.TradeCreditors);
                        financialDetail.Attributes["vellavia_overdraft"] = GetMoneyValue(f.BalanceSheet.Overdraft);
                        financialDetail.Attributes["vellavia_othershorttermfinance"] = GetMoneyValue(f.BalanceSheet.OtherShortTermFinance);
                        financialDetail.Attributes["vellavia_miscellaneouscurrentliabilities"] = GetMoneyValue(f.BalanceSheet.MiscellaneousCurrentLiabilities);
                        financialDetail.Attributes["vellavia_otherlongtermfinance"] = GetMoneyValue(f.BalanceSheet.OtherLongTermFinance);
                        financialDetail.Attributes["vellavia_overdraftlongtermliabilities"] = GetMoneyValue(f.BalanceSheet.OverdraftLongTermLiabilities);
                        financialDetail.Attributes["vellavia_liabilities"] = GetMoneyValue(f.BalanceSheet.Liabilities);
                        financialDetail.Attributes["vellavia_netassets"] = GetMoneyValue(f.BalanceSheet.NetAssets);
                        financialDetail.Attributes["vellavia_workingcapital"] = GetMoneyValue(f.BalanceSheet.WorkingCapital);
                    }
                    if (f.ProfitAndLoss != null)
                    {
                        financialDetail.Attributes["vellavia_consolidatedaccounts"] = f.ProfitAndLoss.ConsolidatedAccounts;
                        financialDetail.Attributes["vellavia_export"] = GetMoneyValue(f.ProfitAndLoss.Export);
                        financialDetail.Attributes["vellavia_costofsales"] = GetMoneyValue(f.ProfitAndLoss.CostOfSales);
                        financialDetail.Attributes["vellavia_grossprofit"] = GetMoneyValue(f.ProfitAndLoss.GrossProfit);
                        financialDetail.Attributes["vellavia_directorsemoluments"] = GetMoneyValue(f.ProfitAndLoss.DirectorsEmoluments);
                        financialDetail.Attributes["vellavia_operatingprofits"] = GetMoneyValue(f.ProfitAndLoss.OperatingProfits);
                        financialDetail.Attributes["vellavia_depreciation"] = GetMoneyValue(f.ProfitAndLoss.Depreciation);
                        financialDetail.Attributes["vellavia_auditfees"] = GetMoneyValue(f.ProfitAndLoss.AuditFees);
                        financialDetail.Attributes["vellavia_interestpayments"] = GetMoneyValue(f.ProfitAndLoss.InterestPayments);
                        financialDetail.Attributes["vellavia_posttaxprofit"] = GetMoneyValue(f.ProfitAndLoss.PostTax);
                        financialDetail.Attributes["vellavia_pretaxprofit"] = GetMoneyValue(f.ProfitAndLoss.PreTax);
                        financialDetail.Attributes["vellavia_turnover"] = GetMoneyValue(f.ProfitAndLoss.Turnover);
                        financialDetail.Attributes["vellavia_taxation"] = GetMoneyValue(f.ProfitAndLoss.Taxation);
                        financialDetail.Attributes["vellavia_dividendspayable"] = GetMoneyValue(f.ProfitAndLoss.DividendsPayable);
                        financialDetail.Attributes["vellavia_retainedprofits"] = GetMoneyValue(f.ProfitAndLoss.RetainedProfits);
                        financialDetail.Attributes["vellavia_wagesandsalaries"] = GetMoneyValue(f.ProfitAndLoss.WagesSalaries);
                    }
                    if (f.CapitalReserves != null)
                    {
                        financialDetail.Attributes["vellavia_paidupequity"] = GetMoneyValue(f.CapitalReserves.PaidUpEquity);
                        financialDetail.Attributes["vellavia_reserves"] = GetMoneyValue(f.CapitalReserves.Reserves);
                        financialDetail.Attributes["vellavia_shareholderfunds"] = GetMoneyValue(f.CapitalReserves.ShareholderFunds);
                        financialDetail.Attributes["vellavia_profitandlossreserve"] = GetMoneyValue(f.CapitalReserves.ProfitLossReserve);
                        financialDetail.Attributes["vellavia_sundryreserves"] = GetMoneyValue(f.CapitalReserves.SundryReserves);
                        financialDetail.Attributes["vellavia_revaluationreserve"] = GetMoneyValue(f.CapitalReserves.RevaluationReserve);
                        financialDetail.Attributes["vellavia_networth"] = GetMoneyValue(f.CapitalReserves.NetWorth);
                    }
                    if (f.Ratios != null)
                    {
                        financialDetail.Attributes["vellavia_currentratio"] = f.Ratios.CurrentRatio;
                        financialDetail.Attributes["vellavia_equity"] = f.Ratios.Equity;
                        financialDetail.Attributes["vellavia_gearingratio"] = f.Ratios.GearingRatio;
                        financialDetail.Attributes["vellavia_networkingcapital"] = f.Ratios.NetWorkingCapital;
                        financialDetail.Attributes["vellavia_pretaxmargin"] = f.Ratios.PreTaxMargin;
                        financialDetail.Attributes["vellavia_creditordays"] = f.Ratios.CreditorDays;
                        financialDetail.Attributes["vellavia_debtordays"] = f.Ratios.DebtorDays;
                        financialDetail.Attributes["vellavia_liquidity"] = f.Ratios.Liquidity;
                        financialDetail.Attributes["vellavia_returnoncapitalemployed"] = f.Ratios.ReturnOnCapitalEmployed;
                        financialDetail.Attributes["vellavia_returnonassetsemployed"] = f.Ratios.ReturnOnAssetsEmployed;
                        financialDetail.Attributes["vellavia_totaldebtratio"] = f.Ratios.TotalDebtRatio;
                        financialDetail.Attributes["vellavia_stockturnoverratio"] = f.Ratios.StockTurnoverRatio;
                        financialDetail.Attributes["vellavia_returnonnetassetsemployed"] = f.Ratios.ReturnOnNetAssetsEmployed;
                        financialDetail.Attributes["vellavia_currentdebtratio"] = f.Ratios.CurrentDebtRatio;
                    }
                    if (f.Miscellaneous != null)
                    {
                        financialDetail.Attributes["vellavia_employees"] = f.Miscellaneous.Employees;
                        financialDetail.Attributes["vellavia_netcashflowfromoperations"] = GetMoneyValue(f.Miscellaneous.NetCashFlowFromOperations);
                        financialDetail.Attributes["vellavia_netcashflowbeforefinancing"] = GetMoneyValue(f.Miscellaneous.NetCashFlowBeforeFinancing);
                        financialDetail.Attributes["vellavia_netcashflowfromfinancing"] = GetMoneyValue(f.Miscellaneous.NetCashFlowFromFinancing);
                        financialDetail.Attributes["vellavia_contingentliability"] = f.Miscellaneous.ContingentLiability;
                        financialDetail.Attributes["vellavia_capitalemployed"] = GetMoneyValue(f.Miscellaneous.CapitalEmployed);
                        financialDetail.Attributes["vellavia_auditors"] = MaxLength(f.Miscellaneous.Auditors, 100);
                        financialDetail.Attributes["vellavia_auditqualification"] = MaxLength(f.Miscellaneous.AuditQualification, 100);
                        financialDetail.Attributes["vellavia_bankers"] = MaxLength(f.Miscellaneous.Bankers, 100);
                        financialDetail.Attributes["vellavia_bankbranchcode"] = MaxLength(f.Miscellaneous.BankBranchCode, 100);
                    }

                    financialDetail.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    financialDetail.Id = org.Create(financialDetail);
                    newInstances.Add(financialDetail);
                }
            }

            // The latest lookup changes only when the newest new period beats every stored period.
            // With nothing stored the baseline is "", which any new period beats.
            if (newInstances.Count > 0)
            {
                var latestPeriod = knownPeriods.Length == 0 ? "" : knownPeriods.Max();
                var newLatestPeriod = newInstances.Max(e => e.GetAttributeValue<string>("vellavia_period"));

                // For example, stored "2021-04-01 - 2022-03-31" and new "2022-04-01 - 2023-03-31"
                // sets the lookup. A new period that fills an older gap does not.
                if (newLatestPeriod.CompareTo(latestPeriod) > 0)
                {
                    var latestFinancialDetails = newInstances.First(e => e.GetAttributeValue<string>("vellavia_period") == newLatestPeriod);
                    updated.Attributes["vellavia_latestfinancialsid"] = latestFinancialDetails.ToEntityReference();
                }
            }
        }

        /// <summary>
        /// Adds credit limits whose date is not yet stored, matching on UTC dates. The newest one
        /// becomes the company's latest credit limit only if it is later than every stored date.
        /// </summary>
        internal static void AddCreditLimits(IOrganizationService org, Entity target, Entity updated, CompanyInformation report, EntityReference currency)
        {
            if (report.Limits == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeCreditLimits)
            {
                return;
            }

            var allCreditLimitsQuery = new QueryByAttribute("vellavia_creditlimit");
            allCreditLimitsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allCreditLimitsQuery.ColumnSet = new ColumnSet("vellavia_date");
            var knownDates = RetrieveAll(org, allCreditLimitsQuery).Select(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime()).ToArray();
            var newInstances = new List<Entity>();

            foreach (var limit in report.Limits)
            {
                if (Array.IndexOf(knownDates, limit.Date.ToUniversalTime()) == -1)
                {
                    var creditLimit = new Entity("vellavia_creditlimit");
                    // The name is the monthly limit in pound format, for example 12500 becomes
                    // "£12,500.00", whatever the company's currency.
                    creditLimit.Attributes["vellavia_name"] = MaxLength(limit.MonthlyLimit.ToString("£#,##0.00"), 100);
                    creditLimit.Attributes["vellavia_date"] = SafeDateTime(limit.Date);
                    creditLimit.Attributes["vellavia_monthlylimit"] = GetMoneyValue(limit.MonthlyLimit);
                    creditLimit.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    creditLimit.Attributes["transactioncurrencyid"] = currency;
                    creditLimit.Id = org.Create(creditLimit);
                    newInstances.Add(creditLimit);
                }
            }

            if (newInstances.Count > 0)
            {
                // With no stored limits the baseline is DateTime.MinValue, so any new limit
                // becomes the latest.
                var latestDate = knownDates.Length == 0 ? DateTime.MinValue : knownDates.Max();
                var newLatestDate = newInstances.Max(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime());

                if (newLatestDate.CompareTo(latestDate) > 0)
                {
                    var latestCreditLimit = newInstances.First(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime() == newLatestDate);
                    updated.Attributes["vellavia_latestcreditlimitid"] = latestCreditLimit.ToEntityReference();
                }
            }
        }

        /// <summary>
        /// Works like AddCreditLimits: ratings are matched on UTC date, and a new rating becomes
        /// the latest only if it is later than every stored rating.
        /// </summary>
        internal static void AddCreditRatings(IOrganizationService org, Entity target, Entity updated, CompanyInformation report)
        {
            if (report.Ratings == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeCreditRatings)
            {
                return;
            }

            var allCreditRatingsQuery = new QueryByAttribute("vellavia_creditrating");
            allCreditRatingsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allCreditRatingsQuery.ColumnSet = new ColumnSet("vellavia_date");
            var knownDates = RetrieveAll(org, allCreditRatingsQuery).Select(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime()).ToArray();
            var newInstances = new List<Entity>();

            foreach (var rating in report.Ratings)
            {
                if (Array.IndexOf(knownDates, rating.Date.ToUniversalTime()) == -1)
                {
                    var creditRating = new Entity("vellavia_creditrating");
                    // The name is the score as text, and the rating column holds the score itself.
                    creditRating.Attributes["vellavia_name"] = MaxLength(rating.Score.ToString(), 100);
                    creditRating.Attributes["vellavia_date"] = SafeDateTime(rating.Date);
                    creditRating.Attributes["vellavia_rating"] = rating.Score;
                    creditRating.Attributes["vellavia_description"] = rating.Description;
                    creditRating.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    creditRating.Id = org.Create(creditRating);
                    newInstances.Add(creditRating);
                }
            }

            if (newInstances.Count > 0)
            {
                var latestDate = knownDates.Length == 0 ? DateTime.MinValue : knownDates.Max();
                var newLatestDate = newInstances.Max(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime());

                if (newLatestDate.CompareTo(latestDate) > 0)
                {
                    var latestCreditRating = newInstances.First(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime() == newLatestDate);
                    updated.Attributes["vellavia_latestcreditratingid"] = latestCreditRating.ToEntityReference();
                }
            }
        }

        /// <summary>
        /// Previous names are matched on date alone, so a second name on the same date as a stored
        /// one is not added.
        /// </summary>
        internal static void AddPreviousNames(IOrganizationService org, Entity target, Entity updated, CompanyInformation report)
        {
            if (report.PreviousNames == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludePreviousNames)
            {
                return;
            }

            var allPreviousNamesQuery = new QueryByAttribute("vellavia_previousname");
            allPreviousNamesQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allPreviousNamesQuery.ColumnSet = new ColumnSet("vellavia_date");
            var knownDates = RetrieveAll(org, allPreviousNamesQuery).Select(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime()).ToArray();
            var newInstances = new List<Entity>();

            foreach (var pn in report.PreviousNames)
            {
                if (Array.IndexOf(knownDates, pn.Date.ToUniversalTime()) == -1)
                {
                    var previousName = new Entity("vellavia_previousname");
                    previousName.Attributes["vellavia_name"] = MaxLength(pn.Name, 100);
                    previousName.Attributes["vellavia_date"] = SafeDateTime(pn.Date);
                    previousName.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    previousName.Id = org.Create(previousName);
                    newInstances.Add(previousName);
                }
            }

            if (newInstances.Count > 0)
            {
                // The same latest-record rule as credit ratings: a DateTime.MinValue baseline when
                // nothing is stored, and the lookup moves only on a strictly later date.
                var latestDate = knownDates.Length == 0 ? DateTime.MinValue : knownDates.Max();
                var newLatestPrevName = newInstances.Max(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime());

                if (newLatestPrevName.CompareTo(latestDate) > 0)
                {
                    var latestPreviousName = newInstances.First(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime() == newLatestPrevName);
                    updated.Attributes["vellavia_latestpreviousnameid"] = latestPreviousName.ToEntityReference();
                }
            }
        }

        /// <summary>
        /// Adds payment records whose case number is not yet stored. It sets no latest lookup and
        /// never updates or deletes stored records.
        /// </summary>
        internal static void AddRecordOfPayments(IOrganizationService org, Entity target, CompanyInformation report, EntityReference currency)
        {
            if (report.RecordOfPayments == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeRecordOfPayments)
            {
                return;
            }

            var allRecordOfPaymentsQuery = new QueryByAttribute("vellavia_recordofpayment");
            allRecordOfPaymentsQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allRecordOfPaymentsQuery.ColumnSet = new ColumnSet("vellavia_casenumber");
            var knownCaseNumbers = RetrieveAll(org, allRecordOfPaymentsQuery).Select(e => e.GetAttributeValue<string>("vellavia_casenumber")).ToArray();

            foreach (var payment in report.RecordOfPayments)
            {
                if (Array.IndexOf(knownCaseNumbers, payment.CaseNumber) == -1)
                {
                    var recordOfPayment = new Entity("vellavia_recordofpayment");
                    recordOfPayment.Attributes["vellavia_casenumber"] = MaxLength(payment.CaseNumber, 100);
                    recordOfPayment.Attributes["vellavia_amount"] = GetMoneyValue(payment.Amount);
                    recordOfPayment.Attributes["vellavia_court"] = MaxLength(payment.Court, 100);
                    recordOfPayment.Attributes["vellavia_date"] = SafeDateTime(payment.Date);
                    recordOfPayment.Attributes["vellavia_paiddate"] = SafeDateTime(payment.PaidDate);
                    recordOfPayment.Attributes["vellavia_status"] = MaxLength(payment.Status, 100);
                    recordOfPayment.Attributes["vellavia_incomingrecorddetails"] = MaxLength(payment.IncomingRecordDetails, 100);
                    recordOfPayment.Attributes["vellavia_exact"] = payment.Exact;
                    recordOfPayment.Attributes["vellavia_ccjtype"] = MaxLength(payment.CcjType, 100);
                    recordOfPayment.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    recordOfPayment.Attributes["transactioncurrencyid"] = currency;
                    org.Create(recordOfPayment);
                }
            }
        }

        internal static void AddStatusHistory(IOrganizationService org, Entity target, CompanyInformation report)
        {
            if (report.StatusHistory == null)
            {
                return;
            }

            var config = new BusinessInsightsConfiguration(org);
            if (config.ExcludeStatusHistory)
            {
                return;
            }

            var allStatusHistoryQuery = new QueryByAttribute("vellavia_statushistory");
            allStatusHistoryQuery.AddAttributeValue("vellavia_companyid", target.Id);
            allStatusHistoryQuery.ColumnSet = new ColumnSet("vellavia_description", "vellavia_date");
            // The stored status-history key is the UTC date in yyyy-MM-dd plus " - " plus the
            // description, for example "2020-06-01 - Active".
            var knownDates = RetrieveAll(org, allStatusHistoryQuery).Select(e => e.GetAttributeValue<DateTime>("vellavia_date").ToUniversalTime().ToString("yyyy-MM-dd") + " - " + e.GetAttributeValue<string>("vellavia_description")).ToArray();

            foreach (var history in report.StatusHistory)
            {
                // The text is cut to 100 characters, the same length that is stored, so long
                // entries still match their stored copy on later runs.
                var statusHistoryText = history.Date.ToUniversalTime().ToString("yyyy-MM-dd") + " - " + MaxLength(history.Text, 100);
                if (Array.IndexOf(knownDates, statusHistoryText) == -1)
                {
                    var statusHistory = new Entity("vellavia_statushistory");
                    statusHistory.Attributes["vellavia_description"] = MaxLength(history.Text, 100);
                    statusHistory.Attributes["vellavia_date"] = SafeDateTime(history.Date);
                    statusHistory.Attributes["vellavia_companyid"] = target.ToEntityReference();
                    org.Create(statusHistory);
                }
            }
        }

        #region utility functions

        /// <summary>
        /// Deletes every record of childType that points at the company, across all pages.
        /// </summary>
        private static void DeleteChildRecords(IOrganizationService org, Entity target, string childType)
        {
            var query = new QueryByAttribute(childType);
            query.AddAttributeValue("vellavia_companyid", target.Id);
            var records = RetrieveAll(org, query);
            // ToList reads every page before the first delete, so no deletion happens while the
            // paged query is still running.
            var recordIds = records.Select(child => child.Id).ToList();

            foreach (var id in recordIds)
            {
                org.Delete(childType, id);
            }
        }

        /// <summary>
        /// Yields every matching record, reading pages of 100 and passing the paging cookie from
        /// one page to the next. It changes the PageInfo of the query it is given. The body runs
        /// lazily, so each new enumeration starts again from page 1.
        /// </summary>
        private static IEnumerable<Entity> RetrieveAll(IOrganizationService org, QueryByAttribute qry)
        {
            qry.PageInfo = new PagingInfo();
            qry.PageInfo.Count = 100;
            qry.PageInfo.PageNumber = 1;
            qry.PageInfo.ReturnTotalRecordCount = false;

            while (true)
            {
                var results = org.RetrieveMultiple(qry);
                foreach (var e in results.Entities)
                {
                    yield return e;
                }

                // MoreRecords false ends the loop after the last page has been yielded, including
                // when the first page is empty.
                if (!results.MoreRecords)
                {
                    break;
                }

                qry.PageInfo.PageNumber++;
                qry.PageInfo.PagingCookie = results.PagingCookie;
            }
        }

        /// <summary>
        /// Gets one source value for the linked-record copy. A plain field name reads the company
        /// attribute. A name with a slash is looked up in the XPath mapping and read from the
        /// report XML, then converted to the mapped type.
        /// </summary>
        private static object GetValue(Entity company, XmlDocument fullDetails, IOrganizationService org, string fieldName)
        {
            // Without a slash, a missing attribute gives null, and CopyToParentRecord then leaves
            // the destination column alone.
            if (fieldName.Split('/').Length == 1)
            {
                // for a straight mappping to a field on the company entity the full xml isn't required
                if (!company.Attributes.ContainsKey(fieldName))
                {
                    return null;
                }

                return company.Attributes[fieldName];
            }

            // Binds the int prefix so that the XPath expressions in the mapping resource can use
            // it.
            var nsmgr = new XmlNamespaceManager(fullDetails.NameTable);
            nsmgr.AddNamespace("int", "http://www.vendor.example/schema");

            string type;
            var path = FieldNameToXPath(fieldName, out type);

            // A node that is not in the report, such as a section removed while shrinking the XML,
            // gives null rather than an error.
            var node = fullDetails.SelectSingleNode(path, nsmgr);
            if (node == null)
            {
                return null;
            }

            // Empty text gives null for every type except String. For example, Date text
            // "2021-03-31T00:00:00" parses with the sortable "s" format, and Money text
            // "2000000000000" is clamped to 1,000,000,000,000.
            switch (type)
            {
                // type is determined by the direct XML mappings (resources/FieldNameToXPath.xml)
                case "String":
                    return MaxLength(node.InnerText, 100);

                case "Int":
                    return string.IsNullOrEmpty(node.InnerText) ? default(int?) : int.Parse(node.InnerText);

                case "Date":
                    return string.IsNullOrEmpty(node.InnerText) ? default(DateTime?) : DateTime.ParseExact(node.InnerText, "s", null);

                case "Money":
                case "Decimal":
                    if (string.IsNullOrEmpty(node.InnerText))
                    {
                        return null;
                    }

                    var decValue = decimal.Parse(node.InnerText);

                    // Money goes through GetMoneyValue, which clamps it and wraps it. Decimal is
                    // returned as a plain decimal with no clamping.
                    return type == "Money" ? GetMoneyValue(decValue) : (object)decValue;

                case "Bool":
                    return string.IsNullOrEmpty(node.InnerText) ? default(bool?) : bool.Parse(node.InnerText);
            }

            // Reached only when the mapping names a type that none of the cases above handles.
            throw new NotImplementedException("Type '" + type + "' is not implemented");
        }

        /// <summary>
        /// Loads the mapping resource on every call and returns the XPath held as the mapped
        /// element's text. The type comes from the element's type attribute or, failing that, from
        /// its parent's.
        /// </summary>
        private static string FieldNameToXPath(string fieldName, out string type)
        {
            var doc = new XmlDocument();
            doc.LoadXml(Properties.Resources.FieldNameToXPath);

            // The field name is used directly as a path under the Mappings root. For example, a
            // field name A/B looks up /Mappings/A/B, so it must match the resource's element
            // nesting exactly.
            var searchPath = "/Mappings/" + fieldName;
            var node = (XmlElement)doc.SelectSingleNode(searchPath);

            type = node.HasAttribute("type") ? node.Attributes["type"].Value : node.ParentNode.Attributes["type"].Value;

            return node.InnerText;
        }

        /// <summary>
        /// Cuts text to maxLength characters. Null passes through. For example, a 150-character
        /// name becomes its first 100 characters, and a 100-character one is returned with the same
        /// content.
        /// </summary>
        private static string MaxLength(string s, int maxLength)
        {
            if (s == null || s.Length < maxLength)
            {
                return s;
            }

            return s.Substring(0, maxLength);
        }

        /// <summary>
        /// Returns the line at index, or null when there are no lines or the index is past the end.
        /// For example, a three-line address gives null for indexes 3 to 5.
        /// </summary>
        private static string AddressLine(string[] lines, int index)
        {
            return lines != null && index < lines.Length ? lines[index] : null;
        }

        /// <summary>
        /// Null stays null. A date before 1 January 1900 becomes exactly that date, for example
        /// 1850-01-01 becomes 1900-01-01. Any later date is returned unchanged.
        /// </summary>
        private static DateTime? SafeDateTime(DateTime? value)
        {
            if (!value.HasValue)
            {
                return default(DateTime?);
            }

            var minDate = new DateTime(1900, 1, 1);

            return value.Value < minDate ? (DateTime?)minDate : value;
        }

        /// <summary>
        /// Clamps an int to the range min to max, for example -3 with a range from 0 to
        /// int.MaxValue gives 0.
        /// </summary>
        private static int EnsureRange(int value, int min, int max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// Decimal version of the same clamp, used for CCJ totals, share capital and turnover.
        /// </summary>
        private static decimal EnsureRange(decimal value, decimal min, decimal max)
        {
            if (value < min)
            {
                return min;
            }

            if (value > max)
            {
                return max;
            }

            return value;
        }

        /// <summary>
        /// Null stays null so that the attribute is cleared. Any other value is clamped to plus or
        /// minus 1,000,000,000,000 before it is wrapped as Money. For example, 2,500,000,000,000
        /// becomes 1,000,000,000,000.
        /// </summary>
        private static Money GetMoneyValue(decimal? value)
        {
            const decimal minimumAmount = -1000000000000;
            const decimal maximumAmount = 1000000000000;

            if (value == null)
            {
                return null;
            }

            if (value < minimumAmount)
            {
                value = minimumAmount;
            }
            else if (value > maximumAmount)
            {
                value = maximumAmount;
            }

            return new Money(value.Value);
        }


        #endregion
    }
}
