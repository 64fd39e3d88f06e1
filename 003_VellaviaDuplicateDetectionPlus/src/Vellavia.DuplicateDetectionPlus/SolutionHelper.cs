/*
 * Maintains a dedicated unmanaged solution and its publisher, and uses it to carry ribbon
 * customizations and plugin step registrations for duplicate handling. ConfigRibbonDiffXml builds
 * the set of entities that need the ribbon, syncs the solution's entity components to it, and
 * exports the solution. It then patches customizations.xml and solution.xml inside the exported
 * zip and queues a reimport. SyncDedupeRulesAndConfigs reads the duplicate rules and registers,
 * updates or deletes the async Create and Update steps to match them. Every new step is added to
 * the same solution through AddUnmanagedSolutionComponent.
 */
namespace Vellavia.DuplicateDetectionPlus
{
	using Vellavia.DuplicateDetectionPlus.Models;
	using Vellavia.Utilities.Common;
	using Vellavia.Utilities.D365.Metadata;
	using Microsoft.Crm.Sdk.Messages;
	using Microsoft.Xrm.Sdk;
	using Microsoft.Xrm.Sdk.Messages;
	using Microsoft.Xrm.Sdk.Metadata;
	using Microsoft.Xrm.Sdk.Query;
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.IO.Compression;
	using System.Linq;
	using System.Xml;

	internal static class SolutionHelper
	{
		/// <summary>
		/// The publisher and solution are found again on later calls by these unique names, so
		/// changing either makes the code create a fresh publisher or solution instead of reusing
		/// the existing one.
		/// </summary>
		const string PublisherUniqueName = "Data8Duplicare";
		const string SolutionUniqueName = "Vellavia_DuplicateDetectionPlus_Customizations";
		const string SolutionDisplayName = "vellavia duplicare™ Customizations";
		const string SolutionDescription = "DO NOT DELETE! This solution is managed by vellavia duplicare™. Use the settings of vellavia duplicare™ to remove the associated configuration.";

		/// <summary>
		/// Finds the solution by unique name or creates it at version 1.0.0 under the publisher
		/// from GetPublisher. Each call therefore either reads or writes, and later calls reuse
		/// what the first one created.
		/// </summary>
		public static EntityReference GetUnmanagedSolution(this IOrganizationService org)
		{
			QueryByAttribute query = new QueryByAttribute("solution");
			query.AddAttributeValue("uniquename", SolutionUniqueName);
			// SingleOrDefault throws if more than one solution shares the unique name, so the
			// unique name must stay unique.
			Entity solution = org.RetrieveMultiple(query).Entities.SingleOrDefault();
			if (solution == null)
			{
				solution = new Entity("solution")
				{
					["uniquename"] = SolutionUniqueName,
					["friendlyname"] = SolutionDisplayName,
					["publisherid"] = GetPublisher(org),
					["version"] = "1.0.0",
					["description"] = SolutionDescription,
				};
				solution.Id = org.Create(solution);
			}

			// The returned reference carries the unique name in Name because callers pass er.Name
			// as the SolutionUniqueName of their requests.
			EntityReference er = solution.ToEntityReference();
			er.Name = SolutionUniqueName;
			return er;
		}

		/// <summary>
		/// Resolves or creates the solution on every call, then adds the given step with its
		/// required components. The step must already exist, so its Id has to be set from Create
		/// first.
		/// </summary>
		public static void AddUnmanagedSolutionComponent(this IOrganizationService org, Entity pluginStep)
		{
			org.Execute(new AddSolutionComponentRequest
			{
				SolutionUniqueName = org.GetUnmanagedSolution().Name,
				ComponentType = 92, //SDK message process step
				ComponentId = pluginStep.Id,
				AddRequiredComponents = true,
			});
		}

