/*
 * Drives the Canon camera handler through connecting, applying settings, live view, downloading a
 * photo and disconnecting. After each step it reads the resulting values straight from EDSDK.dll,
 * independently of the handler's own state. Each test starts by calling Connect on the object from
 * CanonCameraHandler.Instance. The Properties helper turns a list of property IDs into the values
 * the camera reports.
 */
using EOSDigital.SDK;
using Manager.CameraHandlers;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Xunit;

namespace Manager.Tests
{
    public class CanonTests
    {
        private readonly CanonCameraHandler canon = CanonCameraHandler.Instance;

        // The stand-in EDSDK's own answer: what the camera holds.
        [DllImport("EDSDK.dll")]
        private static extern ErrorCode EdsGetPropertyData(IntPtr camera, PropertyID propID, int param, int size, out int data);

        /// <summary>
        /// A second overload of the same entry point, used to read the picture style description as
        /// a whole struct; the caller passes 32 as the size.
        /// </summary>
        [DllImport("EDSDK.dll")]
        private static extern ErrorCode EdsGetPropertyData(IntPtr camera, PropertyID propID, int param, int size, out PictureStyleDesc data);

        /// <summary>
        /// Reads each ID from the main camera as a 4-byte integer and keeps the order of the
        /// request. An ID whose read returns anything but OK comes back as -1, so a failed read
        /// shows up as a mismatch in the asserted array rather than as an exception. After Connect,
        /// Properties(SaveTo) gives {2}.
        /// </summary>
        private int[] Properties(params PropertyID[] propIDs)
        {
            return propIDs.Select(id => EdsGetPropertyData(canon.MainCamera.Reference, id, 0, 4, out int value) == ErrorCode.OK ? value : -1).ToArray();
        }

        [Fact]
        public void ConnectOpensASessionSavingToHost()
        {
            CameraHandlerResult result = canon.Connect();

            Assert.True(result.Success, result.Message);
            Assert.True(canon.MainCamera.SessionOpen);
            Assert.Equal(new[] { 2 }, Properties(PropertyID.SaveTo));
        }

        [Fact]
        public void SettingsPutEachSdkNumberOnTheCameraUntilAnUnknownString()
        {
            canon.Connect();

            // Seven strings in this order: mode, its value, ISO, white balance, exposure
            // compensation, image quality and a comma list of picture style parameters.
            canon.Settings("Av", "5.6", "ISO 400", "Daylight", "+1/3", "LargeFineJpeg", "3,1,-1,2");

            // Nine properties are read in one pass. MeteringMode, AFMode and PictureStyle must
            // also hold the asserted values, though none of the seven strings names them.
            Assert.Equal(new[] { 0x58, 2, 0x30, 0x03, 3, 0, 0x81, 0x0013FF0F, 1 }, Properties(PropertyID.ISO, PropertyID.AEModeSelect, PropertyID.Av,
                PropertyID.ExposureCompensation, PropertyID.MeteringMode, PropertyID.AFMode, PropertyID.PictureStyle, PropertyID.ImageQuality, PropertyID.WhiteBalance));
            // The struct is read separately with size 32, and its four fields must match the comma
            // list in order, including the negative saturation.
            EdsGetPropertyData(canon.MainCamera.Reference, PropertyID.PictureStyleDesc, 0, 32, out PictureStyleDesc desc);
            Assert.Equal(new[] { 3, 1, -1, 2 }, new[] { desc.Sharpness, desc.Contrast, desc.Saturation, desc.ColorTone });

            // 5.7 is not a known value for the second string, so Settings returns a message naming
            // it instead of throwing.
            Assert.Equal("Bilinmeyen değer: 5.7", canon.Settings("Tv", "5.7", "ISO 100", "Cloudy", "-1", "SmallFineJpeg", "0,0,0,0").Message);

            // ISO and AEModeSelect take the new values even though "ISO 100" comes after "5.7" in
            // the arguments, while Av, exposure compensation, image quality and white balance keep
            // the first call's values. So mode and ISO are set before the failing value, and the
            // call stops there.
            Assert.Equal(new[] { 0x48, 1, 0x30, 0x03, 0x0013FF0F, 1 }, Properties(PropertyID.ISO, PropertyID.AEModeSelect, PropertyID.Av,
                PropertyID.ExposureCompensation, PropertyID.ImageQuality, PropertyID.WhiteBalance));
        }

        [Fact]
        public void LiveViewDeliversImagesUntilStopped()
        {
            canon.Connect();
            int images = 0;
            // Building a Bitmap from each delivered image makes an undecodable frame throw, and
            // the counter rises only after that succeeds.
            canon.MainCamera.LiveViewUpdated += (camera, img) =>
            {
                new Bitmap(img).Dispose();
                images++;
            };

            Assert.True(canon.StartLiveView().Success);
            // Polls every 100 ms for up to about five seconds and leaves as soon as two images
            // have arrived.
            for (int i = 0; i < 50 && images < 2; i++)
                Thread.Sleep(100);
            Assert.True(canon.StopLiveView().Success);
            // The count is taken at stop, then the test waits 300 ms; any image arriving after
            // StopLiveView would push images above stoppedAt.
            int stoppedAt = images;
            Thread.Sleep(300);

            Assert.True(stoppedAt >= 2);
            Assert.Equal(stoppedAt, images);
            // Stopping must also set the viewfinder output device back to 0.
            Assert.Equal(new[] { 0 }, Properties(PropertyID.Evf_OutputDevice));
        }

        [Fact]
        public void PhotoIsDownloadedAndTurnedUpright()
        {
            canon.Connect();
            string path = null;
            // The download runs inside the DownloadReady event into the temp folder, so the event
            // must have fired by the time TakePhoto returns or path is still null below.
            canon.MainCamera.DownloadReady += (camera, info) => path = camera.DownloadFile(info, Path.GetTempPath());

            Assert.True(canon.TakePhoto().Success);
            // The picture must still be 40 by 60 after two calls, so a call on an already upright
            // image leaves it as it is.
            CanonCameraHandler.RotateImageIfNeeded(path);
            CanonCameraHandler.RotateImageIfNeeded(path);

            using (var photo = new Bitmap(path))
            {
                Assert.Equal(new Size(40, 60), photo.Size);
                // The file must still be a BMP after rotation; it is deleted only when both
                // asserts pass.
                Assert.Equal(ImageFormat.Bmp.Guid, photo.RawFormat.Guid);
            }
            File.Delete(path);
        }

        [Fact]
        public void DisconnectClosesTheSessionAndFailsBeforeAnyConnect()
        {
            canon.Connect();
            var camera = canon.MainCamera;

            Assert.True(canon.Disconnect().Success);
            // The camera object kept from before Disconnect must now report its session closed.
            Assert.False(camera.SessionOpen);

            // With both handler fields nulled, Disconnect must answer with an error message
            // starting with this text instead of throwing.
            canon.APIHandler = null;
            canon.MainCamera = null;
            Assert.StartsWith("Kameraya bağlantısı sonlandırılırken hata", canon.Disconnect().Message);
        }
    }
}
