/*
 * Rebuilds an exception's stack trace text, leaving out frames whose method carries
 * HideFromStackTraceAttribute. Each remaining frame is formatted alone through a one-frame
 * StackTrace, and the pieces are joined in order.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Reflection;


public static class MethodBaseExtensions
{
    public static bool ShouldHideFromStackTrace(this MethodBase method)
    {
        // Because the attribute is declared with Inherited = false, an override of a marked method
        // is not hidden.
        return method.IsDefined(typeof(HideFromStackTraceAttribute), true);
    }
}

public static class ExceptionExtensions
{
    public static string GetStackTraceWithoutHiddenMethods(this Exception e)
    {
        // True asks for file and line information where it is available.
        var stackTrace = new StackTrace(e, true);
        var stackFrames = stackTrace.GetFrames();
        var visibleStackFrames =
            from frame in stackFrames
            where !frame.GetMethod().ShouldHideFromStackTrace()
            select new StackTrace(frame).ToString();
        return string.Concat(visibleStackFrames.ToArray());
    }
}


[AttributeUsage(AttributeTargets.Method, Inherited = false, AllowMultiple = false)]
public class HideFromStackTraceAttribute : Attribute
{
    public HideFromStackTraceAttribute()
    {
    }
}
