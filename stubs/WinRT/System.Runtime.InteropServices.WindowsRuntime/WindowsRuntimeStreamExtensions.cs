// Stand-in for the .NET-to-WinRT stream bridge: Stream.AsOutputStream() gives an IOutputStream that
// writes into the .NET stream.
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace System.Runtime.InteropServices.WindowsRuntime
{
    public static class WindowsRuntimeStreamExtensions
    {
        public static IOutputStream AsOutputStream(this Stream stream)
        {
            return new StreamOutputStream(stream);
        }

        private sealed class StreamOutputStream : IOutputStream
        {
            private readonly Stream stream;

            public StreamOutputStream(Stream stream)
            {
                this.stream = stream;
            }

            /// <summary>
            /// Takes a byte array, not WinRT's IBuffer, and has written all of it before returning.
            /// </summary>
            public IAsyncOperation<uint> WriteAsync(byte[] bytes)
            {
                stream.Write(bytes, 0, bytes.Length);
                return new TaskAsyncOperation<uint>(Task.FromResult((uint)bytes.Length));
            }
        }
    }
}
