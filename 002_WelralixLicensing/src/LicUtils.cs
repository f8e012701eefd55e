using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Serialization;
using log4net;

namespace Welralix.Licensing
{
	/// <summary>
	/// Загрузка и проверка подписи сертификатов.
	/// </summary>
	internal static class LicUtils
	{
		/// <summary>
		/// Открытый ключ издателя сертификатов (RSA, 2048 бит). Закрытый ключ здесь не хранится.
		/// </summary>
		private const string PublicKeyXml =
			"<RSAKeyValue><Modulus>17OotJ2b2uGlexo4R+Er7MooCADsUvfRmxee3VwHPa4EW3heBZqKVSAhirbaSmImFDoONtHrd/R5evVWwleGtnLiFDbKIjG9AIRBPT366duyjCWUXkK3lBA/2C3blROWRkH4fyppoBDf49CU/td6QDRfJ9Cr+XxJIMVtvlFIZHLZUFwonllP+qcMjADoEEPeutu0PtzyimsCGOrfKicQ8u099gODBLBBkctRFQ1QqapfiVEZrjDK5N8/8afF3c62Q9GZ5xiDFnGXv9gkH4dQjFtUgVi+o4WW/3W2ATfrvO07anNVXqWS3DBxVEdwcOZTq1V0npEo7JN2Wvx91qA4mw==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";

		private static readonly XmlSerializer serializer = new XmlSerializer(typeof(Sertificate));
		private static readonly XmlSerializer featuresSerializer = new XmlSerializer(typeof(Feature[]));

		public static Sertificate LoadSertificate(string path)
		{
			log.DebugFormat("Загрузка сертификата {0}", path);
			using (Stream stream = File.OpenRead(path))
			{
				return (Sertificate)serializer.Deserialize(stream);
			}
		}

		/// <summary>
		/// Подпись (SHA-256, RSA PKCS#1) берётся над XML-записью возможностей сертификата.
		/// </summary>
		public static void VerifySertificate(Sertificate sert)
		{
			if (sert.Signature == null || sert.Signature.Length == 0)
				throw new InvalidOperationException("Сертификат не подписан.");
			using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider())
			{
				rsa.FromXmlString(PublicKeyXml);
				if (!rsa.VerifyData(GetSignedData(sert), "SHA256", sert.Signature))
					throw new InvalidOperationException("Подпись сертификата не верна.");
			}
		}

		/// <summary>
		/// Данные, над которыми берётся подпись: возможности сертификата в записи XmlSerializer.
		/// </summary>
		internal static byte[] GetSignedData(Sertificate sert)
		{
			StringWriter writer = new StringWriter();
			featuresSerializer.Serialize(writer, sert.Features ?? new Feature[0]);
			return Encoding.UTF8.GetBytes(writer.ToString());
		}

		private static ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);
	}
}
