/*
 * Attribute operation that leaves the value untouched on update and clears it to null when the
 * record is erased.
 */
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;

namespace Vellavia.ConsentManager.ErasureConfig.Attribute
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  [DataContract]
  public class Blank : Operation
  {
	public override void Update(Entity entity, string attributeName)
	{
	}

	public override void Erase(Entity entity, string attributeName)
	{
	  entity[attributeName] = null;
	}
  }
}