		/// <summary>
		/// Reuses the first publisher with the fixed unique name, or creates one, and returns a
		/// reference used only when a new solution is created.
		/// </summary>
		private static EntityReference GetPublisher(IOrganizationService org)
		{
			QueryByAttribute query = new QueryByAttribute("publisher");
			query.AddAttributeValue("uniquename", PublisherUniqueName);
			List<Entity> publishers = org.RetrieveMultiple(query).Entities.ToList();
			if (publishers.Count > 0)
			{
				return publishers[0].ToEntityReference();
			}
			else
			{
				Entity publisher = new Entity("publisher")
				{
					["uniquename"] = PublisherUniqueName,
					["friendlyname"] = SolutionDisplayName,
					["description"] = "Publisher for solutions created dynamically to support vellavia duplicare™ configuration",
					["customizationprefix"] = "vellavia",
				};
				publisher.Id = org.Create(publisher);
				return publisher.ToEntityReference();
			}
		}

		/// <summary>
		/// Returns true only when the exported zip was changed and an import was queued. Example:
		/// the active configs give {account, contact}, add is true and logicalName is "lead", and
		/// the solution already holds account. Then contact and lead are added as components, all
		/// three get ribbon XML and root components merged in, and nothing is removed.
		/// </summary>
		public static bool ConfigRibbonDiffXml(this IOrganizationService org, MetadataCache metadataCache,
			RibbonDiffSource trigger, string logicalName, bool add)
		{
			HashSet<string> entities;
			// For MergePlus the entity names come from the vellavia_name of active merge
			// configurations. For any other trigger, both the base and the matching entity of each
			// active config with global search enabled are used.
			if (trigger == RibbonDiffSource.MergePlus)
			{
				QueryByAttribute query = new QueryByAttribute("vellavia_entitymergeconfiguration");
				query.AddAttributeValue("statecode", 0);
				query.ColumnSet = new ColumnSet("vellavia_name");
				entities = new HashSet<string>(org.RetrieveMultiple(query).Entities
					.Select(e => e.GetAttributeValue<string>("vellavia_name")));
			}
			else
			{
				// A HashSet is used so that an entity named as both base and matching type, or in
				// several configs, is handled once.
				entities = new HashSet<string>();
				//SetEntitiesWithDedupePlus
				QueryByAttribute query = new QueryByAttribute("vellavia_dedupeplusconfiguration");
				query.AddAttributeValue("statecode", (int)dedupeconfiguration_statecode.Active);
				query.AddAttributeValue("vellavia_globalsearchenabled", true);
				query.ColumnSet = new ColumnSet("vellavia_baseentitytype", "vellavia_matchingentitytype");
				foreach (Entity e in org.RetrieveMultiple(query).Entities)
				{
					entities.Add(e.GetAttributeValue<string>("vellavia_baseentitytype"));
					entities.Add(e.GetAttributeValue<string>("vellavia_matchingentitytype"));
				}
			}

			// Applies the pending change before comparing with the solution, because the calling
			// configuration record may not yet be saved in the state the queries above read.
			if (add)
				entities.Add(logicalName);
			else
				entities.Remove(logicalName);

			EntityReference solutionEr = org.GetUnmanagedSolution();

			// Metadata for all entities is loaded so that the objectid of each entity component
			// can be mapped back to a logical name.
			EntityMetadata[] entityMetadatas = ((RetrieveAllEntitiesResponse)org.Execute(new
			RetrieveAllEntitiesRequest { EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Entity })).
			EntityMetadata;

			QueryByAttribute solutionComponentQuery = new QueryByAttribute("solutioncomponent");
			solutionComponentQuery.AddAttributeValue("solutionid", solutionEr.Id);
			solutionComponentQuery.AddAttributeValue("componenttype", 1);
			solutionComponentQuery.ColumnSet = new ColumnSet("objectid");
			// Single throws if a component's objectid matches no entity metadata.
			string[] entitiesInSolution = org.RetrieveMultiple(solutionComponentQuery).Entities
				.Select(e => e.GetAttributeValue<Guid>("objectid"))
				.Select(id => entityMetadatas.Single(e => e.MetadataId == id))
				.Select(md => md.LogicalName)
				.ToArray();

			// addEntities are wanted but absent from the solution. removeEntities are in the
			// solution but no longer wanted.
			var addEntities = entities.Except(entitiesInSolution);
			var removeEntities = entitiesInSolution.Except(entities);

			// Entities are added without subcomponents, so the solution carries only the entity
			// shell that the ribbon XML attaches to.
			foreach (string name in addEntities)
			{
				org.Execute(new AddSolutionComponentRequest
				{
					SolutionUniqueName = solutionEr.Name,
					ComponentType = 1, //entity
					ComponentId = metadataCache.GetEntityMetadata(name).MetadataId.Value,
					DoNotIncludeSubcomponents = true,
					AddRequiredComponents = false,
				});
			}

			// An unmanaged export is needed so the patched zip can be reimported with
			// OverwriteUnmanagedCustomizations.
			var exportRequest = new ExportSolutionRequest
			{
				Managed = false,
				SolutionName = solutionEr.Name,
			};
			var exportResponse = (ExportSolutionResponse)org.Execute(exportRequest);

			using (var solutionStream = new MemoryStream())
			{
				solutionStream.Write(exportResponse.ExportSolutionFile, 0,
					exportResponse.ExportSolutionFile.Length);
				solutionStream.Position = 0;
				var updated = false;
				// leaveOpen is true so solutionStream survives disposal of the archive. Disposing
				// the archive writes the edited entries back into the stream before ToArray reads
				// it.
				using (var zip = new ZipArchive(solutionStream, ZipArchiveMode.Update, true))
				{
					// Every wanted entity is merged, not only the newly added ones, so ribbon
					// elements missing from an existing entity block are restored too.
					foreach (string name in entities)
					{
						updated |= UpdateCustomizationsXml(org, metadataCache, zip, name, trigger, add: true);
						updated |= UpdateSolutionXml(zip, name, add: true);
					}
					// Removed entities only lose their ribbon elements; their root component in
					// solution.xml is left in place.
					foreach (string name in removeEntities)
					{
						updated |= UpdateCustomizationsXml(org, metadataCache, zip, name, trigger, add: false);
					}
				}
				// Skipping the import when nothing changed avoids a needless import and publish.
				if (!updated)
					return false;
				// ExecuteAsyncRequest queues the import as a background job, so this method
				// returns before the import has finished.
				var updateRequest = new ExecuteAsyncRequest
				{
					Request = new ImportSolutionRequest
					{
						CustomizationFile = solutionStream.ToArray(),
						OverwriteUnmanagedCustomizations = true,
						PublishWorkflows = true,
					},
				};
				org.Execute(updateRequest);

				AuthenticationObject.SetPublishAllRequired(org, true);
				return true;
			}
		}

