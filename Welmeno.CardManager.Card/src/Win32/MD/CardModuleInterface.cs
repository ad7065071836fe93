/*
 * Managed mirrors of card module PIN structures, PIN role and type enums, and stdcall delegate
 * types for native card module entry points and memory callbacks. PIN_ID_INFO pairs a role with
 * its PIN_INFO, which embeds a PIN_CACHE_POLICY by value. Each card delegate takes the card data
 * structure by ref with In and Out, so changes the native side makes are visible after the call,
 * and returns an int status.
 */
using System;
using System.Runtime.InteropServices;

namespace Welmeno.CardManager.Card.Win32.MD;

public struct PIN_CACHE_POLICY
{
    public uint dwVersion;
    public PIN_CACHE_POLICY_TYPE PinCachePolicyType;
    public uint dwPinCachePolicyInfo;
}

/// <summary>
/// Values are positional from 0 (PinCacheNormal is 0, PinCacheAlwaysPrompt is 3), so inserting or
/// reordering members changes the numbers sent to native code.
/// </summary>
public enum PIN_CACHE_POLICY_TYPE : int
{
    PinCacheNormal,
    PinCacheTimed,
    PinCacheNone,
    PinCacheAlwaysPrompt,
}

public enum PIN_ID : uint
{
    ROLE_EVERYONE = 0,
    ROLE_USER = 1,
    ROLE_ADMIN = 2,
    ROLE_3 = 3,
    ROLE_4 = 4,
    ROLE_5 = 5,
    ROLE_6 = 6,
    ROLE_7 = 7,
    SA_ROLE_IOK = 100001,
    SA_ROLE_DOK = 100002,
    /// <summary>
    /// Transport PIN of a TPM virtual card's personal key; like the applet roles, outside 0..7.
    /// </summary>
    TRANSPORT = 100003,
}

public enum PinType : int
{
    Unknown = 0,
    PIN = 1,
    AdminKey = 2,
    PUK = 3,
    QPIN = 4,
    IOK = 5,
    DOK = 6,
    /// <summary>
    /// The callers' other names for the types above; each is the same value, except Ps and
    /// PersonalKey, which have no counterpart. ToString() of a value with several names returns
    /// the one the runtime's binary search over its sorted names hits first; this order makes that
    /// the card's own name (PIN, AdminKey, PUK, QPIN, IOK, DOK), which the UI shows.
    /// </summary>
    PersonNumberPin = PUK,
    Admin = AdminKey,
    QualifiedPin = QPIN,
    PinUnblockKeyDigitalSignature = DOK,
    Qpin = QPIN,
    AdminPin = AdminKey,
    AuthenticationPin = AdminKey,
    PinHex = AdminKey,
    Ps = 7,
    SystemAdminPin = IOK,
    Par2 = AdminKey,
    IokSecond = IOK,
    UserPin = PIN,
    GlobalPin = PIN,
    AdministratorKey = AdminKey,
    Administration = AdminKey,
    PinTypeCCapiPuk = PUK,
    QualifiedSignPin = QPIN,
    PinUnblockKeyIosAuth = IOK,
    Iok = IOK,
    PersonalKey = 8,
    GP = AdminKey,
    Dok = DOK,
    CAdmin = AdminKey,
    Puk = PUK,
    ProductionSupportPin = DOK,
    Pin = PIN,
    QPin = QPIN,
    LocalSignaturePin = IOK,
    SecurePin = QPIN,
    PinUnblockKey = PUK,
    Number = AdminKey,
}

/// <summary>
/// Numbered PINs take 1 to 7 and named secrets start at 101, so values above 100 never collide with
/// a numbered PIN.
/// </summary>
public enum PinName : int
{
    Unknown = 0,
    PIN = 1,
    PIN2 = 2,
    PIN3 = 3,
    PIN4 = 4,
    PIN5 = 5,
    PIN6 = 6,
    PIN7 = 7,
    AdminKey = 101,
    PUK = 102,
    QPIN = 103,
    IOK = 104,
    DOK = 105,
}

