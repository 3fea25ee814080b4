/*
 * Sends log lines from the shared test suite's logger interface to the Unity console. It picks the
 * warning, error or plain call from the level, and names a level by its enum name.
 */
using Jalvevan.SharedSuite.Generated;
using System;
using UnityEngine;

namespace Assets.Jalvevan.SharedSuite.TestRunner
{
    public class UnityLogger : IUnityLogger
    {
        public UnityLogger() { }

        public override string getLogLevelName(LogLevel level)
        {
            return level.ToString();
        }

        public override void logFormatted(LogLevel level, string log)
        {
            switch (level)
            {
                // Only Warn and Error get their own console calls; every other level falls through
                // to Debug.Log. A null log throws at ToCharArray before anything is printed.
                case LogLevel.LogLevelWarn: Debug.LogWarning(new String(log.ToCharArray())); break;
                case LogLevel.LogLevelError: Debug.LogError(new String(log.ToCharArray())); break;
                default: Debug.Log(new String(log.ToCharArray())); break;
            }
        }
    }
}
