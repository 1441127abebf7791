using System;
using System.Collections.Generic;
using System.Xml;
using System.Globalization;

namespace DownloadManager
{
	/// <summary>
	/// Static helpers for reading and building XmlDocument trees. The private constructor below
	/// means the class is only used through its static members.
	/// </summary>
	public class XmlUtil
	{
		private XmlUtil() { }

		#region Common XML Methods

		/// <summary>
		/// Loads xml from the specified filename
		/// </summary>
		/// <param name="filename">path to the xml file</param>
		public static XmlNode LoadXmlFile( string filename )
		{
			XmlDocument xmldoc = new XmlDocument();
			// With no resolver, loading never fetches external DTDs or entity files that the
			// document refers to.
			xmldoc.XmlResolver = null;

			// A null or empty path returns null instead of throwing. A missing file or malformed
			// XML still throws from Load.
			if( string.IsNullOrEmpty( filename ) )
			{
				return null;
			}

			xmldoc.Load( filename );
			return GetRootXmlNode( xmldoc );
		}

		/// <summary>
		/// Loads xml from a string
		/// </summary>
		/// <param name="xmlString">Xml string children</param>
		public static XmlNode LoadXmlFromText( string xmlString )
		{
			XmlDocument xmldoc = new XmlDocument();
			xmldoc.XmlResolver = null;
			xmldoc.LoadXml( xmlString );
			return GetRootXmlNode( xmldoc );
		}

		/// <summary>
		/// Checks only the document's direct children. Names are compared case-sensitively.
		/// </summary>
		public static XmlNode FindNodeInRoot( XmlDocument doc, string nodeName )
		{
			if( doc == null )
			{
				return null;
			}

			for( int i=0; i<doc.ChildNodes.Count; ++i )
			{
				if( string.Compare( doc.ChildNodes[i].Name, nodeName )==0 )
				{
					return doc.ChildNodes[i];
				}
			}

			return null;
		}

		/// <summary>
		/// Depth-first search: each child is tested, then its whole subtree, before moving to the
		/// next sibling. A match deep under an earlier child therefore wins over a later direct
		/// child. A null node returns null.
		/// </summary>
		public static XmlNode FindNode( XmlNode node, string nodeName )
		{
			if( node == null )
			{
				return null;
			}

			for( int i=0; i<node.ChildNodes.Count; ++i )
			{
				if( string.Compare( node.ChildNodes[i].Name, nodeName )==0 )
				{
					return node.ChildNodes[i];
				}

				XmlNode childNode = FindNode( node.ChildNodes[i], nodeName );
				if( childNode != null )
				{
					return childNode;
				}
			}

			return null;
		}

		/// <summary>
		/// Given an XmlNode returns the highest level root node
		/// </summary>
		public static XmlNode GetRootXmlNode( XmlNode node )
		{
			if( node == null )
			{
				throw new ArgumentNullException( "node", "Invalid XmlNode" );
			}

			// Any other node is redirected to its owner document, so the result is always the
			// XmlDocument itself and never its document element.
			if( node.NodeType != XmlNodeType.Document )
			{
				return GetRootXmlNode( node.OwnerDocument );
			}

			for( int i=0; i<node.ChildNodes.Count; ++i )
			{
				// skip declaration and processing instructions
				if(	( node.ChildNodes[i].NodeType != XmlNodeType.XmlDeclaration ) &&
					( node.ChildNodes[i].NodeType != XmlNodeType.ProcessingInstruction ) )
				{
					return node;
				}
			}

			return node;
		}

