/*
 * Holds the records being merged and a shared cache that stores parsed filter expressions and sort
 * definitions, keyed by their text. Cache must be assigned before either parse method is called.
 */
using Vellavia.Expressions;
using Vellavia.Expressions.Model;
using Vellavia.Query.Engine;
using Vellavia.Query.Engine.Model;
using System.Collections.Generic;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.MergeRules
{
    public class MergeContext
    {
        public List<MergeCandidateRecord> Records { get; set; }

        public IDictionary<string, object> Cache { get; set; }

        internal IExpression ParseExpression(string expression, IDictionary<string, string> fieldMappings)
        {
            // The "EXPR:" and "SORTS:" prefixes keep an expression and a sort with the same text
            // in separate cache entries.
            if (Cache.TryGetValue("EXPR:" + expression, out var parseResult))
            {
                return (IExpression)parseResult;
            }
            var e = ExpressionsParser.Parse(expression, false);
            if (fieldMappings != null)
            {
                e.SwitchFieldNames(fieldMappings);
            }
            // The cache key ignores fieldMappings, so later calls with the same text get the field
            // names as mapped on the first parse.
            Cache["EXPR:" + expression] = e;
            return e;
        }

        internal ISorts ParseSorts(string sorts, IDictionary<string, string> fieldMappings)
        {
            if (Cache.TryGetValue("SORTS:" + sorts, out var parseResult))
            {
                return (ISorts)parseResult;
            }
            var e = QueriesParser.ParseSorts(sorts);
            if (fieldMappings != null)
            {
                e.SwitchFieldNames(fieldMappings);
            }
            // Follows the same rule as expressions: the first parse for a given sort text fixes
            // the field mapping applied to it.
            Cache["SORTS:" + sorts] = e;
            return e;
        }
    }
}
