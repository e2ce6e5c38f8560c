/*
 * Holds the bindable fields of a report form: a screenshot file name, a report type, description
 * text and whether to upload the screenshot. It can also delete that screenshot file from the
 * application's isolated storage.
 */
using Ralrazo.Helpers;
using System.IO.IsolatedStorage;
using Ralrazo.NewCore;
using Ralrazo.Models;
using Ralrazo.NewCore.ViewModels;

namespace Ralrazo.ViewModels
{
    public class RageShakeViewModel : ViewModelBase
    {
        private string filename;
        public string Filename
        {
            get { return filename; }
            set { SetProperty(ref filename, value, "Filename"); }
        }

        private RageShakeReportType rageShakeReportType;
        public RageShakeReportType RageShakeReportType
        {
            get { return rageShakeReportType; }
            set { SetProperty(ref rageShakeReportType, value, "RageShakeReportType"); }
        }

        private string descriptionText;
        public string DescriptionText
        {
            get { return descriptionText; }
            set { SetProperty(ref descriptionText, value, "DescriptionText"); }
        }

        private bool uploadScreenshot;
        public bool UploadScreenshot
        {
            get { return uploadScreenshot; }
            set { SetProperty(ref uploadScreenshot, value, "UploadScreenshot"); }
        }

        /// <summary>
        /// Explicitly deletes the screenshot file in isolated storage
        /// </summary>
        public void RemoveFile()
        {
            // With no file name set, there is nothing to delete.
            if (Filename != null)
            {
                // The using block disposes the store handle once the delete finishes.
                using (IsolatedStorageFile iso = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // A name that no longer exists in the store is skipped rather than passed to
                    // DeleteFile.
                    if (iso.FileExists(Filename))
                    {
                        iso.DeleteFile(Filename);
                    }
                }
            }
        }

        public RageShakeViewModel()
        {
            
        }
    }
}
