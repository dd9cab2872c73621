using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace Talmero.App
{
    /// <summary>
    /// Accepts a server certificate only if a chain can be built for it, with revocation checking
    /// turned off; empty or unparsable data is rejected.
    /// </summary>
    public class BypassCertificateHandler : CertificateHandler
    {
        protected override bool ValidateCertificate(byte[] certificateData)
        {
            if (certificateData == null || certificateData.Length == 0)
                return false;

            try
            {
                using (var certificate = new X509Certificate2(certificateData))
                using (var chain = new X509Chain())
                {
                    // Without NoCheck, chain building may fail whenever revocation lists cannot be
                    // fetched.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.NoCheck;
                    return chain.Build(certificate);
                }
            }
            catch (CryptographicException)
            {
                return false;
            }
        }
    }

}
