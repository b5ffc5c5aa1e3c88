/*
 * Reads and writes the colour-rule configuration as an XML file with a BACKGROUNDS root and one
 * COLOUR element per rule. readXmlConfiguration resolves each rule's field name to a field
 * descriptor of its record type through the supplied ActLibrary, records each distinct trigger
 * field per record type, pre-parses the comparison value and files the rule under its record type.
 * writeXmlConfiguration does the reverse, emitting the same attributes through CreateMapNode and
 * creating the target folder when needed. A missing file returns the freshly constructed settings
 * object unchanged.
 */
using System.Xml;
using System;
using System.Drawing;
using System.IO;
using Act.Framework;

namespace IxviVex
{
    class DynamicBackground_XML
    {
        public static DynamicBackground_Settings readXmlConfiguration(ActLibrary actLibrary, string XMLFILENAME)
        {
            DynamicBackground_Settings dynSettings = new DynamicBackground_Settings();

            // A file that exists but is not well-formed XML makes Load throw, and that exception
            // is not caught here, unlike errors in single rules.
            if (File.Exists(XMLFILENAME))
            {
                XmlDocument doc = new XmlDocument();
                doc.Load(XMLFILENAME);
                
                // The path is evaluated from the document node, so it matches only a root element
                // named BACKGROUNDS; any other root yields no rules.
                XmlNode rootNode = doc.SelectSingleNode("BACKGROUNDS");

                if (rootNode != null && rootNode.HasChildNodes)
                {
                    //-------------------
                    // map xml to objects
                    //-------------------
                    ColorConverter colConv = new ColorConverter();

                    foreach (XmlNode map_node in rootNode.ChildNodes)
                    {
                        // Child nodes with any other name, including comments and text nodes, are
                        // skipped.
                        if (map_node.Name == "COLOUR")
                        {
                            // Each rule is wrapped on its own, so any exception while reading it,
                            // such as from a missing attribute whose indexer yields null, a failed
                            // descriptor cast or an unconvertible colour, drops only that rule and
                            // loading continues.
                            try
                            {
                                string mapType = map_node.Attributes["RecordType"].Value;
                                string fieldName = string.Empty;

                                ColourMapping map = new ColourMapping();
                                map.TriggerFieldName = map_node.Attributes["Field"].Value;
                                // RecordType is matched case-sensitively against four names; any
                                // other value matches no case, so no trigger is recorded for it.
                                switch(mapType)
                                {
                                    case "Company": // create a new Field object based on this name
                                        map.TriggerField = actLibrary.Companies.getFieldDescriptor(map.TriggerFieldName);
                                        // The Contains check keeps each trigger field once per
                                        // record type: two Company rules on the same field add one
                                        // trigger but two mappings. Triggers are recorded before
                                        // the null check below.
                                        if (!dynSettings.Company_Triggers.Contains((Act.Framework.Companies.CompanyFieldDescriptor)map.TriggerField)) dynSettings.Company_Triggers.Add((Act.Framework.Companies.CompanyFieldDescriptor)map.TriggerField);
                                        break;
                                    case "Contact": // create a new Field object based on this name
                                        map.TriggerField = actLibrary.Contacts.getFieldDescriptor(map.TriggerFieldName);
                                        if (!dynSettings.Contact_Triggers.Contains((Act.Framework.Contacts.ContactFieldDescriptor)map.TriggerField)) dynSettings.Contact_Triggers.Add((Act.Framework.Contacts.ContactFieldDescriptor)map.TriggerField);
                                        break;
                                    case "Group": // create a new Field object based on this name
                                        map.TriggerField = actLibrary.Groups.getFieldDescriptor(map.TriggerFieldName);
                                        if (!dynSettings.Group_Triggers.Contains((Act.Framework.Groups.GroupFieldDescriptor)map.TriggerField)) dynSettings.Group_Triggers.Add((Act.Framework.Groups.GroupFieldDescriptor)map.TriggerField);
                                        break;
                                    case "Opportunity": // create a new Field object based on this name
                                        map.TriggerField = actLibrary.Opportunities.getFieldDescriptor(map.TriggerFieldName);
                                        if (!dynSettings.Opportunity_Triggers.Contains(map.TriggerField)) dynSettings.Opportunity_Triggers.Add(map.TriggerField);
                                        break;
                                }

                                // Only rules whose field resolved get their value, operator and
                                // colour read and are filed; the rest are discarded.
                                if (map.TriggerField != null)
                                {
                                    map.FieldValue = map_node.Attributes["Value"].Value;
                                    // The value is kept as text and also pre-parsed into date, int
                                    // and decimal fields, which must be fields since they are
                                    // passed by out. A failed date conversion is swallowed,
                                    // leaving that field as it was; TryParse sets its target to
                                    // zero on failure, so "3.5" gives 0 as int and 3.5 as decimal
                                    // under a culture using a dot.
                                    try { map.DateFieldValue = Convert.ToDateTime(map.FieldValue); } catch { }
                                    int.TryParse(map.FieldValue, out map.IntFieldValue);
                                    decimal.TryParse(map.FieldValue, out map.DecimalFieldValue);
                                    map.Operator = map_node.Attributes["Operator"].Value;
                                    string colorName = map_node.Attributes["Colour"].Value;
                                    // ColorConverter accepts known colour names and '#'-prefixed
                                    // hex such as the ARGB form written by CreateMapNode; a string
                                    // it cannot convert throws and the rule is dropped.
                                    map.Colour = (Color)colConv.ConvertFromString(colorName);

                                    switch (mapType)
                                    {
                                        case "Company":
                                            dynSettings.Company_Mappings.Add(map);
                                            break;
                                        case "Contact":
                                            dynSettings.Contact_Mappings.Add(map);
                                            break;
                                        case "Group":
                                            dynSettings.Group_Mappings.Add(map);
                                            break;
                                        case "Opportunity":
                                            dynSettings.Opportunity_Mappings.Add(map);
                                            break;
                                    }
                                }
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            return dynSettings;
        }

        /// <summary>
        /// Builds one COLOUR element whose attribute names match those readXmlConfiguration reads;
        /// only the text value is written, since the parsed date, int and decimal values are
        /// recomputed on load.
        /// </summary>
        private static XmlNode CreateMapNode(XmlDocument doc, ColourMapping MAP, string RECORDTYPE)
        {
            // xml document structure
            // <COLOUR RecordType="Contact/Company/Group/Opportunity" Field="fieldname" Operator="eq/contains..." Value="value" Colour="xxxx" />

            // create the new node element
            XmlNode newNode = doc.CreateElement("COLOUR");

            XmlAttribute attrib_type = doc.CreateAttribute("RecordType");
            attrib_type.Value = RECORDTYPE;
            newNode.Attributes.Append(attrib_type);

            XmlAttribute attrib_name = doc.CreateAttribute("Field");
            attrib_name.Value = MAP.TriggerFieldName;
            newNode.Attributes.Append(attrib_name);

            XmlAttribute attrib_operator = doc.CreateAttribute("Operator");
            attrib_operator.Value = MAP.Operator;
            newNode.Attributes.Append(attrib_operator);

            XmlAttribute attrib_value = doc.CreateAttribute("Value");
            attrib_value.Value = MAP.FieldValue;
            newNode.Attributes.Append(attrib_value);

            XmlAttribute attrib_colour = doc.CreateAttribute("Colour");
            // Named colours are written by name; for any other colour Name is its ARGB value in
            // hex, so opaque RGB 51,102,153 is written as "#ff336699", which ColorConverter reads
            // back to the same colour.
            attrib_colour.Value = MAP.Colour.IsNamedColor ? MAP.Colour.Name : "#" + MAP.Colour.Name;
            newNode.Attributes.Append(attrib_colour);

            return newNode;
        }

        /// <summary>
        /// Rebuilds the whole file from the settings, replacing any existing content; rules go out
        /// grouped as Contact, Company, Group, then Opportunity, and a null list is simply skipped.
        /// </summary>
        public static void writeXmlConfiguration(string SAVEASFILENAME, DynamicBackground_Settings Settings)
        {
            XmlDocument doc = new XmlDocument();

            // create the empty "root" node
            XmlNode rootNode = doc.CreateElement("BACKGROUNDS");
            doc.AppendChild(rootNode);

            //-------------------------
            // Contact page mappings
            //-------------------------
            if (Settings.Contact_Mappings != null)
            {
                foreach (ColourMapping map in Settings.Contact_Mappings)
                {
                    rootNode.AppendChild(CreateMapNode(doc, map, "Contact"));
                }
            }
            //-------------------------
            // Company page mappings
            //-------------------------
            if (Settings.Company_Mappings != null)
            {
                foreach (ColourMapping map in Settings.Company_Mappings)
                {
                    rootNode.AppendChild(CreateMapNode(doc, map, "Company"));

                }
            }
            //-------------------------
            // Group page mappings
            //-------------------------
            if (Settings.Group_Mappings != null)
            {
                foreach (ColourMapping map in Settings.Group_Mappings)
                {
                    rootNode.AppendChild(CreateMapNode(doc, map, "Group"));

                }
            }
            //-------------------------
            // Opportunity page mappings
            //-------------------------
            if (Settings.Opportunity_Mappings != null)
            {
                foreach (ColourMapping map in Settings.Opportunity_Mappings)
                {
                    rootNode.AppendChild(CreateMapNode(doc, map, "Opportunity"));

                }
            }

            var fi = new FileInfo(SAVEASFILENAME);
            // Creates the target folder if needed so the write does not fail on a first save;
            // doc.OuterXml carries no XML declaration because none was added to the document.
            if (!Directory.Exists(fi.DirectoryName)) Directory.CreateDirectory(fi.DirectoryName);
            File.WriteAllText(SAVEASFILENAME, doc.OuterXml);
        }
    }
}
