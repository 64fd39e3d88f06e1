/*
 * Runs the update handlers from the erasure configuration of the target's entity on each attribute
 * of an update target. It skips calls made inside a GDPR erasure operation and updates raised by a
 * parent Update at stage 30.
 */
using Microsoft.Xrm.Sdk;
using System;

namespace Vellavia.ConsentManager
{
    public class UpdateHashFieldsPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));

            // The shared variable is checked on the parent context only, so it must be set by the
            // operation that triggered this one.
            if(context.ParentContext?.SharedVariables.ContainsKey("PerformingGDPRErasure") == true)
                return;

            if(context.ParentContext?.MessageName == "Update") {
                if(context.ParentContext?.Stage == 30)
                    return;
            }

            var factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var org = factory.CreateOrganizationService(null);

            // The target comes from the incoming Update parameters, so attribute handlers change
            // the entity the platform is about to save.
            var target = new Microsoft.Xrm.Sdk.Messages.UpdateRequest() { Parameters = context.InputParameters }.Target;

            bool deletePosts;
            var config = ErasureConfig.Entity.LoadConfig(org, target.LogicalName, out deletePosts);
            if(config == null) return;

            foreach(var attribConfig in config.Attributes) {
                attribConfig.Value.Update(target, attribConfig.Key);
            }
        }
    }
}
