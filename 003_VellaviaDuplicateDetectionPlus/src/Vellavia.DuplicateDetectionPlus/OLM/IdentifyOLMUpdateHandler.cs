/*
 * Implements the Dataverse IPlugin entry point, and its Execute method performs no work.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Client;
using Microsoft.Xrm.Sdk.WebServiceClient;
using System;

namespace Vellavia.DuplicateDetectionPlus.OLM
{
    public class IdentifyOLMUpdateHandler : IPlugin
    {
        public void Execute(IServiceProvider serviceProvider)
        {
        }
    }
}
