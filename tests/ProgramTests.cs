using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Xunit;

namespace Service_Starter.Tests
{
    public class ProgramTests
    {
        private static readonly String starter = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Service_Starter.exe");

        private static int run(String executable, String registry)
        {
            // Runs the program under mono with its own registry directory, so it never writes the
            // shared registry.
            ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + executable + "\"") { UseShellExecute = false };
            start.EnvironmentVariables["MONO_REGISTRY_PATH"] = registry;
            Process process = Process.Start(start);
            process.WaitForExit();
            return process.ExitCode;
        }

        private static Object serviceValue(String name)
        {
            // Disposed, so that Mono reads it anew
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SYSTEM\CurrentControlSet\services\BackupStack"))
            {
                return key.GetValue(name);
            }
        }

        [Fact]
        public void installsAndStartsTheServiceOnce()
        {
            String registry = Path.GetTempPath() + Guid.NewGuid();
            // Set here too, so that Registry in this process reads what the starter writes.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", registry);
            try
            {
                Assert.Equal(0, run(starter, registry));
                Assert.Equal(1, serviceValue("DelayedAutoStart"));
                Assert.Equal(2, serviceValue("Start"));
                Object processId = serviceValue("ProcessId");

                // A second run must leave the recorded ProcessId as it was, so the service is not
                // started twice.
                Assert.Equal(0, run(starter, registry));
                Assert.Equal(processId, serviceValue("ProcessId"));
                // Throws ArgumentException if that process has already ended.
                Process.GetProcessById((int)processId);
            }
            finally
            {
                // Matches the BackupStack.exe beside the starter and kills the process the first
                // run left behind.
                Process.Start("pkill", "-f " + starter.Replace("Service_Starter", "BackupStack")).WaitForExit();
            }
        }

        [Fact]
        public void logsTheFailedInstallAndTheMissingService()
        {
            // Copied alone into an empty directory, so the install fails. Both failures must land
            // in the log while the exit code stays 0.
            String alone = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName + "/Service_Starter.exe";
            File.Copy(starter, alone);
            Assert.Equal(0, run(alone, Path.GetTempPath() + Guid.NewGuid()));
            String log = File.ReadAllText(Path.ChangeExtension(alone, ".log"));
            Assert.Contains("Win32Exception", log);
            Assert.Contains("InvalidOperationException", log);
        }
    }
}
