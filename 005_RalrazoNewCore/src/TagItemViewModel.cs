/*
 * Exposes a tag's name and media count for display. Its command opens the tag search results page
 * with both values passed as string parameters.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class TagItemViewModel : ViewModelBase
    {
        private readonly ICommand navigateToPhotosCommand;

        public TagItemViewModel()
        {
        }

        /// <summary>
        /// Rejects a null item with ArgumentNullException; the parameterless constructor leaves the
        /// command null.
        /// </summary>
        public TagItemViewModel (TagInfoResponse item, IUiOperations uiOperations)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }

            Name = item.Name;
            MediaCount = item.MediaCount;
            this.navigateToPhotosCommand = new DelegateCommand (this.NavigateToPhotosAction);
        }

        public string Name { get; internal set; }

        public int MediaCount { get; private set; }

        public ICommand NavigateToPhotosCommand
        {
            get
            {
                return this.navigateToPhotosCommand;
            }
        }

        private void NavigateToPhotosAction(object obj)
        {
            // MediaCount is sent as text, e.g. 17 becomes "17", because the parameters are a
            // string-to-string dictionary.
            Dictionary<string, string> navParms = new Dictionary<string, string>
            {
                {"Tag", this.Name},
                {"TagCount", this.MediaCount.ToString()}
            };

            UiOperations.NavigateTo(
                NavigationUtility.GetNavigationUri("/views/tagsearchresultspage.xaml"),
                navParms);
        }
    }
}
