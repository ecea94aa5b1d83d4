/*
 * Integer enums and one struct that mirror values passed to and from the camera SDK: property IDs,
 * command codes, setting values, event IDs and error codes. Callers cast members to int before
 * handing them to the camera. CanonCameraHandler.Settings picks ImageQuality, WhiteBalance, AFMode
 * and PictureStyle members by comparing member names with strings, so renaming a member changes
 * which input strings are accepted.
 */
using System.Runtime.InteropServices;

namespace EOSDigital.SDK
{
    public enum AFMode : int
    {
        OneShot = 0,
        AIServo = 1,
        AIFocus = 2,
        Manual = 3,
        Unknown = -1,
    }

    public enum BatteryQuality : int
    {
        Empty = 0,
        Low = 9,
        Half = 49,
        Normal = 80,
        High = 69,
        Quarter = 19,
        AC = -1,
    }

    /// <summary>
    /// Exposure, ISO, Whitebalance and FlashExposure are distinct powers of two, so they can be
    /// combined bitwise. Unknown is -1, which has every bit set.
    /// </summary>
    public enum BracketMode : int
    {
        Exposure = 1,
        ISO = 2,
        Whitebalance = 4,
        FlashExposure = 8,
        Unknown = -1,
    }

    public enum CameraCommand : int
    {
        TakePicture = 0,
        ExtendShutDownTimer = 1,
        BulbStart = 2,
        BulbEnd = 3,
        PressShutterButton = 4,
        DoEvfAf = 258,
        DriveLensEvf = 259,
        DoClickWBEvf = 260,
    }

    /// <summary>
    /// Keys for Camera.SetSetting. The value each key takes differs: PictureStyleDesc takes the
    /// struct below, while the others are set with ints in CanonCameraHandler.
    /// </summary>
    public enum PropertyID : int
    {
        SaveTo = 0x0B,
        ImageQuality = 0x100,
        WhiteBalance = 0x106,
        PictureStyle = 0x114,
        PictureStyleDesc = 0x115,
        ISO = 0x402,
        MeteringMode = 0x403,
        AFMode = 0x404,
        Av = 0x405,
        ExposureCompensation = 0x407,
        AEModeSelect = 0x436,
        Evf_OutputDevice = 0x500,
    }

    public enum SaveTo : int
    {
        Host = 2,
    }

    /// <summary>
    /// Flags of the Evf_OutputDevice property: where live view images go.
    /// </summary>
    public enum EvfOutputDevice : int
    {
        TFT = 1,
        PC = 2,
    }

    public enum PictureStyle : int
    {
        Standard = 0x81,
    }

    /// <summary>
    /// JPEG-only image qualities.
    /// </summary>
    public enum ImageQuality : int
    {
        /// <summary>
        /// Matched by exact, case-sensitive member name in CanonCameraHandler.Settings. The input
        /// "LargeFineJpeg" selects 0x0013FF0F, while a string matching no member leaves image
        /// quality unchanged.
        /// </summary>
        LargeJpeg = 0x0010FF0F,
        Middle1Jpeg = 0x0510FF0F,
        Middle2Jpeg = 0x0610FF0F,
        SmallJpeg = 0x0210FF0F,
        LargeFineJpeg = 0x0013FF0F,
        LargeNormalJpeg = 0x0012FF0F,
        MiddleFineJpeg = 0x0113FF0F,
        MiddleNormalJpeg = 0x0112FF0F,
        SmallFineJpeg = 0x0213FF0F,
        SmallNormalJpeg = 0x0212FF0F,
        Small1FineJpeg = 0x0E13FF0F,
        Small1NormalJpeg = 0x0E12FF0F,
        Small2Jpeg = 0x0F13FF0F,
        Small3Jpeg = 0x1013FF0F,
    }

    public enum WhiteBalance : int
    {
        /// <summary>
        /// Values skip 7, 13, 14, 17 and 22, and two are negative, so members are walked with
        /// Enum.GetValues, as Settings does, rather than over a numeric range.
        /// </summary>
        Auto = 0,
        Daylight = 1,
        Cloudy = 2,
        Tungsten = 3,
        Fluorescent = 4,
        Strobe = 5,
        WhitePaper = 6,
        Shade = 8,
        ColorTemp = 9,
        PCSet1 = 10,
        PCSet2 = 11,
        PCSet3 = 12,
        WhitePaper2 = 15,
        WhitePaper3 = 16,
        WhitePaper4 = 18,
        WhitePaper5 = 19,
        PCSet4 = 20,
        PCSet5 = 21,
        AwbWhite = 23,
        Click = -1,
        Pasted = -2,
    }

    public enum ShutterButton : int
    {
        OFF = 0,
        Completely = 3,
    }

    public enum PropertyEventID : int
    {
    }

    public enum ObjectEventID : int
    {
        All = 0x200,
        DirItemRequestTransfer = 0x208,
    }

    public enum StateEventID : int
    {
    }

    public enum FileCreateDisposition : int
    {
        CreateAlways = 1,
    }

    public enum FileAccess : int
    {
        ReadWrite = 2,
    }

    public enum ErrorCode : int
    {
        OK = 0,
        OBJECT_NOTREADY = 0xA102,
    }

    /// <summary>
    /// Parameters of a picture style, in the SDK's layout. Sharpness is a uint in the SDK, held
    /// here as int with the same size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 8)]
    public struct PictureStyleDesc
    {
        /// <summary>
        /// Field order and types fix the memory layout, so reordering or retyping one field shifts
        /// every later one. Settings fills only Contrast, Sharpness, Saturation and ColorTone, so
        /// the four uint fields go out as 0.
        /// </summary>
        public int Contrast;
        public int Sharpness;
        public int Saturation;
        public int ColorTone;
        public uint FilterEffect;
        public uint ToningEffect;
        public uint SharpFineness;
        public uint SharpThreshold;
    }
}
