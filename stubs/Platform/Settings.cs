// Stand-in for the platform's settings store: typed entries under settings keys, kept in memory, an unset entry reading as its declared default.
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reflection;
using JetBrains.Application.Settings;
using JetBrains.DataFlow;

namespace JetBrains.Application.Settings
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class SettingsKeyAttribute : Attribute
  {
    public SettingsKeyAttribute(Type parent, string description) {}
  }

  [AttributeUsage(AttributeTargets.Field)]
  public sealed class SettingsEntryAttribute : Attribute
  {
    public SettingsEntryAttribute(object defaultValue, string description) { DefaultValue = defaultValue; }

    public object DefaultValue { get; }
  }

  public sealed class ContextRange
  {
    private ContextRange() {}

    public static readonly ContextRange ApplicationWide = new ContextRange();
  }

  public interface IContextBoundSettingsStoreLive
  {
    TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry);
    void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value);
  }

  public interface ISettingsStore
  {
    IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange context);
  }

  [ShellComponent]
  public class SettingsStore : ISettingsStore
  {
    private readonly Dictionary<(Type, string), object> myValues = new Dictionary<(Type, string), object>();

    /// <summary>
    /// This stub ignores the lifetime and the context, so every binding reads and writes the same
    /// in-memory dictionary; the platform's store instead binds to the settings layers that the
    /// given context selects.
    /// </summary>
    public IContextBoundSettingsStoreLive BindToContextLive(Lifetime lifetime, ContextRange context) { return new Binding(this); }

    private sealed class Binding : IContextBoundSettingsStoreLive
    {
      private readonly SettingsStore myStore;
      public Binding(SettingsStore store) { myStore = store; }

      public TValue GetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry)
      {
        var member = ((MemberExpression) entry.Body).Member;
        lock (myStore.myValues)
          if (myStore.myValues.TryGetValue((typeof(TKey), member.Name), out var value)) return (TValue) value;
        return member.GetCustomAttribute<SettingsEntryAttribute>()?.DefaultValue is TValue defaultValue ? defaultValue : default(TValue);
      }

      public void SetValue<TKey, TValue>(Expression<Func<TKey, TValue>> entry, TValue value)
      {
        lock (myStore.myValues) myStore.myValues[(typeof(TKey), ((MemberExpression) entry.Body).Member.Name)] = value;
      }
    }
  }
}

namespace JetBrains.Application.UI.Settings
{
  [SettingsKey(null, "Window and tool window layout")]
  public class LayoutSettings {}
}
