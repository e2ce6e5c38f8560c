using Ralrazo.NewCore.Interfaces;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    /// <summary>
    /// View model of the crop page; the page itself keeps the picture, its scale and the crop.
    /// </summary>
    public class ScaleAndCropViewModel : ViewModelBase
    {
        public ScaleAndCropViewModel(IUiOperations uiOperations)
        {
        }
    }
}
