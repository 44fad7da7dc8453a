/*
 * Defines the exceptions thrown when a C++ module fails to load, and a process-wide stack of
 * cleanup handlers run at shutdown. ModuleLoadExceptionHandlerException keeps two failures: the
 * primary one in InnerException and a second one in NestedException. It serializes the nested one
 * under its own key and prints both in ToString. ModuleUninitializer creates its single instance
 * in the static constructor and hooks that instance to DomainUnload and ProcessExit. AddHandler
 * pushes handlers and SingletonDomainUnload runs them, and both hold one shared lock.
 */
using System;
using System.Runtime.ConstrainedExecution;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Globalization;
using System.Security;

namespace CrtImplementationDetails
{

    [global::System.Serializable]
    internal class ModuleLoadException : Exception
    {
        #region Fields
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";
        #endregion
        #region Constructors and Destructors
        /// <summary>
        /// Deserialization constructor; the base restores the message and inner exception.
        /// </summary>
        protected ModuleLoadException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

        }
        public ModuleLoadException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
        public ModuleLoadException(string message)
            : base(message)
        {
        }
        #endregion
    }

    [global::System.Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {

        /// <summary>
        /// The placeholders are filled by ToString: {0} is the runtime type, {1} the message, {2}
        /// the primary exception text and {3} the nested exception text.
        /// </summary>
        const string formatString =
        "\n" +
        "{0}: {1}\n" +
        "--- Start of primary exception ---\n" +
        "{2}\n" +
        "--- End of primary exception ---\n" +
        "\n" +
        "--- Start of nested exception ---\n" +
        "{3}\n" +
        "--- End of nested exception ---\n";

        #region Fields
        Exception nested;
        #endregion
        #region Constructors and Destructors
        protected ModuleLoadExceptionHandlerException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {

            // Reads back the value that GetObjectData stores under the same "NestedException" key,
            // so the two key strings must stay identical.
            this.NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));

        }
        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException)
            : base(message, innerException)
        {

            this.nested = nestedException;
        }
        #endregion
        #region Properties
        public Exception NestedException
        {
            get
            {
                return this.nested;
            }
            set
            {
                this.nested = value;
            }
        }
        #endregion
        #region Methods
        public override string ToString()
        {
            string primary = this.InnerException != null ? this.InnerException.ToString() : string.Empty;
            string secondary = this.NestedException != null ? this.NestedException.ToString() : string.Empty;

            // A missing inner or nested exception prints as an empty section rather than failing;
            // a null Message prints as an empty string.
            return string.Format(CultureInfo.CurrentCulture, formatString, this.GetType(), this.Message != null ? this.Message : string.Empty, primary != null ? primary : string.Empty, secondary != null ? secondary : string.Empty);
        }
        [System.Security.SecurityCritical]
        public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Added after the base call, so the serialized data holds the base exception fields
            // plus the nested exception.
            info.AddValue("NestedException", this.NestedException, typeof(Exception));
        }
        #endregion
    }

    internal class ModuleUninitializer : System.Collections.Stack
    {
        #region Fields
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a handler cannot be pushed while the
        /// stack is being run.
        /// </summary>
        static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;
        #endregion
        #region Constructors and Destructors
        [SecurityCritical]
        static ModuleUninitializer()
        {
            @lock = new object();
            // Because it is built in the static constructor, the unload events are hooked once,
            // when the type is first used.
            _ModuleUninitializer = new ModuleUninitializer();
        }
        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            EventHandler handler = new EventHandler(this.SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += handler;
            // The same delegate is attached to both events, so the registered handlers run whether
            // the domain unloads or the process exits.
            AppDomain.CurrentDomain.ProcessExit += handler;
        }
        #endregion
        #region Methods
        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool lockTaken = false;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // The ref overload sets lockTaken only once the lock is actually held, so the
                // finally block releases only a lock that was acquired.
                Monitor.Enter(@lock, ref lockTaken);
                // Prepares the handler when it is registered, so it can run inside a constrained
                // region during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                this.Push(handler);
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
        [SecurityCritical]
        [PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {

            bool lockTaken = false;
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref lockTaken);
                // A Stack enumerates from the top, so handlers run in reverse order of
                // registration; none are popped. A handler that throws stops the rest, and the
                // finally still releases the lock.
                System.Collections.IEnumerator enumerator = this.GetEnumerator(); try { while (enumerator.MoveNext()) { ((EventHandler)enumerator.Current)(source, arguments); } } finally { System.Collections.IEnumerator disposable = enumerator; IDisposable disposable2 = disposable as IDisposable; if (disposable2 != null) { disposable2.Dispose(); } }
            }
            finally
            {
                if (lockTaken)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
        #endregion
    }

}
