/*
 * Finds running processes by exact name, by a substring of the main-window title or by main-window
 * handle, and returns their handles, PIDs, Process objects or executable paths, or kills them.
 * Each method takes a fresh snapshot from Process.GetProcesses or GetProcessesByName and scans it
 * in order, so no state is shared between calls and no call order is needed. Name comparisons use
 * ProcessName, which has no extension; only 进程_取进程名结束 strips ".exe" from its argument first. Two
 * P/Invoke overloads of GetWindowThreadProcessId back the handle-to-PID helpers.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace zenretix
{
    public class 进程
    {
        #region 进程名↑ 窗口标题↓

        /// <summary>
        /// Overload with an out int PID, called by 进程_窗口取进程PID; the Win32 function returns the id
        /// of the thread that created the window.
        /// </summary>
        [DllImport("user32")]
        extern private static int GetWindowThreadProcessId(IntPtr hwnd, out int pid);

        /// <summary>
        /// Overload taking the PID as ref IntPtr, called by 进程_取窗口进程ID.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetWindowThreadProcessId")]
        public static extern int GetWindowThreadProcessId(IntPtr hWndParent, ref IntPtr lpdwProcessId);

        /// <summary>
        /// 根据进程名获取所有句柄(如果失败返回"")
        /// </summary>
        /// <param name="ProssName"></param>
        /// <returns></returns>
        public string 进程_进程名取多个句柄(string ProssName)
        {
            // Handles are joined with "|", e.g. two matches with handles 1234 and 0 give "1234|0".
            // A process without a main window contributes 0, and no match leaves "".
            string str = "";
            Process[] p1 = Process.GetProcessesByName(ProssName);

            for (int i = 0; i < p1.Length; i++)
            {
                // Keeps only names equal to ProssName under case-sensitive ordinal comparison.
                if (p1[i].ProcessName == ProssName)
                {
                    if (str == "")
                    {
                        str = p1[i].MainWindowHandle.ToString();
                    }
                    else
                    {
                        str = str + "|" + p1[i].MainWindowHandle.ToString();
                    }
                }
            }
            return str;
        }//确认无误

        /// <summary>
        /// 根据进程名获取句柄(只返回第一个句柄)(如果失败返回0)
        /// </summary>
        /// <param name="ProssName"></param>
        /// <returns></returns>
        public int 进程_进程名取句柄(string ProssName)
        {

            Process[] p1 = Process.GetProcessesByName(ProssName);

            for (int i = 0; i < p1.Length; i++)
            {
                if (p1[i].ProcessName == ProssName)
                {

                    // The first match wins even when its handle is 0, which is the same value
                    // returned for no match.
                    return (int)p1[i].MainWindowHandle;
                }
            }
            return 0;
        }//确认无误

        /// <summary>
        /// 根据指定进程名结束进程(自动去掉.exe)
        /// </summary>
        /// <param name="ProssName"></param>
        public static void 进程_取进程名结束(string ProssName)
        {
            // Removes ".exe" wherever it appears, in any case.
            string s2 = ProssName.Replace(".exe", "", StringComparison.OrdinalIgnoreCase);
            List<Exception> errors = new List<Exception>();

            Process[] p1 = Process.GetProcessesByName(s2);
            for (int i = 0; i < p1.Length; i++)
            {
                if (p1[i].ProcessName == s2)
                {
                    try
                    {
                        p1[i].Kill();
                    }
                    catch (Exception e)
                    {
                        // A failing Kill doesn't stop the loop; the failures are thrown after it.
                        Console.WriteLine(e.Message);
                        errors.Add(e);
                    }
                }
            }
            if (errors.Count > 0)
            {
                // Every matching process has been tried before this throws, and each Kill failure
                // is one inner exception.
                throw new AggregateException(errors);
            }
        }//确认无误

        //根据指定进程名和对于pid结束进程
        public static void 进程_取名称和PID结束(string ProssName, int ClosePid)
        {
            Process[] p1 = Process.GetProcessesByName(ProssName);
            for (int i = 0; i < p1.Length; i++)
            {
                // Matches on Id only within the snapshot for ProssName, so a PID that belongs to a
                // differently named process is not killed. An exception from Kill leaves the
                // method, and later processes are not tried.
                if (p1[i].Id == ClosePid)
                {
                    p1[i].Kill();
                }
            }
        }

        /// <summary>
        /// Appends to the caller's list without clearing it, so Pro must be non-null. Returns true
        /// when at least one process was added.
        /// </summary>
        public static bool 进程_进程名取Process集合(string ProssName, ref List<Process> Pro)
        {
            bool boolPD = false;
            Process[] p1 = Process.GetProcessesByName(ProssName);

            for (int i = 0; i < p1.Length; i++)
            {
                if (p1[i].ProcessName == ProssName)
                {
                    boolPD = true;
                    Pro.Add(p1[i]);
                }
            }
            if (boolPD == true)
            { return true; }
            else
            { return false; }
        }

        /// <summary>
        /// 根据句柄获取进程PID(int)
        /// </summary>
        /// <param name="hwnd">句柄</param>
        /// <param name="pid">输出的pid</param>
        /// <returns></returns>
        static public int 进程_窗口取进程PID(int hwnd, out int pid)
        {
            // pid is set first to satisfy the out rule; the Win32 call writes the real PID and
            // returns the thread id, or 0 for an invalid window.
            pid = 0;
            return GetWindowThreadProcessId((IntPtr)hwnd, out pid);
        }//确认无误

        /// <summary>
        /// 根据窗口标题返回第一个进程的Process信息
        /// </summary>
        /// <param name="Title"></param>
        /// <param name="Pro"></param>
        /// <returns></returns>
        static public bool 进程_窗口标题取进程Process(string Title, out Process Pro)
        {
            Pro = null;

            Process[] p1 = Process.GetProcesses();
            for (int i = 0; i < p1.Length; i++)
            {
                // Case-sensitive substring match on the title. An empty Title matches the first
                // process in the snapshot, because IndexOf("") returns 0.
                if (p1[i].MainWindowTitle.IndexOf(Title) != -1)
                {
                    Pro = p1[i];
                    return true;
                }
            }
            return false;

        }//确认无误

        /// <summary>
        /// 根据窗口标题获取进程(list) PID(int)
        /// </summary>
        /// <param name="Title"></param>
        /// <returns></returns>
        static public List<int> 进程_窗口标题取进程PED(string Title)
        {
            List<int> pids = new List<int>();
            Process[] p1 = Process.GetProcesses();
            for (int j = 0; j < p1.Length; j++)
            {
                // Same substring rule as 进程_窗口标题取进程Process, but every matching process's Id is
                // collected. An empty list means no title matched.
                if (p1[j].MainWindowTitle.IndexOf(Title) != -1)
                {
                    pids.Add(p1[j].Id);
                }
            }
            return pids;

        }//确认无误

        /// <summary>
        /// 根据名称取PID
        /// </summary>
        /// <param name="ProssName"></param>
        /// <returns></returns>
        public static int 进程_名取PID(string ProssName)
        {
            Process[] p1 = Process.GetProcessesByName(ProssName);

            for (int i = 0; i < p1.Length; i++)
            {
                if (p1[i].ProcessName == ProssName)
                {
                    // Returns the PID of the first exact name match, or 0 when none matches.
                    return p1[i].Id;
                }
            }
            return 0;

        }//确认无误

        /// <summary>
        /// 根据句柄获取进程完整路径 (失败返回"")
        /// </summary>
        /// <param name="hwnd">句柄</param>
        /// <returns>进程路径</returns>
        static public string 进程_句柄取进程路径(int hwnd)
        {
            string str = "";
            Process[] p = Process.GetProcesses();
            for (int i = 0; i < p.Length; i++)
            {
                // A handle of 0 is no window's, so it matches no process; the first match wins.
                if (hwnd != 0 && (int)p[i].MainWindowHandle == hwnd)
                {
                    // MainModule is read only for the matched process. An exception from it, for
                    // example on access denial, leaves the method.
                    str = p[i].MainModule.FileName;
                    break;
                }
            }
            return str;

        }//确认无误

        /// <summary>
        /// 根据进程名获取进程路径
        /// </summary>
        /// <param name="prossName"></param>
        /// <returns></returns>
        static public string 进程_名取路径(string prossName)
        {
            Process[] p = Process.GetProcesses();
            for (int i = 0; i < p.Length; i++)
            {
                // Scans every process instead of using GetProcessesByName. The comparison is exact
                // and case-sensitive, and the first match's path is returned.
                if (p[i].ProcessName == prossName)
                {
                    return p[i].MainModule.FileName;
                }
            }
            return "";

        }//确认无误

        #endregion


        /// <summary>
        /// 根据窗口句柄获取进程ID
        /// </summary>
        /// <param name="hWndParent">窗口句柄</param>
        /// <param name="lpdwProcessId">输出的进程ID</param>
        /// <returns></returns>
        public static int 进程_取窗口进程ID(IntPtr hWndParent, ref IntPtr lpdwProcessId)
        {
            // Passes through to the ref IntPtr overload. The PID comes back in lpdwProcessId, and
            // the return value is the thread id.
            return GetWindowThreadProcessId(hWndParent, ref lpdwProcessId);
        }

        //通过进程名结束所有进程,只能根据进程名，不能指定PID
        public static void 进程_进程结束(string name)
        {
            // A failing Kill doesn't stop the loop; the failures are thrown after it.
            List<Exception> errors = new List<Exception>();
            Process[] a = Process.GetProcesses();
            foreach (Process p in a)
            {
                // Exact, case-sensitive comparison; unlike 进程_取进程名结束, a trailing ".exe" in name is
                // not removed, so it matches nothing.
                if (name == p.ProcessName)
                {
                    try
                    {
                        p.Kill();
                    }
                    catch (Exception e)
                    {
                        errors.Add(e);
                    }
                }
            }
            if (errors.Count > 0)
            {
                // Each failed Kill is one inner exception, and the throw happens only after all
                // processes were tried.
                throw new AggregateException(errors);
            }
        }
    }

}
