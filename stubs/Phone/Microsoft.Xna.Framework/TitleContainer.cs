// Stand-in for XNA's TitleContainer: reads a file shipped with the app (the Host's working folder,
// then the program's folder).
using System.IO;

namespace Microsoft.Xna.Framework
{
    public static class TitleContainer
    {
        public static Stream OpenStream(string name)
        {
            string path = name.Replace('\\', '/').TrimStart('/');
            foreach (string folder in new[] { Directory.GetCurrentDirectory(), System.AppContext.BaseDirectory })
            {
                string full = Path.Combine(folder, path);
                if (File.Exists(full))
                {
                    return File.OpenRead(full);
                }
            }

            throw new FileNotFoundException("Title file not found: " + name, name);
        }
    }
}
