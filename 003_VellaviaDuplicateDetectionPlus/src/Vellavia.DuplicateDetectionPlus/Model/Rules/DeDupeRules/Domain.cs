/*
 * Dedupe rule data: the base and matching field lists, a top-level-domain flag and the domains to
 * exclude.
 */
namespace Vellavia.DuplicateDetectionPlus.Model.Rules.DeDupeRules
{
    public class Domain : DeDupePlusRule
    {
        public string[] BaseFieldNames { get; set; }

        public string[] MatchingFieldNames { get; set; }

        public bool ExcludeTLD { get; set; }

        public string[] ExcludedDomains { get; set; }
    }
}
