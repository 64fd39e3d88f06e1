/*
 * Holds one person's name parts, with merge attributes on each part declaring the ordered rules
 * used when duplicate names are combined. Level rates how specific the name is from its surname
 * and forename, Forenames breaks the forename and middle name into normalized tokens, and Initials
 * takes the first character of each token. ToString joins only title, forename and surname.
 */
using System.Runtime.InteropServices;
using System.Text;
using Vellavia.Utilities.Merge;
using Vellavia.Utilities.Person.MergeAttributes;
using Vellavia.Utilities.Person.Model;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public class Name : IName
    {
        /// <summary>
        /// Every part starts empty rather than null.
        /// </summary>
        public Name()
        {
            Title = "";
            Forename = "";
            MiddleName = "";
            Surname = "";
            Suffix = "";
        }

        public Name(string title, string forename, string middleName, string surname, string suffix)
        {
            Title = title;
            Forename = forename;
            MiddleName = middleName;
            Surname = surname;
            Suffix = suffix;
        }

        /// <summary>
        /// The first argument gives each rule's order among the property's merge attributes.
        /// </summary>
        [TitleHierarchyMerge(0, typeof(IName))]
        [MostPopularMerge(1, typeof(IName))]
        [TakeFirstMerge(2, typeof(IName))]
        public string Title { get; set; }

        [MostPopularMerge(0, typeof(IName))]
        [LongestStringMerge(1, typeof(IName), EnsureConsistent = true)]
        [TakeFirstMerge(2, typeof(IName))]
        public string Forename { get; set; }

        [MostPopularMerge(0, typeof(IName))]
        [LongestStringMerge(1, typeof(IName), EnsureConsistent = true)]
        [TakeFirstMerge(2, typeof(IName))]
        public string MiddleName { get; set; }

        [MostPopularMerge(0, typeof(IName))]
        [TakeFirstMerge(1, typeof(IName))]
        public string Surname { get; set; }

        [MostPopularMerge(0, typeof(Name))]
        [TakeFirstMerge(1, typeof(Name))]
        public string Suffix { get; set; }

        /// <summary>
        /// A name without a surname stays at Premise; "J Smith" rates Initial, "John Smith" rates
        /// Forename, and a surname with an empty forename rates Surname.
        /// </summary>
        public MatchLevel Level
        {
            get
            {
                var level = MatchLevel.Premise;

                if (this.HasSurname())
                {
                    level = MatchLevel.Surname;

                    if (this.HasFirstInitialOnly())
                    {
                        level = MatchLevel.Initial;
                    }
                    else if (this.HasFullForename())
                    {
                        level = MatchLevel.Forename;
                    }
                }

                return level;
            }
        }

        public string[] Forenames
        {
            get
            {
                // Forename "Mary-Jane" with middle name "Ann" splits into three tokens, and
                // repeated separators leave no empty tokens.
                var forenames = (Forename + " " + MiddleName).Split(new[] { ' ', '-', ',', '.' }, System.StringSplitOptions.RemoveEmptyEntries);
                for (var i = 0; i < forenames.Length; ++i)
                    forenames[i] = Common.StringExtensions.NormalizeString(forenames[i]);

                return forenames;
            }
        }
        /// <summary>
        /// The tokens of "Mary-Jane Ann" give three initials, one per token, in order.
        /// </summary>
        public string Initials
        {
            get
            {
                var retVal = "";
                foreach (var forename in Forenames)
                    if (!string.IsNullOrEmpty(forename))
                        retVal += forename[0];

                return retVal;
            }
        }

        /// <summary>
        /// Middle name and suffix are left out, and a single space goes only between parts that are
        /// present, so a lone surname prints with no leading space.
        /// </summary>
        public override string ToString()
        {
            var builder = new StringBuilder();

            if (this.HasTitle())
            {
                builder.Append(Title);
            }
            if (this.HasTitle() && (this.HasForename() || this.HasSurname()))
            {
                builder.Append(" ");
            }

            if (this.HasForename())
            {
                builder.Append(Forename);
            }
            if (this.HasForename() && this.HasSurname())
            {
                builder.Append(" ");
            }

            if (this.HasSurname())
            {
                builder.Append(Surname);
            }

            return builder.ToString();
        }
    }
}
