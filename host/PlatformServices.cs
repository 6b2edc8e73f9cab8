// The start on this machine: what the Android platform project did for SyreLin. These classes
// implement the platform services of src/Interfaces.cs.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using SQLite.Net.Interop;
using SQLite.Net.Platform.Generic;

namespace SyreLin.Host
{
    /// <summary>
    /// DataFolder must be assigned before DirectoryDB is read, since Directory.CreateDirectory
    /// throws on null.
    /// </summary>
    public class Config : IConfig
    {
        public static string DataFolder;

        public string DirectoryDB
        {
            get
            {
                // The folder is created on each read; CreateDirectory does nothing when it already
                // exists, so repeated reads are harmless.
                Directory.CreateDirectory(DataFolder);
                return DataFolder;
            }
        }

        /// <summary>
        /// One platform object per Config, created when the Config is constructed.
        /// </summary>
        public ISQLitePlatform Platform { get; } = new SQLitePlatformGeneric();
    }

    public class MachineDevice : IDevice
    {
        public string GetIdentifier()
        {
            const string machineId = "/etc/machine-id";
            // Trim removes the trailing newline of the file. Where the file does not exist, the
            // machine name is used instead.
            return File.Exists(machineId) ? File.ReadAllText(machineId).Trim() : Environment.MachineName;
        }
    }

    public class ScreenData : IScreenData
    {
        public int widthScreen()
        {
            // Always 720, whatever the real display size.
            return 720;
        }
    }

    public class CloseApplication : ICloseApplication
    {
        /// <summary>
        /// Static, so the host can wait on it. Once set it stays set, and any later wait returns at
        /// once.
        /// </summary>
        public static readonly ManualResetEventSlim Closed = new ManualResetEventSlim();

        public void closeApplication()
        {
            Closed.Set();
        }
    }

    // Runs the synchronization of the user's own records in the background, as the phone's service did.
    public class Services : IServices
    {
        /// <summary>
        /// Starts as a completed task, so statusSynchronization reports false before the first
        /// sync.
        /// </summary>
        public static Task Running = Task.CompletedTask;

        public void serviceSync(User user)
        {
            // The flag is set before the task starts, so it is already true when serviceSync
            // returns. The finally block clears it even when a step throws, and the exception then
            // stays in Running rather than reaching the caller.
            App.statusSynchronization = true;
            // Task.Run returns at once. A second call while one is running replaces Running, so
            // the status follows only the latest task.
            Running = Task.Run(async () =>
            {
                try
                {
                    // Each step starts only after the previous one has finished; an exception
                    // stops all later steps, including the log entry.
                    var synchronization = new Synchronization();
                    await synchronization.herdsSynchronization(user, string.Empty, 0, null);
                    await synchronization.animalsSynchronization(user, string.Empty, 0);
                    await synchronization.heatsSynchronization(user, string.Empty, 0, null);
                    await synchronization.animalControlSynchronization(user, string.Empty, 0, null);
                    await synchronization.controlDetailSynchronization(user, string.Empty, 0);
                    await synchronization.precipitationsSynchronization(user, string.Empty, 0, null);
                    await synchronization.weighingSynchronization(user, string.Empty, 0, null);
                    await synchronization.geneticResourceSynchronization(user, string.Empty, 0, null);
                    await synchronization.animalEventsSynchronization(user, string.Empty, 0, null);
                    await synchronization.Farmsynchronization(user, string.Empty, 0, null);
                    await synchronization.notesSynchronization(user, null);
                    await synchronization.breedingSynchronization(user, string.Empty, 0);
                    await synchronization.breedingLogSynchronization(user, string.Empty, 0);
                    await synchronization.userGrantSynchronization(user, string.Empty, 0);
                    // Logged only after every step has completed.
                    synchronization.SaveApiLog("sync", "General", true, string.Empty, 0, user.idApp, string.Empty);
                }
                finally
                {
                    App.statusSynchronization = false;
                }
            });
        }

        public bool statusSynchronization()
        {
            // Reads the task, not App.statusSynchronization: true while the latest task is still
            // running.
            return !Running.IsCompleted;
        }
    }
}
