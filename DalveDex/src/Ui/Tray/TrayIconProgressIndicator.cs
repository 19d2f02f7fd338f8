/*
 * Shows sync progress by cycling the tray icon through six frames while a sync runs, then restores
 * the normal icon. OnStart starts a repeating timer. Each tick sets the next frame and advances a
 * wrapping index. OnStop stops the timer and sets the normal icon. All icon changes pass through
 * the tray icon's dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Hardcodet.Wpf.TaskbarNotification;
using ZenleRo.Base;

namespace DalveDex.Ui.Tray
{
    public class TrayIconProgressIndicator : IProgressIndicator
    {
        /// <summary>
        /// With six frames, one full animation cycle takes 600 ms.
        /// </summary>
        private const int TimerIntervalInMs = 100;
        private const string IconResourceTemplate = "pack://application:,,,/Images/Tray/{0}.ico";

        private readonly TaskbarIcon _taskbarIcon;
        private readonly System.Timers.Timer _timer;
        private readonly IList<BitmapImage> _progressIcons = new List<BitmapImage>();
        private readonly BitmapImage _noProgressIcon;

        private int _nextIcon;

        public TrayIconProgressIndicator(TaskbarIcon taskbarIcon)
        {
            _taskbarIcon = Precondition.NotNull(taskbarIcon, "taskbarIcon");
            _noProgressIcon = new BitmapImage(new Uri(string.Format(IconResourceTemplate, "normal")));
            LoadIcons();
            // AutoReset makes Elapsed fire every interval until Stop is called. The handler runs
            // off the UI thread, which is why SetTrayIcon uses the dispatcher.
            _timer = new System.Timers.Timer(TimerIntervalInMs) {AutoReset = true};
            _timer.Elapsed += OnTimerCallback;
        }

        private void LoadIcons()
        {
            var resourceNames = new[] {"sync_01", "sync_02", "sync_03", "sync_04", "sync_05", "sync_06"};

            foreach (var resourceName in resourceNames)
            {
                _progressIcons.Add(new BitmapImage(new Uri(string.Format(IconResourceTemplate, resourceName))));
            }
        }

        private void OnTimerCallback(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            SetTrayIcon(_progressIcons[_nextIcon]);
            // The index wraps after the last frame, so 5 becomes 0 with six icons. It is not reset
            // on stop, so the next run resumes mid-cycle.
            _nextIcon = (_nextIcon + 1) % _progressIcons.Count;
        }

        void IProgressIndicator.OnStart()
        {
            // A second OnStart while the animation is running does nothing.
            if (!_timer.Enabled)
                _timer.Start();
        }

        private void SetTrayIcon(BitmapSource icon)
        {
            // IconSource belongs to the UI thread, so the change is marshalled through the icon's
            // dispatcher; Invoke blocks the timer thread until it is applied. A sync frame that
            // arrives after OnStop stopped the timer is dropped, so the normal icon stays.
            _taskbarIcon.Dispatcher.Invoke(new Action(() =>
            {
                if (_timer.Enabled || icon == _noProgressIcon)
                    _taskbarIcon.IconSource = icon;
            }));
        }

        void IProgressIndicator.OnStop()
        {
            // The normal icon is set only when a running animation is stopped, so calling OnStop
            // while idle does nothing.
            if (_timer.Enabled)
            {
                _timer.Stop();
                SetTrayIcon(_noProgressIcon);
            }
        }
    }
}
