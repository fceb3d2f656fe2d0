using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using PeldaFen;
using PeldaFen.Example;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PeldaFen.Tests
{
    /// <summary>The player as a test drives it: a fresh scene, frames, and the robot server on this machine.</summary>
    public static class Host
    {
        /// <summary>Ends the last test's player and starts an empty scene.</summary>
        public static void NewScene()
        {
            // PlayerLoop.End runs before anything is reset, so the last test's player is ended
            // before its state changes under it.
            PlayerLoop.End();
            // These requests are static on Engine and outlive a scene, so a value a previous test
            // left could be acted on by the new scene.
            Engine.ChangeTextureName = Engine.ChangeShapeName = Engine.ChangeMask = null;
            Engine.ChangeLedColor = new Color32(0, 0, 0, 0);
            // The default face is "alex", the name the tests look it up by.
            ModelPaths.ModelName = "alex";
            Application.dataPath = RobotScene.FindDataPath();
            // A test that needs another rate sets it after this call, since this call overwrites
            // it.
            Application.targetFrameRate = 30;
            Application.isPlaying = true;
        }

        /// <summary>A fresh robot scene, as the example loads it.</summary>
        public static Engine StartRobot()
        {
            NewScene();
            PeldaFen.Example.RobotScene.Build();
            return Engine.Instance;
        }

        public static void Frames(int count)
        {
            for (int i = 0; i < count; i++) PlayerLoop.Frame();
        }

        /// <summary>
        /// Runs frames until the condition holds; false if it never does within the frame budget. What the robot
        /// server's thread hands to the player may take longer than the frames, so the budget is also 10 seconds.
        /// </summary>
        public static bool FramesUntil(Func<bool> condition, int maxFrames = 300)
        {
            var watch = Stopwatch.StartNew();
            // Stops once the condition holds, or once both budgets are spent. If 300 frames take 1
            // s, frames keep running until 10 s have passed.
            for (int i = 0; !condition() && (i < maxFrames || watch.Elapsed.TotalSeconds < 10); i++) PlayerLoop.Frame();
            // The condition is checked again rather than trusting the loop, so a last frame that
            // made it true still counts.
            return condition();
        }

        /// <summary>Captures what the scripts log while the action runs, then while frames run until the text is logged.</summary>
        public static string LogUntil(string expected, Action action)
        {
            var inner = new StringWriter();
            // The robot server's thread may log while frames run, so writes go through a
            // synchronized wrapper.
            TextWriter log = TextWriter.Synchronized(inner);
            // Reads lock the wrapper so that a write in progress is not seen half done.
            Func<string> text = () => { lock (log) return inner.ToString(); };
            Capture(log, () =>
            {
                action();
                // Runs inside Capture, so the log stays installed while the frames this waits on
                // run.
                FramesUntil(() => text().Contains(expected));
            });
            return text();
        }

        /// <summary>Captures what the scripts log while the action runs.</summary>
        public static string Log(Action action)
        {
            var inner = new StringWriter();
            TextWriter log = TextWriter.Synchronized(inner);
            Capture(log, action);
            lock (log) return inner.ToString();
        }

        private static void Capture(TextWriter log, Action action)
        {
            // Console output is process-wide and is restored in finally, so a failing action
            // cannot leave later tests writing into this log.
            TextWriter oldOut = Console.Out, oldError = Console.Error;
            Console.SetOut(log);
            Console.SetError(log);
            try { action(); }
            finally { Console.SetOut(oldOut); Console.SetError(oldError); }
        }

        /// <summary>Runs the example program with arguments; its output once it exits.</summary>
        public static string RunExample(params string[] args)
        {
            var start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true, RedirectStandardError = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "PeldaFen.Example.dll"));
            foreach (string arg in args) start.ArgumentList.Add(arg);
            using (Process process = Process.Start(start))
            {
                // Stderr is read asynchronously while stdout is read to the end. Reading both in
                // turn could stall if the child fills the unread pipe.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();
                // 60 s for the example to quit. A hang fails the test instead of blocking it.
                Assert.True(process.WaitForExit(60000), "the example did not quit");
                // Stdout comes first and stderr after it, not interleaved.
                return output + error.Result;
            }
        }
    }

    /// <summary>The robot server, listening on this machine at the port the program connects to.</summary>
    public sealed class RobotServer : IDisposable
    {
        /// <summary>
        /// The fixed loopback port is shared by every test. The assembly turns off parallel tests
        /// so only one listener holds it at a time.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 8082);
        private TcpClient client;
        private Engine engine;

        /// <summary>
        /// The listener starts in the constructor, so it is listening before the program is told to
        /// connect.
        /// </summary>
        public RobotServer() => listener.Start();

        /// <summary>Waits for the program's connection, running frames meanwhile.</summary>
        public void Accept()
        {
            // Accepting asynchronously lets frames keep running while the program connects.
            var accepting = listener.AcceptTcpClientAsync();
            Assert.True(Host.FramesUntil(() => accepting.IsCompleted), "the program did not connect");
            client = accepting.Result;
            // The engine is kept so Dispose checks the same one that connected.
            engine = Engine.Instance;
            // The socket being accepted is not enough. The player must also have seen the
            // connection on a frame.
            Assert.True(Host.FramesUntil(() => engine.IsConnected), "the program did not register the connection");
        }

        /// <summary>Sends one command line (or, with no end, a piece of one) and reads the program's acknowledgement byte.</summary>
        public void Send(string line, string end = "\n")
        {
            byte[] bytes = Encoding.ASCII.GetBytes(line + end);
            client.GetStream().Write(bytes, 0, bytes.Length);
            // Every send waits for the program's zero acknowledgement byte. A closed connection
            // reads -1 and fails here.
            Assert.Equal(0, client.GetStream().ReadByte());
        }

        public void Dispose()
        {
            // The client is null when Accept never completed.
            client?.Close();
            listener.Stop();
            // The program's receiving thread ends once it has reported the disconnect.
            if (engine != null) Assert.True(Host.FramesUntil(() => !engine.IsConnected), "the program did not see the disconnect");
        }
    }
}
