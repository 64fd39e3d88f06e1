/*
 * Runs the country-configuration sharing plug-in on Create over a business unit tree and its
 * teams, then queries the resulting shares through the context's organization service. The tree
 * has root b0 (the running unit), b1 and b3 below it, and b2 below b1. Each unit has a default
 * team f0 to f3, and b1 also has a non-default team f4. The configuration c1 belongs to b1, so the
 * expected read shares are with the default teams of b1 and b2 only.
 */
using System;
using System.Linq;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Xunit;

namespace Vellavia.Tests.CompanyInformation
{
    // A country configuration is shared with the default team of its business unit and of the units below it.
    public class ShareCountryConfigurationPluginTests
    {
        [Fact]
        public void SharesEachConfigurationWithTheDefaultTeamsOfItsBusinessUnitAndTheUnitsBelow()
        {
            // f0 (the parent's team), f3 (a sibling unit's team) and f4 (not a default team) must
            // stay unshared. The Target carries only vellavia_uk, so the business unit comes from
            // stored record c1.
            var result = Scenario.Run("""
                { "plugin": "Vellavia.Crm.CompanyInformation.ShareCountryConfigurationPlugin", "message": "Create",
                  "businessUnitId": "00000000-0000-0000-0000-0000000000b0",
                  "records": [
                    { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b1", "attributes": { "parentbusinessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b0" } } },
                    { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b2", "attributes": { "parentbusinessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b1" } } },
                    { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b3", "attributes": { "parentbusinessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b0" } } },
                    { "logicalName": "team", "id": "00000000-0000-0000-0000-0000000000f0", "attributes": { "isdefault": true, "businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b0" } } },
                    { "logicalName": "team", "id": "00000000-0000-0000-0000-0000000000f1", "attributes": { "isdefault": true, "businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b1" } } },
                    { "logicalName": "team", "id": "00000000-0000-0000-0000-0000000000f2", "attributes": { "isdefault": true, "businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b2" } } },
                    { "logicalName": "team", "id": "00000000-0000-0000-0000-0000000000f3", "attributes": { "isdefault": true, "businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b3" } } },
                    { "logicalName": "team", "id": "00000000-0000-0000-0000-0000000000f4", "attributes": { "isdefault": false, "businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b1" } } },
                    { "logicalName": "vellavia_companyinformationcountry", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "vellavia_uk": true,
                      "vellavia_businessunitid": { "logicalName": "businessunit", "id": "00000000-0000-0000-0000-0000000000b1" } } } ],
                  "inputs": { "Target": { "logicalName": "vellavia_companyinformationcountry", "id": "00000000-0000-0000-0000-0000000000c1", "attributes": { "vellavia_uk": true } } } }
                """);

            Assert.Null(result.Error);
            // The shares are read back after the run through the same context's service, which
            // shows they were actually granted rather than just requested.
            var shared = (RetrieveSharedPrincipalsAndAccessResponse)result.Context.GetOrganizationService().Execute(new RetrieveSharedPrincipalsAndAccessRequest
            {
                Target = new EntityReference("vellavia_companyinformationcountry", new Guid("00000000-0000-0000-0000-0000000000c1"))
            });
            // Only entries whose mask is exactly ReadAccess are kept. Ids are compared as strings
            // sorted by OrderBy, which matches the expected order f1 then f2.
            Assert.Equal(new[] { "00000000-0000-0000-0000-0000000000f1", "00000000-0000-0000-0000-0000000000f2" },
                shared.PrincipalAccesses.Where(a => a.AccessMask == AccessRights.ReadAccess).Select(a => a.Principal.Id.ToString()).OrderBy(id => id));
        }
    }
}
