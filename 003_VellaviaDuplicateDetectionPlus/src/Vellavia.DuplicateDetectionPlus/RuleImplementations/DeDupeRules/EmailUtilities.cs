using System.Collections.Generic;
using System.Linq;

namespace Vellavia.DuplicateDetectionPlus.RuleImplementations.DeDupeRules
{
    /// <summary>Utility methods relating to email addresses.</summary>
    public static class EmailUtilities
    {
        /// <summary>Returns a collection of alternative interpretations of the supplied email.</summary>
        /// <param name="email">The email address to alternate.</param>
        /// <param name="includeOriginal">Include the supplied email as the first item</param>
        public static IEnumerable<string> GetAlternativeEmails(string email, bool includeOriginal)
        {
            // Lazy sequence; the original is prepended only when requested, ahead of the
            // alternatives.
            var alternatives = GetAlternativeEmails(email);
            if (includeOriginal) alternatives = new[] { email }.Concat(alternatives);
            return alternatives;
        }

        /// <summary>Returns a collection of alternative interpretations of the supplied email.</summary>
        /// <param name="email">The email address to alternate.</param>
        public static IEnumerable<string> GetAlternativeEmails(string email)
        {
            int index = email.IndexOf('@');
            // Needs exactly one '@' with text on both sides; otherwise an empty sequence, never
            // null.
            if (index == -1 || index == 0 || index == email.Length - 1) return new string[] { };
            if (email.IndexOf('@', index + 1) != -1) return new string[] { };
            // Only the domain is lowercased; the local part keeps its case.
            string prefix = email.Substring(0, index), domain = email.Substring(index + 1).ToLower();
            if (domain != "gmail.com" && domain != "googlemail.com") return new string[] { };
            var newDomain = domain == "gmail.com" ? "googlemail.com" : "gmail.com";
            return new[] { prefix + "@" + newDomain };
        }

        /// <summary>
        /// CRLF line ends yield empty entries here, and no valid address has an empty prefix.
        /// Matching ignores case.
        /// </summary>
        private static readonly HashSet<string> GenericEmailPrefixes = new HashSet<string>(Properties.Resources.GenericEmailPrefixes.Split('\r', '\n'), System.StringComparer.InvariantCultureIgnoreCase);

        /// <summary>Tests whether an email address has a generic prefix.</summary>
        /// <param name="email">The address to test.</param>
        /// <returns>True if the email has a generic prefix.</returns>
        public static bool IsGeneric(string email)
        {
            int index = email.IndexOf('@');
            if (index == -1 || index == 0 || index == email.Length - 1) return false;
            if (email.IndexOf('@', index + 1) != -1) return false;
            string prefix = email.Substring(0, index);
            return GenericEmailPrefixes.Contains(prefix);
        }
    }
}
