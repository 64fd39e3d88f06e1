/*
 * Holds the settings for NameScorer.ScoreNames. The defaults turn off every blank-name, nickname,
 * blacklist and title rule and derive gender from titles with DefaultDeriveGender. The distance
 * values and MinStemMatch go unchanged to the fuzzy string match for surnames, surname parts and
 * first forenames.
 */
using System.Runtime.InteropServices;

namespace Vellavia.Utilities.Person
{
    [ComVisible(true)]
    public class NameScorerOptions
    {
        public NameScorerOptions()
        {
            this.MaxDistanceBreakPoint = 5;
            this.MaxDistanceShort = 1;
            this.MaxDistanceLong = 2;
            // HalfVowelDistance applies to whole surnames and first forenames; the
            // double-barrelled surname parts are always compared without it.
            this.HalfVowelDistance = false;
            this.RequireExactTitleMatch = false;
            this.AllowBlankForenameToMatch = false;
            this.AllowAllBlankForenameToMatch = false;
            this.AllowBlankSurnameToMatch = false;
            this.AllowAllBlankSurnameToMatch = false;
            this.AllowBlankNameToMatch = false;
            this.AllowAllBlankNameToMatch = false;
            // Must not be null, since the forename stage calls it without a check.
            this.DeriveGender = new DefaultDeriveGender();
            this.AllowNicknames = false;
            this.MinStemMatch = 0;
            this.UseBlacklist = false;
            this.ForceStrongSurnameLevelMatchWithTitle = false;
        }

        public int MaxDistanceBreakPoint { get; set; }
        public int MaxDistanceShort { get; set; }
        public int MaxDistanceLong { get; set; }
        public bool HalfVowelDistance { get; set; }
        public bool RequireExactTitleMatch { get; set; }
        /// <summary>
        /// In each pair, the Blank option covers exactly one side blank and the AllBlank option
        /// covers both sides blank.
        /// </summary>
        public bool AllowBlankForenameToMatch { get; set; }
        public bool AllowAllBlankForenameToMatch { get; set; }
        public bool AllowBlankSurnameToMatch { get; set; }
        public bool AllowAllBlankSurnameToMatch { get; set; }
        public bool AllowBlankNameToMatch { get; set; }
        public bool AllowAllBlankNameToMatch { get; set; }
        public Model.IDeriveGender DeriveGender { get; set; }
        public bool AllowNicknames { get; set; }
        public int MinStemMatch { get; set; }
        public bool UseBlacklist { get; set; }
        public bool ForceStrongSurnameLevelMatchWithTitle { get; set; }
    }
}
