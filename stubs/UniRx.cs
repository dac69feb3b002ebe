// Stand-in for UniRx: ObserveOnMainThread, Subscribe(onNext, onError) and the main-thread queue that the
// player loop drains once a frame.
using System;
using System.Collections.Concurrent;

namespace UniRx
{
  /// <summary>
  /// Actions posted from any thread, run by the player loop at the next frame.
  /// </summary>
  public static class MainThreadDispatcher
  {
    private static readonly ConcurrentQueue<Action> queue = new ConcurrentQueue<Action>();

    public static void Post(Action action) => queue.Enqueue(action);

    internal static void Drain()
    {
      // Only what was queued before this frame; what these actions post waits for the next one.
      for (var count = queue.Count; count > 0 && queue.TryDequeue(out var action); count--) action();
    }
  }

  public static class Observable
  {
    public static IObservable<T> ObserveOnMainThread<T>(this IObservable<T> source) =>
      new AnonymousObservable<T>(observer => source.Subscribe(
        value => MainThreadDispatcher.Post(() => observer.OnNext(value)),
        error => MainThreadDispatcher.Post(() => observer.OnError(error))));

    public static IDisposable Subscribe<T>(this IObservable<T> source, Action<T> onNext, Action<Exception> onError) =>
      source.Subscribe(new AnonymousObserver<T>(onNext, onError));
  }

  /// <summary>
  /// An observable whose subscription runs the given action; it answers at once, so there is nothing to
  /// cancel.
  /// </summary>
  public class AnonymousObservable<T> : IObservable<T>, IDisposable
  {
    private readonly Action<IObserver<T>> subscribe;

    public AnonymousObservable(Action<IObserver<T>> subscribe) => this.subscribe = subscribe;

    public IDisposable Subscribe(IObserver<T> observer)
    {
      subscribe(observer);
      return this;
    }

    public void Dispose()
    {
    }
  }

  internal class AnonymousObserver<T> : IObserver<T>
  {
    private readonly Action<T> onNext;
    private readonly Action<Exception> onError;

    public AnonymousObserver(Action<T> onNext, Action<Exception> onError)
    {
      this.onNext = onNext;
      this.onError = onError;
    }

    public void OnNext(T value) => onNext(value);
    public void OnError(Exception error) => onError(error);

    public void OnCompleted()
    {
    }
  }
}
