/*
 * Runs the Logitech webcam handler against camera index 0 through live view, a snapshot, a missing
 * camera index and device settings. Handlers added to OnFrameReceived and OnSnapshot are removed
 * within the same test. SettingsOutput captures whatever Settings prints to the console.
 */
using Manager.CameraHandlers;
using System;
using System.Drawing;
using System.IO;
using System.Threading;
using Xunit;

namespace Manager.Tests
{
    public class WebcamTests
    {
        private readonly LogitechCameraHandler webcam = LogitechCameraHandler.Instance;

        /// <summary>
        /// HD and non-HD connections must both yield frames whose width is the smaller side: 1080
        /// by 1920 and 720 by 1280.
        /// </summary>
        [Theory]
        [InlineData(true, 1080, 1920)]
        [InlineData(false, 720, 1280)]
        public void LiveViewDeliversPortraitFramesUntilStopped(bool isHd, int width, int height)
        {
            int frames = 0;
            Size size = Size.Empty;
            // size keeps only the last frame's dimensions, so the assert checks a frame that
            // arrived just before the stop.
            Action<Bitmap> onFrame = frame => { size = frame.Size; frames++; };
            webcam.OnFrameReceived += onFrame;

            Assert.True(webcam.Connect(0, isHd).Success);
            Assert.True(webcam.StartLiveView().Success);
            for (int i = 0; i < 50 && frames < 2; i++)
                Thread.Sleep(100);
            Assert.True(webcam.StopLiveView().Success);
            int stoppedAt = frames;
            // A 500 ms pause comes before detaching, and any frame arriving in that window would
            // leave frames above stoppedAt.
            Thread.Sleep(500);
            webcam.OnFrameReceived -= onFrame;

            Assert.True(stoppedAt >= 2);
            Assert.Equal(stoppedAt, frames);
            Assert.Equal(new Size(width, height), size);
        }

        [Fact]
        public void TakePhotoHandsOnAPortraitCopy()
        {
            Bitmap photo = null;
            Action<Bitmap> onSnapshot = snapshot => photo = snapshot;
            webcam.OnSnapshot += onSnapshot;
            webcam.Connect(0, false);
            // Live view runs for half a second and is stopped before TakePhoto, which must then
            // report its message and hand a 720 by 1280 bitmap to OnSnapshot.
            webcam.StartLiveView();
            Thread.Sleep(500);
            webcam.StopLiveView();

            Assert.Equal("Fotoğraf çekildi", webcam.TakePhoto().Message);
            webcam.OnSnapshot -= onSnapshot;
            Assert.Equal(new Size(720, 1280), photo.Size);
        }

        [Fact]
        public void ConnectToAMissingCameraAnswersWithTheCount()
        {
            // Asking for index 3 must answer with the index and the device count, and this expects
            // exactly one device present.
            Assert.Equal("3. kamera bulunamadı. Toplam: 1", webcam.Connect(3, true).Message);
        }

        private string SettingsOutput(string exposure)
        {
            TextWriter console = Console.Out;
            var output = new StringWriter();
            // Console output goes to a StringWriter only around the Settings call and is then put
            // back, so the returned text holds just that call's lines.
            Console.SetOut(output);
            webcam.Settings("1", "0", "0", exposure, "10", "0", "4500", "128", "32", "64", "3");
            Console.SetOut(console);
            return output.ToString();
        }

        [Fact]
        public void SettingsReachTheDeviceAndStopAtANonNumber()
        {
            Assert.Equal("Focus = 30 (Manual)\nExposure = -5 (Manual)\nBrightness = 128 (Manual)\nContrast = 32 (Manual)\nSaturation = 64 (Manual)\n"
                + "Sharpness = 3 (Manual)\nGain = 10 (Manual)\nWhiteBalance = 4500 (Manual)\n", SettingsOutput("-5"));
            // With a non-number as the fourth string, only the Focus line is printed, because
            // Settings writes each value as it applies it and stops at the first string that
            // doesn't parse.
            Assert.Equal("Focus = 30 (Manual)\n", SettingsOutput("dark"));
        }
    }
}
