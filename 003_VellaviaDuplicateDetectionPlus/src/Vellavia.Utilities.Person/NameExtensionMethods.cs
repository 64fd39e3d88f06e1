/*
 * Supplies helper tests and accessors over IName. Has and Is tests treat null and empty alike, the
 * Full variants need more than one character, the initial getters return the first character or an
 * empty string, and Normalize re-splits the forename through ForenameParser, moving the extra
 * names into the middle name.
 */
using System.Runtime.InteropServices;
using Vellavia.Utilities.Person.Model;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public static class NameExtensionMethods
    {
        /// <summary>
        /// The suffix is not included.
        /// </summary>
        public static string[] ToStringArray(this IName name)
        {
            return new[] { name.Title, name.Forename, name.MiddleName, name.Surname };
        }

        /// <summary>
        /// The suffix is ignored, so a name with only a suffix counts as blank.
        /// </summary>
        public static bool IsBlank(this IName name)
        {
            return string.IsNullOrEmpty(name.Title) && string.IsNullOrEmpty(name.Forename) && string.IsNullOrEmpty(name.MiddleName) && string.IsNullOrEmpty(name.Surname);
        }

        public static bool IsForenameBlank(this IName name)
        {
            return (string.IsNullOrEmpty(name.Forename));
        }

        public static bool IsSurnameBlank(this IName name)
        {
            return (string.IsNullOrEmpty(name.Surname));
        }

        public static string FirstInitial(this IName name)
        {
            return (name.HasForename())
                ? name.Forename.Substring(0, 1)
                : "";
        }

        public static string MiddleInitial(this IName name)
        {
            return (name.HasMiddleName())
                ? name.MiddleName.Substring(0, 1)
                : "";
        }
        public static string SurnameInitial(this IName name)
        {
            return (name.HasSurname())
                ? name.Surname.Substring(0, 1)
                : "";
        }

        public static bool HasTitle(this IName name)
        {
            return (!string.IsNullOrEmpty(name.Title));
        }

        public static bool HasForename(this IName name)
        {
            return (!string.IsNullOrEmpty(name.Forename));
        }

        /// <summary>
        /// Together with HasFirstInitialOnly this splits forenames by length: empty matches
        /// neither, one character is initial-only, two or more is full.
        /// </summary>
        public static bool HasFullForename(this IName name)
        {
            return ((name.Forename != null) && (name.Forename.Length > 1));
        }

        public static bool HasFirstInitialOnly(this IName name)
        {
            return ((name.Forename != null) && (name.Forename.Length == 1));
        }

        public static bool HasMiddleName(this IName name)
        {
            return (!string.IsNullOrEmpty(name.MiddleName));
        }

        public static bool HasFullMiddleName(this IName name)
        {
            return ((name.MiddleName != null) && (name.MiddleName.Length > 1));
        }

        public static bool HasSurname(this IName name)
        {
            return (!string.IsNullOrEmpty(name.Surname));
        }

        public static bool HasFullSurname(this IName name)
        {
            return ((name.Surname != null) && (name.Surname.Length > 1));
        }

        /// <summary>
        /// Forename "John Paul" with middle name "Roy" becomes forename "John" and middle name
        /// "Paul Roy"; the parsed extra names go before the existing middle name.
        /// </summary>
        public static void Normalize(this IName name)
        {
            // We parse the forename string
            string forename, middlename;
            ForenameParser.ParseForename(name.Forename, out forename, out middlename);
            name.Forename = forename;
            // When parsing yields no extra names, the existing middle name is left as it was.
            if (!string.IsNullOrEmpty(middlename))
            {
                if (!string.IsNullOrEmpty(name.MiddleName))
                    middlename = middlename + " " + name.MiddleName;
                name.MiddleName = middlename;
            }
        }
    }
}
