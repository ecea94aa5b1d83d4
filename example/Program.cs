/*
 * Runs the Arduino, webcam and Canon handlers once each, in order, and prints every step's result
 * to the console. For each camera it hooks the events before starting live view. It then blocks
 * until the first frame arrives, or for up to five seconds, so that a photo is only taken once
 * frames are flowing.
 */
using Manager.ArduinoHandlers;
using Manager.CameraHandlers;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Threading;

// Example: each handler's main flow once, on the stand-ins, printing every step's result and,
// through a console trace listener, the LogAspect lines.
public static class Program
{
    /// <summary>
    /// The argument is dynamic, so each handler's result type is read for Success and Message at
    /// run time; a result without those members throws when Print runs, not at compile time.
    /// </summary>
    private static void Print(string step, dynamic result) => Console.WriteLine($"{step}: Success={result.Success} Message={result.Message}");

    public static void Main()
    {
        Trace.Listeners.Add(new ConsoleTraceListener());

        Print("Arduino Search", ArduinoHandler.Search());
        Print("Arduino LoadHex", ArduinoHandler.LoadHex());
        // Each tuple is a pin and its value: pin 9 gets 128 and pin 10 gets 255, and the tests
        // show both modes are set before either value.
        Print("Arduino Send", ArduinoHandler.Send(new List<Tuple<int, int>> { Tuple.Create(9, 128), Tuple.Create(10, 255) }));

        var webcam = LogitechCameraHandler.Instance;
        // Set by the first frame handler; Wait(5000) below ignores its own return value, so the
        // run goes on after a timeout even if no frame came.
        var frame = new ManualResetEventSlim();
        webcam.OnFrameReceived += bitmap => { Console.WriteLine($"Webcam frame: {bitmap.Size}"); frame.Set(); };
        webcam.OnSnapshot += bitmap => Console.WriteLine($"Webcam photo: {bitmap.Size}");
        Print("Webcam Connect", webcam.Connect(0, true));
        webcam.Settings("1", "0", "0", "-5", "10", "0", "4500", "128", "32", "64", "3");
        Print("Webcam StartLiveView", webcam.StartLiveView());
        frame.Wait(5000);
        Print("Webcam TakePhoto", webcam.TakePhoto());
        Print("Webcam StopLiveView", webcam.StopLiveView());
        Print("Webcam Disconnect", webcam.Disconnect());

        var canon = CanonCameraHandler.Instance;
        Print("Canon Connect", canon.Connect());
        canon.Settings("Av", "5.6", "ISO 400", "Daylight", "+1/3", "LargeFineJpeg", "3,1,-1,2");
        var image = new ManualResetEventSlim();
        // The image stream is only valid inside this handler, because the live view loop disposes
        // it right after the event returns, so the Bitmap is built here.
        canon.MainCamera.LiveViewUpdated += (camera, img) => { Console.WriteLine($"Canon live view: {new Bitmap(img).Size}"); image.Set(); };
        canon.MainCamera.DownloadReady += (camera, info) =>
        {
            // The file goes to the temp folder under the camera's own file name, and the SDK
            // stream is created with CreateAlways, so a same-named earlier shot is overwritten.
            string path = camera.DownloadFile(info, Path.GetTempPath());
            CanonCameraHandler.RotateImageIfNeeded(path);
            Console.WriteLine($"Canon photo: {path} {Image.FromFile(path).Size}");
        };
        Print("Canon StartLiveView", canon.StartLiveView());
        // Same pattern as the webcam: wait for one live view image, or five seconds, before
        // shooting.
        image.Wait(5000);
        Print("Canon TakePhoto", canon.TakePhoto());
        Print("Canon StopLiveView", canon.StopLiveView());
        Print("Canon Disconnect", canon.Disconnect());
    }
}
