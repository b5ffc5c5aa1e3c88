/*
 * Checks phone formatting on an ActLibrary from TestSupport, where formatPhone takes the country
 * by name and formatPhoneNumber takes it by dialling code. The tests compare the returned
 * PhoneNumber's FormattedNumber, Number, RawNumber and CountryCode.
 */
using System;
using Act.Framework.Phones;
using Xunit;

namespace IxviVex.Tests
{
    public class PhoneTests
    {
        [Fact]
        public void Numbers_take_the_mask_and_code_of_their_country()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            PhoneNumber au = lib.formatPhone("0412345678", "Australia", false);
            Assert.Equal("(04) 1234 5678", au.FormattedNumber);
            Assert.Equal(61, au.CountryCode);
            PhoneNumber us = lib.formatPhoneNumber("202-555-0123", "1", false);
            Assert.Equal("(202) 555-0123", us.FormattedNumber);
            // RawNumber keeps the input as given, dashes included, while FormattedNumber is
            // rebuilt through the country's mask.
            Assert.Equal("202-555-0123", us.RawNumber);
            Assert.Equal(1, us.CountryCode);
        }

        [Fact]
        public void Country_code_is_stripped_only_on_request_and_when_present()
        {
            ActLibrary lib = TestSupport.NewLibrary();
            // No country means Australia (61), by name or by code.
            PhoneNumber stripped = lib.formatPhone(" 61298765432", null, true);
            Assert.Equal("298765432", stripped.Number);
            Assert.Equal(61, stripped.CountryCode);
            // With stripping off, the leading 61 stays in Number.
            Assert.Equal("61298765432", lib.formatPhone("61298765432", "", false).Number);
            // A country of one space is treated as no country, so 61 is taken off.
            Assert.Equal("298765432", lib.formatPhoneNumber("61298765432", " ", true).Number);

            PhoneNumber nz = lib.formatPhoneNumber("6421234567", "64", true);
            Assert.Equal("(21) 234-567", nz.FormattedNumber);
            // With no country the number is taken as Australian, so its 64 prefix is not 61 and
            // nothing is stripped.
            PhoneNumber kept = lib.formatPhoneNumber("6421234567", null, true);
            Assert.Equal("6421234567", kept.Number);
            Assert.Equal(61, kept.CountryCode);
            // Passing a name where a code is expected throws FormatException.
            Assert.Throws<FormatException>(() => lib.formatPhoneNumber("6421234567", "NZ", true));
        }
    }
}
