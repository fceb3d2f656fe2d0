// Replacement for UniRx (Reactive Extensions for Unity): only the members the project calls, written from those callers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine;

namespace UniRx
{
    public interface IObservable<T>
    {
        IDisposable Subscribe(IObserver<T> observer);
    }

    public struct Unit
    {
        public static readonly Unit Default = new Unit();
    }

    public class Subject<T> : IObservable<T>, IObserver<T>
    {
        private readonly List<IObserver<T>> observers = new List<IObserver<T>>();

        public void OnNext(T value) { foreach (IObserver<T> o in Snapshot()) o.OnNext(value); }
        public void OnError(Exception error) { foreach (IObserver<T> o in Snapshot()) o.OnError(error); }
        /// <summary>
        /// This stub does not stop the subject on completion or error: later OnNext calls still
        /// reach observers, and later subscribers are not told it ended. UniRx's Subject stops and
        /// sends the stored completion or error to new subscribers.
        /// </summary>
        public void OnCompleted() { foreach (IObserver<T> o in Snapshot()) o.OnCompleted(); }

        public IDisposable Subscribe(IObserver<T> observer)
        {
            lock (observers) observers.Add(observer);
            return new Subscription(() => { lock (observers) observers.Remove(observer); });
        }

        private IObserver<T>[] Snapshot() { lock (observers) return observers.ToArray(); }
    }

    internal sealed class Subscription : IDisposable
    {
        private Action dispose;

        public Subscription(Action dispose) { this.dispose = dispose; }

        public void Dispose() => Interlocked.Exchange(ref dispose, null)?.Invoke();
    }

    internal sealed class Observer<T> : IObserver<T>
    {
        private readonly Action<T> onNext;
        private readonly Action<Exception> onError;
        private readonly Action onCompleted;

        public Observer(Action<T> onNext, Action<Exception> onError, Action onCompleted)
        {
            this.onNext = onNext;
            this.onError = onError;
            this.onCompleted = onCompleted;
        }

        public void OnNext(T value) => onNext(value);
        public void OnError(Exception error) => onError(error);
        public void OnCompleted() => onCompleted();
    }

    /// <summary>An observable made from its subscribe function.</summary>
    internal sealed class AnonymousObservable<T> : IObservable<T>
    {
        private readonly Func<IObserver<T>, IDisposable> subscribe;

        public AnonymousObservable(Func<IObserver<T>, IDisposable> subscribe) { this.subscribe = subscribe; }

        public IDisposable Subscribe(IObserver<T> observer) => subscribe(observer);
    }

    public static class Observable
    {
        // Errors with no handler are thrown, as in UniRx.
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) =>
            source.Subscribe(onNext, e => throw e);

        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
            source.Subscribe(new Observer<T>(onNext, onError, () => { }));

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) =>
            new AnonymousObservable<T>(o => source.Subscribe(new Observer<T>(v => { if (predicate(v)) o.OnNext(v); }, o.OnError, o.OnCompleted)));

        public static IObservable<T> AsObservable<T>(this IObservable<T> source) => new AnonymousObservable<T>(source.Subscribe);

        /// <summary>Delivers every notification on the player loop's thread.</summary>
        public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) =>
            new AnonymousObservable<T>(o => source.Subscribe(new Observer<T>(
                v => PlayerLoop.Post(() => o.OnNext(v)),
                e => PlayerLoop.Post(() => o.OnError(e)),
                () => PlayerLoop.Post(o.OnCompleted))));

        /// <summary>Passes notifications until the component is destroyed, then completes.</summary>
        public static IObservable<T> TakeUntilDestroy<T>(this IObservable<T> source, Component target) =>
            new AnonymousObservable<T>(o =>
            {
                IDisposable upstream = null;
                bool ended = false;
                // This stub notices destruction only when the next notification arrives. UniRx
                // completes as soon as the component is destroyed, through a destroy trigger.
                bool Alive()
                {
                    if (ended) return false;
                    if (target != null) return true;
                    ended = true;
                    upstream?.Dispose();
                    o.OnCompleted();
                    return false;
                }
                upstream = source.Subscribe(new Observer<T>(v => { if (Alive()) o.OnNext(v); }, e => { if (Alive()) o.OnError(e); }, () => { if (Alive()) o.OnCompleted(); }));
                return upstream;
            });

        /// <summary>Errors with a TimeoutException (on the main thread) when nothing arrives within the due time.</summary>
        public static IObservable<T> Timeout<T>(this IObservable<T> source, TimeSpan dueTime) =>
            new AnonymousObservable<T>(o =>
            {
                int done = 0;
                Timer timer = null;
                // The timer runs once from subscription, and values do not restart it. UniRx's
                // Timeout measures the gap before each value.
                timer = new Timer(_ =>
                {
                    if (Interlocked.Exchange(ref done, 1) == 0) PlayerLoop.Post(() => o.OnError(new TimeoutException()));
                    timer.Dispose();
                }, null, dueTime, System.Threading.Timeout.InfiniteTimeSpan);
                return source.Subscribe(new Observer<T>(
                    v => { if (Volatile.Read(ref done) == 0) o.OnNext(v); },
                    e => { if (Interlocked.Exchange(ref done, 1) == 0) o.OnError(e); },
                    () => { if (Interlocked.Exchange(ref done, 1) == 0) o.OnCompleted(); }));
            });

        /// <summary>Fires once when the application quits.</summary>
        public static IObservable<Unit> OnceApplicationQuit() =>
            new AnonymousObservable<Unit>(o =>
            {
                Action handler = null;
                handler = () =>
                {
                    Application.quitting -= handler;
                    o.OnNext(Unit.Default);
                    o.OnCompleted();
                };
                Application.quitting += handler;
                return new Subscription(() => Application.quitting -= handler);
            });
    }

    public static class ObservableWWW
    {
        /// <summary>Reads the file a URL names, in a later frame; a missing file is an error.</summary>
        public static IObservable<WWW> GetWWW(string url, Dictionary<string, string> headers) =>
            new AnonymousObservable<WWW>(o =>
            {
                PlayerLoop.Post(() =>
                {
                    var www = new WWW(url);
                    string path = UnityEngine.Networking.UnityWebRequest.LocalPath(url);
                    if (!File.Exists(path)) { o.OnError(new FileNotFoundException("404 Not Found", path)); return; }
                    o.OnNext(www);
                    o.OnCompleted();
                });
                return new Subscription(() => { });
            });
    }
}
