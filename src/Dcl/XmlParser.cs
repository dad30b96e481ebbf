namespace DRAVEVIO.Robotics.Dcl
{
    #region Namespace Using Directives
    using System;
    using System.Xml;
    #endregion

    /// <summary>
    /// Helper class to traverse a XML document.
    /// </summary>
    internal abstract class XmlParser
    {
        #region Private constructor

        /// <summary>
        /// Private constructor to declare this class abstract. 
        /// </summary>
        private XmlParser()
        {
        }

        #endregion

	    
	    
	    
	    	#region Internal operations

		//---------------------------

        /// <summary>
        /// Start with the current node and and continue to scan the members in the document 
        /// for an element with the matching name.
        /// </summary>
        /// <param name="reader">The XmlTextReader to operate on.</param>
        /// <param name="name">Element name to find.</param>
        /// <param name="result">Reference to the element text contents.</param>
        /// <returns>true if found, otherwise false.</returns>
        public static bool FindElement(XmlTextReader reader, string name, out string result)
		{
			// The scan moves forward from the reader's current position and consumes nodes as it
			// goes. A second call therefore continues after the previous match instead of starting
			// over.
			bool found = false;
			result = string.Empty;
			try
			{
				while (!found && reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == name)
						{
							found = true;
							// ReadString returns only the element's text content and moves the
							// reader past it. An element with child elements yields just the text
							// read up to the first child.
							result = reader.ReadString();
							break;
						}
					}
				}
			} 
			catch (Exception e) 
			{
			    // Malformed XML is traced, not thrown. The caller then sees false, or true with
			    // whatever was read before the error.
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", e); 
			}
  
            return found;
		}

		//---------------------------

        /// <summary>
        /// Start with the current node and and continue to scan the members in the document 
        /// for an element with the matching name in the list.
        /// </summary>
        /// <param name="reader">The XmlTextReader to operate on.</param>
        /// <param name="names">Element name to find.</param>
        /// <param name="result">Reference to the element text contents.</param>
        /// <returns>true if found, otherwise false.</returns>
        public static bool FindElement(XmlTextReader reader, string[] names, out string result)
		{
			bool found = false;
			result = string.Empty;
			try
			{
				while (!found && reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						// The first name in the list that matches the current element wins. Order
						// matters only when names repeat.
						for (int i = 0; i < names.Length; i++)
							if (reader.Name == names[i])
							{
								found = true;
								result = reader.ReadString();
								break;
							}
					}
				}
			} 
			catch (Exception e) 
			{
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", e); 
			}
  
            return found;
		}

		//---------------------------

        /// <summary>
        /// Start with the current node and and continue to scan the members in the document 
        /// for an element with the matching name.
        /// </summary>
        /// <param name="reader">The XmlTextReader to operate on.</param>
        /// <param name="name">Element name to find.</param>
        /// <param name="attribute">The name of the attribute to find.</param>
        /// <param name="result">Reference to the attribute string value.</param>
        /// <returns>true if found, otherwise false.</returns>
        public static bool FindElement(XmlTextReader reader, string name, string attribute, 
					 out string result)
		{
			bool found = false;
			result = string.Empty;
			try
			{
				while (!found && reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						if (reader.Name == name)
						{
							found = true;
							// GetAttribute returns null, not an empty string, when the attribute
							// is absent. In that case found is still true.
							result = reader.GetAttribute(attribute);
							break;
						}
					}
				}
			} 
			catch (Exception e) 
			{
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", e); 
			}
  
            return found;
		}

		//---------------------------

        /// <summary>
        /// Start with the current node and and continue to scan the members in the document 
        /// for an element with the matching name in the list.
        /// </summary>
        /// <param name="reader">The XmlTextReader to operate on.</param>
        /// <param name="names">Element name to find.</param>
        /// <param name="attribute">The name of the attribute to find.</param>
        /// <param name="result">Reference to the attribute string value.</param>
        /// <returns>true if found, otherwise false.</returns>
        public static bool FindElement(XmlTextReader reader, string[] names, string attribute, 
					 out string result)
		{
			bool found = false;
			result = string.Empty;
			try
			{
				while (!found && reader.Read())
				{
					if (reader.NodeType == XmlNodeType.Element)
					{
						for (int i = 0; i < names.Length; i++)
							if (reader.Name == names[i])
							{
								found = true;
								result = reader.GetAttribute(attribute);
								break;
							}
					}
				}
			} 
			catch (Exception e) 
			{
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "FindElement", e); 
			}
  
            return found;
		}

		//---------------------------

        /// <summary>
        /// Creates an XmlTextReader to be used to query XML fragments sent to us from RobAPI.
        /// </summary>
        /// <param name="xmlfragment">A valid XML text.</param>
        /// <returns>An XmlTextReader that is ready to make queries.</returns>
        public static XmlTextReader CreateReader(string xmlfragment)
		{
		    XmlTextReader reader = null;
			try
			{
				// An empty fragment gives a null reader rather than an exception. A null string
				// throws, and that exception is traced here. Callers must check the result for
				// null.
				if (xmlfragment.Length > 0)
				{
					// The empty context has no namespace manager, so the fragment is parsed as a
					// whole document.
					XmlParserContext context = new XmlParserContext(null, null, null, XmlSpace.None);
				    reader = new XmlTextReader(xmlfragment, XmlNodeType.Document, context);
					if (reader != null)
					{
						reader.WhitespaceHandling = WhitespaceHandling.None;
						// A null resolver stops the reader from fetching external DTDs or entities
						// named in controller replies.
						reader.XmlResolver = null;
					}
				}
			} 
			catch (Exception e) 
			{
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "CreateReader", e); 
			}
  
            return reader;
		}
  
        /// <summary>
        /// Extracts an XML element from an XML text.
        /// </summary>
        /// <param name="info">A valid XmlText.</param>
        /// <param name="name">The name of the element.</param>
        /// <returns>The element contents.</returns>
        public static string GetElement(string info, string name)
		{
			string result = string.Empty;
			// The reader is closed in the finally block, whether or not the element was found.
			XmlTextReader reader = CreateReader(info);
			try
			{
				if (reader != null)
					FindElement(reader, name, out result);
			} 
			catch (Exception e) 
			{
			    ExceptionHelp.TraceUnhandledSystemExceptions("Dcl.Controller/XmlParser.cs", "GetElement", e); 				
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			// The result is an empty string when the text is empty, unparseable, or has no such
			// element.
			return result;
		}

        #endregion
    }
}
