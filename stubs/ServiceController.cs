// Stand-in for the Windows service control manager: as there, a service is a registry key.
using System.Diagnostics;
using System.Threading;
using Microsoft.Win32;

namespace System.ServiceProcess
{
    public enum ServiceControllerStatus
    {
        Stopped,
        Running
    }

    public class ServiceController
    {
        private const String servicesKey = @"SYSTEM\CurrentControlSet\services";

        public ServiceController(String name)
        {
            ServiceName = name;
        }

        public String ServiceName { get; }

        // Mono keeps key names in lower case, so each key holds its ServiceName
        public static ServiceController[] GetServices()
        {
            RegistryKey services = Registry.LocalMachine.OpenSubKey(servicesKey);
            String[] names = services?.GetSubKeyNames() ?? new String[0];
            return Array.ConvertAll(names, name => new ServiceController((String)services.OpenSubKey(name).GetValue("ServiceName")));
        }

        public ServiceControllerStatus Status
        {
            get
            {
                try
                {
                    Process.GetProcessById((int)openKey(false).GetValue("ProcessId", -1));
                    return ServiceControllerStatus.Running;
                }
                catch (ArgumentException)
                {
                    return ServiceControllerStatus.Stopped;
                }
            }
        }

        public void Start()
        {
            RegistryKey key = openKey(true);
            // This stub starts ImagePath again even when the service is running; the real class
            // throws InvalidOperationException then.
            key.SetValue("ProcessId", Process.Start((String)key.GetValue("ImagePath")).Id);
            key.Flush();
        }

        public void WaitForStatus(ServiceControllerStatus desiredStatus, TimeSpan timeout)
        {
            for (DateTime end = DateTime.Now + timeout; Status != desiredStatus; Thread.Sleep(250))
            {
                if (DateTime.Now > end)
                {
                    // This is System.TimeoutException; the real class throws
                    // System.ServiceProcess.TimeoutException.
                    throw new TimeoutException();
                }
            }
        }

        private RegistryKey openKey(Boolean writable)
        {
            return Registry.LocalMachine.OpenSubKey(servicesKey + @"\" + ServiceName, writable)
                ?? throw new InvalidOperationException("Service " + ServiceName + " was not found.");
        }
    }
}
