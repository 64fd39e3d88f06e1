/*
 * Narrows RetrieveMultiple queries for a user who has a consent configuration asking for
 * marketing-list filtering, erased-record filtering or both. Execute looks up that user's
 * configuration with the system service. It then turns the incoming query, whether
 * QueryExpression, QueryByAttribute or FetchXML, into one QueryExpression. FilterMarketingLists
 * adds opt-in joins and an OR filter for lead and contact queries that join list members. The
 * FilterErasedRecords overloads add a statuscode exclusion to the root criteria and to first-level
 * links. The rewritten query is stored back into the incoming parameters.
 */
namespace Vellavia.ConsentManager {
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;
    using Messages = Microsoft.Xrm.Sdk.Messages;
    using Microsoft.Crm.Sdk.Messages;
    using Microsoft.Xrm.Sdk.Messages;

    public class RetriveMultipleInterceptionPlugin : IPlugin {
        public void Execute(IServiceProvider serviceProvider) {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            // The configuration lookup below is itself a RetrieveMultiple and triggers this plugin
            // again one level deeper. This check ends that recursion and also leaves queries
            // issued by other plugins untouched.
            if(context.Depth > 1) return;

            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            // The user service converts FetchXML for the caller, while the system service reads
            // configuration, lists, processing grounds and consentables whatever the caller's
            // privileges.
            var userOrg = factory.CreateOrganizationService(context.UserId);
            var systemOrg = factory.CreateOrganizationService(null);
            try {
                // If several configurations match the user, only the first returned is used; with
                // none the query passes through unchanged.
                var config = systemOrg.RetrieveMultiple(new QueryExpression("vellavia_userconsentconfiguration") {
                    ColumnSet = new ColumnSet("vellavia_filtermarketinglists", "vellavia_filtererasedrecords"),
                    Criteria = new FilterExpression(LogicalOperator.And) {
                        Conditions = {
                            new ConditionExpression("vellavia_user", ConditionOperator.Equal, context.UserId)
                        }
                    }
                }).Entities.FirstOrDefault();

                if(config == null) return;

                // Each feature is on only when its option value is exactly 888880000; a missing
                // value compares as null and counts as off.
                var filterByMarketingLists = config.GetAttributeValue<OptionSetValue>("vellavia_filtermarketinglists")?.Value == 888880000;
                var filterErasedRecords = config.GetAttributeValue<OptionSetValue>("vellavia_filtererasedrecords")?.Value == 888880000;

                if(!filterByMarketingLists && !filterErasedRecords) return;

                // The request wraps context.InputParameters, so reading Query gets the incoming
                // query and setting it later changes what the platform executes.
                var request = new Messages.RetrieveMultipleRequest() {
                    Parameters = context.InputParameters
                };

                var queryExpression = request.Query as QueryExpression;
                if(queryExpression == null) {
                    var queryByAttribute = request.Query as QueryByAttribute;
                    if(queryByAttribute != null) {
                        // QueryByAttribute pairs Attributes[i] with Values[i] by index; each pair
                        // becomes an equality condition in the default AND criteria, keeping
                        // columns, top count, paging and orders.
                        queryExpression = new QueryExpression(queryByAttribute.EntityName) {
                            ColumnSet = queryByAttribute.ColumnSet,
                            TopCount = queryByAttribute.TopCount,
                            PageInfo = queryByAttribute.PageInfo
                        };
                        queryExpression.Orders.AddRange(queryByAttribute.Orders);
                        for(int i = 0; i < queryByAttribute.Attributes.Count; i++) {
                            queryExpression.Criteria.AddCondition(queryByAttribute.Attributes[i], ConditionOperator.Equal, queryByAttribute.Values[i]);
                        }
                    } else {
                        // Any query that is neither form is cast as a FetchExpression and
                        // converted by the server under the calling user.
                        var fetchXmlToQueryRequest = new Microsoft.Crm.Sdk.Messages.FetchXmlToQueryExpressionRequest() {
                            FetchXml = ((FetchExpression)request.Query).Query,
                        };
                        queryExpression = ((Microsoft.Crm.Sdk.Messages.FetchXmlToQueryExpressionResponse)userOrg.Execute(fetchXmlToQueryRequest)).Query;
                    }
                }

                if(filterByMarketingLists) FilterMarketingLists(systemOrg, queryExpression);
                if(filterErasedRecords) FilterErasedRecords(queryExpression);

                // Without this assignment the filters built above would only exist on a local copy
                // and the platform would run the original query.
                request.Query = queryExpression;

            } catch(InvalidPluginExecutionException) {
                throw;
            } catch(Exception e) {
                // Other failures are rethrown as InvalidPluginExecutionException, with the stack
                // trace as the message and the original as inner exception.
                throw new InvalidPluginExecutionException(e.StackTrace, e);
            }
        }
        /// <summary>
        /// Acts only on lead or contact queries that link directly to listmember; nested links
        /// under other joins are not searched.
        /// </summary>
        private static void FilterMarketingLists(IOrganizationService systemOrg, QueryExpression queryExpression) {
            if(queryExpression.EntityName != "lead" && queryExpression.EntityName != "contact") return;

            var listMemberLinks = queryExpression.LinkEntities.Where(c => c.LinkToEntityName == "listmember").ToArray();
            if(!listMemberLinks.Any()) return;

            var listIds = new List<Guid>();
            foreach(var link in listMemberLinks) {
                // Guid values of listid conditions are gathered both from the listmember link and
                // from a list link nested under it, so either way of naming the list is caught.
                listIds.AddRange(link.LinkCriteria.Conditions.Where(c => c.AttributeName == "listid").SelectMany(c => c.Values.OfType<Guid>()));
                
                var listLink = link.LinkEntities.FirstOrDefault(l => l.LinkToEntityName == "list");
                if(listLink != null) {
                    listIds.AddRange(listLink.LinkCriteria.Conditions.Where(c => c.AttributeName == "listid").SelectMany(c => c.Values.OfType<Guid>()));
                }
            }

            var illegal = false;
            var consentablesInUse = new HashSet<Guid>();
            foreach(var listId in listIds) {
                // A list id given twice is retrieved twice, but the HashSet below keeps each
                // required consentable once.
                var list = systemOrg.Retrieve("list", listId, new ColumnSet("vellavia_dataprocessinggrounds"));
                if(list.GetAttributeValue<EntityReference>("vellavia_dataprocessinggrounds") != null) {
                    var processingGrounds = systemOrg.Retrieve("vellavia_dataprocessinggrounds", list.GetAttributeValue<EntityReference>("vellavia_dataprocessinggrounds").Id, new ColumnSet("vellavia_processinggrounds", "vellavia_requiredconsentable"));
                    // The flag is OR-combined over every list, so one list whose processing
                    // grounds value is 888880000 affects the filter for all consentables.
                    illegal |= processingGrounds.GetAttributeValue<OptionSetValue>("vellavia_processinggrounds")?.Value == 888880000;
                    if(processingGrounds.GetAttributeValue<EntityReference>("vellavia_requiredconsentable") != null) {
                        var consentableId = processingGrounds.GetAttributeValue<EntityReference>("vellavia_requiredconsentable").Id;
                        consentablesInUse.Add(consentableId);
                    }
                }
            }

            // Lists without processing grounds, or grounds without a required consentable, leave
            // the query unchanged.
            if(!consentablesInUse.Any()) return;

            var entityShortName = queryExpression.EntityName.ToLower();
            var filter = new FilterExpression() {
                FilterOperator = LogicalOperator.Or
            };

            foreach(var guid in consentablesInUse) {
                var guidChain = new List<Guid>() {
                    guid
                };
                var more = true;
                var current = guid;
                // Builds the chain from the required consentable up through each parent until one
                // has no parent, e.g. [A, P] when A's parent is P and P has none.
                do {
                    var consentable = systemOrg.Retrieve("vellavia_consentable", current, new ColumnSet("vellavia_parentconsentable"));
                    if(consentable.GetAttributeValue<EntityReference>("vellavia_parentconsentable") == null) {
                        more = false;
                        break;
                    }
                    var guidParent = consentable.GetAttributeValue<EntityReference>("vellavia_parentconsentable").Id;
                    guidChain.Add(guidParent);
                    current = guidParent;
                } while(more);

                foreach(var id in guidChain) {
                    // Each left outer join pulls the record's opt-in row for one consentable in
                    // the chain. The alias is that consentable's id in N format, 32 hex digits
                    // without hyphens, so the conditions below can address it.
                    var optInOutLink = new LinkEntity() {
                        JoinOperator = JoinOperator.LeftOuter,
                        LinkFromEntityName = entityShortName,
                        LinkToEntityName = "vellavia_optinout",
                        LinkFromAttributeName = entityShortName + "id",
                        LinkToAttributeName = "vellavia_" + entityShortName + "id",
                        EntityAlias = string.Format("vellavia_optinout_{0:N}", id),

                        Columns = new ColumnSet("vellavia_optin"),
                        LinkCriteria = new FilterExpression() {
                            FilterOperator = LogicalOperator.And,
                            Conditions = {
                                new ConditionExpression("vellavia_consentableid", ConditionOperator.Equal, id)
                            }
                        }
                    };

                    // Chains of different consentables can share ancestors, and the alias check
                    // stops the same join being added twice.
                    if(queryExpression.LinkEntities.All(l => l.EntityAlias != optInOutLink.EntityAlias))
                        queryExpression.LinkEntities.Add(optInOutLink);
                }

                // For chain [A, P] this yields (A.optin = true) OR (A.optin null AND P.optin =
                // true). The nearest consentable with an opt-in value decides, so an explicit
                // false on A excludes the record even if P is true.
                for(int i = 0; i < guidChain.Count; i++) {
                    var allTrueExceptOne = new FilterExpression() {
                        FilterOperator = LogicalOperator.And
                    };
                    for(int j = 0; j <= i; j++) {
                        if(j < i) {
                            allTrueExceptOne.AddCondition(string.Format("vellavia_optinout_{0:N}", guidChain[j]), "vellavia_optin", ConditionOperator.Null);
                        } else {
                            allTrueExceptOne.AddCondition(string.Format("vellavia_optinout_{0:N}", guidChain[j]), "vellavia_optin", ConditionOperator.Equal, true);
                        }
                    }
                    filter.Filters.Add(allTrueExceptOne);
                }

                // Unless a list's grounds set the flag, records with no opt-in value anywhere in
                // the chain, e.g. A null AND P null, are also kept.
                if(!illegal) {
                    var allFalse = new FilterExpression() {
                        FilterOperator = LogicalOperator.And
                    };
                    allFalse.Conditions.AddRange(guidChain.Select(id => new ConditionExpression(string.Format("vellavia_optinout_{0:N}", id), "vellavia_optin", ConditionOperator.Null)));
                    filter.Filters.Add(allFalse);
                }
            }

            // An AND root criteria takes the OR group as a child. An OR root is wrapped with the
            // group in a new AND, so existing conditions are not loosened.
            if(queryExpression.Criteria.FilterOperator == LogicalOperator.And) {
                queryExpression.Criteria.Filters.Add(filter);
            } else {
                var replace = new FilterExpression() {
                    FilterOperator = LogicalOperator.And
                };
                replace.Filters.Add(queryExpression.Criteria);
                replace.Filters.Add(filter);
                queryExpression.Criteria = replace;
            }
        }
        /// <summary>
        /// Lead and contact root criteria get the statuscode exclusion, and each first-level link
        /// gets the same treatment in its link criteria.
        /// </summary>
        private static void FilterErasedRecords(QueryExpression queryExpression) {
            if(queryExpression.EntityName == "lead" || queryExpression.EntityName == "contact") {
                queryExpression.Criteria = FilterErasedRecords(queryExpression.Criteria);
            }

            foreach(var link in queryExpression.LinkEntities) {
                FilterErasedRecords(link);
            }
        }
        /// <summary>
        /// Only this link's own criteria change; links nested beneath it are not visited.
        /// </summary>
        private static void FilterErasedRecords(LinkEntity linkEntity) {
            if(linkEntity.LinkToEntityName == "lead" || linkEntity.LinkToEntityName == "contact") {
                linkEntity.LinkCriteria = FilterErasedRecords(linkEntity.LinkCriteria);
            }
        }
        /// <summary>
        /// A null filter becomes a new AND holding only the exclusion. An AND filter gets the
        /// condition appended in place. An OR filter such as (a OR b) is wrapped as statuscode ≠
        /// 888880000 AND (a OR b).
        /// </summary>
        private static FilterExpression FilterErasedRecords(FilterExpression filter) {
            if(filter == null) {
                return new FilterExpression(LogicalOperator.And) {
                    Conditions = {
                        new ConditionExpression("statuscode", ConditionOperator.NotEqual, 888880000)
                    }
                };
            }
            if(filter.FilterOperator == LogicalOperator.And) {
                filter.AddCondition("statuscode", ConditionOperator.NotEqual, 888880000);
                return filter;
            }

            return new FilterExpression(LogicalOperator.And) {
                Conditions = {
                        new ConditionExpression("statuscode", ConditionOperator.NotEqual, 888880000)
                    },
                Filters = {
                    filter
                }
            };
        }
    }
}
