// Stand-in for the platform's action system core: action and group attributes, their defs found by id in the loaded assemblies, data contexts and the close-all group.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JetBrains.Application.DataContext;
using JetBrains.Application.UI.ActionsRevised.Menu;
using JetBrains.Application.UI.ActionSystem.Actions.CloseAll;
using JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu;
using JetBrains.Application.UI.DataContext;

namespace JetBrains.Application.UI.ActionsRevised.Menu
{
  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public class ActionAttribute : Attribute
  {
    public ActionAttribute(string id, string text) { ActionId = id; Text = text; }

    public ActionAttribute(string text) : this(null, text) {}

    public string ActionId { get; }
    public string Text { get; }
    public int Id { get; set; }
  }

  public class ActionPresentation
  {
    public bool Visible { get; set; }
    public bool Enabled { get; set; }
    public string Text { get; set; }
  }

  public delegate bool DelegateUpdate();
  public delegate void DelegateExecute();

  public interface IExecutableAction : IAction
  {
    bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate);
    void Execute(IDataContext context, DelegateExecute nextExecute);
  }
}

namespace JetBrains.Application.UI.Actions
{
  // Marks an action whose Update must run on the UI thread; here every action is updated there.
  public interface INeedMainThreadToUpdateAction {}
}

namespace JetBrains.Application.UI.ActionSystem.ActionsRevised.Menu
{
  public interface IAction {}

  public enum ActionGroupInsertStyles { Embedded = 1 }

  [AttributeUsage(AttributeTargets.Class, Inherited = false)]
  public class ActionGroupAttribute : ActionAttribute
  {
    public ActionGroupAttribute(string id, ActionGroupInsertStyles insertStyles) : base(id, id) { InsertStyles = insertStyles; }

    public ActionGroupInsertStyles InsertStyles { get; }
  }

  public sealed class Separator {}
}

namespace JetBrains.Application.UI.ActionsRevised.Loader
{
  public interface IActionDef
  {
    string Text { get; }
    object Handler { get; }
  }

  public interface IActionGroupDef : IActionDef
  {
    ActionGroupInsertStyles InsertStyles { get; }
    IReadOnlyList<IActionDef> Members { get; }
  }

  // The [Action] and [ActionGroup] classes of the loaded assemblies, read when an id or type is first missed.
  public class ActionDefs
  {
    private readonly Dictionary<string, ActionDef> myById = new Dictionary<string, ActionDef>();
    private readonly Dictionary<Type, ActionDef> myByType = new Dictionary<Type, ActionDef>();
    private readonly HashSet<Assembly> myScanned = new HashSet<Assembly>();

    public ActionDefs() { myByType[typeof(Separator)] = new ActionDef(this, typeof(Separator), null, null); }

    public IActionDef GetActionDefById(string id) => Find(myById, id);

    internal ActionDef GetActionDefByType(Type type) => Find(myByType, type);

    private ActionDef Find<TKey>(Dictionary<TKey, ActionDef> map, TKey key)
    {
      ActionDef def;
      if (!map.TryGetValue(key, out def) && Scan())
        map.TryGetValue(key, out def);
      return def ?? throw new InvalidOperationException("No action or action group " + key);
    }

    // Reads the assemblies loaded since the last scan that can hold actions; true if there were any.
    private bool Scan()
    {
      var own = typeof(ActionAttribute).Assembly;
      bool any = false;
      foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
      {
        if (!myScanned.Add(assembly) || assembly.IsDynamic ||
            assembly != own && assembly.GetReferencedAssemblies().All(n => n.Name != own.GetName().Name))
          continue;
        any = true;
        Type[] types;
        try { types = assembly.GetTypes(); }
        catch (ReflectionTypeLoadException e) { types = e.Types.Where(t => t != null).ToArray(); }
        foreach (var type in types)
        {
          var attr = type.GetCustomAttribute<ActionAttribute>(false);
          if (attr == null)
            continue;
          var def = attr is ActionGroupAttribute group
            ? new GroupDef(this, type, group.ActionId, group.InsertStyles)
            : new ActionDef(this, type, attr.ActionId ?? type.Name, attr.Text);
          myById[def.Id] = def;
          myByType[type] = def;
        }
      }
      return any;
    }
  }

  // Created once, from the defs of its constructor's parameters (a group's members).
  internal class ActionDef : IActionDef
  {
    private readonly ActionDefs myDefs;
    private readonly ConstructorInfo myConstructor;
    private IReadOnlyList<IActionDef> myParameters;
    private object myHandler;

