using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;

using torneTec.Common.ManagedAbstractionLayer.EventLogSubstitute;

namespace torneTec.Common.ManagedAbstractionLayer.RegistryEmulator
{
    /// <summary>
    /// Keys are stored as XML elements and values as attributes under the root element. Every
    /// change saves the whole document to path straight away, so a change stays on disk even if a
    /// later step fails.
    /// </summary>
    public sealed class RegistryEmulator
    {
        /// <summary>
        /// OpenHKey and OpenSubKey throw KeyNotFoundException for a RegistryHKey missing from this
        /// map.
        /// </summary>
        private static Dictionary<RegistryHKey, String> hKeys = new Dictionary<RegistryHKey, String>()
        {
            {RegistryHKey.LocalMachine, "HKEY_LOCAL_MACHINE"},
            {RegistryHKey.ClassesRoot, "HKEY_CLASSES_ROOT"},
            {RegistryHKey.CurrentUser, "HKEY_CURRENT_USER"},
            {RegistryHKey.Users, "HKEY_USERS"},
            {RegistryHKey.CurrentConfig, "HKEY_CURRENT_CONFIG"}
        };

        /// <summary>
        /// Gets the name of the root node.
        /// </summary>
        /// <value>The name of the root node.</value>
        public static string RootNodeName
        {
            get { return "torneTec.RegistryEmulator"; }
        }

        /// <summary>
        /// Gets the name of the log file.
        /// </summary>
        /// <value>The name of the log file.</value>
        public static string LogName
        {
            get { return "wregemul.log"; }
        }

        /// <summary>
        /// Event source for every entry written by log(). It is a different string from LogName.
        /// </summary>
        private const string logName = "wregemul";
        private enum RegVersion
        {
            Unknown,
            Regedit3,
            Regedit4,
            Regedit5
        }

        /// <summary>
        /// REG_DELETE_VALUE marks a "name"=- entry while parsing and is never stored.
        /// </summary>
        private enum RegistryDataFormat
        {
            REG_DELETE_VALUE,
            REG_NONE,
            REG_SZ,                         // UTF16 LE Unicode
            REG_SZ_HEX,                     // Multi String: UTF16 LE Unicode string, zero terminated; last string followed by 2 nulls
            REG_BINARY,                     // Undefined format: often used to store binary data
            REG_DWORD,                      // 32 bit unsigned
            REG_QWORD,                      // 64 bit unsigned
            REG_DWORD_LITTLE_ENDIAN,
            REG_QWORD_LITTLE_ENDIAN,
            REG_DWORD_BIG_ENDIAN,
            REG_EXPAND_SZ,                  // not implemented; expands references to other variables, OS-dependent
            REG_LINK,                       // not supported in portable code
            REG_MULTI_SZ,
            REG_RESOURCE_LIST,              // not supported in portable code
            REG_RESOURCE_REQUIREMENTS_LIST, // not supported in portable code
        }

        /// <summary>
        /// Attribute holding a key's given name when its element name had to change. GetValueNames
        /// skips it.
        /// </summary>
        private const string originalNameSpecifier = "__original__";
        private const string defaultValueSpecifier = "__default__";

        private string path = string.Empty;
        private XDocument document = null;
        /// <summary>
        /// Data prefixes of .reg entries mapped to the formats handled in nextData.
        /// </summary>
        private Dictionary<String, RegistryDataFormat> dataFormats = new Dictionary<string, RegistryDataFormat>()
        {
            {"dword:", RegistryDataFormat.REG_DWORD},
            {"hex:", RegistryDataFormat.REG_BINARY},
            {"hex(0):", RegistryDataFormat.REG_NONE},
            {"hex(1):", RegistryDataFormat.REG_SZ_HEX},
            {"hex(2):", RegistryDataFormat.REG_EXPAND_SZ},
            {"hex(3):", RegistryDataFormat.REG_BINARY},
            {"hex(4):", RegistryDataFormat.REG_DWORD_LITTLE_ENDIAN},
            {"hex(5):", RegistryDataFormat.REG_DWORD_BIG_ENDIAN},
            {"hex(7):", RegistryDataFormat.REG_MULTI_SZ},
            {"hex(8):", RegistryDataFormat.REG_RESOURCE_LIST},
            {"hex(a):", RegistryDataFormat.REG_RESOURCE_REQUIREMENTS_LIST},
            {"hex(b):", RegistryDataFormat.REG_QWORD_LITTLE_ENDIAN}
        };

