/*
 * Tests certificate loading and the per-feature user counter. FeatureLoaderTests writes
 * XML-serialized Sertificate files into a unique temp folder and checks which features Load adds
 * to a dictionary. LicensingCounterTests records users for a feature through CheckLicensiat and
 * reads the number back with GetUserCount.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Xml.Serialization;
using Welralix.Licensing;
using Xunit;

namespace Welralix.Tests
{
    public class FeatureLoaderTests : IDisposable
    {
        private readonly string dir = Path.Combine(Path.GetTempPath(), "wlx-crt-" + Guid.NewGuid().ToString("N"));

        public FeatureLoaderTests() { Directory.CreateDirectory(dir); }

        public void Dispose() { Directory.Delete(dir, true); }

        /// <summary>
        /// Serialized with XmlSerializer, the same kind of XML that Load fails on when the root
        /// element differs.
        /// </summary>
        private void write(string name, Sertificate sert)
        {
            using (var stream = File.Create(Path.Combine(dir, name)))
                new XmlSerializer(typeof(Sertificate)).Serialize(stream, sert);
        }

        private static Sertificate sertificate(string uri)
        {
            return new Sertificate { Features = new[] { new Feature { Uri = uri, Data = "5" } } };
        }

        [Fact]
        public void CertificatesThatDoNotVerifyAreSkippedAndLoadingGoesOn()
        {
            var foreign = sertificate("welralix/olap");
            // Signed with a newly generated RSA key, the signature is well-formed but does not
            // verify, and the second certificate has no signature at all. Neither certificate adds
            // a feature, and c.txt shows that other file names cause no failure.
            using (var rsa = new RSACryptoServiceProvider(2048))
                foreign.Signature = rsa.SignData(LicUtils.GetSignedData(foreign), "SHA256");
            write("a.crt.xml", foreign);
            write("b.crt.xml", sertificate("welralix/gui"));
            File.WriteAllText(Path.Combine(dir, "c.txt"), "not looked at");

            var features = new Dictionary<string, Feature>();
            FeatureLoader.Load(features, dir);

            Assert.Empty(features);
        }

        [Fact]
        public void AFileThatIsNoCertificateStopsTheLoading()
        {
            // A bad signature is skipped, but XML with another root element fails to deserialize,
            // and that exception escapes Load.
            File.WriteAllText(Path.Combine(dir, "x.crt.xml"), "<other/>");
            Assert.Throws<InvalidOperationException>(() => FeatureLoader.Load(new Dictionary<string, Feature>(), dir));
        }
    }

    public class LicensingCounterTests
    {
        private readonly LicensingCounter counter = new LicensingCounter();
        private readonly string feature = "welralix/test/" + Guid.NewGuid().ToString("N");

        [Fact]
        public void LimitCountsEachUserOnceAndRefusedUserStaysRecorded()
        {
            counter.CheckLicensiat("ann", feature, 2);
            counter.CheckLicensiat("ann", feature, 2);
            counter.CheckLicensiat("bob", feature, 2);
            // With a limit of 2, ann counted twice still counts once, and bob brings the total to
            // 2.
            Assert.Equal(2, counter.GetUserCount(feature));

            Assert.Throws<ApplicationException>(() => counter.CheckLicensiat("cid", feature, 2));
            // cid is refused but still recorded, so the count rises to 3. With the count now above
            // the limit, even ann, who was already counted, is refused.
            Assert.Equal(3, counter.GetUserCount(feature));
            Assert.Throws<ApplicationException>(() => counter.CheckLicensiat("ann", feature, 2));
        }

        [Fact]
        public void AnExpiredUserFreesItsPlace()
        {
            counter.CheckLicensiat("ann", feature, 1);
            // Reflection reaches the private usings map, which maps feature to user to time.
            // Setting ann's time 151 seconds back makes the counter treat ann as expired, so bob
            // fits under the limit of 1.
            var usings = (System.Collections.IDictionary)typeof(LicensingCounter)
                .GetField("usings", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(counter);
            ((Dictionary<string, DateTime>)usings[feature])["ann"] = DateTime.Now.AddSeconds(-151);

            counter.CheckLicensiat("bob", feature, 1);
            Assert.Equal(1, counter.GetUserCount(feature));
        }

        [Fact]
        public void UnlimitedRecordsNoUser()
        {
            // A limit of -1 records no user, so the count stays 0.
            counter.CheckLicensiat("ann", feature, -1);
            counter.CheckLicensiat("bob", feature, -1);
            Assert.Equal(0, counter.GetUserCount(feature));
        }
    }
}
