// Stand-in for the Unity player (the host program): boots the engine stand-in with the game's
// assembly, runs frames in real time (about 60 a second) and takes typed commands from stdin.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using UnityEngine;

/// <summary>
/// Loads the Game assembly, boots Host and steps it about every 16 ms with real elapsed time,
/// taking one stdin command per frame unless a wait is pending.
/// </summary>
static class Program
{
    static void Main()
    {
        Assembly.Load("Game");
        var commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) commands.Add(line.Trim());
            commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Host.Boot();
        Host.Focus(true);
        var clock = Stopwatch.StartNew();
        double last = 0, waitUntil = 0;
        while (true)
        {
            Thread.Sleep(16);
            double now = clock.Elapsed.TotalSeconds;
            Host.Frame((float)(now - last));
            last = now;
            if (now < waitUntil) continue;
            if (!commands.TryTake(out var command))
            {
                if (commands.IsCompleted) return;
                continue;
            }
            var parts = command.Split(' ', 2);
            var arg = parts.Length > 1 ? parts[1].Trim() : "";
            switch (parts[0])
            {
                case "screen": Console.Write("== screen ==\n" + Host.Dump()); break;
                case "click": Console.WriteLine(Host.Click(arg) ?? "clicked " + arg); break;
                case "wait": waitUntil = now + double.Parse(arg, CultureInfo.InvariantCulture); break;
                case "focus": Host.Focus(arg == "on"); break;
                case "network": Host.Network(arg == "on"); break;
                case "quit": return;
                case "": break;
                default: Console.WriteLine("commands: screen, click PATH, wait SECONDS, focus on|off, network on|off, quit"); break;
            }
        }
    }
}
