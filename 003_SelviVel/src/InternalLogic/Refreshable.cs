/*
 * Run starts a background loop that calls Refresh and then waits RefreshFrequency seconds, until
 * Stop cancels it. Refresh stores RefreshCore's result in Item and raises Refreshed with it, and
 * also raises Notification when NotifyIf accepts it.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

namespace SelviVel.InternalLogic
{
    /// <summary>
    /// Keeps an item refreshed every <see cref="RefreshFrequency"/> seconds.
    /// </summary>
    internal class Refreshable<T>
    {
        private CancellationTokenSource _cts;

        public int RefreshFrequency { get; set; }
        public Func<bool> CanRefresh { get; set; }
        public Func<T> RefreshCore { get; set; }
        public Predicate<T> NotifyIf { get; set; }
        public T Item { get; private set; }

        public event EventHandler<T> Refreshed;
        public event EventHandler<T> Notification;

        public void Run()
        {
            var cts = _cts = new CancellationTokenSource();
            Task.Run(async () =>
            {
                while (!cts.IsCancellationRequested)
                {
                    Refresh();
                    // The empty continuation swallows the cancellation, so Stop ends the wait at
                    // once without an exception and the loop exits on its next check.
                    await Task.Delay(RefreshFrequency * 1000, cts.Token).ContinueWith(_ => { });
                }
            });
        }

        public void Stop()
        {
            _cts?.Cancel();
        }

        public void Refresh()
        {
            // When CanRefresh is null the refresh goes ahead. Only an explicit false skips it,
            // which leaves Item and both events untouched.
            if (CanRefresh?.Invoke() == false)
                return;

            Item = RefreshCore();
            Refreshed?.Invoke(this, Item);
            if (NotifyIf?.Invoke(Item) == true)
                Notification?.Invoke(this, Item);
        }
    }
}
