using System;
using System.Globalization;
using System.Xml;
using System.Xml.Xsl;

namespace Melbevia.Platform.Xml
{
	/// <summary>
	/// Helper class that provides utility methods for XML files
	/// </summary>
	public sealed class XmlHelper
	{
		#region Constructor
		private XmlHelper()
		{}
		#endregion

		#region FindNode Method
		/// <summary>
		/// Method that will locate the xml node based upon the search argument provided.
		/// </summary>
		/// <param name="parentNode">Parent Node object</param>
		/// <param name="searchArg">Name of node to find</param>
		/// <returns>XML Node object that was found</returns>
		public static XmlNode FindNode(XmlNode parentNode, string searchArg)
		{
			XmlNode node = null;

			try
			{
				node = parentNode.SelectSingleNode(searchArg);
			}
			catch(NullReferenceException)
			{
			}

			return node;
		}
		#endregion

		#region FindNodeValue Methods
		/// <summary>
		/// This method will find an element with the name specified in 'searchArg' and it will return the
		/// innertext of the node if it is found, otherwise it will return the default value.
		/// </summary>
		/// <param name="parentNode">Parent Node object</param>
		/// <param name="searchArg">Name of node to find</param>
		/// <param name="defaultValue">Default value to use</param>
		/// <returns>The InnerText of the element if found.</returns>
		public static string FindNodeValue(XmlNode parentNode, string searchArg, string defaultValue)
		{
			string retValue = defaultValue;

			try
			{
				XmlNode node = parentNode.SelectSingleNode( searchArg );

				if (node != null)
				{
					retValue = node.InnerText.ToString();
				}
			}
			catch(NullReferenceException)
			{
			}

			return retValue;
			
		}

		/// <summary>
		/// This method will find an element with the name specified in 'searchArg' and it will return the
		/// innertext of the node if it is found, otherwise it will return string.Empty.
		/// </summary>
		/// <param name="parentNode">Parent Node object</param>
		/// <param name="searchArg">Name of node to find</param>
		/// <returns>The InnerText of the element if found.</returns>
		public static string FindNodeValue(XmlNode parentNode, string searchArg)
		{
			return FindNodeValue(parentNode, searchArg, "");
		}
		#endregion

		#region FindAttributeValue Method
		/// <summary>
		/// This method will find an attribute with the name specified in 'searchArg' and it will return the
		/// innertext of the node if it is found.
		/// </summary>
		/// <param name="parentNode">Parent Node object</param>
		/// <param name="searchArg">Name of node to find</param>
		/// <param name="defaultValue">Default value to use</param>
		/// <returns>The InnerText of the attribute if found.</returns>
		public static string FindAttributeValue(XmlNode parentNode, string searchArg, string defaultValue)
		{
			string retValue = defaultValue;

			try
			{
				XmlAttribute attr = parentNode.Attributes[searchArg];

				if (attr != null)
				{
					retValue = attr.InnerText.ToString();
				}
			}
			catch(NullReferenceException)
			{
			}

			return retValue;
		}
		#endregion

		#region GetNodeText Method
		/// <summary>
		/// This method will return the text of a node stripped of any completely embedded child nodes.
		/// This is a way to extract text INSIDE an RTF node, as the method 'InnerText' and 'InnerXml'
		/// will fail to strip the RTF information out of the text.
		/// </summary>
		/// <param name="currNode">Node currently working with</param>
		/// <returns>Text value of node refered to by currNode</returns>
		public static string GetNodeText(XmlNode currNode)
		{
			string text = "";

			try
			{        
				int index = currNode.InnerXml.IndexOf("<");

				if (index > 0)
				{
					text = currNode.FirstChild.InnerText.TrimEnd();
				}
				else if (index == 0 && currNode.FirstChild.NodeType == XmlNodeType.Element)
				{
					text = "";
				}
				else
				{
					text = currNode.InnerText;
				}
			}
			catch(NullReferenceException)
			{
			}

			return text;
		}
		#endregion

		#region Data Manipulation methods
		#region GetImpliedCurrency Method
		/// <summary>
		/// This method will take an input value and adjust it by 10000.0 as is done with
		/// currency and monetary values.
		/// </summary>
		/// <param name="valueIn">Integer representation of the currency</param>
		/// <returns>Double value of the currency taking into account that its 4 decimal places</returns>
		public static double GetImpliedCurrency(long valueIn)
		{
			try
			{
				return valueIn / 10000.0;
			}
			catch(ArithmeticException)
			{
				return valueIn;
			}
		}
		#endregion

		#region GetISO8601Date Methods
		/// <summary>
		/// This method will translate an ISO 8601 date format into a .NET DateTime object.
		/// This supports both fractional and native ISO 8601 Formats with or without decimals
		/// </summary>
		/// <param name="dateToFormat">ISO8601 Date string to translate</param>
		/// <returns>Date and time representation of the string or a MinValue DateTime object if the translation failed</returns>
		public static DateTime GetISO8601Date(string dateToFormat)
		{
			DateTime val = new DateTime();
			GetISO8601Date(dateToFormat, ref val);

            return val;
        }

        public static bool GetISO8601Date(string dateToFormat, ref DateTime resultDate)
        {
            bool returnValue = false;
			
			if (dateToFormat.Length > 0)
			{
				try
				{
					int decimalIndex = dateToFormat.LastIndexOf(".");
					if (decimalIndex > 0)
					{
						resultDate = DateTime.ParseExact(dateToFormat.Substring(0, decimalIndex), "s", null);
						returnValue = true;
					}
					else
					{
						resultDate = DateTime.ParseExact(dateToFormat, "s", null);
						returnValue = true;
					}
				}
				catch(FormatException)
				{
				}
				catch(ArgumentNullException)
				{
				}
			}

			return returnValue;
		}

		/// <summary>
		/// This method will translate an ISO 8601 date format into a .NET DateTime object.
		/// This supports both fractional and native ISO 8601 Formats with or without decimals
		/// </summary>
		/// <param name="dateToFormat">ISO8601 Date string to translate</param>
		/// <returns>Date and time representation of the string or a MinValue DateTime object if the translation failed</returns>
		public static DateTime GetISO8601MilliDate(string dateToFormat)
		{
			DateTime val = new DateTime();
			GetISO8601MilliDate(dateToFormat, ref val);

            return val;
        }

        public static bool GetISO8601MilliDate(string dateToFormat, ref DateTime resultDate)
        {
			bool returnValue = false;
			
			if (dateToFormat.Length > 0)
			{
				try
				{
					int decimalIndex = dateToFormat.LastIndexOf(".");
					if (decimalIndex > 0)
					{
						DateTime parsedDate = DateTime.ParseExact(dateToFormat.Substring(0, decimalIndex), "s", null);
                        resultDate = parsedDate.AddMilliseconds(double.Parse("0." + dateToFormat.Substring(decimalIndex + 1), CultureInfo.InvariantCulture) * 1000.0);
						returnValue = true;
					}
					else
					{
						resultDate = DateTime.ParseExact(dateToFormat, "s", null);
						returnValue = true;
					}
				}
				catch(FormatException)
				{
				}
				catch(ArgumentNullException)
				{
				}
			}

			return returnValue;		
		}

		#endregion
		#endregion
	}
}
