// The Android host's part: launch the app's activity on the Android stand-in and run its main loop
// until Ctrl+C (or for QUAROLIX_RUN_SECONDS seconds, when set).
using System;
using System.Threading;
using Android.App;
using Android.OS;
using QuaroLix.Droid.Main;

var stop = new CancellationTokenSource();
Console.CancelKeyPress += (_, e) => { e.Cancel = true; stop.Cancel(); };
if (int.TryParse(Environment.GetEnvironmentVariable("QUAROLIX_RUN_SECONDS"), out var seconds))
    stop.CancelAfter(TimeSpan.FromSeconds(seconds));

ActivityThread.Launch<MainActivity>();
Looper.RunLoop(stop.Token);
