/*
 * Mirrors the minidriver context structure shared between this code and a card minidriver. The
 * caller fills the version, ATR, card name, CSP callbacks and PC/SC handles, passes it by ref to
 * the acquire-context function, and the minidriver fills the pfnCard entries with its own function
 * pointers. Fields are matched by position, so their order and count must match the native layout
 * exactly; adding, removing or moving one shifts every field after it.
 */
using System;
using System.Runtime;
using System.Runtime.ConstrainedExecution;
using System.Runtime.InteropServices;
using System.Security;

namespace Welmeno.CardManager.Card.Win32.MD
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct CARD_DATA
    {
        /// <summary>
        /// Every field except dwVersion and cbAtr is pointer-sized, so on 64-bit pbAtr sits at
        /// offset 8 after four padding bytes, and on 32-bit at offset 4.
        /// </summary>
        internal uint dwVersion;
        internal IntPtr pbAtr;
        internal int cbAtr;

        internal IntPtr pwszCardName;

        /// <summary>
        /// Allocator callbacks the minidriver uses for buffers it hands back, such as file contents
        /// from the read-file call.
        /// </summary>
        internal IntPtr pfnCspAlloc;
        internal IntPtr pfnCspReAlloc;
        internal IntPtr pfnCspFree;

        internal IntPtr pfnCspCacheAddFile;
        internal IntPtr pfnCspCacheLookupFile;
        internal IntPtr pfnCspCacheDeleteFile;

        internal IntPtr pvCacheContext;

        internal IntPtr pfnCspPadData;

        /// <summary>
        /// PC/SC context and card handle through which the minidriver talks to the card.
        /// </summary>
        internal IntPtr hSCardCtx;
        internal IntPtr hScard;

        internal IntPtr pvVendorSpecific;
        /// <summary>
        /// A zero entry has no function behind it and cannot be turned into a delegate.
        /// </summary>
        internal IntPtr pfnCardDeleteContext;
        internal IntPtr pfnCardQueryCapabilities;
        internal IntPtr pfnCardDeleteContainer;
        internal IntPtr pfnCardCreateContainer;
        internal IntPtr pfnCardGetContainerInfo;
        internal IntPtr pfnCardAuthenticatePin;
        internal IntPtr pfnCardGetChallenge;
        internal IntPtr pfnCardAuthenticateChallenge;
        internal IntPtr pfnCardUnblockPin;
        internal IntPtr pfnCardChangeAuthenticator;
        internal IntPtr pfnCardDeauthenticate;
        internal IntPtr pfnCardCreateDirectory;
        internal IntPtr pfnCardDeleteDirectory;
        /// <summary>
        /// Placeholders keep later entries at their native offsets.
        /// </summary>
        internal IntPtr pvUnused3;
        internal IntPtr pvUnused4;
        internal IntPtr pfnCardCreateFile;
        internal IntPtr pfnCardReadFile;
        internal IntPtr pfnCardWriteFile;
        internal IntPtr pfnCardDeleteFile;
        internal IntPtr pfnCardEnumFiles;
        internal IntPtr pfnCardGetFileInfo;
        internal IntPtr pfnCardQueryFreeSpace;
        internal IntPtr pfnCardQueryKeySizes;
        internal IntPtr pfnCardSignData;
        internal IntPtr pfnCardRSADecrypt;
        internal IntPtr pfnCardConstructDHAgreement;
        internal IntPtr pfnCardDeriveKey;
        internal IntPtr pfnCardDestroyDHAgreement;
        internal IntPtr pfnCspGetDHAgreement;
        internal IntPtr pfnCardGetChallengeEx;
        internal IntPtr pfnCardAuthenticateEx;
        internal IntPtr pfnCardChangeAuthenticatorEx;
        internal IntPtr pfnCardDeauthenticateEx;
        internal IntPtr pfnCardGetContainerProperty;
        internal IntPtr pfnCardSetContainerProperty;
        internal IntPtr pfnCardGetProperty;
        internal IntPtr pfnCardSetProperty;
        internal IntPtr pfnCspUnpadData;
        internal IntPtr pfnMDImportSessionKey;
        internal IntPtr pfnMDEncryptData;
        internal IntPtr pfnCardImportSessionKey;
        internal IntPtr pfnCardGetSharedKeyHandle;
        internal IntPtr pfnCardGetAlgorithmProperty;
        internal IntPtr pfnCardGetKeyProperty;
        internal IntPtr pfnCardSetKeyProperty;
        internal IntPtr pfnCardDestroyKey;
        internal IntPtr pfnCardProcessEncryptedData;
        internal IntPtr pfnCardCreateContainerEx;
    }
}
