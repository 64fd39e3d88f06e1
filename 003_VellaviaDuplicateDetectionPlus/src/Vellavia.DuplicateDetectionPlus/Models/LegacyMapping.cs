/*
 * Wraps a legacy mapping record and exposes its settings as properties that read the underlying
 * attributes on every access. Lock writes to the record so that work on the same mapping is
 * serialised.
 */
using Vellavia.DuplicateDetectionPlus.Helpers;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.DuplicateDetectionPlus.Models
{
	public class LegacyMapping
	{
		public LegacyMapping(Entity mappingEntity)
		{
			this.MappingEntity = mappingEntity;
		}

		private Entity MappingEntity { get; set; }

		public string LegacyLogicalName => MappingEntity.GetAttributeValue<string>("vellavia_legacyentityname");
		public string ModernLogicalName => MappingEntity.GetAttributeValue<string>("vellavia_modernentityname");
		public string LookupAttrName => MappingEntity.GetAttributeValue<string>("vellavia_masterrecordlookupname");
		/// <summary>
		/// Reads the same attribute as LookupAttrName.
		/// </summary>
		public string MasterFieldName => MappingEntity.GetAttributeValue<string>("vellavia_masterrecordlookupname");
		public string LegacySourceLocationAttrName => MappingEntity.GetAttributeValue<string>("vellavia_sourcelocationfield");
		/// <summary>
		/// A missing value reads as 0.
		/// </summary>
		public int DynamicsSourceAttrValue => MappingEntity.GetAttributeValue<int>("vellavia_dynamicssourcelocationfieldvalue");
		public EntityReference ParentLegacyMapping => MappingEntity.GetAttributeValue<EntityReference>("vellavia_parentlegacymapping");
		public string ParentLegacyLookupField => MappingEntity.GetAttributeValue<string>("vellavia_parentlegacylookupfield");
		public string MasterParentLookupField => MappingEntity.GetAttributeValue<string>("vellavia_masterparentlookupfield");
		public string UniqueIdField => MappingEntity.GetAttributeValue<string>("vellavia_legacysourceidfield");
		public string DynamicsOverrideField => MappingEntity.GetAttributeValue<string>("vellavia_dynamicsoverriddenfields");

		/// <summary>
		/// Sends an update that writes the legacy entity name back unchanged. The handler relies on
		/// the row lock this takes to make concurrent runs for the same mapping wait until the
		/// current transaction ends.
		/// </summary>
		public void Lock(IOrganizationService org)
		{
			Entity dummyUpdate = new Entity(MappingEntity.LogicalName)
			{
				Id = MappingEntity.Id,
				["vellavia_legacyentityname"] = LegacyLogicalName
			};

			org.Update(dummyUpdate);
		}
	}
}
