// Stand-in for the app's API server: reads multipart/form-data bodies leniently. The app builds them
// with Environment.NewLine, "\n" on Linux, so lines may end in "\r\n" or "\n".
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Ralrazo.Server
{
    public class FormPart
    {
        public string Name { get; set; }

        /// <summary>
        /// Null for a plain field.
        /// </summary>
        public string FileName { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// The value as UTF-8 text, without the line break some clients leave before the boundary.
        /// </summary>
        public string Text
        {
            get { return Encoding.UTF8.GetString(Data).TrimEnd('\r', '\n'); }
        }
    }

    public static class Multipart
    {
        private static readonly Regex NameParameter = new Regex("(?:^|[;\\s])name=\"([^\"]*)\"", RegexOptions.IgnoreCase);
        private static readonly Regex FileNameParameter = new Regex("(?:^|[;\\s])filename=\"([^\"]*)\"", RegexOptions.IgnoreCase);

        /// <summary>
        /// The parts of a multipart/form-data request, or null when the request is not one.
        /// </summary>
        public static async Task<List<FormPart>> Read(HttpContext context)
        {
            string boundary = Boundary(context.Request.ContentType);
            if (boundary == null)
            {
                return null;
            }

            byte[] body;
            using (MemoryStream stream = new MemoryStream())
            {
                await context.Request.Body.CopyToAsync(stream);
                body = stream.ToArray();
            }

            return Parse(body, boundary);
        }

        private static string Boundary(string contentType)
        {
            if (contentType == null || !contentType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            foreach (string parameter in contentType.Split(';').Skip(1))
            {
                string trimmed = parameter.Trim();
                if (trimmed.StartsWith("boundary=", StringComparison.OrdinalIgnoreCase))
                {
                    string value = trimmed.Substring("boundary=".Length).Trim('"');
                    return value.Length == 0 ? null : value;
                }
            }

            return null;
        }

        /// <summary>
        /// Splits the body at "--boundary" lines. A part is its header lines, an empty line, then
        /// its data up to the line break before the next boundary line.
        /// </summary>
        public static List<FormPart> Parse(byte[] body, string boundary)
        {
            List<FormPart> parts = new List<FormPart>();
            byte[] delimiter = Encoding.ASCII.GetBytes("--" + boundary);
            byte[] nextDelimiter = Encoding.ASCII.GetBytes("\n--" + boundary);

            int position = IndexOf(body, delimiter, 0);
            if (position < 0)
            {
                return parts;
            }

            position += delimiter.Length;
            while (position < body.Length)
            {
                // "--" after the boundary closes the body.
                if (position + 1 < body.Length && body[position] == '-' && body[position + 1] == '-')
                {
                    break;
                }

                position = SkipLineBreak(body, position);

                // Header lines up to an empty line.
                string name = null;
                string fileName = null;
                while (position < body.Length)
                {
                    int end = IndexOf(body, new[] { (byte)'\n' }, position);
                    if (end < 0)
                    {
                        return parts;
                    }

                    string line = Encoding.UTF8.GetString(body, position, end - position).TrimEnd('\r');
                    position = end + 1;
                    if (line.Length == 0)
                    {
                        break;
                    }

                    if (line.StartsWith("Content-Disposition:", StringComparison.OrdinalIgnoreCase))
                    {
                        Match match = NameParameter.Match(line);
                        if (match.Success)
                        {
                            name = match.Groups[1].Value;
                        }

                        match = FileNameParameter.Match(line);
                        if (match.Success)
                        {
                            fileName = match.Groups[1].Value;
                        }
                    }
                }

                int next = IndexOf(body, nextDelimiter, position - 1);
                if (next < position - 1)
                {
                    return parts;
                }

                // The data ends before "\n" or "\r\n"; a part with no data has its boundary right
                // after the empty line.
                int dataEnd = Math.Max(position, next);
                if (dataEnd > position && body[dataEnd - 1] == '\r')
                {
                    dataEnd--;
                }

                byte[] data = new byte[dataEnd - position];
                Array.Copy(body, position, data, 0, data.Length);
                if (name != null)
                {
                    parts.Add(new FormPart { Name = name, FileName = fileName, Data = data });
                }

                position = next + nextDelimiter.Length;
            }

            return parts;
        }

        private static int SkipLineBreak(byte[] body, int position)
        {
            if (position < body.Length && body[position] == '\r')
            {
                position++;
            }

            if (position < body.Length && body[position] == '\n')
            {
                position++;
            }

            return position;
        }

        private static int IndexOf(byte[] data, byte[] pattern, int start)
        {
            for (int i = Math.Max(0, start); i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                {
                    j++;
                }

                if (j == pattern.Length)
                {
                    return i;
                }
            }

            return -1;
        }
    }
}
