/*
 * Base for per-attribute erasure rules; the KnownType list lets the JSON configuration name Blank
 * or Hash as the concrete rule for each attribute.
 */
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk;

namespace Vellavia.ConsentManager.ErasureConfig.Attribute
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  [DataContract]
  [KnownType(typeof(Blank))]
  [KnownType(typeof(Hash))]
  public abstract class Operation
	{
		public abstract void Update(Entity entity, string attributeName);

		public abstract void Erase(Entity entity, string attributeName);
	}
}