		/// <summary>
		/// Fills the ribbon template for one entity and merges it into, or removes it from, that
		/// entity's block in customizations.xml. Returns whether the XML changed. When removing and
		/// the entity has no block, the method returns false before the entry is rewritten.
		/// </summary>
		private static bool UpdateCustomizationsXml(IOrganizationService org, MetadataCache metadataCache, ZipArchive zip,
			string logicalName, RibbonDiffSource trigger, bool add)
		{
			var entry = zip.GetEntry("customizations.xml");
			// A null XmlResolver keeps Load from resolving external entities or DTDs referenced by
			// the exported XML.
			var customizations = new XmlDocument { XmlResolver = null };
			bool changed = false;
			using (var stream = entry.Open())
			{
				customizations.Load(stream);

				EntityMetadata entityMetadata = metadataCache.GetEntityMetadata(logicalName);

				var entities = customizations.SelectSingleNode("/ImportExportXml/Entities");

				if (entities == null)
				{
					throw new InvalidPluginExecutionException("Unable to add RibbonDiffXml - cannot find Entities node in solution");
				}

				// The template holds placeholders that are replaced by plain string substitution
				// before it is parsed as XML.
				string ribbonDiffXmlTemplate = trigger == RibbonDiffSource.MergePlus
					? Properties.Resources.RibbonDiffXml
					: Properties.Resources.RibbonDiffXmlSearch;
				// Taking the OuterXml of a text node escapes the label, so a display name such as
				// "R&D" is inserted as "R&amp;D" and the template still parses.
				XmlText parsedName = customizations.CreateTextNode(entityMetadata.DisplayName.UserLocalizedLabel.Label);
				ribbonDiffXmlTemplate = ribbonDiffXmlTemplate.Replace("{Name}", parsedName.OuterXml);
				ribbonDiffXmlTemplate = ribbonDiffXmlTemplate.Replace("{LogicalName}", entityMetadata.LogicalName);
				ribbonDiffXmlTemplate = ribbonDiffXmlTemplate.Replace("{SchemaName}", entityMetadata.SchemaName);
				ribbonDiffXmlTemplate = ribbonDiffXmlTemplate.Replace("{ObjectTypeCode}",
					entityMetadata.ObjectTypeCode.ToString());

				var ribbonDiffXml = new XmlDocument();
				ribbonDiffXml.LoadXml(ribbonDiffXmlTemplate);

				// HideCustomAction elements stay only for account, contact, lead and incident. For
				// any other entity they are stripped from the template before merging or removing.
				if (logicalName.NotIn("account", "contact", "lead", "incident"))
				{
					var hideCustomActions = ribbonDiffXml.SelectNodes("//HideCustomAction");
					foreach (XmlElement hideCustomAction in hideCustomActions)
					{
						hideCustomAction.ParentNode.RemoveChild(hideCustomAction);
					}
				}

				// The entity block is matched by schema name in its Name child, not by logical
				// name.
				var entity = (XmlElement)entities.SelectSingleNode("Entity[Name/text()='" + entityMetadata.SchemaName + "']");
				// A missing block gets the whole template appended; an existing block gets only
				// the elements whose ids it lacks.
				if (add)
				{
					if (entity == null)
					{
						entity = (XmlElement)customizations.ImportNode(ribbonDiffXml.DocumentElement, true);
						entities.AppendChild(entity);
						changed = true;
					}
					else
					{
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/CustomActions", "HideCustomAction", "HideActionId");
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/CustomActions", "CustomAction", "Id");
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/CommandDefinitions", "CommandDefinition", "Id");
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/RuleDefinitions/DisplayRules", "DisplayRule", "Id");
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/RuleDefinitions/EnableRules", "EnableRule", "Id");
						changed |= ImportNodes(ribbonDiffXml.DocumentElement, entity,
							"RibbonDiffXml/LocLabels", "LocLabel", "Id");
					}
				}
				else
				{
					// Removal matches elements by id against the template, so only elements the
					// template defines are taken out of the block.
					if (entity == null)
						return false;
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/CustomActions", "HideCustomAction", "HideActionId");
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/CustomActions", "CustomAction", "Id");
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/CommandDefinitions", "CommandDefinition", "Id");
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/RuleDefinitions/DisplayRules", "DisplayRule", "Id");
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/RuleDefinitions/EnableRules", "EnableRule", "Id");
					changed |= RemoveNodes(ribbonDiffXml.DocumentElement, entity,
						"RibbonDiffXml/LocLabels", "LocLabel", "Id");
				}

				// The entry stream is overwritten from the start, and SetLength trims leftover
				// bytes when the new XML is shorter than the old.
				stream.Position = 0;
				customizations.Save(stream);
				stream.SetLength(stream.Position);
			}

			return changed;
		}

