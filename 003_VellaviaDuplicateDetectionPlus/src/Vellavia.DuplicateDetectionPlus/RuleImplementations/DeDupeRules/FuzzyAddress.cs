/*
 * Implements a fuzzy address de-duplication rule. The master record's raw address lines are sent
 * to an address-cleaning web service and parsed into a structured address. Each candidate's
 * address is rebuilt from fifteen already-standardized attributes, and the two are compared by a
 * PafAddressScorer. Address configuration comes from active vellavia_addressfield records, and
 * service credentials come from the single vellavia_globaldedupeconfiguration record.
 * GetCandidateFilter must run before IsMatch for the same master, because it stores the parsed
 * master address and the candidate-side field that IsMatch reads.
 */
using System;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using Vellavia.Address.Core;
using Vellavia.Address.Core.Comparer;
using Vellavia.Address.Core.Model;
using Vellavia.DuplicateDetectionPlus.Model;
using Vellavia.Utilities.Person;
using Vellavia.Utilities.Common;
using Vellavia.Utilities;
using Vellavia.Utilities.D365.Metadata;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    public class FuzzyAddress : Model.Rules.DeDupeRules.FuzzyAddress, IDeDupeRuleImplementation
    {
        /// <summary>
        /// Built on first use of Value, so AllowNonConflictingAddressToMatch is read only at that
        /// moment; changing it after the first IsMatch call does not affect this instance's scorer.
        /// </summary>
        private readonly Lazy<PafAddressScorer> _scorer;

        /// <summary>
        /// The base field is resolved once and then reused. _baseAddress and _matchingAddressField
        /// are set by GetCandidateFilter and read by IsMatch.
        /// </summary>
        private AddressField _baseAddressField;
        private IPafAddress _baseAddress;
        private AddressField _matchingAddressField;

        public FuzzyAddress()
        {
            _scorer = new Lazy<PafAddressScorer>(InitialiseScorer); 
        }

        private PafAddressScorer InitialiseScorer()
        {
            var scorer = new PafAddressScorer();
            // Only when non-conflicting addresses may match does this switch on the listed
            // blank-tolerance, cross-match and relaxed-organisation options; otherwise the scorer
            // keeps its own defaults.
            if (AllowNonConflictingAddressToMatch)
            {
                scorer.AllowAllBlankLocalityToMatch = true;
                scorer.AllowAllBlankPremiseToMatch = true;
                scorer.AllowBlankPremiseMatch = true;
                scorer.AllowBlankNumberSuffixMatch = true;
                scorer.AllowAllBlankThorofareToMatch = true;
                scorer.AllowBlankStreetMatch = true;
                scorer.AllowBlankSubBuildingMatch = true;
                scorer.CheckLocalitiesMatch = true;
                scorer.AllowPartialOrganisationMatch = true;
                scorer.AllowBuildingNameOrganisationCrossMatch = true;
                scorer.AllowPremiseCrossMismatching = true;
                scorer.AllowSubBuildingNumberCrossMatch = true;
                scorer.AllowStreetCrossMismatching = true;
                scorer.OrganisationMatchType = OrganisationMatchType.Relaxed;
            }
            return scorer;
        }

        public string[] GetBaseAttributeNames(IOrganizationService org, string masterEntityName)
        {
            // The field is looked up once and cached. The second null check turns a missing
            // configuration record into a plugin error that names the entity and attribute.
            if (_baseAddressField == null)
            {
                _baseAddressField = GetAddressField(org, masterEntityName, BaseAddressLine1);
            }
            if (_baseAddressField == null)
            {
                throw new InvalidPluginExecutionException("No address field configured for " + masterEntityName + "." + BaseAddressLine1);
            }
            return _baseAddressField.AttributeNames;
        }

        public string[] GetMatchingAttributeNames(IOrganizationService org, string masterEntityName)
        {
            // The lookup uses the master entity name; GetCandidateFilter overwrites this cached
            // field with one resolved for the actual target entity.
            if (_matchingAddressField == null)
            {
                _matchingAddressField = GetAddressField(org, masterEntityName, MatchingAddressLine1);
            }
            if (_matchingAddressField == null)
            {
                throw new InvalidPluginExecutionException("No address field configured for " + masterEntityName + "." + MatchingAddressLine1);
            }
            return _matchingAddressField.AttributeNames;
        }

        /// <summary>
        /// Finds the active (statecode 0) vellavia_addressfield record for this entity and
        /// street-line-1 attribute. No record gives null, and more than one makes SingleOrDefault
        /// throw InvalidOperationException.
        /// </summary>
        private AddressField GetAddressField(IOrganizationService org, string entityName, string attributeName)
        {
            var queryByAttribute = new QueryByAttribute("vellavia_addressfield");
            queryByAttribute.AddAttributeValue("vellavia_entityname", entityName);
            queryByAttribute.AddAttributeValue("vellavia_street1", attributeName);
            queryByAttribute.AddAttributeValue("statecode", 0);
            queryByAttribute.ColumnSet = new ColumnSet(AddressField.EntityAttributes);
            var entity = org.RetrieveMultiple(queryByAttribute).Entities.SingleOrDefault();
            return entity == null ? null : new AddressField(entity);
        }

        public FilterExpression GetCandidateFilter(Entity masterRecord, IOrganizationService org, MetadataCache metadataCache, string targetEntityName, out string[] columnset)
        {
            // Makes sure the base field is resolved, throwing if it is not configured, because
            // ParseAddress below needs it.
            if (_baseAddressField == null)
            {
                GetBaseAttributeNames(org, masterRecord.LogicalName);
            }
            // When matching within the same entity with no separate matching attribute, or with
            // the same one, the base field is reused and no query is made. Otherwise the target
            // entity's field is looked up, falling back to the base street attribute when
            // MatchingAddressLine1 is empty.
            if (targetEntityName == masterRecord.LogicalName && (string.IsNullOrEmpty(MatchingAddressLine1) || MatchingAddressLine1 == BaseAddressLine1))
            {
                _matchingAddressField = _baseAddressField;
            }
            else
            {
                _matchingAddressField = GetAddressField(org, targetEntityName, string.IsNullOrEmpty(MatchingAddressLine1) ? BaseAddressLine1 : MatchingAddressLine1);
            }
            if (_matchingAddressField == null)
            {
                throw new InvalidPluginExecutionException("No address field configured for " + targetEntityName + "." + (MatchingAddressLine1 ?? BaseAddressLine1));
            }

            // The parsed master address is kept for IsMatch, so every call refreshes it for the
            // new master record.
            _baseAddress = ParseAddress(org, masterRecord, _baseAddressField);
            var filter = new FilterExpression();
            // Index 14 of the standardized attributes holds the country code and index 12 the
            // postcode, the same order CreateAddress reads them in. Each condition is added only
            // when the master has that value, so a master with neither gives an empty filter.
            if (!string.IsNullOrEmpty(_baseAddress.CountryISO2))
            {
                filter.AddCondition(_matchingAddressField.StandardizedAttributeNames[14], ConditionOperator.Equal, _baseAddress.CountryISO2);
            }
            if (!string.IsNullOrEmpty(_baseAddress.Postcode))
            {
                // Only a leading postcode prefix of up to four characters, trimmed, is compared.
                // Candidates sharing that prefix are fetched, and the detailed comparison is left
                // to the scorer.
                filter.AddCondition(_matchingAddressField.StandardizedAttributeNames[12], ConditionOperator.BeginsWith, _baseAddress.Postcode.SafeLeft(4).Trim());
            }

            columnset = _matchingAddressField.StandardizedAttributeNames;

            // If the master address is blank and blank matches are not allowed, the
            // country/postcode filter is replaced by the helper's contradiction filter. IsMatch
            // returns false for such a master in the same case.
            return !AllowBlankAddressToMatch && _baseAddress.IsAddressBlank() ?
                DeDupeRuleHelpers.CreateContradictionFilter(metadataCache, targetEntityName) :
                filter;
        }


        /// <summary>
        /// Turns the record's raw address lines into a structured address by calling the
        /// address-cleaning service. An entirely empty address is handled first without calling it.
        /// </summary>
        private IPafAddress ParseAddress(IOrganizationService org, Entity target, AddressField addressField)
        {
            var addressLines = addressField.AddressAttributeNames.Select(attr => target.GetAttributeValue<string>(attr) ?? "").ToArray();

            // When every line is empty or missing, an all-empty address is returned without
            // loading credentials or calling the service.
            if (addressLines.All(string.IsNullOrEmpty))
            {
                var address = new PafAddress();
                BlankNullFields(address);
                return address;
            }
            
            // Credentials are read again on every parse. SingleOrDefault throws if more than one
            // configuration record exists, and a missing record is raised as a plugin error.
            var qe = new QueryExpression("vellavia_globaldedupeconfiguration");
            qe.NoLock = true;
            qe.ColumnSet = new ColumnSet("vellavia_username", "vellavia_password");

            var dedupeConfigRes = org.RetrieveMultiple(qe);
            var dedupeConfig = dedupeConfigRes.Entities.SingleOrDefault();
            if (dedupeConfig == null)
            {
                throw new InvalidPluginExecutionException("No Global Dedupe Configuration record found");
            }

            var postcoder = new DuplicateDetectionPlus.PostcoderWS.Postcoder();
            var result = postcoder.CleanAddress
            (
                dedupeConfig.GetAttributeValue<string>("vellavia_username"),
                dedupeConfig.GetAttributeValue<string>("vellavia_password"),
                new DuplicateDetectionPlus.PostcoderWS.Address
                {
                    Lines = addressLines
                },
                new DuplicateDetectionPlus.PostcoderWS.Option[]
                {
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "MaxLines", Value = "5"
                    },
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "FixTownCounty", Value = "true"
                    },
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "DefaultCountryCode", Value = addressField.DefaultCountryCode
                    },
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "DetectCountry", Value = "true"
                    },
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "Country", Value = target.GetAttributeValue<string>(addressField.CountryAttributeName) ?? ""
                    },
                    new DuplicateDetectionPlus.PostcoderWS.Option
                    {
                        Name = "IncludeCountry", Value = "true"
                    }
                }
            );

            // A failed status aborts the operation with the service's own error message rather
            // than treating the address as blank.
            if (!result.Status.Success)
            {
                throw new InvalidPluginExecutionException(result.Status.ErrorMessage);
            }

            // Maps the service's raw address onto PafAddress fields. A building number of 0 is
            // treated as no number, so 12 gives "12" but 0 gives "".
            var parsedAddress = new PafAddress
            {
                BuildingName = result.Result.RawAddress.BuildingName,
                BuildingNo = result.Result.RawAddress.BuildingNumber == 0 ? "" : result.Result.RawAddress.BuildingNumber.ToString(),
                CountryISO2 = result.Result.RawAddress.CountryISO2,
                County = result.Result.RawAddress.PostalCounty,
                Department = result.Result.RawAddress.Department,
                DependantLocality = result.Result.RawAddress.DependentLocality,
                DependantThorofare = result.Result.RawAddress.DependentThoroughfareName,
                DoubleDependantLocality = result.Result.RawAddress.DoubleDependentLocality,
                Dps = result.Result.RawAddress.Dps,
                Locality = result.Result.RawAddress.Locality,
                Organisation = result.Result.RawAddress.Organisation,
                PoBox = result.Result.RawAddress.PoBox,
                Postcode = result.Result.RawAddress.Postcode,
                SubBuildingName = result.Result.RawAddress.SubBuildingName,
                Thorofare = result.Result.RawAddress.ThoroughfareName
            };

            // A postcode that parses is reformatted with ToSortFormat here and in CreateAddress,
            // so master and candidate postcodes reach the scorer in the same form. An unparseable
            // postcode is left as it came.
            if (Postcode.TryParse(parsedAddress.Postcode, true, out var postcodeobj))
            {
                parsedAddress.Postcode = postcodeobj.ToSortFormat();
            }

            // Null parts returned by the service become empty strings before scoring.
            BlankNullFields(parsedAddress);

            return parsedAddress;
        }

        /// <summary>
        /// Depends on _baseAddress and _matchingAddressField from the preceding GetCandidateFilter
        /// call for this master.
        /// </summary>
        public bool IsMatch(Entity masterRecord, Entity candidateRecord)
        {

            // For a blank master, the result is just the blank-match setting, and no scoring is
            // done.
            if (_baseAddress.IsAddressBlank())
            {
                return AllowBlankAddressToMatch;
            }
            var candidateAddress = CreateAddress(candidateRecord, _matchingAddressField);
            // A blank candidate is rejected before scoring when blank matches are disallowed.
            if (!AllowBlankAddressToMatch && candidateAddress.IsAddressBlank())
            {
                return false;
            }
            PafAddressScorerOptions options;
            // Any positive score counts as a match; the scorer's output options are not used.
            var score = _scorer.Value.ScoreAddresses(_baseAddress, candidateAddress, out options);
            return score > 0;
        }

        /// <summary>
        /// Rebuilds a candidate address from the standardized attributes by fixed position, from 0
        /// (department) through 14 (country code). A list shorter than fifteen throws
        /// IndexOutOfRangeException. Missing attributes read as null and are blanked below.
        /// </summary>
        private IPafAddress CreateAddress(Entity record, AddressField field)
        {
            var addressValues = field.StandardizedAttributeNames.Select(attr => record.GetAttributeValue<string>(attr)).ToArray();
            var address = new PafAddress
            {
                Department = addressValues[0],
                Organisation = addressValues[1],
                SubBuildingName = addressValues[2],
                BuildingName = addressValues[3],
                BuildingNo = addressValues[4],
                PoBox = addressValues[5],
                DependantThorofare = addressValues[6],
                Thorofare = addressValues[7],
                DoubleDependantLocality = addressValues[8],
                DependantLocality = addressValues[9],
                Locality = addressValues[10],
                County = addressValues[11],
                Postcode = addressValues[12],
                Dps = addressValues[13],
                CountryISO2 = addressValues[14]
            };

            if (Postcode.TryParse(address.Postcode, true, out var postcodeobj))
            {
                address.Postcode = postcodeobj.ToSortFormat();
            }

            BlankNullFields(address);

            return address;
        }
          
        /// <summary>
        /// Replaces every null part with an empty string, so scoring and blank checks only ever see
        /// strings.
        /// </summary>
        private void BlankNullFields(IPafAddress address)
        {
            address.Department = address.Department ?? "";
            address.Organisation = address.Organisation ?? "";
            address.SubBuildingName = address.SubBuildingName ?? "";
            address.BuildingName = address.BuildingName ?? "";
            address.BuildingNo = address.BuildingNo ?? "";
            address.PoBox = address.PoBox ?? "";
            address.DependantThorofare = address.DependantThorofare ?? "";
            address.Thorofare = address.Thorofare ?? "";
            address.DoubleDependantLocality = address.DoubleDependantLocality ?? "";
            address.DependantLocality = address.DependantLocality ?? "";
            address.Locality = address.Locality ?? "";
            address.County = address.County ?? "";
            address.Postcode = address.Postcode ?? "";
            address.Dps = address.Dps ?? "";
            address.CountryISO2 = address.CountryISO2 ?? "";
        }
    }
}