/// <summary>
/// Purposes are numbered by position, AuthenticationPin 0 through UnblockOnlyPin 6; keep the order
/// when editing.
/// </summary>
public enum SECRET_PURPOSE : int
{
    AuthenticationPin,
    DigitalSignaturePin,
    EncryptionPin,
    NonRepudiationPin,
    AdministratorPin,
    PrimaryCardPin,
    UnblockOnlyPin,
}

public enum SECRET_TYPE : int
{
    AlphaNumericPinType,
    ExternalPinType,
    ChallengeResponsePinType,
    EmptyPinType,
}

public struct PIN_ID_INFO
{
    public PIN_ID Id;
    public PIN_INFO Info;
}

/// <summary>
/// PIN_CACHE_POLICY sits inline, so its three fields are part of PIN_INFO's own layout between the
/// permissions and dwFlags.
/// </summary>
public struct PIN_INFO
{
    public uint dwVersion;
    public SECRET_TYPE PinType;
    public SECRET_PURPOSE PinPurpose;
    public uint dwChangePermission;
    public uint dwUnblockPermission;
    public PIN_CACHE_POLICY PinCachePolicy;
    public uint dwFlags;
}

/// <summary>
/// Each PIN buffer travels as a byte array plus a separate int length, which must match the array.
/// attemptsRemaining is written by the callee.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_CHANGE_AUTHENTICATOR_EX(
    [In, Out] ref CARD_DATA cardData,
    [In] uint flags,
    [In] PIN_ID authenticatingPinId,
    [In] byte[] authenticatingPinData,
    [In] int authenticatingPinDataLen,
    [In] PIN_ID targetPinId,
    [In] byte[] targetData,
    [In] int targetDataLen,
    [In] int retryCount,
    out int attemptsRemaining);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_DEAUTHENTICATE_EX(
    [In, Out] ref CARD_DATA cardData,
    [In] uint pinSet,
    [In] uint flags);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_DELETE_CONTEXT(
    [In, Out] ref CARD_DATA cardData);

/// <summary>
/// The challenge comes back as a native pointer with its byte count, so the bytes have to be copied
/// out using challengeDataLen.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_GET_CHALLENGE_EX(
    [In, Out] ref CARD_DATA cardData,
    [In] PIN_ID pinId,
    out IntPtr challengeData,
    out int challengeDataLen,
    [In] uint flags);

/// <summary>
/// data is a buffer the caller allocates with dataLen bytes; dataOutLen reports how many bytes the
/// call filled in.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_GET_PROPERTY(
    [In, Out] ref CARD_DATA cardData,
    [In, MarshalAs(UnmanagedType.LPWStr)] string property,
    [In] IntPtr data,
    [In] int dataLen,
    out int dataOutLen,
    [In] uint flags);

/// <summary>
/// containerIndex is a byte, so it can only address containers 0 to 255.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_SET_CONTAINER_PROPERTY(
    [In, Out] ref CARD_DATA cardData,
    [In] byte containerIndex,
    [In, MarshalAs(UnmanagedType.LPWStr)] string property,
    [In] IntPtr data,
    [In] int dataLen,
    [In] uint flags);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate int PFN_CARD_SET_PROPERTY(
    [In, Out] ref CARD_DATA cardData,
    [In, MarshalAs(UnmanagedType.LPWStr)] string property,
    [In] IntPtr data,
    [In] int dataLen,
    [In] uint flags);

/// <summary>
/// The size is an IntPtr so it matches the native pointer width in both 32-bit and 64-bit
/// processes.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate IntPtr PFN_CSP_ALLOC(
    [In] IntPtr size);

[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate void PFN_CSP_FREE(
    [In] IntPtr address);

/// <summary>
/// The returned pointer is the block's address after resizing and can differ from the address
/// passed in.
/// </summary>
[UnmanagedFunctionPointer(CallingConvention.StdCall)]
internal delegate IntPtr PFN_CSP_REALLOC(
    [In] IntPtr address,
    [In] IntPtr size);
