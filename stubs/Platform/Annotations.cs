// Stand-in for the platform's code annotations: markers only, with no effect at run time.
using System;

namespace JetBrains.Annotations
{
  [AttributeUsage(AttributeTargets.All)] public sealed class NotNullAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.All)] public sealed class CanBeNullAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.All)] public sealed class PublicAPIAttribute : Attribute {}
  [AttributeUsage(AttributeTargets.All)] public sealed class PureAttribute : Attribute {}
}
