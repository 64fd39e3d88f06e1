/*
 * Turns the RetriveMultipleInterceptionPlugin RetrieveMultiple step on or off according to the
 * consent configurations. It is on while at least one active configuration asks for marketing-list
 * or erased-record filtering, and off when none does. Because the interception plugin already
 * returns early for users without such a configuration, disabling the step saves that lookup on
 * every query.
 */
namespace Vellavia.ConsentManager {
    using System;
    using System.Linq;

    using Microsoft.Xrm.Sdk;
    using Microsoft.Xrm.Sdk.Query;

    public class UserConfigPlugin : IPlugin {
        public void Execute(IServiceProvider serviceProvider) {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var userOrg = factory.CreateOrganizationService(context.UserId);

            // Only active configurations (statecode 0) with either option set to 888880000 count.
            // The query runs as the calling user, so only configurations that user can read are
            // seen.
            var consentConfigs = userOrg.RetrieveMultiple(new QueryExpression("vellavia_userconsentconfiguration") {
                ColumnSet = new ColumnSet("vellavia_filtermarketinglists", "vellavia_filtererasedrecords", "statecode"),
                Criteria = new FilterExpression() {
                    Conditions = {
                        new ConditionExpression("statecode", ConditionOperator.Equal, 0)
                    },
                    Filters = {
                        new FilterExpression(LogicalOperator.Or) {
                            Conditions = {
                                new ConditionExpression("vellavia_filtermarketinglists", ConditionOperator.Equal, 888880000),
                                new ConditionExpression("vellavia_filtererasedrecords", ConditionOperator.Equal, 888880000)
                            }
                        }
                    }
                }
            }).Entities.ToDictionary(e => e.Id);

            if(consentConfigs.Any()) {
                EnableStep(userOrg, enable: true);
            } else {
                EnableStep(userOrg, enable: false);
            }
        }
        private void EnableStep(IOrganizationService org, bool enable) {
            var type = org.GetPluginType<RetriveMultipleInterceptionPlugin>();
            var message = org.GetMessage("RetrieveMultiple");
            // The step is found by plugin type and message with no further filter.
            var step = org.GetStep(type, message, null);

            // The step is updated only when its state must change: enabled (statecode 0,
            // statuscode 1) becomes disabled (1, 2) and back. A step already in the wanted state
            // is left alone, so no update is made.
            if(step.GetAttributeValue<OptionSetValue>("statecode").Value == 0 && !enable) {
                step["statecode"] = new OptionSetValue(1);
                step["statuscode"] = new OptionSetValue(2);
                org.Update(step);
            } else if(step.GetAttributeValue<OptionSetValue>("statecode").Value == 1 && enable) {
                step["statecode"] = new OptionSetValue(0);
                step["statuscode"] = new OptionSetValue(1);
                org.Update(step);
            }
        }
    }
}
