using System;
using System.Linq;
using System.Reflection;
using Vellavia.Utilities.Reflection;

namespace Vellavia.Utilities.Merge
{
    /// <summary>
    /// When applied to a property, indicates that two or more candidates
    /// should be merged into an instance of the type that includes this property.
    /// </summary>
    /// <remarks>
    /// Order, MergeableType
    /// </remarks>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class MergeAttribute : Attribute
    {
        private PropertyInfo _property;
        private FastPropertyAccessor _accessor;
        private PropertyInfo _target;
        private FastPropertyAccessor _setter;

        private readonly Lazy<object> _mergeRule;

        /// <summary>
        /// Used to create new instances of the <see cref="MergeRule"/> of this attribute.
        /// </summary>
        protected abstract Type MergeRuleType { get; }

        protected MergeAttribute(int order, Type mergeableType)
        {
            Order = order;
            MergeableType = mergeableType;

            // Deferred because this runs before the derived constructor has set the field behind
            // MergeRuleType, so reading it here would fail. The rule type needs a constructor that
            // takes a MergeAttribute, and this instance is passed to it.
            _mergeRule = new Lazy<object>(() => Activator.CreateInstance(MergeRuleType, this));
        }

        /// <summary>
        /// The order in which merge rules should be applied in. 0 is first.
        /// </summary>
        public int Order { get; }

        /// <summary>
        /// The property this attribute reads it's value from. If left empty the name of the target
        /// property is used.
        /// </summary>
        public string From { get; set; }

        /// <summary>
        /// The name of a method of <see cref="PredicateType"/>. This method takes an instance of <see cref="PredicateType"/>
        /// as an argument and returns a <see cref="bool"/>. This is used to take a subset of potential merge candidates if they
        /// meet certain criteria, as opposed to every mergeable candidate. <see cref="PredicateType"/> must be set.
        /// </summary>
        public string Predicate { get; set; }

        /// <summary>
        /// The <see cref="Type"/> to look for the <see cref="Predicate"/> method in.
        /// </summary>
        public Type PredicateType { get; set; }

        /// <summary>
        /// Skips the first N <see cref="Order"/>ed groups. Used to provide multiple fallbacks.
        /// </summary>
        public int Skip { get; set; }

        internal object MergeRule => _mergeRule.Value;

        /// <summary>
        /// The type which should be applied to a property of a merge candidate.
        /// This is the input type of the merge.
        /// </summary>
        public Type MergeableType { get; set; }

        /// <summary>
        /// Gets the property being referenced by this attribute.
        /// </summary>
        public PropertyInfo GetProperty()
        {
            // From must be set before the first call, and Merger fills it with the target property
            // name when it is empty. The result is cached, so a later change to From or
            // MergeableType is not seen.
            if (_property == null)
                _property = MergeableType.GetProperty(From);

            // A missing property is reported on every call, since nothing is cached in that case.
            if (_property == null)
                throw new InvalidOperationException("Type " + MergeableType.Name + " does not have a Property " + From);

            return _property;
        }

        /// <summary>
        /// Gets the value being referenced by this attribute.
        /// </summary>
        public object GetPropertyValue(object candidate)
        {
            // Built once from GetProperty and reused for every candidate.
            if (_accessor == null)
                _accessor = FastPropertyAccessor.GetPropertyAccessor(GetProperty());

            return _accessor.GetValue(candidate);
        }

        /// <summary>
        /// The property of the source type which will take this attribute's value.
        /// </summary>
        internal PropertyInfo TargetProperty
        {
            get { return _target; }
            set
            {
                // Assigning a different property drops the cached setter, so the next
                // SetPropertyValue builds one for the new target. Reassigning the same property
                // keeps the setter.
                if (_target != value)
                {
                    _target = value;
                    _setter = null;
                }
            }
        }

        /// <summary>
        /// Sets the value of the <see cref="TargetProperty"/>
        /// </summary>
        internal void SetPropertyValue(object target, object value)
        {
            // TargetProperty must be assigned first; Merger does this when it builds its cache.
            if (_setter == null)
                _setter = FastPropertyAccessor.GetPropertyAccessor(TargetProperty);

            _setter.SetValue(target, value);
        }
    }
}
