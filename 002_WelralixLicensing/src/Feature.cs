/*
 * Holds one serializable license feature: a URI written as the XML attribute "uri" and a value
 * written as the element "data". ToString joins the two and logs the result at debug level.
 */
using System;
using System.Text;
using System.Xml.Serialization;
using System.Reflection;
using log4net;

namespace Welralix.Licensing
{
	/// <summary>
	/// Возможность
	/// </summary>
	[Serializable]
	public class Feature
	{
		public Feature()
		{
		}

		static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// Defaults to "welralix/" plus a new Guid in its 32-digit "N" form, so features whose URI
		/// is never set don't share a key.
		/// </summary>
		string uri = "welralix/" + Guid.NewGuid().ToString("N");

		[XmlAttribute("uri")]
		public string Uri
		{
			get
			{
				return uri != null ? uri.Trim() : null;
			}
			set { uri = value; }
		}

		/// <summary>
		/// Defaults to boolean true.
		/// </summary>
		object data = true;

		[XmlElement("data")]
		public object Data
		{
			get { return data; }
			set { data = value; }
		}

		public override string ToString()
	    {
			StringBuilder builder = new StringBuilder();
			builder.Append(uri);
			builder.Append(data);
			log.DebugFormat("ToString {0}", builder.ToString());
			return builder.ToString();
	    }
	}
}