    public ActionDef(ActionDefs defs, Type type, string id, string text)
    {
      myDefs = defs;
      myConstructor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
      Id = id;
      Text = text;
    }

    public string Id { get; }
    public string Text { get; }

    protected IReadOnlyList<IActionDef> Parameters =>
      myParameters ?? (myParameters = myConstructor.GetParameters().Select(p => (IActionDef)myDefs.GetActionDefByType(p.ParameterType)).ToList());

    public object Handler => myHandler ?? (myHandler = myConstructor.Invoke(Parameters.Select(p => p.Handler).ToArray()));
  }

  internal sealed class GroupDef : ActionDef, IActionGroupDef
  {
    public GroupDef(ActionDefs defs, Type type, string id, ActionGroupInsertStyles insertStyles) : base(defs, type, id, id)
    {
      InsertStyles = insertStyles;
    }

    public ActionGroupInsertStyles InsertStyles { get; }
    public IReadOnlyList<IActionDef> Members => Parameters;
  }
}

namespace JetBrains.Application.DataContext
{
  public sealed class DataConstant<T>
  {
    public DataConstant(string name) {}
  }

  public interface IDataContext
  {
    T GetData<T>(DataConstant<T> constant);
  }

  public sealed class DataRule
  {
    public DataRule(object constant, Func<IDataContext, object> getValue)
    {
      Constant = constant;
      GetValue = getValue;
    }

    public object Constant { get; }
    public Func<IDataContext, object> GetValue { get; }
  }

  // Answers from the first rule for the constant; rules come nearest element first.
  public sealed class DataRulesContext : IDataContext
  {
    private readonly IList<DataRule> myRules;

    public DataRulesContext(IList<DataRule> rules) { myRules = rules; }

    public T GetData<T>(DataConstant<T> constant)
    {
      return myRules.FirstOrDefault(r => r.Constant == constant)?.GetValue(this) is T value ? value : default(T);
    }
  }
}

namespace JetBrains.Application.UI.DataContext
{
  public static class UIDataConstants
  {
    public static readonly DataConstant<ICloseAllItems> CloseAllItems = new DataConstant<ICloseAllItems>("CloseAllItems");
  }
}

namespace JetBrains.Application.UI.ActionSystem.Actions.CloseAll
{
  public interface ICloseAllItem
  {
    string Title { get; }
    bool CanClose { get; }
    bool QueryClose { get; }
    bool IsCurrentItem { get; }
    bool IsPinned { get; }
  }

  public interface ICloseAllItems
  {
    void QueryClose(IEnumerable<ICloseAllItem> items);
    IReadOnlyList<ICloseAllItem> Items { get; }
  }

  // Hands the closable items it selects from the context's close list to that list; shown only when there are some.
  public abstract class CloseAllActionHandlerBase : IExecutableAction
  {
    protected abstract bool Selects(ICloseAllItem item);

    private IList<ICloseAllItem> Select(ICloseAllItems list)
    {
      return list == null ? new ICloseAllItem[0] : list.Items.Where(i => i.CanClose && Selects(i)).ToList();
    }

    public bool Update(IDataContext context, ActionPresentation presentation, DelegateUpdate nextUpdate)
    {
      bool enabled = Select(context.GetData(UIDataConstants.CloseAllItems)).Count > 0;
      presentation.Visible = enabled;
      return enabled;
    }

    public void Execute(IDataContext context, DelegateExecute nextExecute)
    {
      var list = context.GetData(UIDataConstants.CloseAllItems);
      var items = Select(list);
      if (items.Count > 0)
        list.QueryClose(items);
    }
  }

  [Action("CloseAll", "Close All")]
  public sealed class CloseAllActionHandler : CloseAllActionHandlerBase
  {
    protected override bool Selects(ICloseAllItem item) => true;
  }

  [Action("CloseAllButThis", "Close All but This")]
  public sealed class CloseAllButThisActionHandler : CloseAllActionHandlerBase
  {
    protected override bool Selects(ICloseAllItem item) => !item.IsCurrentItem;
  }
}

namespace JetBrains.UI.resources
{
  [ActionGroup("CloseAllGroup", ActionGroupInsertStyles.Embedded)]
  public class CloseAllGroupActionGroup : IAction
  {
    public CloseAllGroupActionGroup(CloseAllActionHandler closeAll, CloseAllButThisActionHandler closeAllButThis)
    {
    }
  }
}
