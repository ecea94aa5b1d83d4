/*
 * Runs one DirectShow webcam through AForge as a singleton. Connect picks a device by index and a
 * fixed resolution, StartLiveView and StopLiveView start and stop capture, and each captured frame
 * passes through VideoSource_NewFrame. That handler turns landscape frames to portrait, keeps the
 * latest one in currentFrame under frameLock, and hands a copy to OnFrameReceived. TakePhoto
 * copies the kept frame under the same lock and raises OnSnapshot with it. Settings works
 * separately through DirectShowLib, on every video input device found rather than only the
 * connected one.
 */
using AForge.Video;
using AForge.Video.DirectShow;
using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;

namespace Manager.CameraHandlers
{
    public class LogitechCameraHandler
    {
        private static readonly Lazy<LogitechCameraHandler> _instance = new Lazy<LogitechCameraHandler>(() => new LogitechCameraHandler());

        public static LogitechCameraHandler Instance => _instance.Value;

        /// <summary>
        /// Refreshed by each Connect that gets past Disconnect; stays 0 before the first one.
        /// </summary>
        public int AvailableCameraCount { get; private set; } = 0;

        /// <summary>
        /// Moniker of the connected device; set in Connect and cleared in Disconnect.
        /// </summary>
        private string _deviceMoniker;
        private VideoCapabilities liveResolution;
        private FilterInfoCollection videoDevices;
        private VideoCaptureDevice videoDevice;
        private VideoCapabilities[] videoCapabilities;

        /// <summary>
        /// Latest processed frame, written only by VideoSource_NewFrame and read only by TakePhoto.
        /// Both touch it only while holding frameLock, because frames arrive on the capture thread.
        /// </summary>
        private Bitmap currentFrame;
        private readonly object frameLock = new object();

        /// <summary>
        /// All subscribers receive the same bitmap; this class disposes it only when nobody is
        /// subscribed.
        /// </summary>
        public event Action<Bitmap> OnFrameReceived;
        /// <summary>
        /// Receives the copy made in TakePhoto; this class does not dispose it afterwards.
        /// </summary>
        public event Action<Bitmap> OnSnapshot;

        private LogitechCameraHandler() { }

        public CameraHandlerResult Connect(int cameraIndex, bool isHd)
        {
            // Any earlier device is stopped and detached first, so a reconnect does not leave the
            // old device feeding this handler.
            Disconnect();

            videoDevices = new FilterInfoCollection(FilterCategory.VideoInputDevice);
            AvailableCameraCount = videoDevices.Count;

            if (AvailableCameraCount == 0)
                return new CameraHandlerResult { Success = false, Message = "Webcam bulunamadı" };

            // cameraIndex is zero-based: with 2 devices, index 2 fails here with a message naming
            // the total. Only the upper bound is checked.
            if (cameraIndex >= AvailableCameraCount)
                return new CameraHandlerResult { Success = false, Message = $"{cameraIndex}. kamera bulunamadı. Toplam: {AvailableCameraCount}" };

            _deviceMoniker = videoDevices[cameraIndex].MonikerString;
            videoDevice = new VideoCaptureDevice(_deviceMoniker);
            videoCapabilities = videoDevice.VideoCapabilities;

            // Only an exact 1920x1080 mode (isHd) or 1280x720 mode is accepted, the first listed
            // if several match. There is no fallback to another size; a miss returns the sizes the
            // device offers.
            if (isHd)
                liveResolution = videoCapabilities.FirstOrDefault(f => f.FrameSize.Width == 1920 && f.FrameSize.Height == 1080);
            else
                liveResolution = videoCapabilities.FirstOrDefault(f => f.FrameSize.Width == 1280 && f.FrameSize.Height == 720);

            if (liveResolution == null)
            {
                var resolutions = string.Join("\n", videoCapabilities.Select(f => $"{f.FrameSize.Width}x{f.FrameSize.Height}"));
                return new CameraHandlerResult
                {
                    Success = false,
                    Message = $"İstenen çözünürlükler bulunamadı. Mevcut çözünürlükler:\n{resolutions}"
                };
            }

            videoDevice.VideoResolution = liveResolution;
            // The handler is attached here, but frames only start once StartLiveView calls Start.
            videoDevice.NewFrame += VideoSource_NewFrame;

            return new CameraHandlerResult { Success = true };
        }

