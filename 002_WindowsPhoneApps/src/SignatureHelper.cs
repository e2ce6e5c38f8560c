using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;

namespace Windows.Phone.Apps
{
    /// <summary>
    /// Signs request URIs with a hash of a shared secret prefixed to the URI, placed in the "sg"
    /// query parameter.
    /// </summary>
    internal static class SignatureHelper
    {
        private const string Secret = "YOUR_SIGNATURE_SECRET";
        private const string SignatureKey = "sg";

        /// <summary>
        /// Creates a sha256 hash of the given uri and our secret key and appends it to the uri
        /// </summary>
        /// <param name="uri">Uri</param>
        /// <returns>Request with the appended signature. </returns>
        internal static Uri AppendSignature(this Uri uri)
        {
            if (null == uri)
            {
                // Throws ArgumentException rather than ArgumentNullException; callers that catch
                // by type must expect this.
                throw new ArgumentException("uri");
            }

            string rawUri = uri.ToString();

            SHA256 encryptionVehicle = new SHA256Managed();
            // The secret comes before the URI, and the hash covers the URI as it stood before the
            // signature parameter was added.
            byte[] rawBytesOfRequestPlusSecret = Encoding.UTF8.GetBytes(Secret + rawUri);
            byte[] hash = encryptionVehicle.ComputeHash(rawBytesOfRequestPlusSecret);

            // Uses "&" when the URI already has a query so that the existing parameters stay
            // valid.
            if (rawUri.Contains(@"?"))
            {
                rawUri += "&";
            }
            else
            {
                rawUri += "?";
            }

            // Raw hash bytes are decoded as UTF-8 text and then URL-encoded; the service must
            // reproduce exactly this conversion to verify the signature.
            string encodedHash = HttpUtility.UrlEncode(Encoding.UTF8.GetString(hash, 0, hash.Length));
            rawUri += string.Format(@"{0}={1}", SignatureKey, encodedHash);

            return new Uri(rawUri, UriKind.RelativeOrAbsolute);
        }

    }
}
