using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Services
{
    /// <summary>
    /// Contains information that describes a file to be verified 
    /// </summary>
    internal struct WintrustFileInfo : IDisposable
    {
        /// <summary>
        /// Size of this structure, in bytes. 
        /// </summary>
        public uint cbStruct;

        /// <summary>
        /// Points to a null-terminated string that contains the full path and file name of the file to be verified (if not NULL) 
        /// </summary>
        [MarshalAs(UnmanagedType.LPTStr)]
        public string pcwszFilePath;

        /// <summary>
        /// Pointer to an open file handle (if not NULL) 
        /// </summary>
        public IntPtr hFile;

        /// <summary>
        /// Pointer to a GUID structure that represents the identifier of the subject type (if not NULL) 
        /// </summary>
        public IntPtr pgKnownSubject;

        /// <summary>
        /// Initializes a new instance of the <see cref="WintrustFileInfo" /> struct.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="subject">The subject.</param>
        public WintrustFileInfo(string fileName, Guid subject)
        {
            // Set from the marshaled size so the native side reads the layout this struct
            // declares.
            cbStruct = (uint)Marshal.SizeOf(typeof(WintrustFileInfo));
            pcwszFilePath = fileName;

            // Guid.Empty means no known subject type: nothing is allocated and Dispose frees
            // nothing.
            if (subject != Guid.Empty)
            {
                pgKnownSubject = Marshal.AllocHGlobal(Marshal.SizeOf(typeof(Guid)));
                Marshal.StructureToPtr(subject, pgKnownSubject, true);
            }
            else
            {
                pgKnownSubject = IntPtr.Zero;
            }
            hFile = IntPtr.Zero;
        }

        #region Implementation of IDisposable

        /// <summary>
        /// Performs application-defined tasks associated with freeing, releasing, or resetting unmanaged resources.
        /// </summary>
        public void Dispose()
        {
            // Copies of this struct share the same pointer. Exactly one copy should be disposed,
            // and only once, because the field is not cleared after freeing.
            Dispose(true);
        }

        /// <summary>
        /// Releases unmanaged and - optionally - managed resources.
        /// </summary>
        /// <param name="disposing">If <c>true</c> we are dispising to release managed resources, <c>false</c> if we are releasing unmanaged resources when the object is no longer needed.
        /// </param>
        private void Dispose(bool disposing)
        {
            // Free unmanaged memory for subject
            if (pgKnownSubject != IntPtr.Zero)
            {
                Marshal.DestroyStructure(pgKnownSubject, typeof(Guid));
                Marshal.FreeHGlobal(pgKnownSubject);
            }
        }

        #endregion
    }
}
