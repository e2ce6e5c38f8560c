/*
 * Holds the API model, a public HomeViewModel field and a DirectInboxRecieved handler field;
 * DirectShareInboxEventArgs carries a count of new shares.
 */
using System;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.NewCore
{
    public class MainPageViewModel : ViewModelBase
    {
        public HomeViewModel HomeViewModel;
        private IRalrazoModel apiModel;

        public EventHandler<DirectShareInboxEventArgs> DirectInboxRecieved;

        public MainPageViewModel(IRalrazoModel apiModel)
        {
            this.apiModel = apiModel;
        }
    }

    public class DirectShareInboxEventArgs : EventArgs
    {
        /// <summary>
        /// The number of new shares being reported.
        /// </summary>
        public int NewSharesCount { get; set; }
    }
}
