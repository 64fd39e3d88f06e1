using System;
using System.Runtime.Serialization;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class MergeRuleBinder : SerializationBinder
    {
        /// <remarks>
        /// The overridden method resolves the type name within this namespace, ignoring the assembly name.
        /// </remarks>
        public override Type BindToType(string assemblyName, string typeName)
        {
            // A name not found this way makes Type.GetType return null.
            return Type.GetType(GetType().Namespace + "." + typeName);
        }
    }
}
