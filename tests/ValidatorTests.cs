/*
 * Tests EmailAddressValidator at the Syntex level and below: the licence refusal in both
 * constructors, syntax checks, the bad-address and mailbox-domain lists, CSV batches with their
 * completion event, and the static MX cache. Most tests build the validator through NewValidator,
 * which skips the constructors' licence call. The constructor test points both licence proxies at
 * a local LicenseServer, which answers every IsDemoExpired call with true.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Net;
using System.Reflection;
using System.Runtime.Serialization;
using System.Threading.Tasks;
using LicenseService;
using ValmeRio.ASPNET.Components.Properties;
using Xunit;

namespace ValmeRio.ASPNET.Components.Tests
{
    public class ValidatorTests
    {
        /// <summary>
        /// Creates a validator behind the licence check: what the constructors do once it passes.
        /// </summary>
        internal static EmailAddressValidator NewValidator()
        {
            // GetUninitializedObject creates the instance without running any constructor, so the
            // licence call is skipped, and the private Init then sets up the fields. If Init is
            // renamed or its binding changes, GetMethod returns null and this throws.
            var validator = (EmailAddressValidator)FormatterServices.GetUninitializedObject(typeof(EmailAddressValidator));
            typeof(EmailAddressValidator).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(validator, null);
            return validator;
        }

        [Fact]
        public void ConstructorsRefuseTheExpiredDemo()
        {
            const string prefix = "http://localhost:18081/";
            HttpListener service = LicenseServer.Start(prefix);
            try
            {
                // Both settings redirect the two proxies' service URLs to the local listener, so
                // either proxy the constructors use reaches it.
                Settings.Default["ValmeRio_EmailAddressValidator_com_valmerio_www_KLicenseService"] = prefix + "klicenseservice.asmx";
                Settings.Default["ValmeRio_EmailAddressValidator_com_fenvilix_webservices_KLicenseService"] = prefix + "klicenseservice.asmx";

                // The two constructors report the expired demo with different messages, and each
                // test checks only the start of the message.
                Exception e = Assert.Throws<Exception>(() => new EmailAddressValidator());
                Assert.StartsWith("Demo Expired!", e.Message);
                e = Assert.Throws<Exception>(() => new EmailAddressValidator(new Container()));
                Assert.StartsWith("Demo version can not run", e.Message);
            }
            finally
            {
                // Stopping makes GetContext throw in Serve, which returns and ends the background
                // thread.
                service.Stop();
            }
        }

        [Fact]
        public void GetLicenseInfoReportsTheDemo()
        {
            Assert.Contains("License Type: Demo", NewValidator().GetLicenseInfo());
        }

        [Fact]
        public void ValidateChecksSyntax()
        {
            var validator = NewValidator();
            validator.ValidationLevel = ValidationLevels.Syntex;

            // The surrounding spaces do not make the address fail, and the level reached is
            // recorded as Syntex.
            Assert.True(validator.Validate(" alice.smith@example.com "));
            Assert.Equal(ValidationLevels.Syntex, validator.ValidatedLevel);
            Assert.Contains("Syntax is correct.", validator.SmtpTranscript);

            Assert.False(validator.Validate("alice@@example"));
            Assert.Contains("Syntax is not correct.", validator.SmtpTranscript);
            Assert.False(validator.Validate(""));

            // The addresses cover a two-character local part, a leading digit and a six-letter
            // top-level domain, and all of them must pass the default pattern.
            foreach (string address in new[] { "ab@example.com", "1alice@example.com", "alice@example.museum" })
            {
                Assert.True(validator.Validate(address), address);
            }
        }

        [Fact]
        public void BlocklistRejectsAndMailBoxDomainsAccept()
        {
            var validator = NewValidator();
            validator.ValidationLevel = ValidationLevels.Syntex;
            // The blocklist rejects an address whose syntax is valid, and the mailbox-domain list
            // accepts by domain alone. The transcript names the list that decided each case.
            validator.BadEmailAddresses.Add("bob@example.com");
            validator.MailBoxDomains.Add("trusted.example");

            Assert.False(validator.Validate("bob@example.com"));
            Assert.Contains("Found in Bad Email List", validator.SmtpTranscript);
            Assert.True(validator.Validate("1@trusted.example"));
            Assert.Contains("Found in MailBox domain List", validator.SmtpTranscript);
        }

        [Fact]
        public void MalformedSyntaxPatternThrows()
        {
            var validator = NewValidator();
            // "(" is not a valid regular expression, and the failure surfaces as
            // EmailAddressValidatorException.
            validator.EmailSyntaxPattern = "(";

            Assert.Throws<EmailAddressValidatorException>(() => validator.Validate("alice@example.com"));
        }

        [Fact]
        public void ValidateCSVFileRaisesAnEventForEachAddressUntilCancelled()
        {
            string path = Path.GetTempFileName();
            // The empty field between the two commas raises no event, so only three results are
            // expected. The malformed address still raises an event, with IsValid false.
            File.WriteAllText(path, "alice@example.com,,alice@@example,bob@example.com");
            try
            {
                var validator = NewValidator();
                validator.ValidationLevel = ValidationLevels.Syntex;
                var results = new List<string>();
                validator.EmailValidationCompleteEvent += (sender, e) =>
                {
                    Assert.Contains("Syntax Validation Completed", e.SmtpTranscript);
                    results.Add(e.EmailAddress + "=" + e.IsValid);
                };
                validator.ValidateCSVFile(path);
                Assert.Equal(new[] { "alice@example.com=True", "alice@@example=False", "bob@example.com=True" }, results);

                validator = NewValidator();
                validator.ValidationLevel = ValidationLevels.Syntex;
                int count = 0;
                // Setting Cancel in the first handler call stops the file after one of its three
                // addresses.
                validator.EmailValidationCompleteEvent += (sender, e) => { count++; e.Cancel = true; };
                validator.ValidateCSVFile(path);
                Assert.Equal(1, count);
            }
            finally
            {
                File.Delete(path);
            }
        }

        [Fact]
        public async Task MXCacheResetIsSafeWhileOtherCallsUseTheCache()
        {
            // m_Domains is static, so the MX cache seeded here is shared by every validator
            // instance, including the one on the other thread.
            var cache = (DomainList)typeof(EmailAddressValidator).GetField("m_Domains", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            var records = new MXRecordList();
            records.Add(new MXRecord { Name = "mx.cached.example", Priority = 10 });
            cache.Add(new Domain { Name = "cached.example", MXRecords = records });

            var validator = NewValidator();
            validator.UseMXCach = true;
            validator.ValidationLevel = ValidationLevels.Syntex;
            MXRecordList handedOut = validator.GetMXRecords("cached.example");
            // With MXCashTimeOut at 0, the next Validate clears the cache, and the indexer then
            // returns null for the seeded name. The list already handed out keeps its one record.
            validator.MXCashTimeOut = 0;
            validator.Validate("alice@example.com");
            Assert.Single(handedOut);
            Assert.Null(cache["cached.example"]);

            // One thread fills the cache (the lookup itself throws off Windows) while another resets it.
            Task filling = Task.Run(() =>
            {
                var lookup = NewValidator();
                lookup.UseMXCach = true;
                // i % 50 cycles through 50 names, for example i = 123 gives "d23.example". Any
                // exception type other than NotSupportedException, raised while the cache is reset
                // concurrently, fails Assert.Throws.
                for (int i = 0; i < 20000; i++)
                {
                    Assert.Throws<NotSupportedException>(() => lookup.GetMXRecords("d" + i % 50 + ".example"));
                }
            });
            // Each Validate here resets the cache, as shown above, while the other task keeps
            // adding to it.
            while (!filling.IsCompleted)
            {
                validator.Validate("alice@example.com");
            }
            // Awaiting rethrows any assertion failure raised inside the task.
            await filling;
        }

        [Fact]
        public void MXRecordListSortsByPriority()
        {
            var list = new MXRecordList();
            foreach (int priority in new[] { 30, 10, 20, 5 })
            {
                list.Add(new MXRecord { Name = "mx" + priority + ".example.com", Priority = priority });
            }
            // Sorting orders the records by ascending Priority, so 30, 10, 20, 5 becomes 5, 10,
            // 20, 30.
            list.Sort();

            Assert.Equal(new[] { 5, 10, 20, 30 }, new[] { list[0].Priority, list[1].Priority, list[2].Priority, list[3].Priority });
        }
    }
}
