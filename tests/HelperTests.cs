/*
 * Checks ActLibrary's helpers for text cleanup, formatting, parsing, date arithmetic and small
 * utilities, plus Base64 and the sorting and equality rules of ListItem. Most cases call static
 * methods directly; those that need the database, such as state abbreviations and the HTML details
 * setting, go through a library from TestSupport.NewLibrary. Dates in the asserts are written day
 * first, the order parseDate and formatDateValue work with.
 */
using System;
using System.Collections.Generic;
using Xunit;

namespace IxviVex.Tests
{
    public class HelperTests
    {
        [Fact]
        public void Details_and_addresses_come_out_as_plain_text()
        {
            // RTF control words and the font table are dropped, and each par mark becomes a CRLF
            // with no trailing break.
            Assert.Equal("Hello world\r\nBye", ActLibrary.clean_Details(@"{\rtf1\ansi{\fonttbl{\f0 Arial;}}\f0\fs20 Hello \b world\b0\par Bye\par}"));
            // HTML spans are stripped, breaks become CRLF without a final one, and entities are
            // decoded.
            Assert.Equal("Tom & Jerry\r\n<ok>", ActLibrary.clean_Details("<span style=\"color: #000000;\">Tom &amp; Jerry<br /></span><span>&lt;ok&gt;<br /></span>"));
            // Blank and null parts are skipped; city, state and postcode share one segment joined
            // by spaces, with commas between segments.
            Assert.Equal("1 Main St, Springfield NSW 2000, Australia", ActLibrary.Format_Address_SingleLine("1 Main St", "", null, "Springfield", "NSW", "2000", "Australia"));
        }

        [Fact]
        public void Library_helpers_read_states_durations_and_notes_format_from_the_database()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            // A full state name maps to its abbreviation from the database; anything else comes
            // back as given.
            Assert.Equal("NSW", lib.Get_AbbrieviatedState("New South Wales"));
            Assert.Equal("Vic", lib.Get_AbbrieviatedState("Vic"));
            Assert.Equal("Atlantis", lib.Get_AbbrieviatedState("Atlantis"));
            // ParseDuration reads the same spelled-out form Time_ToString writes.
            Assert.Equal(TimeSpan.FromMinutes(90), ActLibrary.ParseDuration("1 hour 30 minutes"));
            Assert.Equal("2 hours 5 minutes", lib.Time_ToString(new TimeSpan(2, 5, 0)));

            // The test database's schema version allows HTML details.
            Assert.True(lib.UseHTMLDetails());
            string html = lib.FormatHTMLDetails("Tom & <Jerry>\r\n\r\n\"Hi\" it's me");
            // Each non-blank line is HTML-encoded and wrapped in htmlLineTemplate, and the blank
            // line between them is dropped.
            Assert.Equal(string.Format(ActLibrary.htmlLineTemplate, "Tom &amp; &lt;Jerry&gt;") + string.Format(ActLibrary.htmlLineTemplate, "&quot;Hi&quot; it&#39;s me"), html);
            // clean_Details decodes it back, so the blank line does not survive the round trip.
            Assert.Equal("Tom & <Jerry>\r\n\"Hi\" it's me", ActLibrary.clean_Details(html));
            string plain; bool? htmlRemoved;
            // True with htmlRemoved set when markup was stripped; false with the text unchanged
            // and htmlRemoved null when there was none.
            Assert.True(ActLibrary.PlainTextDetails(html, out plain, out htmlRemoved));
            Assert.True(htmlRemoved);
            Assert.False(ActLibrary.PlainTextDetails("just text", out plain, out htmlRemoved));
            Assert.Equal("just text", plain);
            Assert.Null(htmlRemoved);
            Assert.Equal("", lib.FormatHTMLDetails(" \r\n"));

            lib.actfwk.ActDatabase.SchemaVersion = "21.1.0";
            // A new library is built after the schema version changes, and with 21.1.0 HTML
            // details are off.
            Assert.False(new ActLibrary(lib.actfwk).UseHTMLDetails());
        }

