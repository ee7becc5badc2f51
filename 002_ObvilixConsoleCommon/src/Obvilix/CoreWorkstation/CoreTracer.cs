/*
 * Base for tracers that check arguments, format messages and pass them, tagged with a severity, to
 * a subclass's LogMessage. Trace output depends on the Enabled property, while warnings and errors
 * are always passed on. Asserts are passed on only when their condition is false. Overloads that
 * take a format string run it through string.Format with the arguments before logging, so a
 * malformed format raises FormatException in the caller.
 */
using System;
using System.Runtime.CompilerServices;

namespace Obvilix.CoreWorkstation
{
    public abstract class CoreTracer
    {
        /// <summary>
        /// Checked on every Trace call; subclasses decide how it is derived.
        /// </summary>
        protected abstract bool Enabled { get; }

        /// <summary>
        /// Every caller in this class ignores the returned string.
        /// </summary>
        protected abstract string LogMessage(MessageType type, string message, Exception ex);
        protected abstract string LogMessage(MessageType type, string message);

        #region Trace
        public void Trace(string format, params object[] objs)
        {
            // Returns before the argument checks, so a null format is only rejected while tracing
            // is enabled, and disabled tracing skips the formatting cost.
            if (!this.Enabled)
            {
                return;
            }
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Trace, msg);
        }

        public void Trace(Exception ex, string format, params object[] objs)
        {
            if (!this.Enabled)
            {
                return;
            }

            // Format is checked before ex, so when both are null the exception names format.
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Trace, msg, ex);
        }

        /// <summary>
        /// Logs the message as given, without formatting, so braces in it need no escaping.
        /// </summary>
        public void Trace(Exception ex, string message)
        {
            if (!this.Enabled)
            {
                return;
            }

            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Trace, message, ex);
        }

        public void Trace(string message)
        {
            if (!this.Enabled)
            {
                return;
            }
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            
            LogMessage(MessageType.Trace, message);
        }
        #endregion

        #region Warning
        /// <summary>
        /// Warnings are not gated by Enabled and always reach LogMessage.
        /// </summary>
        public void Warning(string format, params object[] objs)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Warning, msg);
        }

        public void Warning(Exception ex, string format, params object[] objs)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Warning, msg, ex);
        }

        public void Warning(Exception ex, string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Warning, message, ex);
        }

        public void Warning(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessage(MessageType.Warning, message);
        }
        #endregion

        #region Error
        /// <summary>
        /// Errors, like warnings, ignore Enabled.
        /// </summary>
        public void Error(string format, params object[] objs)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Error, msg);
        }

        public void Error(Exception ex, string format, params object[] objs)
        {
            if (format == null)
            {
                throw new ArgumentNullException("format");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            string msg = string.Format(format, objs);
            LogMessage(MessageType.Error, msg, ex);
        }

        public void Error(Exception ex, string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }
            if (ex == null)
            {
                throw new ArgumentNullException("ex");
            }

            LogMessage(MessageType.Error, message, ex);
        }

        public void Error(string message)
        {
            if (message == null)
            {
                throw new ArgumentNullException("message");
            }

            LogMessage(MessageType.Error, message);
        }
        #endregion

        #region Assert
        /// <summary>
        /// Only a failed condition logs; message is checked for null only then, so a passing assert
        /// with a null message does nothing.
        /// </summary>
        public void Assert(bool condition, string message)
        {
            if (!condition)
            {
                if (message == null)
                {
                    throw new ArgumentNullException("message");
                }

                LogMessage(MessageType.Assert, message);
            }
        }

        /// <summary>
        /// string.Format runs only on failure, so passing asserts cost no formatting.
        /// </summary>
        public void Assert(bool condition, string format, params object[] objs)
        {
            if (!condition)
            {
                if (format == null)
                {
                    throw new ArgumentNullException("format");
                }

                string msg = string.Format(format, objs);
                LogMessage(MessageType.Assert, msg);
            }
        }
        #endregion

        /// <summary>
        /// Severity passed to LogMessage; it is protected, so only subclasses see it.
        /// </summary>
        protected enum MessageType {Trace, Warning, Error, Assert};
    }
}
