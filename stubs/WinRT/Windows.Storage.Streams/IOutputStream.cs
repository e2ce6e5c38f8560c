// Stand-in for Windows.Storage.Streams.IOutputStream: a sequential stream that bytes are written to.
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IOutputStream
    {
        IAsyncOperation<uint> WriteAsync(byte[] bytes);
    }
}