        /// <summary>
        /// A null or empty path leaves document null, so every later call throws. An existing file
        /// is loaded as it is. A new file starts with four hives; HKEY_USERS is added on first use.
        /// </summary>
        public RegistryEmulator(string path)
        {
            if (!string.IsNullOrEmpty(path))
            {
                this.path = path;
                // GetFullPath resolves a relative path against the current directory. The
                // directory is empty only for a root path.
                string directory = Path.GetDirectoryName(Path.GetFullPath(path));
                if (!string.IsNullOrEmpty(directory))
                {
                    // Check if path to create down exists and create it when not
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    if (!File.Exists(path))
                    {
                        document = new XDocument
                        (
                            new XElement
                            (
                                RootNodeName,
                                new XElement("HKEY_LOCAL_MACHINE", ""),
                                new XElement("HKEY_CLASSES_ROOT", ""),
                                new XElement("HKEY_CURRENT_USER", ""),
                                new XElement("HKEY_CURRENT_CONFIG", "")
                            )
                        );
                        document.Save(path);
                    }
                    else
                    {
                        document = XDocument.Load(path);
                    }
                }
                else
                {
                    // This skeleton stays in memory and is not saved here.
                    document = new XDocument
                    (
                        new XElement
                        (
                            RootNodeName,
                            new XElement("HKEY_LOCAL_MACHINE", ""),
                            new XElement("HKEY_CLASSES_ROOT", ""),
                            new XElement("HKEY_CURRENT_USER", ""),
                            new XElement("HKEY_CURRENT_CONFIG", "")
                        )
                    );
                }
            }
        }

        /// <summary>
        /// Returns the root node of the registry (element).
        /// </summary>
        /// <param name="hkey">RegistryHKey constant determining the HKey element.</param>
        /// <returns>XElement object</returns>
        public XElement OpenHKey(RegistryHKey hkey)
        {
            // A missing hive element is created and the file saved.
            return ensureHKey(RegistryEmulator.hKeys[hkey]);
        }

        /// <summary>
        /// Returns the specified subkey based on the given hkey-node.
        /// </summary>
        /// <param name="hkey">RegistryHKey constant determining the HKey element.</param>
        /// <param name="subKey">Subkey to be obtained.</param>
        /// <returns>XElement object (subkey)</returns>
        public XElement OpenSubKey(RegistryHKey hkey, string subKey)
        {
            // Even a read creates a missing hive element and saves the file.
            XElement hkeyElement = ensureHKey(RegistryEmulator.hKeys[hkey]);
            return OpenSubKey(hkeyElement, subKey);
        }

        /// <summary>
        /// Opens a sub element for a given subkey.
        /// </summary>
        /// <param name="element">XElement containing subkey (element)</param>
        /// <param name="subKey">The subkey.</param>
        /// <returns></returns>
        public XElement OpenSubKey(XElement element, string subKey)
        {
            // The path is translated the same way as on creation, so lookup ignores case. The
            // result is null when any key on the path is missing.
            string xPath = makeXPathCompatible(subKey, false);
            XElement resultElement = element.XPathSelectElement(xPath);

            return resultElement;
        }

        /// <summary>
        /// Creates and returns the specified subkey. If the key doesn't exists, the function creates it.
        /// Missing keys along the given path are created as well.
        /// </summary>
        /// <param name="element">XElement of parent elements.</param>
        /// <param name="subKey">The subkey represented by the desired element.</param>
        /// <returns>XElement object (subkey)</returns>
        public XElement EnsureSubKey(XElement element, string subKey)
        {
            // Each segment is created if missing, with a save after every creation. An empty
            // segment, from a doubled or trailing backslash, gives an empty element name, which
            // XName rejects.
            string[] keyList = subKey.Split('\\');
            XElement result = element;
            foreach (string key in keyList)
            {
                result = ensureSubkey(result, key);
            }
            return result;
        }

        /// <summary>
        /// Removes the specified subkey from the parent element.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="subKey">The subkey.</param>
        /// <exception cref="System.ArgumentException">subKey parameter cannot be a path.</exception>
        public void RemoveSubKey(XElement element, string subKey)
        {
            // Element matches one level only, so a path is rejected up front.
            if (subKey.Contains("\\")) throw new ArgumentException("subKey parameter cannot be a path.");
            removeSubkey(element, subKey);
        }

        /// <summary>
        /// Gets the names of the child keys of the specified key element.
        /// </summary>
        /// <param name="element">The parent key element.</param>
        /// <returns>An array containing the names of all child elements.</returns>
        public string[] GetSubKeyNames(XElement element)
        {
            List<string> names = new List<string>();
            foreach (XElement subKey in element.Elements())
            {
                // Reports the given name when the stored element name differs from it.
                if (subKey.Attribute(originalNameSpecifier) != null)
                    names.Add(subKey.Attribute(originalNameSpecifier).Value);
                else
                    names.Add(subKey.Name.LocalName);
            }
            return names.ToArray();
        }

        /// <summary>
        /// Gets the names of all values stored in the current key.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <returns>An array of strings containing the names of all values stored in the current key.</returns>
        public string[] GetValueNames(XElement element)
        {
            List<string> names = new List<string>();
            foreach (XAttribute attribute in element.Attributes())
            {
                // Reports stored attribute names, that is the XML-safe forms; the default value
                // appears as "__default__".
                if (attribute.Name.LocalName != originalNameSpecifier)
                    names.Add(attribute.Name.LocalName);
            }
            return names.ToArray();
        }

