// Stand-in for the BackupStack service: "install" registers it as its installer would;
// with no argument it runs until it is stopped.
using System;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;

namespace BackupStack
{
    static class Program
    {
        static void Main(String[] args)
        {
            if (args.Length > 0 && args[0] == "install")
            {
                RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SYSTEM\CurrentControlSet\services\BackupStack");
                key.SetValue("ServiceName", "BackupStack");
                key.SetValue("ImagePath", Assembly.GetExecutingAssembly().Location);
                key.SetValue("Start", 3); // Manual
                key.Flush();
                return;
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
