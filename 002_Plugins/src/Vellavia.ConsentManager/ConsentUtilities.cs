/*
 * Shared helpers for the consent plugins. The first loads the consentables that a contact or lead
 * has opt-in/out records for. The second recomputes that person's do-not flags from the opted-in
 * records and writes all of them back in one update. RecalculatePermissions reads the aliased
 * vellavia_optinout.* columns that the load query returns, so the join alias and column names must
 * stay in step between the two methods.
 */
using System.Collections.Generic;
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
    internal static class ConsentUtilities
    {
        /// <summary>
        /// This is an inner join, so a consentable comes back once per matching opt-in/out row, and
        /// each copy carries its own aliased values. The person's lookup column is built from the
        /// logical name; for example, contact gives vellavia_contactid.
        /// </summary>
        public static List<Entity> LoadExistingConsentablesForPerson(IOrganizationService org, EntityReference consentedPerson)
        {
            var query = new QueryExpression("vellavia_consentable");
            query.ColumnSet = new ColumnSet("vellavia_name", "vellavia_donotbulkemail", "vellavia_donotbulkpostalmail", "vellavia_donotemail", "vellavia_donotfax",
                "vellavia_donotphone", "vellavia_donotpostalmail");

            query.LinkEntities.Add(new LinkEntity
            {
                LinkFromEntityName = "vellavia_consentable",
                LinkFromAttributeName = "vellavia_consentableid",
                LinkToEntityName = "vellavia_optinout",
                LinkToAttributeName = "vellavia_consentableid",
                EntityAlias = "vellavia_optinout",
                Columns = new ColumnSet("vellavia_optinoutid", "vellavia_optin", "createdon", "vellavia_consentid"),
                LinkCriteria = new FilterExpression
                {
                    FilterOperator = LogicalOperator.And,
                    Conditions =
                {
                    new ConditionExpression("vellavia_" + consentedPerson.LogicalName.ToLower() + "id", ConditionOperator.Equal, consentedPerson.Id)
                }
                }
            });
            EntityCollection results = org.RetrieveMultiple(query);
            // Both branches return a list, so callers never receive null.
            if (!results.Entities.Any())
            {
                return new List<Entity>();
            }
            return results.Entities.ToList();
        }

        /// <summary>
        /// Pairs each consentable flag with the person's field of the same meaning. The key is read
        /// from the consentable and the value is the column written on the person.
        /// </summary>
        private static readonly Dictionary<string, string> DoNotAllowMappings = new Dictionary<string, string>()
        {
            {"vellavia_donotbulkemail", "donotbulkemail"},
            {"vellavia_donotbulkpostalmail", "donotbulkpostalmail"},
            {"vellavia_donotemail", "donotemail"},
            {"vellavia_donotfax", "donotfax"},
            {"vellavia_donotphone", "donotphone"},
            {"vellavia_donotpostalmail", "donotpostalmail"},
        };

        public static void RecalculatePermissions(IOrganizationService org, EntityReference person)
        {
            // Only opted-in records count. A consentable the person opted out of has no effect on
            // any flag.
            List<Entity> consentables = LoadExistingConsentablesForPerson(org, person)
                .Where(c => (bool) c.GetAttributeValue<AliasedValue>("vellavia_optinout.vellavia_optin").Value)
                .ToList();

            Entity entity = new Entity(person.LogicalName, person.Id);

            foreach (var consentField in DoNotAllowMappings)
            {
                // Every flag is written for a lead except the bulk postal mail one.
                if (person.LogicalName == "lead" && consentField.Key == "vellavia_donotbulkpostalmail")
                {
                    continue;
                }

                // A flag becomes false if any opted-in consentable has it false or unset, since
                // GetAttributeValue reads an unset value as false. Otherwise it is true, which
                // includes the case where there are no opted-in consentables. For example,
                // donotemail values of true and false give false.
                if (consentables.Any(c => !c.GetAttributeValue<bool>(consentField.Key)))
                {
                    entity[consentField.Value] = false;
                }
                else
                {
                    entity[consentField.Value] = true;
                }
            }

            var request = new UpdateRequest
            {
                Target = entity
            };
            // Asks the platform to skip duplicate detection, so duplicate rules do not block this
            // update.
            request.Parameters.Add("SuppressDuplicateDetection", true);

            org.Execute(request);
        }
    }
}
