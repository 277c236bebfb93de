/*
 * Loads, stores and checks licenses and a trial date on the local machine. Signed license keys
 * come either from a store folder under common application data, named after the product id with a
 * .lic extension, or from a license file located by FindLicenseFile. Loading problems give an
 * InvalidGalmevexLicense rather than an exception unless FromStore is asked to throw.
 * ReadExpiryDate keeps an encrypted '#'-separated pair of dates in a .bin store file, using
 * Encrypt and Decrypt, which apply Rijndael with a key and IV from the resources and exchange
 * Base64 text.
 */
using System;
using System.Globalization;
using System.IO;
using log4net;
using System.Security.Cryptography;

namespace Galmevex.Licensing
{
    public static class LicenseManager
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(LicenseManager));

        private const string CompanyName = "Galmevex";
        private const string InstallDateExt = "bin";
        private const string LicenseExt = "lic";

        public static GalmevexLicense ValidLicense(string productId)
        {
            // Uses the parameterless constructor, so no signature is checked and only ProductId
            // and LicenseCount are set.
            return new GalmevexLicense { ProductId = productId, LicenseCount = 1 };
        }

        public static GalmevexLicense InvalidLicense
        {
            // A new instance on each call, so callers changing its fields do not affect one
            // another.
            get { return new InvalidGalmevexLicense(); }
        }

        public static GalmevexLicense FromStore(string productId, bool throwException)
        {
            try
            {
                // A missing store file gives null here and leads to InvalidLicense without
                // logging; a present but malformed key throws inside the constructor and is caught
                // below.
                var license = ReadStoreFile(productId, LicenseExt);
                if (license != null)
                    return new GalmevexLicense(license);
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while loading license from registry", ex);
                if (throwException)
                    throw new LicensingException("Could not find license for product " + productId, ex);
            }
            return InvalidLicense;
        }

        public static GalmevexLicense FromFile(string licenseFileName)
        {
            try
            {
                var licensePath = FindLicenseFile(licenseFileName);
                // FindLicenseFile always returns a path, the last candidate even when nothing was
                // found, so existence is checked again here.
                if (File.Exists(licensePath))
                {
                    using (var sr = new StreamReader(licensePath))
                    {
                        Logger.InfoFormat("Loading License File from {0}", licensePath);
                        var licenseKey = sr.ReadToEnd();
                        return new GalmevexLicense(licenseKey);
                    }
                }
                Logger.Info("No license file found");
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while loading license file", ex);
            }
            return InvalidLicense;
        }

        public static bool RegisterLicenseToStore(GalmevexLicense license)
        {
            try
            {
                // Overwrites any license already stored for the same product id.
                WriteStoreFile(license.ProductId, LicenseExt, license.LicenseKey);
            }
            catch (Exception ex)
            {
                Logger.Error("Could not register license.", ex);
                return false;
            }
            return true;
        }

        #region implementation

        /// <summary>
        /// Candidates are tried in order: current directory, a product folder under APPDATA, the
        /// executable's folder, and last the folder of the calling assembly's CodeBase, which is
        /// returned without an existence check.
        /// </summary>
        private static string FindLicenseFile(string filename)
        {
            // search current directory
            var licenseFile = Path.Combine(Environment.CurrentDirectory, filename);
            Logger.InfoFormat("Searching license file in '{0}'", licenseFile);
            if (File.Exists(licenseFile))
                return licenseFile;

            // Log4View license setup: %APPDATA%\Log4View\Log4View.lic
            var appDataDir = Environment.GetEnvironmentVariable("APPDATA");
            if (appDataDir != null)
            {
                licenseFile = Path.Combine(Path.Combine(appDataDir, "Log4View"), filename);
                Logger.InfoFormat("Searching license file in '{0}'", licenseFile);
                if (File.Exists(licenseFile))
                    return licenseFile;
            }

            // Log4View: look at application executable
            var exeDir = Path.GetDirectoryName(System.Windows.Forms.Application.ExecutablePath);
            licenseFile = Path.Combine(exeDir ?? String.Empty, filename);
            Logger.InfoFormat("Searching license file in '{0}'", licenseFile);
            if (File.Exists(licenseFile))
                return licenseFile;

            // Fallback: previous implementation!
            licenseFile = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetCallingAssembly().CodeBase) ?? String.Empty, filename);
            Logger.InfoFormat("Searching license file in '{0}'", licenseFile);
            return licenseFile;
        }

        public static string Decrypt(string cip)
        {
            if (cip == null)
                return null;

            RijndaelManaged rijCrypto = null;
            MemoryStream mem = null;
            CryptoStream cs = null;
            StreamReader csreader = null;
            string plaintext = null;

            try
            {
                rijCrypto = new RijndaelManaged
                    {
                        IV = Convert.FromBase64String(Resource.IV1),
                        Key = Convert.FromBase64String(Resource.IV)
                    };

                var decryptor = rijCrypto.CreateDecryptor(rijCrypto.Key, rijCrypto.IV);
                // Invalid Base64, a wrong key or bad padding lands in the catch, so callers get
                // null rather than an exception.
                var cipherText = Convert.FromBase64String(cip);
                mem = new MemoryStream(cipherText);
                cs = new CryptoStream(mem, decryptor, CryptoStreamMode.Read);
                csreader = new StreamReader(cs);
                plaintext = csreader.ReadToEnd();
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while decrypting license file", ex);
                // Closing a stream whose final block failed would throw the same error again.
                csreader = null;
                cs = null;
            }
            finally
            {
                if (csreader != null)
                    csreader.Close();
                if (cs != null)
                    cs.Close();
                if (mem != null)
                    mem.Close();
                // Clear releases the key material held by the Rijndael object.
                if (rijCrypto != null)
                    rijCrypto.Clear();
            }
            return plaintext;
        }

        public static Nullable<DateTime> ReadExpiryDate(string applicationId)
        {
            DateTime date;
            var fmt = CultureInfo.InvariantCulture.DateTimeFormat;
            var storeCip = ReadStoreFile(applicationId, InstallDateExt);
            if (String.IsNullOrEmpty(storeCip))
                return null;
            var storeInfo = Decrypt(storeCip);
            if (String.IsNullOrEmpty(storeInfo))
                return null;
            // The decrypted text has the form "checkTime#expiry", both dates in the invariant
            // format written below.
            var stream = storeInfo.Split('#');
            if (!DateTime.TryParse(stream[0], fmt, DateTimeStyles.None, out date))
                return null;
            // A stored check time later than the current time yields null, so setting the clock
            // back does not get past this point.
            if (date > DateTime.Now)
                return null;
            if (!DateTime.TryParse(stream[1], fmt, DateTimeStyles.None, out date))
                return null;

            // Stored expiry dates before this fixed moment are replaced by 30 days from now, and
            // that new date is saved below.
            if (date < new DateTime(2007, 8, 15, 16, 58, 0))
            {
                date = DateTime.Now.AddDays(30);
            }
            // Each successful read rewrites the file with the current time as the new check time,
            // so the test above always compares against the latest run.
            storeInfo = String.Format(CultureInfo.InvariantCulture, "{0}#{1}", DateTime.Now.ToString(fmt), date.ToString(fmt));
            WriteStoreFile(applicationId, InstallDateExt, Encrypt(storeInfo));
            return date;
        }

        public static void ClearLicenseStore()
        {
            // Deletes the whole store folder recursively, including every stored license and trial
            // file; Directory.Delete throws if the folder does not exist.
            Directory.Delete(CompanyStore, true);
        }

        #region store

        private static string ReadStoreFile(string applicationId, string ext)
        {
            var filePath = GetStoreFilename(applicationId, ext);
            if (File.Exists(filePath))
            {
                using (var sr = new StreamReader(filePath))
                {
                    return sr.ReadToEnd();
                }
            }
            return null;
        }

        private static void WriteStoreFile(string applicationId, string ext, string content)
        {
            var filePath = GetStoreFilename(applicationId, ext);
            using (var sw = new StreamWriter(filePath, false))
            {
                sw.Write(content);
            }
        }

        private static string GetStoreFilename(string applicationId, string ext)
        {
            // Because the folder is created here, even a read creates the store directory;
            // CreateDirectory does nothing when it already exists.
            Directory.CreateDirectory(CompanyStore);
            return Path.Combine(CompanyStore, applicationId + "." + ext);
        }

        private static string CompanyStore
        {
            // Common application data is shared by all accounts on the machine, so every user sees
            // the same store.
            get { return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), CompanyName); }
        }

        #endregion store

        public static string Encrypt(string plaintext)
        {
            // Null or empty input returns null instead of ciphertext.
            if (String.IsNullOrEmpty(plaintext))
                return null;

            RijndaelManaged rijCrypto = null;
            MemoryStream mem = null;
            CryptoStream cs = null;
            StreamWriter swriter = null;

            try
            {
                rijCrypto = new RijndaelManaged
                    {
                        IV = Convert.FromBase64String(Resource.IV1),
                        Key = Convert.FromBase64String(Resource.IV)
                    };
                var encryptor = rijCrypto.CreateEncryptor(rijCrypto.Key, rijCrypto.IV);
                mem = new MemoryStream();
                cs = new CryptoStream(mem, encryptor, CryptoStreamMode.Write);
                swriter = new StreamWriter(cs);
                swriter.Write(plaintext);
            }
            finally
            {
                // Closing the writer flushes it into the CryptoStream, whose close writes the
                // final padded block; only then is the buffer complete. Exceptions are not caught
                // here and reach the caller.
                if (swriter != null)
                    swriter.Close();
                if (cs != null)
                    cs.Close();
                if (mem != null)
                    mem.Close();
                if (rijCrypto != null)
                    rijCrypto.Clear();
            }

            // MemoryStream.ToArray still works after the stream has been closed and returns
            // everything written to it.
            return Convert.ToBase64String(mem.ToArray());
        }

        #endregion implementation
    }
}
