/*
 * Makes sure the .NET 2.0 machine.config holds a
 * configuration/mscorlib/cryptographySettings/oidMap branch with an oidEntry for each of six fixed
 * OIDs, then writes the file back in place. ModifyCryptoOidMap walks down the branch with
 * GetOrCreateNode, which creates any missing level, and hands oidMap to AddOidEntryIfNotPresent,
 * so a second run adds nothing. Any failure, such as missing write access to the framework folder,
 * is logged and not thrown.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml;
using log4net;

namespace Galmevex.Licensing
{
    public static class ConfigurationModifier
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ConfigurationModifier));

        public static void ModifyCryptoOidMap()
        {
            var xmlDoc = new XmlDocument();
            try
            {
                // The parent of the system folder is the Windows folder, so the ".." step reaches
                // the framework CONFIG folder; Path.Combine keeps the ".." and the file APIs
                // resolve it.
                var machineConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"..\Microsoft.NET\Framework\v2.0.50727\CONFIG\machine.config");
                // Keeps the file's existing indentation and line breaks when the document is saved
                // back.
                xmlDoc.PreserveWhitespace = true;
                xmlDoc.Load(machineConfigPath);

                var configNode = xmlDoc.GetElementsByTagName("configuration")[0] as XmlElement;
                if (configNode != null)
                {
                    var mscorlibNode = GetOrCreateNode(configNode, "mscorlib");
                    var cryptographySettingsNode = GetOrCreateNode(mscorlibNode, "cryptographySettings");
                    var oidMapNode = GetOrCreateNode(cryptographySettingsNode, "oidMap");
                    if (oidMapNode != null && oidMapNode.OwnerDocument != null)
                    {
                        AddOidEntryIfNotPresent(oidMapNode, "1.2.840.113549.2.5");
                        AddOidEntryIfNotPresent(oidMapNode, "1.3.36.3.2.1");
                        AddOidEntryIfNotPresent(oidMapNode, "1.3.14.3.2.26");
                        AddOidEntryIfNotPresent(oidMapNode, "2.16.840.1.101.3.4.2.1");
                        AddOidEntryIfNotPresent(oidMapNode, "2.16.840.1.101.3.4.2.2");
                        AddOidEntryIfNotPresent(oidMapNode, "2.16.840.1.101.3.4.2.3");
                    }

                    // The file is saved even when every entry was already present.
                    xmlDoc.Save(machineConfigPath);
                }
                else
                {
                    Logger.Error("Could not aid crypto oid map setting to machine.config file");
                }
            }
            catch (Exception ex)
            {
                Logger.Error("Exception while loading machine.config file", ex);
            }
        }

        private static void AddOidEntryIfNotPresent(XmlNode node, string oid)
        {
            // Only direct children named oidEntry are checked, and an entry counts as present when
            // its OID attribute matches exactly.
            var hasOid = node.ChildNodes.Cast<XmlNode>()
              .Where(oidEntry => oidEntry.Name == "oidEntry")
              .Select(oidEntry => oidEntry.Attributes["OID"])
              .Any(attribute => attribute != null && attribute.Value == oid);

            if (hasOid)
                return;

            var doc = node.OwnerDocument;
            if (doc != null)
            {
                var newNode = doc.CreateElement("oidEntry");
                AddAttribute(newNode, "OID", oid);
                AddAttribute(newNode, "name", oid);
                node.AppendChild(newNode);
            }
            Logger.InfoFormat("Oid entry {0} added", oid);
        }

        private static XmlNode GetOrCreateNode(XmlNode rootNode, string nodeName)
        {
            var configDoc = rootNode.OwnerDocument;
            // Searches the whole document by tag name but keeps only a match whose parent is
            // rootNode, so a same-named element elsewhere is not reused; otherwise a new empty
            // element is appended.
            var allNodes = configDoc.GetElementsByTagName(nodeName);
            var resultNode = allNodes.Cast<XmlNode>().FirstOrDefault(xmlNode => xmlNode.ParentNode == rootNode);

            if (resultNode == null)
            {
                resultNode = configDoc.CreateElement(nodeName);
                rootNode.AppendChild(resultNode);
            }
            return resultNode;
        }

        private static void AddAttribute(XmlNode node, string attributeName, string attributeValue)
        {
            var doc = node.OwnerDocument;
            var attr = doc.CreateAttribute(attributeName);
            attr.Value = attributeValue;
            // SetNamedItem replaces an attribute of the same name instead of adding a second one.
            node.Attributes.SetNamedItem(attr);
        }
    }
}
