// Stand-in for UniTask under its old namespace UniRx.Async: UniTask and UniTask<T> as async
// return types and awaitables, over System.Threading.Tasks; and awaiting SendWebRequest().
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using UnityEngine.Networking;

namespace UniRx.Async {
  [AsyncMethodBuilder(typeof(UniTaskMethodBuilder))]
  public readonly struct UniTask {
    readonly Task task;
    public UniTask(Task task) { this.task = task; }
    public static UniTask CompletedTask => new UniTask(Task.CompletedTask);
    public Task AsTask() => task ?? Task.CompletedTask;
    public TaskAwaiter GetAwaiter() => AsTask().GetAwaiter();
  }

  [AsyncMethodBuilder(typeof(UniTaskMethodBuilder<>))]
  public readonly struct UniTask<T> {
    readonly Task<T> task;
    public UniTask(Task<T> task) { this.task = task; }
    public Task<T> AsTask() => task ?? Task.FromResult(default(T));
    public TaskAwaiter<T> GetAwaiter() => AsTask().GetAwaiter();
  }

  public struct UniTaskMethodBuilder {
    AsyncTaskMethodBuilder inner;
    public static UniTaskMethodBuilder Create() => new UniTaskMethodBuilder { inner = AsyncTaskMethodBuilder.Create() };
    public UniTask Task => new UniTask(inner.Task);
    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
    public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
    public void SetResult() => inner.SetResult();
    public void SetException(Exception exception) => inner.SetException(exception);
    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
      where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
      where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
  }

  public struct UniTaskMethodBuilder<T> {
    AsyncTaskMethodBuilder<T> inner;
    public static UniTaskMethodBuilder<T> Create() => new UniTaskMethodBuilder<T> { inner = AsyncTaskMethodBuilder<T>.Create() };
    public UniTask<T> Task => new UniTask<T>(inner.Task);
    public void Start<TStateMachine>(ref TStateMachine stateMachine) where TStateMachine : IAsyncStateMachine => inner.Start(ref stateMachine);
    public void SetStateMachine(IAsyncStateMachine stateMachine) => inner.SetStateMachine(stateMachine);
    public void SetResult(T result) => inner.SetResult(result);
    public void SetException(Exception exception) => inner.SetException(exception);
    public void AwaitOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
      where TAwaiter : INotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitOnCompleted(ref awaiter, ref stateMachine);
    public void AwaitUnsafeOnCompleted<TAwaiter, TStateMachine>(ref TAwaiter awaiter, ref TStateMachine stateMachine)
      where TAwaiter : ICriticalNotifyCompletion where TStateMachine : IAsyncStateMachine => inner.AwaitUnsafeOnCompleted(ref awaiter, ref stateMachine);
  }

  public static class UnityAsyncExtensions {
    /// <summary>
    /// Awaiting a request here resumes when its HttpClient task ends, with no Unity main thread
    /// behind it, whereas the library resumes on Unity's main thread.
    /// </summary>
    public static TaskAwaiter GetAwaiter(this UnityWebRequestAsyncOperation operation) => operation.task.GetAwaiter();
  }
}
