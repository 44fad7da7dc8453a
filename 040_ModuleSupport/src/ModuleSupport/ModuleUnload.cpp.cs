/*
 * Defines exception types for failures while loading a C++ module, and a process-wide stack of
 * cleanup handlers. ModuleLoadExceptionHandlerException carries a nested exception beside the
 * inner one, serializes it under the NestedException key and prints both in ToString.
 * ModuleUninitializer is a singleton built by its static constructor. It subscribes to the current
 * domain's DomainUnload and ProcessExit events and, when either fires, runs every handler added
 * through AddHandler under a shared lock.
 */
namespace ModuleSupport
{
    using System;
    using System.Collections;
    using System.Threading;
    using System.Security;
    using System.Runtime.Serialization;
    using System.Runtime.CompilerServices;
    using System.Runtime.ConstrainedExecution;

    [Serializable]
    internal class ModuleLoadException : Exception
    {
        
        public const string Nested = "A nested exception occurred after the primary exception that caused the C++ module to fail to load.\n";

        
        protected ModuleLoadException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        
        public ModuleLoadException(string message, Exception innerException) : base(message, innerException)
        {
        }

        
        public ModuleLoadException(string message) : base(message)
        {
        }
    }

    [Serializable]
    internal class ModuleLoadExceptionHandlerException : ModuleLoadException
    {
        /// <summary>
        /// Placeholders: 0 is the type, 1 the message, 2 the inner (primary) exception text and 3
        /// the nested exception text.
        /// </summary>
        private const string formatString =
        "\n" +
        "{0}: {1}\n" +
        "--- Start of primary exception ---\n" +
        "{2}\n" +
        "--- End of primary exception ---\n" +
        "\n" +
        "--- Start of nested exception ---\n" +
        "{3}\n" +
        "--- End of nested exception ---\n";

        private Exception m_nessted;

        /// <summary>
        /// Reads the nested exception back from the NestedException key written by GetObjectData,
        /// so the two key names must match.
        /// </summary>
        protected ModuleLoadExceptionHandlerException(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            NestedException = (Exception)info.GetValue("NestedException", typeof(Exception));
            GC.KeepAlive(this);
        }

        public ModuleLoadExceptionHandlerException(string message, Exception innerException, Exception nestedException) : base(message, innerException)
        {
            NestedException = nestedException;
        }

        public Exception NestedException
        {
            get
            {
                return m_nessted;
            }
            set
            {
                m_nessted = value;
            }
        }
         
        /// <summary>
        /// A null inner exception, nested exception or message becomes an empty string, so both
        /// sections still appear, empty, in the output.
        /// </summary>
        public override string ToString()
        {
            var inner = (InnerException == null)
                ? string.Empty
                : InnerException.ToString();

            string nested = (NestedException == null)
                ? string.Empty
                : NestedException.ToString();

            string ret = string.Format(formatString
                 , base.GetType()
                 , ((Message == null) ? string.Empty : Message),
                inner,
                nested
                );
            GC.KeepAlive(this);
            return ret;
        }

        [SecurityCritical]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("NestedException", NestedException, typeof(Exception));
            GC.KeepAlive(this);
        }
    }
    
    internal class ModuleUninitializer : Stack
    {
        /// <summary>
        /// Shared by AddHandler and SingletonDomainUnload, so a handler cannot be pushed while the
        /// stack is being run.
        /// </summary>
        private static object @lock;
        internal static ModuleUninitializer _ModuleUninitializer;

        [SecuritySafeCritical]
        internal void AddHandler(EventHandler handler)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                // Enter sets flag only once the lock is held, so the finally block exits the lock
                // only when it was actually taken.
                Monitor.Enter(@lock, ref flag);
                // Prepares the delegate ahead of time so it can run inside the constrained region
                // during unload.
                RuntimeHelpers.PrepareDelegate(handler);
                Push(handler);
                return;
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }

        [SecurityCritical]
        static ModuleUninitializer()
        {
            // The lock is created before the instance, because the instance's constructor
            // subscribes the handler that uses it.
            @lock = new object();
            _ModuleUninitializer = new ModuleUninitializer();
        }

        [SecuritySafeCritical]
        private ModuleUninitializer()
        {
            // One handler serves both DomainUnload and ProcessExit, so either event runs the whole
            // stack.
            EventHandler value = new EventHandler(SingletonDomainUnload);
            AppDomain.CurrentDomain.DomainUnload += value;
            AppDomain.CurrentDomain.ProcessExit += value;
        }

        [SecurityCritical, PrePrepareMethod]
        private void SingletonDomainUnload(object source, EventArgs arguments)
        {
            bool flag = false;
            RuntimeHelpers.PrepareConstrainedRegions();
            try
            {
                RuntimeHelpers.PrepareConstrainedRegions();
                Monitor.Enter(@lock, ref flag);
                // Enumerating a Stack yields the most recently pushed handler first, so handlers
                // run in reverse order of registration. They stay on the stack, and an exception
                // thrown by one stops the rest.
                foreach (EventHandler handler in this)
                {
                    handler(source, arguments);
                }
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(@lock);
                }
            }
        }
    }
}
