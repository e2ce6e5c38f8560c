/*
 * Keeps a process-wide stack of page entries, newest last, that pairs each navigated page with its
 * navigation parameter and URI, plus a one-shot parameter slot for the next page. A caller fills
 * the slot with AddParam, then AddPage pushes an entry holding the slot's value, and the new page
 * reads it with GetParam, which empties the slot; calling GetParam before AddPage leaves the
 * pushed entry without the parameter. Pages below the top can receive results through Passback and
 * PassMessageBack. Once more than ten entries keep their images, each AddPage releases the images
 * of the oldest such entry, and numCleared counts the released ones.
 */
namespace Ralrazo.Navigation
{
    #region

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Web;
    using Ralrazo.NewCore;
    using Ralrazo.NewCore.Contracts.DTOs;
    using Ralrazo.NewCore.Interfaces;
    using Ralrazo.NewCore.ViewModels;
    using Ralrazo.Views;

    #endregion

    public static class NavigationExtension
    {
        /// <summary>
        /// The KnownType list names the runtime types DataContractSerializer will accept in the
        /// object-typed Param; only Param is a DataMember, so Page, Uri and the image flag are not
        /// serialized.
        /// </summary>
        [KnownType(typeof(UserTagItemResponse))] [KnownType(typeof(User))] [KnownType(typeof(FeedItem))]
        [KnownType(typeof(Location))] [KnownType(typeof(Dictionary<string, string>))] [KnownType(typeof(EditPhotoPageParameters))] [KnownType(typeof(FlowType))]
        [KnownType(typeof(Dictionary<string, object>))] [KnownType(typeof(List<UserTagItemResponse>))] [KnownType(typeof(FeedItemWithFileName))]
        [KnownType(typeof(FacebookVerifyTokenResponse))] [KnownType(typeof(Dictionary<int, object>))]
        [KnownType(typeof(Ralrazo.NewCore.Utilities.Cluster))] [KnownType(typeof(List<Ralrazo.NewCore.Utilities.Cluster>))]
        [KnownType(typeof(List<double>))] [KnownType(typeof(FacebookUser))]
        [DataContract]
        public class PageParamObject
        {

            public PageParamObject(object param, RalrazoPage page, Uri pageUri)
            {
                this.Param = param;
                this.Page = page;
                this.Uri = pageUri;
            }

            [DataMember] public object Param;

            public RalrazoPage Page;

            public Uri Uri;

            // Tracks whether the images of this page have been released
            private bool imagesCleared;

            /// <summary>
            /// Check if the images have been cleared
            /// </summary>
            public bool CheckImagesCleared()
            {
                return this.imagesCleared;
            }

            /// <summary>
            /// Flag that the images have been repopulated
            /// </summary>
            public void ImagesPopulated()
            {
                this.imagesCleared = false;
            }

            /// <summary>
            /// Clears the images from this page
            /// </summary>
            public void ClearImages()
            {
                this.imagesCleared = true;

                // Clear all of the image references
                if (this.Page != null)
                {
                    this.Page.ClearImages();
                }
            }

            public object GetPageParam()
            {
                return this.Param;
            }

            /// <summary>
            /// Unlike ClearImages, this releases the page's images and drops the page reference
            /// without setting imagesCleared, so a caller that counts cleared entries must read
            /// CheckImagesCleared first, as ClearParams does. A second call returns early because
            /// Page is then null.
            /// </summary>
            public void Clear()
            {
                if (this.Page == null)
                {
                    return;
                }

                // Clear all of the image references
                this.Page.ClearImages();
                this.Page = null;
            }
        }

        #region static Variables

        /// <summary>
        /// The newest entry is last: GetNextPage reads index Count-1 and GetBackPage reads Count-2.
        /// AddAllParams replaces this reference outright.
        /// </summary>
        private static List<PageParamObject> navigationParams = new List<PageParamObject>();

        private static object currentParam;

        /// <summary>
        /// paramAdded, not a null check on currentParam, tells whether the slot is filled, so null
        /// is a valid parameter to hand over.
        /// </summary>
        private static bool paramAdded;

        private const int MaxBackStack = 10;

        /// <summary>
        /// Counts entries whose images CheckAndClearMemory has released and that have not been
        /// restored or removed; CheckAndClearMemory treats them as the bottom numCleared entries of
        /// the stack.
        /// </summary>
        private static int numCleared = 0;

        #endregion

        #region Public Methods

        public static int StackSize
        {
            get { return navigationParams.Count; }
        }

        /// <summary>
        /// Sets the param for the next page
        /// </summary>
        public static void AddParam(object param, Uri uri)
        {
            paramAdded = true;
            currentParam = param;
        }

        /// <summary>
        /// Replaces the param data of the current top param with a new value
        /// </summary>
        public static void UpdateParam(object param)
        {
            // Writes into the newest entry; with an empty stack nothing happens.
            var currentTop = GetNextPage();
            if (currentTop != null)
            {
                currentTop.Param = param;
            }
        }

        public static void Passback(object passbackObject)
        {
            // The entry just below the top receives the object; with fewer than two entries the
            // call does nothing.
            var currentTop = GetBackPage();
            if (currentTop != null)
            {
                currentTop.Page.ReceivedBackParam(passbackObject);
            }
        }

        public static void PassMessageBack(this string message, MessageType type)
        {
            var currentTop = GetBackPage();
            if (currentTop != null)
            {
                currentTop.Page.ReceivedMessageToDisplay(message, type);
            }
        }

