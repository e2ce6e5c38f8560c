// Stand-in for the app's native NativeBridge component, which hides the app's keys. It decodes
// nothing: it gives back the bytes it is handed as lowercase hex.
using System.Text;

namespace NativeBridge
{
    public static class KeyUtil
    {
        public static string getRalrazoString(byte[] value)
        {
            StringBuilder text = new StringBuilder();
            foreach (byte b in value)
            {
                text.Append(b.ToString("x2"));
            }

            return text.ToString();
        }
    }
}
