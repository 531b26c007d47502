// Stand-in for the platform's data-flow core: lifetimes, signals, live properties and collections.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.DataFlow.StandardPreconditions;
using JetBrains.DataFlow;
using JetBrains.Util;
using JetBrains.Util.Threading.Tasks;
using JetBrains.Util.Logging;

namespace JetBrains.DataFlow
{
  /// A scope: actions added to it run in reverse order when it terminates, or at once if it has.
  public class Lifetime
  {
    private readonly List<Action> myActions = new List<Action>();
    public static readonly Lifetime Eternal = new Lifetime();

    internal Lifetime() {}

    public bool IsTerminated { get; private set; }

    public void AddAction(Action action)
    {
      if (IsTerminated) action();
      else myActions.Add(action);
    }

    public void AddBracket(Action opening, Action closing)
    {
      if (IsTerminated) return;
      opening();
      AddAction(closing);
    }

    internal void RemoveAction(Action action)
    {
      if (!IsTerminated) myActions.Remove(action);
    }

    internal void Terminate()
    {
      if (IsTerminated) return;
      IsTerminated = true;
      for (var i = myActions.Count - 1; i >= 0; i--)
        Logger.Catch(myActions[i]);
      myActions.Clear();
    }
  }

  /// A lifetime nested in its parent: it ends with the parent, or earlier when terminated.
  public sealed class LifetimeDefinition
  {
    private readonly Lifetime myParent;
    private readonly Action myTerminate;

    public LifetimeDefinition(Lifetime parent)
    {
      Lifetime = new Lifetime();
      myParent = parent;
      myTerminate = Terminate;
      parent.AddAction(myTerminate);
    }

    public Lifetime Lifetime { get; private set; }

    public void Terminate()
    {
      myParent.RemoveAction(myTerminate);
      Lifetime.Terminate();
    }
  }

  public static class Lifetimes
  {
    /// Defines a lifetime nested in the parent; it ends with the parent or when terminated.
    public static LifetimeDefinition Define(Lifetime parent, string id = null, Action<LifetimeDefinition> atomicAction = null, ILogger logger = null)
    {
      // The id goes unused in this stub, whereas the platform's lifetime definition keeps it as
      // its name for diagnostics.
      var definition = new LifetimeDefinition(parent);
      if (atomicAction != null)
        (logger ?? Logger.Root).Catch(() => atomicAction(definition));
      return definition;
    }
  }

  /// Each Next ends the lifetime that the previous Next started.
  public class SequentialLifetimes
  {
    private readonly Lifetime myParent;
    private LifetimeDefinition myCurrent;

    public SequentialLifetimes(Lifetime parent) { myParent = parent; }

    public void Next(Action<Lifetime> action)
    {
      if (myCurrent != null) myCurrent.Terminate();
      myCurrent = Lifetimes.Define(myParent, "SequentialLifetimes");
      action(myCurrent.Lifetime);
    }
  }

  public interface ISignal<T>
  {
    void Advise(Lifetime lifetime, Action<T> handler);
    void Fire(T value);
  }

  public class Signal<T> : ISignal<T>
  {
    private readonly List<Action<T>> myHandlers = new List<Action<T>>();

    public Signal(Lifetime lifetime) { lifetime.AddAction(myHandlers.Clear); }
    public Signal() {}

    public void Advise(Lifetime lifetime, Action<T> handler)
    {
      lifetime.AddBracket(() => myHandlers.Add(handler), () => myHandlers.Remove(handler));
    }

    public void Fire(T value)
    {
      foreach (var handler in myHandlers.ToArray())
        handler(value);
    }
  }

  public interface ISimpleSignal
  {
    void Advise(Lifetime lifetime, Action handler);
    void Fire();
  }

  public class SimpleSignal : ISimpleSignal
  {
    private readonly Signal<bool> mySignal;

    /// <summary>
    /// The id goes unused in this stub, whereas the platform's signal keeps it as its name.
    /// </summary>
    public SimpleSignal(Lifetime lifetime, string id) { mySignal = new Signal<bool>(lifetime); }

