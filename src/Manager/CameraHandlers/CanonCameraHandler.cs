/*
 * Drives one camera through the EOSDigital API as a process-wide singleton. Connect must come
 * first: it replaces the CanonAPI instance, opens a session on the first camera listed and directs
 * image saving to the host. Settings, StartLiveView, StopLiveView and TakePhoto then act on
 * MainCamera, and Disconnect closes the session and disposes the API. Each of these catches
 * exceptions and returns a CameraHandlerResult instead. RotateImageIfNeeded does not use the
 * camera; it turns a saved landscape image file into portrait in place.
 */
using Manager.LogHandlers;
using System;
using System.Drawing;
using System.Drawing.Imaging;

namespace Manager.CameraHandlers
{
    public class CanonCameraHandler
    {
        /// <summary>
        /// Lazy creates the single instance once, on first access to Instance.
        /// </summary>
        private static readonly Lazy<CanonCameraHandler> _instance = new Lazy<CanonCameraHandler>(() => new CanonCameraHandler());
        public static CanonCameraHandler Instance => _instance.Value;

        /// <summary>
        /// Replaced by each Connect; Disconnect disposes it but leaves the reference set.
        /// </summary>
        public EOSDigital.API.CanonAPI APIHandler { get; set; }
        /// <summary>
        /// Always the first camera from GetCameraList; null until a Connect finds one.
        /// </summary>
        public EOSDigital.API.Camera MainCamera { get; set; }

        private CanonCameraHandler() { }

        /// <summary>
        /// Applies exposure and style settings in one pass. If one step fails, every later step is
        /// skipped and the result reports the error, so the order of the calls matters.
        /// </summary>
        [LogAspect]
        public CameraHandlerResult Settings(string AEMode, string AvFNumber, string IsoMode, string WhiteBalanceMode, string ExposureCompMode, string ImageQualityMode, string PictureStyleMode)
        {
            // Settings already written stay on the camera when a later step throws. For example,
            // if the Av step throws, ISO and AE mode remain changed and nothing after Av is
            // written.
            try
            {
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ISO, EOSDigital.API.ISOValues.GetValue(IsoMode).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.AEModeSelect, EOSDigital.API.AEModeValues.GetValue(AEMode).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.Av, EOSDigital.API.AvValues.GetValue(AvFNumber).IntValue);
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ExposureCompensation, EOSDigital.API.ExpCompValues.GetValue(ExposureCompMode).IntValue);
                // Metering is fixed to Evaluative, and below AF is fixed to OneShot, whatever the
                // caller passes.
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.MeteringMode, EOSDigital.API.MeteringModeValues.GetValue("Evaluative").IntValue);

