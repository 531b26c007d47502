// Stand-in for the platform's component markers: the host engine creates the classes so marked.
using System;
using JetBrains.Application.Parts;
using JetBrains.Util.Logging;

namespace JetBrains.Application.Parts
{
  public enum InstantiationRequirement { Application }
}

namespace JetBrains.Application
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class ShellComponentAttribute : Attribute
  {
    public InstantiationRequirement Requirement { get; set; }
  }
}

namespace JetBrains.Application.Environment
{
  [AttributeUsage(AttributeTargets.Class)]
  public sealed class EnvironmentComponentAttribute : Attribute {}
}

namespace JetBrains.Util
{
  /// The logger handed to components.
  [JetBrains.Application.ShellComponent]
  public class ShellLogger : ILogger
  {
    public void Log(string level, string message, Exception exception = null) { Logger.Root.Log(level, message, exception); }
  }
}
