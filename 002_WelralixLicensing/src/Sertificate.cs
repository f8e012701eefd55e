/*
 * Represents a license certificate that serializes to XML with the root "sertificate". It holds
 * the licensed features as repeated "feature" elements and a "signature" byte array, which
 * XmlSerializer writes as base64 text.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;
using log4net;
using Welralix.Licensing;

namespace Welralix.Licensing
{
	/// <summary>
	/// Сертификат лицензии.
	/// </summary>
	[Serializable]
	[XmlRoot("sertificate")]
	public class Sertificate
	{
		private Feature[] features;
		private byte[] signature;

		[XmlElement("feature")]
		public Feature[] Features
		{
			get { return features; }
			set { features = value; }
		}

		[XmlElement("signature")]
		public byte[] Signature
		{
			get { return signature; }
			set { signature = value; }
		}

		public Sertificate()
		{
		}

		private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