        [Fact]
        public void Values_convert_and_format_with_their_defaults()
        {
            var lib = TestSupport.NewLibrary();
            // An 11-character value is spaced 2-3-3-3; the shorter value comes back unchanged.
            Assert.Equal("51 824 753 556", ActLibrary.Format_ABN("51824753556"));
            Assert.Equal("5182475", ActLibrary.Format_ABN("5182475"));
            // Unlike the single-line form, every non-blank part is separated by commas and the
            // blank country is left out.
            Assert.Equal("1 Main St, Springfield, NSW, 2000", ActLibrary.Format_Address_CommaSeparated("1 Main St", "", null, "Springfield", "NSW", "2000", ""));
            Assert.Equal(12, ActLibrary.convert_StringToInt("12", 7));
            // Unparsable text gives the supplied default.
            Assert.Equal(7, ActLibrary.convert_StringToInt("twelve", 7));
            // A leading $ is accepted.
            Assert.Equal(1.5m, ActLibrary.convert_StringToDecimal("$1.5", 0));
            Assert.Equal(2m, ActLibrary.convert_StringToDecimal("n/a", 2));
            // Zero formats as an empty string, while other values come back as the decimal itself.
            Assert.Equal("", ActLibrary.formatDecimalValue(0m));
            Assert.Equal(2.5m, ActLibrary.formatDecimalValue(2.5m));
            Assert.Equal("25/12/2023", ActLibrary.formatDateValue(new DateTime(2023, 12, 25)));
            // DateTime.MinValue formats as an empty string.
            Assert.Equal("", ActLibrary.formatDateValue(DateTime.MinValue));
            Assert.Equal("1 hour 30 minutes", ActLibrary.formatTimeValue(TimeSpan.FromMinutes(90)));
            // Zero minutes leave only the hours part, trailing space included.
            Assert.Equal("2 hours ", ActLibrary.formatTimeValue(TimeSpan.FromHours(2)));
            Assert.Equal(TimeUnits.WEEKS, lib.getTimeUnit("weeks"));
            // An unrecognised unit falls back to DAYS.
            Assert.Equal(TimeUnits.DAYS, lib.getTimeUnit("fortnights"));
            // TimeUnits compare so that the smaller unit is the lower value.
            Assert.True(TimeUnits.SECONDS < TimeUnits.MINUTES && TimeUnits.MONTHS < TimeUnits.YEARS);
            // The first date is a Sunday, the second the Monday after it.
            Assert.True(lib.isWeekend(new DateTime(2023, 1, 8)) && lib.isWorkDay(new DateTime(2023, 1, 9)));
            Assert.Equal("s", ActLibrary.Plural(2));
            Assert.Equal("", ActLibrary.Plural(1));
            Assert.Equal("abc", lib.TrimToLength("abcdef", 3));
            Assert.Equal("ab", lib.TrimToLength("ab", 3));
            Assert.Equal("Hello World", ActLibrary.ToInitialCaps("hELLO wORLD"));
            Assert.Equal("YTpi", Base64.Encode("a:b"));
            Assert.Equal("a:b", Base64.Decode("YTpi"));

            var items = new List<ListItem> { new ListItem("pear", 1), new ListItem("apple", 2), new ListItem("fig", 3) };
            // sortListItems orders by text.
            items.Sort(new sortListItems());
            Assert.Equal("apple fig pear", string.Join(" ", items));
            // Equality goes by text alone and is case-sensitive: the value is ignored, yet Fig and
            // fig differ.
            Assert.Equal(new ListItem("fig", 99), items[1]);
            Assert.NotEqual(new ListItem("Fig", 3), items[1]);
            // Hashing agrees with equality, so two items with the same text collapse into one set
            // entry.
            Assert.Single(new HashSet<ListItem> { new ListItem("fig", 3), new ListItem("fig", 99) });
        }

        [Fact]
        public void Format_Phone_regroups_10_and_11_digits_only()
        {
            // Plus sign, brackets and dashes are dropped; 11 digits are grouped 2-3-3-3 and 10
            // digits 4-3-3.
            Assert.Equal("61 412 345 678", ActLibrary.Format_Phone("+61 (412) 345-678"));
            Assert.Equal("0412 345 678", ActLibrary.Format_Phone("0412-345-678"));
            // Nine digits match neither length, so the text is returned as it was.
            Assert.Equal("(02) 9876-543", ActLibrary.Format_Phone("(02) 9876-543"));
            // null gives an empty string.
            Assert.Equal("", ActLibrary.Format_Phone(null));
        }