    public void Advise(Lifetime lifetime, Action handler) { mySignal.Advise(lifetime, _ => handler()); }
    public void Fire() { mySignal.Fire(true); }
  }

  public class PropertyChangedEventArgs<T>
  {
    public PropertyChangedEventArgs(bool hasNew, T @new)
    {
      HasNew = hasNew; New = @new;
    }

    public bool HasNew { get; private set; }
    public T New { get; private set; }
  }

  public interface IProperty<T>
  {
    T Value { get; set; }
    bool HasValue { get; }
    ISignal<PropertyChangedEventArgs<T>> Change { get; }
    void SetValue(T value);
    void SetValue(T value, ReadonlyToken token);
    void ResetValue();
    IProperty<T> EnsureReadonly(ReadonlyToken token);
  }

  /// A value that notifies its Change signal when it changes; without a value it reads as default.
  public class Property<T> : IProperty<T>
  {
    private readonly string myId;
    private readonly bool myAcceptsNull = true;
    private ReadonlyToken myToken;
    private T myValue;

    public Property(string id)
    {
      myId = id;
      Change = new ChangeSignal(this, new Signal<PropertyChangedEventArgs<T>>());
    }

    public Property(string id, T value) : this(id) { SetValue(value); }

    public Property(Lifetime lifetime, string id)
    {
      myId = id;
      Change = new ChangeSignal(this, new Signal<PropertyChangedEventArgs<T>>(lifetime));
    }

    public Property(Lifetime lifetime, string id, T value) : this(lifetime, id) { SetValue(value); }

    public Property(Lifetime lifetime, string id, T value, bool acceptsNull, ReadonlyToken token) : this(lifetime, id, value)
    {
      myAcceptsNull = acceptsNull;
      myToken = token;
    }

    public ISignal<PropertyChangedEventArgs<T>> Change { get; private set; }
    public bool HasValue { get; private set; }

    public T Value
    {
      get { return myValue; }
      set { SetValue(value, null); }
    }

    public void SetValue(T value) { SetValue(value, null); }

    public void SetValue(T value, ReadonlyToken token)
    {
      CheckToken(token);
      if (value == null && !myAcceptsNull)
        throw new ArgumentNullException("value", "Property " + myId + " does not accept null.");
      if (HasValue && EqualityComparer<T>.Default.Equals(myValue, value)) return;
      var args = new PropertyChangedEventArgs<T>(true, value);
      myValue = value;
      HasValue = true;
      Change.Fire(args);
    }

    public void ResetValue()
    {
      CheckToken(null);
      if (!HasValue) return;
      var args = new PropertyChangedEventArgs<T>(false, default(T));
      myValue = default(T);
      HasValue = false;
      Change.Fire(args);
    }

    /// Makes the property read-only to all but the token's holder, unless it already is.
    public IProperty<T> EnsureReadonly(ReadonlyToken token)
    {
      if (myToken == null) myToken = token;
      return this;
    }

    private void CheckToken(ReadonlyToken token)
    {
      if (myToken != null && myToken != token)
        throw new InvalidOperationException("Property " + myId + " is read-only: " + myToken.Message);
    }

    /// A new handler is first acknowledged with the current value, if there is one.
    private sealed class ChangeSignal : ISignal<PropertyChangedEventArgs<T>>
    {
      private readonly Property<T> myProperty;
      private readonly Signal<PropertyChangedEventArgs<T>> mySignal;

      public ChangeSignal(Property<T> property, Signal<PropertyChangedEventArgs<T>> signal)
      {
        myProperty = property;
        mySignal = signal;
      }

      public void Advise(Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
      {
        mySignal.Advise(lifetime, handler);
        if (!lifetime.IsTerminated && myProperty.HasValue)
          handler(new PropertyChangedEventArgs<T>(true, myProperty.myValue));
      }

      public void Fire(PropertyChangedEventArgs<T> value) { mySignal.Fire(value); }
    }
  }

  public static class DataFlowEx
  {
    /// Only later changes reach the handler, not the acknowledgement of the current value.
    public static void Advise_NoAcknowledgement<T>(this ISignal<PropertyChangedEventArgs<T>> signal, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      var acknowledged = false;
      signal.Advise(lifetime, args => { if (acknowledged) handler(args); });
      acknowledged = true;
    }

