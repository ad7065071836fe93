using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.PCSC;

public enum CardScope : uint
{
    SCARD_SCOPE_USER = 0,
    SCARD_SCOPE_TERMINAL = 1,
    SCARD_SCOPE_SYSTEM = 2,
}

public enum CardShareMode : uint
{
    SCARD_SHARE_EXCLUSIVE = 1,
    /// <summary>
    /// Implicit values continue from 1, giving SHARED = 2 and DIRECT = 3.
    /// </summary>
    SCARD_SHARE_SHARED,
    SCARD_SHARE_DIRECT,
}

/// <summary>
/// Bit flags: several states can be set at once, and UNAWARE = 0 means no bits, so test it by
/// equality, not with HasFlag.
/// </summary>
[Flags]
[SuppressMessage("SonarAnalyzer.CSharp", "S2346", Justification = "Classic Win32 bit-mask API.")]
public enum CardState : uint
{
    SCARD_STATE_UNAWARE = 0x00000000,
    SCARD_STATE_IGNORE = 0x00000001,
    SCARD_STATE_CHANGED = 0x00000002,
    SCARD_STATE_UNKNOWN = 0x00000004,
    SCARD_STATE_UNAVAILABLE = 0x00000008,
    SCARD_STATE_EMPTY = 0x00000010,
    SCARD_STATE_PRESENT = 0x00000020,
    SCARD_STATE_ATRMATCH = 0x00000040,
    SCARD_STATE_EXCLUSIVE = 0x00000080,
    SCARD_STATE_INUSE = 0x00000100,
    SCARD_STATE_MUTE = 0x00000200,
    SCARD_STATE_UNPOWERED = 0x00000400,
}

public enum CardDisposition : uint
{
    SCARD_LEAVE_CARD = 0,
    /// <summary>
    /// Implicit values 1..3 follow LEAVE_CARD = 0.
    /// </summary>
    SCARD_RESET_CARD,
    SCARD_UNPOWER_CARD,
    SCARD_EJECT_CARD,
}

public enum CardProtocol : uint
{
    SCARD_PROTOCOL_UNDEFINED = 0x0,
    SCARD_PROTOCOL_T0 = 0x00000001,
    SCARD_PROTOCOL_T1 = 0x00000002,
    /// <summary>
    /// Tx = 3 lets the reader negotiate either T=0 or T=1.
    /// </summary>
    SCARD_PROTOCOL_Tx = SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1,
}

public enum CardProviderId : uint
{
    SCARD_PROVIDER_PRIMARY = 1,
    SCARD_PROVIDER_CSP = 2,
    SCARD_PROVIDER_KSP = 3,
    /// <summary>
    /// This value is 0x80000001, with the high bit set.
    /// </summary>
    SCARD_PROVIDER_CARD_MODULE = 2147483649,
}

/// <summary>
/// Each id packs an attribute class in the upper word and an item number in the lower word, for
/// example 0x00090303 is class 9, item 0x0303.
/// </summary>
public enum CardAttributeId : uint
{
    SCARD_ATTR_VENDOR_NAME = 0x00010100,
    SCARD_ATTR_VENDOR_IFD_TYPE = 0x00010101,
    SCARD_ATTR_VENDOR_IFD_VERSION = 0x00010102,
    SCARD_ATTR_CHANNEL_ID = 0x00020110,
    SCARD_ATTR_ATR_STRING = 0x00090303,
}

/// <summary>
/// Sequential Unicode layout so szReader is marshalled as a wide string and the array sits inline.
/// </summary>
[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
public struct SCARD_READERSTATE
{
    /// <summary>
    /// <para>Reader</para>
    /// <para>Type: LPCTSTR</para>
    /// <para>Reader name.</para>
    /// </summary>
    [MarshalAs(UnmanagedType.LPWStr)]
    public string szReader;

    /// <summary>
    /// <para>Current User</para>
    /// <para>Type: LPVOID</para>
    /// <para>User-supplied context information. When included as a member of the SCARD_READERSTATE structure, this member is ignored, allowing the application to use the this for its own purpouses. It is also allowable to use a pointer to the application encapsulating the SCARD_READERSTATE.</para>
    /// </summary>
    public IntPtr pvUserData;

    /// <summary>
    /// <para>Prior State</para>
    /// <para>Type: DWORD</para>
    /// <para>Current state of the reader, as seen by the application.</para>
    /// </summary>
    public CardState dwCurrentState;

    /// <summary>
    /// <para>Actual State</para>
    /// <para>Type: DWORD</para>
    /// <para>Current state of the reader, as known by the service.</para>
    /// </summary>
    public CardState dwEventState;

    /// <summary>
    /// <para>ATR Length</para>
    /// <para>Type: DWORD</para>
    /// <para>Number of valid bytes in the rgbATR field.</para>
    /// </summary>
    public uint cbAtr;

    /// <summary>
    /// <para>ATR</para>
    /// <para>Type: BYTE[36]</para>
    /// <para>Current ATR value for the card in the reader.</para>
    /// </summary>
    [MarshalAs(UnmanagedType.ByValArray, SizeConst = 36)]
    public byte[] rgbAtr;
}

/// <summary>
/// Starts at 1, so later members get consecutive byte values up to CcidEscCommand = 19; the order
/// must not change.
/// </summary>
internal enum Pcsc10Features : byte
{
    VerifyPinStart = 1,
    VerifyPinFinish,
    ModifyPinStart,
    ModifyPinFinish,
    GetKeyPressed,
    VerifyPinDirect,
    ModifyPinDirect,
    MctReaderDirect,
    MctUniversal,
    IfdPinProperties,
    Abort,
    SetSpeMessage,
    VerifyPinDirectAppId,
    ModifyPinDirectAppId,
    WriteDisplay,
    GetKey,
    IfdDisplayProperties,
    GetTlvProperties,
    CcidEscCommand,
}

/// <summary>
/// Field order and widths make up the 4-byte layout read from the reader, so they must not change.
/// </summary>
internal struct PIN_PROPERTIES
{
    public ushort LcdLayout;
    public byte EntryValidationCondition;
    public byte TimeOut2;
}
