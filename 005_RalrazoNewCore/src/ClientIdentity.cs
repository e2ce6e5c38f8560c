namespace Ralrazo.NewCore
{
    /// <summary>
    /// What the client tells the service about itself.
    /// </summary>
    public static class ClientIdentity
    {
        /// <summary>
        /// The app's secret, handed to KeyUtil for the signing key. No value of it is in the sources.
        /// </summary>
        public static readonly byte[] Secret = new byte[0];

        public static string UserAgent { get; set; }

        public static IModelHelper ModelHelper { get; set; }
    }
}
