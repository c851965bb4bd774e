/*
 * Holds a tile server's settings in an XML document and exposes them as typed properties, with
 * static factories that build the matching subclass. The file-path factory loads the XML and reads
 * the root's Type attribute, where a quadkey server whose Url is Bing becomes bing. It then
 * validates the document against the schema found through ApplicationDirectory and hands it to the
 * type switch. Most properties read or write the shared _xmlDoc under _root through the protected
 * get, set and remove helpers; many setters drop the element or attribute when the value equals
 * its default, and the getters fall back to that default. Required values missing on read raise
 * TileServerLoadException, and the GetXForUrl helpers turn tile coordinates into server numbering
 * using Origin, StartTileNum and the level range.
 */
using System;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Xml;
using TeltaTro.Geometry;
using TeltaTro.TileServer.Controllers;

namespace TeltaTro.TileServer
{
    /// <summary>
    /// Abstract base: subclasses supply GetUrl and GetBaseFilename, while this class owns the
    /// XML-backed settings they share.
    /// </summary>
    internal abstract class TileServerInfo : ITileServerInfo
    {
        #region Member Variables

        /// <summary>
        /// The settings tree every property reads and writes; a loaded document is kept as passed
        /// in, while the parameterless constructor builds a fresh one.
        /// </summary>
        protected XmlDocument _xmlDoc;
        /// <summary>
        /// Document element of _xmlDoc and the starting point for every helper, so it must be set
        /// before any property is used; both constructors set it.
        /// </summary>
        protected XmlElement _root;
        /// <summary>
        /// Path the document was loaded from; left null by the parameterless constructor.
        /// </summary>
        protected string _xmlFile;
        protected string _sTileFileExtension;
        /// <summary>
        /// Cache location: empty for an instance built from scratch, or the cache name joined onto
        /// the settings' temp directory when loaded from a file.
        /// </summary>
        protected string _sCacheName;

        protected const string _tagTileserverinfo = "TileServerInfo";
        protected const string _tagUrl = "Url";
        protected const string _tagTimeouts = "Timeouts";
        protected const string _tagTiledefinition = "TileDefinition";
        protected const string _tagMinlevel = "MinLevel";
        protected const string _tagMaxlevel = "MaxLevel";
        protected const string _tagStarttilenum = "StartTileNum";
        protected const string _tagTilesize = "TileSize";
        protected const string _tagLocale = "Locale";
        protected const string _tagAttributiontext = "AttributionText";
        protected const string _tagOrigin = "Origin";
        protected const string _tagIgnoreExceptions = "IgnoreExceptions";
        protected const string _tagTestTile = "TestTile";
        protected const string _tagLevel = "Level";
        protected const string _tagRow = "Row";
        protected const string _tagColumn = "Column";
        /// <summary>
        /// The three TestTile paths are XPath expressions relative to _root and are used only for
        /// reading; the setters go through GetElement and the single-name tags instead, because a
        /// slash is not valid in an element name.
        /// </summary>
        protected const string _tagTestLevel = "TestTile/Level";
        protected const string _tagTestRow = "TestTile/Row";
        protected const string _tagTestColumn = "TestTile/Column";
        protected const string _attrType = "Type";
        protected const string _attrHeight = "Height";
        protected const string _attrWidth = "Width";
        protected const string _attrRequesttimeout = "RequestTimeout"; // timeout when SAX is establishing connection (milliseconds)
        protected const string _attrReadtimeout = "ReadTimeout"; // timeout when SAX is reading the URL (milliseconds)
        protected const string _attrAttributionfont = "Font";
        protected const int _defaultMinLevel = 1;
        protected const int _defaultStarttilenum = 0;
        protected const string _defaultOrigin = "nw";


        /// <summary>
        /// Type values are matched after lower-casing, so the Type attribute is case-insensitive.
        /// </summary>
        protected const string _typeBing = "bing";
        protected const string _typeQuadkey = "quadkey";
        protected const string _typeLrc = "levelrowcolumn";
        public const string _typeWmts = "wmts";
        protected const string _typeLrcJapanese = "cyberjapan";

        private const string _tileServerSchemaFilename = "tileserverschema.xsd";
        private const string _wmtsSchemaFilename = "WmtsServerSchema.xsd";

        /// <summary>
        /// Window handle stored by the file-based factory on every call and shared by all
        /// instances, so the most recent call wins.
        /// </summary>
        internal static IntPtr _applicationHwnd;

        #endregion

        #region TileServerInfoFactory interface methods

