// Host stand-in (Dynamics 365 can't be had here): RetrieveUserPrivileges and RetrievePrincipalAttributePrivileges,
// which FakeXrmEasy does not execute, answered from the organisation's security records: a user's roles
// (systemuserroles), their privileges (roleprivileges), and the field permissions (fieldpermission) of the
// field security profiles the user is in (systemuserprofiles).
using System;
using System.Linq;
using System.Numerics;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public class RetrieveUserPrivilegesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveUserPrivilegesRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveUserPrivilegesRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var userId = ((RetrieveUserPrivilegesRequest)request).UserId;
            var businessUnit = ctx.CreateQuery("systemuser").Where(u => u.Id == userId).AsEnumerable()
                .Select(u => u.GetAttributeValue<EntityReference>("businessunitid")?.Id ?? Guid.Empty).FirstOrDefault();
            var roles = ctx.CreateQuery("systemuserroles").AsEnumerable()
                .Where(r => r.GetAttributeValue<Guid>("systemuserid") == userId).Select(r => r.GetAttributeValue<Guid>("roleid")).ToList();
            // privilegedepthmask: 1 user, 2 business unit, 4 parent-child business units, 8 organisation
            var privileges = ctx.CreateQuery("roleprivileges").AsEnumerable()
                .Where(p => roles.Contains(p.GetAttributeValue<Guid>("roleid")))
                .Select(p => new RolePrivilege((PrivilegeDepth)BitOperations.Log2((uint)p.GetAttributeValue<int>("privilegedepthmask")), p.GetAttributeValue<Guid>("privilegeid"), businessUnit))
                .ToArray();
            return new RetrieveUserPrivilegesResponse { Results = { ["RolePrivileges"] = privileges } };
        }
    }

    public class RetrievePrincipalAttributePrivilegesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrievePrincipalAttributePrivilegesRequest;

        public Type GetResponsibleRequestType() => typeof(RetrievePrincipalAttributePrivilegesRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var principal = ((RetrievePrincipalAttributePrivilegesRequest)request).Principal;
            // Only systemuserprofiles is read, so a team as principal, or a profile a user holds
            // through a team, grants nothing here, while Dynamics 365 counts team field security
            // profiles.
            var profiles = ctx.CreateQuery("systemuserprofiles").AsEnumerable()
                .Where(p => p.GetAttributeValue<Guid>("systemuserid") == principal.Id).Select(p => p.GetAttributeValue<Guid>("fieldsecurityprofileid")).ToList();
            var metadata = ctx.CreateMetadataQuery().ToList();
            int Allowed(Entity permission, string name) => permission.GetAttributeValue<OptionSetValue>(name)?.Value ?? 0;
            var privileges = ctx.CreateQuery("fieldpermission").AsEnumerable()
                .Where(p => profiles.Contains(p.GetAttributeValue<EntityReference>("fieldsecurityprofileid")?.Id ?? Guid.Empty))
                .Select(p => new
                {
                    Attribute = metadata.FirstOrDefault(e => e.LogicalName == p.GetAttributeValue<string>("entityname"))?.Attributes
                        .FirstOrDefault(a => a.LogicalName == p.GetAttributeValue<string>("attributelogicalname")),
                    Permission = p
                })
                .Where(p => p.Attribute?.MetadataId != null)
                .GroupBy(p => p.Attribute.MetadataId.Value) // a user in several profiles has the widest of their permissions
                .Select(g => new AttributePrivilege(g.Key,
                    g.Max(p => Allowed(p.Permission, "cancreate")), g.Max(p => Allowed(p.Permission, "canread")), g.Max(p => Allowed(p.Permission, "canupdate"))))
                .ToList();
            return new RetrievePrincipalAttributePrivilegesResponse { Results = { ["AttributePrivileges"] = new AttributePrivilegeCollection(privileges) } };
        }
    }
}
