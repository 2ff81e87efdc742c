/*
 * Checks the rules under the jobs directly on the app's own types, with no phone. It covers the
 * filter and sort queries PageOptions builds when applied, and Participant's derived name and
 * weight figures. It also covers Metric's display strings and the trigger actions and behavior
 * that edit or color an Entry as its text changes.
 */
using Xamarin.Forms;
using Xunit;

namespace QuariDex.Tests
{
    /// <summary>
    /// The rules the jobs rest on: the participant query PageOptions builds, Participant's name and
    /// progress, Metric's display strings and the entries' validation.
    /// </summary>
    [Collection("app")]
    public class RulesTests
    {
        /// <summary>
        /// A do-nothing load command is put in place before ApplyCommand runs, so the test reads
        /// only the queries that applying builds.
        /// </summary>
        static PageOptions Apply(PageOptions options)
        {
            options.LoadItemsCommand = new Command(() => { });
            options.ApplyCommand.Execute(null);
            return options;
        }

        [Fact]
        public void AnEmptyFormQueriesEverythingNewestFirst()
        {
            var options = Apply(new PageOptions());

            // With no filter the search query is empty, and sorting falls back to newest first.
            Assert.Equal("", options.SearchQuery);
            Assert.Equal("CreatedDate Descending", options.SortQuery);
        }

        [Fact]
        public void EveryFilterJoinsTheQueryAndQuotesAreDoubled()
        {
            // Each filter adds one clause, joined by AND. The double quote in Ann"e is doubled
            // inside the string literal, while the apostrophe in the last name is kept as it is.
            var options = new PageOptions(true)
            {
                FirstName = "Ann\"e",
                LastName = "O'Neil",
                SelectedLocation = new Location { LocationId = 2 },
                SelectedChallenge = new DropDown { Value = 4 },
                SortByOptionsIndex = 2,
                IsDescending = false,
                PageNumber = 3
            };
            Apply(options);

            Assert.Equal("User.FirstName.Equals(\"Ann\"\"e\") AND User.LastName.Equals(\"O'Neil\") AND LocationId.Equals(2) AND ChallengeId.Equals(4) AND WeekNoLastWeighed < Challenge.WeekNo", options.SearchQuery);
            // Sort option 2 maps to the last name and IsDescending false gives Ascending. Applying
            // resets PageNumber from 3 to 0.
            Assert.Equal("User.LastName Ascending", options.SortQuery);
            Assert.Equal(0, options.PageNumber);
        }

        [Fact]
        public void ChallengerNameCarriesTheChosenOption()
        {
            var participant = new Participant { ChallengerName = "Jo Smith" };
            Assert.Equal("Jo Smith", participant.ChallengerName);

            // Once an option is set, ChallengerName returns the stored name, then " - ", then the
            // option.
            participant.ChallengeOption = "Graduate";
            Assert.Equal("Jo Smith - Graduate", participant.ChallengerName);
        }

        [Fact]
        public void WeightProgressIsTheLossOverTwentyAndNeverNegative()
        {
            // WeightProgress is the loss divided by 20: 10 / 20 = 0.5 and 30 / 20 = 1.5. A gain
            // clamps progress at 0, while LostWeight keeps the -5.
            Assert.Equal(0.5m, new Participant { InitialWeight = 90, LastWeight = 80 }.WeightProgress);
            Assert.Equal(1.5m, new Participant { InitialWeight = 200, LastWeight = 170 }.WeightProgress);
            Assert.Equal(0m, new Participant { InitialWeight = 80, LastWeight = 85 }.WeightProgress);
            Assert.Equal(-5m, new Participant { InitialWeight = 80, LastWeight = 85 }.LostWeight);
        }

        [Fact]
        public void MetricShowsWeightAndOnlyAPositiveBodyFat()
        {
            var metric = new Metric { Weight = 150.5m, BodyFatPercentage = 22.5m };
            Assert.Equal("150.5lbs", metric.DisplayWeight);
            Assert.Equal("22.5% BFP", metric.DisplayBFP);

            // A body-fat value of 0 gives no BFP text at all.
            Assert.Null(new Metric { BodyFatPercentage = 0 }.DisplayBFP);
        }

        static Entry EntryWith(TriggerAction<Entry> action)
        {
            var entry = new Entry();
            // An EventTrigger on TextChanged runs the action at each Text assignment, so setting
            // Text in a test acts like typing.
            entry.Triggers.Add(new EventTrigger { Event = "TextChanged", Actions = { action } });
            return entry;
        }

        [Theory]
        [InlineData("12a", "12")]
        [InlineData("12.5", "12.5")]
        public void NumericEntriesDropATypedLetter(string typed, string kept)
        {
            // A letter is dropped, leaving 12, while a decimal point is kept.
            var entry = EntryWith(new NumericValidationTriggerAction());
            entry.Text = typed;
            Assert.Equal(kept, entry.Text);
        }

        [Theory]
        [InlineData("45", "4")]
        [InlineData("31", "31")]
        public void DayEntriesStopAtThirtyOne(string typed, string kept)
        {
            // 45 is over 31, so its last digit is dropped and 4 stays; 31 itself is kept.
            var entry = EntryWith(new MonthValidationTriggerAction());
            entry.Text = typed;
            Assert.Equal(kept, entry.Text);
        }

        [Fact]
        public void YearEntriesStopAtFourDigits()
        {
            // A fifth digit is cut off, leaving the first four.
            var entry = EntryWith(new YearValidationTriggerAction());
            entry.Text = "20245";
            Assert.Equal("2024", entry.Text);
        }

        [Fact]
        public void ARequiredEntryTurnsRedWhenEmptied()
        {
            // A filled entry keeps the default background; emptying it sets the light red #FFCDD2.
            var entry = EntryWith(new RequiredValidationTriggerAction());
            entry.Text = "Jo";
            Assert.Equal(Color.Default, entry.BackgroundColor);
            entry.Text = "";
            Assert.Equal(Color.FromHex("#FFCDD2"), entry.BackgroundColor);
        }

        [Fact]
        public void ANumericBehaviorRevertsWhatIsNotANumber()
        {
            // The behavior puts back the last accepted text, 72, when 72x is not a number.
            var entry = new Entry { Behaviors = { new NumericEntryBehavior() } };
            entry.Text = "72";
            entry.Text = "72x";
            Assert.Equal("72", entry.Text);
        }
    }
}
