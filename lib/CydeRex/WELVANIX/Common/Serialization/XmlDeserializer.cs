using System;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace WELVANIX.Common.Serialization
{
    /// <summary>
    /// Reads a serialized property set: the root element names the class (its full name), each
    /// child element one of its static properties, e.g.
    /// &lt;CydeRex.Settings.Shared&gt;&lt;StoreNumber&gt;1&lt;/StoreNumber&gt;&lt;/CydeRex.Settings.Shared&gt;.
    /// The class's properties are set as it reads; it returns the class.
    /// </summary>
    public class XmlDeserializer : IDisposable
    {
        /// <summary>When set, a property that is unknown or can't take its value is skipped.</summary>
        public bool IgnoreCreationErrors { get; set; }

        public object Deserialize(string xml)
        {
            var root = XElement.Parse(xml);
            string typeName = root.Name.LocalName;
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName, false)).FirstOrDefault(t => t != null);
            if (type == null)
                throw new TypeLoadException("Unknown property set " + typeName);
            foreach (var e in root.Elements())
            {
                try
                {
                    PropertyInfo p = type.GetProperty(e.Name.LocalName, BindingFlags.Public | BindingFlags.Static);
                    if (p == null)
                        throw new MissingMemberException(typeName, e.Name.LocalName);
                    object value = TypeDescriptor.GetConverter(p.PropertyType).ConvertFromString(null, CultureInfo.InvariantCulture, e.Value);
                    p.SetValue(null, value, null);
                }
                catch (Exception)
                {
                    if (!IgnoreCreationErrors) throw;
                }
            }
            return type;
        }

        public void Dispose()
        {
        }
    }
}
