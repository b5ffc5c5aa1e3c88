/*
 * Exercises field access through the library wrappers: adding fields, finding field descriptors,
 * writing text that is converted to each field type, reading values back as other types,
 * conditional writes, and user and accessor lookups. Each test builds a fresh library with
 * TestSupport.NewLibrary and creates its own fields and records. Many assertions pin down
 * conversion rules, such as trimming and truncating text, removing currency symbols, falling back
 * to a default for an empty value, and comparing names with or without case.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.Framework.PickLists;
using Xunit;

namespace IxviVex.Tests
{
    public class LibraryFieldsTests
    {
        [Fact]
        public void Record_fields_job_adds_a_field_writes_reads_and_finds_users()
        {
            var lib = TestSupport.NewLibrary();
            // Each pick list item pairs a stored code with display text, here N with North and S
            // with South.
            var regions = lib.Contacts.newPickListAttribute("Regions", "Sales regions", new List<PickListItem> { new PickListItem("N", "North"), new PickListItem("S", "South") });
            lib.Contacts.addField_Character("Region", 20, dropdownList: regions);
            var ann = lib.actfwk.Users.AddUser("ann", "Ann Lee", lib.actfwk.Roles.Role_Standard);

            var c = TestSupport.NewContact(lib, "Ann Marie Smith");
            lib.Contacts.setField(c, "Region", "N");
            lib.Contacts.setField(c, "Birth Date", "2024-03-05");
            lib.Contacts.setField(c, "Children", "3");
            lib.Contacts.setField(c, "Do Not Call", "yes");
            lib.Contacts.setField(c, "Record Manager", "ann");
            c.Update();

            Assert.Contains("Region", lib.Contacts.GetFieldNames());
            Assert.Equal("North", lib.Contacts.getField_String(c, "Region", true));
            Assert.Equal(new DateTime(2024, 3, 5), lib.Contacts.getField_DateTime(c, "Birth Date"));
            Assert.Equal(3, lib.Contacts.getField_Int(c, "Children"));
            Assert.True(lib.Contacts.getField_Bool(c, "Do Not Call"));
            Assert.Equal("Ann Lee", lib.Contacts.getField_String(c, "Record Manager"));
            Assert.Same(ann, lib.Users.getUser("ann"));
            // With no argument, the check applies to the current test user, which is expected to
            // be an administrator.
            Assert.True(lib.Users.isAdimistrator());
            Assert.Equal(ann.ID, lib.Contacts.getAccessor_ForUser(ann).ID);
        }

        [Fact]
        public void Descriptors_are_found_by_qualified_name_alias_or_display_name()
        {
            var lib = TestSupport.NewLibrary();
            // A qualified TABLE.COLUMN name resolves to a descriptor whose display name is
            // "Contact".
            Assert.Equal("Contact", lib.Contacts.getFieldDescriptor("TBL_CONTACT.FULLNAME").DisplayName);
            var byAlias = lib.Contacts.getFieldDescriptor("FirstName");
            Assert.Equal("TBL_CONTACT.FIRSTNAME", byAlias.Name);
            // Lookup by display name ignores case and gives the same descriptor object as lookup
            // by alias.
            Assert.Same(byAlias, lib.Contacts.getFieldDescriptor("first name"));
            Assert.Equal("TBL_COMPANY.NAME", lib.Companies.fdCompanyName.Name);

            // The record's own type decides, whatever the instance's type is.
            var company = lib.Companies.new_Company("Acme");
            // Passing a company record makes "Company" resolve against the company table. Without
            // a record, the next line gets the contact's company name column.
            Assert.Equal("TBL_COMPANY.NAME", lib.Contacts.getFieldDescriptor(company, "Company").Name);
            Assert.Equal("TBL_CONTACT.COMPANYNAME", lib.Contacts.getFieldDescriptor("Company").Name);

            // An unknown name throws a plain Exception whose message ends with the name, while
            // FieldExists answers the same question without throwing.
            var ex = Assert.Throws<Exception>(() => lib.Contacts.getFieldDescriptor("Nope"));
            Assert.EndsWith("Field Name: Nope", ex.Message);
            Assert.False(lib.Contacts.FieldExists("Nope"));
            Assert.True(lib.Contacts.FieldExists("Title"));

            Assert.Equal("Title", lib.Contacts.GetSecondaryContactFieldDescriptor("title").DisplayName);
            // "Contact" is not available as a secondary contact field, so the lookup throws.
            Assert.Throws<Exception>(() => lib.Contacts.GetSecondaryContactFieldDescriptor("Contact"));
        }

        [Fact]
        public void Text_number_and_yes_no_writes_convert_to_the_field_type()
        {
            var lib = TestSupport.NewLibrary();
            lib.Contacts.addField_Character("Code", 4);
            lib.Contacts.addField_Character("Must", 10, allowBlank: false);
            lib.Contacts.addField_Currency("Fee", allowBlank: false);
            lib.Contacts.addField_YesNo("Newsletter", defaultValue: true);
            var c = TestSupport.NewContact(lib, "Ann Smith");

            lib.Contacts.setField(c, "Code", "  abcdef ");
            // The text is trimmed and then cut to the 4-character field length, so "  abcdef "
            // becomes "abcd".
            Assert.Equal("abcd", lib.Contacts.getField_String(c, "Code"));

            var must = lib.Contacts.getFieldDescriptor("Must");
            Assert.True(lib.Contacts.setField(c, must, "kept"));
            // A field that does not allow blanks refuses an empty value, returns false, and keeps
            // the earlier value.
            Assert.False(lib.Contacts.setField(c, must, ""));
            Assert.Equal("kept", lib.Contacts.getField_String(c, must));
            Assert.False(lib.Contacts.setField(c, lib.Contacts.getFieldDescriptor("Fee"), ""));
            // The write to Create Date is refused and reported by false instead of an exception.
            Assert.False(lib.Contacts.setField(c, lib.Contacts.getFieldDescriptor("Create Date"), DateTime.Now));

            lib.Contacts.setField(c, "Children", "$42%");
            // Currency and percent signs are removed before parsing, so "$42%" becomes 42.
            Assert.Equal(42, lib.Contacts.getField_Int(c, "Children"));
            lib.Contacts.setField(c, "Children", "1,234.9");
            // Thousands separators are accepted and the fraction is cut off, not rounded, so
            // 1,234.9 becomes 1234.
            Assert.Equal(1234, lib.Contacts.getField_Int(c, "Children"));

            lib.Contacts.setField(c, "Credit Limit", "$ 1 200.50");
            // Both the currency sign and the spaces are removed: "$ 1 200.50" becomes 1200.50.
            Assert.Equal(1200.50m, lib.Contacts.getField_Decimal(c, "Credit Limit"));
            var bad = Assert.Throws<Exception>(() => lib.Contacts.setField(c, "Credit Limit", "lots"));
            // Text that cannot be parsed throws instead of being stored as blank.
            Assert.StartsWith("Invalid decimal value 'lots'", bad.Message);

            lib.Contacts.setField(c, "Do Not Call", "Y");
            Assert.True(lib.Contacts.getField_Bool(c, "Do Not Call"));
            lib.Contacts.setField(c, "Do Not Call", "no");
            Assert.False(lib.Contacts.getField_Bool(c, "Do Not Call"));
            // An empty yes/no takes the field's default when it has one.
            lib.Contacts.setField(c, "Newsletter", "");
            // The two strings are the labels returned for true and false. An empty write to a
            // field whose default is true reads back as "Yes".
            Assert.Equal("Yes", lib.Contacts.getField_Bool(c, "Newsletter", "Yes", "No"));
        }

        [Fact]
        public void Date_time_and_phone_writes_convert_to_the_field_type()
        {
            var lib = TestSupport.NewLibrary();
            lib.Contacts.addField_Time("Call Time");
            var c = TestSupport.NewContact(lib, "Ann Smith");

            // The explicit format reads 05/03/2024 as 5 March, not 3 May.
            lib.Contacts.setField(c, "Birth Date", "05/03/2024", "dd/MM/yyyy");
            Assert.Equal(new DateTime(2024, 3, 5), lib.Contacts.getField_DateTimeN(c, "Birth Date"));
            Assert.Equal("2024-03-05", lib.Contacts.getField_String(c, "Birth Date", "yyyy-MM-dd"));
            // Text that cannot be parsed as a date leaves the field empty, which reads back as
            // null on the next line.
            lib.Contacts.setField(c, "Birth Date", "not a date");
            Assert.Null(lib.Contacts.getField_DateTimeN(c, "Birth Date"));
            // An OLE Automation date number is accepted and converted back to the same date.
            lib.Contacts.setField(c, "Birth Date", new DateTime(2024, 3, 5).ToOADate());
            Assert.Equal(new DateTime(2024, 3, 5), lib.Contacts.getField_DateTime(c, "Birth Date"));
            lib.Contacts.setField(c, "Birth Date", DateTime.MinValue);
            // DateTime.MinValue is stored as empty, so the read returns the fallback text "none".
            Assert.Equal("none", lib.Contacts.getField_String(c, "Birth Date", null, "none"));

            lib.Contacts.setField(c, "Call Time", "14:30");
            Assert.Equal(new TimeSpan(14, 30, 0), lib.Contacts.getField_DateTime(c, "Call Time").TimeOfDay);

            lib.Contacts.setField(c, "Phone", "02 9555 1234");
            // Local digits are stored as a formatted phone number with the area code in brackets.
            Assert.Equal("(02) 9555 1234", lib.Contacts.getField_Phone(c, "Phone").FormattedNumber);
            // The "#" format keeps only the digits.
            Assert.Equal("0295551234", lib.Contacts.getField_String(c, "Phone", "#"));
        }

        [Fact]
        public void Reads_give_each_value_in_the_type_asked_for()
        {
            var lib = TestSupport.NewLibrary();
            lib.Contacts.addField_Character("Notes", 100);
            var c = TestSupport.NewContact(lib, "Ann Smith");
            var notes = lib.Contacts.getFieldDescriptor("Notes");

            // On a plain text field, "Yes", "TRUE" and "1" each read as true.
            foreach (var word in new[] { "Yes", "TRUE", "1" })
            {
                lib.Contacts.setField(c, notes, word);
                Assert.True(lib.Contacts.getField_Bool(c, notes), word);
            }
            lib.Contacts.setField(c, notes, "y");
            Assert.False(lib.Contacts.getField_Bool(c, notes));
            // The nullable numeric reads give null for text that is not a number, and the Guid
            // read gives Guid.Empty.
            Assert.Null(lib.Contacts.getField_DecimalN(c, notes));
            Assert.Null(lib.Contacts.getField_IntN(c, notes));
            Assert.Equal(Guid.Empty, lib.Contacts.getField_Guid(c, notes));
            var id = Guid.NewGuid();
            lib.Contacts.setField(c, notes, id.ToString());
            Assert.Equal(id, lib.Contacts.getField_Guid(c, notes));
            // The field name "id" is matched without regard to case and gives the record's own ID.
            // The next line shows the string form uses the "d" format.
            Assert.Equal(c.ID, lib.Contacts.getField_Guid(c, "id"));
            Assert.Equal(c.ID.ToString("d"), lib.Contacts.getField_String(c, "ID"));

            lib.Contacts.setField(c, "Interests", "Gold; Silver;;Bronze");
            // Values are split on semicolons and trimmed, and empty entries are dropped, so four
            // separators give three values.
            Assert.Equal(new[] { "Gold", "Silver", "Bronze" }, lib.Contacts.getField_MultiSelect(c, "Interests"));
            Assert.Empty(lib.Contacts.getField_MultiSelect(c, "Title"));

            c.FullName = "ANN SMITH";
            // Upper-case text is turned into initial capitals when read.
            Assert.Equal("Ann Smith", lib.Contacts.getField_String_ToInitialCaps(c, "Contact"));
            lib.Contacts.setField(c, notes, "one\ntwo");
            // For HTML output, line breaks become <br> tags.
            Assert.Equal("one<br>two", lib.Contacts.getField_StringHTML(c, "Notes"));

            lib.Contacts.setField(c, "Credit Limit", 1500.5m);
            Assert.Equal(1500.5m.ToString("0.00"), lib.Contacts.getField_String(c, "Credit Limit", "0.00"));
            var company = lib.Companies.new_Company("Acme");
            lib.Companies.setField(company, "Annual Revenue", 1200.5m);
            // For Annual Revenue, the "0.00" format is not used. The value comes back in the
            // current culture's currency format.
            Assert.Equal(1200.5m.ToString("C"), lib.Companies.getField_String(company, "Annual Revenue", "0.00"));

            lib.Contacts.setField(c, "State", "NSW");
            // With true, the stored state code is read back as its display text, and with false as
            // the raw code.
            Assert.Equal("New South Wales", lib.Contacts.getField_String(c, "State", true));
            Assert.Equal("NSW", lib.Contacts.getField_String(c, "State", false));
        }

        [Fact]
        public void Conditional_writes_follow_blank_and_different_values()
        {
            var lib = TestSupport.NewLibrary();
            var c = TestSupport.NewContact(lib, "Ann Smith");
            var title = lib.Contacts.getFieldDescriptor("Title");

            Assert.True(lib.Contacts.setField_IfFieldBlank(c, title, "Manager"));
            // Once the field has a value, a blank-only write does nothing and returns false.
            Assert.False(lib.Contacts.setField_IfFieldBlank(c, title, "Clerk"));
            Assert.Equal("Manager", lib.Contacts.getField_String(c, title));

            Logging.CurrentLog = new StringBuilder();
            // Values are compared without regard to case, so "MANAGER" counts as the same and the
            // stored case is kept.
            Assert.False(lib.Contacts.setField_IfDifferent(c, title, "MANAGER"));
            Assert.Equal("Manager", lib.Contacts.getField_String(c, title));
            Assert.True(lib.Contacts.setField_IfDifferent(c, title, "Director"));
            Assert.Contains("Title changes from 'Manager' to 'Director'", Logging.CurrentLog.ToString());

            // A blank new value is not written by default, even though it differs from the stored
            // one.
            Assert.False(lib.Contacts.setField_IfDifferent(c, "Title", ""));
            // Whitespace and null both count as blank for setField_IfValueNotBlank.
            Assert.False(lib.Contacts.setField_IfValueNotBlank(c, "Title", "  "));
            Assert.False(lib.Contacts.setField_IfValueNotBlank(c, title, null));
            Assert.Equal("Director", lib.Contacts.getField_String(c, title));
            Assert.True(lib.Contacts.setField_IfValueNotBlank(c, "Title", "Owner"));
            // Passing false as the last argument lets the blank value replace the stored one.
            Assert.True(lib.Contacts.setField_IfDifferent(c, "Title", "", false));
            Assert.Equal("", lib.Contacts.getField_String(c, title));
        }

        [Fact]
        public void Accessors_primary_fields_addresses_and_list_conversions()
        {
            var lib = TestSupport.NewLibrary();
            lib.actfwk.Users.AddTeam("Sales");
            var ann = lib.actfwk.Users.AddUser("ann", "Ann Lee", lib.actfwk.Roles.Role_Standard);
            lib.Contacts.addField_Character("Owner", 20);
            var limited = lib.PickLists.getPickList("Sizes", true);
            lib.Contacts.addField_Character("Size", 10, dropdownList: new PickListAttribute(limited, true, false, false, false));

            Assert.Equal("Sales", lib.Contacts.getAccessor_ForTeam("Sales").Name);
            // Team names are matched with case, and a miss gives the shared Accessor.Empty instead
            // of null.
            Assert.Same(Accessor.Empty, lib.Contacts.getAccessor_ForTeam("sales"));
            Assert.Equal(ann.ID, lib.Contacts.getAccessor_ForUser("Ann Lee").ID);
            // This lookup goes by display name, so a login name finds nothing.
            Assert.Same(Accessor.Empty, lib.Contacts.getAccessor_ForUser("ann"));

            var c = lib.actfwk.Contacts.CreateContact();
            List<string> empty;
            // A new contact with no name fails the primary field check, and the out list names
            // each empty field, here only "Contact".
            Assert.False(lib.Contacts.check_AllPrimaryFieldsHaveValues(c, out empty));
            Assert.Equal(new[] { "Contact" }, empty);
            c.FullName = "Ann Smith";
            c.Update();
            Assert.True(lib.Contacts.check_AllPrimaryFieldsHaveValues(c, out empty));

            // An empty field gives Accessor.Empty. Once the field holds a login name, the user is
            // resolved from it.
            Assert.Same(Accessor.Empty, lib.Contacts.getAccessor_ForUser_FromField(c, "Owner"));
            lib.Contacts.setField(c, "Owner", "ann");
            Assert.Equal(ann.ID, lib.Contacts.getAccessor_ForUser_FromField(c, "Owner").ID);

            // The second constructor argument of the pick list attribute is true for "Size", so it
            // is expected to count as a limited list, and the standard State field is not.
            Assert.True(lib.Contacts.isLimitList(lib.Contacts.getFieldDescriptor("Size")));
            Assert.False(lib.Contacts.isLimitList(lib.Contacts.getFieldDescriptor("State")));

            lib.Contacts.setField(c, "Address 1", "1 Main St");
            lib.Contacts.setField(c, "City", "Springfield");
            lib.Contacts.setField(c, "Postcode", "2000");
            lib.Contacts.setField(c, "Country", "Australia");
            string country;
            // By default the address parts that have a value are joined with commas, and the
            // country is returned separately.
            Assert.Equal("1 Main St,Springfield,2000", lib.Contacts.GetSingleLineAddress(c, null, out country));
            Assert.Equal("Australia", country);
            // With these arguments, empty parts keep their slots, semicolons separate the parts,
            // and the country is included, giving "1 Main St;;;Springfield;;2000;Australia;".
            Assert.Equal("1 Main St;;;Springfield;;2000;Australia;", lib.Contacts.GetSingleLineAddress(c, "", out country, true, ';', true));

            var contacts = lib.actfwk.Contacts.GetContacts(null);
            Assert.Equal(contacts.Select(x => x.ID), lib.Contacts.ConvertToContactList(contacts).Select(x => x.ID));
            // Converting contacts to a company list gives no items.
            Assert.Empty(lib.Contacts.ConvertToCompanyList(contacts));
        }

        [Fact]
        public void Users_are_found_by_login_or_display_name_and_roles_checked()
        {
            var lib = TestSupport.NewLibrary();
            var ann = lib.actfwk.Users.AddUser("ann", "Ann Lee", lib.actfwk.Roles.Role_Standard);
            var max = lib.actfwk.Users.AddUser("max", "Max Ray", lib.actfwk.Roles.Role_Manager);

            Assert.Same(ann, lib.Users.getUser(ann.ID));
            Assert.Same(ann, lib.Users.getUser("ANN"));
            // A blank login makes the lookup use the display name, compared without regard to
            // case.
            Assert.Same(ann, lib.Users.getUser(" ", "ann lee"));
            // A login that does not match gives null even when the display name matches, unless
            // the third argument allows a fallback to the name.
            Assert.Null(lib.Users.getUser("nobody", "Ann Lee"));
            Assert.Same(ann, lib.Users.getUser("nobody", "Ann Lee", true));
            // A login that matches still wins over a display name belonging to another user.
            Assert.Same(max, lib.Users.getUser("max", "Ann Lee", true));

            Assert.Same(lib.actfwk.CurrentUser.Contact, lib.Users.GetMyRecord());
            Assert.Equal("Ann Lee", lib.Users.GetMyRecord(ann).FullName);

            Assert.False(lib.Users.isAdimistrator(max));
            // Having the manager role is enough for the combined check but not for the
            // administrator check.
            Assert.True(lib.Users.isAdimistratorOrManager(max));
            Assert.True(lib.Users.isAdimistratorOrManager());
            Assert.False(lib.Users.isAdimistratorOrManager(ann));
        }
    }
}
