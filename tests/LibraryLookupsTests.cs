/*
 * Tests ActLibrary's lookups of contacts, companies and opportunities, the ID generator that works
 * from field values, splitting names into parts, copying records and the database state wrapper.
 * Each test gets its own library from TestSupport.NewLibrary, and the logged-on user's own contact
 * record already exists there, which is why some counts include one extra contact. Lookups given
 * no criteria return null, while criteria that match nothing give an empty list. The last test
 * logs two framework sessions on to one named database and watches the user counts, user names and
 * lock flags change.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Lookups;
using Act.Shared.Collections;
using Xunit;

namespace IxviVex.Tests
{
    public class LibraryLookupsTests
    {
        /// <summary>
        /// Each overload maps a list to display names, so the asserts check order as well as
        /// membership.
        /// </summary>
        static string[] Names(ContactList list) => list.Select(c => c.FullName).ToArray();
        static string[] Names(CompanyList list) => list.Select(c => c.Name).ToArray();

        [Fact]
        public void Lookups_and_records_job_finds_copies_and_numbers_records()
        {
            var lib = TestSupport.NewLibrary();
            var acme = lib.Companies.new_Company("Acme");
            var ann = TestSupport.NewContact(lib, "Ann Smith", acme);
            lib.Contacts.setField(ann, "Title", "7");
            ann.Update();
            TestSupport.NewContact(lib, "Bob Jones");

            // The Company lookup ignores case, so "acme" finds only the contact linked to Acme.
            Assert.Equal(new[] { "Ann Smith" }, Names(lib.Contacts.lookupContacts("Company", "acme")));
            Assert.Same(ann, lib.Contacts.GetContactBy_Id(ann.ID.ToString()));
            Assert.Same(acme, lib.Companies.getCompany("Acme"));
            Assert.Same(acme, lib.Companies.getLinkedCompany(ann));
            // nextID takes the largest number found in Title, 7, adds one and left-pads the result
            // with '0' to width 3, giving "008".
            Assert.Equal("008", lib.Contacts.nextID("Title", 0, 3, '0'));

            // duplicateContact saves a new record with a new ID and keeps the name and company
            // link, so two contacts then share the name; the copy is not the user's own record.
            var copy = lib.Contacts.duplicateContact(ann);
            Assert.NotEqual(ann.ID, copy.ID);
            Assert.Equal("Ann Smith", copy.FullName);
            Assert.Equal(acme.ID, copy.CompanyID);
            Assert.Equal(2, lib.Contacts.GetContacts(lib.Contacts.fdContactName, "Ann Smith", OperatorEnum.Equal).Count);
            Assert.False(lib.Contacts.IsUserMyRecord(copy));

            Assert.Equal(22, lib.actDB.Version.Major);
            Assert.Equal(1, lib.actDB.NumberOfLoggedInUsers);
            Assert.False(lib.actDB.isDBLocked);
        }

        [Fact]
        public void Lookups_chain_criteria_with_each_operator_family()
        {
            var lib = TestSupport.NewLibrary();
            var acme = lib.Companies.new_Company("Acme");
            lib.Companies.new_Company("Birch");
            var ann = TestSupport.NewContact(lib, "Ann Marie Smith", acme);
            var bob = TestSupport.NewContact(lib, "Bob Jones");
            var cara = TestSupport.NewContact(lib, "Cara Smith", acme);
            lib.Contacts.setField(ann, "Children", 2);
            lib.Contacts.setField(bob, "Children", 0);
            lib.Contacts.setField(cara, "Children", 3);
            lib.Contacts.setField(ann, "Credit Limit", "1500.00");
            lib.Contacts.setField(bob, "Credit Limit", 200.5m);
            var contact = lib.Contacts.fdContactName;

            // Contains, one value and several values joined by Or; the users' own records on request.
            Assert.Equal(new[] { "Ann Marie Smith", "Cara Smith" }, Names(lib.Contacts.GetContacts(contact, "smith", sortCriterias: lib.Contacts.SortBy_ContactName)));
            // Several values are joined by Or, each still a contains match; an empty array gives
            // null rather than an empty list.
            Assert.Equal(new[] { "Bob Jones", "Cara Smith" }, Names(lib.Contacts.GetContacts(contact, new object[] { "bob", "cara" })));
            Assert.Null(lib.Contacts.GetContacts(contact, new object[0]));
            // The user's own contact record matches by default, and includeUsers: false leaves it
            // out.
            Assert.Single(lib.Contacts.GetContacts(contact, "tester"));
            Assert.Empty(lib.Contacts.GetContacts(contact, "tester", includeUsers: false));
            // GetContact returns the first record after sorting, so a descending name sort returns
            // the later of the two Smith names.
            Assert.Same(cara, lib.Contacts.GetContact(contact, "smith", sortCriterias: new[] { new SortCriteria(contact, System.ComponentModel.ListSortDirection.Descending) }));
            Assert.Null(lib.Contacts.GetContact(contact, "zed"));

            // Comparisons of numbers, whatever type the value is given in.
            Assert.Equal(new[] { "Ann Marie Smith", "Cara Smith" }, Names(lib.Contacts.lookupContacts("Children", 2, OperatorEnum.GreaterThanOrEqual)));
            // The text "1" is compared as a number, and only the 0 is less than it.
            Assert.Equal(new[] { "Bob Jones" }, Names(lib.Contacts.lookupContacts("Children", "1", OperatorEnum.LessThan)));
            // Credit Limit was set once from the text "1500.00" and once from the decimal 200.5;
            // an int 1000 keeps only the 1500, and "1500" equals 1500.00, so values are compared
            // as numbers.
            Assert.Equal(new[] { "Ann Marie Smith" }, Names(lib.Contacts.lookupContacts("Credit Limit", 1000, OperatorEnum.GreaterThan)));
            Assert.Equal(new[] { "Ann Marie Smith" }, Names(lib.Contacts.lookupContacts("Credit Limit", "1500", OperatorEnum.Equal)));
            // The last argument sorts by Children, so the order is 0, 2, 3 rather than the order
            // of creation.
            Assert.Equal(new[] { "Bob Jones", "Ann Marie Smith", "Cara Smith" }, Names(lib.Contacts.lookupContacts("Children", 0, OperatorEnum.GreaterThanOrEqual, "Children")));

            // Two fields joined by And.
            Assert.Equal(new[] { "Ann Marie Smith", "Cara Smith" }, Names(lib.Contacts.lookupContactsBy_CompanyContact("acme", "smith")));
            Assert.Empty(lib.Contacts.lookupContactsBy_CompanyContact("acme", "bob"));

            // Companies: several values closed with Nothing, one value with Equals.
            Assert.Equal(new[] { "Acme", "Birch" }, Names(lib.Companies.getCompanies("Company", new[] { "Birch", "Acme" })));
            Assert.Equal(new[] { "Acme" }, Names(lib.Companies.lookupCompanies("Company", "ACME")));
            // getCompany matches the whole name without regard to case, so the prefix "Ac" returns
            // null.
            Assert.Null(lib.Companies.getCompany("Ac"));
            Assert.Same(acme, lib.Companies.getCompany(lib.Companies.fdCompanyName, "acme"));

            var deal = lib.actfwk.Opportunities.CreateOpportunity();
            deal.Name = "Deal";
            deal.Update();
            // Opportunity names match regardless of case; getOppportunity, spelled as it stands,
            // finds a record by ID.
            Assert.Same(deal, lib.Opportunities.getOpportunitiesByField("Opportunity Name", "deal")[0]);
            Assert.Same(deal, lib.Opportunities.getOppportunity(deal.ID));
        }

        [Fact]
        public void Date_ranges_match_one_day_or_a_span()
        {
            var lib = TestSupport.NewLibrary();
            // The three birth dates fall on days 1, 5 (at 10:00) and 9 of one month.
            foreach (var p in new[] { Tuple.Create("Ann", new DateTime(2024, 3, 1)), Tuple.Create("Bob", new DateTime(2024, 3, 5, 10, 0, 0)), Tuple.Create("Cara", new DateTime(2024, 3, 9)) })
                lib.Contacts.setField(TestSupport.NewContact(lib, p.Item1), "Birth Date", p.Item2);

            Func<DateTime?, DateTime?, string[]> range = (from, to) => Names(lib.Contacts.lookupContacts_DateRange("Birth Date", from, to));
            // A start at noon on day 5 still includes the record at 10:00, so a contact range's
            // start is compared by day, not time.
            Assert.Equal(new[] { "Bob", "Cara" }, range(new DateTime(2024, 3, 5, 12, 0, 0), null));
            // An end at 08:00 on day 5 still includes the record at 10:00, so the end covers that
            // whole day.
            Assert.Equal(new[] { "Ann", "Bob" }, range(null, new DateTime(2024, 3, 5, 8, 0, 0)));
            Assert.Equal(new[] { "Bob" }, range(new DateTime(2024, 3, 5, 8, 0, 0), new DateTime(2024, 3, 5, 18, 0, 0)));
            // A range from day 2 to day 9 includes day 9, so both ends are inclusive by day.
            Assert.Equal(new[] { "Bob", "Cara" }, range(new DateTime(2024, 3, 2), new DateTime(2024, 3, 9)));
            // With neither bound given, the method returns null.
            Assert.Null(lib.Contacts.lookupContacts_DateRange("Birth Date", null, null));

            // Four contacts were created today: the three added here plus the user's own record.
            Assert.Equal(4, lib.Contacts.lookupContacts_CreatedAfter(DateTime.Today).Count);
            Assert.Empty(lib.Contacts.lookupContacts_EditedAfter(DateTime.Today.AddDays(1)));

            lib.Companies.addField_Date("Founded");
            lib.Companies.setField(lib.Companies.new_Company("Acme"), "Founded", new DateTime(2020, 1, 10));
            lib.Companies.setField(lib.Companies.new_Company("Birch"), "Founded", new DateTime(2020, 1, 20));
            Assert.Equal(new[] { "Acme" }, Names(lib.Companies.lookupCompanies_DateRange("Founded", new DateTime(2020, 1, 1), new DateTime(2020, 1, 15))));
            // For companies, a start at midnight on day 20 includes Birch, but the next line shows
            // that a start at 01:00 that day excludes it, so the company start does compare the
            // time.
            Assert.Equal(new[] { "Birch" }, Names(lib.Companies.lookupCompanies_DateRange("Founded", new DateTime(2020, 1, 20), new DateTime(2020, 1, 20, 23, 0, 0))));
            Assert.Empty(Names(lib.Companies.lookupCompanies_DateRange("Founded", new DateTime(2020, 1, 20, 1, 0, 0), new DateTime(2020, 1, 20, 23, 0, 0))));
            // A null start with an end on Acme's day includes Acme.
            Assert.Equal(new[] { "Acme" }, Names(lib.Companies.lookupCompanies_DateRange("Founded", null, new DateTime(2020, 1, 10))));
            Assert.Equal(new[] { "Acme", "Birch" }, Names(lib.Companies.getCompanies_EditedAfter(DateTime.Today)));
        }

        [Fact]
        public void NextID_takes_the_highest_number_or_keeps_the_default()
        {
            var lib = TestSupport.NewLibrary();
            lib.Companies.addField_Character("Account No", 10);
            // "AC-1" is not a number and Birch has no value, so nextID falls back to the default:
            // 1000 plus one, padded to five digits, gives "01001".
            lib.Companies.setField(lib.Companies.new_Company("Acme"), "Account No", "AC-1");
            lib.Companies.new_Company("Birch");
            Assert.Equal("01001", lib.Companies.nextID("Account No", 1000, 5, '0'));
            // Once "41" exists it replaces the default even though it is lower, so 41 plus one
            // gives "00042"; the default is not a minimum.
            lib.Companies.setField(lib.Companies.new_Company("Cedar"), "Account No", "41");
            Assert.Equal("00042", lib.Companies.nextID("Account No", 1000, 5, '0'));
            // A width of 1 does not cut the number; it is just left unpadded.
            Assert.Equal("42", lib.Companies.nextID("Account No", 1000, 1, '0'));

            lib.Contacts.setField(TestSupport.NewContact(lib, "Ann Smith"), "Title", "Boss");
            // "Boss" is not a number, so the contact field falls back to 500 plus one, padded with
            // '*' to width 5.
            Assert.Equal("**501", lib.Contacts.nextID("Title", 500, 5, '*'));
        }

        [Fact]
        public void Names_split_into_given_middle_and_last_names()
        {
            var lib = TestSupport.NewLibrary();
            var ann = TestSupport.NewContact(lib, "Ann Marie Smith");
            // Given names are all the words before the last one, and the middle name is the words
            // between the first and the last.
            Assert.Equal("Ann Marie", lib.Contacts.Get_GivenNames(ann));
            Assert.Equal("Marie", lib.Contacts.GetMiddleName(ann));
            var bob = TestSupport.NewContact(lib, "Bob Jones");
            Assert.Equal("Bob", lib.Contacts.Get_GivenNames(bob));
            Assert.Equal("", lib.Contacts.GetMiddleName(bob));
            var cher = TestSupport.NewContact(lib, "Cher");
            // A single word counts as the last name, so the given names are empty; a new contact
            // with no name also gives "" instead of throwing.
            Assert.Equal("", lib.Contacts.Get_GivenNames(cher));
            Assert.Equal("", lib.Contacts.GetMiddleName(cher));
            Assert.Equal("", lib.Contacts.Get_GivenNames(lib.actfwk.Contacts.CreateContact()));
        }

        [Fact]
        public void Records_by_id_links_and_copies()
        {
            var lib = TestSupport.NewLibrary();
            var acme = lib.Companies.new_Company("Acme");
            var ann = TestSupport.NewContact(lib, "Ann Smith", acme);
            var bob = TestSupport.NewContact(lib, "Bob Jones");

            // GetContactBy_Id takes a Guid or its string form; an unknown Guid gives null, but
            // text that is not a GUID throws FormatException.
            Assert.Same(ann, lib.Contacts.GetContactBy_Id(ann.ID));
            Assert.Null(lib.Contacts.GetContactBy_Id(Guid.NewGuid()));
            Assert.Throws<FormatException>(() => lib.Contacts.GetContactBy_Id("nope"));
            Assert.Same(acme, lib.Companies.getCompanyBy_Id(acme.ID.ToString()));
            Assert.Null(lib.Companies.getCompanyBy_Id(Guid.NewGuid()));
            Assert.Null(lib.Companies.getLinkedCompany(bob));

            lib.Contacts.setField(ann, "Phone", "0295551234");
            lib.Contacts.setField(ann, "Birth Date", new DateTime(1990, 6, 1));
            lib.Contacts.setField(ann, "Interests", "Gold;Silver");
            var copy = lib.Contacts.duplicateContact(ann);
            // The copy keeps the phone, the date, the multi-value Interests, the name parts and
            // the company, each compared as text.
            foreach (var field in new[] { "Phone", "Birth Date", "Interests", "First Name", "Last Name", "Company" })
                Assert.Equal(lib.Contacts.getField_String(ann, field), lib.Contacts.getField_String(copy, field));
            Assert.Same(copy, lib.Contacts.GetContactBy_Id(copy.ID));
            // Copying a contact with no company leaves CompanyID as Guid.Empty.
            Assert.Equal(Guid.Empty, lib.Contacts.duplicateContact(bob).CompanyID);

            Assert.True(lib.Contacts.IsUserMyRecord(lib.Users.GetMyRecord()));
            Assert.False(lib.Contacts.IsUserMyRecord(ann));
        }

        [Fact]
        public void Database_state_follows_sessions_and_locks()
        {
            var name = "test-" + Guid.NewGuid();
            // Two sessions on one database name at "." let the test change the count that db
            // reports.
            var first = new ActFramework();
            first.LogOn("tester", "", ".", name);
            var db = new ActLibrary(first).actDB;
            // CanLockImmediately holds only while one session is on; it turns false at the second
            // logon.
            Assert.True(db.CanLockImmediately);
            Assert.False(db.isRemoteDatabase);

            var second = new ActFramework();
            second.LogOn("ann", "", ".", name);
            Assert.Equal(2, db.NumberOfLoggedInUsers);
            // Names are listed in logon order, each followed by a newline, including the last.
            Assert.Equal("tester" + Environment.NewLine + "ann" + Environment.NewLine, db.LoggedInUserNames);
            Assert.False(db.CanLockImmediately);
            second.LogOff();
            Assert.Equal(1, db.NumberOfLoggedInUsers);

            // db wraps first, so changes made through first.ActDatabase show in isRemoteDatabase,
            // which follows IsSubscriber, and in the lock flags, which follow LockType.
            first.ActDatabase.IsSubscriber = true;
            first.ActDatabase.LockType = Act.Framework.ActDatabase.DatabaseLockType.DatabaseLockPending;
            Assert.True(db.isRemoteDatabase);
            Assert.True(db.isDBLockPending);
            Assert.False(db.isDBUnlocked);
            first.ActDatabase.LockType = Act.Framework.ActDatabase.DatabaseLockType.DatabaseLocked;
            Assert.True(db.isDBLocked);
        }
    }
}