        [Fact]
        public void ExtractDollarValue_reads_the_amount_in_each_form()
        {
            Assert.Equal(12.50m, ActLibrary.ExtractDollarValue("cost $12.50 each"));
            // A trailing dot is allowed, and a second dot ends the number, so $1.2.3 reads 1.2.
            Assert.Equal(5m, ActLibrary.ExtractDollarValue("$5."));
            Assert.Equal(1.2m, ActLibrary.ExtractDollarValue("$1.2.3"));
            Assert.Null(ActLibrary.ExtractDollarValue("no money"));
            // A $ not followed by digits yields null.
            Assert.Null(ActLibrary.ExtractDollarValue("$abc"));
            Assert.Equal(12.5, ActLibrary.ExtractDollarValue_AsDouble("cost $12.50 each"));
            // Without a $ nothing is found.
            Assert.Null(ActLibrary.ExtractDollarValue_AsDouble("12.50"));

            string rest;
            // Thousands separators are accepted; rest is the trimmed text before the amount, so "
            // due" is not kept.
            Assert.Equal(1200.50m, ActLibrary.ExtractDollarValue(" Fee $1,200.50 due", out rest));
            Assert.Equal("Fee", rest);
            // With two amounts this overload returns the last one.
            Assert.Equal(4m, ActLibrary.ExtractDollarValue("$3 or $4", out rest));
            Assert.Equal(2.25m, ActLibrary.ExtractDollarValue("$1.50 or $2.25", out rest));
            Assert.Null(ActLibrary.ExtractDollarValue("plain text ", out rest));
            // When nothing is found rest is the whole input, trimmed.
            Assert.Equal("plain text", rest);
        }

        [Fact]
        public void AddBusinessDays_skips_weekends_both_ways()
        {
            var friday = new DateTime(2023, 1, 6);
            var monday = new DateTime(2023, 1, 9);
            // Friday plus one business day skips the weekend to Monday; plus six runs Monday to
            // Friday for five, then the next Monday.
            Assert.Equal(monday, ActLibrary.AddBusinessDays(friday, 1));
            Assert.Equal(new DateTime(2023, 1, 16), ActLibrary.AddBusinessDays(friday, 6));
            // From a Saturday, one business day on is Monday.
            Assert.Equal(monday, ActLibrary.AddBusinessDays(friday.AddDays(1), 1));
            Assert.Equal(friday, ActLibrary.AddBusinessDays(monday, -1));
            // Going back six from Monday: Friday down to Monday counts five, and the sixth is the
            // Friday before.
            Assert.Equal(new DateTime(2022, 12, 30), ActLibrary.AddBusinessDays(monday, -6));
            // From a Sunday, one back is Friday; zero leaves the date as it is.
            Assert.Equal(friday, ActLibrary.AddBusinessDays(monday.AddDays(-1), -1));
            Assert.Equal(friday, ActLibrary.AddBusinessDays(friday, 0));
        }

        [Fact]
        public void parseDate_and_parseTime_accept_their_formats_only()
        {
            var lib = TestSupport.NewLibrary();
            var christmas = new DateTime(2023, 12, 25);
            // Every day-first form, two-digit years and surrounding spaces included, gives the
            // same date.
            foreach (string text in new[] { "25/12/2023", "December 25, 2023", "25/12/23", "25-12-2023", "25-12-23", "2023-12-25", " 25/12/2023 ", "25-12-1023" })
                Assert.Equal(christmas, lib.parseDate(text));
            Assert.Equal(new DateTime(2023, 5, 25), lib.parseDate("25-May-2023"));
            // Month-first text is rejected rather than read the other way.
            Assert.Null(lib.parseDate("12/25/2023"));
            Assert.Null(lib.parseDate("soon"));
            Assert.Null(lib.parseDate(null));
            // A format string replaces the built-in formats; an empty one falls back to them.
            Assert.Equal(christmas, lib.parseDate("20231225", "yyyyMMdd"));
            Assert.Equal(christmas, lib.parseDate("2023-12-25", ""));
            // With a format given, text in another form gives null.
            Assert.Null(lib.parseDate("2023-12-25", "yyyyMMdd"));
            // These asserts pin how stray years are read: 1023, 0024 and 0999 keep their last two
            // digits in the 2000s, while 0001 gives null with or without a format.
            Assert.Equal(new DateTime(2024, 3, 7), lib.parseDate("07-03-0024"));
            Assert.Equal(new DateTime(2024, 3, 7), lib.parseDate("0024-03-07", "yyyy-MM-dd"));
            Assert.Equal(new DateTime(2099, 3, 7), lib.parseDate("07-03-0999"));
            Assert.Null(lib.parseDate("07-03-0001"));
            Assert.Null(lib.parseDate("0001-03-07", "yyyy-MM-dd"));

            // parseTime returns today's date plus the time, and reads both 12-hour and 24-hour
            // forms.
            Assert.Equal(DateTime.Today.AddHours(14.5), lib.parseTime("2:30 PM"));
            Assert.Equal(DateTime.Today.AddHours(9.25), lib.parseTime("09:15 AM"));
            Assert.Equal(DateTime.Today.AddHours(14.5), lib.parseTime("14:30"));
            // Hour 25 and date text both give null.
            Assert.Null(lib.parseTime("25:00"));
            Assert.Null(lib.parseTime("25/12/2023"));
        }

