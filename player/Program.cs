/*
 * Drives the game from text commands. A background thread feeds standard input into a queue, while
 * the main thread loads the Title scene and ticks the engine every frame. Each frame it takes at
 * most one queued line and hands it to Run, then prints any reply. A wait pushes waitUntil
 * forward, so frames keep ticking but no command is read until then. Unless GAME_API_URI is
 * already set, a local GameServer is started first and its addresses are published through
 * environment variables.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using UnityEngine;

namespace Player
{
    /// <summary>
    /// Starts the game: loads the Title scene and runs the frame loop, taking commands from standard input
    /// (tap PATH, hold PATH, release, drag FROM TO [down], text PATH VALUE, back, wait SECONDS, dump [PATH], quit) until quit or the end of input.
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            // The reader thread fills this queue and the loop below drains one line per frame. The
            // background flag keeps the reader from holding the process open.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                // Marks the end of input, so the loop can stop once every queued line has run.
                lines.CompleteAdding();
            }) { IsBackground = true }.Start();

            // The game's server stand-in runs beside the player unless GAME_API_URI points elsewhere.
            GameServer.Server server = null;
            // These variables are set before the first scene loads, so anything that reads them
            // during Title sees the local server.
            if (Environment.GetEnvironmentVariable("GAME_API_URI") == null)
            {
                server = GameServer.Server.Start();
                Environment.SetEnvironmentVariable("GAME_API_URI", server.ApiUri);
                Environment.SetEnvironmentVariable("GAME_STORAGE_URI", server.StorageUri);
                Environment.SetEnvironmentVariable("GAME_HOST_MAP", "notifications.example=" + server.BaseUrl);
            }

            SceneTable.Register();
            Engine.LoadSceneNow("Title");
            float waitUntil = 0;
            while (!Engine.quitRequested)
            {
                Engine.Tick();
                // Ticking goes on during a wait; only command reading pauses.
                if (Time.time < waitUntil) continue;
                // IsCompleted is true only after CompleteAdding and with the queue empty, so lines
                // read before the end of input still run.
                if (lines.IsCompleted) break;
                // TryTake does not block, so a frame with no input simply moves on.
                if (!lines.TryTake(out var command)) continue;
                var result = Run(command.Trim(), ref waitUntil);
                if (result != null) Console.WriteLine(result);
            }
            server?.Dispose();
            return 0;
        }

        private static string Run(string command, ref float waitUntil)
        {
            // A count of 2 keeps everything after the command word as one argument: "text
            // Form/Name hello world" gives "text" and "Form/Name hello world".
            var parts = command.Split(' ', 2, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0) return null;
            var arg = parts.Length > 1 ? parts[1].Trim() : null;
            switch (parts[0])
            {
                case "tap": return Commands.Tap(arg ?? "");
                case "hold": return Commands.Hold(arg ?? "");
                case "release": return Commands.Release();
                case "text":
                    // This splits at the first space only, so the value may contain spaces: path
                    // "Form/Name", value "hello world". With no value, the value is empty.
                    var pv = (arg ?? "").Split(' ', 2);
                    return Commands.Text(pv[0], pv.Length > 1 ? pv[1] : "");
                case "drag":
                    var ft = (arg ?? "").Split(' ', StringSplitOptions.RemoveEmptyEntries);
                    if (ft.Length < 2) return "drag FROM TO [down]";
                    return Commands.Drag(ft[0], ft[1], ft.Length > 2 && ft[2] == "down");
                case "back": return Commands.Back();
                case "wait":
                    // Invariant culture makes "1.5" read the same on every locale. "wait 1.5" at
                    // Time.time 10 holds commands until 11.5, and a bare wait waits zero seconds.
                    waitUntil = Time.time + float.Parse(arg ?? "0", System.Globalization.CultureInfo.InvariantCulture);
                    return null;
                case "dump": return Commands.Dump(arg);
                case "quit": Engine.quitRequested = true; return null;
                default: return "unknown command: " + parts[0];
            }
        }
    }
}
