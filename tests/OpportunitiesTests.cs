/*
 * Tests ActLibrary's opportunity helpers: catalogue lookup, adding product lines, typed reads and
 * writes of product fields, finding field descriptors, total discount, user fields, status text,
 * edit-date queries, and processes and stages. Fields can be named by display name in any case or
 * passed as a descriptor. NewOpportunity saves an opportunity with a name. AddProductField saves a
 * custom field on opportunity products, with an optional size, and returns the descriptor the
 * library finds for that name.
 */
using System;
using System.Linq;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.Database;
using Act.Framework.Opportunities;
using Xunit;

namespace IxviVex.Tests
{
    public class OpportunitiesTests
    {
        static Opportunity NewOpportunity(ActLibrary ac, string name)
        {
            var opp = ac.actfwk.Opportunities.CreateOpportunity();
            opp.Name = name;
            opp.Update();
            return opp;
        }

        static CustomEntityFieldDescriptor AddProductField(ActLibrary ac, string name, FieldDataType type, int size = 0)
        {
            // The column name is the display name with its spaces removed, so "Delivery Date"
            // becomes "DeliveryDate".
            var def = new FieldDescriptor(name, name.Replace(" ", ""), RecordType.OpportunityProduct, type);
            // A size is set only when positive; the Code field uses 5 to test truncation.
            if (size > 0) def.Attributes[FieldProperty.Size] = new LengthAttribute(size);
            ac.actfwk.Fields.Save(def);
            return ac.Opportunities.getProductFieldDescriptor(name);
        }

        [Fact]
        public void Catalogue_products_go_on_an_opportunity_and_their_fields_are_read_back()
        {
            var ac = TestSupport.NewLibrary();
            var o = ac.Opportunities;
            var opp = NewOpportunity(ac, "Office fit-out");
            ac.actfwk.Products.CreateProduct("Desk", "D-100", 200m, 350m);
            AddProductField(ac, "Delivery Date", FieldDataType.Date);

            Assert.Same(opp, o.getOppportunity(opp.ID));
            // getProduct matches the catalogue name regardless of case, and the item number finds
            // the same product.
            var desk = o.getProduct("desk");
            Assert.Same(desk, o.getProductByItemNumber("D-100"));

            // The last argument is a percent: 10% of the price 350 is 35 per unit, and times
            // quantity 4 that makes the 140 checked below.
            var line = o.add_OpportunityProduct(opp, desk.Name, desk.ItemNumber, desk.Cost, desk.Price, 4m, 10m);
            // Date text is read day first, in the en-AU style.
            o.setProductField(line, "Delivery Date", "15/03/2025");
            line.Update();

            Assert.Same(line, Assert.Single(opp.GetProducts(null)));
            Assert.Equal("D-100", o.getProductField_String(line, "Item Number"));
            Assert.Equal(new DateTime(2025, 3, 15), o.getProductField_DateTime(line, "Delivery Date"));
            Assert.Equal(140m, o.TotalDiscount(opp));

            o.setUserField(opp, 2, "Referral");
            Assert.Equal("Referral", opp.User2);
            // GetStage takes "process/stage" and returns the stage named after the slash.
            opp.Stage = o.GetStage("Sales Process/Proposal");
            opp.Status = o.GetOpportunityStatus("Closed-Won");
            opp.Update();
            Assert.Equal("Proposal", opp.Stage.Name);
            Assert.Equal(OpportunityStatus.ClosedAndWon, opp.Status);
            Assert.Contains(opp, o.getOpportunitiesEditedAfter(DateTime.Now.AddHours(-1)));
        }

