/*
 * Runs on create or update of an erasure configuration record. It keeps UpdateHashFieldsPlugin's
 * Update and Create step registrations for the configured entity in line with that configuration.
 * Attributes configured as Hash become the Update step's filtering attributes. Both steps are
 * enabled when there is at least one such attribute and disabled when there are none. Renaming is
 * refused because the name decides which entity's steps are changed.
 */
using System;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Vellavia.ConsentManager.ErasureConfig.Attribute;
using System.Collections.Generic;
using System.Linq;

namespace Vellavia.ConsentManager
{
    public class ErasureConfigPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext) serviceProvider.GetService(typeof (IPluginExecutionContext));
            var organisationServiceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof (IOrganizationServiceFactory));
            // Deliberately impersonating the user here. Because this plugin modifies plugin registrations,
            // the organisation service created with null would post changes with the SYSTEM user. These cannot be
            // cleared up later when we log the GDPR erasure.
            IOrganizationService org = organisationServiceFactory.CreateOrganizationService(context.UserId);

            // The UpdateRequest only wraps the input parameters so that Target can be read as an
            // Entity. It is never executed.
            UpdateRequest request = new UpdateRequest();
            request.Parameters = context.InputParameters;
            Entity target = request.Target;
            var name = target.GetAttributeValue<string>("vellavia_name");
            if (context.MessageName == "Update")
            {
                // On update, the name comes from the pre-image registered as PreImage, because the
                // target holds only the changed columns.
                name = context.PreEntityImages["PreImage"].GetAttributeValue<string>("vellavia_name");
            }

            // This compares the incoming name with the stored one. Any change is refused.
            if ((context.MessageName == "Update" && target.Contains("vellavia_name") && target.GetAttributeValue<string>("vellavia_name") != name))
            {
                throw new InvalidPluginExecutionException("This entity is not renamable");
            }

            ErasureConfig.Entity config = ErasureConfig.Entity.LoadConfig(target.GetAttributeValue<string>("vellavia_configuration"));
            // When LoadConfig returns null, no step registration is touched.
            if (config is null)
            {
                return;
            }

            // Keeps only the attribute names whose configured erasure kind is Hash. For example,
            // two Hash attributes a and b give the string a,b below.
            List<string> hashFields = config.Attributes.Where(a => a.Value is Hash).Select(a => a.Key).ToList();

            Entity plugin = org.GetPluginType<UpdateHashFieldsPlugin>();

            foreach (var messageType in new[] { "Update", "Create" })
            {
                Entity message = org.GetMessage(messageType);
                Entity filter = org.GetMessageFilter(messageType, name);
                Entity step = org.GetStep(plugin, message, filter);

                // If either step is missing, the whole run fails with a message naming the entity.
                if (step is null)
                {
                    throw new InvalidPluginExecutionException("GDPR Erasure is not supported for " + name);
                }

                string fields = string.Join(",", hashFields);

                // Only the Update step gets filtering attributes, so that it fires only when a
                // hashed field changes.
                if (messageType == "Update")
                {
                    step["filteringattributes"] = fields;
                }

                if (string.IsNullOrEmpty(fields))
                {
                    // statecode 1 with statuscode 2 disables the step. statecode 0 with statuscode
                    // 1 below enables it.
                    step["statecode"] = new OptionSetValue(1);
                    step["statuscode"] = new OptionSetValue(2);
                }
                else
                {
                    step["statecode"] = new OptionSetValue(0);
                    step["statuscode"] = new OptionSetValue(1);
                }

                org.Update(step);

            }
        }
    }
}
