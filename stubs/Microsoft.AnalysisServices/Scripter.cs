// Stand-in for Analysis Management Objects (AMO), which no registry serves: writes objects as an
// XMLA Create command, each object with its settings and everything under it.
using System;
using System.Collections;
using System.Data;
using System.Globalization;
using System.Reflection;
using System.Xml;

namespace Microsoft.AnalysisServices
{
    public class Scripter
    {
        private const string Engine = "http://schemas.microsoft.com/analysisservices/2003/engine";

        /// <summary>Writes a Create command for each object, with all the objects under it.</summary>
        public void ScriptCreate(MajorObject[] objects, XmlWriter writer, bool createDependents)
        {
            // The createDependents flag is ignored here: every object is written with all the
            // objects under it, whereas AMO writes dependent objects only when the flag is true.
            foreach (MajorObject item in objects)
            {
                writer.WriteStartElement("Create", Engine);
                writer.WriteStartElement("ObjectDefinition", Engine);
                WriteObject(writer, item.GetType().Name, item);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        private static void WriteObject(XmlWriter writer, string element, object value)
        {
            writer.WriteStartElement(element, Engine);
            if (element != value.GetType().Name)
                writer.WriteAttributeString("type", value.GetType().Name);
            foreach (PropertyInfo property in value.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (property.GetIndexParameters().Length > 0 || property.IsDefined(typeof(LinkAttribute), true))
                    continue;
                WriteValue(writer, property.Name, property.GetValue(value, null));
            }
            writer.WriteEndElement();
        }

        private static void WriteValue(XmlWriter writer, string element, object value)
        {
            if (value == null)
                return;
            if (value is string || value is Enum || value.GetType().IsPrimitive)
            {
                writer.WriteElementString(element, Engine, Convert.ToString(value, CultureInfo.InvariantCulture));
            }
            else if (value is DataSet)
            {
                writer.WriteStartElement(element, Engine);
                ((DataSet)value).WriteXmlSchema(writer);
                writer.WriteEndElement();
            }
            else if (value is IEnumerable)
            {
                IEnumerator items = ((IEnumerable)value).GetEnumerator();
                if (!items.MoveNext())
                    return;
                writer.WriteStartElement(element, Engine);
                do
                {
                    WriteObject(writer, items.Current.GetType().Name, items.Current);
                } while (items.MoveNext());
                writer.WriteEndElement();
            }
            else
            {
                WriteObject(writer, element, value);
            }
        }
    }
}
