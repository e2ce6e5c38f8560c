/*
 * Builds multipart/form-data request bodies as byte arrays, each made of a UTF-8 text head of
 * boundary lines and part headers, then the raw photo bytes, then a closing boundary. Every
 * builder uses the same BoundaryString, generated on first use and then kept for the life of the
 * process, so the Content-Type header sent with a body must carry that same value. Line endings
 * come from Environment.NewLine. The builders differ only in which form fields come before the
 * binary part.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Ralrazo.NewCore
{
    public static class ImageUploader
    {
        /// <summary>
        /// Each boundary line is this prefix plus the boundary; the closing line also ends with it.
        /// </summary>
        private const string Prefix = "--";
        /// <summary>
        /// Empty until BoundaryString is first read.
        /// </summary>
        private static string boundary = string.Empty;

        public static string BoundaryString
        {
            get
            {
                // Only this getter calls ResetBoundaryString, and only while the boundary is
                // empty, so the value does not change once set.
                if (boundary == string.Empty)
                {
                    ResetBoundaryString();
                }

                return boundary;
            }
        }

        /// <summary>
        /// Writes one text field per dictionary entry, then a JPEG part named file, the photo bytes
        /// and the closing boundary. With an empty dictionary the head goes straight from the first
        /// boundary line to the file part headers.
        /// </summary>
        public static byte[] BuildRageShakePostData(Dictionary<string, string> buildData, byte[] photo)
        {
            StringBuilder sBuilder = new StringBuilder();
            StringBuilder eBuilder = new StringBuilder();

            sBuilder.Append(Prefix + BoundaryString);
            foreach (var buildDataElement in buildData)
            {
                // Each field part opens with a line break after the preceding boundary line, and
                // its value is followed by two line breaks before the next boundary.
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(string.Format("Content-Disposition: form-data; name=\"{0}\"", buildDataElement.Key));
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(buildDataElement.Value);
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(Prefix + BoundaryString);
            }

            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"file\"; filename=\"bugreport.jpg\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Type: image/jpeg");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Transfer-Encoding: binary");
            sBuilder.Append(Environment.NewLine);
            // The blank line ends the part headers; the photo bytes follow directly.
            sBuilder.Append(Environment.NewLine);

            // The closing delimiter is a line break, then the boundary between two prefixes, as
            // "--" + boundary + "--".
            eBuilder.Append(Environment.NewLine);
            eBuilder.Append(Prefix);
            eBuilder.Append(BoundaryString);
            eBuilder.Append(Prefix);
            eBuilder.Append(Environment.NewLine);

            byte[] startData = System.Text.Encoding.UTF8.GetBytes(sBuilder.ToString());
            byte[] endData = System.Text.Encoding.UTF8.GetBytes(eBuilder.ToString());

            // The three pieces are laid end to end: with a 200-byte head, a 1000-byte photo and a
            // 40-byte tail, the photo lands at offset 200 and the tail at 1200, for 1240 bytes in
            // all.
            var postBytes = new byte[startData.Length + photo.Length + endData.Length];
            Buffer.BlockCopy(startData, 0, postBytes, 0, startData.Length);
            Buffer.BlockCopy(photo, 0, postBytes, startData.Length, photo.Length);
            Buffer.BlockCopy(endData, 0, postBytes, startData.Length + photo.Length, endData.Length);

            return postBytes;
        }

        /// <summary>
        /// Sends the timestamp as the upload_id field, followed by the photo as a part named photo.
        /// </summary>
        public static byte[] BuildUploadPostData(string timestamp, byte[] photo)
        {
            StringBuilder sBuilder = new StringBuilder();
            StringBuilder eBuilder = new StringBuilder();

            sBuilder.Append(Prefix + BoundaryString);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"upload_id\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(timestamp);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Prefix + BoundaryString);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"photo\"; filename=\"file\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Type: application/octet-stream");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Transfer-Encoding: binary");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Environment.NewLine);

            eBuilder.Append(Environment.NewLine);
            eBuilder.Append(Prefix);
            eBuilder.Append(BoundaryString);
            eBuilder.Append(Prefix);
            eBuilder.Append(Environment.NewLine);

            byte[] startData = System.Text.Encoding.UTF8.GetBytes(sBuilder.ToString());
            byte[] endData = System.Text.Encoding.UTF8.GetBytes(eBuilder.ToString());

            var postBytes = new byte[startData.Length + photo.Length + endData.Length];
            Buffer.BlockCopy(startData, 0, postBytes, 0, startData.Length);
            Buffer.BlockCopy(photo, 0, postBytes, startData.Length, photo.Length);
            Buffer.BlockCopy(endData, 0, postBytes, startData.Length + photo.Length, endData.Length);

            return postBytes;
        }

        /// <summary>
        /// The body holds a single part, the photo under the name profile_pic.
        /// </summary>
        public static byte[] BuildProfilePictureUpdatePostData(byte[] photo)
        {
            StringBuilder sBuilder = new StringBuilder();
            StringBuilder eBuilder = new StringBuilder();

            sBuilder.Append(Prefix + BoundaryString);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"profile_pic\"; filename=\"profile_pic\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Type: application/octet-stream");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Transfer-Encoding: binary");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Environment.NewLine);

            eBuilder.Append(Environment.NewLine);
            eBuilder.Append(Prefix);
            eBuilder.Append(BoundaryString);
            eBuilder.Append(Prefix);
            eBuilder.Append(Environment.NewLine);

            byte[] startData = System.Text.Encoding.UTF8.GetBytes(sBuilder.ToString());
            byte[] endData = System.Text.Encoding.UTF8.GetBytes(eBuilder.ToString());

            var postBytes = new byte[startData.Length + photo.Length + endData.Length];
            Buffer.BlockCopy(startData, 0, postBytes, 0, startData.Length);
            Buffer.BlockCopy(photo, 0, postBytes, startData.Length, photo.Length);
            Buffer.BlockCopy(endData, 0, postBytes, startData.Length + photo.Length, endData.Length);

            return postBytes;
        }

        /// <summary>
        /// Sends signed_body and ig_sig_key_version fields, plus a profile_pic part only when photo
        /// is non-empty; photo must not be null, since its Length is read.
        /// </summary>
        public static byte[] BuildAccountCreatePostData(string signedComponent, byte[] photo)
        {
            StringBuilder sBuilder = new StringBuilder();
            StringBuilder eBuilder = new StringBuilder();

            sBuilder.Append(Prefix + BoundaryString);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"signed_body\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(signedComponent);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Prefix + BoundaryString);
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append("Content-Disposition: form-data; name=\"ig_sig_key_version\"");
            sBuilder.Append(Environment.NewLine);
            sBuilder.Append(Environment.NewLine);
            // The version field carries a fixed string.
            sBuilder.Append("99");
            sBuilder.Append(Environment.NewLine);
            // An empty photo array leaves out the picture part headers, so the closing boundary
            // follows the last field.
            if (photo.Length != 0)
            {
                sBuilder.Append(Prefix + BoundaryString);
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append("Content-Disposition: form-data; name=\"profile_pic\";filename=\"profile_pic\"");
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append("Content-Type: application/octet-stream");
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append("Content-Transfer-Encoding: binary");
                sBuilder.Append(Environment.NewLine);
                sBuilder.Append(Environment.NewLine);
            }

            eBuilder.Append(Environment.NewLine);
            eBuilder.Append(Prefix);
            eBuilder.Append(BoundaryString);
            eBuilder.Append(Prefix);
            eBuilder.Append(Environment.NewLine);

            byte[] startData = System.Text.Encoding.UTF8.GetBytes(sBuilder.ToString());
            byte[] endData = System.Text.Encoding.UTF8.GetBytes(eBuilder.ToString());

            var postBytes = new byte[startData.Length + photo.Length + endData.Length];
            Buffer.BlockCopy(startData, 0, postBytes, 0, startData.Length);
            // With an empty photo nothing is copied and the tail starts right where the head ends.
            if (photo.Length != 0)
            {
                Buffer.BlockCopy(photo, 0, postBytes, startData.Length, photo.Length);
            }
            Buffer.BlockCopy(endData, 0, postBytes, startData.Length + photo.Length, endData.Length);

            return postBytes;
        }

        /// <summary>
        /// Draws 30 characters from a 64-character alphabet of letters, digits, hyphen and
        /// underscore, using a fresh Random on each call.
        /// </summary>
        private static void ResetBoundaryString()
        {
            Random random = new Random();
            StringBuilder builder = new StringBuilder();
            char[] chars = "-_1234567890abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ".ToCharArray();
            for (int index = 0; index < 30; index++)
            {
                builder.Append(chars[random.Next(chars.Length)]);
            }

            boundary = builder.ToString();
        }
    }
}
