/*
 * Exercises the licensing library: loading licences from files, registering them in and clearing
 * the shared licence store, comparing licensees, trial expiry and its encrypted store file, the
 * UDP licence listener and the machine.config OID map edit. Each test instance creates a unique
 * temporary folder in its constructor and deletes it with everything inside in Dispose, so files
 * written through WriteFile never outlive one test. The licence store is process-wide state, so
 * the class joins the LicenseStore collection, whose tests xUnit runs one after another. Several
 * tests fill licence properties by reflection through Set instead of loading a verified licence.
 */
using System;
using System.Globalization;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Threading;
using System.Xml;
using Galmevex.Licensing;
using Xunit;

namespace Galmevex.Tests
{
    [Collection("LicenseStore")]
    public class LicensingTests : IDisposable
    {
        /// <summary>
        /// Licence body with format slots for product id, registered name and company; the serial
        /// number and a licence count of one are fixed.
        /// </summary>
        private const string LicenseXml = "<Licenses><License><ProductId>{0}</ProductId><RegisteredName>{1}</RegisteredName>" +
            "<RegisteredCompany>{2}</RegisteredCompany><SerialNumber>SN-1</SerialNumber><PurchaseDate>2026-03-01</PurchaseDate>" +
            "<LicenseCount>1</LicenseCount></License></Licenses>";

        /// <summary>
        /// xUnit builds a new instance for each test, so every test gets its own folder name.
        /// </summary>
        private readonly string _dir = Path.Combine(Path.GetTempPath(), "lic" + Guid.NewGuid().ToString("N"));

        public LicensingTests()
        {
            Directory.CreateDirectory(_dir);
        }

        public void Dispose()
        {
            // The recursive delete removes test.lic, the fake framework tree built by the OID map
            // test and anything else left in the folder.
            Directory.Delete(_dir, true);
        }

        private static string License(string name = "Jane Doe", string company = "Acme")
        {
            // The product id is always TestProduct, the id that Store_RegisterReadAndClear later
            // asks the store for.
            return string.Format(LicenseXml, "TestProduct", name, company);
        }

        /// <summary>Signs the licence with a key of the test's own, which the library does not know.</summary>
        private static string SignWithOtherKey(string xml)
        {
            // Whitespace is preserved so the text that gets digested matches the text later
            // written to disk byte for byte.
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.LoadXml(xml);
            // A fresh 2048-bit key is made on each call and no KeyInfo is added, so the signature
            // carries no key of its own.
            var signed = new SignedXml(doc) { SigningKey = new RSACryptoServiceProvider(2048) };
            // An empty URI references the whole document, and the enveloped transform drops the
            // Signature element before digesting, so appending that element afterwards does not
            // change the digest.
            var reference = new Reference("");
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            signed.AddReference(reference);
            signed.ComputeSignature();
            // The Signature element is imported into the licence document and appended as the last
            // child of the root element.
            doc.DocumentElement.AppendChild(doc.ImportNode(signed.GetXml(), true));
            return doc.OuterXml;
        }

        private string WriteFile(string content)
        {
            var path = Path.Combine(_dir, "test.lic");
            File.WriteAllText(path, content);
            return path;
        }

        [Fact]
        public void FromFile_NoUnsignedOtherKeyOrTamperedLicense_IsInvalid()
        {
            // A missing file, an unsigned licence, a licence signed with a foreign key and a
            // signed licence edited afterwards must each load as an invalid licence.
            Assert.False(LicenseManager.FromFile(Path.Combine(_dir, "missing.lic")).IsValid);
            Assert.False(LicenseManager.FromFile(WriteFile(License())).IsValid);
            var signed = SignWithOtherKey(License());
            Assert.False(LicenseManager.FromFile(WriteFile(signed)).IsValid);
            // Changing the registered name after signing breaks the digest, and the test also
            // requires that no registered name is exposed from such a file.
            var tampered = LicenseManager.FromFile(WriteFile(signed.Replace("Jane Doe", "John Roe")));
            Assert.False(tampered.IsValid);
            Assert.Null(tampered.RegisteredName);
        }

        [Fact]
        public void Store_RegisterReadAndClear()
        {
            var key = SignWithOtherKey(License());
            var fromFile = LicenseManager.FromFile(WriteFile(key));
            // The store files a key under its product id, the id FromStore asks for below, so the
            // id is set before registering.
            Set(fromFile, "ProductId", "TestProduct");
            Assert.True(LicenseManager.RegisterLicenseToStore(fromFile));

            var fromStore = LicenseManager.FromStore("TestProduct", true);
            // The store hands back the signed text unchanged, yet the licence read back is still
            // invalid: registering returned true without the key being accepted.
            Assert.Equal(key, fromStore.LicenseKey);
            Assert.False(fromStore.IsValid);

            LicenseManager.ClearLicenseStore();
            // After clearing, the same product id yields no key at all and an invalid licence.
            var cleared = LicenseManager.FromStore("TestProduct", false);
            Assert.Null(cleared.LicenseKey);
            Assert.False(cleared.IsValid);
        }