        /// <summary>
        /// Serializes an instance of this class from the specified path
        /// </summary>
        /// <param name="applicationHwnd">the application window handle</param>
        /// <Param name="xmlFilePath">the TileSeverInfo xml file path</Param>
        /// <param name="cachename">the cache filename</param>
        /// <param name="utilityController">WMTS Controller</param>
        /// <returns>an instance of this class.</returns>
        public static ITileServerInfo TileServerInfoFactory(IntPtr applicationHwnd, string xmlFilePath, string cachename, IWmtsUtilityController utilityController = null)
        {
            // The document is loaded before validation because its Type attribute decides which
            // schema applies; any schema event then aborts the load through
            // ValidationEventHandler.
            ITileServerInfo tileServerInfo;
            using (FileStream fstream = new FileStream(xmlFilePath, FileMode.Open, FileAccess.Read))
            {
                XmlReader xr = null;
                try
                {
                    // When ApplicationDirectory finds no schema folder it returns null, which
                    // formats to an empty string, so the bare schema file name then resolves
                    // against the process's current directory.
                    String schemaFilePath = String.Format("{0}", ApplicationDirectory);

                    using (xr = XmlReader.Create(fstream))
                    {
                        XmlDocument xmlDoc = new XmlDocument();
                        xmlDoc.Load(xr);

                        String tileServerType = DetermineTileServerType(xmlDoc);

                        // Only wmts uses the WMTS schema; every other type, including an unknown
                        // or missing one, is validated against the general tile server schema.
                        if (tileServerType != null && tileServerType.Equals(_typeWmts, StringComparison.OrdinalIgnoreCase))
                            schemaFilePath += _wmtsSchemaFilename;
                        else
                            schemaFilePath += _tileServerSchemaFilename;

                        xmlDoc.Schemas.Add(String.Empty, schemaFilePath);
                        xmlDoc.Validate(ValidationEventHandler);

                        // Validation has passed here, but an unrecognized type still comes back as
                        // null from the type switch.
                        tileServerInfo = TileServerInfoFactory(applicationHwnd, xmlFilePath, xmlDoc, tileServerType, cachename, utilityController);
                    }
                }
                finally
                {
                    if (xr != null)
                    {
                        xr.Close();
                    }
                }
            }

            return tileServerInfo;
        }

        /// <summary>
        /// Constructs a new instance of this class using an xmlConfigFile
        /// </summary>
        /// <param name="applicationHwnd">the application window handle</param>
        /// <param name="xmlFilePath">the XmlConfigFile containing the TileServerInfo settings</param>
        /// <param name="xmlDoc">the TileSeverInfo xml document</param>
        /// <param name="sType">the TileServerInfo type: bing, quadkey, levelrowcolumn, wmts</param>
        /// <param name="cachename">the cache filename</param>
        /// <param name="utilityController">WMTS Controller</param>
        /// <returns>an instance of this class 
        /// if type is not recognized, returned object will be null</returns>
        public static ITileServerInfo TileServerInfoFactory(IntPtr applicationHwnd, string xmlFilePath,
                                                            XmlDocument xmlDoc, string sType, string cachename, IWmtsUtilityController utilityController = null)
        {
            // Set before the type check, so even a call that yields null replaces the stored
            // handle.
            _applicationHwnd = applicationHwnd;
            ITileServerInfo tileServerInfo = null;

            if (sType != null)
            {
                // A quadkey value is not re-checked for a Bing url here; that rewrite happens only
                // in DetermineTileServerType on the file-based path.
                switch (sType.ToLower())
                {
                    case _typeBing:
                        {
                            tileServerInfo = new BingTileServerInfo(xmlFilePath, xmlDoc, cachename);
                            break;
                        }
                    case _typeQuadkey:
                        {
                            tileServerInfo = new QuadKeyTileServerInfo(xmlFilePath, xmlDoc, cachename);
                            break;
                        }
                    case _typeLrc:
                        {
                            tileServerInfo = new LevelRowColumnTileServerInfo(xmlFilePath, xmlDoc, cachename);
                            break;
                        }
                    case _typeLrcJapanese:
                        {
                            tileServerInfo = new LevelRowColumnJapaneseTileServerInfo(xmlFilePath, xmlDoc, cachename);
                            break;
                        }
                    case _typeWmts:
                        {
                            tileServerInfo = new WmtsInfo(xmlFilePath, xmlDoc, cachename,utilityController);
                            break;
                        }
                }
            }
            return tileServerInfo;
        }

