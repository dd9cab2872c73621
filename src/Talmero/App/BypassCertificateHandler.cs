using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using UnityEngine.Networking;

namespace Talmero.App
{
    /// <summary>
    /// Accepts a server certificate only if a chain can be built for it and none of it is revoked;
    /// empty or unparsable data is rejected.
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
                    // A revoked certificate fails the chain; a revocation list that cannot be
                    // fetched leaves the status unknown, which does not fail it.
                    chain.ChainPolicy.RevocationMode = X509RevocationMode.Online;
                    chain.ChainPolicy.VerificationFlags = X509VerificationFlags.IgnoreEndRevocationUnknown |
                                                          X509VerificationFlags.IgnoreCertificateAuthorityRevocationUnknown;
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
