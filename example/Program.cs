using System;
using zenretix;

// Prints what zenretix.进程 finds for a process name and, given a window handle too, that window's process.
if (args.Length == 0)
{
    Console.WriteLine("usage: example <process name> [window handle]");
    return 1;
}

string name = args[0];
Console.WriteLine("PID:     " + 进程.进程_名取PID(name));
Console.WriteLine("path:    " + 进程.进程_名取路径(name));
Console.WriteLine("handles: " + new 进程().进程_进程名取多个句柄(name));

if (args.Length > 1)
{
    int thread = 进程.进程_窗口取进程PID(int.Parse(args[1]), out int pid);
    Console.WriteLine($"window {args[1]}: PID {pid}, thread {thread}");
}
return 0;
