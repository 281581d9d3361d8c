/*
 * Runs Callback about every Period milliseconds on a background thread, using the inherited
 * stopwatch as its clock. Each run gets NextCallbackArg and Owner. Calling Stop ends the loop.
 */
using ValnoDor.Imaging;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ValnoDor.ApplicationLogic
{
    public class Timer<T1, T2> : Stopwatch
    {

        public T1 NextCallbackArg { get; set; }

        public Action<T1, T2> Callback { get; set; }

        public int Period { get; private set; }

        private Task _task { get; set; }
        public T2 Owner { get; private set; }

        public Timer(T2 owner, int period)
        {

            // An already-finished task, so the first StartTimer has something to wait on.
            _task = Task.Run(() => { });
            Owner = owner;
            this.Period = period;
        }

        public void StartTimer()
        {
            // Waits for any callback still running from an earlier loop.
            _task.Wait();
            new Thread(() =>
            {
                this.Start();
                while (this.IsRunning)
                {
                    var elapsed = (int)this.ElapsedMilliseconds;
                    // we call the method up to 2ms before the period has passed
                    if (elapsed >= Period - 2)
                    {

                        _task = Task.Run(() =>
                        {
                            if (this.Callback != null && this.NextCallbackArg != null)
                                this.Callback(this.NextCallbackArg, Owner);
                        });
                        // Restarting here means the callback's run time counts toward the next
                        // period.
                        this.Restart();
                        _task.Wait();
                    }
                    else
                    {
                        // The rest of the period: with Period 100 and elapsed 40, this sleeps 60
                        // ms.
                        Thread.Sleep(this.Period - elapsed);
                    }
                };
            }).Start();
        }
    }
}
