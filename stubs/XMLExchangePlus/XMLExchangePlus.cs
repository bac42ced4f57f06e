// Stand-in for the XMLExchangePlus NAACCR dictionary/XML library, which no registry serves.
// It holds only the members that the converter, the dictionary editor and the edits library
// call: it reads NAACCR XML dictionaries and writes NAACCR XML data files.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

namespace XMLExchangePlus
{
    /// <summary>
    /// One data item of a NAACCR dictionary, with the value of the record being converted.
    /// </summary>
    public class NAACCRItem
    {
        public int ItemNumber { get; set; }
        public string NaaccrId { get; set; }
        public string LongName { get; set; }
        public int ColumnStart { get; set; }
        public int Length { get; set; }
        public string ParentElement { get; set; }
        public string RecordTypes { get; set; }
        public string DataType { get; set; }
        public string Padding { get; set; }
        public string TrimFunction { get; set; }
        public bool AllowUnlimitedText { get; set; }
        public bool GroupItem { get; set; }
        public string ContainedItems { get; set; }
        public bool ExtendedBaseItem { get; set; }
        public bool Selected { get; set; }
        public string DataValue { get; set; } = "";
    }

    /// <summary>
    /// A base NAACCR dictionary, optionally extended by a user-defined dictionary.
    /// </summary>
    public class NAACCRDictionary
    {
        public const string NaaccrNamespace = "http://naaccr.org/naaccrxml";

        /// <summary>
        /// Items keyed by naaccrId: the base file's items, then the user file's.
        /// </summary>
        public Dictionary<string, NAACCRItem> _dictionaryItems = new Dictionary<string, NAACCRItem>();

        /// <summary>
        /// naaccrVersion of the base dictionary.
        /// </summary>
        public string NAACCRVersion { get; set; }

        public void LoadDictionary(string baseFile, string userFile, bool initializeLayout)
        {
            _dictionaryItems.Clear();
            NAACCRVersion = ReadFile(baseFile, true);
            if (!string.IsNullOrEmpty(userFile))
                ReadFile(userFile, false);
            if (initializeLayout)
                InitializeLayout();
        }

        /// <summary>
        /// Gives the items without a startColumn a column start, one after another in item number
        /// order, after the last column that the other items use.
        /// </summary>
        public void InitializeLayout()
        {
            List<NAACCRItem> items = _dictionaryItems.Values.Where(i => !i.GroupItem).ToList();
            int column = 1;
            foreach (NAACCRItem item in items.Where(i => i.ColumnStart > 0))
                column = Math.Max(column, item.ColumnStart + item.Length);
            foreach (NAACCRItem item in items.Where(i => i.ColumnStart <= 0).OrderBy(i => i.ItemNumber))
            {
                item.ColumnStart = column;
                column += item.Length;
            }
        }

        private string ReadFile(string fileName, bool isBase)
        {
            XmlDocument document = new XmlDocument();
            document.Load(fileName);
            XmlNamespaceManager nm = new XmlNamespaceManager(document.NameTable);
            nm.AddNamespace("def", NaaccrNamespace);
            foreach (XmlElement element in document.DocumentElement.SelectNodes("def:ItemDefs/def:ItemDef", nm))
                Add(ReadItem(element, isBase));
            foreach (XmlElement element in document.DocumentElement.SelectNodes("def:GroupedItemDefs/def:GroupedItemDef", nm))
            {
                NAACCRItem item = ReadItem(element, isBase);
                item.GroupItem = true;
                item.ContainedItems = element.GetAttribute("contains");
                Add(item);
            }
            return document.DocumentElement.GetAttribute("naaccrVersion");
        }

        private void Add(NAACCRItem item)
        {
            _dictionaryItems[item.NaaccrId] = item;
        }

