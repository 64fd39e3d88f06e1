using System;
using System.Collections.Generic;
using System.Linq;
using Vellavia.Crm.CompanyInformation;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
namespace Vellavia.Crm.CompanyInformation {
	/// <summary>
	/// This plugin shares company information country configurations with the default teams
	/// of the business units they apply to, including child business units.
	/// </summary>
	public  class ShareCountryConfigurationPlugin : IPlugin {
		/// <summary>
		/// Executes the plug-in.
		/// </summary>
		/// <param name="serviceProvider">The service provider.</param>
		/// <remarks>
		/// For improved performance, Microsoft Dynamics CRM caches plug-in instances.
		/// The plug-in's Execute method should be written to be stateless as the constructor
		/// is not called for every invocation of the plug-in. Also, multiple system threads
		/// could execute the plug-in at the same time. All per invocation state information
		/// is stored in the context. This means that you should not use global variables in plug-ins.
		/// </remarks>
		public void Execute(IServiceProvider serviceProvider) {
			IPluginExecutionContext context = null;
			ITracingService tracer = null;
			IOrganizationService org = null;
			context = (IPluginExecutionContext)serviceProvider.GetService(typeof(IPluginExecutionContext));
			tracer = (ITracingService)serviceProvider.GetService(typeof(ITracingService));
			// All queries, grants and revokes run as the user who triggered the message.
			org = ((IOrganizationServiceFactory)serviceProvider.GetService(typeof(IOrganizationServiceFactory))).CreateOrganizationService(context.UserId);
			
			try {
				if (context.MessageName == "Create"
					|| context.MessageName == "Update") {
					if (context.InputParameters.Contains("Target") && context.InputParameters["Target"] is Entity) {
						Dictionary<EntityReference, EntityReference> configuredBUs 
							= new Dictionary<EntityReference, EntityReference>();

						// Get all company information configurations
						// We only need to query a small number of columns
						QueryExpression qe = new QueryExpression("vellavia_companyinformationcountry");
						qe.ColumnSet = new ColumnSet("vellavia_businessunitid");
						qe.Criteria.AddCondition("vellavia_businessunitid", ConditionOperator.NotNull);

						foreach (var e in org.RetrieveMultiple(qe).Entities) {
							// Add throws if two configurations name the same business unit, which
							// fails the whole operation.
							configuredBUs.Add(
								e.GetAttributeValue<EntityReference>("vellavia_businessunitid"), 
								e.ToEntityReference());
						}

						// Every configured record first loses all its team shares, so shares left
						// over from an earlier business unit assignment are removed before the
						// tree is shared again.
						foreach (var config in configuredBUs.Values) {
							Unshare(config, org);
						}

						// Get business units
						QueryExpression qeBu = new QueryExpression("businessunit");
						qeBu.ColumnSet = new ColumnSet("parentbusinessunitid");
						var bus = org.RetrieveMultiple(qeBu).Entities;

						// Get root BU
						var rootBu = bus.Where(bu => bu.GetAttributeValue<EntityReference>("parentbusinessunitid") == null).Single();

						ShareConfig(rootBu, null, configuredBUs, bus, org);
					}
				}
			} catch (Exception ex) {
				// Tracing and then rethrowing keeps the original exception and its stack trace
				// while still failing the message.
				tracer.Trace(ex.ToString());
				throw;
			}
		}

		private void ShareConfig(
			Entity currentBU, 
			EntityReference currentConfig, 
			Dictionary<EntityReference, EntityReference> configuredBUs, 
			DataCollection<Entity> bus, 
			IOrganizationService org) {
			EntityReference config = null;

			// A business unit with its own configuration overrides the inherited one, and its
			// children then inherit that configuration instead.
			if (!configuredBUs.TryGetValue(currentBU.ToEntityReference(), out config)) {
				config = currentConfig;
			}

			if (config != null) {
				// Get team to share to
				QueryByAttribute qba = new QueryByAttribute("team");
				qba.AddAttributeValue("businessunitid", currentBU.Id);
				qba.AddAttributeValue("isdefault", true);
				// Entities[0] throws if the business unit has no default team.
				var team = org.RetrieveMultiple(qba).Entities[0];

				org.Execute(new GrantAccessRequest {
					Target = config,
					PrincipalAccess = new PrincipalAccess { 
						AccessMask = AccessRights.ReadAccess, 
						Principal = team.ToEntityReference() 
					}
				});
			}

			foreach (var bu in bus.Where(bu => {
				var parent = bu.GetAttributeValue<EntityReference>("parentbusinessunitid");
				// Only direct children are visited here; the recursion reaches deeper levels.
				return parent != null && parent.Id == currentBU.Id;
			})) {
				ShareConfig(bu, config, configuredBUs, bus, org);
			}
		}

		private void Unshare(EntityReference config, IOrganizationService org) {
			var access = (RetrieveSharedPrincipalsAndAccessResponse)org.Execute(new RetrieveSharedPrincipalsAndAccessRequest {
				Target = config
			});
			if (access != null && access.PrincipalAccesses != null) {
				foreach (var a in access.PrincipalAccesses) {
					// Only team shares are revoked; shares with users stay in place.
					if (a.Principal.LogicalName == "team") {
						org.Execute(new RevokeAccessRequest {
							Target = config,
							Revokee = a.Principal
						});
					}
				}
			}
		}
	}
}
