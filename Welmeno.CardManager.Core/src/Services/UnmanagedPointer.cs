using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Owns one unmanaged block and frees it with the method it was allocated by, on Dispose or
    /// from the finalizer.
    /// </summary>
    internal sealed class UnmanagedPointer : IDisposable
    {
        private IntPtr m_ptr;
        private AllocMethod m_meth;

        /// <summary>
        /// Initializes a new instance of the <see cref="UnmanagedPointer" /> class.
        /// </summary>
        /// <param name="ptr">The PTR.</param>
        /// <param name="method">The method.</param>
        internal UnmanagedPointer(IntPtr ptr, AllocMethod method)
        {
            m_meth = method;
            m_ptr = ptr;
        }

        /// <summary>
        /// Finalizes an instance of the <see cref="UnmanagedPointer" /> class.
        /// </summary>
        ~UnmanagedPointer()
        {
            // Safety net when Dispose was not called; the memory is still released.
            Dispose(false);
        }

        private void Dispose(bool disposing)
        {
            if (m_ptr != IntPtr.Zero)
            {
                // For any other AllocMethod the memory is left alone and only the field is
                // cleared.
                if (m_meth == AllocMethod.HGlobal)
                {
                    Marshal.FreeHGlobal(m_ptr);
                }
                else if (m_meth == AllocMethod.CoTaskMem)
                {
                    Marshal.FreeCoTaskMem(m_ptr);
                }
                // Cleared so a second Dispose, or the finalizer after Dispose, frees nothing
                // twice.
                m_ptr = IntPtr.Zero;
            }
            if (disposing)
            {
                // Memory is already freed, so the finalizer has nothing left to do.
                GC.SuppressFinalize(this);
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }
        #endregion

        #region Utility Functions

        /// <summary>
        /// Performs an implicit conversion from <see cref="UnmanagedPointer" /> to <see cref="IntPtr" />.
        /// </summary>
        /// <param name="ptr">The PTR.</param>
        /// <returns>The result of the conversion.</returns>
        public static implicit operator IntPtr(UnmanagedPointer ptr)
        {
            // Returns zero after disposal; a null wrapper throws NullReferenceException here.
            return ptr.m_ptr;
        }
        #endregion
    }
}
