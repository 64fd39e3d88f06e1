using System;
using System.Runtime.Serialization;
using Microsoft.Xrm.Sdk.Messages;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <inheritdoc />
    /// <summary>Resolves types from the namespace of this binder</summary>
    public class DedupeRuleBinder : SerializationBinder
    {
        /// <inheritdoc />
        public override Type BindToType(string assemblyName, string typeName)
        {
            // Assembly name is ignored; typeName resolves only relative to this namespace,
            // otherwise null.
            return Type.GetType(GetType().Namespace + "." + typeName);
        }
    }
}
