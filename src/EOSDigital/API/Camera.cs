using EOSDigital.SDK;
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;

namespace EOSDigital.API
{
    /// <summary>
    /// One camera of CanonAPI.GetCameraList. Shots saved to the host arrive through DownloadReady,
    /// live view images through LiveViewUpdated.
    /// </summary>
    public class Camera
    {
        public IntPtr Reference { get; }
        public bool SessionOpen { get; private set; }

        public event DownloadHandler DownloadReady;
        public event LiveViewUpdate LiveViewUpdated;

        // Held in a field so the SDK's callback is not collected while the session is open.
        private readonly CanonSDK.ObjectEventHandler objectEventHandler;
        private Thread liveViewThread;
        private volatile bool liveViewOn;

        internal Camera(IntPtr reference)
        {
            Reference = reference;
            objectEventHandler = OnObjectEvent;
        }

        public void OpenSession()
        {
            CanonAPI.Check(CanonSDK.EdsOpenSession(Reference));
            CanonAPI.Check(CanonSDK.EdsSetObjectEventHandler(Reference, ObjectEventID.All, objectEventHandler, IntPtr.Zero));
            SessionOpen = true;
        }

        public void CloseSession()
        {
            CanonAPI.Check(CanonSDK.EdsCloseSession(Reference));
            SessionOpen = false;
        }

        /// <summary>
        /// Writes an int or a struct property; the value is pinned and handed over as raw bytes.
        /// </summary>
        public void SetSetting<T>(PropertyID propID, T value) where T : struct
        {
            GCHandle handle = GCHandle.Alloc(value, GCHandleType.Pinned);
            try
            {
                CanonAPI.Check(CanonSDK.EdsSetPropertyData(Reference, propID, 0, Marshal.SizeOf(typeof(T)), handle.AddrOfPinnedObject()));
            }
            finally
            {
                handle.Free();
            }
        }

        public void SetCapacity(int bytesPerSector, int numberOfFreeClusters)
        {
            var capacity = new Capacity { BytesPerSector = bytesPerSector, NumberOfFreeClusters = numberOfFreeClusters, Reset = 1 };
            CanonAPI.Check(CanonSDK.EdsSetCapacity(Reference, capacity));
        }

        public void TakePhotoShutter()
        {
            CanonAPI.Check(CanonSDK.EdsSendCommand(Reference, CameraCommand.PressShutterButton, (int)ShutterButton.Completely));
            CanonAPI.Check(CanonSDK.EdsSendCommand(Reference, CameraCommand.PressShutterButton, (int)ShutterButton.OFF));
        }

        public void StartLiveView()
        {
            SetSetting(PropertyID.Evf_OutputDevice, (int)EvfOutputDevice.PC);
            liveViewOn = true;
            liveViewThread = new Thread(DownloadEvf) { IsBackground = true };
            liveViewThread.Start();
        }

        /// <summary>
        /// Ends the live view thread; LVOff turns the EVF output off, else it goes back to the
        /// camera's screen.
        /// </summary>
        public void StopLiveView(bool LVOff)
        {
            liveViewOn = false;
            liveViewThread?.Join();
            SetSetting(PropertyID.Evf_OutputDevice, LVOff ? 0 : (int)EvfOutputDevice.TFT);
        }

        /// <summary>
        /// Writes the shot into directory under the camera's file name and returns its path.
        /// </summary>
        public string DownloadFile(DownloadInfo Info, string directory)
        {
            string path = Path.Combine(directory, Info.FileName);
            CanonAPI.Check(CanonSDK.EdsCreateFileStream(path, FileCreateDisposition.CreateAlways, SDK.FileAccess.ReadWrite, out IntPtr stream));
            try
            {
                CanonAPI.Check(CanonSDK.EdsDownload(Info.Reference, Info.Size, stream));
                CanonAPI.Check(CanonSDK.EdsDownloadComplete(Info.Reference));
            }
            finally
            {
                CanonSDK.EdsRelease(stream);
            }
            return path;
        }

        private void DownloadEvf()
        {
            CanonAPI.Check(CanonSDK.EdsCreateMemoryStream(0, out IntPtr stream));
            CanonAPI.Check(CanonSDK.EdsCreateEvfImageRef(stream, out IntPtr evfImage));
            try
            {
                while (liveViewOn)
                {
                    // OBJECT_NOTREADY only means that no frame is ready yet, so it is retried;
                    // any other error ends the live view.
                    ErrorCode error = CanonSDK.EdsDownloadEvfImage(Reference, evfImage);
                    if (error == ErrorCode.OBJECT_NOTREADY)
                    {
                        Thread.Sleep(50);
                        continue;
                    }
                    if (error != ErrorCode.OK)
                        break;

                    CanonSDK.EdsGetPointer(stream, out IntPtr data);
                    CanonSDK.EdsGetLength(stream, out ulong length);
                    var image = new byte[length];
                    Marshal.Copy(data, image, 0, image.Length);
                    using (var img = new MemoryStream(image))
                        LiveViewUpdated?.Invoke(this, img);
                }
            }
            finally
            {
                CanonSDK.EdsRelease(evfImage);
                CanonSDK.EdsRelease(stream);
            }
        }

        private ErrorCode OnObjectEvent(ObjectEventID inEvent, IntPtr inRef, IntPtr inContext)
        {
            if (inEvent == ObjectEventID.DirItemRequestTransfer)
                DownloadReady?.Invoke(this, new DownloadInfo(inRef));
            return ErrorCode.OK;
        }
    }
}
