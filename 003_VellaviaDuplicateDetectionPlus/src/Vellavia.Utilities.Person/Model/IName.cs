using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person.Model
{
    [ComVisible(true)]
    public interface IName
    {
        string Title { get; set; }

        string Forename { get; set; }

        string MiddleName { get; set; }

        string Surname { get; set; }

        /// <summary>The forename and middle names, each normalised.</summary>
        string[] Forenames { get; }

        /// <summary>
        /// In Name, the first letter of each Forenames entry; "John Paul" gives "JP".
        /// </summary>
        string Initials { get; }

        /// <summary>The strongest level this name could match at.</summary>
        MatchLevel Level { get; }
    }
}
