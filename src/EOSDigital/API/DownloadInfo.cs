using EOSDigital.SDK;
using System;

namespace EOSDigital.API
{
    /// <summary>
    /// A shot that the camera offers for transfer; Camera.DownloadFile writes it.
    /// </summary>
    public class DownloadInfo
    {
        internal IntPtr Reference { get; }
        public string FileName { get; }
        public ulong Size { get; }

        internal DownloadInfo(IntPtr reference)
        {
            Reference = reference;
            CanonAPI.Check(CanonSDK.EdsGetDirectoryItemInfo(reference, out DirectoryItemInfo info));
            FileName = info.FileName;
            Size = info.Size;
        }
    }
}