        /// <summary>
        /// Gets the value associated with the specified element and default named value.
        /// </summary>
        /// <param name="element">The key element containing the attribute/value.</param>
        /// <returns>System.String object containing the requested value.</returns>
        public string GetValue(XElement element)
        {
            // "@" is translated to the default-value attribute.
            return GetValue(element, "@");
        }

        /// <summary>
        /// Gets the value associated with the specified element and named value.
        /// </summary>
        /// <param name="element">The key element containing the attribute/value.</param>
        /// <param name="name">Name of the element['s attribute] to be obtained.</param>
        /// <returns>System.String object containing the requested value.</returns>
        public string GetValue(XElement element, string name)
        {
            return GetValue(element, name, RegistryValueKind.String).ToString();
        }

        /// <summary>
        /// Gets the value associated with the specified element, name and value kind.
        /// </summary>
        /// <param name="element">The key element containing the attribute/value.</param>
        /// <param name="name">Name of the element['s attribute] to be obtained.</param>
        /// <param name="valueKind">The value kind.</param>
        /// <returns>System.Object object containing the requested value.</returns>
        public object GetValue(XElement element, string name, RegistryValueKind valueKind)
        {
            // A missing name or attribute yields string.Empty whatever valueKind asks for, so
            // Binary or Dword callers can get a string back.
            object value = string.Empty;
            string xPath = makeXPathCompatible(name, true);

            // A name made only of dropped characters gives an empty name. This check keeps it away
            // from Attribute, which rejects an empty name.
            if ( !string.IsNullOrEmpty(xPath) )
            {
                // Value names match case-sensitively, unlike key names.
                XAttribute attribute = element.Attribute(xPath);

                if ( attribute != null )
                {
                    string valueText = attribute.Value;
                    switch ( valueKind )
                    {
                        case RegistryValueKind.String:
                            value = valueText;
                            break;

                        case RegistryValueKind.Binary:
                            value = new byte[0];
                            if ( !string.IsNullOrEmpty(valueText) )
                            {
                                // An empty attribute gives an empty array.
                                value = hexString2Bytes(valueText);
                            }
                            break;

                        case RegistryValueKind.Dword:
                            uint dwordValue = 0;
                            // Values are stored as decimal text. Text that does not parse, such as
                            // hex, gives 0.
                            uint.TryParse(valueText, out dwordValue);
                            value = dwordValue;
                            break;

                        case RegistryValueKind.MultiString:
                            // Items are joined with '|' on write, so an item containing '|' comes
                            // back as several items.
                            value = attribute.Value.Split('|');
                            break;

                        // Other kinds return string.Empty.
                        default:
                            break;
                    }
                }
            }

            return value;
        }