        [Fact]
        public void Product_fields_are_written_and_read_as_their_type()
        {
            var ac = TestSupport.NewLibrary();
            var o = ac.Opportunities;
            var opp = NewOpportunity(ac, "Conversions");
            var due = AddProductField(ac, "Due", FieldDataType.Date);
            var seats = AddProductField(ac, "Seats", FieldDataType.Integer);
            var fee = AddProductField(ac, "Fee", FieldDataType.DecimalCurrency);
            var rate = AddProductField(ac, "Rate", FieldDataType.Decimal);
            var taxable = AddProductField(ac, "Taxable", FieldDataType.Booleans);
            var code = AddProductField(ac, "Code", FieldDataType.String, 5);
            var line = o.new_OpportunityProduct("Licence", 10m, 20m, 1m, opp);

            // Dates: DateTime as is, OLE numbers, en-AU text; text that is no date clears the field.
            o.setProductField(line, "Due", new DateTime(2024, 2, 29));
            Assert.Equal(new DateTime(2024, 2, 29), o.getProductField_DateTime(line, "due"));
            // A double is read as an OLE Automation day number, and 45001 as a decimal through
            // setField gives the next day.
            o.setProductField(line, due, 45000.0);
            Assert.Equal(new DateTime(2023, 3, 15), o.getProductField_DateTime(line, due));
            o.setField(line, due, 45001m);
            Assert.Equal(new DateTime(2023, 3, 16).ToShortDateString(), o.getProductField_String(line, due));
            o.setProductField(line, "Due", "1/07/2024");
            // The true flag gives the long "d MMMM yyyy" format.
            Assert.Equal(new DateTime(2024, 7, 1).ToString("d MMMM yyyy"), o.getProductField_String(line, "Due", true));
            // Text that is not a date clears the field, which then reads back as
            // DateTime.MinValue.
            o.setProductField(line, "Due", "soon");
            Assert.Equal(DateTime.MinValue, o.getProductField_DateTime(line, "Due"));

            // Integers: percent text and decimals are truncated; "N/A" and int.MaxValue clear.
            o.setProductField(line, "Seats", "45%");
            Assert.Equal(45, o.getProductField_Int(line, "Seats", -1));
            // "12.7" is cut to 12, not rounded, and "45%" above is read as 45.
            o.setProductField(line, seats, "12.7");
            Assert.Equal(12, o.getProductField_IntN(line, seats));
            // int.MaxValue clears the field, so the nullable reader gives null; "N/A" also clears
            // it, after which the plain reader returns the given default, -1.
            o.setProductField(line, "Seats", int.MaxValue);
            Assert.Null(o.getProductField_IntN(line, "Seats"));
            o.setProductField(line, "Seats", 3);
            o.setProductField(line, "Seats", "N/A");
            Assert.Equal(-1, o.getProductField_Int(line, seats, -1));

            // Decimals: spaces, dollar signs and percent are stripped; an empty field gives the
            // default, null from the nullable reader and zero from the plain one.
            o.setProductField(line, "Fee", "$1 250.75");
            // Stripping "$1 250.75" leaves 1250.75, which the string reader formats as currency in
            // the current culture.
            Assert.Equal(1250.75m, o.getProductField_Decimal(line, "Fee"));
            Assert.Equal(1250.75m.ToString("c"), o.getProductField_String(line, "Fee"));
            // Read as an int, 1250.75 gives 1251, so this reader rounds where the integer setter
            // truncated.
            Assert.Equal(1251, o.getProductField_IntN(line, fee));
            o.setProductField(line, rate, 2.5);
            Assert.Equal(2.5m, o.getProductField_DecimalN(line, "Rate"));
            o.setProductField(line, "Rate", "N/A");
            // After "N/A" clears Rate, the reader returns the default given, or 0 without one, and
            // the nullable reader returns null; a null line also gives the default.
            Assert.Equal(7m, o.getProductField_Decimal(line, "Rate", 7m));
            Assert.Equal(7m, o.getProductField_Decimal(line, rate, 7m));
            Assert.Null(o.getProductField_DecimalN(line, "Rate"));
            Assert.Equal(0m, o.getProductField_Decimal(line, rate));
            Assert.Equal(7m, o.getProductField_Decimal(null, rate, 7m));

            // Booleans: true/false in any case, "x" for yes, anything else is false.
            o.setProductField(line, "Taxable", "x");
            // "x" and "TRUE" read as true and "no" as false, and the untyped getProductField
            // returns a boxed bool.
            Assert.True(o.getProductField_Bool(line, "Taxable"));
            o.setProductField(line, taxable, "no");
            Assert.False(o.getProductField_Bool(line, taxable));
            o.setProductField(line, "Taxable", "TRUE");
            Assert.True(o.getProductField_Bool(line, taxable));
            Assert.Equal(true, o.getProductField(line, taxable));

            // Text is cut to the field's size; a null value clears it.
            o.setProductField(line, "Code", "ABCDEFGH");
            // Code has size 5, so "ABCDEFGH" is stored as "ABCDE".
            Assert.Equal("ABCDE", o.getProductField_String(line, code));
            o.setProductField(line, code, "a\nb");
            // The HTML reader turns newlines into <br>.
            Assert.Equal("a<br>b", o.getProductField_StringHTML(line, code));
            o.setProductField(line, "Code", null);
            Assert.Equal("", o.getProductField_String(line, "Code"));

            // The record manager is set from a user's display name; an unknown name changes nothing.
            var jo = ac.actfwk.Users.AddUser("jo", "Jo Bloggs", ac.actfwk.Roles.Role_Standard);
            // The value is matched against users' display names; an unknown name leaves the
            // current manager unchanged.
            o.setProductField(line, "Record Manager", "Jo Bloggs");
            Assert.Same(jo, line.RecordManager);
            o.setProductField(line, o.getProductFieldDescriptor("Record Manager"), "Nobody");
            Assert.Same(jo, line.RecordManager);

            // The unknown name appears both before and after the fixed message text.
            var ex = Assert.Throws<Exception>(() => o.setProductField(line, "Colour", "red"));
            Assert.Equal("Colour: Invalid Opportunity Product Field Name: Colour", ex.Message);
        }

