using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace SurePassClassLib.Saml2Util
{
    public class Helper
    {
        /// <summary>
        /// A self-signed server certificate for the common name and alternative DNS names, valid
        /// for the given years, exported as PFX under the password. Null with a trace on failure.
        /// </summary>
        public static byte[] BuildSelfSignedServerSaml2Pfx(string org, string commonName, string friendlyName,
            List<string> altSubjectName, string password, int years, out string trace)
        {
            try
            {
                using (RSA rsa = RSA.Create(2048))
                {
                    var request = new CertificateRequest(new X500DistinguishedName($"CN={commonName}, O={org}"),
                        rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                    var altNames = new SubjectAlternativeNameBuilder();
                    foreach (string name in altSubjectName ?? new List<string>())
                        altNames.AddDnsName(name);
                    request.CertificateExtensions.Add(altNames.Build());
                    request.CertificateExtensions.Add(new X509KeyUsageExtension(
                        X509KeyUsageFlags.DigitalSignature | X509KeyUsageFlags.KeyEncipherment, false));

                    DateTimeOffset now = DateTimeOffset.UtcNow;
                    using (X509Certificate2 cert = request.CreateSelfSigned(now.AddMinutes(-5), now.AddYears(years)))
                    {
                        cert.FriendlyName = friendlyName;
                        trace = $"Certificate {commonName} created.";
                        return cert.Export(X509ContentType.Pfx, password);
                    }
                }
            }
            catch (Exception e)
            {
                trace = "Error creating certificate " + commonName + ". Error=" + e.Message;
                return null;
            }
        }
    }
}
