namespace Ralrazo.NewCore
{
    /// <summary>
    /// The values of ImageVersion.Type the app looks for.
    /// </summary>
    public static class ImageType
    {
        public const int Thumbnail = 1;
    }
}
