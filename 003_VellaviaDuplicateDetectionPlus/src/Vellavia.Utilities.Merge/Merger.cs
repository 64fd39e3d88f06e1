using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Vellavia.Utilities.Common;

namespace Vellavia.Utilities.Merge
{
    /// <summary>
    /// Provides the ability to merge a collection of candidates of type <typeparamref name="TInput"/>.
    /// The output type is <typeparamref name="TOutput"/>. The conflict resolution rules are populated
    /// by the use of the rule attributes.
    /// </summary>
    [System.Runtime.InteropServices.ComVisible(true)]
    public static class Merger<TOutput, TInput> where TOutput : new()
    {
        /// <summary>
        /// Each TOutput/TInput pair has its own dictionary, since every closed generic type gets
        /// its own static field. It is built on the first Merge call and then reused.
        /// </summary>
        private static IDictionary<PropertyInfo, MergeAttribute[]> _properties;

        /// <summary>
        /// Takes a collection of input candidates and merges them together into a <typeparamref name="TOutput"/> bases
        /// on the <see cref="MergeAttribute"/> derived classes on it's properties. These determine which values are kept
        /// during a conflict.
        /// </summary>
        /// <param name="candidates"></param>
        /// <returns></returns>
        public static TOutput Merge(List<TInput> candidates)
        {
            // A property whose rules all yield null keeps the value this constructor gave it.
            var output = new TOutput();

            if (_properties == null)
            {
                // Only attributes whose MergeableType is TInput, a base type or an interface of it
                // apply. They are sorted by Order and bound to their property, and From defaults
                // to the property name.
                _properties = typeof(TOutput).GetProperties().ToDictionary(
                        pi => pi,
                        pi => pi.GetCustomAttributes(typeof(MergeAttribute), false)
                            .OfType<MergeAttribute>().Where(a => a.MergeableType.IsAssignableFrom(typeof(TInput)))
                            .OrderBy(a => a.Order)
                            .ForEach(a =>
                            {
                                a.TargetProperty = pi;
                                if (string.IsNullOrEmpty(a.From))
                                    a.From = pi.Name;
                            }).ToArray());
            }

            foreach (var propertyAttributes in _properties)
            {
                foreach (var attr in propertyAttributes.Value)
                {
                    var mergeRule = (IMergeRule<TInput>)attr.MergeRule;
                    var value = mergeRule.Merge(candidates);
                    // Rules run in Order and the first non-null result wins, so later attributes
                    // act as fallbacks. A rule that yields null, including a null value chosen as
                    // its result, passes control to the next attribute.
                    if (value != null)
                    {
                        attr.SetPropertyValue(output, value);
                        break;
                    }
                }
            }

            return output;
        }
    }
}
