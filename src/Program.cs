using System;
using System.ServiceProcess;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using SharedStack.Utilities;

namespace Service_Starter
{
    static class Program
    {
        /// <summary>
        /// First install the service, then start it
        /// </summary>
        [STAThread]
        static void Main()
        {
            try
            {
                // First try to install the service if it is not installed
                Boolean is_installed = false;
                ServiceController[] services = ServiceController.GetServices();
                foreach (ServiceController controller in services)
                {
                    // Match is on the service name, not the display name, and is case-sensitive.
                    if (controller.ServiceName == "BackupStack")
                    {
                        is_installed = true;
                    }
                }

                if (!is_installed)
                {
                    String executable = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
                    executable = Path.Combine(executable, "BackupStack.exe");

                    // Now call the actual command line to add the service
                    // We don't need to worry too much about permissions because this command is launched from a run=as service
                    Process process = new Process();
                    process.StartInfo.FileName = executable;
                    process.StartInfo.Arguments = "install";
                    process.StartInfo.UseShellExecute = true;
                    process.Start();
                    // The wait is capped at one minute; if the installer is still running after
                    // that, the code carries on and may find no registry key yet.
                    process.WaitForExit(60000);
                    System.Threading.Thread.Sleep(500);

                    // The above doesn't allow us to set the service to delayed start, but we can set it via the registry
                    setDelayedStart();
                }
            }
            catch (Exception e)
            {
                Logger.logException(e);
            }


            // Now start
            try
            {
                ServiceController service = new ServiceController("BackupStack");
                // Status throws if the service still does not exist (for example, the install above
                // failed); the catch below logs that exception like the others.
                if (service.Status == ServiceControllerStatus.Running)
                { // Already running so no need to start
                    return;
                }

                TimeSpan timeout = TimeSpan.FromMilliseconds(60000); // 1 minute
                service.Start();
                // Throws System.ServiceProcess.TimeoutException if the service has not reached
                // Running within the minute; that is logged here too.
                service.WaitForStatus(ServiceControllerStatus.Running, timeout);
            }
            catch (Exception e)
            {
                Logger.logException(e);
            }
        }

        /// <summary>
        /// Now set delayed start
        /// This will make OneDrive available
        /// Rather annoying that dotNet does not allow us to set it
        /// </summary>
        private static void setDelayedStart()
        {
            // OpenSubKey returns null when the service key is absent, so the SetValue below then
            // throws and is logged by the caller's catch.
            using (Microsoft.Win32.RegistryKey key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BackupStack", true))
            {
                key.SetValue("DelayedAutoStart", 1);
                // Delayed start only takes effect when Start is 2 (automatic), so both values are
                // written together.
                key.SetValue("Start", 2); // Automatic
                key.Flush();
            }
        }
    }
}