        /// <summary>
        /// Sets the given string value on the attribute specified by the element and name.
        /// </summary>
        /// <param name="element">XElement object containing the attribute.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value to be set.</param>
        public void SetValue(XElement element, string name, string value)
        {
            SetValue(element, name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Sets the value.
        /// </summary>
        /// <param name="element">The element.</param>
        /// <param name="name">The name.</param>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">Kind of the value.</param>
        /// <exception cref="System.ArgumentException">
        /// Expected format for binary data: null, or byte[]
        /// or
        /// Expected format for DWORD data: uint
        /// or
        /// Expected format for MultiString data: null, string.Empty, string, or string[]
        /// </exception>
        public void SetValue(XElement element, string name, object value, RegistryValueKind valueKind)
        {
            // Formatting errors throw before anything is written.
            string formattedValue = formatValue(value, valueKind);
            setValue(element, name, formattedValue);
        }

        /// <summary>
        /// Deletes the value specified by the given element.
        /// </summary>
        /// <param name="element">XElement of the value to be deleted.</param>
        /// <param name="name">The name of the value.</param>
        public void RemoveValue(XElement element, string name)
        {
            removeValue(element, name);
        }

        /// <summary>
        /// Gets the original name of the provided key element.
        /// </summary>
        /// <param name="key">The key.</param>
        /// <returns>System.String object containing the original name.</returns>
        public string GetOriginalKeyName(XElement key)
        {
            // A null key throws ArgumentException.
            if (key == null) throw new ArgumentException();

            return key.Attribute(originalNameSpecifier) != null ? key.Attribute(originalNameSpecifier).Value : key.Name.LocalName;
        }

        /// <summary>
        /// Applies the windows .reg-file provided by the given filepath to the configuration.
        /// </summary>
        /// <param name="filepath">Absolute path to the .reg-file that is to be imported.</param>
        /// <returns>TRUE on success, FALSE on failure.</returns>
        public bool ApplyRegFile(string filepath)
        {
            // The whole path is lower-cased before opening, so on a case-sensitive file system the
            // file must exist under its lower-case name.
            filepath = filepath.ToLower();

            try
            {
                using (StreamReader stream = new StreamReader(filepath))
                {
                    string content = stream.ReadToEnd();
                    // Comment lines are removed before splitting, so a '[' at the start of a
                    // comment line cannot open a section.
                    content = removeComments(content);
                    // Each section starts after a line break followed by '['. sections[0] holds
                    // the header, and each later section starts with a key path and ends after its
                    // values. Splitting relies on "\r\n" line endings. An empty file gives no
                    // sections and throws at sections[0].
                    string[] sections = content.Split(new String[] {"\r\n[", "\r\n ["}, 9999, StringSplitOptions.RemoveEmptyEntries);
                    RegVersion version = detectRegVersion(sections[0]);

                    if (version == RegVersion.Unknown)
                    {
                        log(EventLogEntryType.Error, "Not a valid .reg file: " + Path.GetFileName(filepath));
                        return false;
                    }
                    if (version == RegVersion.Regedit3 || version == RegVersion.Regedit4)
                    {
                        string header = (version == RegVersion.Regedit3) ? "REGEDIT" : "REGEDIT4";
                        log(EventLogEntryType.Warning, "Legacy .reg file format " + header + " not supported (" + Path.GetFileName(filepath) + ")");
                        return false;
                    }

                    log(EventLogEntryType.Information, "Starting import .reg-file: " + Path.GetFileName(filepath));

                    // Index 0 is the header, already checked by detectRegVersion.
                    for (int i = 1; i < sections.Length; i++)
                    {
                        int closingBracket = sections[i].IndexOf(']');
                        // The post-increment keeps ']' out of keyPath and starts the values just
                        // after it. For example "HKEY_LOCAL_MACHINE\A]..." gives keyPath
                        // "HKEY_LOCAL_MACHINE\A". A section without ']' makes IndexOf return -1
                        // and Substring throw.
                        string keyPath = sections[i].Substring(0, closingBracket++);
                        string values = sections[i].Substring(closingBracket, sections[i].Length - closingBracket).Trim();

                        string[] keys = keyPath.Split('\\');

                        // A section naming only a hive, with no backslash, is skipped together
                        // with its values.
                        if (keys.Length > 1)
                        {
                            // "[-hive\a\b]" removes only the last segment b and its whole subtree.
                            // If a key on the way is missing, the walk stops silently.
                            if (keys[0][0] == '-')
                            {
                                XElement currentKey = getHKey(keys[0].Substring(1));
                                if (currentKey != null)
                                {
                                    for (int k = 1; k < keys.Length && currentKey != null; k++)
                                    {
                                        if (k == keys.Length - 1)
                                        {
                                            removeSubkey(currentKey, keys[k]);
                                        }
                                        else
                                        {
                                            currentKey = getSubkey(currentKey, keys[k]);
                                        }
                                    }
                                }
                            }
                            else
                            {
                                // The hive name is used verbatim, case as written. An unknown hive
                                // name still becomes a new top-level element.
                                XElement currentKey = ensureHKey(keys[0]);
                                for (int k = 1; k < keys.Length; k++)
                                {
                                    currentKey = ensureSubkey(currentKey, keys[k]);
                                }

                                // Values are applied only for non-deleting sections, in file
                                // order.
                                string entry = string.Empty;
                                string data = string.Empty;
                                int pos = 0;
                                RegistryDataFormat format = RegistryDataFormat.REG_NONE;
                                while (nextData(ref values, ref pos, ref entry, ref format, ref data))
                                {
                                    if (format == RegistryDataFormat.REG_DELETE_VALUE)
                                    {
                                        removeValue(currentKey, entry);
                                        log(EventLogEntryType.Information, "Value removed: " + entry);
                                    }
                                    else
                                    {
                                        setValue(currentKey, entry, data);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception x)
            {
                // Any exception aborts the import, including NotImplementedException for
                // unsupported data types, a missing ']' or an empty file. Changes already applied
                // stay saved because each one saved itself.
                log(x);
                return false;
            }

            return true;
        }

        // --- PRIVATE METHODS ---

        /// <summary>
        /// Ensures existance of the hkey element for the given hkey string and creates them when missing.
        /// </summary>
        /// <param name="hkey">Case-senstive string containing the name of the hkey section.</param>
        /// <returns>XElement object.</returns>
        private XElement ensureHKey(string hkey)
        {
            // Hive names are not translated and match case-sensitively. A new hive is saved at
            // once.
            XElement resultKey = document.Root.Element(hkey);
            if (resultKey == null)
            {
                resultKey = new XElement(hkey);
                document.Root.Add(resultKey);
                document.Save(path);
            }
            return resultKey;
        }

        /// <summary>
        /// Creates a subkey for the provided subkey-element and returns the element.
        /// </summary>
        /// <param name="key">XElement containing the subkey's key.</param>
        /// <param name="subkey">Case-sensitive string containing the name of the subkey.</param>
        /// <returns>XElement object.</returns>
        private XElement ensureSubkey(XElement key, string subkey)
        {
            // Key element names are the upper-case XML-safe form, so lookups ignore case. When
            // that form differs from the given name, the given name is kept in __original__; for
            // example "1App" is stored as element "__1APP" with __original__ "1App". The spelling
            // of the first writer wins. Names that reduce to the same form share one element.
            string basic = makeXPathCompatible(subkey, false);
            XElement resultKey = key.Element(basic);
            if (resultKey == null)
            {
                resultKey = new XElement(basic);
                if (basic != subkey)
                    resultKey.Add(new XAttribute(originalNameSpecifier, subkey));

                key.Add(resultKey);
                document.Save(path);
                log(EventLogEntryType.Information, "Key added: " + subkey);
            }
            return resultKey;
        }

        /// <summary>
        /// Gets the requested HKEY element.
        /// </summary>
        /// <param name="hkey">Case-sensitive String containing the HKEY name.</param>
        /// <returns>XElement containing the requested HKEY element. Otherwise null.</returns>
        private XElement getHKey(string hkey)
        {
            XElement resultKey = document.Root.Element(hkey);
            return resultKey;
        }

        /// <summary>
        /// Gets the requested subkey element.
        /// </summary>
        /// <param name="key">The key element containing the subkey element to be found.</param>
        /// <param name="subkey">Case-sensitive String containing the subkey name.</param>
        /// <returns>XElement containing the requested subkey element. Otherwise null.</returns>
        private XElement getSubkey(XElement key, string subkey)
        {
            string basic = makeXPathCompatible(subkey, false);
            // Returns null when the subkey is missing, without creating it.
            XElement resultKey = key.Element(basic);

            return resultKey;
        }

        /// <summary>
        /// Removes the specified subkey element.
        /// </summary>
        /// <param name="key">The XElement object containing the direct parent key.</param>
        /// <param name="subkey">Case-sensitive String representing the object to be removed.</param>
        private void removeSubkey(XElement key, string subkey)
        {
            // Removes the whole subtree. A missing subkey does nothing and is not logged.
            string basic = makeXPathCompatible(subkey, false);
            XElement subkeyElement = key.Element(basic);

            if (subkeyElement != null)
            {
                subkeyElement.Remove();
                document.Save(path);
                log(EventLogEntryType.Information, "Key removed: " + subkey);
            }
        }

        /// <summary>
        /// Sets the named value on the provided key element, adding it when missing.
        /// </summary>
        /// <param name="key">XElement containing the subkey's key.</param>
        /// <param name="name">Case-sensitive string containing the name of the attribute.</param>
        /// <param name="value">Value to be set on containing element.</param>
        private void setValue(XElement key, string name, string value)
        {
            // Value names go through the same case-keeping XML-safe translation, but the name as
            // given is not stored. For example "my value" is saved as attribute "myvalue", and
            // GetValueNames reports that form.
            string basic = makeXPathCompatible(name, true);
            string logMessage = string.Empty;

            if (key.Attribute(basic) != null)
            {
                string oldValue = key.Attribute(basic).Value;
                // An unchanged value is neither saved nor logged.
                if (value != oldValue)
                {
                    key.Attribute(basic).SetValue(value);
                    logMessage = "Value changed: " + name + ", old: " + valueForLog(oldValue) + ", new: " + valueForLog(value);
                }
            }
            else
            {
                key.Add(new XAttribute(basic, value));
                logMessage = "Value added: " + name + ", value: " + valueForLog(value);
            }

            // The file is saved only when something was added or changed.
            if (!string.IsNullOrEmpty(logMessage))
            {
                document.Save(path);
                log(EventLogEntryType.Information, logMessage);
            }
        }

        /// <summary>
        /// Formats the value.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="valueKind">Kind of the value.</param>
        /// <returns></returns>
        /// <exception cref="System.ArgumentException">
        /// Expected format for binary data: null, or byte[]
        /// or
        /// Expected format for DWORD data: uint
        /// or
        /// Expected format for MultiString data: null, string.Empty, string, or string[]
        /// </exception>
        private string formatValue(object value, RegistryValueKind valueKind)
        {
            string result = string.Empty;

            switch (valueKind)
            {
                // A null value throws NullReferenceException here.
                case RegistryValueKind.String:
                    result = value.ToString();
                    break;

                case RegistryValueKind.Binary:
                    // A null byte array is stored as an empty string.
                    if (value != null)
                    {
                        if (!(value is byte[])) throw new ArgumentException("Expected format for binary data: null, or byte[]");
                        result = formatBinary(value as byte[]);
                    }
                    break;

                case RegistryValueKind.Dword:
                    // Only a boxed uint is accepted; an int throws even when it is non-negative.
                    // The value is stored as decimal text.
                    if (!(value is uint)) throw new ArgumentException("Expected format for DWORD data: uint");
                    uint dVal = Convert.ToUInt32(value);
                    result = dVal.ToString();
                    break;

                case RegistryValueKind.MultiString:
                    if (value != null)
                    {
                        if (value is string)
                        {
                            result = value.ToString();
                        }
                        else
                        {
                            if (!(value is string[])) throw new ArgumentException("Expected format for MultiString data: null, string.Empty, string, or string[]");
                            result = string.Join("|", value as string[]);
                        }
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Removes the value specified by the given element.
        /// </summary>
        /// <param name="key">XElement containing the value to be removed.</param>
        /// <param name="name">The name of the value.</param>
        private void removeValue(XElement key, string name)
        {
            // A missing value does nothing and is neither saved nor logged.
            string basic = makeXPathCompatible(name, true);
            if (key.Attribute(basic) != null)
            {
                key.Attribute(basic).Remove();
                document.Save(path);
                log(EventLogEntryType.Information, "Value removed: " + name);
            }
        }

        /// <summary>
        /// Reads the next key/data set from the given contents.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <param name="pos">The current position within the given content.</param>
        /// <param name="entry">Name of the entry.</param>
        /// <param name="format">The format.</param>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        private bool nextData(ref string content, ref int pos, ref string entry, ref RegistryDataFormat format, ref string data)
        {
            // Scans from pos for the next entry starting with '"' or '@'. On success it sets
            // entry, format and data, leaves pos at the start of the next entry and returns true.
            // It returns false once the content is used up. The content itself is not changed.
            bool result = false;
            if (!string.IsNullOrEmpty(content))
            {
                while (pos < content.Length)
                {
                    bool isDefault = (content[pos] == '@');
                    if (content[pos] == '"' || isDefault)
                    {
                        // A quoted name ends at the first "\"=". For '@' an '=' must follow at
                        // once; otherwise index stays 0 and the character is skipped.
                        int index = (!isDefault) ? content.IndexOf("\"=", ++pos) : ((content[pos + 1] == '=') ? pos + 1 : 0);
                        if (index > 0)
                        {
                            result = true;
                            entry = (!isDefault) ? content.Substring(pos, index - pos) : defaultValueSpecifier;

                            // An entry's data runs to the next line starting with '"' or '@'. Hex
                            // continuation lines, which start with spaces, therefore stay in data.
                            int firstIndex = content.IndexOf("\r\n\"", index);
                            int secondIndex = content.IndexOf("\r\n@", index);
                            int dataEndPos = (firstIndex < 0) ? secondIndex : ((secondIndex < 0) ? firstIndex : Math.Min(firstIndex, secondIndex));
                            // Steps past '=' for '@', or past '"=' for a quoted name, to the first
                            // data character.
                            index += (isDefault) ? 1: 2;

                            if (dataEndPos > -1)
                            {
                                data = content.Substring(index, dataEndPos - index);
                                // Skips the "\r\n" so pos sits on the '"' or '@' of the next
                                // entry.
                                pos = dataEndPos + 2;
                            }
                            else
                            {
                                data = content.Substring(index);
                                pos = index + data.Length;
                            }

                            data = data.Trim();

                            // "name"=- marks a value for deletion. Empty data throws here.
                            if (data[0] == '-')
                            {
                                format = RegistryDataFormat.REG_DELETE_VALUE;
                                break;
                            }

                            // Data without one of the known prefixes is a quoted string. No prefix
                            // is a prefix of another, so the order in which they are tried does
                            // not matter.
                            format = RegistryDataFormat.REG_SZ;
                            foreach (KeyValuePair<string, RegistryDataFormat> pair in dataFormats)
                            {
                                if (data.Length >= pair.Key.Length && data.Substring(0, pair.Key.Length) == pair.Key)
                                {
                                    format = pair.Value;
                                    data = data.Substring(pair.Key.Length);
                                    break;
                                }
                            }

                            switch (format)
                            {
                                case RegistryDataFormat.REG_SZ:
                                    data = formatSz(data);
                                    break;

                                case RegistryDataFormat.REG_DWORD:
                                    data = formatDword(data);
                                    break;

                                case RegistryDataFormat.REG_NONE:
                                    data = formatBinary(data);
                                    break;

                                // hex(1) data goes through the multi-string decoding; a single
                                // string comes out as its text without the terminator.
                                case RegistryDataFormat.REG_SZ_HEX:     // MULTI_SZ
                                    data = formatMultiSz(data);
                                    break;

                                case RegistryDataFormat.REG_EXPAND_SZ:
                                    throw new NotImplementedException("Registry data type REG_EXPAND_SZ cannot be supported in portable code. Path expansion rules are OS-dependent. Please use REG_SZ instead.");

                                case RegistryDataFormat.REG_BINARY:
                                    data = formatBinary(data);
                                    break;

                                case RegistryDataFormat.REG_DWORD_LITTLE_ENDIAN:
                                    throw new NotImplementedException();

                                case RegistryDataFormat.REG_DWORD_BIG_ENDIAN:
                                    throw new NotImplementedException();

                                case RegistryDataFormat.REG_MULTI_SZ:   // REG_MULTI_SZ
                                    data = formatMultiSz(data);
                                    break;

                                case RegistryDataFormat.REG_RESOURCE_LIST:
                                    throw new NotImplementedException("Registry data type REG_RESOURCE_LIST is not supported in portable code.");

                                case RegistryDataFormat.REG_RESOURCE_REQUIREMENTS_LIST:
                                    throw new NotImplementedException("Registry data type REG_RESOURCE_REQUIREMENTS_LIST is not supported in portable code.");

                                case RegistryDataFormat.REG_QWORD_LITTLE_ENDIAN:
                                    throw new NotImplementedException();

                            } // switch
                            // An entry was consumed and pos already points past it, so pos must
                            // not also be incremented.
                            break;
                        } // valid index
                    } // on entry start

                    // Not at an entry start, so advance one character.
                    pos++;
                } // while
            } // if not empty
            return result;
        }


        /// <summary>
        /// Formats the dword.
        /// </summary>
        /// <param name="raw">The raw.</param>
        /// <returns></returns>
        private string formatDword(string raw)
        {
            // A hex DWORD becomes decimal text, for example "0000001a" gives "26". More than 32
            // bits throws OverflowException.
            return Convert.ToUInt32(raw, 16).ToString();
        }

        /// <summary>
        /// Formats an SZ value.
        /// </summary>
        /// <param name="raw">The raw.</param>
        /// <returns>String containing information of an .reg-SZ formated value.</returns>
        /// <exception cref="System.FormatException">
        /// Invalid .reg-File.
        /// or
        /// Invalid .reg-File.
        /// </exception>
        private string formatSz(string raw)
        {
            // The data must be wrapped in quotes; a missing quote throws FormatException.
            string result = raw.Trim();

            if (result[0] != '"') throw new FormatException("Invalid .reg-File.");
            if (result[result.Length - 1] != '"') throw new FormatException("Invalid .reg-File.");

            // chop (remove) chars at start and end of data
            result = result.Substring(1);
            result = result.Substring(0, result.Length - 1);

            // Unescapes "\\" to "\" and "\"" to '"'. For example "C:\\dir" becomes C:\dir.
            return result.Replace("\\\\", "\\").Replace("\\\"", "\"");
        }

        /// <summary>
        /// Formats the multi sz.
        /// </summary>
        /// <param name="raw">The raw.</param>
        /// <returns>System.String object containing the formatted data. Items are seperated by '|' symbol.</returns>
        private string formatMultiSz(string raw)
        {
            // Example: "41,00,00,00,42,00,00,00,00,00" decodes to "A\0B\0\0" and ends up as "A|B".
            // Empty items in the middle are kept as "||".
            string result = formatBinary(raw);
            result = result.Replace(",", string.Empty);
            result = hexToString(result);

            // '\0' is not whitespace, so the Trim in hexToString leaves the terminators in place
            // for this step.
            result = result.Replace("\0", "|");
            result = result.TrimEnd('|');

            return result;
        }

        /// <summary>
        /// Formats the binary.
        /// </summary>
        /// <param name="raw">The raw.</param>
        /// <returns>System.String containing the formatted data.</returns>
        private string formatBinary(string raw)
        {
            // Only a backslash, CRLF and exactly two spaces count as a line continuation. For
            // example "0a,ff,\<CRLF>  01" becomes "0aff01".
            string result = raw.Replace("\\\r\n  ", string.Empty).Replace(",", string.Empty);
            return result;
        }

        /// <summary>
        /// Formats the raw binary.
        /// </summary>
        /// <param name="raw">The raw.</param>
        /// <returns>System.String containing the formatted data.</returns>
        private string formatBinary(byte[] raw)
        {
            // Upper-case hex with no separators, for example {0x0A, 0xFF} gives "0AFF". An empty
            // array gives an empty string.
            string result = BitConverter.ToString(raw).Replace("-", "");
            return result;
        }


        /// <summary>
        /// Hexes to string.
        /// </summary>
        /// <param name="hex">The hex.</param>
        /// <returns>System.String object containing the converted value.</returns>
        private static string hexToString(string hex)
        {
            string result = string.Empty;

            int NumberChars = hex.Length;
            byte[] bytes = new byte[NumberChars / 2];
            // An odd number of characters throws at the last pair. The bytes are decoded as UTF-16
            // little endian.
            for (int i = 0; i < NumberChars; i += 2)
                bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
            UnicodeEncoding unicode = new UnicodeEncoding();
            result = unicode.GetString(bytes);
            result = result.Trim();

            return result;
        }

        /// <summary>
        /// Makes the given registry path compatible with the simplified XPath.
        /// </summary>
        /// <param name="registryPath">The registry path.</param>
        /// <param name="caseSensitive">if set to <c>true</c> [case sensitive].</param>
        /// <returns>String containing a XPath-compatible path.</returns>
        private string makeXPathCompatible(string registryPath, bool caseSensitive)
        {
            string[] registryPathTokens = registryPath.Split(new char[] { '\\' });
            // "@" alone stands for the default value and maps to "__default__" before any other
            // translation.
            if (registryPath == "@") return defaultValueSpecifier;

            // A buffer of spaces sized to the length plus two per segment, which leaves room for
            // one "__" prefix per segment. Unused slots stay spaces and are trimmed at the end.
            // For example "Software\1App" has 13 characters and 2 segments, so the buffer is 17
            // and the result is "SOFTWARE/__1APP".
            StringBuilder builder = new StringBuilder(string.Empty.PadLeft(registryPath.Length + registryPathTokens.Length * 2));

            bool isFirstChar = true;
            int pos = 0;
            // Only letters, digits, '_', '.' and '-' are kept, and '\' becomes '/'. Everything
            // else, spaces included, is dropped.
            for (int i = 0; i < registryPath.Length; i++)
            {
                if (registryPath[i] == '\\')
                {
                    isFirstChar = true;
                    builder[pos] = '/';
                }
                else if (char.IsLetter(registryPath[i]) || char.IsDigit(registryPath[i]) || registryPath[i] == '_' || registryPath[i] == '.' || registryPath[i] == '-')
                {
                    if (isFirstChar)
                    {
                        string rest = registryPath.Substring(i);
                        // XML names may not start with a digit, '.', '-' or "xml", so such
                        // segments get a "__" prefix. A leading dropped character does not clear
                        // isFirstChar, so the check applies to the first kept character.
                        if (rest.ToLower().StartsWith("xml") || char.IsNumber(rest[0]) || rest[0] == '.' || rest[0] == '-')
                        {
                            builder[pos++] = '_';
                            builder[pos++] = '_';
                        }
                        isFirstChar = false;
                    }
                    builder[pos] = registryPath[i];
                }
                else
                {
                    // skip invalid character
                    pos--;
                }
                // Dropped characters step pos back one first, so this increment leaves no gap in
                // the buffer.
                pos++;
            }

            // Key paths are upper-cased; value names keep their case.
            return (caseSensitive) ? builder.ToString().Trim() : builder.ToString().Trim().ToUpper();
        }

        /// <summary>
        /// Removes the comments from a given file.
        /// </summary>
        /// <param name="content">The content.</param>
        /// <returns></returns>
        private string removeComments(string content)
        {
            string[] lines = content.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            string result = string.Empty;
            foreach (string line in lines)
            {
                // Drops lines whose first non-blank character is '#'. Every kept line gets "\r\n",
                // so the result always ends with one.
                if (!line.Trim().StartsWith("#")) result += line + "\r\n";
            }

            return result;
        }

        /// <summary>
        /// Detects the reg version.
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        private RegVersion detectRegVersion(string data)
        {
            string[] lines = data.Split(new string[] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
            foreach (string line in lines)
            {
                // "REGEDIT4" is tested before "REGEDIT", which is its prefix; otherwise version 4
                // files would read as version 3.
                string trim = line.Trim();
                if (trim.StartsWith("#"))
                {
                    continue; // ignore comments
                }
                else if (trim.StartsWith("Windows Registry Editor Version 5.00"))
                {
                    return RegVersion.Regedit5;
                }
                else if (trim.StartsWith("REGEDIT4"))
                {
                    return RegVersion.Regedit4;
                }
                else if (trim.StartsWith("REGEDIT"))
                {
                    return RegVersion.Regedit3;
                }
            }
            return RegVersion.Unknown;
        }

        /// <summary>
        /// Logs the given error.
        /// </summary>
        /// <param name="x">The exception.</param>
        private void log(Exception x)
        {
            // The cast keeps the low 16 bits of HResult, and negative results become 0. For
            // example 0x80131537 gives 0x1537, which is 5431, while 0x8007FFFF gives -1 and
            // becomes 0.
            short ec = (short)x.HResult;
            if (ec < 0) ec = 0;
            log(EventLogEntryType.Error, x.Message, ec, 0, null);
        }

        /// <summary>
        /// Logs the specified message.
        /// </summary>
        /// <param name="message">The message.</param>
        private void log(EventLogEntryType type, string message)
        {
            log(type, message, 0, 0, null);
        }

        /// <summary>
        /// Logs the specified info.
        /// </summary>
        private void log(EventLogEntryType type, string message, int eventId, short category, byte[] rawData)
        {
            EventLog.WriteEntry(logName, message, type, eventId, category, rawData);
        }

        /// <summary>
        /// Formats a given value for logging purposes
        /// </summary>
        /// <param name="value">The value.</param>
        /// <returns></returns>
        private string valueForLog(string value)
        {
            // Values longer than 18 characters are logged as the first 16 followed by "...", so at
            // most 19 characters are logged. Values of 17 or 18 characters are logged in full.
            return (value.Length > 18) ? value.Substring(0, 16) + "..." : value;
        }

        /// <summary>
        /// Converts Hexadecimal String to bytes
        /// </summary>
        /// <param name="data">The data.</param>
        /// <returns></returns>
        private static byte[] hexString2Bytes(string data)
        {
            // Expects two hex digits per byte with no separators, as formatBinary writes them;
            // "0AFF" gives {0x0A, 0xFF}. Odd length throws ArgumentOutOfRangeException and non-hex
            // characters throw FormatException.
            int NumberChars = data.Length;
            byte[] bytes = new byte[NumberChars / 2];

            for (int i = 0; i < NumberChars; i += 2)
            {
                bytes[i / 2] = Convert.ToByte(data.Substring(i, 2), 16);
            }

            return bytes;
        }

    }
}
