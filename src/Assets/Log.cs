/*
 * Formats a message with string.Format and sends it to the Unity console as a log entry or as an
 * error.
 */
using UnityEngine;

namespace Assets
{
    internal class Log
    {
        public static void Debug(string format, params object[] objs)
        {
            UnityEngine.Debug.Log(string.Format(format, objs));
        }
        public static void Error(string format, params object[] objs)
        {
            UnityEngine.Debug.LogError(string.Format(format, objs));
        }
    }
}
