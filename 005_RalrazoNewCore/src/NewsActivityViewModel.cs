/*
 * Wraps one NewsActivity item for display and exposes three commands, for user names, hash tags
 * and photos. Each command is built in the constructor around a private action that turns the
 * command parameter into a navigation argument string.
 */
using System.Windows.Input;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Navigation;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class NewsActivityViewModel : ViewModelBase
    {
        private readonly ICommand hashTagCommand;
        private readonly ICommand photoCommand;
        private readonly ICommand userNameCommand;

        #region Constructors

        /// <summary>
        /// Leaves the three commands null.
        /// </summary>
        public NewsActivityViewModel()
        {
        }

        public NewsActivityViewModel(NewsActivity newsItem, IUiOperations uiOperations)
        {
            NewsItem = newsItem;
            hashTagCommand = new DelegateCommand(HashTagAction);
            userNameCommand = new DelegateCommand(UserNameAction);
            photoCommand = new DelegateCommand(PhotoAction);
        }

        #endregion

        public NewsActivity NewsItem { get; set; }

        public ICommand UserNameCommand
        {
            get { return userNameCommand; }
        }

        public ICommand HashTagCommand
        {
            get { return hashTagCommand; }
        }

        public ICommand PhotoCommand
        {
            get { return photoCommand; }
        }

        private void UserNameAction(object commandObject)
        {
            // Strips dots, then "'s", then commas; for example "j.doe's," becomes "jdoe". The
            // parameter is cast to string, so a non-string value throws InvalidCastException and
            // null throws on Replace.
            var userName = ((string) commandObject).Replace(".", string.Empty)
                                                   .Replace("'s", string.Empty)
                                                   .Replace(",", string.Empty);
            var navArgs = "username={0}";
            string.Format(navArgs, userName);
        }

        private void HashTagAction(object commandObject)
        {
            var navArgs = "Tag={0}";
            // The parameter must be a string or null, or the cast throws.
            string.Format(navArgs, (string) commandObject);
        }

        private void PhotoAction(object commandObject)
        {
            var navArgs = "mediaId={0}";
            string.Format(navArgs, (string) commandObject);
        }
    }
}
