// Stand-in for XNA's sound effects (Microsoft.Xna.Framework.Audio): a sound is read and plays
// nothing.
using System.IO;

namespace Microsoft.Xna.Framework.Audio
{
    public sealed class SoundEffect
    {
        private SoundEffect()
        {
        }

        public static SoundEffect FromStream(Stream stream)
        {
            return new SoundEffect();
        }

        public bool Play()
        {
            return true;
        }
    }
}
