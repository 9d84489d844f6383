using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace SurePassClassLib.Saml2Util
{
    public class Helper
    {
        /// <summary>
        /// A self-signed server certificate for the common name and alternative DNS names, valid
        /// for the given years, exported as PFX under the password with the friendly name on its
        /// key. Null with a trace on failure. Built with BouncyCastle, which also runs under Mono.
        /// </summary>
        public static byte[] BuildSelfSignedServerSaml2Pfx(string org, string commonName, string friendlyName,
            List<string> altSubjectName, string password, int years, out string trace)
        {
            try
            {
                var random = new SecureRandom();
                var keyGenerator = new RsaKeyPairGenerator();
                keyGenerator.Init(new KeyGenerationParameters(random, 2048));
                AsymmetricCipherKeyPair keys = keyGenerator.GenerateKeyPair();

                // X509Name parses this string, so a comma or equals sign inside org or commonName
                // changes the name's fields.
                var subject = new X509Name($"O={org}, CN={commonName}");
                var generator = new X509V3CertificateGenerator();
                // Serial from 1 to 2^63, so never zero or negative.
                generator.SetSerialNumber(new BigInteger(63, random).Add(BigInteger.One));
                generator.SetIssuerDN(subject);
                generator.SetSubjectDN(subject);
                DateTime now = DateTime.UtcNow;
                // Backdated five minutes so a machine whose clock runs slightly behind still sees
                // the certificate as valid.
                generator.SetNotBefore(now.AddMinutes(-5));
                // Zero years gives a certificate that expires as it is made.
                generator.SetNotAfter(now.AddYears(years));
                generator.SetPublicKey(keys.Public);
                // A null list counts as empty; each name goes in as a DNS name.
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false,
                    new GeneralNames((altSubjectName ?? new List<string>()).Select(name => new GeneralName(GeneralName.DnsName, name)).ToArray()));
                generator.AddExtension(X509Extensions.KeyUsage, false, new KeyUsage(KeyUsage.DigitalSignature | KeyUsage.KeyEncipherment));
                X509Certificate cert = generator.Generate(new Asn1SignatureFactory("SHA256WITHRSA", keys.Private, random));

                Pkcs12Store store = new Pkcs12StoreBuilder().Build();
                // The friendly name is the alias the key and its certificate are stored under in
                // the PFX.
                store.SetKeyEntry(friendlyName, new AsymmetricKeyEntry(keys.Private), new[] { new X509CertificateEntry(cert) });
                using (var pfx = new MemoryStream())
                {
                    // A null password throws here and ends in the catch below.
                    store.Save(pfx, password.ToCharArray(), random);
                    trace = $"Certificate {commonName} created.";
                    return pfx.ToArray();
                }
            }
            catch (Exception e)
            {
                // Only the message reaches the trace; the stack and inner exceptions are dropped.
                trace = "Error creating certificate " + commonName + ". Error=" + e.Message;
                return null;
            }
        }
    }
}
