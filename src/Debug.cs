/*
 * Wraps a few UnityEngine.Debug calls so that each one is dropped when isDebugBuild is false.
 * Because the class is in the global namespace, unqualified Debug calls in the other files resolve
 * here rather than to UnityEngine.Debug.
 */
using UnityEngine;

public static class Debug
{
    // Note that we can't use UnityEngine.Debug.isDebugBuild because that will always return false, thanks Unity.
    public static bool isDebugBuild = true;

    public static void Log(object message)
    {
        if (isDebugBuild) UnityEngine.Debug.Log(message);
    }

    public static void Log(object message, Object context)
    {
        if (isDebugBuild)  UnityEngine.Debug.Log(message, context);
    }


    public static void LogError(object message)
    {
        if (isDebugBuild)  UnityEngine.Debug.LogError(message);
    }

    public static void LogError(object message, Object context)
    {
        if (isDebugBuild)  UnityEngine.Debug.LogError(message, context);
    }

    public static void LogWarning(object message)
    {
        // Unlike Log, the message is converted with ToString first, so a null message throws here.
        if (isDebugBuild) UnityEngine.Debug.LogWarning(message.ToString());
    }

    public static void LogWarning(object message, Object context)
    { 
        if (isDebugBuild) UnityEngine.Debug.LogWarning(message.ToString(), context);
    }

    public static void DrawRay(Vector3 start, Vector3 dir)
    {
        if (isDebugBuild) UnityEngine.Debug.DrawRay(start, dir);
    }

}