		/// <summary>
		/// Deletes from target's container every child of elementName whose idAttribute equals that
		/// of a template element. Returns false when target has no such container. Unlike
		/// ImportNodes, the full containerXPath is resolved in one step.
		/// </summary>
		private static bool RemoveNodes(XmlElement source, XmlElement target, string containerXPath,
			string elementName, string idAttribute)
		{
			if (source is null)
				throw new ArgumentNullException(nameof(source));
			if (target is null)
				throw new ArgumentNullException(nameof(target));

			source = (XmlElement)source.SelectSingleNode(containerXPath);
			target = (XmlElement)target.SelectSingleNode(containerXPath);
			if (target == null)
				return false;

			bool updated = false;
			foreach (XmlElement node in source.SelectNodes(elementName))
			{
				string id = node.GetAttribute(idAttribute);
				// Only the first target element with each id is removed.
				var matchingNode = target.SelectSingleNode(elementName + "[@" + idAttribute + "='" + id + "']");
				if (matchingNode != null)
				{
					target.RemoveChild(matchingNode);
					updated = true;
				}
			}
			return updated;
		}

		/// <summary>
		/// Walks containerXPath one segment at a time, for example RibbonDiffXml then
		/// CustomActions. If a segment is missing in target, the whole source subtree at that level
		/// is copied in and the method returns true at once. Otherwise each source element whose id
		/// is absent from target is appended.
		/// </summary>
		private static bool ImportNodes(XmlElement source, XmlElement target, string containerXPath,
			string elementName, string idAttribute)
		{
			if (source is null)
				throw new ArgumentNullException(nameof(source));
			if (target is null)
				throw new ArgumentNullException(nameof(target));
			// The segments must be simple element names, since each is evaluated as a relative
			// XPath against the current node.
			foreach (string xpath in containerXPath.Split('/'))
			{
				source = (XmlElement)source.SelectSingleNode(xpath);
				var newTarget = (XmlElement)target.SelectSingleNode(xpath);
				if (newTarget == null)
				{
					newTarget = (XmlElement)target.OwnerDocument.ImportNode(source, true);
					target.AppendChild(newTarget);
					return true;
				}
				target = newTarget;
			}
			bool updated = false;
			// Elements whose id already exists in target are left untouched, so changed template
			// content for an existing id is not copied over.
			foreach (XmlElement node in source.SelectNodes(elementName))
			{
				string id = node.GetAttribute(idAttribute);
				var matchingNode = target.SelectSingleNode(elementName + "[@" + idAttribute + "='" + id + "']");
				if (matchingNode == null)
				{
					matchingNode = target.OwnerDocument.ImportNode(node, true);
					target.AppendChild(matchingNode);
					updated = true;
				}
			}
			return updated;
		}

