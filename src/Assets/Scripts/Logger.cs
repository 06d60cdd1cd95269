/*
 * Static wrappers around Debug.Log, LogWarning and LogError. D, W and E pass the message on only
 * while DEBUG is true, which it is as declared.
 */
using UnityEngine;

public static class Logger
{
    private static readonly bool DEBUG = true;

    public static void D(object message)
    {
        if (DEBUG)
        {
            Debug.Log(message);
        }
    }

    public static void W(object message)
    {
        if (DEBUG)
        {
            Debug.LogWarning(message);
        }
    }

    public static void E(object message)
    {
        if (DEBUG)
        {
            Debug.LogError(message);
        }
    }
}