    public static void Advise_HasNew<T>(this ISignal<PropertyChangedEventArgs<T>> signal, Lifetime lifetime, Action<PropertyChangedEventArgs<T>> handler)
    {
      signal.Advise(lifetime, args => { if (args.HasNew) handler(args); });
    }

    /// Sets the value for the lifetime; when it ends, the property is reset if it still holds that value.
    public static void SetValue<T>(this IProperty<T> property, Lifetime lifetime, T value)
    {
      property.Value = value;
      lifetime.AddAction(() => { if (EqualityComparer<T>.Default.Equals(property.Value, value)) property.ResetValue(); });
    }

    /// Calls the handler for the current and every later value, each with a lifetime that ends when the value is replaced.
    public static void ForEachValue<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      var lifetimes = new SequentialLifetimes(lifetime);
      Action<bool, T> next = (hasValue, value) => lifetimes.Next(lt => { if (hasValue) handler(lt, value); });
      property.Change.Advise(lifetime, args => next(args.HasNew, args.New));
    }

    public static void ForEachValue_NotNull<T>(this IProperty<T> property, Lifetime lifetime, Action<Lifetime, T> handler) where T : class
    {
      property.ForEachValue(lifetime, (lt, value) => { if (value != null) handler(lt, value); });
    }

    public static void WhenTrue(this IProperty<bool> property, Lifetime lifetime, Action<Lifetime> handler)
    {
      property.ForEachValue(lifetime, (lt, value) => { if (value) handler(lt); });
    }

    public static void FlowInto<T>(this IProperty<T> source, Lifetime lifetime, IProperty<T> target)
    {
      source.FlowInto(lifetime, target, value => value);
    }

    /// Keeps the target equal to the mapped source value, now and on every change.
    public static void FlowInto<TSource, TTarget>(this IProperty<TSource> source, Lifetime lifetime, IProperty<TTarget> target, Func<TSource, TTarget> map)
    {
      source.ForEachValue(lifetime, (lt, value) => target.Value = map(value));
    }

    public static IProperty<TResult> Select<T, TResult>(this IProperty<T> source, Lifetime lifetime, string id, Func<T, TResult> map)
    {
      var result = new Property<TResult>(lifetime, id);
      source.FlowInto(lifetime, result, map);
      return result;
    }

    public static IProperty<bool> CreateIsNotNull<T>(this IProperty<T> source, Lifetime lifetime) where T : class
    {
      return source.Select(lifetime, "IsNotNull", value => value != null);
    }

    public static IProperty<Pair<T1, T2>> Compose<T1, T2>(this IProperty<T1> first, Lifetime lifetime, IProperty<T2> second)
    {
      var result = new Property<Pair<T1, T2>>(lifetime, "Compose");
      Action update = () => result.Value = Pair.Of(first.Value, second.Value);
      first.Change.Advise(lifetime, _ => update());
      second.Change.Advise(lifetime, _ => update());
      update();
      return result;
    }
  }

  public static class PropertyBinding
  {
    /// Keeps both properties equal: the second takes the first's value, then each change flows to the other.
    public static void CreateBidirectional<T>(Lifetime lifetime, IProperty<T> first, IProperty<T> second)
    {
      first.FlowInto(lifetime, second);
      second.Change.Advise_HasNew(lifetime, args => first.Value = args.New);
    }

    public static void Create2<T1, T2, TResult>(Lifetime lifetime, IProperty<T1> first, IProperty<T2> second, IProperty<TResult> target, Func<T1, T2, TResult> map)
    {
      first.Compose(lifetime, second).FlowInto(lifetime, target, pair => map(pair.First, pair.Second));
    }
  }

  public interface IViewable<T>
  {
    void View(Lifetime lifetime, Action<Lifetime, T> handler);
  }

  public interface ICollectionEvents<T> : IViewable<T>, IEnumerable<T>
  {
    int Count { get; }
    void Add(T item);
    bool Remove(T item);
  }

