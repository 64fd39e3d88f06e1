/*
 * Serves a custom action that checks whether an expression string is valid for a given entity and
 * returns a given type. The inputs are checked in order: the required parameters, the expected
 * type name, parsing, the entity metadata, and then the expression's type against that metadata.
 * The outcome goes to the "Error" output parameter, as an empty string on success or as the
 * message of the first exception raised inside the try block.
 */
using System;
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Utilities.D365.Metadata;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ValidateExpressionAction : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(executionContext.UserId);

            var metadataCache = new MetadataCache(systemOrg); 

            string targetName = (string) executionContext.InputParameters["TargetName"];
            string expressionString = (string) executionContext.InputParameters["Expression"];
            string expectedTypeString = (string) executionContext.InputParameters["ExpectedType"];

            try
            {
                // Check params
                if (string.IsNullOrEmpty(targetName))
                    throw new ApplicationException("TargetName is required");

                if (string.IsNullOrEmpty(expressionString))
                    throw new ApplicationException("Expression is required");

                if (string.IsNullOrEmpty(expectedTypeString))
                    throw new ApplicationException("ExpectedType is required");


                // The name is resolved without throwing. A name such as "System.String" resolves,
                // while types from other assemblies need an assembly-qualified name; an unresolved
                // name yields null and the error below.
                Type expectedReturnType = Type.GetType(expectedTypeString, false);
                if (expectedReturnType == null)
                    throw new ApplicationException("Unknown type " + expectedTypeString);

                // Parse expression & check return type is compatible
                IExpression expr = ExpressionsParser.Parse(expressionString, false);
                if (expr == null)
                    throw new ApplicationException("Unknown error parsing expression");

                EntityMetadata targetMetadata = metadataCache.GetEntityMetadata(targetName);
                if (targetMetadata == null)
                    throw new ApplicationException("Unknown entity type "+targetName);

                MetadataExpressionEnvironment env = new MetadataExpressionEnvironment(targetMetadata);
                // The environment built from the entity's metadata lets the expression resolve its
                // field references and report its result type.
                Type returnType = expr.CheckTypes(env);
                if (returnType == null)
                    throw new ApplicationException("Expression does not return a value");
                // Assignability lets a narrower result pass. For example, an expected Object
                // accepts an Int32 result, but an expected String rejects it.
                if(!expectedReturnType.IsAssignableFrom(returnType))
                    throw new ApplicationException("Expression returns value of type " + returnType.Name + ", expected value of type " + expectedReturnType.Name);

                executionContext.OutputParameters["Error"] = "";
            }
            catch (Exception ex)
            {
                executionContext.OutputParameters["Error"] = ex.Message;
            }
        }
    }
}
