/*
 * Executes an organization request passed in as serialized text. It runs as the calling user by
 * default, or as the system user when a valid User token is supplied. The token must verify
 * through Encryption.VerifyHashedPassword against the request text, the caller's id and UserKey
 * joined by colons, so it matches only that exact request from that user.
 */
using Vellavia.DuplicateDetectionPlus.Models.QueueModels;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using System;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ExecuteMissingWebAPIAction : IPlugin
    {
        internal static string UserKey { get { return "{USER-KEY-PLACEHOLDER}"; } }

        public void Execute(IServiceProvider serviceProvider)
        {
            IPluginExecutionContext context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            IOrganizationServiceFactory factory = (IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            string requestString = (string)context.InputParameters["Request"];
            var request = OrganizationRequestSerializer.Deserialize(requestString);
            var user = (string)context.InputParameters["User"];
            IOrganizationService service;
            if (string.IsNullOrEmpty(user))
            {
                service = factory.CreateOrganizationService(context.UserId);
            }
            else
            {
                var userVerifier = requestString + ":" + context.UserId + ":" + UserKey;
                if (!Encryption.VerifyHashedPassword(user, userVerifier))
                {
                    throw new InvalidPluginExecutionException("Invalid User parameter");
                }
                service = factory.CreateOrganizationService(null);
            }
            // The response is discarded.
            service.Execute(request);
        }
    }
}
