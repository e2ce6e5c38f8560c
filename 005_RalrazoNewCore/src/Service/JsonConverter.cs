/*
 * Converts a T to JSON bytes and back with DataContractJsonSerializer, creating a new serializer
 * on each call.
 */
using System.IO;
using System.Runtime.Serialization.Json;
namespace Service
{
	public class JsonConverter<T>
	{
		public byte[] Convert(T input)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
			byte[] jsonAsDataBytes;
			using (MemoryStream strm = new MemoryStream())
			{
				serializer.WriteObject(strm, input);
				// The bytes are copied out before the stream is disposed; the serializer writes
				// UTF-8 JSON.
				jsonAsDataBytes = strm.ToArray();
			}
			return jsonAsDataBytes;
		}

		public T Convert(Stream input)
		{
			DataContractJsonSerializer serializer = new DataContractJsonSerializer(typeof(T));
			// This method doesn't dispose the stream, so the caller still owns it; malformed JSON
			// makes ReadObject throw.
			T output = (T)serializer.ReadObject(input);
			return output;
		}
	}
}
