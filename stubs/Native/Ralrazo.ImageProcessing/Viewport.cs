// Stand-in for the Viewport struct of the app's native Ralrazo.ImageProcessing component: the square
// of the source image to work on, in the source's pixels (left, top, side length).
namespace Ralrazo.ImageProcessing
{
    public struct Viewport
    {
        public uint X;

        public uint Y;

        public uint Length;
    }
}