        /// <summary>
        /// Constructs a new instance of this class using the specified type
        /// </summary>
        /// <param name="sType">the TileServerInfo type: bing, quadkey, levelrowcolumn, wmts</param>
        /// <param name="url">the url</param>
        /// <returns>an instance of this class</returns>
        /// <remarks>
        /// if sType is null or not one of the allowed above values
        /// returned object will be null
        /// </remarks>
        public static ITileServerInfo TileServerInfoFactoryByType(string sType, string url)
        {
            // Builds an empty instance whose document holds only the header and root. The url is
            // used only to spot a Bing quadkey server and to seed WmtsInfo; for example, type
            // quadkey with a url that IsBing accepts yields BingTileServerInfo.
            ITileServerInfo tsi = null;
            if (sType != null)
                switch (sType.ToLower())
                {
                    case _typeBing:
                        tsi = new BingTileServerInfo();
                        break;
                    case _typeQuadkey:
                        tsi = (BingTileServerInfo.IsBing(url))
                                   ? new BingTileServerInfo()
                                   : new QuadKeyTileServerInfo();
                        break;
                    case _typeLrc:
                        tsi = new LevelRowColumnTileServerInfo();
                        break;
                    case _typeWmts:
                        tsi = new WmtsInfo(url);
                        break;
                    case _typeLrcJapanese:
                        tsi = new LevelRowColumnJapaneseTileServerInfo();
                        break;
                }

            return tsi;
        }

        /// <summary>
        /// Returns the lower-cased Type attribute of a TileServerInfo root, or null when the root
        /// has another name or no such attribute; a quadkey type whose Url text is accepted by
        /// BingTileServerInfo.IsBing is reported as bing instead.
        /// </summary>
        private static string DetermineTileServerType(XmlNode xmlDoc )
        {
            string tileServerType = null;

            // This XPath runs from the document node, so it matches only when the document element
            // itself is named TileServerInfo.
            XmlNode tileServerNode = xmlDoc.SelectSingleNode(_tagTileserverinfo);
            if ( tileServerNode != null )
            {
                XmlAttributeCollection tileServerAttributes = tileServerNode.Attributes;
                if ( tileServerAttributes != null )
                {
                    tileServerType = tileServerAttributes.GetNamedItem( _attrType )?.Value.ToLower();

                    XmlNode qkUrlNode = tileServerNode.SelectSingleNode(_tagUrl);
                    if ( ( _typeQuadkey == tileServerType ) && 
                         ( qkUrlNode != null ) && 
                         BingTileServerInfo.IsBing( qkUrlNode.InnerText ) )
                    {
                        tileServerType = _typeBing;
                    }
                }
            }

            return tileServerType;
        }

        /// <summary>
        /// Raised by the read helpers when a required element or attribute is missing, with a
        /// localized message naming it.
        /// </summary>
        internal class TileServerLoadException : Exception
        {
            public TileServerLoadException(string message) : base(message)
            {

            }
        }

        #endregion

        #region ITileServerInfo Members
        public abstract string GetUrl(int level, int column, int row);
        public abstract string GetBaseFilename();

        /// <summary>
        /// Because of the inheritance structure, not all TileServerInfo objects
        /// will have xmlFile, so provide a means to simply write it out
        /// </summary>
        /// <param name="xmlFile">Fully qualified path name of file to save tsi xml to</param>
        /// <returns></returns>
        public virtual bool WriteXml(string xmlFile)
        {
            // Writes the whole in-memory document, declaration included, as indented UTF-8 to the
            // given path, replacing any file there; the result is always true, and write failures
            // surface as exceptions.
            if (null == xmlFile)
                throw new ArgumentNullException(TileServerResourceManager.GetString("TeltaTro.TileServer.InvalidConfigurationFile"),
                                                 new NullReferenceException());

            XmlWriterSettings settings = new XmlWriterSettings() { Indent = true, Encoding = System.Text.Encoding.UTF8 };
            XmlWriter xw = XmlWriter.Create(xmlFile, settings);
            _xmlDoc.WriteContentTo(xw);
            xw.Flush();
            xw.Close();
            return true;
        }

        /// <summary>
        /// The base class keeps one attribution text for the whole server, so level and mbr are not
        /// used here.
        /// </summary>
        public virtual string GetAttributionText(int level, DRect mbr)
        {
            return GetElementValue(_root, _tagAttributiontext, true);
        }

        /// <summary>
        /// Stores one text regardless of the level range and rectangle, and returns true
        /// unconditionally.
        /// </summary>
        public virtual bool SetAttributionText(string text, int minLevel, int maxLevel, DRect mbr)
        {
            SetElementValue(_root, _tagAttributiontext, text);
            return true;
        }

        public virtual string AttributionFont
        {
            // Font is an attribute on the AttributionText element; setting it creates that element
            // if it is absent.
            get { return GetAttributeValue(_root, _tagAttributiontext, _attrAttributionfont, true); }
            set { SetAttributeValue(_root, _tagAttributiontext, _attrAttributionfont, value); }
        }

        #region protected machinery to access the xml

