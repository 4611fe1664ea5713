/*
 * Helpers for the serial tests. PtyPair starts socat to link two pseudo-terminals, makes their
 * paths symlinks in a fresh temp folder, and waits until both exist. Dispose stops socat and
 * deletes the folder. FrameQueue collects a port's valid messages into a blocking queue for taking
 * with a timeout.
 */
using System.Collections.Concurrent;
using System.Diagnostics;
using AltaLor.Isl;
using Xunit;

namespace Isl.Tests
{
    /// <summary>
    /// A linked pseudo-terminal pair made by socat: bytes written to one end come out of the other.
    /// </summary>
    public sealed class PtyPair : IDisposable
    {
        public string A { get; }
        public string B { get; }
        readonly Process _socat;
        readonly string _dir;

        public PtyPair()
        {
            _dir = Directory.CreateTempSubdirectory("pty").FullName;
            A = Path.Combine(_dir, "a");
            B = Path.Combine(_dir, "b");
            // raw and echo=0 pass bytes through unchanged and send nothing back. link= names the
            // symlink each end gets.
            var psi = new ProcessStartInfo("socat", $"pty,raw,echo=0,link={A} pty,raw,echo=0,link={B}") { RedirectStandardError = true };
            _socat = Process.Start(psi)!;
            var until = DateTime.UtcNow.AddSeconds(10);
            // Polls every 20 ms for up to 10 s. If socat exits early or time runs out, the
            // constructor throws with socat's error output.
            while (!(File.Exists(A) && File.Exists(B)))
            {
                if (DateTime.UtcNow > until || _socat.HasExited)
                    throw new InvalidOperationException("socat did not make the pty pair: " + _socat.StandardError.ReadToEnd());
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Kill only if socat still runs, then wait so the links are gone before the folder is
            // removed recursively.
            if (!_socat.HasExited)
                _socat.Kill();
            _socat.WaitForExit(5000);
            _socat.Dispose();
            Directory.Delete(_dir, true);
        }
    }

    /// <summary>
    /// Queues the frames a port receives, for taking one at a time with a timeout.
    /// </summary>
    public sealed class FrameQueue
    {
        readonly BlockingCollection<ValidMessageReceivedEventArgs> _frames = new();

        public FrameQueue(IslPort port)
        {
            port.ValidMessageReceived += (s, e) => _frames.Add(e);
        }

        public ValidMessageReceivedEventArgs Take(int timeoutMs = 5000)
        {
            Assert.True(_frames.TryTake(out var frame, timeoutMs), "no frame arrived in time");
            return frame;
        }

        /// <summary>
        /// Takes and discards one frame if one arrives within waitMs, and returns whether it did.
        /// </summary>
        public bool Any(int waitMs) => _frames.TryTake(out _, waitMs);
    }
}
