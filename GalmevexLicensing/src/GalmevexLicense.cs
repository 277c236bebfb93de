/*
 * Represents a license whose data comes from an XML document signed with RSA, and answers whether
 * it is valid, who holds it and when it expires. The string constructor parses the key, and
 * ReadLicense asks VerifyXml to check for exactly one signature, verify it against the public key
 * from the resources, and have IsLicenseSigned confirm the License element is covered; only then
 * are the fields read. Verification and field errors leave the license invalid instead of
 * throwing, but malformed XML makes LoadXml throw out of the constructor. HasSameLicensee,
 * IsExpired and ExpiryDate work on the fields filled this way.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Xml;

using log4net;

namespace Galmevex.Licensing
{
    public class GalmevexLicense : License
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(GalmevexLicense));

        private readonly string _licenseKey;
        /// <summary>
        /// Set only by ReadLicense or the usage-mode constructor; it stays false after the
        /// parameterless constructor.
        /// </summary>
        private bool _isValid;

        /// <summary>Internal! for invalid license!</summary>
        internal GalmevexLicense()
        {
        }

        /// <summary>
        /// A null or empty key skips parsing, leaving an empty document in which VerifyXml finds no
        /// Signature, so the license ends up invalid.
        /// </summary>
        protected internal GalmevexLicense(string licenseKey)
        {
            _licenseKey = licenseKey;

            var xmlDoc = new XmlDocument { PreserveWhitespace = true };

            if (!String.IsNullOrEmpty(_licenseKey))
                xmlDoc.LoadXml(_licenseKey);

            ReadLicense(xmlDoc);
        }

        /// <summary>Internal! for debugging license uses!</summary>
        /// <param name="usageMode"></param>
        public GalmevexLicense(LicenseUsageMode usageMode)
        {
            UsageMode = usageMode;
            // Only Runtime mode counts as valid here, and the license fields stay unset.
            _isValid = UsageMode == LicenseUsageMode.Runtime;
        }

        public override void Dispose()
        {
        }

        public override String LicenseKey
        {
            get { return _licenseKey; }
        }

        private void ReadLicense(XmlDocument xmlDoc)
        {
            try
            {
                // Fields are read only after verification succeeds; a missing child element or an
                // unparsable date or count throws and the catch below marks the license invalid.
                _isValid = VerifyXml(xmlDoc);
                if (_isValid)
                {
                    var licenseElement = xmlDoc.GetElementsByTagName("License")[0] as XmlElement;
                    if (licenseElement != null)
                    {
                        ProductId = licenseElement.GetElementsByTagName("ProductId")[0].InnerText;
                        RegisteredName = licenseElement.GetElementsByTagName("RegisteredName")[0].InnerText;
                        RegisteredCompany = licenseElement.GetElementsByTagName("RegisteredCompany")[0].InnerText;
                        SerialNumber = licenseElement.GetElementsByTagName("SerialNumber")[0].InnerText;
                        // Invariant culture makes the date and count parse the same whatever the
                        // machine's regional settings.
                        PurchaseDate = DateTime.Parse(licenseElement.GetElementsByTagName("PurchaseDate")[0].InnerText, CultureInfo.InvariantCulture);
                        LicenseCount = Int32.Parse(licenseElement.GetElementsByTagName("LicenseCount")[0].InnerText, CultureInfo.InvariantCulture);
                        Logger.InfoFormat("License read: ProductId={0}; RegisteredName={1}; RegisteredCompany={2}; SerialNumber={3}; PurchaseDate={4}; LicenseCount={5}",
                            ProductId, RegisteredName, RegisteredCompany, SerialNumber, PurchaseDate, LicenseCount);
                    }
                    else
                    {
                        Logger.Error("Cold not read license");
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Info("Exception while reading license string", ex);
                _isValid = false;
            }
        }

        private static bool VerifyXml(XmlDocument doc)
        {
            if (doc == null)
                throw new ArgumentNullException("doc");

            try
            {
                // Create a new RSA key and import the key from the resources.
                var key = (RSACryptoServiceProvider)RSA.Create();

                // Only the public key is loaded, which can check signatures but not create them.
                key.FromXmlString(Resource.PublicKey);

                var signedXml = new SignedXml(doc);
                XmlNodeList nodeList = doc.GetElementsByTagName("Signature");

                if (nodeList.Count <= 0)
                {
                    Logger.Warn("Verification failed: No Signature was found in the document.");
                    return false;
                }
                // Exactly one Signature element is accepted; none or several fail verification.
                if (nodeList.Count >= 2)
                {
                    Logger.Warn("Verification failed: More that one signature was found for the document.");
                    return false;
                }


                // Load the first <signature> node.
                signedXml.LoadXml((XmlElement)nodeList[0]);

                // Check the signature and return the result.
                bool result = signedXml.CheckSignature(key);
                if (!result)
                {
                    Logger.Warn("Verification failed: Signature was wrong.");
                    return false;
                }
                // A correct signature may still cover some other part of the document, so
                // IsLicenseSigned confirms that the License data is what it signs.
                if (!IsLicenseSigned(doc, signedXml, (XmlElement)nodeList[0]))
                {
                    Logger.Warn("Verification failed: License data is not covered by the signature.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while decrypting license file", ex);
            }
            return false;
        }

        /// <summary>
        /// Returns true only when the document has exactly one License element, that element is not
        /// inside the signature, and some reference covers it: either an empty URI, which signs the
        /// whole document, or a "#id" URI whose element is the License element or one of its
        /// ancestors. References with other URI forms or unresolved ids are skipped.
        /// </summary>
        private static bool IsLicenseSigned(XmlDocument doc, SignedXml signedXml, XmlElement signatureElement)
        {
            var licenseElements = doc.GetElementsByTagName("License");
            if (licenseElements.Count != 1)
                return false;
            var licenseElement = licenseElements[0] as XmlElement;
            if (licenseElement == null)
                return false;

            // Walks up from the License element; meeting the signature among its ancestors means
            // the data sits inside the signature and is rejected.
            for (XmlNode node = licenseElement; node != null; node = node.ParentNode)
            {
                if (node == signatureElement)
                    return false;
            }

            foreach (Reference reference in signedXml.SignedInfo.References)
            {
                var uri = reference.Uri;
                if (String.IsNullOrEmpty(uri))
                    return true;    // reference covers the whole document
                if (uri[0] != '#')
                    continue;
                var signedElement = signedXml.GetIdElement(doc, uri.Substring(1));
                if (signedElement == null)
                    continue;
                for (XmlNode node = licenseElement; node != null; node = node.ParentNode)
                {
                    if (node == signedElement)
                        return true;
                }
            }
            return false;
        }

        public string ProductId { get; internal set; }
        public string RegisteredName { get; private set; }
        public string RegisteredCompany { get; private set; }
        public string SerialNumber { get; private set; }
        public DateTime PurchaseDate { get; private set; }
        public Int32 LicenseCount { get; internal set; }
        public LicenseUsageMode UsageMode { get; set; }

        public virtual bool IsValid
        {
            get { return _isValid; }
        }

        public bool HasSameLicensee(GalmevexLicense originalLicense)
        {
            const string trimChars = " .-,_;:/&";      // allow different characters between CompanyName and RegisteredNAme 
            // Trim strips the listed characters only at both ends after lowering case, so " Acme,
            // " becomes "acme" while characters inside a name are kept.
            var originalCompany = originalLicense.RegisteredCompany.ToLowerInvariant().Trim(trimChars.ToCharArray());
            var originalName = originalLicense.RegisteredName.ToLowerInvariant().Trim(trimChars.ToCharArray());
            var company = RegisteredCompany.ToLowerInvariant().Trim(trimChars.ToCharArray());
            var name = RegisteredName.ToLowerInvariant().Trim(trimChars.ToCharArray());

            // names may be empty and if license generator chooses to provide the same name in both fields (company and name) it still should be swapped 
            if (originalCompany != String.Empty || company != String.Empty)
            {
                // Each field is also compared with the other one so swapped entries still match.
                // Example: original company "Acme." and name "Smith", this license with company ""
                // and name "acme": both company tests fail, but name "acme" equals original
                // company "acme", so true.
                return company == originalCompany || company == originalName || name == originalCompany;
            }
            return name == originalName;
        }

        public bool IsExpired(DateTime releaseDate)
        {
            // An invalid license always counts as expired; a valid one expires when the release
            // date falls after its expiry date.
            return !IsValid || ExpiryDate < releaseDate;
        }

        public DateTime ExpiryDate
        {
            // 366 days after the purchase date, one day more than a common year.
            get { return PurchaseDate.AddDays(366); }
        }
    }

    /// <summary>
    /// Always reports invalid whatever fields it holds; LicenseManager returns it when no license
    /// could be loaded.
    /// </summary>
    public class InvalidGalmevexLicense : GalmevexLicense
    {
        public override bool IsValid
        {
            get { return false; }
        }
    }
}