        /// <summary>
        /// Returns the first XPath match for sTag under root, or creates and appends an empty
        /// element of that name, so callers can always write beneath the result.
        /// </summary>
        protected XmlElement GetElement(XmlElement root, string sTag)
        {
            XmlElement node = (XmlElement)root.SelectSingleNode(sTag);
            if (node == null)
            {
                node = _xmlDoc.CreateElement(sTag);
                root.AppendChild(node);
            }
            return node;
        }

        /// <summary>
        /// Reads the text of the first XPath match under root, so nested paths like TestTile/Level
        /// work. A missing element gives null and an empty one gives empty text; either is returned
        /// when bOptional is true, and otherwise TileServerLoadException is thrown naming the tag.
        /// </summary>
        protected string GetElementValue(XmlElement root, string sTag, bool bOptional)
        {
            string value = null;
            
            XmlNodeList nodes = root.SelectNodes(sTag);
            if (nodes.Count > 0)
            {
                value = nodes[0].InnerText;
            }

            if (string.IsNullOrEmpty(value) && !bOptional)
            {
                throw new TileServerLoadException(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.RequiredElementMissing"), sTag));
            }

            return value;
        }


        /// <summary>
        /// Handle element at second level (child of parent tag) that
        /// doesn't already have the PARENTTAG/TAG path.
        /// Otherwise, path is unknown and can cause InternalException.
        /// </summary>
        /// <param name="root">root node</param>
        /// <param name="sParentTag">format element setting so it's unique</param>
        /// <param name="sTag">setting name under parent tag</param>
        /// <param name="value">setting value</param>
        protected void SetElementValueWithParentTag(XmlElement root, string sParentTag, string sTag, string value)
        {
            // check if parent tag exists or not
            XmlNodeList parentNodes = root.GetElementsByTagName(sParentTag);
            // The parent is looked up at any depth, so the first element with that name anywhere
            // under root is reused.
            if (parentNodes.Count == 0)
            {
                // if parent tag doesn't exist, create it
                // use existing SetElementValue to create child element
                XmlElement parentElement = _xmlDoc.CreateElement(sParentTag);
                SetElementValue(parentElement, sTag, value);
                root.AppendChild(parentElement);
            }
            else
            {
                // use existing SetElementValue to create child element
                XmlNode element = parentNodes[0];
                SetElementValue((XmlElement)element, sTag, value);
            }
        }

        /// <summary>
        /// Sets the text of the first XPath match under root, or appends a new child named sTag;
        /// because sTag also becomes an element name there, it must be a plain name rather than a
        /// path. Any further matches are left as they are.
        /// </summary>
        protected void SetElementValue(XmlElement root, string sTag, string value)
        {
            XmlNodeList nodes = root.SelectNodes(sTag);
            if (nodes.Count == 0)
            {
                XmlElement element = _xmlDoc.CreateElement(sTag);
                element.InnerText = value;
                root.AppendChild(element);
            }
            else
            {
                nodes[0].InnerText = value;
            }
        }

        /// <summary>
        /// Setters call this when a value equals its default, so the saved file holds only
        /// overrides.
        /// </summary>
        protected void RemoveElement(XmlElement root, string sTag)
        {
            // Matches at any depth, so each match is removed from its own parent. The list is live,
            // so it is walked from the end.
            XmlNodeList nodes = root.GetElementsByTagName(sTag);
            if (nodes.Count != 0)
                for (int i = nodes.Count - 1; i >= 0; i--)
                    nodes[i].ParentNode.RemoveChild(nodes[i]);
        }

        /// <summary>
        /// Writes sAttr on root itself when root carries the tag name; otherwise it writes on the
        /// first descendant named sTag at any depth, creating that element under root when none
        /// exists. An existing attribute is updated in place, and appending an attribute whose name
        /// is already present replaces the old one.
        /// </summary>
        protected void SetAttributeValue(XmlElement root, string sTag, string sAttr, string value)
        {
            if (root == null)
                throw new ArgumentNullException();

            // The root is handled directly because GetElementsByTagName searches descendants only
            // and would never return it, for example for the TileServerInfo tag.
            if (root.Name.CompareTo(sTag) == 0)
            {
                XmlAttribute nameAttribute = _xmlDoc.CreateAttribute(sAttr);
                nameAttribute.InnerText = value;
                root.Attributes.Append(nameAttribute);

                return;
            }

            XmlNodeList nodes = root.GetElementsByTagName(sTag);
            if (nodes.Count == 0)
            {
                XmlElement element = _xmlDoc.CreateElement(sTag);
                XmlAttribute nameAttribute = _xmlDoc.CreateAttribute(sAttr);
                nameAttribute.InnerText = value;
                element.Attributes.Append(nameAttribute);
                root.AppendChild(element);
            }
            else
            {
                XmlNode node = nodes[0];
                bool bValueExists = false;

                XmlAttributeCollection nodeAttributes = node.Attributes;
                if (nodeAttributes != null)
                {
                    if (nodeAttributes.Count > 0)
                    {
                        XmlNode attrib = nodeAttributes.GetNamedItem(sAttr);
                        if(attrib != null)
                        {
                            attrib.InnerText = value;
                            bValueExists = true;
                        }
                    }
                }

                if (!bValueExists)
                {
                    XmlAttribute nameAttribute = _xmlDoc.CreateAttribute(sAttr);
                    nameAttribute.InnerText = value;
                    
                    if (node.Attributes != null)
                    {
                        node.Attributes.Append(nameAttribute);
                        root.AppendChild(node);
                    }
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as SetAttributeValue. On the root only the attribute is dropped; on
        /// descendants every element named sTag loses it, and an element left with no attributes is
        /// removed along with any children. For example, clearing RequestTimeout when ReadTimeout
        /// is absent removes the whole Timeouts element, while clearing Width keeps TileSize
        /// because Height remains.
        /// </summary>
        protected void RemoveAttributeValue(XmlElement root, string sTag, string sAttr)
        {
            if (root == null)
                throw new ArgumentNullException();

            if (root.Name.CompareTo(sTag) == 0)
            {
                XmlAttributeCollection attributes = root.Attributes;
                if (attributes.Count > 0)
                {
                    if (attributes.GetNamedItem(sAttr) == null)
                        return;

                    attributes.Remove(attributes[sAttr]);
                }
                return;
            }

            XmlNodeList nodes = root.GetElementsByTagName(sTag);
            if (nodes.Count != 0)
            {
                // The list is live, so it is walked from the end and only this node is removed.
                for (int i = nodes.Count - 1; i >= 0; i--)
                {
                    XmlNode node = nodes[i];
                    XmlAttributeCollection attributes = node.Attributes;
                    if (attributes != null)
                    {
                        if (attributes.Count > 0)
                        {
                            if (attributes.GetNamedItem(sAttr) != null)
                                attributes.Remove(attributes[sAttr]);
                        }
                    }

                    // If this was left with no attributes, remove it
                    if (node.Attributes != null && node.Attributes.Count == 0)
                        node.ParentNode.RemoveChild(node);
                }
            }
        }

        /// <summary>
        /// Uses the same lookup as SetAttributeValue. Unlike GetElementValue, an empty attribute
        /// value is returned as is and only a missing one counts as absent; a missing required one
        /// throws TileServerLoadException naming both the attribute and the tag.
        /// </summary>
        protected string GetAttributeValue(XmlElement root, string sTag, string sAttribute, bool bOptional)
        {
            string value = null;
            XmlNode attribute = null;

            if (root.Name.CompareTo(sTag) == 0)
                attribute = root.Attributes.GetNamedItem(sAttribute);
            else
            {
                XmlNodeList nodes = root.GetElementsByTagName(sTag);
                if (nodes.Count > 0)
                {
                    XmlNode node = nodes[0];
                    if (node.Attributes != null)
                        attribute = node.Attributes.GetNamedItem(sAttribute);
                }
            }
            if (attribute != null)
                value = attribute.Value;

            if (value == null && !bOptional)
            {
                throw new TileServerLoadException(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.RequiredAttributeMissing"), sAttribute, sTag));
            }
            return value;
        }

        #endregion

        #endregion

        #region ITileServerInfo Properties

        /// <summary>
        /// The base url of the tile server. This url may contain path parameters that are
        /// used in conjunction with the NumberFormat structure to calculate specific tile
        /// urls based on tile coordinates.
        /// </summary>
        public virtual string TileServerUrl
        {
            // Required: reading with no Url, or an empty one, throws TileServerLoadException.
            get { return GetElementValue(_root, _tagUrl, false); }
            set { SetElementValue(_root, _tagUrl, value); }
        }

        /// <summary>
        /// XmlDocument.Validate routes both warnings and errors here, and each one throws, so the
        /// first reported problem aborts the load.
        /// </summary>
        public static void ValidationEventHandler(object sender, System.Xml.Schema.ValidationEventArgs e)
        {
            throw new System.Xml.Schema.XmlSchemaException(String.Format(TileServerResourceManager.GetString("TeltaTro.TileServer.SchemaValidationFailed"), e.Message));
        }

        #region Helper Properties

        internal static string ApplicationDirectory
        {
            // Returns the first folder holding tileserverschema.xsd, trying the versioned folder
            // and then the application base directory, or null if neither has it. Only that file
            // is checked, so the WMTS schema is looked for in the same folder.
            get
            {
                // access to schema is only available if running in a
                // proper installation directory, where the TileServer 
                // dlls are the same as the schema
                // (versus an environment where the application dlls are 
                // copied to the app directory - in that case, file is
                // not used for validation)
                string sApplicationDirectory = null;

                // First choice is the versioned folder under Common Program Files, built from the
                // major.minor.build of this assembly, e.g. TeltaTro\MapXtreme\2.3.4 for version
                // 2.3.4.
                string schemaDirectory = Environment.GetFolderPath(Environment.SpecialFolder.CommonProgramFiles);
                schemaDirectory = Path.Combine(schemaDirectory,
                                               String.Format("TeltaTro\\MapXtreme\\{0}.{1}.{2}",
                                                   Assembly.GetExecutingAssembly().GetName().Version.Major.ToString(CultureInfo.InvariantCulture),
                                                   Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString(CultureInfo.InvariantCulture),
                                                   Assembly.GetExecutingAssembly().GetName().Version.Build.ToString(CultureInfo.InvariantCulture)));
                if (File.Exists(Path.Combine(schemaDirectory, _tileServerSchemaFilename)))
                    sApplicationDirectory = schemaDirectory;
                else
                {
                    schemaDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    if (File.Exists(Path.Combine(schemaDirectory, _tileServerSchemaFilename)))
                        sApplicationDirectory = schemaDirectory;
                }
                
                // A trailing separator is added because the caller appends the bare file name.
                if (sApplicationDirectory != null && !sApplicationDirectory.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    sApplicationDirectory += Path.DirectorySeparatorChar;

                return sApplicationDirectory;
            }
        }

        public virtual string TileServerType
        {
            // Read from the root's own Type attribute and required; the factories lower-case the
            // value, but this property returns it as written.
            get { return GetAttributeValue(_root, _tagTileserverinfo, _attrType, false); }
            set { SetAttributeValue(_root, _tagTileserverinfo, _attrType, value); }
        }

        public virtual string CacheName
        {
            get { return _sCacheName; }
            set { _sCacheName = value; }
        }
        /// <summary>
        /// The default comes from the shared TileServerSettings, so a file without a Timeouts
        /// override follows whatever those settings hold at read time.
        /// </summary>
        public virtual int DefaultRequestTimeout
        {
            get { return TileServerManager.TileServerSetting.RequestTimeout; }
        }

        /// <summary>
        /// Reading falls back to the default when the attribute is absent. Writing a value equal to
        /// the default removes the attribute, so the file records only an override; a value that is
        /// not an integer throws from int.Parse on read.
        /// </summary>
        public virtual int RequestTimeout
        {
            get
            {
                string value = GetAttributeValue(_root, _tagTimeouts, _attrRequesttimeout, true);
                if (value == null)
                    return DefaultRequestTimeout;
                return int.Parse(value);
            }
            set
            {
                if (value == DefaultRequestTimeout)
                {
                    RemoveAttributeValue(_root, _tagTimeouts, _attrRequesttimeout);
                    return;
                }
                SetAttributeValue(_root, _tagTimeouts, _attrRequesttimeout, value.ToString());
            }
        }

        public virtual int DefaultReadTimeout
        {
            get { return TileServerManager.TileServerSetting.ReadTimeout; }
        }

        /// <summary>
        /// Uses the same default-elision scheme as RequestTimeout, on the ReadTimeout attribute of
        /// the same Timeouts element.
        /// </summary>
        public virtual int ReadTimeout
        {
            get
            {
                string value = GetAttributeValue(_root, _tagTimeouts, _attrReadtimeout, true);
                if (value == null)
                    return DefaultReadTimeout;
                return int.Parse(value);
            }
            set
            {
                if (value == DefaultReadTimeout)
                {
                    RemoveAttributeValue(_root, _tagTimeouts, _attrReadtimeout);
                    return;
                }
                SetAttributeValue(_root, _tagTimeouts, _attrReadtimeout, value.ToString());
            }
        }

        /// <summary>
        /// An absent element means false. Setting false removes the element, while true writes
        /// True, which bool.Parse reads back case-insensitively.
        /// </summary>
        public virtual bool IgnoreExceptions
        {
            get
            {
                string bValue = GetElementValue(_root, _tagIgnoreExceptions, true);
                if (bValue == null)
                    return false;
                return bool.Parse(bValue);
            }
            set
            {
                if (value == false)
                {
                    RemoveElement(_root, _tagIgnoreExceptions);
                    return;
                }
                SetElementValue(_root, _tagIgnoreExceptions, value.ToString());
            }
        }


        public virtual string TileFileExtension
        {
            get{ return _sTileFileExtension; }
            set { _sTileFileExtension = value; }
        }

        /// <summary>
        /// Height is required and Width is optional; a missing Width yields a square tile, so
        /// Height 256 alone reads as 256 by 256.
        /// </summary>
        public virtual Size TileSize
        {
            get
            {
                string sHeight = GetAttributeValue(_root, _tagTilesize, _attrHeight, false);
                string sWidth = GetAttributeValue(_root, _tagTilesize, _attrWidth, true);
                if (sWidth == null)
                    return new Size(Int32.Parse(sHeight), Int32.Parse(sHeight)); // not required, defaults to Height
                // Size's constructor takes width first.
                return new Size(Int32.Parse(sWidth), Int32.Parse(sHeight));
            }
            // Width is written only when it is nonzero and differs from Height. For example, 256
            // by 256 stores just Height, 512 wide by 256 high stores Height 256 and Width 512, and
            // a zero Width is dropped, so it reads back as square.
            set
            {
                SetAttributeValue(_root, _tagTilesize, _attrHeight, value.Height.ToString());
                if (value.Width != 0 && value.Width != value.Height)
                    SetAttributeValue(_root, _tagTilesize, _attrWidth, value.Width.ToString());
                else
                    RemoveAttributeValue(_root, _tagTilesize, _attrWidth);
            }
        }

        public virtual int DefaultMinLevel
        {
            get { return _defaultMinLevel; }
        }

        /// <summary>
        /// An absent element means level 1, and setting 1 removes the element.
        /// </summary>
        public virtual int MinLevel
        {
            get
            {
                string value = GetElementValue(_root, _tagMinlevel, true);
                if (value == null)
                    return DefaultMinLevel;
                return int.Parse(value);
            }
            set
            {
                if (value == DefaultMinLevel)
                {
                    RemoveElement(_root, _tagMinlevel);
                    return;
                }
                SetElementValue(_root, _tagMinlevel, value.ToString());
            }
        }

        /// <summary>
        /// Required with no default: a missing element throws TileServerLoadException, and
        /// non-numeric text throws from Int32.Parse.
        /// </summary>
        public virtual int MaxLevel
        {
            get { return Int32.Parse(GetElementValue(_root, _tagMaxlevel, false)); }
            set { SetElementValue(_root, _tagMaxlevel, value.ToString()); }
        }

        /// <summary>
        /// Falls back to MinLevel when no TestTile/Level exists; the setter first creates TestTile
        /// under the root if it is needed.
        /// </summary>
        public virtual int TestLevel
        {
            get 
            {
                string elementValue = GetElementValue(_root, _tagTestLevel, true);
                if (elementValue == null)
                    return MinLevel;
                return int.Parse(elementValue);
            }
            set 
            {
                XmlElement element = GetElement(_root, _tagTestTile);
                SetElementValue(element, _tagLevel, value.ToString()); 
            }
        }

        /// <summary>
        /// Defaults to row 0 and shares the TestTile element with TestLevel and TestColumn.
        /// </summary>
        public virtual int TestRow
        {
            get
            {
                string elementValue = GetElementValue(_root, _tagTestRow, true);
                if (elementValue == null)
                    return 0;
                return int.Parse(elementValue);
            }
            set
            {
                XmlElement element = GetElement(_root, _tagTestTile);
                SetElementValue(element, _tagRow, value.ToString()); 
            }
        }

        /// <summary>
        /// Defaults to column 0 when TestTile/Column is absent.
        /// </summary>
        public virtual int TestColumn
        {
            get
            {
                string elementValue = GetElementValue(_root, _tagTestColumn, true);
                if (elementValue == null)
                    return 0;
                return int.Parse(elementValue);
            }
            set
            {
                XmlElement element = GetElement(_root, _tagTestTile); 
                SetElementValue(element, _tagColumn, value.ToString()); 
            }
        }
        #endregion

        #region Helper Methods
        #region GetColumnForUrl method
        /// <summary>
        /// Just for consistency, the helper methods for getting the lrc are named GetXForUrl
        /// </summary>
        /// <param name="col"></param>
        /// <returns></returns>
        public virtual int GetColumnForUrl(int col) 
         { return col + StartTileNum; }
        #endregion
        #region GetRowForUrl method        
        /// <summary>
        /// Converts a row counted from the top into the server's numbering: with Origin sw, rows
        /// are counted from the bottom, and then StartTileNum is added. At level 3 there are 8
        /// rows, so row 2 becomes 8-2-1 = 5, or 6 with StartTileNum 1; any other origin only adds
        /// StartTileNum, as GetColumnForUrl does for columns.
        /// </summary>
        public virtual int GetRowForUrl(int row, int level)
        { 
            int r = row;
            if (Origin.ToUpper() == "SW")
                r = NumTilesForLevel(level) - row - 1;
            r += StartTileNum;
            return r;
        }
        #endregion
        #region GetLevelForUrl method        
        /// <summary>
        /// When MaxLevel is below MinLevel, levels are treated as counting downward, so the level
        /// becomes MinLevel minus level: with MinLevel 20 and MaxLevel 1, level 5 maps to 15 before
        /// StartTileNum is added.
        /// </summary>
        public virtual int GetLevelForUrl(int level)
        { 
            int l = level;
            if (MaxLevel < MinLevel)
                l = MinLevel - level;
            l += StartTileNum;
            return l;
        }

        public virtual int DefaultStartTileNum
        {
            get { return _defaultStarttilenum; }
        }

        /// <summary>
        /// Offset added to every row, column and level in the url helpers; an absent element means
        /// 0, and setting 0 removes the element.
        /// </summary>
        public virtual int StartTileNum
        {
            get
            {
                string value = GetElementValue(_root, _tagStarttilenum, true);
                if (value == null)
                    return DefaultStartTileNum;                    
                return int.Parse(value);
            }
            set
            {
                if (value == DefaultStartTileNum)
                {
                    RemoveElement(_root, _tagStarttilenum);
                    return;
                }
                SetElementValue(_root, _tagStarttilenum, value.ToString());
            }
        }

        public string DefaultOrigin
        {
            get { return _defaultOrigin; }
        }

        /// <summary>
        /// Defaults to nw, and GetRowForUrl compares it case-insensitively against SW. Only exactly
        /// nw removes the element on set, so a differently cased NW is stored.
        /// </summary>
        public string Origin
        {
            get 
            {
                return GetElementValue(_root, _tagOrigin, true) ?? DefaultOrigin;
            }
            set
            {
                if (value == DefaultOrigin)
                {
                    RemoveElement(_root, _tagOrigin);
                    return;
                }
                SetElementValue(_root, _tagOrigin, value);
            }
        }

        

        #endregion
        #endregion
        #region TileServerInfo Members

        /// <summary>
        /// Optional, and null when absent.
        /// </summary>
        public virtual string Locale
        {
            get { return GetElementValue(_root, _tagLocale, true); }
            set { SetElementValue(_root, _tagLocale, value); }
        }

        /// <summary>
        /// The base class has no logo; subclasses can override this.
        /// </summary>
        public virtual string LogoFile
        {
            get { return null; }
        }
        #endregion
        #endregion

        #region constructors
        /// <summary>
        /// Builds a document with only a declaration and an empty TileServerInfo root. AddXmlHeader
        /// must run before the Origin assignment because that setter works through _root, and since
        /// nw equals the default, the assignment leaves no Origin element.
        /// </summary>
        protected TileServerInfo()
        {
            // Called with the concrete subclass type before any document state is set up.
            TileServerManager.TileServerSetting.DetermineIfSupported(GetType());
            _xmlDoc = new XmlDocument();
            _sTileFileExtension = null;
            _sCacheName = "";
            AddXmlHeader();
            Origin = DefaultOrigin;
        }
        
        /// <summary>
        /// Keeps the validated document reference as the backing store and roots all access at its
        /// document element; the cache name becomes a path under the settings' temp directory.
        /// </summary>
        protected TileServerInfo(string xmlFile, XmlDocument xmlDoc, string cachename)
        {
            TileServerManager.TileServerSetting.DetermineIfSupported(GetType());
            _xmlFile = xmlFile;
            _xmlDoc = xmlDoc;
            _root = _xmlDoc.DocumentElement;
            _sTileFileExtension = null;
            _sCacheName = Path.Combine(TileServerManager.TileServerSetting.TempDirectory, cachename);
        }
        #endregion

        #region Private
        /// <summary>
        /// The declaration is appended before the root element, so WriteXml emits it first; _root
        /// is then pointed at the new element.
        /// </summary>
        protected void AddXmlHeader()
        {
            XmlDeclaration xmldecl = _xmlDoc.CreateXmlDeclaration("1.0", "utf-8", null);
            _xmlDoc.AppendChild(xmldecl);
            XmlElement tileServerNode = _xmlDoc.CreateElement(_tagTileserverinfo);
            _xmlDoc.AppendChild(tileServerNode);
            _root = _xmlDoc.DocumentElement;
        }
        #endregion
        #region Helper Methods
        #region NumTilesForLevel method
        /// <summary>
        /// Some of the origins use the entire world to get the coordinates.
        /// This is a helper method to calculate that.
        /// This assumes the tileserver breaks down the world into square tiles
        /// </summary>
        /// <param name="level"></param>
        /// <returns></returns>
        protected int NumTilesForLevel(int level)
        {
            // Computes 2 to the power level, the tile count along one side of a square world grid:
            // level 1 gives 2, level 3 gives 8, and level 0 gives 1.
            return Convert.ToInt32(2 * Math.Pow(2, level - 1));
        }
        #endregion
        #endregion
    }
}
