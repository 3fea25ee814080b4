/*
 * Limits how often an action can run: IsWaitDone returns false within 400 ms of the last accepted
 * call. timeLast is static, so the limit is shared by all instances.
 */
using System;

namespace Jalvevan.Util
{
    public class WaitUntilDuration
    {

        static long MIN_MILLISECONDS = 400;
        /// <summary>
        /// Starting at DateTime.MinValue makes the first call always succeed.
        /// </summary>
        private static DateTime timeLast = DateTime.MinValue;
        public Boolean IsWaitDone()
        {
            var timeNow = DateTime.UtcNow;
            TimeSpan span = timeNow - timeLast;
            if (span.TotalMilliseconds < MIN_MILLISECONDS)
            {
                //skip to fast btn pressed
                return false;
            }

            timeLast = DateTime.UtcNow;
            return true;
        }
    }
}
