// Host stand-in (Dynamics 365 can't be had here): PublishDuplicateRule, UnpublishDuplicateRule and RetrieveDuplicates,
// which FakeXrmEasy does not execute, on the organisation's duplicaterule and duplicaterulecondition records. Publishing
// makes a rule active and published at once (CRM does it in a system job), unpublishing inactive and unpublished; the
// duplicates of a record are the records of the matching entity that meet every condition of a published rule from the
// record's entity to that one.
using System;
using System.Linq;
using FakeXrmEasy.Abstractions;
using FakeXrmEasy.Abstractions.FakeMessageExecutors;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;

namespace CrmHost
{
    public class PublishDuplicateRuleExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is PublishDuplicateRuleRequest;

        public Type GetResponsibleRequestType() => typeof(PublishDuplicateRuleRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            // statecode 1 active, statuscode 2 published
            var rule = new Entity("duplicaterule", ((PublishDuplicateRuleRequest)request).DuplicateRuleId) { ["statecode"] = new OptionSetValue(1), ["statuscode"] = new OptionSetValue(2) };
            ctx.GetOrganizationService().Update(rule);
            return new PublishDuplicateRuleResponse();
        }
    }

    public class UnpublishDuplicateRuleExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is UnpublishDuplicateRuleRequest;

        public Type GetResponsibleRequestType() => typeof(UnpublishDuplicateRuleRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            // statecode 0 inactive, statuscode 0 unpublished
            var rule = new Entity("duplicaterule", ((UnpublishDuplicateRuleRequest)request).DuplicateRuleId) { ["statecode"] = new OptionSetValue(0), ["statuscode"] = new OptionSetValue(0) };
            ctx.GetOrganizationService().Update(rule);
            return new UnpublishDuplicateRuleResponse();
        }
    }

    /// <summary>
    /// The record's values are those given over those stored. A condition (exact match, the only operator read) is met
    /// when the values are equal, text ignoring case; with ignoreblankvalues a blank value meets none.
    /// </summary>
    public class RetrieveDuplicatesExecutor : IFakeMessageExecutor
    {
        public bool CanExecute(OrganizationRequest request) => request is RetrieveDuplicatesRequest;

        public Type GetResponsibleRequestType() => typeof(RetrieveDuplicatesRequest);

        public OrganizationResponse Execute(OrganizationRequest request, IXrmFakedContext ctx)
        {
            var retrieve = (RetrieveDuplicatesRequest)request;
            var given = retrieve.BusinessEntity;
            var record = new Entity(given.LogicalName, given.Id);
            var stored = given.Id == Guid.Empty ? null : ctx.CreateQuery(given.LogicalName).FirstOrDefault(e => e.Id == given.Id);
            record.Attributes.AddRange(stored?.Attributes ?? new AttributeCollection());
            foreach (var value in given.Attributes)
            {
                record[value.Key] = value.Value;
            }

            var rules = ctx.CreateQuery("duplicaterule").AsEnumerable()
                .Where(r => r.GetAttributeValue<OptionSetValue>("statuscode")?.Value == 2
                    && r.GetAttributeValue<string>("baseentityname") == record.LogicalName && r.GetAttributeValue<string>("matchingentityname") == retrieve.MatchingEntityName)
                .Select(r => (Rule: r, Conditions: ctx.CreateQuery("duplicaterulecondition").AsEnumerable()
                    .Where(c => c.GetAttributeValue<EntityReference>("regardingobjectid")?.Id == r.Id).ToList()))
                .Where(r => r.Conditions.Count > 0)
                .ToList();
            var duplicates = ctx.CreateQuery(retrieve.MatchingEntityName).AsEnumerable()
                .Where(candidate => candidate.Id != record.Id)
                .Where(candidate => rules.Any(r =>
                    (!r.Rule.GetAttributeValue<bool>("excludeinactiverecords") || (candidate.GetAttributeValue<OptionSetValue>("statecode")?.Value ?? 0) == 0)
                    && r.Conditions.All(c => Meets(c, record, candidate))))
                .ToList();

            var paging = retrieve.PagingInfo;
            var skip = paging == null || paging.Count <= 0 ? 0 : (Math.Max(paging.PageNumber, 1) - 1) * paging.Count;
            var page = duplicates.Skip(skip).Take(paging == null || paging.Count <= 0 ? duplicates.Count : paging.Count).ToList();
            var collection = new EntityCollection(page) { EntityName = retrieve.MatchingEntityName, MoreRecords = skip + page.Count < duplicates.Count };
            return new RetrieveDuplicatesResponse { Results = { ["DuplicateCollection"] = collection } };
        }

        static bool Meets(Entity condition, Entity record, Entity candidate)
        {
            var operatorCode = condition.GetAttributeValue<OptionSetValue>("operatorcode")?.Value ?? 0;
            if (operatorCode != 0)
            {
                throw new NotSupportedException("Duplicate rule condition operator " + operatorCode);
            }
            var value = record.GetAttributeValue<object>(condition.GetAttributeValue<string>("baseattributename"));
            var other = candidate.GetAttributeValue<object>(condition.GetAttributeValue<string>("matchingattributename") ?? condition.GetAttributeValue<string>("baseattributename"));
            if (IsBlank(value) || IsBlank(other))
            {
                return !condition.GetAttributeValue<bool>("ignoreblankvalues") && IsBlank(value) && IsBlank(other);
            }
            return value is string text ? string.Equals(text, other as string, StringComparison.OrdinalIgnoreCase) : Equals(value, other);
        }

        static bool IsBlank(object value) => value == null || value is string text && text.Length == 0;
    }
}
