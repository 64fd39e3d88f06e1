/*
 * Checks a configuration record against remote web services whenever it is created or updated. On
 * Create it refuses a second configuration and issues a fresh verification token. Whenever a token
 * is present, that token is confirmed with the connection service, and on success the confirmed
 * token is copied into the received fields. Whenever a username or password is submitted, the
 * credentials are checked with the user-admin service. Each failed check throws, which stops the
 * operation and reports the failure. Token validation always runs before the credential check.
 */
using System;
using Vellavia.DuplicateDetectionPlus.Helpers;
using Vellavia.DuplicateDetectionPlus.UserAdminWS;
using Microsoft.Xrm.Sdk;

namespace Vellavia.DuplicateDetectionPlus
{
    public class ValidateCrmConnectionPlugin : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
            var executionContext = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
            var serviceFactory = (IOrganizationServiceFactory) serviceProvider.GetService(typeof(IOrganizationServiceFactory));
            var systemOrg = serviceFactory.CreateOrganizationService(executionContext.UserId);

            // Only Create and Update messages whose Target is an Entity are handled; all other
            // calls return without doing anything.
            if((executionContext.MessageName == "Create" || executionContext.MessageName == "Update") && executionContext.InputParameters.Contains("Target") && executionContext.InputParameters["Target"] is Entity)
            {
                var entity = (Entity)executionContext.InputParameters["Target"];

                if (executionContext.MessageName == "Create")
                {
                    // Only one configuration may exist, so a Create is rejected whenever a global
                    // configuration is already found.
                    var globalConfig = OrganizationServiceHelper.GetGlobalConfig(systemOrg);
                    if (globalConfig != null)
                    {
                        throw new InvalidPluginExecutionException("There is already an existing configuration. Please refresh this page.");
                    }
                    
                    //Set the token and clear out token received fields
                    entity["vellavia_verificationtoken"] = Guid.NewGuid().ToString();
                    // The received fields are cleared so that they can only be filled once the
                    // remote check below succeeds.
                    entity["vellavia_verificationtokenreceived"] = null;
                    entity["vellavia_verificationtokenreceiveddate"] = null;
                }
                
                //Check if connection token was supplied
                if(entity.Contains("vellavia_verificationtoken"))
                {
                    // On Create this branch always runs because a token was just set. On Update it
                    // runs only when the caller sends a token.
                    var validateCrmConnection = new ValidateCrmConnectionWS.ValidateCrmConnection();
                    
                    // The last argument tells the service whether the call comes from a Create.
                    var status = validateCrmConnection.ValidateConnection(
                        executionContext.OrganizationId.ToString(), 
                        entity.GetAttributeValue<string>("vellavia_verificationtoken"), 
                        executionContext.MessageName == "Create");

                    if(status.Success)
                    {
                        // The confirmed token and the time of confirmation, taken from the
                        // server's local clock, are recorded on the same target.
                        entity["vellavia_verificationtokenreceived"] = entity["vellavia_verificationtoken"];
                        entity["vellavia_verificationtokenreceiveddate"] = DateTime.Now;
                    }

                    if (!status.Success)
                    {
                        throw new InvalidPluginExecutionException($"Error validating CRM connection. Please check your saved CRM connection details on the Vellavia website. Details: OrganizationId {executionContext.OrganizationId}, token {entity.GetAttributeValue<string>("vellavia_verificationtoken")}, message: {status.ErrorMessage}");
                    }
                }

                if (entity.Contains("vellavia_username") || entity.Contains("vellavia_password"))
                {
                    string username;
                    string password;
                    if (executionContext.MessageName == "Create")
                    {
                        username = entity.GetAttributeValue<string>("vellavia_username");
                        password = entity.GetAttributeValue<string>("vellavia_password");
                    }
                    else
                    {
                        // On Update, a username or password that is missing or null in the target
                        // falls back to the stored value in the "PreImage" pre-image, so changing
                        // just one of them still checks the pair.
                        var preImage = executionContext.PreEntityImages["PreImage"];
                        username = entity.GetAttributeValue<string>("vellavia_username") ?? preImage.GetAttributeValue<string>("vellavia_username");
                        password = entity.GetAttributeValue<string>("vellavia_password") ?? preImage.GetAttributeValue<string>("vellavia_password");
                    }

                    var userAdmin = new UserAdmin();
                    var usernameStatus = userAdmin.GetAjaxKey(username, password);
                    // A response with a null Status is treated as a pass; only an explicit
                    // unsuccessful status throws.
                    if (usernameStatus.Status != null && !usernameStatus.Status.Success)
                    {
                        throw new InvalidPluginExecutionException("Error validating Vellavia Username & Password. Details: " + usernameStatus.Status.ErrorMessage);
                    }
                }
            }
        }
    }
}