        [Fact]
        public void Product_field_descriptors_are_found_by_qualified_column_or_display_name()
        {
            var o = TestSupport.NewLibrary().Opportunities;
            // A column name matches only exactly, in upper case with its table prefix, while a
            // display name matches in any case.
            var item = o.getOpportunityProductFieldDescriptor("TBL_OPPORTUNITY_PRODUCT.ITEMNUMBER");
            Assert.Equal("Item Number", item.DisplayName);
            Assert.Same(item, o.getOpportunityProductFieldDescriptor("item NUMBER"));
            // getSuperProductFieldDescriptor accepts only display names and
            // getProductFieldDescriptor_ByColumnName only column names; the other kind throws.
            Assert.Same(item, o.getSuperProductFieldDescriptor("ITEM NUMBER"));
            Assert.Same(item, o.getProductFieldDescriptor_ByColumnName("TBL_OPPORTUNITY_PRODUCT.ITEMNUMBER"));

            Assert.Equal("Invalid Field Name: tbl_opportunity_product.itemnumber",
                Assert.Throws<Exception>(() => o.getOpportunityProductFieldDescriptor("tbl_opportunity_product.itemnumber")).Message);
            Assert.Throws<Exception>(() => o.getSuperProductFieldDescriptor("TBL_OPPORTUNITY_PRODUCT.ITEMNUMBER"));
            Assert.Throws<Exception>(() => o.getProductFieldDescriptor_ByColumnName("Item Number"));
        }

        [Fact]
        public void Total_discount_adds_each_lines_discount_times_its_quantity()
        {
            var ac = TestSupport.NewLibrary();
            var o = ac.Opportunities;
            var opp = NewOpportunity(ac, "Discounts");
            // With no lines, or with a null opportunity, the total is 0.
            Assert.Equal(0m, o.TotalDiscount(opp));
            Assert.Equal(0m, o.TotalDiscount(null));

            // For Chair, 10% of 100 is 10 per unit, times 3 is 30; Lamp has no discount, so opp
            // totals 30.
            o.add_OpportunityProduct(opp, "Chair", 40m, 100m, 3m, 10m);
            o.add_OpportunityProduct(opp, "Lamp", 5m, 20m, 2m);
            // This line belongs to no opportunity and Shelf belongs to other, so neither counts
            // for opp; Shelf is 25% of 80, which is 20, times 2 is 40.
            o.new_OpportunityProduct("Unsaved", "U-1", 1m, 50m, 1m, 50m);
            var other = NewOpportunity(ac, "Other");
            o.new_OpportunityProduct("Shelf", "S-1", 10m, 80m, 2m, 25m, other);

            Assert.Equal(30m, o.TotalDiscount(opp));
            Assert.Equal(40m, o.TotalDiscount(other));
            // Lines come back in the order they were added.
            Assert.Equal(new[] { "Chair", "Lamp" }, opp.GetProducts(null).Select(p => p.Name));
        }

