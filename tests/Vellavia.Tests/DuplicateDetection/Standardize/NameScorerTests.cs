/*
 * Checks the person-name scorer: the level at which two parsed names match, how the nickname and
 * look-alike options move that level, that a misspelling lowers the score, and how the merger
 * picks one name from several.
 */
using Vellavia.Utilities.Merge;
using Vellavia.Utilities.Person;
using Vellavia.Utilities.Person.Model;
using Xunit;

namespace Vellavia.Tests.DuplicateDetection.Standardize
{
    public class NameScorerTests
    {
        /// <summary>
        /// Splits title|forename|surname into a Name with its other two parts empty; every row must
        /// give three pipe-separated parts, though the title may be blank.
        /// </summary>
        static Name Parse(string name)
        {
            var parts = name.Split('|');
            return new Name(parts[0], parts[1], "", parts[2], "");
        }

        /// <summary>
        /// Forename allows small spelling differences (Jon, Smyth) and one half of a
        /// double-barrelled surname; Initial means only the initial agrees; Surname covers a
        /// differing forename, including Robert against Bob and Daniel against Daniela.
        /// </summary>
        [Theory]
        [InlineData("Mr|John|Smith", "Mr|John|Smith", MatchLevel.Forename)]
        [InlineData("|John|Smith", "|Jon|Smith", MatchLevel.Forename)]
        [InlineData("|J|Smith", "|John|Smith", MatchLevel.Initial)]
        [InlineData("|John|Smith", "|Paul|Smith", MatchLevel.Surname)]
        [InlineData("|John|Smith", "|John|Smyth", MatchLevel.Forename)]
        [InlineData("|John|Smith", "|John|Jones", MatchLevel.None)]
        [InlineData("|Anne|Smith-Jones", "|Anne|Jones", MatchLevel.Forename)]
        [InlineData("Mr|Daniel|Smith", "Mrs|Daniela|Smith", MatchLevel.Surname)]
        [InlineData("|Robert|Smith", "|Bob|Smith", MatchLevel.Surname)]
        public void ScoresTheLevelTwoNamesMatchAt(string input, string candidate, MatchLevel level)
        {
            Assert.Equal(level, NameScorer.ScoreNames(Parse(input), Parse(candidate)).Level);
        }

        [Theory]
        [InlineData("|Robert|Smith", "|Bob|Smith", false, true, MatchLevel.Forename)]
        [InlineData("|John|Hall", "|John|Hill", false, false, MatchLevel.Forename)]
        [InlineData("|John|Hall", "|John|Hill", true, false, MatchLevel.None)]
        [InlineData("|Joan|Smith", "|John|Smith", false, false, MatchLevel.Forename)]
        [InlineData("|Joan|Smith", "|John|Smith", true, false, MatchLevel.Surname)]
        public void OptionsAllowNicknamesAndBlacklistLookalikes(string input, string candidate, bool useBlacklist, bool allowNicknames, MatchLevel level)
        {
            // AllowNicknames lifts Robert and Bob to a forename match, and UseBlacklist stops
            // look-alike pairs such as Hall and Hill or Joan and John from counting as close
            // spellings.
            var options = new NameScorerOptions { UseBlacklist = useBlacklist, AllowNicknames = allowNicknames };

            Assert.Equal(level, NameScorer.ScoreNames(Parse(input), Parse(candidate), options).Level);
        }

        [Fact]
        public void ScoresAMisspeltNameBelowAnExactOne()
        {
            var exact = NameScorer.ScoreNames(Parse("|John|Smith"), Parse("|John|Smith"));
            var misspelt = NameScorer.ScoreNames(Parse("|John|Smith"), Parse("|John|Smyth"));

            Assert.False(exact.Misspelling);
            Assert.True(misspelt.Misspelling);
            Assert.True(exact.Score > misspelt.Score);
        }

        [Fact]
        public void MergerTakesTheSeniorTitleAndTheMostPopularNames()
        {
            // Dr outranks Mr for the title, and John appears in two of the three names, so it
            // beats Jon.
            var merged = Merger<Name, IName>.Merge(new System.Collections.Generic.List<IName> { Parse("Mr|John|Smith"), Parse("Dr|John|Smith"), Parse("Mr|Jon|Smith") });

            Assert.Equal("Dr", merged.Title);
            Assert.Equal("John", merged.Forename);
            Assert.Equal("Smith", merged.Surname);
        }
    }
}