		/// <summary>
		/// Adds or removes the RootComponent for the entity in solution.xml and returns whether the
		/// manifest changed. The attribute searched and written is schemaName, but it is filled
		/// with the logical name passed in.
		/// </summary>
		private static bool UpdateSolutionXml(ZipArchive zip, string logicalName, bool add)
		{
			var entry = zip.GetEntry("solution.xml");
			var solution = new XmlDocument { XmlResolver = null };
			using (var stream = entry.Open())
			{
				solution.Load(stream);

				var rootComponents = solution.SelectSingleNode("/ImportExportXml/SolutionManifest/RootComponents");

				if (rootComponents == null)
				{
					throw new InvalidPluginExecutionException("Unable to add RootComponent - cannot find RootComponents node in solution");
				}

				var rootComponent = (XmlElement)rootComponents.SelectSingleNode("RootComponent[@schemaName='" + logicalName + "']");
				if (add)
				{
					// An existing root component means nothing is written, so repeated calls do
					// not duplicate the entry.
					if (rootComponent != null)
						return false;
					rootComponent = solution.CreateElement("RootComponent");
					rootComponent.SetAttribute("type", "1");
					rootComponent.SetAttribute("schemaName", logicalName);
					rootComponent.SetAttribute("behavior", "2");
					rootComponents.AppendChild(rootComponent);
				}
				else
				{
					if (rootComponent == null)
						return false;
					rootComponents.RemoveChild(rootComponent);
				}

				// As with customizations.xml, the entry is rewritten in place and truncated to the
				// new length.
				stream.Position = 0;
				solution.Save(stream);
				stream.SetLength(stream.Position);
			}
			return true;
		}