        /// <summary>
        /// Retrieve the param from the param list
        /// </summary>
        public static object GetParam(Uri uri = null)
        {
            // A pending AddParam value wins and is consumed, so a second call falls through to the
            // top entry's parameter.
            if (paramAdded)
            {
                var tmpParam = currentParam;

                paramAdded = false;
                currentParam = null;

                return tmpParam;
            }

            // get the last added param
            if (navigationParams.Any())
            {
                // A null parameter on the top entry falls through to the URI query string.
                var param = GetNextPage().GetPageParam();
                if (param != null)
                {
                    return param;
                }
            }

            // return the query string
            if (uri != null && uri.OriginalString.Contains("?"))
            {
                string decodedUrl = uri.OriginalString;

                string[] split = decodedUrl.Split('?');

                // Only the text after the last '?' is parsed, and the parser decodes each value
                // after splitting.
                var qs = HttpUtility.ParseQueryString(split[split.Length - 1]);

                // If there is exactly 1 query param, just send the text
                if (qs.Count == 1)
                {
                    // For example "/Profile.xaml?id=42" yields the string "42", while "?a=1&b=2"
                    // yields the whole collection; either result is also left in currentParam,
                    // though paramAdded stays false.
                    currentParam = qs[0];
                }
                else
                {
                    currentParam = qs;
                }

                return currentParam;
            }

            // default
            return string.Empty;
        }

        public static ViewModelBase GetViewModel()
        {
            if (!navigationParams.Any())
            {
                return null;
            }

            var topPage = GetNextPage();

            // See if we need to populate the images
            if (topPage.CheckImagesCleared())
            {
                // Reading the top view model counts its entry as restored: the flag resets and
                // numCleared drops by one, so CheckAndClearMemory sees one more entry holding
                // images. No images are reloaded here.
                numCleared--;
                topPage.ImagesPopulated();
            }

            return topPage.Page.ViewModel;
        }

        public static List<PageParamObject> GetAllParams()
        {
            // Replace view model params with the user they hold
            foreach (var navigationParam in navigationParams.Where(pageParamObject => pageParamObject.GetPageParam() as ViewModelBase != null))
            {
                var userItemViewModel = navigationParam.GetPageParam() as UserItemViewModel;
                // Any other view model becomes null; User is among the KnownType types while view
                // models are not. Entries are changed in place and the live list itself is
                // returned, not a copy.
                navigationParam.Param = userItemViewModel != null ? userItemViewModel.User : null;
            }

            return navigationParams;
        }

        public static void AddAllParams(List<PageParamObject> paramz)
            {
                // The given list becomes the stack itself; numCleared is left as it was.
                navigationParams = paramz;
            }

        /// <summary>
        /// Removes the most recently added param from the param list
        /// </summary>
        public static void DeleteParam()
        {
            // paramAdded is left as it was, so a still-pending slot now holds null for the next
            // AddPage.
            currentParam = null;

            if (!navigationParams.Any())
            {
                return;
            }

            // Clear Page
            GetNextPage().Clear();

            navigationParams.RemoveAt(navigationParams.Count - 1);
        }

        public static void RemoveBackEntry()
        {
            currentParam = null;

            // Needs at least two entries; removes the one just below the top, keeping the current
            // page.
            if (navigationParams.Count < 2)
            {
                return;
            }

            GetBackPage().Clear();

            navigationParams.RemoveAt(navigationParams.Count - 2);
        }

        public static void AddPage(RalrazoPage page, Uri uri)
        {
            // First add the page regardless of the stack size
            if (!paramAdded)
            {
                navigationParams.Add(new PageParamObject(null, page, uri));
            }
            else
            {
                navigationParams.Add(new PageParamObject(currentParam, page, uri));
            }

            // Runs after every push, so at most one older entry has its images released per page
            // added.
            CheckAndClearMemory();
        }

        private static void CheckAndClearMemory()
        {
            // Entries still holding images. Worked: 11 entries with numCleared 0 give 11, over the
            // limit of 10, so index 11-11=0 is released and numCleared becomes 1; at 12 entries
            // the count is again 11 and index 1 is released.
            var count = navigationParams.Count - numCleared;

            if (count <= MaxBackStack)
            {
                return;
            }

            // The index equals numCleared, the oldest entry not yet counted, which picks the right
            // entry only while released entries are exactly the bottom numCleared ones.
            navigationParams[navigationParams.Count - count].ClearImages();
            numCleared++;
        }

        public static void ClearParams(bool goingHome = true)
        {
            // Removes everything but the top entry, oldest first, by repeatedly taking index 0; an
            // empty stack gives -1 and the loop never runs. Each removed entry that had released
            // images lowers numCleared so the memory count stays balanced.
            var count = navigationParams.Count - 1;
            for (int i = 0; i < count; i++)
            {
                if (navigationParams[0].CheckImagesCleared())
                {
                    numCleared--;
                }

                navigationParams[0].Clear();
                navigationParams.RemoveAt(0);
            }
        }

        public static Uri GetNextUri()
        {
            return navigationParams.Any() ? GetNextPage().Uri : null;
        }

        public static bool CheckClearedImages()
        {
            // False for an empty stack; otherwise reports the top entry's flag, which GetViewModel
            // resets.
            return navigationParams.Any() && GetNextPage().CheckImagesCleared();
        }

        #endregion

        #region Private Methods

        private static PageParamObject GetNextPage()
        {
            return navigationParams.Any() ? navigationParams.ElementAt(navigationParams.Count - 1) : null;
        }

        private static PageParamObject GetBackPage()
        {
            return navigationParams.Count > 1 ? navigationParams.ElementAt(navigationParams.Count - 2) : null;
        }

        #endregion
    }
}
