/*
 * Tests the zenretix 进程 lookups and process-ending calls against real processes on Linux. Each
 * test runs copies of /bin/sleep named by UniqueName in a temp directory of its own, so no other
 * process can match those names. Start records every child, so Dispose can kill and reap them all
 * and then delete the directory. The ending test also drops CAP_KILL through capget and capset, so
 * that one match can't be ended. The window tests need xterm and xdotool.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Xunit;

namespace zenretix.Tests
{
    /// <summary>
    /// One test a job of shared/JOBS.md. Each starts only copies of /bin/sleep under unique names
    /// of its own, and ends them by their id.
    /// </summary>
    public sealed class JobTests : IDisposable
    {
        readonly DirectoryInfo dir = Directory.CreateTempSubdirectory("zenretix");
        readonly List<Process> started = new List<Process>();

        /// <summary>
        /// The result is ten characters, "zr" plus the first 8 hex digits of a GUID. That is short
        /// enough that a process running the copy carries the whole name, since Linux keeps at most
        /// 15 characters of it.
        /// </summary>
        static string UniqueName() => "zr" + Guid.NewGuid().ToString("N").Substring(0, 8);

        string CopyOfSleep(string name)
        {
            string path = Path.Combine(dir.FullName, name);
            // A second call with the same name reuses the file. This lets two StartSleep calls run
            // one path, and lets 名取路径 ask for the expected path again.
            if (!File.Exists(path))
                File.Copy("/bin/sleep", path);
            return path;
        }

        Process Start(string file, params string[] args)
        {
            Process p = Process.Start(file, args);
            // Each process is tracked before any assert runs, so a failing test still leaves
            // nothing running.
            started.Add(p);
            return p;
        }

        /// <summary>
        /// 600 seconds outlasts any test, and Dispose ends the process early.
        /// </summary>
        Process StartSleep(string name) => Start(CopyOfSleep(name), "600");

        [StructLayout(LayoutKind.Sequential)]
        struct CapHeader { public uint Version; public int Pid; }

        [StructLayout(LayoutKind.Sequential)]
        struct CapData { public uint Effective, Permitted, Inheritable; }

        [DllImport("libc.so.6")]
        static extern int capget(ref CapHeader header, [In, Out] CapData[] data);

        [DllImport("libc.so.6")]
        static extern int capset(ref CapHeader header, CapData[] data);

        /// <summary>
        /// Gives or takes CAP_KILL for the calling thread alone, so that root may fail to end
        /// another user's process.
        /// </summary>
        static void CapKill(bool on)
        {
            var header = new CapHeader { Version = 0x20080522 };
            // capget fills both entries with the current sets, and capset writes both back, so
            // only the first entry's effective CAP_KILL bit changes.
            var data = new CapData[2];
            Assert.Equal(0, capget(ref header, data));
            data[0].Effective = on ? data[0].Effective | 1u << 5 : data[0].Effective & ~(1u << 5);
            Assert.Equal(0, capset(ref header, data));
        }

        public void Dispose()
        {
            foreach (Process p in started)
            {
                // Kill(true) ends the whole tree, including xterm's child. WaitForExit then waits,
                // so the directory holding the running copies can be deleted afterwards.
                if (!p.HasExited)
                    p.Kill(true);
                p.WaitForExit();
            }
            dir.Delete(true);
        }

        [Fact]
        public void 进程名取句柄()
        {
            string name = UniqueName();
            StartSleep(name);
            StartSleep(name);
            var 进程 = new 进程();

            // Two matches give two handles joined by "|". A sleep has no window, so each handle is
            // 0, and a name with no match gives "".
            Assert.Equal("0|0", 进程.进程_进程名取多个句柄(name));
            Assert.Equal(0, 进程.进程_进程名取句柄(name));
            Assert.Equal("", 进程.进程_进程名取多个句柄(UniqueName()));
        }

        [Fact]
        public void 名取Process()
        {
            string name = UniqueName();
            Process first = StartSleep(name);
            Assert.Equal(first.Id, 进程.进程_名取PID(name));

            Process second = StartSleep(name);
            var list = new List<Process> { Process.GetCurrentProcess() };
            // The list already holds the current process and is expected to keep it, so matches
            // are appended rather than replacing what is there.
            Assert.True(进程.进程_进程名取Process集合(name, ref list));
            Assert.Equal(new[] { Environment.ProcessId, first.Id, second.Id }.OrderBy(id => id), list.Select(p => p.Id).OrderBy(id => id));

            Assert.Equal(0, 进程.进程_名取PID(UniqueName()));
            // With no match the call returns false and leaves the list as it was, which is why the
            // count stays 3.
            Assert.False(进程.进程_进程名取Process集合(UniqueName(), ref list));
            Assert.Equal(3, list.Count);
        }

        [Fact]
        public void 名取路径()
        {
            string name = UniqueName();
            StartSleep(name);

            Assert.Equal(CopyOfSleep(name), 进程.进程_名取路径(name));
            Assert.Equal("", 进程.进程_名取路径(UniqueName()));
        }

        [Fact]
        public void 结束进程()
        {
            string a = UniqueName(), b = UniqueName(), c = UniqueName();
            Process a1 = StartSleep(a), a2 = StartSleep(a), b1 = StartSleep(b), c1 = StartSleep(c);

            进程.进程_取名称和PID结束(a, a1.Id);
            Assert.True(a1.WaitForExit(5000));
            Assert.False(a2.HasExited);

            // The ".exe" suffix is expected to be ignored, so a2 still ends.
            进程.进程_取进程名结束(a + ".exe");
            Assert.True(a2.WaitForExit(5000));
            Assert.False(b1.HasExited);

            进程.进程_进程结束(b);
            // Ending a name that matches nothing is expected not to throw.
            进程.进程_取进程名结束(UniqueName());
            Assert.True(b1.WaitForExit(5000));
            // c1 still running shows that each call ended only its own name.
            Assert.False(c1.HasExited);

            // A match that can't be ended (here another user's, listed first) leaves none of the
            // others running, and the caller is told.
            string d = UniqueName();
            // The mode gives the owner rwx and group and others r-x, so user 65534 can enter the
            // directory and run the copy.
            File.SetUnixFileMode(dir.FullName, (UnixFileMode)0b111_101_101);
            // This process is started before d1, so it is the first match, and it can't be ended
            // once CAP_KILL is gone.
            Process other = Start("setpriv", "--reuid=65534", "--regid=65534", "--clear-groups", CopyOfSleep(d), "600");
            Process d1 = StartSleep(d);
            CapKill(false);
            try
            {
                Assert.Throws<AggregateException>(() => 进程.进程_进程结束(d));
                Assert.True(d1.WaitForExit(5000));
                Process d2 = StartSleep(d);
                Assert.Throws<AggregateException>(() => 进程.进程_取进程名结束(d));
                Assert.True(d2.WaitForExit(5000));
                Assert.False(other.HasExited);
            }
            finally
            {
                // CAP_KILL is restored in finally so that Dispose can still kill the other user's
                // process.
                CapKill(true);
            }
        }

        [Fact]
        public void 窗口取进程()
        {
            string title = UniqueName();
            Process xterm = Start("xterm", "-T", title, "-e", CopyOfSleep(UniqueName()), "600");
            // --sync waits until the window exists and then prints its id on one line.
            Process search = Process.Start(new ProcessStartInfo("xdotool", $"search --sync --name {title}") { RedirectStandardOutput = true });
            int window = int.Parse(search.StandardOutput.ReadLine());
            search.WaitForExit();

            // The call is expected to return nonzero for a real window. For a handle with no
            // window it should return 0 and set pid to 0.
            Assert.NotEqual(0, 进程.进程_窗口取进程PID(window, out int pid));
            Assert.Equal(xterm.Id, pid);
            IntPtr refPid = IntPtr.Zero;
            进程.进程_取窗口进程ID((IntPtr)window, ref refPid);
            Assert.Equal(xterm.Id, (int)refPid);

            Assert.Equal(0, 进程.进程_窗口取进程PID(0x7ffffff0, out pid));
            Assert.Equal(0, pid);
        }

        [Fact]
        public void 窗口标题取进程()
        {
            Process sleep = StartSleep(UniqueName());

            // Every process has an empty main-window title here, so "" matches them all.
            Assert.True(进程.进程_窗口标题取进程Process("", out Process any));
            Assert.NotNull(any);
            Assert.Contains(sleep.Id, 进程.进程_窗口标题取进程PED(""));

            string title = UniqueName();
            Assert.False(进程.进程_窗口标题取进程Process(title, out Process none));
            Assert.Null(none);
            Assert.Empty(进程.进程_窗口标题取进程PED(title));
        }

        [Fact]
        public void 句柄取进程路径()
        {
            // A handle that no window has is expected to give "".
            Assert.Equal("", 进程.进程_句柄取进程路径(0x7ffffff0));

            // Every process has main-window handle 0 here, but 0 is no window's handle.
            Assert.Equal("", 进程.进程_句柄取进程路径(0));
        }
    }
}
