/*
 * Tests the Activities wrapper that schedules, finds, moves, clears and deletes activities, and
 * ActLibrary's calendar-permission setters, against a fresh framework from TestSupport.NewLibrary.
 * Saved activities are read back through the framework itself with Stored and AllFor, so the
 * asserts check what was stored and not the object scheduling returned. Searches and start times
 * are tied to DateTime.Today, so the fixtures place activities relative to today.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Act.Framework.Activities;
using Act.Framework.CalendarDelegates;
using Act.Framework.Contacts;
using Xunit;

namespace IxviVex.Tests
{
    public class ActivitiesTests
    {
        /// <summary>
        /// Reloads one saved activity by ID; SingleOrDefault gives null when none is stored and
        /// throws if the ID matches more than one.
        /// </summary>
        static Activity Stored(ActLibrary lib, Guid id) => lib.actfwk.Activities.GetActivityInstancesByActivityId(new[] { id }).SingleOrDefault();

        /// <summary>
        /// Every activity linked to the contact, with both date bounds left null.
        /// </summary>
        static ActivityList AllFor(ActLibrary lib, Contact c) => lib.actfwk.Activities.GetActivitiesForContact(null, null, c);

        [Fact]
        public void Activities_are_scheduled_found_cleared_and_deleted()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            ActivityType call = acts.GetActivityType("Call");
            // Lookup by name and by the standard-type enum return the same ActivityType instance.
            Assert.Same(call, acts.GetActivityType(StandardActivityType.Call));
            DateTime start = DateTime.Today.AddDays(2).AddHours(9);

            acts.schedule_Activity(ann, call, start, 30, "Catch up", "Talk it over", lib.actfwk.CurrentUser);
            acts.schedule_Meeting(ann, start.AddDays(1), 60, "Lunch", "", lib.actfwk.CurrentUser);

            // Starting at today with no end and no type filter picks up both future activities, in
            // start order.
            ActivityList found = acts.GetActivities(DateTime.Today, null, null);
            Assert.Equal(new[] { "Catch up", "Lunch" }, found.Select(a => a.Regarding));
            Activity catchUp = found[0];
            // For a single-contact activity the first contact is that contact, and the names
            // string is just that one name.
            Assert.Same(ann, acts.GetFirstAcivityContact(catchUp));
            Assert.Equal("Ann Lee", acts.GetContactNames(catchUp));
            Assert.Equal("Talk it over", acts.GetField_String(catchUp, "Details"));

            // Clearing records a history that leads back to the activity.
            var history = catchUp.Clear();
            Assert.Equal(catchUp.ActivityId, acts.GetActivity(history).ActivityId);
            // As asserted below, the cleared activity is still listed after delete_Activity while
            // the open meeting is gone.
            acts.delete_Activity(catchUp);
            acts.delete_Activity(found[1]);
            Assert.Equal(new[] { "Catch up" }, AllFor(lib, ann).Select(a => a.Regarding));
        }

        [Fact]
        public void Field_text_is_given_for_the_offered_names()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            // A fixed future start keeps the formatted times independent of the day the test runs.
            DateTime start = new DateTime(2030, 1, 15, 9, 0, 0);
            // Details are given as RTF; the Details field below comes back as plain text.
            var t = acts.schedule_Activity(ann, acts.GetActivityType("Call"), start, 90, "Catch up", "{\\rtf1\\ansi Talk \\b now\\b0\\par}", lib.actfwk.CurrentUser);
            IActivity a = Stored(lib, t.ActivityId);
            // Custom zone with a +5.5 hour offset whose standard name feeds the Timezone and
            // Timezone Fullname fields.
            TimeZoneInfo zone = TimeZoneInfo.CreateCustomTimeZone("Test", TimeSpan.FromHours(5.5), "Test Zone", "India Standard Time");

            List<string> names = acts.GetActivityFieldnames();
            Assert.Contains("Activity Type", names);
            Assert.Contains("Time And Duration String", names);
            Assert.Equal("Call", acts.GetField_String(a, "Activity Type", zone));
            // The 90 minutes are spelled out as hours and minutes after the start time.
            Assert.Equal(start.ToShortTimeString() + " (1 hour 30 minutes)", acts.GetField_String(a, "Time And Duration String", zone));
            Assert.Equal("Talk now", acts.GetField_String(a, "Details", zone));
            // Priority reads Low when none is given.
            Assert.Equal("Low", acts.GetField_String(a, "Priority", zone));
            Assert.Equal("Ann Lee", acts.GetField_String(a, "Scheduled With", zone));
            Assert.Equal("tester", acts.GetField_String(a, "Scheduled For", zone));
            // The fractional offset is written as a decimal, not as hours and minutes.
            Assert.Equal("(UTC+5.5)", acts.GetField_String(a, "UTC Offset", zone));
            // The abbreviation matches the initials of the zone's standard name.
            Assert.Equal("IST", acts.GetField_String(a, "Timezone", zone));
            Assert.Equal("India Standard Time", acts.GetField_String(a, "Timezone Fullname", zone));
            Assert.Equal(start.AddMinutes(90).ToShortTimeString(), acts.GetField_String(a, "End Time", TimeZoneInfo.Local));
            // The zone argument can be left out for fields such as Start Date.
            Assert.Equal(start.ToShortDateString(), acts.GetField_String(a, "Start Date"));
            // Field names are matched exactly; a lower-case name gives an empty string rather than
            // an exception.
            Assert.Equal("", acts.GetField_String(a, "start date"));
        }

        [Fact]
        public void Period_searches_keep_both_ends_and_the_types()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            ActivityType call = acts.GetActivityType("Call"), meeting = acts.GetActivityType(StandardActivityType.Meeting);
            // day is three days out at 10:00, so every fixture except Past lies in the future.
            DateTime day = DateTime.Today.AddDays(3).AddHours(10);
            acts.schedule_Activity(ann, call, day, 30, "Soon", "", lib.actfwk.CurrentUser);
            acts.schedule_Activity(ann, meeting, day.AddHours(2), 60, "Meet", "", lib.actfwk.CurrentUser);
            acts.schedule_Activity(ann, call, day.AddDays(5), 30, "Later", "", lib.actfwk.CurrentUser);
            acts.schedule_Activity(ann, call, day.AddDays(1).AddHours(1), 30, "Next", "", lib.actfwk.CurrentUser);
            // Past starts at midnight three days ago and is found only by a search with an
            // explicit earlier start.
            acts.schedule_Activity(ann, call, DateTime.Today.AddDays(-3), 30, "Past", "", lib.actfwk.CurrentUser);
            // Three days long: starts before the end search window's first day, ends inside it.
            acts.schedule_Activity(ann, meeting, day.AddDays(-1), 3 * 24 * 60, "Long", "", lib.actfwk.CurrentUser);

            Func<ActivityList, string[]> regs = l => l.Select(a => a.Regarding).ToArray();
            // No start: from now up to the given end, or open-ended.
            Assert.Equal(new[] { "Long", "Soon", "Meet" }, regs(acts.GetActivities(null, day.AddDays(1), null)));
            // An empty type list filters nothing, the same as null.
            Assert.Equal(new[] { "Long", "Soon", "Meet", "Next", "Later" }, regs(acts.GetActivities(null, null, new List<ActivityType>())));
            Assert.Equal(new[] { "Soon", "Next", "Later" }, regs(acts.GetActivities(null, null, new List<ActivityType> { call })));
            // Soon starts exactly at the end bound and is included, so the end is inclusive; Meet,
            // two hours later, is not.
            Assert.Equal(new[] { "Past", "Long", "Soon" }, regs(acts.GetActivities(DateTime.Today.AddDays(-5), day, null)));
            // The start bound one minute after Soon excludes it, and Long started earlier still,
            // so only Meet qualifies.
            Assert.Equal(new[] { "Meet" }, regs(acts.GetActivities(day.AddMinutes(1), day.AddDays(1), new List<ActivityType> { meeting })));

            // Ending from day to two days later: the search runs to the end of the last day.
            Activity[] ending = acts.GetActivitiesEnding(day, day.Date.AddDays(2).AddHours(23), null, null);
            // By end time: Soon at 10:30, Meet at 13:00, Next the next day and Long two days on
            // all end in range, while Later ends five days out; results stay in start order.
            Assert.Equal(new[] { "Long", "Soon", "Meet", "Next" }, ending.Select(a => a.Regarding));
            // With the meeting filter only the two meetings remain.
            Assert.Equal(new[] { "Long", "Meet" }, acts.GetActivitiesEnding(day, day.Date.AddDays(2).AddHours(23), new List<ActivityType> { meeting }, null)
                .Select(a => a.Regarding));
        }

        [Fact]
        public void Every_overload_links_its_records_and_keeps_timeless_as_asked()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            var fw = lib.actfwk;
            var me = fw.CurrentUser;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee"), bo = TestSupport.NewContact(lib, "Bo Ng");
            // Company, group and opportunity are saved with Update before any activity is linked
            // to them.
            var company = fw.Companies.CreateCompany(); company.Name = "Acme"; company.Update();
            var group = fw.Groups.CreateGroup(); group.Name = "VIP"; group.Update();
            var opp = fw.Opportunities.CreateOpportunity(); opp.Name = "Big deal"; opp.Update();
            // The opportunity carries two contacts, which the opportunity overload below brings
            // onto its activity.
            opp.SetContacts(fw.Contacts.GetContactsByID(null, new[] { ann.ID, bo.ID }));
            ActivityType call = acts.GetActivityType("Call");
            DateTime start = DateTime.Today.AddDays(1).AddHours(9);

            // One activity per overload, each with timeless false; the index order matters to the
            // asserts that follow.
            var made = new[]
            {
                acts.schedule_Activity(company, call, start, 30, "Company", "", me, false, true, 10),
                acts.schedule_Activity(opp, true, call, start, 30, "Opportunity", "", me, false, false, 0),
                acts.schedule_Activity(ann, call, start, 30, "Location", "", me, false, false, 0, "Office"),
                acts.schedule_Activity(ann, call, start, 30, "Priority", "", me, false, false, 0, fw.Activities.GetActivityPriorities()[2], Color.Red),
                acts.schedule_Activity(ann, fw.Opportunities.GetOpportunityAsOpportunityList(opp), call, start, 30, "Opportunities", "", me, false, false, 0),
                acts.schedule_Activity(group, null, call, start, 30, "Group", "", me, false, false, 0),
            };
            // The regarding is passed as the assert message to name the overload that failed.
            foreach (var t in made)
                Assert.False(Stored(lib, t.ActivityId).IsTimeless, t.Regarding);
            Assert.True(Stored(lib, acts.schedule_Activity(group, fw.Contacts.GetContactAsContactList(bo), call, start, 30, "Timeless", "", me, true, false, 0).ActivityId).IsTimeless);

            // The trailing 10 given to the company overload comes back as the lead minutes.
            Assert.Equal(10, Stored(lib, made[0].ActivityId).LeadMinutes);
            // The opportunity overload links both of the opportunity's contacts.
            Assert.Equal(new[] { "Ann Lee", "Bo Ng" }, acts.GetAcivityContact(Stored(lib, made[1].ActivityId)).Select(c => c.FullName));
            Assert.Equal("Office", acts.GetField_String(Stored(lib, made[2].ActivityId), "Location"));
            // Priority at index 2 of the framework's list reads back as High.
            Assert.Equal("High", acts.GetField_String(Stored(lib, made[3].ActivityId), "Priority"));
            // A company activity carries no contacts.
            Assert.Empty(acts.GetAcivityContact(Stored(lib, made[0].ActivityId)));
            // A group activity without contacts is given the scheduling user's own record.
            Assert.Same(me.Contact, acts.GetFirstAcivityContact(Stored(lib, made[5].ActivityId)));

            // The contact-list form links the opportunity on the saved activity; no duration makes it timeless.
            var multi = acts.schedule_Activity(fw.Contacts.GetContactsByID(null, new[] { ann.ID, bo.ID }), opp, call, start, 0, "Both", "", me, Color.Blue, "Cafe");
            Activity both = Stored(lib, multi.ActivityId);
            Assert.True(both.IsTimeless);
            // Several contacts are joined with "; ".
            Assert.Equal("Ann Lee; Bo Ng", acts.GetContactNames(both));
            Assert.Equal("Cafe", both.Location);
        }

        [Fact]
        public void NoDuplicate_moves_the_open_activity_instead_of_adding_one()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee");
            ActivityType call = acts.GetActivityType("Call"), todo = acts.GetActivityType("To-do");
            DateTime start = DateTime.Today.AddDays(1).AddHours(9);

            // The second call finds the open activity with the same contact, type and regarding
            // and leaves just one, now starting two days later.
            acts.schedule_Activity_NoDuplicate(ann, call, start, 30, "Follow up", "", lib.actfwk.CurrentUser);
            acts.schedule_Activity_NoDuplicate(ann, call, start.AddDays(2), 30, "Follow up", "", lib.actfwk.CurrentUser);
            Assert.Equal(new[] { start.AddDays(2) }, AllFor(lib, ann).Select(a => a.StartTime));

            // Another type or regarding is another activity; a cleared one no longer counts.
            acts.schedule_Activity_NoDuplicate(ann, todo, start, 30, "Follow up", "", lib.actfwk.CurrentUser);
            acts.schedule_Activity_NoDuplicate(ann, call, start, 30, "Send quote", "", lib.actfwk.CurrentUser);
            // The moved call plus the To-do and the second regarding make three.
            Assert.Equal(3, AllFor(lib, ann).Count);
            AllFor(lib, ann).First(a => a.Regarding == "Send quote").Clear();
            // With the earlier Send quote cleared, this call adds a new one, so two exist: one
            // cleared and one open.
            acts.schedule_Activity_NoDuplicate(ann, call, start.AddDays(4), 30, "Send quote", "", lib.actfwk.CurrentUser);
            Assert.Equal(2, AllFor(lib, ann).Count(a => a.Regarding == "Send quote"));
        }

        [Fact]
        public void Series_are_scheduled_and_their_open_activities_removed()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            Activities acts = lib.Activities;
            var fw = lib.actfwk;
            Contact ann = TestSupport.NewContact(lib, "Ann Lee"), bo = TestSupport.NewContact(lib, "Bo Ng");
            ContactList both = fw.Contacts.GetContactsByID(null, new[] { ann.ID, bo.ID });
            // The template has a Call on the anchor day and a To-do seven days on whose regarding
            // starts with "*".
            var series = fw.ActivitySeries.CreateActivitySeriesTemplate("Welcome");
            series.AddItem(acts.GetActivityType("Call"), 0, 30, "Call");
            series.AddItem(acts.GetActivityType("To-do"), 7, 0, "*Send pack");
            DateTime anchor = DateTime.Today.AddDays(1);

            Assert.Equal(series.ID, acts.get_ActivitySeries("Welcome").ID);
            // Series lookup by name is case-sensitive.
            Assert.Null(acts.get_ActivitySeries("welcome"));
            // An unknown series name schedules nothing and does not throw.
            acts.schedule_ActivitySeries(fw.CurrentUser, "Nothing", both, anchor);
            // Both contacts get the series; bo's starts are the anchor and seven days after it.
            acts.schedule_ActivitySeries(fw.CurrentUser, "Welcome", both, anchor);
            Assert.Equal(new[] { anchor, anchor.AddDays(7) }, AllFor(lib, bo).Select(a => a.StartTime).OrderBy(d => d));
            // Each scheduled activity records the series' ID.
            Assert.All(AllFor(lib, ann), a => Assert.Equal(series.ID, a.ActivitySeriesAppliedId));

            // Deleting the series' open activities keeps cleared ones and other activities.
            AllFor(lib, ann).First(a => a.Regarding == "Call").Clear();
            // A separate Call outside the series, there to show that deletion spares it.
            acts.schedule_Activity(ann, acts.GetActivityType("Call"), anchor, 30, "Call", "", fw.CurrentUser);
            acts.delete_ActivitySeries_OpenActivities(both, series.ID);
            // OrderBy on !c puts the cleared one first: ann keeps the cleared series Call and the
            // separate open Call.
            Assert.Equal(new[] { true, false }, AllFor(lib, ann).Select(a => a.IsCleared).OrderBy(c => !c));
            // bo is left with only the shared cleared Call; the open To-do was deleted.
            Assert.True(AllFor(lib, bo).Single().IsCleared);

            // With an ID the regardings are tagged, and clearing by that ID spares the starred ones.
            acts.schedule_ActivitySeries(fw.CurrentUser, "Welcome", "42", fw.Contacts.GetContactAsContactList(bo), anchor);
            acts.schedule_ActivitySeries(fw.CurrentUser, "Welcome", "7", fw.Contacts.GetContactAsContactList(bo), anchor);
            // The tag sits after the leading "*" in the regarding; ordinal order puts "*" before
            // "[" and "42" before "7".
            Assert.Equal(new[] { "*[42] Send pack", "*[7] Send pack", "[42] Call", "[7] Call" }, AllFor(lib, bo).Where(a => !a.IsCleared).Select(a => a.Regarding).OrderBy(r => r, StringComparer.Ordinal));
            // Clearing by ID 42 hits only "[42] Call"; the other ID's activities and the starred
            // one stay open.
            acts.clear_ActivitySeriesActivities(both, "42");
            Assert.Equal(new[] { "*[42] Send pack", "*[7] Send pack", "[7] Call" }, AllFor(lib, bo).Where(a => !a.IsCleared).Select(a => a.Regarding).OrderBy(r => r, StringComparer.Ordinal));
        }

        [Fact]
        public void Calendar_permissions_go_to_standard_users_only()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            var users = lib.actfwk.Users;
            var roles = lib.actfwk.Roles;
            // Two standard users and one manager.
            var sam = users.AddUser("sam", "Sam", roles.Role_Standard);
            var sue = users.AddUser("sue", "Sue", roles.Role_Standard);
            var max = users.AddUser("max", "Max", roles.Role_Manager);
            Func<Act.Framework.Users.User, Act.Framework.Users.User, CalendarAccessLevel> access =
                (owner, other) => lib.actfwk.CalendarDelegates.UserDelegateList(owner.ID).Single(d => d.UserID == other.ID).CalendarAccessLevel;

            // Granting for max and sam gives each standard user AddView on their calendars, sue
            // included though she is not in the list, while the manager gets None.
            lib.grantCalendarPermissions(new[] { max, sam });
            Assert.Equal(CalendarAccessLevel.AddView, access(max, sam));
            Assert.Equal(CalendarAccessLevel.AddView, access(max, sue));
            Assert.Equal(CalendarAccessLevel.AddView, access(sam, sue));
            Assert.Equal(CalendarAccessLevel.None, access(sam, max));

            // Setting max's level changes what the other users get on max's calendar.
            lib.setCalendarPermissions(max, CalendarAccessLevel.Full);
            Assert.Equal(CalendarAccessLevel.Full, access(max, sue));
            // Passing sue's own delegate list sets View for the standard user and leaves the
            // manager at None.
            lib.setCalendarPermissions(sue, CalendarAccessLevel.View, lib.actfwk.CalendarDelegates.UserDelegateList(sue.ID));
            Assert.Equal(CalendarAccessLevel.View, access(sue, sam));
            Assert.Equal(CalendarAccessLevel.None, access(sue, max));
        }
    }
}
