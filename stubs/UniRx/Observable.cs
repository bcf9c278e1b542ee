// Plain stand-in for UniRx, written from how the scripts call it: Observable.Start runs its work
// on the thread pool, Observable.Timer fires once on the SynchronizationContext of the thread that
// subscribed (the engine's main thread), unless the subscription was disposed first.
using System;
using System.Threading;
using System.Threading.Tasks;
using UnityEngine;

namespace UniRx
{
    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public interface IObservable<T>
    {
        IDisposable Subscribe(Action<T> onNext);
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source)
        {
            return source.Subscribe(x => { });
        }
    }

    public static class Observable
    {
        public static IObservable<Unit> Start(Action action)
        {
            return new StartObservable(Task.Run(action));
        }

        public static IObservable<long> Timer(TimeSpan dueTime)
        {
            return new TimerObservable(dueTime);
        }

        private class StartObservable : IObservable<Unit>
        {
            private Task task;

            public StartObservable(Task task)
            {
                this.task = task;
            }

            public IDisposable Subscribe(Action<Unit> onNext)
            {
                task.ContinueWith(t =>
                {
                    if (t.IsFaulted)
                    {
                        // A faulted action is only logged in this stub; in UniRx, a Subscribe
                        // without onError rethrows the error.
                        Debug.LogException(t.Exception.InnerException);
                        return;
                    }
                    onNext(Unit.Default);
                });
                // The returned subscription cannot cancel anything: disposing it does not stop
                // onNext here, unlike UniRx, where a disposed subscription receives nothing.
                return new Subscription(null);
            }
        }

        private class TimerObservable : IObservable<long>
        {
            private TimeSpan dueTime;

            public TimerObservable(TimeSpan dueTime)
            {
                this.dueTime = dueTime;
            }

            public IDisposable Subscribe(Action<long> onNext)
            {
                var context = SynchronizationContext.Current ?? EngineLoop.Context;
                Subscription subscription = null;
                var timer = new Timer(state => context.Post(s =>
                {
                    if (!subscription.disposed)
                    {
                        subscription.Dispose();
                        onNext(0);
                    }
                }, null));
                subscription = new Subscription(timer);
                timer.Change(dueTime, Timeout.InfiniteTimeSpan);
                return subscription;
            }
        }

        private class Subscription : IDisposable
        {
            internal volatile bool disposed;
            private Timer timer;

            public Subscription(Timer timer)
            {
                this.timer = timer;
            }

            public void Dispose()
            {
                disposed = true;
                if (timer != null)
                {
                    timer.Dispose();
                }
            }
        }
    }
}