		/// <summary>
		/// Get a child node from the rootnode with the childName
		/// Caution: Name collision can occur if there are children nodes with identical child names
		/// </summary>
		public static XmlNode GetChildNode( XmlNode rootNode, string childName )
		{
			if( rootNode == null )
			{
				throw new ArgumentNullException( "rootNode", "Invalid root XmlNode" );
			}

			// Same depth-first order as FindNode, but a null root throws instead of returning
			// null. Returns null when nothing matches.
			for( int i=0; i<rootNode.ChildNodes.Count; ++i )
			{
				if( rootNode.ChildNodes[i].Name == childName )
				{
					return rootNode.ChildNodes[i];
				}
				else if( ( rootNode.ChildNodes[i].ChildNodes != null ) && ( rootNode.ChildNodes[i].ChildNodes.Count > 0 ) )
				{
					XmlNode childNode = GetChildNode( rootNode.ChildNodes[i], childName );
					if( childNode != null )
					{
						return childNode;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Overloaded, retrieves the node with the childAttrName that has the attribute childAttrValue
		/// </summary>
		public static XmlNode GetChildNode( XmlNode rootNode, string childAttrName, string childAttrValue )
		{
			if( rootNode == null )
			{
				throw new ArgumentNullException( "rootNode", "Invalid root XmlNode" );
			}

			for( int i=0; i<rootNode.ChildNodes.Count; ++i )
			{
				if( GetAttributeValue( rootNode.ChildNodes[i], childAttrName ) == childAttrValue )
				{
					return rootNode.ChildNodes[i];
				}
				else if( ( rootNode.ChildNodes != null ) && ( rootNode.ChildNodes.Count > 0 ) )
				{
					XmlNode childNode = GetChildNode( rootNode.ChildNodes[i], childAttrName, childAttrValue );
					if( childNode != null )
					{
						return childNode;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// From an Xml Node retrieves the attribute value of the input attribute name
		/// </summary>
		/// <returns>Returns an empty string if attribute can't be found</returns>
		public static string GetAttributeValue( XmlNode node, string attrName )
		{
			// A null node, a node without attributes such as text, and an absent attribute all
			// give "". Callers cannot tell a missing attribute from an empty one.
			if( node == null || node.Attributes == null )
			{
				return "";
			}

			for( int i=0; i<node.Attributes.Count; ++i )
			{
				if( string.Compare( node.Attributes[i].Name, attrName )==0 )
				{
					if( node.Attributes[i].Value != null )
					{
						return node.Attributes[i].Value;
					}
					else
					{
						return "";
					}
				}
			}

			return "";
		}

		/// <summary>
		/// Given an XML reader returns the attribute value
		/// </summary>
		public static string GetAttributeValue( XmlReader reader, string attrName )
		{
			string value = reader.GetAttribute( attrName );
			if( value != null )
			{
				return value;
			}
			else
			{
				return "";
			}
		}

		/// <summary>
		/// Given an Xml Node that has a value attribute in the format
		/// value="X" this method returns X as a floating point value
		/// </summary>
		public static float GetXmlFloatValue( XmlNode node )
		{
			string value = GetAttributeValue( node, "value" );
			// Invariant culture means "1.5" parses the same on systems whose decimal separator is
			// a comma. A missing attribute reads as "" and throws FormatException.
			float fValue = Convert.ToSingle( value, NumberFormatInfo.InvariantInfo ); // This is the formatting for XML.

			return fValue;
		}

		public static int GetXmlIntValue( XmlNode node )
		{
			string value = GetAttributeValue( node, "value" );
			// Parsed with the current culture, not the invariant one used for floats. "" throws
			// FormatException.
			int iValue = Convert.ToInt32( value );

			return iValue;
		}

		#endregion

		#region Xml Creation methods

		public static XmlDocument CreateXmlDocument()
		{
			XmlDocument doc = new XmlDocument();

			// DocumentElement is null on a new document, so the declaration is appended and
			// becomes the first child.
			XmlNode rootNode = doc.CreateXmlDeclaration( "1.0", "UTF-8", null );
			doc.InsertBefore( rootNode, doc.DocumentElement );

			return doc;
		}

		/// <summary>
		/// For a specified xml node gets the associated Xml document. 
		/// </summary>
		public static XmlDocument GetXmlDocument( XmlNode node )
		{
			if( node == null )
			{
				throw new ArgumentNullException( "node", "Invalid root XmlNode" );
			}

			// The cast handles the case where the node is the document itself, because a document
			// has no OwnerDocument.
			XmlDocument doc = node as XmlDocument;
			if( doc == null )
			{
				doc = node.OwnerDocument;
			}
			return doc;
		}

		/// <summary>
		/// Creates a parent xml node with the specified name
		/// </summary>
		public static XmlNode CreateParentNode( XmlDocument doc, string nodeName )
		{
			XmlNode parentNode = doc.CreateElement( nodeName );
			// A document allows only one element child, so a second call on the same document
			// throws.
			doc.AppendChild( parentNode );
			return parentNode;
		}

		/// <summary>
		/// Creates a child xml node with the specified parent an name
		/// </summary>
		public static XmlNode CreateChildNode( XmlNode parentNode, string childNodeName )
		{
			XmlDocument doc = GetXmlDocument( parentNode );

			XmlNode childNode = doc.CreateElement( childNodeName );
			parentNode.AppendChild( childNode );

			return childNode;
		}

		/// <summary>
		/// Adds the specified name and value as an attribute eg. name="value"
		/// </summary>
		public static void AddAttribute( XmlNode node, string name, string value )
		{
			XmlDocument doc = GetXmlDocument( node );

			XmlAttribute attribute = doc.CreateAttribute( name );
			attribute.Value = value;

			node.Attributes.Append( attribute );
		}

		public static void AddAttribute( XmlNode node, List<string> names, List<string> values )
		{
			XmlDocument doc = GetXmlDocument( node );

			// Names and values are paired by index. values needs at least names.Count entries, and
			// any extra values are ignored.
			for( int i=0; i<names.Count; ++i )
			{
				XmlAttribute attribute = doc.CreateAttribute( names[i] );
				attribute.Value = values[i];
				node.Attributes.Append( attribute );
			}
		}

		#endregion
	}
}