        [Fact]
        public void User_fields_statuses_and_edit_dates_follow_their_rules()
        {
            var ac = TestSupport.NewLibrary();
            var o = ac.Opportunities;
            var opp = NewOpportunity(ac, "Rules");

            o.setUserField(opp, 8, "2025-03-15");
            o.setUserField(opp, 9, "ignored");
            // User field 8 reads back the date text as a date, but as a decimal it gives 0, as
            // does field 9; field 1 was never set and reads as MinValue.
            Assert.Equal(new DateTime(2025, 3, 15), o.getUserField_DateTime(opp, 8));
            Assert.Equal(DateTime.MinValue, o.getUserField_DateTime(opp, 1));
            Assert.Equal(0m, o.getUserField_Decimal(opp, 8));
            Assert.Equal(0m, o.getUserField_Decimal(opp, 9));

            // Numbers 0 to 3 map to Open, Won, Lost and Inactive, and any other number gives "".
            Assert.Equal(new[] { "Open", "Won", "Lost", "Inactive", "" }, new[] { 0, 1, 2, 3, 4 }.Select(o.StatusNumberToString));
            // Names must match exactly, so lower-case "closed-won" falls back to Open.
            Assert.Equal(new[] { "ClosedAndLost", "ClosedAndWon", "Inactive", "Open", "Open" },
                new[] { "Closed-Lost", "Closed-Won", "Inactive", "Open", "closed-won" }.Select(s => o.GetOpportunityStatus(s).ToString()));

            // Edit times are compared to the minute given, so five minutes ahead finds nothing.
            Assert.Empty(o.getOpportunitiesEditedAfter(DateTime.Now.AddMinutes(5)));
            Assert.Equal(new[] { opp }, o.getOpportunitiesEditedAfter(DateTime.Now.AddMinutes(-5)));
        }

        [Fact]
        public void Processes_and_stages_are_found_by_name_or_number()
        {
            var ac = TestSupport.NewLibrary();
            var o = ac.Opportunities;
            ac.actfwk.StageManager.AddProcess(" Support ", true, "Logged", "Resolved");
            ac.actfwk.StageManager.AddProcess("Retired", false, "Old");

            // Stored names are trimmed when compared, so "Support" finds " Support " but " Support
            // " as given does not; an inactive process throws.
            Assert.Equal(" Support ", o.GetProcess("Support").Name);
            Assert.Equal("Invalid process 'Retired'", Assert.Throws<Exception>(() => o.GetProcess("Retired")).Message);
            Assert.Throws<Exception>(() => o.GetProcess(" Support "));

            // Segments after the stage are ignored, and a path with no stage gives null.
            Assert.Equal("Resolved", o.GetStage("Support/Resolved/extra").Name);
            Assert.Null(o.GetStage("Support"));
            // Stage names are case-sensitive, so "proposal" throws; the messages show the process
            // name as stored, spaces included.
            Assert.Equal("Proposal", o.GetStage("Sales Process", 3).Name);
            Assert.Equal("'proposal' is an invalid stage for process 'Sales Process'",
                Assert.Throws<Exception>(() => o.GetStage("Sales Process", "proposal")).Message);
            Assert.Equal("'9' is an invalid stage number for process ' Support '",
                Assert.Throws<Exception>(() => o.GetStage("Support", 9)).Message);
        }
    }
}
