// Stand-in for UniRx (and UniRx.Triggers): the types and operators Parade calls, handing on to System.Reactive.
// Everything timed runs on the engine's frames and game time, through one scheduler the engine advances each frame.
using System;
using System.Collections.Generic;
using System.Reactive.Concurrency;
using Rx = System.Reactive.Linq.Observable;
using UnityEngine;

namespace UniRx
{
    public struct Unit : IEquatable<Unit>
    {
        public static readonly Unit Default = new Unit();
        public bool Equals(Unit other) => true;
        public override string ToString() => "()";
    }

    public sealed class Subject<T> : IObserver<T>, IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> inner = new System.Reactive.Subjects.Subject<T>();
        public void OnNext(T value) => inner.OnNext(value);
        public void OnError(Exception error) => inner.OnError(error);
        public void OnCompleted() => inner.OnCompleted();
        public IDisposable Subscribe(IObserver<T> observer) => inner.Subscribe(observer);
    }

    /// 購読時に今の値を渡し、値が変わったら知らせる
    public class ReactiveProperty<T> : IObservable<T>
    {
        readonly System.Reactive.Subjects.Subject<T> changed = new System.Reactive.Subjects.Subject<T>();
        T value;
        public ReactiveProperty() { }
        public ReactiveProperty(T initialValue) { value = initialValue; }
        public T Value
        {
            get => value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(this.value, value)) return;
                this.value = value;
                changed.OnNext(value);
            }
        }
        public IDisposable Subscribe(IObserver<T> observer)
        {
            observer.OnNext(value);
            return changed.Subscribe(observer);
        }
        public override string ToString() => value?.ToString();
    }

    /// エンジンのフレームとゲーム時間
    internal static class MainThread
    {
        internal static HistoricalScheduler Scheduler = NewScheduler();
        internal static System.Reactive.Subjects.Subject<long> update = new System.Reactive.Subjects.Subject<long>();
        internal static System.Reactive.Subjects.Subject<long> lateUpdate = new System.Reactive.Subjects.Subject<long>();
        static HistoricalScheduler NewScheduler() => new HistoricalScheduler(new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero));
        // 新しい実行: フレームと時間の流れも新しく
        static MainThread()
        {
            Engine.HostReset += () =>
            {
                Scheduler = NewScheduler();
                update = new System.Reactive.Subjects.Subject<long>();
                lateUpdate = new System.Reactive.Subjects.Subject<long>();
            };
        }

        internal static void Update(double time)
        {
            Notify(update);
            var due = new DateTimeOffset(2000, 1, 1, 0, 0, 0, TimeSpan.Zero) + TimeSpan.FromTicks((long)(time * TimeSpan.TicksPerSecond));
            try { Scheduler.AdvanceTo(due); } catch (Exception e) { Engine.LogException(e); }
        }
        internal static void LateUpdate() => Notify(lateUpdate);
        static void Notify(System.Reactive.Subjects.Subject<long> s)
        {
            try { s.OnNext(Time.frameCount); } catch (Exception e) { Engine.LogException(e); }
        }
    }

    public static class Observable
    {
        /// <summary>
        /// Shared by all subscribers and carrying Time.frameCount, whereas UniRx gives each
        /// subscription its own count from 0.
        /// </summary>
        public static IObservable<long> EveryUpdate() => MainThread.update;
        public static IObservable<long> EveryLateUpdate() => MainThread.lateUpdate;
    }

    public static class ObservableExtensions
    {
        public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext) => System.ObservableExtensions.Subscribe(source, onNext);

        public static IObservable<T> Where<T>(this IObservable<T> source, Func<T, bool> predicate) => Rx.Where(source, predicate);
        public static IObservable<R> Select<T, R>(this IObservable<T> source, Func<T, R> selector) => Rx.Select(source, selector);
        public static IObservable<T> Take<T>(this IObservable<T> source, int count) => Rx.Take(source, count);
        /// <summary>
        /// An empty source just completes here, while UniRx's Last raises an error when no element
        /// came.
        /// </summary>
        public static IObservable<T> Last<T>(this IObservable<T> source) => Rx.TakeLast(source, 1);
        public static IObservable<T> Repeat<T>(this IObservable<T> source) => Rx.Repeat(source);
        public static IObservable<T> SkipUntil<T, U>(this IObservable<T> source, IObservable<U> other) => Rx.SkipUntil(source, other);
        public static IObservable<T> TakeUntil<T, U>(this IObservable<T> source, IObservable<U> other) => Rx.TakeUntil(source, other);
        /// ゲーム時間で遅らせる
        public static IObservable<T> Delay<T>(this IObservable<T> source, TimeSpan dueTime) => Rx.Delay(source, dueTime, MainThread.Scheduler);
        /// フレーム数で遅らせる
        public static IObservable<T> DelayFrame<T>(this IObservable<T> source, int frameCount) =>
            Rx.SelectMany(source, v => Rx.Select(Rx.Take(Rx.Skip(MainThread.update, frameCount - 1), 1), _ => v));

        public static T AddTo<T>(this T disposable, Component component) where T : IDisposable { Engine.DisposeWith(disposable, component); return disposable; }
        public static T AddTo<T>(this T disposable, GameObject gameObject) where T : IDisposable { Engine.DisposeWith(disposable, gameObject); return disposable; }
    }
}

namespace UniRx.Triggers
{
    public static class ObservableTriggerExtensions
    {
        public static IObservable<Unit> UpdateAsObservable(this Component component)
        {
            var stream = Rx.Select(Rx.Where(MainThread.update, _ => component && ((component as Behaviour)?.isActiveAndEnabled ?? true)), _ => Unit.Default);
            return Rx.TakeWhile(stream, _ => component);
        }
    }
}
