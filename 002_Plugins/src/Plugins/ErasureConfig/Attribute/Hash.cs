/*
 * Attribute operation that keeps a SHA-512 digest of a string attribute, stored Base64-encoded
 * either in a separate field or in the attribute itself.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Cryptography;
using System.Text;
using Microsoft.Xrm.Sdk;

namespace Vellavia.ConsentManager.ErasureConfig.Attribute
{
  using Entity = Microsoft.Xrm.Sdk.Entity;

  [DataContract]
  public class Hash : Operation
  {
	[DataMember]
	public string HashField { get; set; }

	public override void Update(Entity entity, string attributeName)
	{
	  if (string.IsNullOrEmpty(HashField) || HashField == attributeName)
	  {
		return; // No point hashing into the same field
	  }

	  UpdateHash(entity, attributeName);
	}

	private void UpdateHash(Entity entity, string attributeName)
	{
	  if (!entity.Contains(attributeName))
	  {
		return;
	  }

	  var value = entity.GetAttributeValue<string>(attributeName);
	  // Only Erase reaches this with an empty HashField, so the digest then overwrites the source
	  // value in place.
	  var hashField = string.IsNullOrEmpty(HashField) ? attributeName : HashField;
	  if (string.IsNullOrEmpty(value))
	  {
		// An empty or null source clears the hash field rather than storing a digest of nothing.
		entity[hashField] = null;
		return;
	  }

    using (var sha512 = SHA512.Create())
    {
      var hashBytes = sha512.ComputeHash(Encoding.UTF8.GetBytes(value));
      // 64 digest bytes always encode to 88 Base64 characters, so the target field needs room for
      // 88.
      var hash64 = Convert.ToBase64String(hashBytes);
      entity[hashField] = hash64;
    }
	}

	public override void Erase(Entity entity, string attributeName)
	{
	  UpdateHash(entity, attributeName);
	  if (!string.IsNullOrEmpty(HashField) && attributeName != HashField)
	  { // Wipe original field, only keep the hash.
		entity[attributeName] = null;
	  }
	}
  }
}
