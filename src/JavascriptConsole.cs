/*
 * Sends a message to the browser console, but only on web builds pointed at the staging server.
 */
using UnityEngine;

public static class JavascriptConsole
{
    public static void Log(string value)
    {
        if (Global.Platform == Platform.Web && Global.Server == Global.ServerType.Staging)
        {
            Application.ExternalCall ("console.log", value);
        }
    }
}
