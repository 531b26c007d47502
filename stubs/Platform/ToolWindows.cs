// Stand-in for the platform's tool window manager, frames, icons and UI application: descriptors become classes whose frame the factory makes once, with the descriptor's title.
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JetBrains.Application.Threading;
using JetBrains.Application.UI.Components;
using JetBrains.DataFlow;
using JetBrains.UI.Icons;
using JetBrains.Util;
using JetBrains.Util.Logging;

namespace JetBrains.UI.Icons
{
  public class IconId
  {
    public IconId(Uri source) { Source = source; }

    public Uri Source { get; }
  }
}

namespace JetBrains.Application.Icons
{
  public interface IThemedIconManager
  {
    ThemedIcons Icons { get; }
  }

  public sealed class ThemedIcons
  {
    public ThemedIcon this[IconId icon] { get { return new ThemedIcon(icon); } }
  }

  public sealed class ThemedIcon
  {
    public ThemedIcon(IconId icon)
    {
      LiveImageSource = new Property<ImageSource>("ThemedIcon.LiveImageSource");
      Logger.Catch(() => LiveImageSource.Value = new BitmapImage(icon.Source));
    }

    public IProperty<ImageSource> LiveImageSource { get; }
  }

  [ShellComponent]
  public class ThemedIconManager : IThemedIconManager
  {
    public ThemedIcons Icons { get; } = new ThemedIcons();
  }
}

namespace JetBrains.Application.UI.Components
{
  public interface IUIApplication
  {
    IThreading ShellLocks { get; }
  }

  [ShellComponent]
  public class UIApplication : IUIApplication
  {
    public UIApplication(IThreading threading) { ShellLocks = threading; }

    public IThreading ShellLocks { get; }
  }
}

namespace JetBrains.Application.UI.WindowManagement
{
  public class WindowFrame : IDisposable
  {
    private readonly LifetimeDefinition myDefinition = Lifetimes.Define(Lifetime.Eternal, "WindowFrame");

    public WindowFrame(IThreading threading)
    {
      SwitchToFrameRequested = new SimpleSignal(Lifetime, "WindowFrame.SwitchToFrameRequested");
      IsVisibleOnScreen = new Property<bool>(Lifetime, "WindowFrame.IsVisibleOnScreen", false);
      Closed = new SimpleSignal(Lifetime, "WindowFrame.Closed");
    }

    public Lifetime Lifetime { get { return myDefinition.Lifetime; } }
    public ISimpleSignal SwitchToFrameRequested { get; }
    public IProperty<bool> IsVisibleOnScreen { get; }
    public ISimpleSignal Closed { get; }

    public void Dispose() { myDefinition.Terminate(); }
  }
}

namespace JetBrains.Util
{
  // Base of objects that carry user data; no src/ line reads or writes any, so it holds none.
  public class UserDataHolder {}
}

namespace JetBrains.Application.UI.ToolWindowManagement
{
  public sealed class ToolWindowId
  {
    public ToolWindowId(string productName, string productNeutralId)
    {
      ProductName = productName;
      ProductNeutralId = productNeutralId;
    }

    public string ProductName { get; }
    public string ProductNeutralId { get; }
    public string StringId { get { return ProductName + "." + ProductNeutralId; } }
  }

  public enum ToolWindowInitialDocking { Default, Floating, DocumentGroup, DockedTop, DockedBottom, DockedLeft, DockedRight }

  public abstract class ToolWindowDescriptor
  {
    protected ToolWindowDescriptor(ToolWindowId id) { Id = id; }

    public ToolWindowId Id { get; }
    public string Title { get; protected set; }
    public IconId Icon { get; protected set; }
    public int InitialWidth { get; protected set; }
    public int InitialHeight { get; protected set; }
    public ToolWindowInitialDocking InitialDocking { get; protected set; }

    public override string ToString() { return Id.StringId; }
  }

  public abstract class TopLevelToolWindowFrameBase
  {
    protected readonly IProperty<string> myTitle;

    protected TopLevelToolWindowFrameBase(Lifetime lifetime, IThreading locks)
    {
      myTitle = new Property<string>(lifetime, "TopLevelToolWindowFrame.Title");
      Visible = new Property<bool>(lifetime, "TopLevelToolWindowFrame.Visible", false);
      Active = new Property<bool>(lifetime, "TopLevelToolWindowFrame.Active", false);
    }

    public IProperty<bool> Visible { get; }
    public IProperty<bool> Active { get; }

    internal void SetTitle(string title) { myTitle.Value = title; }

    public abstract void Show(bool activate = true);
    public abstract void Close();

    public virtual void DumpState(IndentedTextWriter tw)
    {
      tw.WriteLine("Title: {0}", myTitle.HasValue ? myTitle.Value : "");
      tw.WriteLine("Visible: {0}", Visible.Value);
      tw.WriteLine("Active: {0}", Active.Value);
    }
  }

  public abstract class TopLevelToolWindowFrameFactory
  {
    protected readonly IThreading myLocks;

    protected TopLevelToolWindowFrameFactory(Lifetime lifetime, IThreading locks) { myLocks = locks; }

    public abstract TopLevelToolWindowFrameBase CreateTopLevelFrame(Lifetime lifetime, ToolWindowDescriptor toolWindowDescriptor);
    public abstract bool IsFrameRequired(ToolWindowDescriptor toolWindowDescriptor);
  }

  public class ToolWindowClass
  {
    private readonly Lifetime myLifetime;
    private readonly TopLevelToolWindowFrameFactory myFactory;
    private TopLevelToolWindowFrameBase myFrame;

    public ToolWindowClass(Lifetime lifetime, ToolWindowDescriptor descriptor, TopLevelToolWindowFrameFactory factory)
    {
      myLifetime = lifetime;
      myFactory = factory;
      Descriptor = descriptor;
    }

    public ToolWindowDescriptor Descriptor { get; }

    // The frames made for this class so far: none, or the one EnsureFrame made.
    public TopLevelToolWindowFrameBase[] Instances
    {
      get { return myFrame == null ? EmptyArray<TopLevelToolWindowFrameBase>.Instance : new[] {myFrame}; }
    }

    // The frame is made once, with the descriptor's title.
    public TopLevelToolWindowFrameBase EnsureFrame()
    {
      if (myFrame == null)
      {
        myFrame = myFactory.CreateTopLevelFrame(myLifetime, Descriptor);
        myFrame.SetTitle(Descriptor.Title);
      }
      return myFrame;
    }
  }

  public sealed class ToolWindowClasses
  {
    public ToolWindowClasses(IReadOnlyList<ToolWindowClass> classes) { Classes = classes; }

    public IReadOnlyList<ToolWindowClass> Classes { get; }
  }

  [ShellComponent]
  public class ToolWindowManager
  {
    public ToolWindowManager(Lifetime lifetime, IEnumerable<ToolWindowDescriptor> descriptors, TopLevelToolWindowFrameFactory factory)
    {
      Classes = new ToolWindowClasses(descriptors.Select(d => new ToolWindowClass(lifetime, d, factory)).ToArray());
      foreach (var toolWindowClass in Classes.Classes.Where(c => factory.IsFrameRequired(c.Descriptor)))
        toolWindowClass.EnsureFrame();
    }

    public ToolWindowClasses Classes { get; }
  }

  public class ToolWindowFrameContentPlaceholderAutomation
  {
    public ToolWindowFrameContentPlaceholderAutomation(Lifetime lifetime, TopLevelToolWindowFrameBase frame, IUIApplication application) {}
  }
}
