// Stand-in for the platform's data flow between live properties and WPF dependency properties.
using System;
using System.ComponentModel;
using System.Windows;

namespace JetBrains.DataFlow
{
  public static class DependencyPropertyWrapper
  {
    /// A property kept in step with the dependency property; unless read-only, its changes are written back.
    public static IProperty<T> Create<T>(Lifetime lifetime, DependencyObject owner, DependencyProperty dependencyProperty, bool isReadonly = false)
    {
      var property = new Property<T>(lifetime, dependencyProperty.Name, (T)owner.GetValue(dependencyProperty));
      EventHandler changed = (sender, args) => property.Value = (T)owner.GetValue(dependencyProperty);
      var descriptor = DependencyPropertyDescriptor.FromProperty(dependencyProperty, owner.GetType());
      lifetime.AddBracket(() => descriptor.AddValueChanged(owner, changed), () => descriptor.RemoveValueChanged(owner, changed));
      if (!isReadonly)
        property.Change.Advise_HasNew(lifetime, args => owner.SetValue(dependencyProperty, args.New));
      return property;
    }
  }

  public static class DependencyPropertyFlowEx
  {
    public static void FlowInto<T>(this IProperty<T> source, Lifetime lifetime, DependencyObject target, DependencyProperty dependencyProperty)
    {
      source.ForEachValue(lifetime, (lt, value) => target.SetValue(dependencyProperty, value));
    }

    public static void FlowIntoVisibility(this IProperty<bool> source, Lifetime lifetime, UIElement element)
    {
      source.ForEachValue(lifetime, (lt, value) => element.Visibility = value ? Visibility.Visible : Visibility.Collapsed);
    }
  }
}
