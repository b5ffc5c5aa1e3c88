/*
 * Tests the licence token and view model: how the status text is chosen, when a token is valid or
 * a trial, where a token is saved, and that the add-on starts unlicensed when no token exists.
 * Token builds a token that expires a number of days from today, or has no expiry when given null.
 * Model pairs that token with the email address GetUsername derives from a display name.
 */
using System;
using System.IO;
using System.Reflection;
using IxviVex.Register;
using Xunit;

namespace IxviVex.Tests
{
    public class LicenceTests
    {
        static Token Token(string serial, int? expiresInDays, string email = null) =>
            new Token { serialNumber = serial, emailAddress = email, expiryDate = expiresInDays.HasValue ? DateTime.Today.AddDays(expiresInDays.Value) : (DateTime?)null };

        static RegisterViewModel Model(Token token) => new RegisterViewModel { emailAddress = RegisterViewModel.GetUsername("Ann Lee"), currentRegistration = token };

        [Fact]
        public void The_registration_status_tells_the_state_of_the_token()
        {
            // The expected text formats dates with the current culture's short date pattern "d".
            string until = DateTime.Today.AddDays(30).ToString("d"), ago = DateTime.Today.AddDays(-1).ToString("d");
            Assert.Equal("unregistered", Model(null).registrationStatus);
            // A token whose email differs from the model's is reported invalid whatever its
            // expiry; the expired and trial cases show that a null email on the token is not
            // treated as a mismatch.
            Assert.Equal("invalid registration token", Model(Token("S1", 30, "someone else")).registrationStatus);
            Assert.Equal("serial number S1 expired on " + ago, Model(Token("S1", -1)).registrationStatus);
            Assert.Equal("trial valid until " + until, Model(Token(null, 30)).registrationStatus);
            Assert.Equal("serial number S1 valid until " + until, Model(Token("S1", 30, RegisterViewModel.GetUsername("Ann Lee"))).registrationStatus);
        }

        [Fact]
        public void A_token_is_valid_until_its_expiry_date_and_a_trial_has_no_serial_number()
        {
            Assert.True(Token("S1", 1).IsValid());
            // A token expiring today is already invalid, so IsValid needs an expiry after today;
            // with no expiry it returns null rather than false.
            Assert.False(Token("S1", 0).IsValid());
            Assert.Null(Token("S1", null).IsValid());
            Assert.True(Model(Token(null, 10)).isInTrial);
            Assert.False(Model(Token("S1", 10)).isInTrial);
            // A trial needs no serial number plus an expiry; with neither, the token is not a
            // trial.
            Assert.False(Model(Token(null, null)).isInTrial);
        }

        [Fact]
        public void A_saved_token_is_kept_where_LoadToken_looks_for_it()
        {
            // SaveToken writes the text unchanged to the name plus ".at" under the per-user
            // License folder, and LoadToken returns null while that file is absent; the finally
            // block deletes the file so later runs start with no token.
            string path = ActLibrary.getAppDataFileName("License\\LicenceTests.at");
            try
            {
                Assert.Null(IxviVex.Register.Token.LoadToken("LicenceTests"));
                IxviVex.Register.Token.SaveToken("LicenceTests", "cypher text");
                Assert.Equal("cypher text", File.ReadAllText(path));
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public void The_add_on_starts_with_the_licence_off_when_there_is_no_token()
        {
            using (var host = new AddOnHost())
            {
                var backgrounds = host.Backgrounds;
                // Both members are private, so validLicense is read by reflection and
                // activationToken through the project's Reflection.getMember.
                Assert.False((bool)backgrounds.GetType().GetField("validLicense", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(backgrounds));
                Assert.Null(Reflection.getMember(backgrounds, "activationToken"));
            }
        }
    }
}
