/*
 * Holds a native decompressor pointer, forwards Abort to it, and deletes it on Dispose or
 * finalization. Both dispose paths run the same release.
 */
using System;

namespace Tools
{
    public unsafe class SoundFileConverter : global::System.IDisposable
    {
        public void Abort()
        {
            // Does nothing while no decompressor is set. KeepAlive keeps this object, and so the
            // decompressor, alive until the native Abort returns.
            if (m_decompressor != null)
                m_decompressor->Abort();

            GC.KeepAlive(this);
        }

        public SoundFileConverter()
        {
            m_decompressor = null;
        }

        /// <summary>
        /// The field is nulled after deletion, so a second release does nothing.
        /// </summary>
        private void release_pixie_objects()
        {
            if (m_decompressor != null)
            {
                NativeHeap.Delete(m_decompressor, 1);
                m_decompressor = null;
            }
            GC.KeepAlive(this);
        }

        ~SoundFileConverter()
        {
            Dispose(false);
        }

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

        private MediaFileDecompressor* m_decompressor;
    }
}