                foreach (var value in Enum.GetValues(typeof(EOSDigital.SDK.AFMode)))
                {
                    if (value.ToString() == "OneShot")
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.AFMode, (int)value);
                        break;
                    }
                }

                // PictureStyleMode is "sharpness,contrast,saturation,colortone", so "3,0,0,0"
                // gives Sharpness 3 and the others 0. Fewer than four parts throws
                // IndexOutOfRangeException, and a non-number throws FormatException. Either ends
                // in a failure result after the exposure, metering and AF settings were already
                // written.
                EOSDigital.SDK.PictureStyleDesc PictureStyleDesc = new EOSDigital.SDK.PictureStyleDesc
                {
                    Sharpness = Convert.ToInt32(PictureStyleMode.Split(',')[0]),
                    Contrast = Convert.ToInt32(PictureStyleMode.Split(',')[1]),
                    Saturation = Convert.ToInt32(PictureStyleMode.Split(',')[2]),
                    ColorTone = Convert.ToInt32(PictureStyleMode.Split(',')[3])
                };
                // The Standard style is selected first, and the parameter struct is written after
                // it.
                foreach (var value in Enum.GetValues(typeof(EOSDigital.SDK.PictureStyle)))
                {
                    if (value.ToString() == "Standard")
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.PictureStyle, (int)value);
                        break;
                    }
                }
                MainCamera.SetSetting(EOSDigital.SDK.PropertyID.PictureStyleDesc, PictureStyleDesc);

                // Image quality is matched by enum member name, as white balance is below.
                foreach (var value in Enum.GetValues(typeof(EOSDigital.SDK.ImageQuality)))
                {
                    // A name matching no member leaves this setting unchanged and still yields
                    // success. String == is ordinal, so "largefinejpeg" does not match.
                    if (value.ToString() == ImageQualityMode)
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.ImageQuality, (int)value);
                        break;
                    }
                }

                foreach (var value in Enum.GetValues(typeof(EOSDigital.SDK.WhiteBalance)))
                {
                    if (value.ToString() == WhiteBalanceMode)
                    {
                        MainCamera.SetSetting(EOSDigital.SDK.PropertyID.WhiteBalance, (int)value);
                        break;
                    }
                }
                return new CameraHandlerResult() { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = ex.Message, Data = null };
            }
        }

        [LogAspect]
        public CameraHandlerResult Connect()
        {
            try
            {
                // If the CanonAPI constructor throws, APIHandler keeps the old object undisposed
                // and the failure is returned.
                var previousAPI = APIHandler;
                APIHandler = new EOSDigital.API.CanonAPI();
                previousAPI?.Dispose();
                var cameras = APIHandler.GetCameraList();

                if (cameras.Count > 0)
                {
                    // A session left open from an earlier Connect is closed before MainCamera is
                    // replaced; with no previous camera, the null check skips this.
                    if (MainCamera?.SessionOpen == true)
                        MainCamera.CloseSession();

                    MainCamera = cameras[0];
                    MainCamera.OpenSession();
                    // Images are saved to the host, and SetCapacity is then called with fixed
                    // figures.
                    MainCamera.SetSetting(EOSDigital.SDK.PropertyID.SaveTo, (int)EOSDigital.SDK.SaveTo.Host);
                    MainCamera.SetCapacity(4096, int.MaxValue);
                    return new CameraHandlerResult() { Success = true, Message = "", Data = null };
                }
                else
                {
                    return new CameraHandlerResult() { Success = false, Message = "Kamera bulunamadı", Data = null };
                }
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = ex.Message, Data = null };
            }
        }

        [LogAspect]
        public CameraHandlerResult Disconnect()
        {
            try
            {
                // If Connect never ran, APIHandler is null, so Dispose throws and the catch
                // returns a failure.
                if (MainCamera != null && MainCamera.SessionOpen)
                    MainCamera.CloseSession();

                APIHandler.Dispose();
                return new CameraHandlerResult() { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = $"Kameraya bağlantısı sonlandırılırken hata ile karşılaşıldı: {ex.Message}", Data = null };
            }
        }
        [LogAspect]
        public CameraHandlerResult StartLiveView()
        {
            try
            {
                // Without a successful Connect, MainCamera is null and a failure is returned
                // instead of an exception.
                if (MainCamera == null)
                    return new CameraHandlerResult() { Success = false, Message = "Kamera bulunamadı", Data = null };
                MainCamera.StartLiveView();

                return new CameraHandlerResult() { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = ex.Message, Data = null };
            }
        }
        [LogAspect]
        public CameraHandlerResult StopLiveView()
            {
            try
            {
                // Unlike StartLiveView, a missing camera is not an error here; the call still
                // reports success.
                if (MainCamera != null)
                    MainCamera.StopLiveView(true);

                return new CameraHandlerResult() { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = ex.Message, Data = null };
            }
        }
        [LogAspect]
        public CameraHandlerResult TakePhoto()
        {
            try
            {
                if (MainCamera == null)
                    return new CameraHandlerResult() { Success = false, Message = "Kamera bulunamadı", Data = null };
                // Success only means the shutter call returned without throwing; no image is
                // returned here and Data stays null.
                MainCamera.TakePhotoShutter();
                return new CameraHandlerResult() { Success = true, Message = "", Data = null };
            }
            catch (Exception ex)
            {
                return new CameraHandlerResult() { Success = false, Message = ex.Message, Data = null };
            }
        }

        /// <summary>
        /// Landscape image files are rotated 90° clockwise and written back to the same path in
        /// their original format, so 6000x4000 becomes 4000x6000. Portrait and square files are
        /// rewritten unrotated.
        /// </summary>
        public static void RotateImageIfNeeded(string filePath)
        {
            Bitmap clonedBitmap;
            ImageFormat format;
            using (var bitmap = new Bitmap(filePath))
            {
                // The format is read from the loaded file, because the copy made below does not
                // carry it.
                format = bitmap.RawFormat;

                if (bitmap.Width > bitmap.Height)
                    bitmap.RotateFlip(RotateFlipType.Rotate90FlipNone);

                // A Bitmap loaded from a file keeps that file locked until disposed. The copy lets
                // the original be disposed when the using block ends, so the copy can then
                // overwrite the same path.
                clonedBitmap = new Bitmap(bitmap);
            }

            using (clonedBitmap)
            {
                clonedBitmap.Save(filePath, format);
            }
        }
    }

    /// <summary>
    /// Shared by both camera handlers; in CanonCameraHandler Data is always null and Message is
    /// empty on success.
    /// </summary>
    public class CameraHandlerResult
    {
        public bool Success { get; set; }
        public string Message { get; set; }
        public object Data { get; set; }
    }
}