        [Fact]
        public void HasSameLicensee_IgnoresSeparatorsAndCaseAndSwappedFields()
        {
            // Together the cases fix the rule, after ignoring case and separators such as spaces,
            // periods, commas and semicolons: licences match when both name and company agree, or
            // when the name of one equals the company of the other; a shared name with different
            // companies does not match, and two empty companies count as agreeing.
            var original = Licensee("Jane Doe", "Acme Ltd");
            Assert.True(Licensee(" jane doe.", "ACME LTD, ").HasSameLicensee(original));
            Assert.True(Licensee("Someone", "Jane Doe").HasSameLicensee(original));
            Assert.True(Licensee("Acme Ltd", "Other").HasSameLicensee(original));
            Assert.False(Licensee("Jane Doe", "Other Inc").HasSameLicensee(original));
            Assert.True(Licensee("Jane Doe", "").HasSameLicensee(Licensee("jane doe;", "")));
            Assert.False(Licensee("Jane Doe", "").HasSameLicensee(Licensee("John Roe", "")));
        }

        /// <summary>A licensee's fields can only be set by a verified licence, so the test sets them as that code does.</summary>
        private static GalmevexLicense Licensee(string name, string company)
        {
            var license = new GalmevexLicense(System.ComponentModel.LicenseUsageMode.Runtime);
            Set(license, "RegisteredName", name);
            Set(license, "RegisteredCompany", company);
            return license;
        }

        private static void Set(GalmevexLicense license, string property, object value)
        {
            // GetProperty returns null for an unknown name, so a misspelt property surfaces here
            // as a NullReferenceException.
            typeof(GalmevexLicense).GetProperty(property).SetValue(license, value);
        }

        [Fact]
        public void ExpiryDate_Is366DaysAfterPurchase_AndInvalidLicenseIsAlwaysExpired()
        {
            var license = new GalmevexLicense(System.ComponentModel.LicenseUsageMode.Runtime);
            // With a purchase date set, ExpiryDate falls 366 days later; IsExpired is false on the
            // expiry day itself and true from the next day, and the shared InvalidLicense counts
            // as expired even at DateTime.MinValue.
            Set(license, "PurchaseDate", new DateTime(2025, 3, 1));
            Assert.Equal(new DateTime(2026, 3, 2), license.ExpiryDate);
            Assert.False(license.IsExpired(new DateTime(2026, 3, 2)));
            Assert.True(license.IsExpired(new DateTime(2026, 3, 3)));
            Assert.True(LicenseManager.InvalidLicense.IsExpired(DateTime.MinValue));
        }

        [Fact]
        public void EncryptDecrypt_RoundTrip_AndBadCipherGivesNull()
        {
            // The cipher must differ from the input and decrypt back exactly; Decrypt gives null
            // instead of throwing for text that is not its own output, and Encrypt gives null for
            // an empty string.
            var cipher = LicenseManager.Encrypt("2026-01-01#2026-02-01");
            Assert.NotEqual("2026-01-01#2026-02-01", cipher);
            Assert.Equal("2026-01-01#2026-02-01", LicenseManager.Decrypt(cipher));
            Assert.Null(LicenseManager.Decrypt("bm90IGEgY2lwaGVy"));
            Assert.Null(LicenseManager.Encrypt(""));
        }

        [Fact]
        public void ReadExpiryDate_LastRunInFutureGivesNull_PastExpiryGivesThatDate()
        {
            var fmt = CultureInfo.InvariantCulture.DateTimeFormat;
            // The trial file sits in a Galmevex folder under the common application data folder,
            // named after the product with a .bin extension; the folder is created here in case it
            // does not exist yet.
            var store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Galmevex");
            Directory.CreateDirectory(store);
            var file = Path.Combine(store, "TrialTest.bin");

            // The encrypted text is a last-run time, a hash sign, then the expiry date, both in
            // invariant format. A last run two days ahead of now gives null, while a last run two
            // days ago returns the stored expiry date.
            File.WriteAllText(file, LicenseManager.Encrypt(DateTime.Now.AddDays(2).ToString(fmt) + "#" + new DateTime(2020, 1, 1).ToString(fmt)));
            Assert.Null(LicenseManager.ReadExpiryDate("TrialTest"));

            File.WriteAllText(file, LicenseManager.Encrypt(DateTime.Now.AddDays(-2).ToString(fmt) + "#" + new DateTime(2020, 1, 1).ToString(fmt)));
            Assert.Equal(new DateTime(2020, 1, 1), LicenseManager.ReadExpiryDate("TrialTest"));
            File.Delete(file);
        }

