using System.Xml;

namespace CydeRex.Lib
{
    /// <summary>
    /// The appSettings of a config file (&lt;add key="..." value="..."/&gt;), read without the
    /// configuration system the handheld's framework lacks.
    /// </summary>
    public class SimpleConfig
    {
        private XmlDocument _doc = new XmlDocument();

        public SimpleConfig(string path)
        {
            _doc.Load(path);
        }

        /// <summary>The value of key, or null when the file has none.</summary>
        public string GetString(string key)
        {
            XmlElement add = (XmlElement)_doc.SelectSingleNode(string.Format("//appSettings/add[@key='{0}']", key));
            return add == null ? null : add.GetAttribute("value");
        }
    }
}