        public CameraHandlerResult Disconnect()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = true, Message = "Webcam zaten bağlı değil" };

            try
            {
                // Stop is requested and awaited before the handler is detached, so no frame
                // callback is still running once these calls complete.
                videoDevice.SignalToStop();
                videoDevice.WaitForStop();
                videoDevice.NewFrame -= VideoSource_NewFrame;
                videoDevice = null;
                _deviceMoniker = null;
            }
            catch (Exception e)
            {
                // Errors only go to debug output; the result below still reports success.
                Debug.WriteLine("Disconnect hata: " + e.Message);
            }

            return new CameraHandlerResult { Success = true };
        }

        public CameraHandlerResult StartLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };
            try
            {
                videoDevice.Start();
            }
            catch (Exception e)
            {
                return new CameraHandlerResult { Success = false, Message = "Kamera başlatılamadı: " + e.Message };
            }
            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü başlatıldı" };
        }

        public CameraHandlerResult StopLiveView()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };
            try
            {
                videoDevice.Stop();
            }
            catch (Exception e)
            {
                return new CameraHandlerResult { Success = false, Message = "Canlı görüntü durdurulamadı: " + e.Message };
            }
            return new CameraHandlerResult { Success = true, Message = "Canlı görüntü durduruldu" };
        }

        public CameraHandlerResult TakePhoto()
        {
            if (videoDevice == null)
                return new CameraHandlerResult { Success = false, Message = "Webcam bağlı değil" };

            Bitmap frameToSave = null;

            // The clone is made under the lock so VideoSource_NewFrame cannot dispose currentFrame
            // mid-copy. The event then runs outside the lock.
            lock (frameLock)
            {
                // Disconnect does not clear currentFrame, so after a reconnect an earlier frame
                // can be returned until a new one arrives.
                if (currentFrame == null)
                    return new CameraHandlerResult { Success = false, Message = "Henüz görüntü alınamadı" };

                frameToSave = (Bitmap)currentFrame.Clone();
            }

            try
            {
                if (frameToSave.Width > frameToSave.Height)
                    frameToSave.RotateFlip(RotateFlipType.Rotate90FlipNone);

                OnSnapshot?.Invoke(frameToSave);
                return new CameraHandlerResult { Success = true, Message = "Fotoğraf çekildi" };
            }
            catch (Exception e)
            {
                return new CameraHandlerResult { Success = false, Message = "Fotoğraf alınırken hata: " + e.Message };
            }
        }

        /// <summary>
        /// Flag strings count as on when they are "1" or "true" in any case; anything else, null
        /// included, means manual. Number strings go through Convert.ToInt32, where null gives 0.
        /// Text that is not a number throws, which skips the remaining settings for this device and
        /// for every later one, and the error only reaches debug output.
        /// </summary>
        public void Settings(
            string antiFlicker,
            string autoFocus,
            string autoExposure,
            string exposure,
            string gain,
            string autoWhiteBalance,
            string temperature,
            string brightness,
            string contrast,
            string saturation,
            string sharpness)
        {
            try
            {
                var videoDevices = DirectShowLib.DsDevice.GetDevicesOfCat(DirectShowLib.FilterCategory.VideoInputDevice);

                foreach (var device in videoDevices)
                {
                    Object filterobj;
                    Guid iidIBaseFilter = typeof(DirectShowLib.IBaseFilter).GUID;
                    // Each device moniker is bound to its filter object so the control interfaces
                    // can be queried with as. A device that lacks one interface just skips that
                    // group.
                    device.Mon.BindToObject(null, null, ref iidIBaseFilter, out filterobj);
                    var baseFilter = (DirectShowLib.IBaseFilter)filterobj;

                    var cameraControl = baseFilter as DirectShowLib.IAMCameraControl;
                    var videoProcAmp = baseFilter as DirectShowLib.IAMVideoProcAmp;

                    bool isAutoFocus = autoFocus == "1" || autoFocus?.ToLower() == "true";
                    bool isAutoExposure = autoExposure == "1" || autoExposure?.ToLower() == "true";
                    bool isAutoWB = autoWhiteBalance == "1" || autoWhiteBalance?.ToLower() == "true";

                    if (cameraControl != null)
                    {
                        // Manual focus always uses the fixed value 30; no argument controls it.
                        if (isAutoFocus)
                            cameraControl.Set(DirectShowLib.CameraControlProperty.Focus, 0, DirectShowLib.CameraControlFlags.Auto);
                        else
                            cameraControl.Set(DirectShowLib.CameraControlProperty.Focus, 30, DirectShowLib.CameraControlFlags.Manual);

                        if (isAutoExposure)
                            cameraControl.Set(DirectShowLib.CameraControlProperty.Exposure, 0, DirectShowLib.CameraControlFlags.Auto);
                        else
                            cameraControl.Set(DirectShowLib.CameraControlProperty.Exposure, Convert.ToInt32(exposure), DirectShowLib.CameraControlFlags.Manual);
                    }

                    if (videoProcAmp != null)
                    {
                        // These five are always set manually, in this order; a bad value in one
                        // leaves the ones after it unset.
                        videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.Brightness, Convert.ToInt32(brightness), DirectShowLib.VideoProcAmpFlags.Manual);
                        videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.Contrast, Convert.ToInt32(contrast), DirectShowLib.VideoProcAmpFlags.Manual);
                        videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.Saturation, Convert.ToInt32(saturation), DirectShowLib.VideoProcAmpFlags.Manual);
                        videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.Sharpness, Convert.ToInt32(sharpness), DirectShowLib.VideoProcAmpFlags.Manual);
                        videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.Gain, Convert.ToInt32(gain), DirectShowLib.VideoProcAmpFlags.Manual);

                        // Manual white balance takes its value from temperature.
                        if (isAutoWB)
                            videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.WhiteBalance, 0, DirectShowLib.VideoProcAmpFlags.Auto);
                        else
                            videoProcAmp.Set(DirectShowLib.VideoProcAmpProperty.WhiteBalance, Convert.ToInt32(temperature), DirectShowLib.VideoProcAmpFlags.Manual);
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.WriteLine("Logitech Settings hata: " + ex.Message);
            }
        }

        /// <summary>
        /// AForge raises NewFrame on its capture thread, once per frame.
        /// </summary>
        public void VideoSource_NewFrame(object sender, NewFrameEventArgs eventArgs)
        {
            try
            {
                // The event's frame belongs to the video source, so it is copied before use. A
                // 1920x1080 frame is then rotated to 1080x1920; portrait and square frames keep
                // their size.
                Bitmap frame = (Bitmap)eventArgs.Frame.Clone();

                if (frame.Width > frame.Height)
                    frame.RotateFlip(RotateFlipType.Rotate90FlipNone);

                Bitmap forAnalysis;

                // Three bitmaps result: frame is a temporary disposed below, currentFrame is kept
                // for TakePhoto, and forAnalysis goes to subscribers. The old currentFrame is
                // disposed under the lock, so TakePhoto cannot clone a disposed bitmap.
                lock (frameLock)
                {
                    currentFrame?.Dispose();
                    currentFrame = (Bitmap)frame.Clone();
                    forAnalysis = (Bitmap)currentFrame.Clone();
                }

                frame.Dispose();

                OnFrameReceived?.Invoke(forAnalysis);

                Debug.WriteLine($"Frame: {forAnalysis.Width}x{forAnalysis.Height} - {forAnalysis.PixelFormat}");

                if (OnFrameReceived == null)
                    forAnalysis.Dispose();
            }
            catch (Exception ex)
            {
                // Exceptions stop here, so a frame that fails is skipped and does not reach the
                // capture thread.
                Debug.WriteLine("Frame işlenirken hata: " + ex.Message);
            }
        }
    }
}
