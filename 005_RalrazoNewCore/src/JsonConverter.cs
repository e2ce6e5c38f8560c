/*
 * Turns a T into JSON bytes and back with DataContractJsonSerializer, building a new serializer
 * for each call. Convert(Stream) reads from the caller's stream without disposing it, and the cast
 * fails if the result is not a T.
 */
using System.IO;
using System.Runtime.Serialization.Json;

namespace Ralrazo.NewCore
{
    public class JsonConverter<T>
    {
        public byte[] Convert(T input)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            byte[] returnResult;
            using (var ms = new MemoryStream())
            {
                serializer.WriteObject(ms, input);
                returnResult = ms.ToArray();
            }

            return returnResult;
        }

        public T Convert(Stream input)
        {
            var serializer = new DataContractJsonSerializer(typeof(T));
            T returnResult = (T)serializer.ReadObject(input);
            return returnResult;
        }
    }
}
