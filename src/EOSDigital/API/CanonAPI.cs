using EOSDigital.SDK;
using System;
using System.Collections.Generic;

namespace EOSDigital.API
{
    /// <summary>
    /// Starts the SDK and lists the cameras. The SDK is shared by every instance: the first one
    /// starts it and disposing the last one ends it.
    /// </summary>
    public class CanonAPI : IDisposable
    {
        private static int instanceCount = 0;
        private bool disposed = false;

        public CanonAPI()
        {
            if (instanceCount == 0)
                Check(CanonSDK.EdsInitializeSDK());
            instanceCount++;
        }

        public List<Camera> GetCameraList()
        {
            Check(CanonSDK.EdsGetCameraList(out IntPtr cameraList));
            try
            {
                Check(CanonSDK.EdsGetChildCount(cameraList, out int count));
                var cameras = new List<Camera>();
                for (int i = 0; i < count; i++)
                {
                    Check(CanonSDK.EdsGetChildAtIndex(cameraList, i, out IntPtr camera));
                    cameras.Add(new Camera(camera));
                }
                return cameras;
            }
            finally
            {
                CanonSDK.EdsRelease(cameraList);
            }
        }

        public void Dispose()
        {
            if (disposed)
                return;
            disposed = true;
            if (--instanceCount == 0)
                Check(CanonSDK.EdsTerminateSDK());
        }

        /// <summary>
        /// Turns an SDK error into an exception whose message names the error.
        /// </summary>
        internal static void Check(ErrorCode error)
        {
            if (error != ErrorCode.OK)
                throw new InvalidOperationException("Canon SDK hatası: " + error);
        }
    }
}
