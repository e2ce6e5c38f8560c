/*
 * Every LocalizedStrings instance returns the same static StringLibrary through its instance
 * property.
 */
namespace Ralrazo.Localization
{
    public class LocalizedStrings
    {
        private static readonly StringLibrary LocalisedResources = new StringLibrary();
        
        public StringLibrary StringLibrary
        {
            get { return LocalisedResources; }
        }
    }
}
