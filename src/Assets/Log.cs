using UnityEngine;

namespace Assets
{
    internal class Log
    {
        /// <summary>
        /// The message goes through string.Format, so literal braces must be doubled as {{ }}.
        /// </summary>
        public static void Debug(string formmater, params object[] objs)
        {
            UnityEngine.Debug.Log(string.Format(formmater, objs));
        }
        public static void Error(string formmater, params object[] objs)
        {
            UnityEngine.Debug.LogError(string.Format(formmater, objs));
        }
    }
}
