/*
 * Exposes one static StringLibrary through an instance property, so every LocalizedStrings
 * instance returns the same library.
 */
using Ralrazo.Common.Phone.Common.Localization;

namespace Ralrazo.Common.Phone.Common.Localization
{
    public class LocalizedStrings
    {
        public StringLibrary StringLibrary
        {
            get { return LocalisedResources; }
        }

        private static readonly StringLibrary LocalisedResources = new StringLibrary();
    }
}
