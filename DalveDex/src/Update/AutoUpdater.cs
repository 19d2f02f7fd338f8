/*
 * Runs update work off the caller's thread. Start checks for a newer version through the updater
 * and, if one exists, calls the new-version callback. DownloadAndInstallNewVersion downloads the
 * installer, launches it and then calls the update-started action. Each call spawns its own
 * thread, and both callbacks run on that thread rather than the caller's. Failures are logged as
 * warnings and swallowed, so callers get no signal when a check or download fails.
 */
using System;
using System.Diagnostics;
using System.Threading;
using NLog;
using ZenleRo.Base;

namespace DalveDex.Update
{
    public class AutoUpdater
    {
        private static readonly Logger Logger = LogManager.GetCurrentClassLogger();

        private readonly IUpdater _updater;
        private readonly Action _newVersionCallback;
        private readonly Action _updateStartedAction;

        public AutoUpdater(IUpdater updater, Action newVersionCallback, Action updateStartedAction)
        {
            _updater = Precondition.NotNull(updater, "updater");
            _newVersionCallback = Precondition.NotNull(newVersionCallback, "newVersionCallback");
            _updateStartedAction = Precondition.NotNull(updateStartedAction, "updateStartedAction");
        }

        public void Start()
        {
            Logger.Trace("Starting auto updater");
            new Thread(delegate() {
                try {
                    Logger.Debug("Checking for new version");
                    if (_updater.CheckForNewVersion()) {
                        Logger.Trace("New version found, firing 'new version' callback");
                        _newVersionCallback();
                    }
                }
                catch (Exception exception) {
                    Logger.WarnException("Exception during auto-update", exception);
                }
            }).Start();
        }

        public void DownloadAndInstallNewVersion()
        {
            new Thread(delegate() {
                try {
                    Logger.Debug("Downloading new version");
                    var setupFile = _updater.DownloadNewVersion();

                    Logger.Debug("Starting update");
                    // The update-started action runs only after the installer process has been
                    // launched; an exception from the download or from Process.Start skips it.
                    Process.Start(setupFile, "/U");

                    Logger.Trace("Firing 'update started' callback");
                    _updateStartedAction();
                }
                catch (Exception exception) {
                    Logger.WarnException("Exception during auto-update download and install", exception);
                }
            }).Start();
        }
    }
}
