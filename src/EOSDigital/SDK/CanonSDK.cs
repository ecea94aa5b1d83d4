/*
 * Declares the EDSDK entry points as P/Invoke calls into EDSDK.dll, together with the two structs
 * that cross the native boundary. Almost every call returns an ErrorCode, which the API classes
 * pass to CanonAPI.Check. Most functions hand out or take opaque IntPtr references, which the
 * callers release with EdsRelease. The struct layouts must match the native ones field by field,
 * because the marshaller copies them in declared order.
 */
using System;
using System.Runtime.InteropServices;

namespace EOSDigital.SDK
{
    /// <summary>
    /// Declarations of the EDSDK functions that the API classes call, and the structs they pass.
    /// </summary>
    public static class CanonSDK
    {
        /// <summary>
        /// A bare file name, so the DLL is found through the normal native library search path,
        /// such as the application folder.
        /// </summary>
        private const string DllPath = "EDSDK.dll";

        /// <summary>
        /// Marshalled to a native function pointer when it is passed to EdsSetObjectEventHandler;
        /// the delegate must stay referenced for as long as the SDK may call it.
        /// </summary>
        public delegate ErrorCode ObjectEventHandler(ObjectEventID inEvent, IntPtr inRef, IntPtr inContext);

        [DllImport(DllPath)] public static extern ErrorCode EdsInitializeSDK();
        [DllImport(DllPath)] public static extern ErrorCode EdsTerminateSDK();
        [DllImport(DllPath)] public static extern ErrorCode EdsGetCameraList(out IntPtr outCameraListRef);
        [DllImport(DllPath)] public static extern ErrorCode EdsGetChildCount(IntPtr inRef, out int outCount);
        [DllImport(DllPath)] public static extern ErrorCode EdsGetChildAtIndex(IntPtr inRef, int inIndex, out IntPtr outRef);
        [DllImport(DllPath)] public static extern int EdsRelease(IntPtr inRef);
        [DllImport(DllPath)] public static extern ErrorCode EdsOpenSession(IntPtr inCameraRef);
        [DllImport(DllPath)] public static extern ErrorCode EdsCloseSession(IntPtr inCameraRef);
        /// <summary>
        /// The SDK reads inPropertySize bytes from inPropertyData; Camera.SetSetting passes
        /// Marshal.SizeOf of the value's type together with a pinned pointer to it.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsSetPropertyData(IntPtr inRef, PropertyID inPropertyID, int inParam, int inPropertySize, IntPtr inPropertyData);
        /// <summary>
        /// The struct is passed by value, so the SDK gets a copy of the three ints.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsSetCapacity(IntPtr inCameraRef, Capacity inCapacity);
        [DllImport(DllPath)] public static extern ErrorCode EdsSendCommand(IntPtr inCameraRef, CameraCommand inCommand, int inParam);
        /// <summary>
        /// Passing ObjectEventID.All, as Camera does, registers one handler for every object event;
        /// the context pointer is handed back unchanged on each callback.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsSetObjectEventHandler(IntPtr inCameraRef, ObjectEventID inEvent, ObjectEventHandler inObjectEventHandler, IntPtr inContext);
        [DllImport(DllPath)] public static extern ErrorCode EdsGetDirectoryItemInfo(IntPtr inDirItemRef, out DirectoryItemInfo outDirItemInfo);
        /// <summary>
        /// With no CharSet given, DllImport marshals the path as an ANSI string, so characters
        /// outside the system code page may not survive.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsCreateFileStream(string inFileName, FileCreateDisposition inCreateDisposition, FileAccess inDesiredAccess, out IntPtr outStream);
        /// <summary>
        /// inReadSize is the full item size taken from DirectoryItemInfo.Size, so the whole file is
        /// read in one call.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsDownload(IntPtr inDirItemRef, ulong inReadSize, IntPtr outStream);
        [DllImport(DllPath)] public static extern ErrorCode EdsDownloadComplete(IntPtr inDirItemRef);
        [DllImport(DllPath)] public static extern ErrorCode EdsCreateMemoryStream(ulong inBufferSize, out IntPtr outStream);
        [DllImport(DllPath)] public static extern ErrorCode EdsCreateEvfImageRef(IntPtr inStreamRef, out IntPtr outEvfImageRef);
        [DllImport(DllPath)] public static extern ErrorCode EdsDownloadEvfImage(IntPtr inCameraRef, IntPtr inEvfImageRef);
        /// <summary>
        /// The pointer and the length together describe the bytes currently held in a memory
        /// stream; Camera copies exactly that many bytes for each live view frame.
        /// </summary>
        [DllImport(DllPath)] public static extern ErrorCode EdsGetPointer(IntPtr inStreamRef, out IntPtr outPointer);
        [DllImport(DllPath)] public static extern ErrorCode EdsGetLength(IntPtr inStreamRef, out ulong outLength);
    }

    /// <summary>
    /// Three sequential ints make 12 bytes; the field order here, not the property names used in
    /// Camera.SetCapacity, decides what the SDK reads.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct Capacity
    {
        public int NumberOfFreeClusters;
        public int BytesPerSector;
        public int Reset;
    }

    /// <summary>
    /// Filled by EdsGetDirectoryItemInfo through an out parameter, so the sizes and the order must
    /// match the native struct exactly.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8, CharSet = CharSet.Ansi)]
    public struct DirectoryItemInfo
    {
        /// <summary>
        /// A 64-bit size, so files above 4 GB are described without overflow.
        /// </summary>
        public ulong Size;
        public int IsFolder;
        public uint GroupID;
        public uint Option;
        /// <summary>
        /// An inline 256-byte ANSI buffer; the name is read up to its first null.
        /// </summary>
        [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
        public string FileName;
        public uint Format;
        public uint DateTime;
    }
}
