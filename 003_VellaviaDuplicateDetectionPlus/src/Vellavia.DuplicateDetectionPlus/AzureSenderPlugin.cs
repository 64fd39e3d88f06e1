/*
 * Runs when a batch duplicate-detection job is created and forwards the event to an external web
 * service. It works as the system user: it loads the global configuration through
 * OrganizationServiceHelper, writes a fresh verification token to it, and throws when that
 * configuration is absent. When a job is created, it also checks that the job's rule can be merged
 * and that the organisation is authorised for batch use. Only then does it call PostBatchAction on
 * ValidateCrmConnection. Each failed check throws InvalidPluginExecutionException, which stops the
 * operation and shows the message to the user.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.Models;
using Vellavia.DuplicateDetectionPlus.ValidateCrmConnectionWS;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    public class AzureSenderPlugin : IPlugin
    {
        /// <summary>
        /// Matching entity types in this list need no merge configuration record; every other type
        /// must have an active vellavia_entitymergeconfiguration whose name is that type.
        /// </summary>
        static string[] MergeableEntities = new string[] { "account", "contact", "lead", "incident" };

        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));

            // A null user id gives a service that runs as the system user rather than as the
            // caller.
            IOrganizationService service = factory.CreateOrganizationService(null);

            Entity globalConfig = OrganizationServiceHelper.GetGlobalConfig(service);

            if (globalConfig != null)
            {
                // A new GUID is written on every run, before any check, whatever the message or
                // entity.
                globalConfig["vellavia_verificationtoken"] = Guid.NewGuid().ToString();

                service.Update(globalConfig);

                if (context.MessageName == "Create" && context.PrimaryEntityName == "vellavia_batchduplicatedetectionjob")
                {
                    Entity entity = (Entity)context.InputParameters["Target"];

                    EntityReference deduperuleset = entity.GetAttributeValue<EntityReference>("vellavia_deduperuleset");

                    // The job's vellavia_deduperuleset lookup holds the id of a
                    // vellavia_dedupeplusconfiguration record, and that record's matching entity
                    // type decides whether a merge rule is required.
                    Entity ruleConfig = service.Retrieve("vellavia_dedupeplusconfiguration", deduperuleset.Id, new ColumnSet("vellavia_matchingentitytype"));

                    // if the matching entity isn't one of the natively mergeable entities
                    if (!MergeableEntities.Contains(ruleConfig.GetAttributeValue<string>("vellavia_matchingentitytype")))
                    {
                        QueryExpression getMergeConfiguration = new QueryExpression("vellavia_entitymergeconfiguration");
                        getMergeConfiguration.Criteria.AddCondition("vellavia_name", ConditionOperator.Equal, ruleConfig.GetAttributeValue<string>("vellavia_matchingentitytype"));
                        // Only active merge configurations (statecode 0) count.
                        getMergeConfiguration.Criteria.AddCondition("statecode", ConditionOperator.Equal, 0);
                        EntityCollection mergeConfig = service.RetrieveMultiple(getMergeConfiguration);

                        // check if there's a merge configuration to use
                        if (!mergeConfig.Entities.Any())
                        {
                            throw new InvalidPluginExecutionException("Please make a Merge+ rule for " + ruleConfig.GetAttributeValue<string>("vellavia_matchingentitytype") + " in order to proceed.");
                        }
                    }

                    var authentication = new AuthenticationObject(context, service, globalConfig);

                    if (!authentication.BatchAuthorised)
                    {
                        throw new InvalidPluginExecutionException("Your account has not been authorised to use the batch service.");
                    }
                }
            }
            else
            {
                throw new InvalidPluginExecutionException("Solution is not configured. Please complete the configuration section of the vellavia duplicare solution");
            }


            // Any exception in this block is caught and rethrown with the exception text added to
            // the message, including the one thrown below for an unsuccessful status.
            try
            {
                ValidateCrmConnection crmConnection = new ValidateCrmConnection();
                Status status = crmConnection.PostBatchAction(context.OrganizationId.ToString(), context.MessageName, context.PrimaryEntityName, context.PrimaryEntityId.ToString());

                if (!status.Success)
                {
                    throw new InvalidPluginExecutionException("Error contacting Vellavia to process batch job. Please wait a few minutes and try again");
                }
            }
            catch (Exception e)
            {
                throw new InvalidPluginExecutionException(string.Format("Error contacting Vellavia to process batch job. Please wait a few minutes and try again. Exception: {0}", e));
            }
        }
    }
}
