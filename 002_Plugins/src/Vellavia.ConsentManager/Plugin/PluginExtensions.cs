/*
 * Extension methods that look up plugin registration records: a plugin type by its CLR full name,
 * an SDK message by name, a message filter by entity and message name, and a processing step by
 * those three. Each query returns only the id column, or statecode for steps. The first three use
 * First and throw when nothing matches, while GetStep returns null.
 */
using System.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;

namespace Vellavia.ConsentManager
{
  static class PluginExtensions
  {
    public static Entity GetPluginType<T>(this IOrganizationService org)
    {
      QueryByAttribute query = new QueryByAttribute("plugintype")
      {
        ColumnSet = new ColumnSet("plugintypeid")
      };
      query.Attributes.Add("typename");
      query.Values.Add(typeof(T).FullName);

      return org.RetrieveMultiple(query).Entities.First();
    }

    public static Entity GetMessage(this IOrganizationService org, string name)
    {
      QueryByAttribute query = new QueryByAttribute("sdkmessage")
      {
        ColumnSet = new ColumnSet("sdkmessageid")
      };
      query.Attributes.Add("name");
      query.Values.Add(name);

      return org.RetrieveMultiple(query).Entities.First();
    }

    public static Entity GetMessageFilter(this IOrganizationService org, string messageName, string entityName)
    {
      QueryByAttribute query = new QueryByAttribute("sdkmessagefilter")
      {
        ColumnSet = new ColumnSet("sdkmessagefilterid")
      };
      // AddRange pairs attributes with values by position, so both lists must keep the same order.
      query.Attributes.AddRange("primaryobjecttypecode", "sdkmessageid");
      query.Values.AddRange(entityName, org.GetMessage(messageName).Id);

      return org.RetrieveMultiple(query).Entities.First();
    }

    public static Entity GetStep(this IOrganizationService org, Entity pluginType, Entity message, Entity messageFilter)
    {
      QueryByAttribute query = new QueryByAttribute("sdkmessageprocessingstep")
      {
        ColumnSet = new ColumnSet("statecode")
      };
      query.AddAttributeValue("plugintypeid", pluginType.Id);
      query.AddAttributeValue("sdkmessageid", message.Id);
      // A null filter passes a null value for sdkmessagefilterid.
      query.AddAttributeValue("sdkmessagefilterid", messageFilter?.Id);

      return org.RetrieveMultiple(query).Entities.FirstOrDefault();
    }
  }
}
