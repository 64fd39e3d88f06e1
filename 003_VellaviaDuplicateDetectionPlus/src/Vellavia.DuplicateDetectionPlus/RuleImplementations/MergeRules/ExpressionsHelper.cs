/*
 * Renames field references in place, mapping old field names to new ones across a filter's
 * expression tree or a list of sort expressions. Nodes that are field expressions get their
 * FieldName replaced when the mapping has an entry for it, and every child is then visited
 * recursively.
 */
using System.Collections.Generic;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine.Model;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public static class ExpressionsHelper
    {
        public static void SwitchFieldNames(this IExpression filter, IDictionary<string, string> fieldMappings)
        {
            // A null node ends the walk for that branch, so both a null root filter and a null
            // child are accepted.
            if (filter == null) return;

            IFieldExpression fieldFilter = filter as IFieldExpression;
            if (fieldFilter != null)
            {
                // Names without an entry in the mapping are left as they are. With a mapping of
                // "name" to "fullname", a field "name" becomes "fullname" and a field "email" is
                // unchanged.
                if (fieldMappings.TryGetValue(fieldFilter.FieldName, out var newName))
                    fieldFilter.FieldName = newName;
            }

            // Children are visited even when the node itself is a field expression, so nested
            // field references deep in the tree are renamed too.
            foreach (var child in filter.Children)
            {
                SwitchFieldNames(child, fieldMappings);
            }
        }

        public static void SwitchFieldNames(this ISorts sorts, IDictionary<string, string> fieldMappings)
        {
            // Each sort's expression is handed to the filter overload, so nested field references
            // inside sort expressions are renamed as well.
            foreach (var sort in sorts)
            {
                SwitchFieldNames(sort.Expression, fieldMappings);
            }
        }
    }
}
