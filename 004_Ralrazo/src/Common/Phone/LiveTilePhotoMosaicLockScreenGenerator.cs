/*
 * Builds a lock screen from a grid layout described by a parameter string. On the UI thread it
 * generates the grid, records how many image cells it holds, and loads the grid's XAML text, then
 * it fetches photos on a background task.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.Model;

namespace Ralrazo.Common.Phone
{
    public class LiveTilePhotoMosaicLockScreenGenerator : AbstractLockScreenImageGenerator
    {
        private string xamlString;

        public LiveTilePhotoMosaicLockScreenGenerator(IRalrazoModel apiModel) : base(apiModel)
        {
        }

        protected override void GenerateCustomLockScreen(string screenParameters)
        {
            this.InvokeActionOnUiThread(() => this.GenerateGridLockScreen(screenParameters));
        }        

        private void GenerateGridLockScreen(string screenParameter)
        {
            Tuple<FrameworkElement, int> lockScreenElement = LockScreenGridGenerator.GenerateGrid(screenParameter);

            // Item2 of the generator's result is taken as the number of images to fetch, and is
            // set before the XAML is loaded and the fetch is started.
            this.NumberOfImagesToFetch = lockScreenElement.Item2;

            this.xamlString = LockScreenGridGenerator.GenerateXamlString(lockScreenElement.Item1 as Grid);

            this.LoadXamlElement(this.xamlString);

            Task.Run(() => this.GetPhotos());
        }
    }
}
