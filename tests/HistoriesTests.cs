/*
 * Exercises the history API against a fresh test library per test, covering recording, lookup
 * filters, the per-day creation limit, library document storage and matching, and history-type
 * classification. xUnit creates a new instance of the class for each test, so the constructor
 * makes a unique temporary folder and Dispose removes it and everything in it. Tests build
 * contacts, companies, groups and opportunities, create histories linked to them, and then check
 * which histories each lookup returns and in what order. Lookups are expected to return histories
 * newest first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.Contacts;
using Act.Framework.Histories;
using Act.Framework.MutableEntities;
using Xunit;

namespace IxviVex.Tests
{
    public class HistoriesTests : IDisposable
    {
        /// <summary>
        /// A GUID suffix keeps parallel or repeated runs from sharing a folder, because each test
        /// instance gets its own.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "histories-" + Guid.NewGuid());

        public HistoriesTests() { Directory.CreateDirectory(folder); }
        /// <summary>
        /// The recursive delete also removes copies and shortcut targets that tests left in the
        /// folder.
        /// </summary>
        public void Dispose() { Directory.Delete(folder, true); }

        /// <summary>
        /// Writes the file name as the file's content, so a later read of a copied attachment can
        /// show that its bytes came from this file.
        /// </summary>
        string NewFile(string name)
        {
            string path = Path.Combine(folder, name);
            File.WriteAllText(path, name);
            return path;
        }

        /// <summary>
        /// Wraps one contact in a ContactList, the shape that the _Contacts parameter of NewHistory
        /// takes.
        /// </summary>
        static ContactList One(ActLibrary lib, Contact c) => lib.actfwk.Contacts.GetContactAsContactList(c);

        [Fact]
        public void Histories_notes_and_documents_are_recorded_and_found()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Histories hs = lib.Histories;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            HistoryType done = hs.GetDefaultHistoryType(StandardActivityType.Call);
            DateTime start = DateTime.Today.AddHours(10);

            History h = hs.NewHistory(done, start, 45, "Spoke", "All good", _Contacts: One(lib, ann));
            Assert.Same(h, hs.getHistory_ByID(h.HistoryID));
            Assert.Same(h, hs.GetContactHistories(ann).Single());
            Assert.Equal("Call Completed", hs.GetField_String(h, "Type"));
            Assert.Equal("Call", hs.GetField_String(h, "Activity Type"));
            Assert.Equal("45 minutes", hs.GetField_String(h, "Duration"));
            // End Time is start plus duration: 10:00 plus 45 minutes gives 10:45, shown in short
            // time format.
            Assert.Equal(start.AddMinutes(45).ToShortTimeString(), hs.GetField_String(h, "End Time"));
            Assert.Equal("tester", hs.GetField_String(h, "Record Manager"));

            // A cleared activity's history.
            var t = lib.Activities.schedule_Activity(ann, lib.Activities.GetActivityType("Call"), start, 30, "Call back", "", lib.actfwk.CurrentUser);
            // schedule_Activity returns something with an ActivityId, not an Activity, so the
            // instance is fetched by ID before it can be cleared.
            Activity call = lib.actfwk.Activities.GetActivityInstancesByActivityId(new[] { t.ActivityId })[0];
            History cleared = call.Clear();
            Assert.Same(cleared, hs.GetHistory(call).Single());

            // A copied library document; the original is deleted afterwards.
            string file = NewFile("Report.pdf");
            History doc = hs.NewLibraryDocument(ann, null, null, null, file, false, true, "Quarterly");
            // The sixth argument passed as true is what makes the source file disappear after the
            // copy.
            Assert.False(File.Exists(file));
            // The stored attachment is a different path whose content still equals the source
            // name, which proves it was copied.
            Assert.Equal("Report.pdf", File.ReadAllText(doc.AttachmentFileName));
            Assert.Same(doc, hs.GetLibraryDocument(ann, "Report.pdf"));
            Assert.Same(doc, hs.GetLibraryDocuments(ann).Single());

            // The opportunity's details are its oldest note, written as HTML from version 22 on.
            var opp = lib.actfwk.Opportunities.CreateOpportunity();
            opp.Name = "Big deal";
            opp.Update();
            Assert.True(lib.UseHTMLDetails());
            // This note is dated tomorrow, so it is not the oldest one and must not become the
            // details.
            lib.Opportunities.AddDetailsNote(opp, "Later note", DateTime.Now.AddDays(1));
            lib.Opportunities.AddDetailsNote(opp, lib.FormatHTMLDetails("Line <one>\r\nLine two"));
            // GetDetailsText reverses FormatHTMLDetails, so the angle brackets and the CRLF come
            // back exactly as given.
            Assert.Equal("Line <one>\r\nLine two", lib.Opportunities.GetDetailsText(opp));
            Assert.StartsWith("<span", lib.Opportunities.GetDetailsNote(opp).NoteText);
        }

        [Fact]
        public void History_lookups_filter_by_types_regarding_and_both_dates()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Histories hs = lib.Histories;
            var fw = lib.actfwk;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee"), bo = TestSupport.NewContact(lib, "Bo Ng");
            var company = fw.Companies.CreateCompany(); company.Name = "Acme"; company.Update();
            ann.SetCompanyLink(company); ann.Update();
            var group = fw.Groups.CreateGroup(); group.Name = "VIP"; group.Update();
            var opp = fw.Opportunities.CreateOpportunity(); opp.Name = "Deal"; opp.Update();
            HistoryType done = hs.GetHistoryType("Call Completed"), tried = hs.GetHistoryType("Call Attempted"), note = hs.GetHistoryType("Note");
            DateTime today = DateTime.Today;

            // Ann gets four histories: h1 two days ago, h2 yesterday, h3 a note today at 9:00, and
            // h4 today at 11:00 about "B". The history for the second contact is there to show
            // that lookups stay per contact.
            History h1 = hs.NewHistory(done, today.AddDays(-2).AddHours(10), 0, "A", _Contacts: One(lib, ann));
            History h2 = hs.NewHistory(tried, today.AddDays(-1).AddHours(10), 0, "A", _Contacts: One(lib, ann));
            History h3 = hs.NewHistory(note, today.AddHours(9), 0, "A", _Contacts: One(lib, ann));
            History h4 = hs.NewHistory(done, today.AddHours(11), 0, "B", _Contacts: One(lib, ann));
            hs.NewHistory(done, today.AddHours(11), 0, "A", _Contacts: One(lib, bo));
            History h5 = hs.NewHistory(note, today.AddHours(8), 0, "C", _Companies: fw.Companies.GetCompanyAsCompanyList(company));
            History h6 = hs.NewHistory(done, today, 0, "G", _Groups: fw.Groups.GetGroupAsGroupList(group));
            History h7 = hs.NewHistory(note, today, 0, "O", _Opportunities: fw.Opportunities.GetOpportunityAsOpportunityList(opp));

            var calls = new List<HistoryType> { done, tried };
            // Only the two call types count, so note h3 drops out, and the rest come newest first:
            // h4 (today), h2 (yesterday), h1 (two days ago).
            Assert.Equal(new[] { h4, h2, h1 }, hs.GetContactHistories(ann, calls));
            // Regarding "A" removes h4, which is about "B".
            Assert.Equal(new[] { h2, h1 }, hs.GetContactHistories(ann, calls, "A"));
            // The range runs from yesterday 00:00 to tomorrow 00:00, so h2 (yesterday 10:00) is
            // kept and h1 (two days ago) is not.
            Assert.Equal(new[] { h2 }, hs.GetContactHistories(ann, calls, "A", today.AddDays(-1), today.AddDays(1)));
            // With types and regarding null and only the first date given, all four of this
            // contact's histories are expected.
            Assert.Equal(4, hs.GetContactHistories(ann, null, null, today, null).Count);
            // An empty regarding counts as a filter, not as no filter, so nothing matches.
            Assert.Empty(hs.GetContactHistories(ann, null, ""));

            // Companies and groups need types; a company's own histories and, aggregated, its contacts'.
            Assert.Null(hs.GetCompanyHistories(company, AggregationType.All, null, "C"));
            // All aggregation adds the company's contacts' histories, so the contact's note h3
            // (9:00) comes before the company's own note h5 (8:00).
            Assert.Equal(new[] { h3, h5 }, hs.GetCompanyHistories(company, AggregationType.All, new List<HistoryType> { note }));
            Assert.Equal(new[] { h5 }, hs.GetCompanyHistories(company, AggregationType.Self, new List<HistoryType> { note }));
            // The range ends at 23:00 yesterday, before h5 at 8:00 today, so nothing qualifies.
            Assert.Empty(hs.GetCompanyHistories(company, AggregationType.All, new List<HistoryType> { note }, "C", today.AddDays(-2), today.AddHours(-1)));
            Assert.Null(hs.GetGroupHistories(group, AggregationType.All));
            Assert.Equal(new[] { h6 }, hs.GetGroupHistories(group, AggregationType.All, calls, "G"));
            // Opportunities filter by regarding without types.
            Assert.Equal(new[] { h7 }, hs.GetOpportunityHistories(opp, AggregationType.All, null, "O"));
            // Types still filter for opportunities: h7 is a note, so the call types exclude it.
            Assert.Empty(hs.GetOpportunityHistories(opp, AggregationType.All, calls));
        }

        [Fact]
        public void Daily_limit_counts_that_days_histories_of_the_same_type_and_regarding()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Histories hs = lib.Histories;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            HistoryType note = hs.GetHistoryType("Note");
            // A day in the past, so hours added to it all fall on the same calendar day.
            DateTime day = DateTime.Today.AddDays(-3);

            Assert.NotNull(hs.NewHistory_DailyLimit(2, note, day.AddHours(9), 0, "Reminder", _Contact: ann));
            Assert.NotNull(hs.NewHistory_DailyLimit(2, note, day.AddHours(15), 0, "Reminder", _Contact: ann));
            // A third "Reminder" note on the same day goes over the limit of 2, and null means
            // nothing was created.
            Assert.Null(hs.NewHistory_DailyLimit(2, note, day.AddHours(17), 0, "Reminder", _Contact: ann));
            // A lower limit of 1 is already exceeded by the two existing notes.
            Assert.Null(hs.NewHistory_DailyLimit(1, note, day.AddHours(17), 0, "Reminder", _Contact: ann));
            // Midnight of the next day starts a new count.
            Assert.NotNull(hs.NewHistory_DailyLimit(2, note, day.AddDays(1), 0, "Reminder", _Contact: ann));
            Assert.NotNull(hs.NewHistory_DailyLimit(2, note, day.AddHours(17), 0, "Other", _Contact: ann));
            Assert.NotNull(hs.NewHistory_DailyLimit(2, hs.GetHistoryType("Call Completed"), day.AddHours(17), 0, "Reminder", _Contact: ann));
            // Seven calls were made and two were refused, so five histories exist.
            Assert.Equal(5, hs.GetContactHistories(ann).Count);
        }

        [Fact]
        public void Library_documents_match_by_name_ends_with_or_contains()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Histories hs = lib.Histories;
            var fw = lib.actfwk;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            var group = fw.Groups.CreateGroup(); group.Name = "VIP"; group.Update();
            var opp = fw.Opportunities.CreateOpportunity(); opp.Name = "Deal"; opp.Update();

            History doc = hs.NewLibraryDocument((MutableEntity)ann, NewFile("Q1 Report v2.PDF"));
            // A whole-name match is case-sensitive, so "report.pdf" does not match "Q1 Report
            // v2.PDF".
            Assert.Null(hs.GetLibraryDocument(ann, "report.pdf"));
            // With contains, the same lower-case text does match, so that comparison ignores case.
            Assert.Same(doc, hs.GetLibraryDocument(ann, "report.pdf", contains: true));
            Assert.Same(doc, hs.GetLibraryDocument(ann, "v2.PDF", endsWith: true));
            // endsWith is expected to respect case: "v2.PDF" matches and "v2.pdf" does not.
            Assert.Null(hs.GetLibraryDocument(ann, "v2.pdf", endsWith: true));
            Assert.Null(hs.GetLibraryDocument(ann, "summary.pdf", contains: true));

            // A shortcut keeps its file even when asked to delete it.
            string kept = NewFile("Plan.docx");
            // The last two arguments ask for a shortcut and for the source to be deleted, and the
            // shortcut wins, so the file stays.
            History shortcut = hs.NewLibraryDocument((MutableEntity)group, kept, true, true);
            Assert.True(File.Exists(kept));
            Assert.Equal(kept, shortcut.AttachmentFileName);
            // For a group, only the file name part is compared, so a different folder still finds
            // the shortcut.
            Assert.Same(shortcut, hs.GetLibraryDocument(group, Path.Combine("elsewhere", "Plan.docx")));
            Assert.Same(shortcut, hs.GetLibraryDocuments(group).Single());

            // Opportunities match the stored file name as a whole.
            History oppDoc = hs.NewLibraryDocument(fw.Opportunities.GetOpportunityAsOpportunityList(opp), kept, true);
            // For opportunities, the full stored path is compared, so the bare name "Plan.docx" on
            // the next line fails.
            Assert.Same(oppDoc, hs.GetLibraryDocument(opp, kept));
            Assert.Null(hs.GetLibraryDocument(opp, "Plan.docx"));
            // A null entity gives null instead of throwing.
            Assert.Null(hs.NewLibraryDocument((MutableEntity)null, kept));

            // A missing file creates nothing.
            Assert.Throws<FileNotFoundException>(() => hs.NewLibraryDocument(ann, null, null, null, Path.Combine(folder, "gone.txt"), false));
            Assert.Single(hs.GetLibraryDocuments(ann));
        }

        [Fact]
        public void History_types_are_told_apart_and_found_per_activity_type()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Histories hs = lib.Histories;
            var fw = lib.actfwk;
            var opp = fw.Opportunities.CreateOpportunity(); opp.Name = "Deal"; opp.Update();
            // Builds a history of the named type and links it to the opportunity only when linked
            // is true, so the same type can be tested with and without that link.
            Func<string, bool, History> make = (type, linked) => hs.NewHistory(hs.GetHistoryType(type),
                _Opportunities: linked ? fw.Opportunities.GetOpportunityAsOpportunityList(opp) : null);

            History created = make("Opportunity Created", true), won = make("Opportunity Won", true), stage = make("Opportunity Stage Changed", true);
            History field = make("Field Changed", true), plainField = make("Field Changed", false), access = make("Access Changed", false);
            // "Opportunity Created" counts for both combined checks but for neither plain change
            // check on the next line.
            Assert.True(hs.isNewOpportunity(created) && hs.isOpportunityStatusChangeOrNewOpportunity(created) && hs.isOpportunityStageChangeOrNewOpportunity(created));
            Assert.False(hs.isOpportunityStatusChange(created) || hs.isOpportunityStageChange(created));
            Assert.True(hs.isOpportunityStatusChange(won) && !hs.isOpportunityStageChangeOrNewOpportunity(won));
            Assert.True(hs.isOpportunityStageChange(stage) && !hs.isOpportunityStatusChangeOrNewOpportunity(stage));
            // Field Changed counts as a standard opportunity history only when the opportunity is
            // linked, as plainField on the next line shows.
            Assert.True(hs.isStandardOpportunityHistory(field) && hs.isStandardOpportunityHistory(won));
            Assert.False(hs.isStandardOpportunityHistory(plainField) || hs.isStandardOpportunityHistory(access));
            Assert.True(hs.isAccessChanged(access) && !hs.isAccessChanged(field));

            ActivityType meeting = fw.Activities.GetActivityType(StandardActivityType.Meeting);
            Assert.Equal("Library Document", hs.libraryDocumentHistoryType.Name);
            // The name passed here differs from the type name only in case and still resolves, but
            // only among the meeting's own history types.
            Assert.Equal("Meeting Not Held", hs.GetHistoryType(meeting, "meeting NOT held").Name);
            Assert.Null(hs.GetHistoryType(meeting, "Call Completed"));
            Assert.Equal("Meeting Held", hs.GetDefaultHistoryType(meeting).Name);
            Assert.Equal("Meeting Held", hs.GetCompletedHistoryType(meeting).Name);
            Assert.Equal("To-do Not Done", hs.GetNotCompletedHistoryType(fw.Activities.GetActivityType("To-do")).Name);
            // A null activity type gives null instead of throwing.
            Assert.Null(hs.GetDefaultHistoryType((ActivityType)null));
        }
    }
}
