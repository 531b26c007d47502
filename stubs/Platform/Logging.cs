// Stand-in for the platform's logging: messages and exceptions are written to standard error.
using System;

namespace JetBrains.Util
{
  public interface ILogger
  {
    void Log(string level, string message, Exception exception = null);
  }
}

namespace JetBrains.Util.Logging
{
  public static class Logger
  {
    private sealed class ConsoleLogger : ILogger
    {
      private readonly string myCategory;
      public ConsoleLogger(string category) { myCategory = category; }

      public void Log(string level, string message, Exception exception = null)
      {
        Console.Error.WriteLine("{0} [{1}] {2}{3}", level, myCategory, message, exception == null ? "" : Environment.NewLine + exception);
      }
    }

    public static readonly ILogger Root = new ConsoleLogger("Root");

    public static ILogger GetLogger(Type category)
    {
      return new ConsoleLogger(category.Name);
    }

    public static void LogError(string format, params object[] args) { Root.Log("ERROR", string.Format(format, args)); }
    public static void LogException(Exception exception) { Root.Log("ERROR", exception.Message, exception); }
    public static void LogException(string message, Exception exception) { Root.Log("ERROR", message, exception); }
    public static void LogExceptionSilently(Exception exception) { LoggerEx.LogExceptionSilently(Root, exception); }
    public static void Catch(Action action) { Root.Catch(action); }
    public static void CatchSilent(Action action) { Root.Catch(action, true); }
  }
}

namespace JetBrains.Util
{
  public static class LoggerEx
  {
    public static void LogExceptionSilently(this ILogger logger, Exception exception) { logger.Log("WARN", exception.Message, exception); }
    public static void Verbose(this ILogger logger, string format, params object[] args) { logger.Log("VERBOSE", string.Format(format, args)); }
    public static void LogAssertion(this ILogger logger, string format, params object[] args) { logger.Log("ASSERT", string.Format(format, args)); }

    /// Runs the action; an exception it throws is logged and not rethrown.
    public static void Catch(this ILogger logger, Action action, bool silent = false)
    {
      try { action(); }
      catch (Exception e) { logger.Log(silent ? "WARN" : "ERROR", e.Message, e); }
    }

    public static void CatchAsAlgorithmError(this ILogger logger, Action action) { logger.Catch(action); }
  }

  public static class Assertion
  {
    public static void Fail(string message) { throw new InvalidOperationException(message); }
  }
}

namespace JetBrains.Util.DataStructures
{
  public static class ExceptionEx
  {
    public static T WithSensitiveData<T>(this T exception, string key, object value) where T : Exception
    {
      exception.Data[key] = value;
      return exception;
    }
  }
}
