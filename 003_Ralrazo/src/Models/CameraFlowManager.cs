/*
 * Keeps one shared ImageProcessor for editing a single photo and exposes its previews, full-size
 * render and edit options (filter, lux, frame, blur). LoadImageAsync resets the options and loads
 * the source off the calling thread, then starts lux pre-processing as a background task. Calls
 * that depend on that task, such as setting LuxEnabled, Rotate, RenderFullSize and Dispose, block
 * until it ends. Rotate turns the preview at once and runs the full-size rotation in the
 * background, counted in rotationsInProgress, which RenderFullSize polls down to zero before
 * rendering. After Dispose, the next Instance access builds a fresh processor.
 */
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows.Media.Imaging;
using Ralrazo.ImageProcessing;
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using Ralrazo.NewCore.Logging;
using System.Collections.ObjectModel;
using System.Threading;
using Microsoft.Phone.Info;

namespace Ralrazo.Models
{
    public sealed class CameraFlowManager : IDisposable
    {
        /// <summary>
        /// Default edge length for the full-size processor; GetRenderSize swaps in
        /// LowMemoryRenderSize on matching devices.
        /// </summary>
        public const int RenderSize = 1024;
        public const int LowMemoryRenderSize = 612;
        public const int PreviewSize = 612;

        /// <summary>
        /// Each access ensures a processor exists, so a disposed manager is rebuilt by the next
        /// caller.
        /// </summary>
        public static CameraFlowManager Instance
        {
            get
            {
                InternalInstance.EnsureProcessorLoaded();
                return InternalInstance;
            }
        }

        /// <summary>
        /// Starts with no processor; the processor is created lazily by EnsureProcessorLoaded.
        /// </summary>
        private static readonly CameraFlowManager InternalInstance = new CameraFlowManager();
        /// <summary>
        /// Lux pre-processing started by the latest LoadImageAsync; stays null until the first
        /// load.
        /// </summary>
        private Task initialProcess;
        /// <summary>
        /// Number of background full-size rotations still running; read and changed only through
        /// Interlocked.
        /// </summary>
        private int rotationsInProgress;
        /// <summary>
        /// Blur state is tracked here for OptionsAreDefault and the render log line.
        /// </summary>
        private bool blurSet;
        /// <summary>
        /// Snapshot of the processor's filters, taken when the processor is created; null before
        /// that.
        /// </summary>
        private ReadOnlyCollection<FilterDetail> filters;
        private ImageProcessor processor;

        private WriteableBitmap previewImage;
        private WriteableBitmap luxPreviewImage;
        private WriteableBitmap renderImage;

        public ReadOnlyCollection<FilterDetail> Filters
        {
            get
            {
                return this.filters;
            }
        }

        public FilterDetail CurrentFilter
        {
            get
            {
                return this.processor.CurrentFilter;
            }
            set
            {
                this.processor.CurrentFilter = value;
            }
        }

        public WriteableBitmap FullSizeImage
        {
            get
            {
                return this.renderImage;
            }
        }

        public WriteableBitmap PreviewImage
        {
            get
            {
                return this.previewImage;
            }
        }

        public WriteableBitmap LuxPreviewImage
        {
            get
            {
                return this.luxPreviewImage;
            }
        }

        public WriteableBitmap UploadImage
        {
            get
            {
                // Chooses the bitmap RenderPreview fills for the current lux state; the other
                // field may be stale or null.
                return LuxEnabled ? LuxPreviewImage : PreviewImage;
            }
        }

        public bool LuxEnabled
        {
            get
            {
                return this.processor.LuxEnabled;
            }
            // Waits so lux is switched only after PreProcessLux from the last load has ended.
            set
            {
                this.WaitForInitialProcess();
                this.processor.LuxEnabled = value;
            }
        }

        public bool FrameEnabled
        {
            get
            {
                return this.processor.FrameEnabled;
            }
            set
            {
                this.processor.FrameEnabled = value;
            }
        }

        public bool OptionsAreDefault
        {
            get
            {
                // Default means the first filter in Filters with frame, lux and blur all off.
                return !FrameEnabled && !LuxEnabled && !blurSet && CurrentFilter == this.Filters[0];
            }
        }

        public void Dispose()
        {
            // Waits for pre-processing first so the background task is not left using a disposed
            // processor.
            if (processor != null)
            {
                this.WaitForInitialProcess();
                processor.Dispose();
                processor = null;
                Logger.Info("ImageProcessor disposed");
            }
        }

