/*
 * Reads manifest XML through an XmlReader in two passes of the same shape: each loop visits every
 * element, maps its name to a ManifestPropertyType with GetType, and acts on the types it knows.
 * ParseControllerManifest writes controller-level values into the shared Common.ControllerManifest
 * and Common.SystemName/SystemPath, whereas Parse turns elements into ManifestProperty entries
 * appended to a caller's list. Parse copies Common.SystemPath into the System entry, so
 * ParseControllerManifest has to run first for that path to be filled. Licenses and
 * AdditionalFiles elements are read through a subtree reader by ReadFilesAttributes, which
 * collects the path of each File child.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using DRAVEVIO.Robotics.Dcl;

namespace DRAVEVIO.Robotics.BootServer
{
    internal class Manifest
    {

        #region Read
        /// <summary>
        /// Collects the path attribute of every File element the reader yields until it is
        /// exhausted; given a subtree reader, that means only elements inside the current parent,
        /// whose own start tag is seen first and skipped because its name differs.
        /// </summary>
        internal static void ReadFilesAttributes(XmlReader xReader,
                                              List<string> list)
        {
            while (xReader.Read())
            {
                if (xReader.NodeType == XmlNodeType.Element)
                {
                    string name = xReader.Name;
                    string rValue;
                    switch (name)
                    {
                        // Unlike GetType this match is case-sensitive, so a file or FILE element
                        // is ignored; File elements without attributes are skipped too.
                        case "File":
                            if (xReader.HasAttributes)
                            {
                                rValue = XmlAttributeReader.ReadAttributeValue(xReader,
                                                                            "path");
                                // With a null list the elements are still consumed, only nothing
                                // is stored.
                                if (list != null)
                                {
                                    list.Add(rValue);
                                }
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }
        #endregion
        #region Manifest reading

        /// <summary>
        /// Fills the shared Common.ControllerManifest from the whole document; elements whose type
        /// is None, Product, AdditionalFiles or BootServerUpgrade fall to the default branch and
        /// are passed over.
        /// </summary>
        internal static void ParseControllerManifest(XmlReader reader)
        {
            ManifestPropertyType result;
            while (reader.Read())
            {
                if (reader.NodeType == XmlNodeType.Element)
                {
                    // Grab the type
                    result = GetType(reader.Name);
                    switch (result)
                    {
                        case ManifestPropertyType.Controller:
                            if (reader.HasAttributes)
                            {
                                Common.ControllerManifest.ControllerId = XmlAttributeReader.ReadAttributeValue(reader, "serialNumber");
                                Common.ControllerManifest.ControllerName = XmlAttributeReader.ReadAttributeValue(reader, "name"); // Display name
                            }
                            
                            break;
                        case ManifestPropertyType.System:
                            if (reader.HasAttributes)
                            {
                                // Chained assignment stores the same name in both the manifest and
                                // Common.SystemName; the next line does the same for the path.
                                Common.ControllerManifest.SystemName = Common.SystemName = XmlAttributeReader.ReadAttributeValue(reader, "name");
                                Common.ControllerManifest.SystemPath = Common.SystemPath = XmlAttributeReader.ReadAttributeValue(reader, "path");
                            }   
                            break;
                        case ManifestPropertyType.Licenses:
                            // read sub tree and store it in the volume licenses
                            using (XmlReader vLReader = reader.ReadSubtree())
                            {
                                // VolumeLicenses is appended to and never cleared here, so parsing
                                // a second document adds its license paths after the first ones.
                                ReadFilesAttributes(vLReader, Common.ControllerManifest.VolumeLicenses);
                            }
                            break;
                        case ManifestPropertyType.UAS:
                            if (reader.HasAttributes)
                            {
                                Common.ControllerManifest.UASSettingsPath = XmlAttributeReader.ReadAttributeValue(reader, "path");
                            }
                            break;
                        case ManifestPropertyType.Backup:
                            if (reader.HasAttributes)
                            {
                                Common.ControllerManifest.BackupPath = XmlAttributeReader.ReadAttributeValue(reader, "path");
                            }
                            break;
                        default:
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when the loop reads to the end without an exception; the list must not
        /// be null, and entries are appended to whatever it already holds.
        /// </summary>
        internal static bool Parse(XmlReader xReader,
                                   List<ManifestProperty> list)
        {

            bool parseSucceded = false;
            try
            {
                NetTrace.Write("- Parsing manifest .... [{0}]\n",
                               Environment.TickCount);

                while (xReader.Read())
                {
                    if (xReader.NodeType == XmlNodeType.Element)
                    {
                        // A fresh property is made per element, but it is added only for the
                        // handled types, so unknown elements leave no entry.
                        ManifestProperty property = new ManifestProperty();
                        ManifestPropertyType result = GetType(xReader.Name);
                        switch (result)
                        {
                            // Only take the file attribute parent node
                            // System version
                            case ManifestPropertyType.System:
                                property.Type = result;
                                if (xReader.HasAttributes)
                                {
                                   
                                    property.Name = XmlAttributeReader.ReadAttributeValue(xReader, "name");
                                    // The System entry's Version holds the templateGuid attribute,
                                    // not a version number.
                                    property.Version = XmlAttributeReader.ReadAttributeValue(xReader, "templateGuid");
                                    // Path comes from Common.SystemPath, set by
                                    // ParseControllerManifest, not from this element; System and
                                    // Product entries are added even without attributes, leaving
                                    // their fields null.
                                    property.Path = Common.SystemPath;
                                }
                                list.Add(property);
                                break;
                            // Software Product Version
                            case ManifestPropertyType.Product:
                                property.Type = result;
                                if (xReader.HasAttributes)
                                {
                                    property.Name = XmlAttributeReader.ReadAttributeValue(xReader, "name");
                                    // Attribute names are looked up exactly as written, so Product
                                    // reads a capitalised Version while System reads name and
                                    // templateGuid.
                                    property.Version = XmlAttributeReader.ReadAttributeValue(xReader, "Version");
                                    property.Path = XmlAttributeReader.ReadAttributeValue(xReader, "path");
                                }
                                list.Add(property);
                                break;
                            // Go deeper to look for licenses
                            case ManifestPropertyType.Licenses:
                                property.Type = result;
                                property.Files = new List<string>();
                                // Disposing the subtree reader leaves xReader on the element's end
                                // tag, so the outer loop resumes after the nested File elements
                                // instead of visiting them again.
                                using (XmlReader vLReader = xReader.ReadSubtree())
                                {
                                    ReadFilesAttributes(vLReader, // reader
                                                        property.Files); // list
                                    list.Add(property);
                                }
                                break;
                            // Additional Files that needs to be copied to the system
                            case ManifestPropertyType.AdditionalFiles:
                                property.Type = result;
                                property.Files = new List<string>();
                                using (XmlReader vLReader = xReader.ReadSubtree())
                                {
                                    ReadFilesAttributes(vLReader, // reader
                                                        property.Files); // list
                                    list.Add(property);
                                }
                                break;
                            case ManifestPropertyType.Backup:
                                property.Type = result;
                                if (xReader.HasAttributes)
                                {
                                    property.Path = XmlAttributeReader.ReadAttributeValue(xReader, "path");
                                    // A Backup element without attributes produces no entry,
                                    // unlike System and Product.
                                    list.Add(property);
                                }
                                break;
                            default:
                                break;
                        }
                    }
                }
                parseSucceded = true;
            }
            catch (Exception ex)
            {
                // Any exception, such as an XmlException for malformed input, is logged and makes
                // the method return false; entries added before the failure stay in the list.
                ExceptionHelp.HandleException("Manifest,cs", "ParseManifest", ex);
            }
            finally
            {
                // Runs on success and failure alike, so the two traced tick counts bracket the
                // parse time in milliseconds.
                NetTrace.Write("- Parsing manifest done [{0}]\n",
                               Environment.TickCount);
            }
            return parseSucceded;
        }
        #endregion


        #region Manifest Tags
        /// <summary>
        /// Gets the manifest property.
        /// </summary>
        /// <param name="value">The value of the xml node.</param>
        /// <returns></returns>
        public static ManifestPropertyType GetType(string value)
        {
            ManifestPropertyType type = ManifestPropertyType.None;
            try
            {
                // Matching is case-insensitive via ToLower: for example "AdditionalFiles" becomes
                // "additionalfiles" and maps to AdditionalFiles, while an unlisted name stays
                // None. A null value throws from ToLower and the exception leaves the method.
                switch (value.ToLower())
                {
                    case "additionalfiles":
                        type = ManifestPropertyType.AdditionalFiles;
                        break;
                    case "backup":
                        type = ManifestPropertyType.Backup;
                        break;
                    case "bootserverupgrade":
                        // BootServerUpgrade is recognised here but neither parser in this class
                        // has a branch for it.
                        type = ManifestPropertyType.BootServerUpgrade;
                        break;
                    case "licenses":
                        type = ManifestPropertyType.Licenses;
                        break;
                    case "product":
                        type = ManifestPropertyType.Product;
                        break;
                    case "system":
                        type = ManifestPropertyType.System;
                        break;
                    case "uassettings":
                        type = ManifestPropertyType.UAS;
                        break;
                    case "controller":
                        type = ManifestPropertyType.Controller;
                        break;
                    default:
                        break;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            return type;
        }
        #endregion
    }
}
