/*
 * Looks up plugin registration records: the registered plugin type for a .NET class, an SDK
 * message by name, the message filter that ties a message to an entity, and the steps of a plugin
 * type for one message and entity. Each lookup reads only one column.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus
{
    internal static class PluginRegistration
    {
        public static Entity GetPluginType<T>(IOrganizationService org)
        {
            var query = new QueryByAttribute("plugintype");
            query.ColumnSet = new ColumnSet("plugintypeid");
            query.Attributes.Add("typename");
            query.Values.Add(typeof(T).FullName);

            // First() throws when no plugin type with the class's full name is registered, so the
            // caller gets an exception instead of null.
            var type = org.RetrieveMultiple(query).Entities.First();

            return type;
        }

        public static Entity GetMessage(IOrganizationService org, string name)
        {
            var query = new QueryByAttribute("sdkmessage");
            query.ColumnSet = new ColumnSet("sdkmessageid");
            query.Attributes.Add("name");
            query.Values.Add(name);

            var type = org.RetrieveMultiple(query).Entities.First();

            return type;
        }

        public static Entity GetMessageFilter(IOrganizationService org, string messageName, string entityName)
        {
            var query = new QueryByAttribute("sdkmessagefilter");
            query.ColumnSet = new ColumnSet("sdkmessagefilterid");
            query.Attributes.AddRange("primaryobjecttypecode", "sdkmessageid");
            // Resolves the message ID first, then matches the filter on both the entity name and
            // that ID.
            query.Values.AddRange(entityName, GetMessage(org, messageName).Id);

            var type = org.RetrieveMultiple(query).Entities.First();

            return type;
        }

        public static EntityCollection GetPluginSteps<T>(IOrganizationService org, string entityType, string messageName)
        {
            var query = new QueryByAttribute("sdkmessageprocessingstep");

            // Only ismanaged is read, and the returned collection may be empty.
            query.ColumnSet = new ColumnSet("ismanaged");

            query.AddAttributeValue("plugintypeid", GetPluginType<T>(org).Id);

            query.AddAttributeValue("sdkmessagefilterid", GetMessageFilter(org, messageName, entityType).Id);

            return org.RetrieveMultiple(query);
        }

        /// <summary>
        /// Stage values written into a step's stage column.
        /// </summary>
        public const int PreValidationStage = 10;
        public const int PreOperationStage = 20;
        public const int PostOperationStage = 40;
    }
}
