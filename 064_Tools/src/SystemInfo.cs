/*
 * Owns a native system key object. It is allocated as a 28-byte block and constructed in the
 * constructor, then destructed and freed on Dispose or finalization.
 */
using System;

namespace Tools
{
    public unsafe class SystemInfo : global::System.IDisposable
    {
        public SystemInfo()
        {
            m_systemKey = null;

            // Construct's result becomes the field. If Construct throws, the finally block frees
            // the 28-byte block. A null allocation leaves the field null without raising an error.
            CPixSystemKey* key = (CPixSystemKey*)NativeHeap.New(28);
            bool successful = false;

            try
            {
                if (key != null)
                {
                    m_systemKey = key->Construct();
                    successful = true;
                }
                else
                {
                    m_systemKey = null;
                    successful = true;
                }
            }
            finally
            {
                if (!successful)
                    NativeHeap.Delete(key, 28);
            }            
            GC.KeepAlive(this);
        }

        /// <summary>
        /// Destructs the object, then frees it with the same 28-byte size it was allocated with.
        /// The field is nulled so a repeated call does nothing.
        /// </summary>
        private void release_pixie_objects()
        {
            if (m_systemKey != null)
            {
                CPixSystemKey* key = m_systemKey;
                key->Destruct();
                NativeHeap.Delete(key, 28);
                m_systemKey = null;
            }
            GC.KeepAlive(this);
        }

        ~SystemInfo()
        {
            Dispose(false);
        }

        /// <summary>
        /// Both branches are the same, so finalization releases the key exactly as Dispose does.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
                release_pixie_objects();
            else
                release_pixie_objects();
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private CPixSystemKey* m_systemKey;
    }
}
