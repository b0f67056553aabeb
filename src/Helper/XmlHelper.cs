/*
 * Reads typed values out of XML relative to a shared current node, DataSource, which callers set
 * first by parsing an XML string or by passing in a node. GetString treats a path starting with
 * '@' as an attribute of that node and any other path as an XPath query, falling back to the given
 * default when nothing matches. The other getters parse that string into a number, list, enum or
 * game type. Two loaders return whole documents, one from the content pipeline and one from a file
 * on disk.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using Melkhior.Iso;
using Microsoft.Xna.Framework.Content;
using Path = System.IO.Path;

namespace Melkhior.Helper
{
	public static class XmlHelper
	{
		#region Static Fields

		private static XmlDocument _xml;

		public static XmlNode DataSource { get; set; }

		#endregion

		#region Static Methods

		public static void SetDataSource(string xmlString, string rootNode)
		{
			_xml = new XmlDocument();
			// With no resolver, external DTDs or entities referenced by the text are not fetched
			// during LoadXml.
			_xml.XmlResolver = null;
			_xml.LoadXml(xmlString);

			// SelectSingleNode returns null when rootNode does not match, and every getter would
			// then fail on DataSource.
			DataSource = _xml.SelectSingleNode(rootNode);
		}

		public static void SetDataSource(XmlNode node)
		{
			DataSource = node;
		}

		public static XmlNodeList GetNodes(string path)
		{
			return DataSource.SelectNodes(path);
		}

		public static string GetString(string path, string defaultValue)
		{
			var returnValue = defaultValue;

			if (path.StartsWith("@"))
			{
				// Every '@' is removed from the path, so "@width" reads the width attribute of
				// DataSource itself, not of a child node.
				if (DataSource.Attributes[path.Replace("@", "")] != null)
				{
					returnValue = DataSource.Attributes[path.Replace("@", "")].InnerText;
				}
			}
			else
			{
				var xmlNode = DataSource.SelectSingleNode(path);

				if (xmlNode != null)
				{
					returnValue = xmlNode.InnerText;
				}
			}
			
			return returnValue;
		}

		public static List<string> GetStringList(string path, string defaultValue)
		{
			// Splitting on single spaces keeps empty entries, so "a  b" yields three items with an
			// empty one in the middle.
			var coords = GetString(path, defaultValue).Split(' ');
			var coordList = new List<string>();

			for (var i = 0; i < coords.Length; i++)
			{
				coordList.Add(coords[i]);
			}

			return coordList;
		}

		public static bool GetBool(string path, bool defaultValue)
		{
			// The default goes through the same parse. Only a present but unparseable value
			// throws, such as "yes" for a bool.
			return bool.Parse(GetString(path, defaultValue.ToString()).ToLower());
		}

		public static int GetInt(string path, int defaultValue)
		{
			return int.Parse(GetString(path, defaultValue.ToString()));
		}

		public static int[] GetIntArray(string path, string defaultValue)
		{
			var coords = GetString(path, defaultValue).Split(' ');
			var coordValues = new int[coords.Length];
			for (var i = 0; i < coords.Length; i++)
			{
				// Values must be separated by exactly one space. "1 2 3" gives {1, 2, 3}, but a
				// doubled space makes int.Parse throw on the empty piece.
				coordValues[i] = int.Parse(coords[i]);
			}

			return coordValues;
		}

		public static float GetFloat(string path, float defaultValue)
		{
			// Using the invariant culture on both sides keeps '.' as the decimal point whatever
			// the system locale.
			return float.Parse(GetString(path, defaultValue.ToString(CultureInfo.InvariantCulture)), CultureInfo.InvariantCulture);
		}

		public static Point2 GetPoint2(string path, string defaultValue)
		{
			return new Point2(GetString(path, defaultValue));
		}

		public static Point3 GetPoint3(string path, string defaultValue)
		{
			return new Point3(GetString(path, defaultValue));
		}

		public static Size2 GetSize2(string path, string defaultValue)
		{
			return new Size2(GetString(path, defaultValue));
		}

		public static Size3 GetSize3(string path, string defaultValue)
		{
			return new Size3(GetString(path, defaultValue));
		}

		public static Range GetRange(string path, string defaultValue)
		{
			return new Range(GetString(path, defaultValue));
		}

		public static RangeFloat GetRangeFloat(string path, string defaultValue)
		{
			return new RangeFloat(GetString(path, defaultValue));
		}

		public static RGB GetRGB(string path, string defaultValue)
		{
			return new RGB(GetString(path, defaultValue));
		}

		public static object GetEnum(string path, Type enumType, string defaultValue)
		{
			// Enum.Parse here is case-sensitive and throws for a name not in enumType. Callers
			// must cast the returned object.
			return Enum.Parse(enumType, GetString(path, defaultValue));
		}

		public static XmlDocument GetXmlResourceContent(string path)
		{
            // Content pipeline names are relative to its root, and Data/ is prefixed to every
            // path.
            path = "Data/" + path;
            return GraphicsManager.ContentObject.Load<XmlDocument>(path);
        }

        public static XmlDocument GetXmlResourceContentFromFile(string filePath)
        {
            if (File.Exists(filePath))
            {
                try
                {
                    var doc = new XmlDocument();
                    doc.XmlResolver = null;
                    doc.Load(filePath);
                    return doc;
                }
                catch
                {
                    // Any load failure, such as malformed XML, is replaced by this message, so the
                    // original exception's detail is lost.
                    throw new Exception("Data file corruption detected");
                }
            }
            else
            {
                throw new Exception("File not found");
            }
        }

        #endregion
    }
}
