/*
 * Event data carrying a profile picture as a byte array and a flag, false unless passed, for
 * whether it came from Facebook.
 */
using System;

namespace Ralrazo.ViewModels
{
    public class PictureChangedEventArgs : EventArgs
    {
        public PictureChangedEventArgs (byte[] profilePictureStream, bool fromFacebook = false)
        {
            ProfilePictureStream = profilePictureStream;
            FromFacebook = fromFacebook;
        }

        public byte[] ProfilePictureStream { get; set; }

        public bool FromFacebook { get; set; }
    }
}