  /// A live collection: each item viewed gets a lifetime that ends when the item leaves.
  public class CollectionEvents<T> : ICollectionEvents<T>
  {
    private readonly List<T> myItems = new List<T>();
    private readonly List<KeyValuePair<T, LifetimeDefinition>> myItemLifetimes = new List<KeyValuePair<T, LifetimeDefinition>>();
    private readonly Signal<Pair<Lifetime, T>> myAdded;
    private readonly string myId;

    public CollectionEvents(Lifetime lifetime, string id)
    {
      myId = id;
      myAdded = new Signal<Pair<Lifetime, T>>(lifetime);
      lifetime.AddAction(() => { foreach (var item in myItems.ToArray()) Remove(item); });
    }

    public bool SuppressItemErrors { get; set; }
    public int Count { get { return myItems.Count; } }

    public void Add(T item)
    {
      myItems.Add(item);
      var definition = Lifetimes.Define(Lifetime.Eternal, myId);
      myItemLifetimes.Add(new KeyValuePair<T, LifetimeDefinition>(item, definition));
      myAdded.Fire(Pair.Of(definition.Lifetime, item));
    }

    public bool Remove(T item)
    {
      var index = myItems.IndexOf(item);
      if (index < 0) return false;
      myItems.RemoveAt(index);
      var entry = myItemLifetimes.First(pair => EqualityComparer<T>.Default.Equals(pair.Key, item));
      myItemLifetimes.Remove(entry);
      entry.Value.Terminate();
      return true;
    }

    public void View(Lifetime lifetime, Action<Lifetime, T> handler)
    {
      Action<Lifetime, T> call = (itemLifetime, item) =>
      {
        var nested = Lifetimes.Define(lifetime, myId);
        itemLifetime.AddAction(nested.Terminate);
        if (SuppressItemErrors) Logger.Catch(() => handler(nested.Lifetime, item));
        else handler(nested.Lifetime, item);
      };
      myAdded.Advise(lifetime, pair => call(pair.First, pair.Second));
      foreach (var pair in myItemLifetimes.ToArray())
        call(pair.Value.Lifetime, pair.Key);
    }

    public IEnumerator<T> GetEnumerator() { return myItems.ToList().GetEnumerator(); }
    IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
  }

  public static class CollectionEventsEx
  {
    public static void ForEachItem<T>(this IViewable<T> collection, Lifetime lifetime, Action<Lifetime, T> handler)
    {
      collection.View(lifetime, handler);
    }

    public static void LogChanges<T>(this IViewable<T> collection, Lifetime lifetime, ILogger logger)
    {
      collection.View(lifetime, (lt, item) =>
      {
        logger.Verbose("Added {0}", item);
        lt.AddAction(() => logger.Verbose("Removed {0}", item));
      });
    }
  }

  public class ListEvents<T> : CollectionEvents<T>
  {
    public ListEvents(Lifetime lifetime, string id) : base(lifetime, id) {}
  }
}

namespace JetBrains.Application.Extensions
{
  public static class GuardedFlowEx
  {
    /// Passes later changes on through the guard; the current value is not pushed.
    public static void FlowIntoGuarded_NoReplay<T>(this IProperty<T> source, Lifetime lifetime, IProperty<T> target, ReentrancyGuard guard, string id)
    {
      source.Change.Advise_NoAcknowledgement(lifetime, args =>
      {
        if (args.HasNew) guard.ExecuteOrQueue(id ?? "FlowIntoGuarded", () => target.Value = args.New);
      });
    }
  }
}

namespace JetBrains.DataFlow.StandardPreconditions
{
  /// The key to a read-only property: only its holder may set the value.
  public class ReadonlyToken
  {
    public ReadonlyToken(string message) { Message = message; }
    public string Message { get; private set; }
  }
}

namespace JetBrains.Util
{
  public struct Pair<T1, T2>
  {
    public Pair(T1 first, T2 second) { First = first; Second = second; }
    public T1 First { get; private set; }
    public T2 Second { get; private set; }
  }

  public static class Pair
  {
    public static Pair<T1, T2> Of<T1, T2>(T1 first, T2 second) { return new Pair<T1, T2>(first, second); }
  }
}