        private static NAACCRItem ReadItem(XmlElement element, bool isBase)
        {
            NAACCRItem item = new NAACCRItem();
            item.ItemNumber = ReadInt(element, "naaccrNum");
            item.NaaccrId = element.GetAttribute("naaccrId");
            item.LongName = element.GetAttribute("naaccrName");
            item.ColumnStart = ReadInt(element, "startColumn");
            item.Length = ReadInt(element, "length");
            item.ParentElement = element.GetAttribute("parentXmlElement");
            item.RecordTypes = element.GetAttribute("recordTypes");
            item.DataType = element.HasAttribute("dataType") ? element.GetAttribute("dataType") : "text";
            item.Padding = element.HasAttribute("padding") ? element.GetAttribute("padding") : "rightBlank";
            item.TrimFunction = element.HasAttribute("trim") ? element.GetAttribute("trim") : "all";
            item.AllowUnlimitedText = element.GetAttribute("allowUnlimitedText") == "true";
            item.ExtendedBaseItem = isBase;
            return item;
        }

        private static int ReadInt(XmlElement element, string name)
        {
            int value;
            int.TryParse(element.GetAttribute(name), out value);
            return value;
        }
    }

    /// <summary>
    /// Writes NAACCR XML: one NaaccrData document of Patient and Tumor elements.
    /// </summary>
    public class FlatToXmlConverter
    {
        private XmlWriter m_writer;

        public bool WriteEmptyElement { get; set; }
        public string RegistryId { get; set; }
        public string RegistryType { get; set; }
        public string RecordType { get; set; }
        public string NAACCRVersion { get; set; }

        public FlatToXmlConverter(NAACCRDictionary dictionary, string recordType, string naaccrVersion)
        {
            RecordType = recordType;
            NAACCRVersion = naaccrVersion;
            WriteEmptyElement = true;
        }

        /// <summary>
        /// Creates the XML document at exactly fileName and opens NaaccrData with its header items.
        /// </summary>
        public void StartDocument(string fileName)
        {
            XmlWriterSettings settings = new XmlWriterSettings();
            settings.Indent = true;
            m_writer = XmlWriter.Create(fileName, settings);
            m_writer.WriteStartDocument();
            m_writer.WriteStartElement("NaaccrData", NAACCRDictionary.NaaccrNamespace);
            m_writer.WriteAttributeString("baseDictionaryUri", "http://naaccr.org/naaccrxml/naaccr-dictionary-" + NAACCRVersion + ".xml");
            m_writer.WriteAttributeString("recordType", RecordType);
            m_writer.WriteAttributeString("specificationVersion", "1.4");
            WriteItem("registryType", RegistryType, "all");
            WriteItem("registryId", RegistryId, "all");
        }

        public void WritePatient(Dictionary<int, NAACCRItem> items)
        {
            m_writer.WriteStartElement("Patient");
            WriteItems(items, "Patient");
        }

        public void WriteTumor(Dictionary<int, NAACCRItem> items)
        {
            m_writer.WriteStartElement("Tumor");
            WriteItems(items, "Tumor");
            m_writer.WriteEndElement();
            m_writer.WriteEndElement();
        }

        public void CloseDocument()
        {
            if (m_writer == null)
                return;
            m_writer.WriteEndElement();
            m_writer.WriteEndDocument();
            m_writer.Close();
        }

        private void WriteItems(Dictionary<int, NAACCRItem> items, string parent)
        {
            foreach (NAACCRItem item in items.Values)
            {
                if (item.Selected && item.ParentElement == parent)
                    WriteItem(item.NaaccrId, item.DataValue, item.TrimFunction);
            }
        }

        private void WriteItem(string naaccrId, string value, string trim)
        {
            value = value ?? "";
            if (trim != "none")
                value = value.Trim();
            if (value == "" && !WriteEmptyElement)
                return;
            m_writer.WriteStartElement("Item");
            m_writer.WriteAttributeString("naaccrId", naaccrId);
            m_writer.WriteString(value);
            m_writer.WriteEndElement();
        }
    }
}
