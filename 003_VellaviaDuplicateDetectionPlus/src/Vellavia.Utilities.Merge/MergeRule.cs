namespace Vellavia.Utilities.Merge
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Linq.Expressions;

    /// <summary>
    /// Provides the functionality to merge candidates of a type.
    /// </summary>
    /// <typeparam name="TInput">The candidate type</typeparam>
    [System.Runtime.InteropServices.ComVisible(true)]
    public abstract class MergeRule<TInput> : IMergeRule<TInput>
    {
        #region Constructor

        /// <summary>
        /// The attribute supplies the property, predicate and Skip count used by Merge.
        /// </summary>
        protected MergeRule(MergeAttribute attr)
        {
            Attribute = attr;
        }

        #endregion

        protected MergeAttribute Attribute { get; }

        private Func<TInput, bool> _predicate;
        /// <summary>
        /// Static per closed TInput and keyed on the attribute through its Equals and GetHashCode,
        /// so equal attributes share one compiled predicate. Plain Dictionary, no locking.
        /// </summary>
        private static readonly IDictionary<MergeAttribute, Func<TInput, bool>> PredicateCache
          = new Dictionary<MergeAttribute, Func<TInput, bool>>();

        private Func<TInput, bool> GetPredicate()
        {
            // A cache hit also fills _predicate for this instance.
            if (PredicateCache.TryGetValue(Attribute, out _predicate))
                return _predicate;

            if (string.IsNullOrEmpty(Attribute.Predicate) || Attribute.PredicateType == null)
                return null;

            // Static methods only, public or not; the first parameter's type is what the candidate
            // is converted to.
            var method = Attribute.PredicateType.GetMethod(Attribute.Predicate, System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static);
            if (method == null)
                throw new MissingMethodException("Cannot find predicate method " + Attribute.Predicate);

            // param => predicate(param)
            var param = Expression.Parameter(typeof(TInput));
            // Expression.Convert lets a predicate take a base or interface type of TInput.
            var body = Expression.Call(null, method, Expression.Convert(param, method.GetParameters()[0].ParameterType));
            var lambda = Expression.Lambda<Func<TInput, bool>>(body, param);
            _predicate = lambda.Compile();
            PredicateCache[Attribute] = _predicate;

            return _predicate;
        }

        /// <summary>
        /// Performs the actual merge rule logic.
        /// </summary>
        /// <param name="candidates">The set of candidates</param>
        /// <returns>The result of the merge rule logic applied to the candidates</returns>
        public virtual object Merge(IEnumerable<TInput> candidates)
        {
            // Order matters: filter, group and sort, then Skip drops whole groups before the first
            // remaining one is chosen.
            if (!string.IsNullOrEmpty(Attribute.Predicate))
            {
                candidates = candidates.Where(GetPredicate());
            }

            var orderedGroups = GroupAndSort(candidates);

            if (Attribute.Skip != 0)
            {
                orderedGroups = orderedGroups.Skip(Attribute.Skip);
            }

            // Materialised once so IsValid and the choice of first group see the same groups.
            var orderedGroupArray = orderedGroups.ToArray();

            if (IsValid(orderedGroupArray))
            {
                // Each IsValid here rejects an empty array, so a group is present.
                var result = orderedGroupArray.FirstOrDefault();

                return GetMergedValue(result);
            }
            return null;
        }

        /// <summary>
        /// Takes the candidates a groups them together based on some criteria (that is specific to the
        /// merge rule attribute) and returns the result in a priority order (i.e. the first group is the
        /// one to take)
        /// </summary>
        /// <param name="candidates">The set of candidates to group and sort</param>
        /// <returns>The groups of the candidates which represent merge groups which are sorted by priority.</returns>
        /// <example>
        /// A merge attribute that takes the longest string of all candidates could return
        /// one or more groups. Each group is a unique string. These groups would then be ordered
        /// by the lengths of the strings.
        /// </example>
        protected abstract IEnumerable<IGrouping<object, TInput>> GroupAndSort(IEnumerable<TInput> candidates);

        /// <summary>
        /// Determines whether the merge group(s) constitutes a valid merge.
        /// </summary>
        /// <param name="orderedGroups">The set of merge groups.</param>
        /// <returns>true if valid; otherwise false.</returns>
        /// <remarks>
        /// For example, different merge rules may have different requirements on whether
        /// the final merge group(s) should be a unique set or instead where to have more than one
        /// item in the merge group.
        /// 
        /// The default implementation returns false if there is more than one item in the first merge group.
        /// </remarks>
        protected virtual bool IsValid(IGrouping<object, TInput>[] orderedGroups)
        {
            if (orderedGroups.Length == 0) return false;

            // Assumes all have the same value.
            if (orderedGroups[0].Count() != 1) return false;

            return true;
        }

        /// <summary>
        /// Determines the final merge
        /// </summary>
        /// <param name="candidates">The merge group</param>
        /// <returns>The value of the property which should be merged.</returns>
        protected virtual object GetMergedValue(IGrouping<object, TInput> candidates)
        {
            // Takes the first candidate's value; rules with one catch-all group override this.
            return Attribute.GetPropertyValue(candidates.First());
        }

        /// <summary>
        /// Determines whether the candidate has a null or empty value.
        /// </summary>
        /// <param name="element">The candidate</param>
        /// <returns>true if not null or empty; otherwise false.</returns>
        protected bool IsNotEmpty(TInput element)
        {
            var value = Attribute.GetPropertyValue(element);
            // Only strings have an empty form; 0 or other default values count as not empty.
            return value != null && !(value is string && string.IsNullOrEmpty((string)value));
        }
    }
}
