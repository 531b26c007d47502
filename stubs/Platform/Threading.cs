// Stand-in for the platform's threading: work queued and grouped on the UI thread's dispatcher.
using System;
using System.Collections.Generic;
using System.Windows.Threading;
using JetBrains.DataFlow;
using JetBrains.Threading;
using JetBrains.Util.Threading.Tasks;
using JetBrains.Util.Logging;

namespace JetBrains.Util.Threading.Tasks
{
  /// Runs an action at once unless another guarded action is running; then it runs after that one.
  public class ReentrancyGuard
  {
    private readonly Queue<Action> myQueue = new Queue<Action>();
    private bool myIsExecuting;

    public void ExecuteOrQueue(string name, Action action)
    {
      myQueue.Enqueue(action);
      if (myIsExecuting) return;
      myIsExecuting = true;
      try
      {
        while (myQueue.Count > 0)
          Logger.Catch(myQueue.Dequeue());
      }
      finally
      {
        myIsExecuting = false;
      }
    }
  }
}

namespace JetBrains.Threading
{
  /// The context a grouped action runs in; Invariant places no demand on it.
  public sealed class Rgc
  {
    public static readonly Rgc Invariant = new Rgc();
  }

  /// Runs its action once, the interval after the last FireIncoming of a burst.
  public class GroupingEvent
  {
    private readonly DispatcherTimer myTimer;

    public GroupingEvent(Lifetime lifetime, Dispatcher dispatcher, TimeSpan interval, Action action)
    {
      myTimer = new DispatcherTimer(interval, DispatcherPriority.Normal, (sender, args) =>
      {
        myTimer.Stop();
        Logger.Catch(action);
      }, dispatcher);
      myTimer.Stop();
      lifetime.AddAction(myTimer.Stop);
    }

    public void FireIncoming()
    {
      myTimer.Stop();
      myTimer.Start();
    }
  }

  public class GroupingEvents
  {
    private readonly Dispatcher myDispatcher;

    public GroupingEvents(Dispatcher dispatcher) { myDispatcher = dispatcher; }

    public GroupingEvent CreateEvent(Lifetime lifetime, string name, TimeSpan interval, Rgc context, Action action)
    {
      return new GroupingEvent(lifetime, myDispatcher, interval, action);
    }
  }
}

namespace JetBrains.Application.Threading
{
  public interface IThreading
  {
    ReentrancyGuard ReentrancyGuard { get; }
    GroupingEvents GroupingEvents { get; }
    void Queue(Lifetime lifetime, string name, Action action);
    void ExecuteOrQueue(string name, Action action);
    GroupingEvent CreateGroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action);
  }

  /// The UI thread's threading: the dispatcher of the thread that creates the components.
  [ShellComponent]
  public class ShellThreading : IThreading
  {
    private readonly Dispatcher myDispatcher = Dispatcher.CurrentDispatcher;

    public ShellThreading()
    {
      ReentrancyGuard = new ReentrancyGuard();
      GroupingEvents = new GroupingEvents(myDispatcher);
    }

    public ReentrancyGuard ReentrancyGuard { get; private set; }
    public GroupingEvents GroupingEvents { get; private set; }

    /// Runs the action later on the UI thread, unless its lifetime has ended by then.
    public void Queue(Lifetime lifetime, string name, Action action)
    {
      myDispatcher.BeginInvoke(new Action(() => { if (!lifetime.IsTerminated) Logger.Catch(action); }));
    }

    public void ExecuteOrQueue(string name, Action action)
    {
      if (myDispatcher.CheckAccess()) action();
      else Queue(Lifetime.Eternal, name, action);
    }

    public GroupingEvent CreateGroupingEvent(Lifetime lifetime, string name, TimeSpan interval, Action action)
    {
      return GroupingEvents.CreateEvent(lifetime, name, interval, Rgc.Invariant, action);
    }
  }
}
