/*
 * Gives the model a device id, keyed hashing of strings or bytes, URL encoding, deletion of a
 * cache entry by URL path, and decoding of a response stream.
 */
using System.IO;
using System.Net;

namespace Ralrazo.NewCore
{
    public interface IModelHelper
    {
        string DeviceID { get; }

        string GenerateKeyedHash(string value);
        string GenerateKeyedHash(byte[] value);
        string UrlEncodeString(string param);
        bool DeleteCacheEntry(string urlPath);
        Stream DecodeStream(HttpWebResponse response);
    }
}
