// Stand-in for the AForge.Video, AForge.Video.DirectShow and DirectShowLib packages and for
// DirectShow itself, which these machines lack: one webcam offering 640x480, 1280x720 and
// 1920x1080, with the members LogitechCameraHandler calls.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;

namespace AForge.Video
{
    public class NewFrameEventArgs : EventArgs
    {
        public NewFrameEventArgs(Bitmap frame)
        {
            Frame = frame;
        }

        public Bitmap Frame { get; }
    }

    public delegate void NewFrameEventHandler(object sender, NewFrameEventArgs eventArgs);
}

namespace AForge.Video.DirectShow
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = new Guid("860BB310-5D01-11D0-BD3B-00A0C911CE86");
    }

    public class FilterInfo
    {
        public string MonikerString { get; set; }
    }

    // The devices of a category: the one stand-in webcam is a video input device.
    public class FilterInfoCollection : List<FilterInfo>
    {
        public FilterInfoCollection(Guid category)
        {
            if (category == FilterCategory.VideoInputDevice)
                Add(new FilterInfo { MonikerString = "@device:pnp:stand-in-webcam" });
        }
    }

    public class VideoCapabilities
    {
        public Size FrameSize { get; set; }
    }

    // Captures on its own thread: landscape frames of the chosen size, a new shade each, five a
    // second.
    public class VideoCaptureDevice
    {
        private Thread thread;
        private volatile bool stopping;

        /// <summary>
        /// The moniker is ignored, so any device string gives the same synthetic camera; AForge
        /// opens the device that the moniker names.
        /// </summary>
        public VideoCaptureDevice(string deviceMoniker) { }

        /// <summary>
        /// A fixed list of three sizes, unlike AForge, which reads the capabilities from the
        /// device.
        /// </summary>
        public VideoCapabilities[] VideoCapabilities { get; } = new[] { new Size(640, 480), new Size(1280, 720), new Size(1920, 1080) }
            .Select(size => new VideoCapabilities { FrameSize = size }).ToArray();

        public VideoCapabilities VideoResolution { get; set; }

        public event NewFrameEventHandler NewFrame;

        public void Start()
        {
            stopping = false;
            Size size = (VideoResolution ?? VideoCapabilities[0]).FrameSize;
            thread = new Thread(() => Capture(size)) { IsBackground = true };
            thread.Start();
        }

        private void Capture(Size size)
        {
            for (int shade = 0; !stopping; shade = (shade + 16) % 256)
            {
                using (var frame = new Bitmap(size.Width, size.Height))
                {
                    using (Graphics graphics = Graphics.FromImage(frame))
                        graphics.Clear(Color.FromArgb(shade, 255 - shade, 128));
                    NewFrame?.Invoke(this, new NewFrameEventArgs(frame));
                }
                Thread.Sleep(200);
            }
        }

        public void SignalToStop()
        {
            stopping = true;
        }

        public void WaitForStop()
        {
            thread?.Join();
            thread = null;
        }

        public void Stop()
        {
            SignalToStop();
            WaitForStop();
        }
    }
}

namespace DirectShowLib
{
    public static class FilterCategory
    {
        public static readonly Guid VideoInputDevice = AForge.Video.DirectShow.FilterCategory.VideoInputDevice;
    }

    public class DsDevice
    {
        public DsMoniker Mon { get; } = new DsMoniker();

        public static DsDevice[] GetDevicesOfCat(Guid category)
        {
            return category == FilterCategory.VideoInputDevice ? new[] { new DsDevice() } : new DsDevice[0];
        }
    }

    public class DsMoniker
    {
        /// <summary>
        /// Every argument is ignored and a WebcamFilter always comes back, whereas a real moniker
        /// binds to the named device's filter for the requested interface.
        /// </summary>
        public void BindToObject(object bindContext, object monikerToLeft, ref Guid interfaceId, out object filter)
        {
            filter = new WebcamFilter();
        }
    }

    public interface IBaseFilter { }

    public interface IAMCameraControl
    {
        int Set(CameraControlProperty property, int value, CameraControlFlags flags);
    }

    public interface IAMVideoProcAmp
    {
        int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags);
    }

    public enum CameraControlProperty { Exposure = 4, Focus = 6 }

    public enum CameraControlFlags { Auto = 1, Manual = 2 }

    public enum VideoProcAmpProperty { Brightness = 0, Contrast = 1, Saturation = 3, Sharpness = 4, WhiteBalance = 7, Gain = 9 }

    public enum VideoProcAmpFlags { Auto = 1, Manual = 2 }

    // The webcam's filter: writes each value it is given to the console.
    public class WebcamFilter : IBaseFilter, IAMCameraControl, IAMVideoProcAmp
    {
        public int Set(CameraControlProperty property, int value, CameraControlFlags flags) => Print(property.ToString(), value, flags.ToString());

        public int Set(VideoProcAmpProperty property, int value, VideoProcAmpFlags flags) => Print(property.ToString(), value, flags.ToString());

        private int Print(string property, int value, string flags)
        {
            Console.WriteLine($"{property} = {value} ({flags})");
            // Every Set returns 0 and changes no frame, unlike DirectShow, where the device
            // applies the value and the result is its HRESULT.
            return 0;
        }
    }
}
