/*
 * An exception that carries an integer code alongside its message, readable through Code.
 */
using System;

namespace Jalvevan.Util
{
    public class JalvevanEngineException : Exception
    {
        private int code;

        public JalvevanEngineException(int code, String message) : base(message)
        {
            this.code = code;
        }

        public int Code
        {
            get
            {
                return this.code;
            }
        }
    }
}
