/*
 * Ignores the assembly and prefixes this namespace, so "Multi" resolves here; unknown names give
 * null.
 */
using System;
using System.Runtime.Serialization;

namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class DedupeRuleBinder : SerializationBinder
    {
        public override Type BindToType(string assemblyName, string typeName)
        {
            return Type.GetType(GetType().Namespace + "." + typeName);
        }
    }
}
