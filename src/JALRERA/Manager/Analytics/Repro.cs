/*
 * Subclasses the Repro SDK class to add Initialize, which calls the inherited Setup with the
 * token, then sets logging to DEBUG.
 */
using UnityEngine;
using Utility = JALRERA.Utility;

namespace JALRERA.Manager.Analytics
{
    public class Repro : global::Repro
    {
        // Reproのトークン
        private const string Token = "YOUR_REPRO_TOKEN";

        private const string LogLevel = "DEBUG";

        /// <summary>
        /// Repro SDK を初期化
        /// </summary>
        public static void Initialize() {
            Setup(Token);
            SetLogLevel(LogLevel);
        }
    }
}
