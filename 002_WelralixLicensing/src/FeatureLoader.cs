/*
 * Reads each "*.crt.xml" file in a directory as a certificate, verifies it through LicUtils and
 * adds its features to the caller's dictionary, keyed by URI. If registering a certificate throws
 * InvalidOperationException, the error is logged and loading goes on with the next file.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Xml.Serialization;
using System.IO;
using log4net;

namespace Welralix.Licensing
{
	/// <summary>
	/// Загрузчик возможностей.
	/// </summary>
	public class FeatureLoader
	{
		private static void register(IDictionary<string, Feature> features, Feature feature)
		{
			log.DebugFormat("Регистрация возможности {0}", feature.Uri);
			// The first feature registered for a URI wins, and later duplicates from any
			// certificate are ignored.
			if (!features.ContainsKey(feature.Uri))
				features[feature.Uri] = feature;
		}

		private static void register(IDictionary<string, Feature> features, Sertificate sert)
		{
			log.DebugFormat("Регистрация сертификата");
			
			// Verification runs before any feature is added, so if it throws, none of this
			// certificate's features are registered.
			LicUtils.VerifySertificate(sert);

			foreach (Feature feature in sert.Features)
			{
				register(features, feature);
			}
		}

		public static void Load(System.Collections.Generic.IDictionary<string, Feature> features, string directoryName)
		{
			log.DebugFormat("Загрузка сертификатов из директории {0}", directoryName);
			string[] sertificates = Directory.GetFiles(directoryName, "*.crt.xml");
			foreach (string name in sertificates)
			{
				Sertificate sert = LicUtils.LoadSertificate(name);
				try
				{
					register(features, sert);
				}
				catch (InvalidOperationException ex)
				{
					log.Error("Ошибка при регистрации сертификата '" + name + "'", ex);
				}
			}
		}

		private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
