namespace EOSDigital.SDK
{
    /// <summary>
    /// Values mirror the SDK's numeric codes and are passed to it as int, so they must not be
    /// renumbered.
    /// </summary>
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

    public enum BracketMode : int
    {
        Exposure = 1,
        ISO = 2,
        Whitebalance = 4,
        FlashExposure = 8,
        Unknown = -1,
    }

    /// <summary>
    /// Command codes sent to the camera; the numbers are SDK-defined.
    /// </summary>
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
}