        [Fact]
        public void LicenseListener_SameSerialOnSecondInstance_RaisesCountExceeded()
        {
            // Two listeners with the same serial and an allowed count of one make the first report
            // one used against one allowed; different serials must raise nothing within Listen's
            // wait.
            Assert.Equal(Tuple.Create(1, 1), Listen("SN-12345", "SN-12345"));
            Assert.Null(Listen("SN-12345", "SN-99999"));
        }

        [Fact]
        public void LicenseListener_IgnoresShortOrUnknownPackets()
        {
            using (var first = new LicenseListener("SN-12345", 1, "hostA"))
            using (var sender = new System.Net.Sockets.UdpClient())
            {
                Tuple<int, int> seen = null;
                first.LicenseCountExceeded += (used, allowed) => seen = Tuple.Create(used, allowed);
                first.StartListening();
                // Both packets go to loopback port 38672, where the started listener is expected
                // to receive them.
                var ep = new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 38672);
                // Two bytes are too short to hold a message and must be ignored.
                sender.Send(new byte[] { 1, 2 }, 2, ep);
                var unknownType = new MemoryStream();
                var writer = new BinaryWriter(unknownType);
                // Fields are written as a flag, the host name as a length-prefixed string, a flag,
                // the matching serial, the message type 7 and 32 zero bytes; the serial matches,
                // but type 7 must not raise the event.
                writer.Write(true); writer.Write("hostB"); writer.Write(true); writer.Write("SN-12345"); writer.Write(7);
                writer.Write(new byte[32]);
                sender.Send(unknownType.ToArray(), (int)unknownType.Length, ep);
                // Half a second gives the receive loop time to handle both packets before the
                // assert checks that nothing was raised.
                Thread.Sleep(500);
                Assert.Null(seen);
            }
        }

        /// <summary>
        /// Here the Windows system folder is empty, so the machine.config path lies beside the
        /// current directory's parent.
        /// </summary>
        [Fact]
        public void ModifyCryptoOidMap_AddsEachOidOnce()
        {
            // Fake framework tree for machine.config; the current directory is moved to a run
            // folder beside Microsoft.NET so that its parent holds the tree.
            var config = Path.Combine(_dir, "Microsoft.NET", "Framework", "v2.0.50727", "CONFIG", "machine.config");
            Directory.CreateDirectory(Path.GetDirectoryName(config));
            Directory.CreateDirectory(Path.Combine(_dir, "run"));
            File.WriteAllText(config, "<configuration><runtime /></configuration>");
            var current = Environment.CurrentDirectory;
            try
            {
                Environment.CurrentDirectory = Path.Combine(_dir, "run");
                ConfigurationModifier.ModifyCryptoOidMap();
                // The second call must add no duplicate oidEntry elements, so six remain after
                // both calls.
                ConfigurationModifier.ModifyCryptoOidMap();
            }
            finally
            {
                // The current directory belongs to the whole process, so it is restored in finally
                // even when the call throws.
                Environment.CurrentDirectory = current;
            }
            var doc = new XmlDocument();
            doc.Load(config);
            var entries = doc.SelectNodes("/configuration/mscorlib/cryptographySettings/oidMap/oidEntry");
            Assert.Equal(6, entries.Count);
            // Entries are checked in document order: the third one must carry this OID as its
            // name.
            Assert.Equal("1.3.14.3.2.26", ((XmlElement)entries[2]).GetAttribute("name"));
        }

        private static Tuple<int, int> Listen(string firstSerial, string secondSerial)
        {
            Tuple<int, int> seen = null;
            using (var first = new LicenseListener(firstSerial, 1, "hostA"))
            using (var second = new LicenseListener(secondSerial, 1, "hostB"))
            {
                first.LicenseCountExceeded += (used, allowed) => seen = Tuple.Create(used, allowed);
                first.StartListening();
                second.StartListening();
                // Polls every 50 ms up to 20 times, about one second, and stops early once the
                // event has set seen; both listeners are disposed before the result is returned.
                for (var i = 0; i < 20 && seen == null; i++)
                    Thread.Sleep(50);
            }
            return seen;
        }
    }
}
