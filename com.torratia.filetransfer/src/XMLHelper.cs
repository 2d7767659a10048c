using System;
using System.Collections.Generic;
#if(NOTWINDOWS)
#endif
#if(!NOTWINDOWS)
using System.Windows.Forms;
#endif
using System.Xml;
using com.torratia.emaillibrary;

namespace com.torratia.filetransfer
{
    public class XMLHelper
    {
        public static XmlNode FindChildNode(XmlNode xmlNode, String childNodeName)
        {
            XmlNodeList xmlNodeList = xmlNode.ChildNodes;
            foreach (XmlNode childNode in xmlNodeList)
            {
                if (String.Compare(childNode.Name, childNodeName, true) == 0)
                    return childNode;
            }
            return null;
        }

        public static void AddNameValueAttribute(XmlDocument xmlDocument, XmlNode xmlNode, String name, String value)
        {
            XmlAttribute xmlAttribute = xmlDocument.CreateAttribute(name);
            xmlAttribute.Value = value;
            xmlNode.Attributes.Append(xmlAttribute);
        }

        public static XmlElement AddElement(XmlDocument xmlDocument, XmlElement xmlElement, String nodeName, String innerText)
        {
            XmlElement node = xmlDocument.CreateElement(nodeName);
            node.InnerText = innerText;
            xmlElement.AppendChild(node);
            return node;
        }

        public static void ExtractDirectoryFilesfromXML(XmlNode node, ref List<FileDirectoryInfo> directories, ref List<FileDirectoryInfo> files)
        {
            XmlNodeList childNodes = node.ChildNodes;
            foreach (XmlNode childNode in childNodes)
            {
                String name = childNode.Attributes.GetNamedItem("Name").Value;
                long size = 0;
                if (childNode.Attributes.GetNamedItem("Size") != null)
                {
                    size = long.Parse(childNode.Attributes.GetNamedItem("Size").Value);
                }
                DateTime lastModifiedDate = DateTime.Parse(childNode.Attributes.GetNamedItem("LastModified").Value);

                if (childNode.Attributes.GetNamedItem("Type").Value == FileDirectoryType.Directory.ToString())
                {
                    directories.Add(new FileDirectoryInfo(name, size, lastModifiedDate));
                    ExtractDirectoryFilesfromXML(childNode, ref directories, ref files);
                }
                else if (childNode.Attributes.GetNamedItem("Type").Value == FileDirectoryType.File.ToString())
                {
                    files.Add(new FileDirectoryInfo(name, size, lastModifiedDate));
                }
            }
        }
    }
}
