/*
 * Serves a custom action that checks a sort specification string against an entity's metadata. It
 * parses the string into a list of sorts and type-checks each sort expression. Every expression
 * must yield a type implementing IComparable. The result goes to the "Error" output parameter, as
 * an empty string on success or the message of the first exception raised inside the try block.
 */
using System;
using Vellavia.Query.Engine;
using Vellavia.Query.Engine.Model;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ValidateSortAction: IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(executionContext.UserId);

            var metadataCache = new MetadataCache(systemOrg); 

            string targetName = (string) executionContext.InputParameters["TargetName"];
            string sortString = (string) executionContext.InputParameters["Sort"];

            try
            {
                // Check params
                if (string.IsNullOrEmpty(targetName))
                    throw new ApplicationException("TargetName is required");

                if (string.IsNullOrEmpty(sortString))
                    throw new ApplicationException("Sort is required");

                // Parse sort & check return type is compatible
                ISorts sort = QueriesParser.ParseSorts(sortString);
                if (sort == null)
                    throw new ApplicationException("Unknown error parsing expression");

                EntityMetadata targetMetadata = metadataCache.GetEntityMetadata(targetName);
                if (targetMetadata == null)
                    throw new ApplicationException("Unknown entity type " + targetName);

                MetadataExpressionEnvironment env = new MetadataExpressionEnvironment(targetMetadata);
                // Sorts are checked in order, and the first failing one ends validation with its
                // message. An empty list passes.
                foreach (Vellavia.Query.Engine.Model.ISort s in sort)
                {
                    Type returnType = s.Expression.CheckTypes(env);
                    if (returnType == null)
                        throw new ApplicationException("Expression does not return a value");
                    // Sorting needs values that can be ordered. Int32, String and DateTime
                    // implement IComparable and pass, while a result type without it is rejected
                    // with its name in the message.
                    if (!typeof(IComparable).IsAssignableFrom(returnType))
                        throw new ApplicationException("Expression returns value of type " + returnType.Name + ", expected value of type IComparable");
                }

                executionContext.OutputParameters["Error"] = "";
            }
            catch (Exception ex)
            {
                executionContext.OutputParameters["Error"] = ex.Message;
            }
        }
    }
}
