/*
 * Hooks the install, rollback and uninstall phases that the installer tooling runs on this
 * RunInstaller-marked class. Before installing, it ends running copies of the app and service and
 * registers an event source under the Application log. After installing, it starts the service
 * executable from the folder this assembly was loaded from. Rollback and uninstall end those
 * processes again, and the rollback and uninstall completion hooks remove the event source.
 */
using System.Collections;
using System.Configuration.Install;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace SOLRELIO.InstalUtil
{
    [System.ComponentModel.RunInstaller(true)]
    public class MyInstaller : Installer
    {
        private readonly string _logName = "Application";
        private readonly string _eventSource = "SOLRELIO FileLauncher";
        private readonly string _appName = "FileLauncher";
        private readonly string _serviceName = "FileLauncher.Service";
        private readonly string _serviceExe = "FileLauncher.Service.exe";

        protected override void OnBeforeInstall(IDictionary savedState)
        {
            base.OnBeforeInstall(savedState);
            StopServiceAndApp();
            CreateEventSource();
        }

        protected override void OnAfterInstall(IDictionary savedState)
        {
            base.OnAfterInstall(savedState);
            StartService();
        }

        protected override void OnBeforeRollback(IDictionary savedState)
        {
            base.OnBeforeRollback(savedState);
            StopServiceAndApp();
        }

        protected override void OnAfterRollback(IDictionary savedState)
        {
            base.OnAfterRollback(savedState);
            RemoveEventSource();
        }
        protected override void OnBeforeUninstall(IDictionary savedState)
        {
            // Processes are ended before the base uninstall runs, unlike the other hooks, so no
            // copy is still running while the base uninstall does its work.
            StopServiceAndApp();
            base.OnBeforeUninstall(savedState);
        }

        protected override void OnAfterUninstall(IDictionary savedState)
        {
            base.OnAfterUninstall(savedState);
            RemoveEventSource();
        }


        private void CreateEventSource()
        {
            // The existence check keeps a repeated install from throwing, since registering a
            // source that already exists raises an exception.
            if (!EventLog.SourceExists(_eventSource))
            {
                EventLog.CreateEventSource(_eventSource, _logName);
            }
        }

        private void RemoveEventSource()
        {
            if (EventLog.SourceExists(_eventSource))
            {
                EventLog.DeleteEventSource(_eventSource);
            }
        }


        private void StartService()
        {
            // The directory of this assembly is the install folder, and the relative FileName is
            // resolved there; the service is launched without waiting for it.
            var targetDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            Process.Start(new ProcessStartInfo
            {
                WorkingDirectory = targetDir,
                FileName = _serviceExe
            });
        }

        /// <summary>
        /// Kills and waits for exit; copies that cannot be killed raise and abort this step.
        /// </summary>
        private void StopServiceAndApp()
        {
            // Process names are matched without the ".exe" extension.
            foreach (var process in Process.GetProcessesByName(_appName))
            {
                process.Kill();
                process.WaitForExit();
            }
            foreach (var process in Process.GetProcessesByName(_serviceName))
            {
                process.Kill();
                process.WaitForExit();
            }
        }
    }
}
