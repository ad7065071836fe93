using System;

namespace Welmeno.CardManager.Card.Info
{
    /// <summary>
    /// Properties of a key container. The callers' other names for a property are aliases of the
    /// same bit.
    /// </summary>
    [Flags]
    public enum KeyContainerFlags
    {
        IsEmpty = 0x01,
        Empty = IsEmpty,

        AllowKeyGenerate = 0x02,
        Key_Generation_Supported = AllowKeyGenerate,
        MachineKeyset = AllowKeyGenerate,

        AllowKeyImport = 0x04,
        Key_Import_Supported = AllowKeyImport,
        Exportable = AllowKeyImport,

        AllowSign = 0x08,
        SignAllowed = AllowSign,
        KeySignature = AllowSign,

        AllowDecrypt = 0x10,
        DecryptAllowed = AllowDecrypt,
        KeyExchange = AllowDecrypt,

        /// <summary>
        /// The container's length is a maximum: a key of any length up to it fits.
        /// </summary>
        IsDynamic = 0x20,
        RsaExchangeExportable = IsDynamic,
        Key_Generation_Specify_Length = IsDynamic,

        /// <summary>
        /// A qualified (signature-only) container.
        /// </summary>
        IsQualified = 0x40,
        Qualified = IsQualified,

        Key_Exists = 0x80
    }
}
