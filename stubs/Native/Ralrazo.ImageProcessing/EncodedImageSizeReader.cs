// Stand-in for the native EncodedImageSizeReader of the app's Ralrazo.ImageProcessing component: reads
// the pixel size of a JPEG (its SOFn frame header) or a PNG (its IHDR chunk) from the encoded bytes,
// without decoding the image. Bytes of any other kind give a size of 0 x 0.
using Windows.Foundation;

namespace Ralrazo.ImageProcessing
{
    public sealed class EncodedImageSizeReader
    {
        public Size GetImageSize(byte[] encodedImage)
        {
            byte[] data = encodedImage;
            if (data.Length >= 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                // 8 signature bytes, the IHDR chunk's length and type, then width and height.
                return new Size(BigEndian(data, 16, 4), BigEndian(data, 20, 4));
            }

            if (data.Length >= 4 && data[0] == 0xFF && data[1] == 0xD8)
            {
                int position = 2;
                while (position + 4 <= data.Length)
                {
                    if (data[position] != 0xFF)
                    {
                        break;
                    }

                    byte marker = data[position + 1];
                    if (marker == 0xFF)
                    {
                        // Fill byte before a marker.
                        position++;
                        continue;
                    }

                    if (marker == 0xD8 || marker == 0x01 || (marker >= 0xD0 && marker <= 0xD7))
                    {
                        // Markers without a length.
                        position += 2;
                        continue;
                    }

                    int length = (int)BigEndian(data, position + 2, 2);
                    bool frame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                    if (frame && position + 9 <= data.Length)
                    {
                        // Length, sample precision, then height and width.
                        return new Size(BigEndian(data, position + 7, 2), BigEndian(data, position + 5, 2));
                    }

                    if (marker == 0xD9 || marker == 0xDA)
                    {
                        // End of image, or the scan data: no frame header before it.
                        break;
                    }

                    position += 2 + length;
                }
            }

            return new Size(0, 0);
        }

        private static uint BigEndian(byte[] data, int offset, int count)
        {
            uint value = 0;
            for (int i = 0; i < count; i++)
            {
                value = (value << 8) | data[offset + i];
            }

            return value;
        }
    }
}