		/// <summary>
		/// Register duplicate recording steps for every entity with an active duplicate rule and synchronize their filtering attributes
		/// </summary>
		/// <param name="org"></param>
		public static void SyncDedupeRulesAndConfigs(this IOrganizationService org)
		{
			// Maps each base entity to the union of attributes used in its rule conditions. This
			// union becomes the filteringattributes of that entity's Update step.
			var updatedEntities = new Dictionary<string, ISet<string>>();
			var query = new QueryExpression("duplicaterule")
			{
				NoLock = true,
				ColumnSet = new ColumnSet("baseentityname"),
				Criteria = { FilterOperator = LogicalOperator.Or },
			};
			query.Criteria.AddCondition("statuscode", ConditionOperator.Equal, 1);
			query.Criteria.AddCondition("statuscode", ConditionOperator.Equal, 2);
			// The Or filter selects rules whose statuscode is 1 or 2. Conditions are then read one
			// rule at a time, so a rule with no conditions still registers its entity with an
			// empty attribute set.
			foreach (Entity rule in org.RetrieveMultiple(query).Entities)
			{
				string baseEntity = rule.GetAttributeValue<string>("baseentityname");
				if (!updatedEntities.TryGetValue(baseEntity, out var updatedEntity))
				{
					updatedEntity = new HashSet<string>();
					updatedEntities[baseEntity] = updatedEntity;
				}

				var conditions = new QueryByAttribute("duplicaterulecondition");
				conditions.AddAttributeValue("regardingobjectid", rule.Id);
				conditions.ColumnSet = new ColumnSet("baseattributename");
				foreach (Entity condition in org.RetrieveMultiple(conditions).Entities)
				{
					updatedEntity.Add(condition.GetAttributeValue<string>("baseattributename"));
				}
			}

			// Existing steps are recognized by plugin type and by the name prefix set on the steps
			// created below, so renaming them would make them look missing and get recreated.
			var plugin = PluginRegistration.GetPluginType<DuplicateReportingPlugin>(org).ToEntityReference();
			var createMessage = PluginRegistration.GetMessage(org, "Create").ToEntityReference();
			var updateMessage = PluginRegistration.GetMessage(org, "Update").ToEntityReference();

			query = new QueryExpression("sdkmessageprocessingstep")
			{
				NoLock = true,
				ColumnSet = new ColumnSet("sdkmessagefilterid", "filteringattributes"),
			};
			query.Criteria.AddCondition("plugintypeid", ConditionOperator.Equal, plugin.Id);
			query.Criteria.AddCondition("name", ConditionOperator.BeginsWith, "Record duplicate ");
			var filter = query.AddLink("sdkmessagefilter", "sdkmessagefilterid", "sdkmessagefilterid");
			filter.EntityAlias = "sdkmessagefilter";
			filter.Columns = new ColumnSet("primaryobjecttypecode");
			// Keyed by message filter reference, which identifies both the entity and the message.
			// ToDictionary requires that no two matching steps share a filter.
			var steps = org.RetrieveMultiple(query).Entities
				.ToDictionary(e => e.GetAttributeValue<EntityReference>("sdkmessagefilterid"));

			// Removing a step from the dictionary marks it as still needed; whatever remains after
			// both loops is deleted.
			foreach (string entity in updatedEntities.Keys)
			{
				var createFilter = PluginRegistration.GetMessageFilter(org, "Create", entity).ToEntityReference();
				// An existing Create step needs no change, because it has no filtering attributes
				// to sync.
				if (steps.Remove(createFilter))
				{
				}
				else
				{
					var step = new Entity("sdkmessageprocessingstep")
					{
						["asyncautodelete"] = true,
						["invocationsource"] = new OptionSetValue(0), //parent pipeline
						["mode"] = new OptionSetValue(1), //async
						["name"] = "Record duplicate " + entity + " creation",
						["plugintypeid"] = plugin,
						["rank"] = 1,
						["sdkmessageid"] = createMessage,
						["sdkmessagefilterid"] = createFilter,
						["stage"] = new OptionSetValue(PluginRegistration.PostOperationStage), //Post-Commit
						["supporteddeployment"] = new OptionSetValue(0), //Server Only
					};
					step.Id = org.Create(step);
					AddUnmanagedSolutionComponent(org, step);
				}
			}

			foreach (var updatedEntity in updatedEntities)
			{
				string entity = updatedEntity.Key;
				var filteringAttrs = updatedEntity.Value;
				// Example: conditions on emailaddress1 and lastname give "emailaddress1,lastname"
				// in HashSet enumeration order, and an empty set gives "".
				string filteringAttributes = string.Join(",", filteringAttrs);

				var updateFilter = PluginRegistration.GetMessageFilter(org, "Update", entity).ToEntityReference();
				if (steps.TryGetValue(updateFilter, out var step))
				{
					steps.Remove(updateFilter);
					// The comparison is on exact strings, so the same attributes stored in another
					// order count as a change and trigger an update.
					if (filteringAttributes != step.GetAttributeValue<string>("filteringattributes"))
					{
						org.Update(new Entity(step.LogicalName, step.Id)
						{
							["filteringattributes"] = filteringAttributes,
						});
					}
				}
				else
				{
					// New Update steps carry the filtering attributes, so they run only when one
					// of the rule attributes changes.
					step = new Entity("sdkmessageprocessingstep")
					{
						["asyncautodelete"] = true,
						["invocationsource"] = new OptionSetValue(0), //parent pipeline
						["mode"] = new OptionSetValue(1), //async
						["name"] = "Record duplicate " + updatedEntity.Key + " updating",
						["plugintypeid"] = plugin,
						["rank"] = 1,
						["sdkmessageid"] = updateMessage,
						["sdkmessagefilterid"] = updateFilter,
						["stage"] = new OptionSetValue(PluginRegistration.PostOperationStage), //Post-Commit
						["supporteddeployment"] = new OptionSetValue(0), //Server Only
						["filteringattributes"] = filteringAttributes,
					};
					step.Id = org.Create(step);
					AddUnmanagedSolutionComponent(org, step);
				}
			}
			//remove steps for any filters that are no longer used
			foreach (var step in steps.Values)
			{
				org.Delete(step.LogicalName, step.Id); 
			}
		}

		/// <summary>
		/// Publish all unpublished duplicate rules created by this solution
		/// </summary>
		/// <param name="org"></param>
		public static void PublishDedupeRules(this IOrganizationService org)
		{
			// Matches only rules with statuscode 0 whose name starts with the fixed prefix, so
			// rules created under other names are never published here.
			var query = new QueryExpression("duplicaterule")
			{
				NoLock = true,
				Criteria =
				{
					Conditions =
						{
							new ConditionExpression("statuscode", ConditionOperator.Equal, 0),
							new ConditionExpression("name", ConditionOperator.BeginsWith, "Vellavia DuplicateDetectionPlus "),
						},
				},
			};
			// One PublishDuplicateRuleRequest is sent per rule.
			foreach (Entity rule in org.RetrieveMultiple(query).Entities)
			{
				org.Execute(new PublishDuplicateRuleRequest { DuplicateRuleId = rule.Id });
			}
		}
	}
}
