/*
 * Searches an XML document for elements whose name attribute contains a given text and whose type
 * attribute equals the stereotype of a given element type, turning each match into a
 * TransformItem. ExtractChildren reads the match's Actors and Invokes child nodes, which hold
 * comma-separated entries, into TransformChildItems linked back to that parent. FindElementType
 * turns an optional prefix on each entry into an ElementTypes value, falling back to a default.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using GSCAMToolbox.Model;

namespace GSCAMToolbox.Logic
{
    public class SearchModalLogic
    {
        internal static List<ITransformItem> SearchFromXml(XmlDocument xmlDoc, string itemName, ElementTypes itemType)
        {
            var foundItems = new List<ITransformItem>();
            if (xmlDoc == null) return foundItems;

            // The name goes through ToXPathLiteral so quotes in it do not break the expression;
            // the type stereotype is inserted as it stands between single quotes.
            var nodes = xmlDoc.SelectNodes("//*[contains(@name," + ToXPathLiteral(itemName) + ") and @type='" + itemType.GetStereotypeFromElementType() + "']");
            if (nodes == null) return foundItems;
            foreach (XmlNode node in nodes)
            {
                if (node.Attributes == null) continue;
                var item = new TransformItem(node.Attributes.GetNamedItem("type").Value.GetElementTypeFromStereotype(),
                                node.Attributes.GetNamedItem("name").Value);
                if (node.HasChildNodes)
                {
                    ExtractChildren(node, item, xmlDoc);
                }
                foundItems.Add(item);
            }
            return foundItems;
        }

        private static string ToXPathLiteral(string value)
        {
            if (value == null) return "''";
            if (!value.Contains("'")) return "'" + value + "'";
            if (!value.Contains("\"")) return "\"" + value + "\"";
            // Text with both quote kinds is split at each single quote, so a'b"c becomes
            // concat('a',"'",'b"c').
            return "concat('" + value.Replace("'", "',\"'\",'") + "')";
        }

        private static void ExtractChildren(XmlNode node, TransformItem parent, XmlDocument xmlDoc)
        {
            foreach (XmlNode child in node.ChildNodes)
            {
                if (child.Name.Equals("Actors"))
                {
                    var actors = child.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var actor in actors)
                    {
                        var name = actor;
                        var external = "";

                        // An entry such as "Grid:External" gives the name Grid and the prefix
                        // External; any text after a second colon is ignored.
                        if (actor.Contains(":"))
                        {
                            name = actor.Split(':')[0];
                            external = actor.Split(':')[1];
                        }

                        // Only leading spaces are removed, so entries split from "a, b" lose the
                        // space after the comma, while trailing spaces stay.
                        name = name.TrimStart(' ');

                        var childItem = new TransformChildItem(FindElementType(external+ "Actor", "Actor"),name);
                        childItem.Parent = parent;
                        parent.ChildItems.Add(childItem);
                    }
                }
                else if (child.Name.Equals("Invokes"))
                {
                    var invokes = child.InnerText.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (var invoke in invokes)
                    {
                        var name = invoke;
                        var external = "";

                        if (invoke.Contains(":"))
                        {
                            name = invoke.Split(':')[0];
                            external = invoke.Split(':')[1];
                        }

                        name = name.TrimStart(' ');

                        var childItem = new TransformChildItem(FindElementType(external + "UseCase", "UseCase"),name);
                        childItem.Parent = parent;
                        parent.ChildItems.Add(childItem);
                    }
                }
            }
        }

        /// <summary>
        /// Looks for an enum member whose name equals searchedType exactly, so prefix External plus
        /// Actor gives ExternalActor if such a member exists; otherwise the default stereotype is
        /// converted.
        /// </summary>
        private static ElementTypes FindElementType(string searchedType, string defaultType)
        {
            foreach (ElementTypes elementType in Enum.GetValues(typeof(ElementTypes)))
            {
                if (elementType.ToString().Equals(searchedType)) return elementType;
            }

            return defaultType.GetElementTypeFromStereotype();
        }

    }
}