        [Fact]
        public void Months_between_dates_count_whole_months_then_a_fraction()
        {
            var jan1 = new DateTime(2023, 1, 1);
            Assert.Equal(1.0, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(jan1, new DateTime(2023, 2, 1)));
            Assert.Equal(2.0, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(jan1, new DateTime(2023, 3, 1)));
            // One whole month, then 14 of February's 28 days for 0.5.
            Assert.Equal(1.5, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(jan1, new DateTime(2023, 2, 15)));
            Assert.Equal(0.0, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(jan1, jan1));
            // An end before the start gives 0, not a negative count.
            Assert.Equal(0.0, ActLibrary.ReturnDiffereceBetweenTwoDatesInMonths(jan1, jan1.AddDays(-5)));
        }

        [Fact]
        public void ToProperCase_capitalises_each_word_and_keeps_the_spacing()
        {
            Assert.Equal("Hello World", ActLibrary.ToProperCase("hello WORLD"));
            // Runs of spaces and leading or trailing spaces are kept as they are.
            Assert.Equal("Ab  Cd", ActLibrary.ToProperCase("ab  cd"));
            Assert.Equal(" X ", ActLibrary.ToProperCase(" x "));
            Assert.Equal("", ActLibrary.ToProperCase(""));
        }

        [Fact]
        public void MRound_rounds_to_the_nearest_multiple_halves_to_even()
        {
            // 7.5/5 is 1.5 and 12.5/5 is 2.5; both round to the even 2, giving 10.
            Assert.Equal(10m, ActLibrary.MRound(7.5m, 5m));
            Assert.Equal(10m, ActLibrary.MRound(12.5m, 5m));
            // 13/5 is 2.6, which rounds to 3, giving 15.
            Assert.Equal(15m, ActLibrary.MRound(13m, 5m));
            // 0.8/0.25 is 3.2, which rounds to 3, giving 0.75.
            Assert.Equal(0.75m, ActLibrary.MRound(0.8m, 0.25m));
            // A zero multiple throws from the decimal division.
            Assert.Throws<DivideByZeroException>(() => ActLibrary.MRound(1m, 0m));
        }

        [Fact]
        public void CleanFilename_drops_or_replaces_invalid_characters()
        {
            // By default the invalid characters, here the slash and the NUL, are removed.
            Assert.Equal("Q1Q2 report.txt", ActLibrary.CleanFilename("Q1/Q2 report.txt\0"));
            // With a replacement given, each invalid character becomes that text.
            Assert.Equal("Q1-Q2 report.txt-", ActLibrary.CleanFilename("Q1/Q2 report.txt\0", "-"));
            Assert.Equal("Q1Q2", ActLibrary.CleanFilename("Q1/Q2", ""));
        }

        [Fact]
        public void Lists_split_and_join_on_semicolons()
        {
            // Entries are trimmed and empty ones dropped.
            Assert.Equal(new List<string> { "a", "b", "c" }, ActLibrary.StringToList("a; b;;c ;"));
            // As asserted, the empty entry before the first semicolon is kept.
            Assert.Equal(new List<string> { "", "x" }, ActLibrary.StringToList(" ; x"));
            Assert.Empty(ActLibrary.StringToList(""));
            // Entries are joined with "; ", and spaces inside an entry are kept.
            Assert.Equal("a; b c", ActLibrary.ListToString(new List<string> { "a", "b c" }));
            Assert.Equal("", ActLibrary.ListToString(new List<string>()));
        }

        [Fact]
        public void validate_EmailAddress_passes_blank_and_well_formed_addresses()
        {
            // Blank input counts as valid.
            Assert.True(ActLibrary.validate_EmailAddress(null));
            Assert.True(ActLibrary.validate_EmailAddress(""));
            Assert.True(ActLibrary.validate_EmailAddress("first.last-1@mail.example.com"));
            // A bracketed IP literal is accepted as the domain.
            Assert.True(ActLibrary.validate_EmailAddress("a@[10.0.0.1]"));
            // A domain without a dot fails, as do a space and a missing local part.
            Assert.False(ActLibrary.validate_EmailAddress("a@b"));
            Assert.False(ActLibrary.validate_EmailAddress("a b@example.com"));
            Assert.False(ActLibrary.validate_EmailAddress("@example.com"));
        }
    }
}