        public async Task LoadImageAsync(byte[] imageData, Viewport viewport)
        {
            this.EnsureProcessorLoaded();
            // Reset and source loading finish before pre-processing starts, so PreProcessLux sees
            // the new image.
            await Task.Run(() =>
            {
                this.processor.ResetOptionsToDefault();
                this.processor.LoadSourceImage(imageData, viewport);
            });

            // Waits for any earlier pre-processing so two PreProcessLux runs never overlap on the
            // processor.
            this.WaitForInitialProcess();
            // Not awaited; callers that need the result block later through WaitForInitialProcess.
            this.initialProcess = Task.Run(() => this.processor.PreProcessLux());

            this.RenderPreview();
        }

        /// <summary>
        /// Allocates a new PreviewSize square bitmap on every call and lets the processor write
        /// into its Pixels array. The bitmap goes into the lux or plain slot according to the
        /// processor's lux flag, replacing that slot and leaving the other untouched.
        /// </summary>
        public void RenderPreview()
        {
            WriteableBitmap previewToUse = null;
            if (this.processor.LuxEnabled)
            {
                this.luxPreviewImage = new WriteableBitmap(PreviewSize, PreviewSize);
                previewToUse = this.luxPreviewImage;
            }
            else
            {
                this.previewImage = new WriteableBitmap(PreviewSize, PreviewSize);
                previewToUse = this.previewImage;
            }

            this.processor.RenderPreview(previewToUse.Pixels);
        }

        public void RenderFullSize()
        {
            Logger.Info(string.Format("Filter: {0}, Lux: {1}, Blur: {2}, Frame: {3}", CurrentFilter.Name, LuxEnabled, blurSet, FrameEnabled));
            // Order matters: pre-processing first, then pending rotations, then size and render.
            WaitForInitialProcess();

            // CompareExchange with 0 and 0 is an atomic read, since it writes 0 only when the
            // value is already 0. The loop sleeps 100 ms per check until every Rotate task has
            // decremented.
            while (Interlocked.CompareExchange(ref this.rotationsInProgress, 0, 0) > 0)
            {
                Task.Delay(100).Wait();
            }

            // The size comes from the processor, which received the value of the static
            // GetRenderSize when it was created.
            var size = this.processor.GetRenderSize();
            this.renderImage = new WriteableBitmap(size, size);
            this.processor.Render(renderImage.Pixels);
        }

        public void Rotate(int amount)
        {
            this.WaitForInitialProcess();

            // The preview turns synchronously so the screen updates at once; the full-size
            // rotation is deferred.
            this.processor.RotatePreview(amount);

            // The counter is raised before the task starts and changed atomically.
            Interlocked.Increment(ref this.rotationsInProgress);
            Task.Run(() =>
            {
                this.processor.Rotate(amount);
                Interlocked.Decrement(ref this.rotationsInProgress);
            });
        }

        public void SetBlurMask(WriteableBitmap mask)
        {
            // The pixel array goes to the processor together with its dimensions so it can read
            // the mask.
            this.blurSet = true;
            this.processor.SetBlurMask(mask.Pixels, mask.PixelWidth, mask.PixelHeight);
        }

        public void ClearBlurMask()
        {
            this.blurSet = false;
            this.processor.ClearBlurMask();
        }

        /// <summary>
        /// Returns LowMemoryRenderSize (612) when the device's ApplicationWorkingSetLimit equals
        /// the compared value, otherwise RenderSize (1024).
        /// </summary>
        private static int GetRenderSize()
        {
            int result = RenderSize;
            var isLowMemory = (long)DeviceExtendedProperties.GetValue("ApplicationWorkingSetLimit") == 188743680;
            if (isLowMemory)
            {
                Logger.Info(string.Format("Low Memory device detected, adjusting render size to {0}", LowMemoryRenderSize));
                result = LowMemoryRenderSize;
            }

            return result;
        }

        private void EnsureProcessorLoaded()
        {
            if (this.processor == null)
            {
                // Render size is fixed at construction; changing the device check only affects
                // processors created afterwards.
                this.processor = new ImageProcessor(GetRenderSize(), PreviewSize);
                Thread.Sleep(50);
                this.filters = new ReadOnlyCollection<FilterDetail>(this.processor.Filters);
                Logger.Info("Loaded ImageProcessor");
            }
        }

        private void WaitForInitialProcess()
        {
            // A task found canceled or faulted is skipped instead of being waited for.
            if (this.initialProcess != null && !this.initialProcess.IsCanceled && !this.initialProcess.IsFaulted)
            {
                Task.WaitAll(this.initialProcess);
            }
        }
    }
}
