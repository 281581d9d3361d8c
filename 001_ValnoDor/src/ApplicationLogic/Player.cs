/*
 * Plays an IPlayable capture in real time on a background task, raising OnNewFrame with each frame
 * it reaches. The frame index follows a Stopwatch scaled by the capture's Frequency, so playback
 * speed is set by the capture. FPS only sets how many source frames are skipped between callbacks.
 * JumpTo, Increment, Decrement and RefreshCurrent stop playback before showing a frame. The run
 * counter, guarded by _runLock, keeps a stale task from overwriting newer state.
 */
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;

namespace ValnoDor.ApplicationLogic
{
    public class Player<T>
    {
        private double _fps;
        // Each Play starts a new run; a task whose run is no longer the latest leaves the flag
        // and the index to the newer one.
        private int _run;
        private readonly object _runLock = new object();
        
        public T CurrentFrame => Capture.GetSingularByIndex(CurrentFrameIndex);

        public IPlayable<T> Capture { get; }

        public Action OnPause { get; set; }

        public Action OnFinish { get; set; }

        public Action<T, int> OnNewFrame { get; set; }

        public bool IsPlaying { get; set; }

        public int CurrentFrameIndex { get; protected set; }

        public int TotalFrameCount { get; protected set; }

        public int Interval { get; internal set; }

        public double FPS
        {
            get { return _fps; }
            set
            {
                // FPS cannot change while playing. Interval is whole milliseconds per displayed
                // frame, so 60 gives 16.
                if (value > 0 && !IsPlaying)
                {
                    _fps = value;
                    Interval = (int)(1000/ (decimal)FPS);
                }
            }
        }

        public Player(IPlayable<T> capture)
        {
            Capture = capture;
            // Sets FPS through the setter so that Interval is filled before the first Play.
            FPS = 60;
            TotalFrameCount = capture.CountOfSingulars;
        }

        public void Increment()
        {
            JumpTo(CurrentFrameIndex + 1);
        }

        public void Decrement()
        {
            JumpTo(CurrentFrameIndex - 1);
        }

        public void JumpTo(int frame)
        {
            // Equality is checked before clamping, so Decrement at frame 0 still clamps to 0,
            // stops playback and raises OnNewFrame again.
            if (CurrentFrameIndex == frame)
                return;
            
            if (frame < 0)
            {
                frame = 0;
            }
            else if (frame >= TotalFrameCount)
            {
                frame = TotalFrameCount - 1;
            }

            if (IsPlaying)
                Stop();

            CurrentFrameIndex = frame;
            OnNewFrame?.Invoke(CurrentFrame, CurrentFrameIndex);
        }

        public void RefreshCurrent()
        {
            if (IsPlaying)
                Stop();

            OnNewFrame?.Invoke(CurrentFrame, CurrentFrameIndex);
        }

        public void Play()
        {
            if (IsPlaying)
                return;

            // Starting from the last frame rewinds to the first.
            if (CurrentFrameIndex >= TotalFrameCount - 1)
            {
                CurrentFrameIndex = 0;
            }

            int run;
            lock (_runLock)
            {
                IsPlaying = true;
                run = ++_run;
            }

            // With Frequency 120 and FPS 60 this gives 0.12 source frames per elapsed millisecond
            // and a frame jump of 2, so callbacks aim at every second frame.
            var currentFrameCoefficient = Capture.Frequency / 1000d;
            var newFrameTimeCoefficient = 1000 / Capture.Frequency;
            var frameJump = Capture.Frequency / FPS;


            // The starting index converted to milliseconds, so elapsed time counts from the
            // current position rather than from frame 0.
            var timeOffset = CurrentFrameIndex * newFrameTimeCoefficient;
            Task.Run(() =>
            {
                var nextTimeToProcess = CurrentFrameIndex * newFrameTimeCoefficient;
                var sw = new Stopwatch();
                sw.Start();

                while (IsPlaying && CurrentFrameIndex < TotalFrameCount)
                {
                    var ms = (int)sw.ElapsedMilliseconds;
                    if (ms < nextTimeToProcess - 2 - timeOffset)
                    {
                        // sleep
                        Thread.Sleep((int) (nextTimeToProcess - timeOffset - ms - 1));
                        continue;
                    }

                    // The index is recomputed from elapsed time, so slow callbacks skip frames
                    // instead of slowing playback. A Stop, JumpTo or newer Play since the check
                    // above wins, and this run ends without touching the index.
                    lock (_runLock)
                    {
                        if (!IsPlaying || run != _run)
                            break;
                        CurrentFrameIndex = (int)((ms + timeOffset) * currentFrameCoefficient);
                    }
                    // The next wake-up target lies frameJump frames past the index just set. For
                    // example, 50 ms elapsed from frame 0 at 0.12 gives index 6, and with a jump
                    // of 2 the next target is frame 8's time.
                    nextTimeToProcess = (CurrentFrameIndex + frameJump) * newFrameTimeCoefficient;
                    try
                    {
                        // An IndexOutOfRangeException from fetching or handling the frame is
                        // treated as the end: the last frame is shown and OnFinish is raised.
                        OnNewFrame?.Invoke(CurrentFrame, CurrentFrameIndex);
                    }
                    catch (IndexOutOfRangeException)
                    {
                        CurrentFrameIndex = TotalFrameCount - 1;
                        OnNewFrame?.Invoke(CurrentFrame, CurrentFrameIndex);
                        OnFinish?.Invoke();
                        break;
                    }
                }

                sw.Stop();
                // Only the latest run clears the flag, so a task that ends late cannot cancel a
                // Play started after it.
                lock (_runLock)
                {
                    if (run == _run)
                        IsPlaying = false;
                }
            });
        }

        public void Stop()
        {
            // The loop notices the cleared flag on its next pass. Taking the lock waits for an
            // index the loop is setting, so nothing set after Stop returns is overwritten.
            OnPause?.Invoke();
            lock (_runLock)
                IsPlaying = false;
        }
    }
}
