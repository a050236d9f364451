// The start: does the Unity player's part. Registers the scenes, loads scene 0, then runs frames
// (about 60 a second) while typed lines drive the device stand-in.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;

public static class Program
{
    public static void Main()
    {
        Scenes.Register();
        Engine.LoadScene(0);
        var reader = new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) Handset.Type(line);
            Handset.Type("quit");
        }) { IsBackground = true };
        reader.Start();
        var clock = Stopwatch.StartNew();
        long frame = 0;
        while (!Engine.Quitting)
        {
            Engine.RunFrame();
            frame++;
            long wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }
}
