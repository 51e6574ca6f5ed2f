/*
 * Passes non-null values through unchanged, and reports then throws a NullReferenceException for
 * null.
 */
using Sentry;
using System;

namespace ControlService.Modules;

public static class Helper
{
    public static T NotNull<T>(this T obj)
    {
        if (obj == null)
        {
            var ex = new NullReferenceException();
            SentrySdk.CaptureException(ex);
            throw ex;
        }

        return obj;
    }
}
