/*
 * Checks card-library rules that need no reader or card: how the card family and type are detected
 * from names, the family filter, handing the log factory over, certificate compression, the PIN
 * structures sent to a PC/SC reader, mapping status words to results, and rewriting private key
 * blobs. Private members are reached through Call. Objects whose constructors can't run here are
 * made by Uninitialized. Tests that change AssemblyConfig's static settings put the default back
 * in a finally block, so later tests start from the same state.
 */
using System.IO.Compression;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using Welmeno.CardManager.Card;
using Welmeno.CardManager.Card.Info;
using Welmeno.CardManager.Card.Logging;
using Welmeno.CardManager.Card.SA;
using Welmeno.CardManager.Card.Setting;
using Welmeno.CardManager.Card.Util;
using Welmeno.CardManager.Card.Win32.KSP;
using Welmeno.CardManager.Card.Win32.MD;
using Welmeno.CardManager.Card.Win32.PCSC;
using Xunit;

namespace Welmeno.CardManager.Tests.Card;

/// <summary>
/// The rules of the card library that run without a reader, a card or the Windows DLLs. Several
/// of them sit in private members of classes whose constructors open the card, so they are
/// reached by reflection on the real code.
/// </summary>
[Collection("Static state")] // sets AssemblyConfig, as the composition-root tests do
public class CardLibraryTests
{
    /// <summary>
    /// Searches instance and static non-public methods by name. A null target calls a static
    /// method. DoNotWrapExceptions lets an exception thrown inside come out as itself rather than
    /// as TargetInvocationException, and the Throws assertions below rely on that. GetMethod throws
    /// AmbiguousMatchException if the name is overloaded.
    /// </summary>
    private static object? Call(Type type, object? target, string name, params object?[] args) =>
        type.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static)!
            .Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);

    private static T Uninitialized<T>()
    {
        // No constructor runs, so every field keeps its default value.
        var instance = (T)RuntimeHelpers.GetUninitializedObject(typeof(T));
        // Keeps a finalizer from later running over an object whose constructor never ran.
        GC.SuppressFinalize(instance!);
        return instance;
    }

    /// <summary>
    /// The rows require the following. Card-name matching ignores case. "v2.1" maps to EopV3_ZP008,
    /// and an unknown eOP version keeps the Eop family with an Unknown type. For "Identity Device",
    /// the module must be msclmd.dll in any case, and the reader name then picks the virtual card
    /// or Windows Hello; any other reader or module gives Unknown. A null card name gives Unknown.
    /// </summary>
    [Theory]
    [InlineData("eOP CZE v2.1", "cmeop.dll", "Reader", CardFamily.Eop, CardType.EopV3_ZP008)]
    [InlineData("eop cze v1.0", "cmeop.dll", "Reader", CardFamily.Eop, CardType.EopV1)]
    [InlineData("eOP CZE v2.0 test", "cmeop.dll", "Reader", CardFamily.Eop, CardType.Unknown)]
    [InlineData("ProID+Q Seal Client 1", "cmproid.dll", "Reader", CardFamily.ProIdPlus, CardType.ProIdPlusQSeal)]
    [InlineData("ProID+ Admin", "cmproid.dll", "Reader", CardFamily.ProIdPlus, CardType.ProIdPlus)]
    [InlineData("KB QSCD v1 Client", "cmproid.dll", "Reader", CardFamily.ProIdPlus, CardType.KbQscdV1)]
    [InlineData("Identity Device", "MSCLMD.DLL", "Microsoft Virtual Smart Card 0", CardFamily.MsVirtualCard, CardType.MsVirtualCard)]
    [InlineData("Identity Device", "msclmd.dll", "Windows Hello for Business 1", CardFamily.MsWindowsHello, CardType.MsWindowsHello)]
    [InlineData("Identity Device", "msclmd.dll", "Generic USB Reader", CardFamily.Unknown, CardType.Unknown)]
    [InlineData("Identity Device", "other.dll", "Microsoft Virtual Smart Card 0", CardFamily.Unknown, CardType.Unknown)]
    [InlineData(null, "msclmd.dll", null, CardFamily.Unknown, CardType.Unknown)]
    public void DetectCard_TakesFamilyAndTypeFromCardNameThenFromMsclmdReader(string? cardName, string moduleName, string? readerName, CardFamily family, CardType type)
    {
        // The null-forgiving operators let the last row pass null for both names, so both lookups
        // must accept null.
        Assert.Equal(family, DetectCard.GetFamily(cardName!, moduleName, readerName!));
        Assert.Equal(type, DetectCard.GetType(cardName!, moduleName, readerName!));
    }

    /// <summary>
    /// A filter of Unknown lets every family through. Otherwise the card's family must be one of
    /// the filter's flags, so a combined filter admits each family in it.
    /// </summary>
    [Theory]
    [InlineData(CardFamily.Unknown, CardFamily.MsWindowsHello, true)]
    [InlineData(CardFamily.Eop, CardFamily.Eop, true)]
    [InlineData(CardFamily.Eop | CardFamily.ProIdPlus, CardFamily.ProIdPlus, true)]
    [InlineData(CardFamily.ProIdPlus, CardFamily.Eop, false)]
    [InlineData(CardFamily.PIV, CardFamily.Eop, false)]
    public void ReaderService_SupportsOnlyTheConfiguredFamilies(CardFamily filter, CardFamily cardFamily, bool supported)
    {
        // The filter is static library state, which is why finally puts Unknown back for the other
        // tests.
        new AssemblyConfig().SetCardFamilyFiltr(filter);
        try
        {
            var readerInfo = new ReaderInfo { CardFamily = cardFamily };
            // IsCardSupported is private, but ReaderService can be built normally here.
            Assert.Equal(supported, Call(typeof(ReaderService), new ReaderService(), "IsCardSupported", readerInfo));
        }
        finally
        {
            new AssemblyConfig().SetCardFamilyFiltr(CardFamily.Unknown);
        }
    }

    /// <summary>
    /// Records each logger name that is asked for and returns the silent logger. The lock keeps
    /// concurrent Create calls from corrupting the list.
    /// </summary>
    private sealed class RecordingFactory : ILogFactory
    {
        public readonly List<string> Names = new();
        public ILog Create<T>() => Create(typeof(T));
        public ILog Create(Type type) => Create(type.FullName!);
        public ILog Create(string name) { lock (Names) Names.Add(name); return NullLogger.Instance; }
    }

    [Fact]
    public void UseLogging_HandsTheFactoryToLogManager_AndNullRestoresSilence()
    {
        var factory = new RecordingFactory();
        new AssemblyConfig().UseLogging(factory);
        try
        {
            LogManager.GetLogger("card-test-1");
            Assert.Contains("card-test-1", factory.Names);
        }
        finally
        {
            new AssemblyConfig().UseLogging(null!);
        }
        // After UseLogging(null), LogManager must return NullLogger without calling the old
        // factory. If the factory were still in use, card-test-2 would appear in Names.
        Assert.Same(NullLogger.Instance, LogManager.GetLogger("card-test-2"));
        Assert.DoesNotContain("card-test-2", factory.Names);
    }

    [Fact]
    public void Minidriver_CertificateCompression_RoundTripsInTheCardFormat()
    {
        var md = Uninitialized<Minidriver>();
        // 700 bytes cycling through 0 to 6 compress well, so the stored form must come out
        // shorter. 700 also needs both length bytes: 700 = 0x02BC, stored as BC 02.
        var certificate = Enumerable.Range(0, 700).Select(i => (byte)(i % 7)).ToArray();

        var stored = (byte[])Call(typeof(Minidriver), md, "CompressCertificate", certificate)!;

        // Header 01 00, the length little-endian, then a zlib stream (RFC 1950).
        Assert.Equal(new byte[] { 0x01, 0x00, 700 % 256, 700 / 256, 0x78 }, stored.Take(5).ToArray());
        Assert.True(stored.Length < certificate.Length);
        // The zlib stream starts at offset 4, after the two header bytes and the two length bytes.
        // ZLibStream decodes it directly, which proves the payload is plain zlib.
        using (var zlib = new ZLibStream(new MemoryStream(stored, 4, stored.Length - 4), CompressionMode.Decompress))
        using (var plain = new MemoryStream())
        {
            zlib.CopyTo(plain);
            Assert.Equal(certificate, plain.ToArray());
        }
        // UncompressCertificate checks the header and length and must return the original bytes.
        Assert.Equal(certificate, (byte[])Call(typeof(Minidriver), md, "UncompressCertificate", stored)!);
    }

    [Fact]
    public void Minidriver_UncompressCertificate_RejectsABadHeaderOrLength()
    {
        // Both corruptions must raise MinidriverException carrying this HResult.
        const int SCARD_E_INVALID_VALUE = unchecked((int)0x80100011);
        var md = Uninitialized<Minidriver>();
        var stored = (byte[])Call(typeof(Minidriver), md, "CompressCertificate", new byte[] { 1, 2, 3, 4, 5 })!;

        // Byte 0 is the first header byte, normally 01.
        var badHeader = (byte[])stored.Clone();
        badHeader[0] = 2;
        // Byte 2 is the low length byte. It changes from 5 to 6, so the declared length no longer
        // matches the data.
        var badLength = (byte[])stored.Clone();
        badLength[2] = 6;

        Assert.Equal(SCARD_E_INVALID_VALUE, Assert.Throws<MinidriverException>(() => Call(typeof(Minidriver), md, "UncompressCertificate", badHeader)).HResult);
        Assert.Equal(SCARD_E_INVALID_VALUE, Assert.Throws<MinidriverException>(() => Call(typeof(Minidriver), md, "UncompressCertificate", badLength)).HResult);
    }

    [Fact]
    public void Pcsc10Util_ModifyPinStructure_HasThePartTenLayoutAndDefaultTimeout()
    {
        var speData = new Pcsc10SpeData
        {
            FormatString = 0x82, PINBlockString = 0x0A, PINLengthFormat = 0x10, InsertionOffsetOld = 0, InsertionOffsetNew = 10,
            PINMinExtraDigit = 4, PINMaxExtraDigit = 10, ConfirmPIN = 3, EntryValidationCondition = 2, NumberMessage = 3,
            LangId = 0x0405, MsgIndex1 = 0, MsgIndex2 = 1, MsgIndex3 = 2, Apdu = new byte[] { 0x00, 0x24, 0x00, 0x01, 0x00 },
        };

        // Traced layout: timeout 30, then 0; format 0x82, PIN block 0x0A, length format 0x10;
        // offsets 0 and 10; max digits 10, then min 4; confirm 3; validation 2; message count 3;
        // LangId 0x0405 little-endian as 05 04; indices 0 1 2; three zero bytes; the APDU length 5
        // as four little-endian bytes; then the APDU.
        var modify = (byte[])Call(typeof(Pcsc10Util), new Pcsc10Util(), "GetModifyPinData", speData)!;

        Assert.Equal(new byte[]
        {
            30, 0, 0x82, 0x0A, 0x10, 0, 10, 10, 4, 3, 2, 3, 0x05, 0x04, 0, 1, 2, 0, 0, 0, 5, 0, 0, 0,
            0x00, 0x24, 0x00, 0x01, 0x00,
        }, modify);
        // TimeOut was never set, and it reads back as 30, so GetModifyPinData stores its default
        // into speData.
        Assert.Equal(30, speData.TimeOut);

        // The verify structure leaves out the offsets, ConfirmPIN and the last two message indices.
        speData.TimeOut = 15;
        // An explicit TimeOut of 15 is written as given.
        var verify = (byte[])Call(typeof(Pcsc10Util), new Pcsc10Util(), "GetVerifyPinData", speData)!;
        Assert.Equal(new byte[] { 15, 0, 0x82, 0x0A, 0x10, 10, 4, 2, 3, 0x05, 0x04, 0, 0, 0, 0, 5, 0, 0, 0 }, verify.Take(19).ToArray());
        // The structure is 19 header bytes plus the 5-byte APDU. Its length field, 5 0 0 0, must
        // equal the APDU's size.
        Assert.Equal(19 + 5, verify.Length);
    }

    [Theory]
    [InlineData(0x9000, CardAuthStatus.OK, 0)]
    [InlineData(0x63C2, CardAuthStatus.WrongEntry, 2)]
    [InlineData(0x63C0, CardAuthStatus.Blocked, 0)]
    [InlineData(0x6983, CardAuthStatus.Blocked, 0)]
    [InlineData(0x6402, CardAuthStatus.WrongEntry, 3)]
    [InlineData(0x6403, CardAuthStatus.WrongEntry, 3)]
    [InlineData(0x6401, CardAuthStatus.CancelByUser, 0)]
    [InlineData(0x6480, CardAuthStatus.CancelByUser, 0)]
    [InlineData(0x6400, CardAuthStatus.CancelByTimeout, 0)]
    public void SystemApplet_MapsStatusWordToCardAuthStatus(int statusWord, CardAuthStatus status, int attemptsRemaining)
    {
        // The third argument is an out parameter. Invoke writes it back into args, so args[2]
        // holds the attempts left after the call.
        var args = new object?[] { (ushort)statusWord, 3, null };

        // A status word of 63Cx leaves x attempts, and x = 0 means Blocked. For 6402 and 6403, the
        // 3 passed second comes back as the attempts left.
        Assert.Equal(status, Call(typeof(EopSystemApplet), null, "GetCardAuthStatus", args));
        Assert.Equal(attemptsRemaining, args[2]);
    }

    [Fact]
    public void SystemApplet_RaisesOnParameterErrorAndUnknownStatusWord()
    {
        // 0x6B80 must surface as WinscardException and 0x6A82 as ApduException. Because Call
        // doesn't wrap exceptions, these are the types the method itself throws.
        Assert.Throws<WinscardException>(() => Call(typeof(EopSystemApplet), null, "GetCardAuthStatus", (ushort)0x6B80, 3, null));
        Assert.Throws<ApduException>(() => Call(typeof(EopSystemApplet), null, "GetCardAuthStatus", (ushort)0x6A82, 3, null));
    }

    /// <summary>
    /// Builds the blob without its constructor and sets the four properties by reflection, which
    /// works whether or not their setters are public. It then runs the private TransformKeyBlob
    /// that the tests check.
    /// </summary>
    private static PrivateKeyBlob Blob(string type, byte[] data, KeyUsageFlags usage, uint length)
    {
        var blob = Uninitialized<PrivateKeyBlob>();
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.PrivateKeyBlobType))!.SetValue(blob, type);
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.PrivateKeyBlobData))!.SetValue(blob, data);
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.KeyUsage))!.SetValue(blob, (uint)usage);
        typeof(PrivateKeyBlob).GetProperty(nameof(PrivateKeyBlob.KeyLength))!.SetValue(blob, length);
        Call(typeof(PrivateKeyBlob), blob, "TransformKeyBlob");
        return blob;
    }

    [Theory]
    [InlineData(KeyUsageFlags.KEY_USAGE_SIGNING, 0x2400u, 2u)]
    [InlineData(KeyUsageFlags.KEY_USAGE_ALL, 0xA400u, 1u)]
    public void PrivateKeyBlob_RewritesTheRsaBlobForTheKeyUsage(KeyUsageFlags usage, uint algId, uint keySpec)
    {
        // Bytes 07 02 sit at the start, algorithm id 0xA400 at offset 4, a 32-bit marker at offset
        // 8, and a sentinel 0x5A in the last byte. The rewrite must leave the sentinel untouched.
        var data = new byte[32];
        data[0] = 0x07; data[1] = 0x02;
        BitConverter.GetBytes(0xA400u).CopyTo(data, 4);
        BitConverter.GetBytes(0x32415352u).CopyTo(data, 8);
        data[31] = 0x5A;

        var blob = Blob("CAPIPRIVATEBLOB", data, usage, 2048);

        // Signing-only usage must rewrite the id at offset 4 to 0x2400, with legacy key spec 2.
        // All usages keep 0xA400, with key spec 1.
        Assert.Equal(algId, BitConverter.ToUInt32(blob.PrivateKeyBlobData, 4));
        Assert.Equal(keySpec, blob.LegacyKeySpec);
        Assert.Equal(0x5A, blob.PrivateKeyBlobData[31]);
    }

    [Theory]
    [InlineData(KeyUsageFlags.KEY_USAGE_SIGNING, (byte)'S', "ECDSA_P256")]
    [InlineData(KeyUsageFlags.KEY_USAGE_ALL, (byte)'K', "ECDH_P256")]
    public void PrivateKeyBlob_RelabelsTheEccBlobForTheKeyUsage(KeyUsageFlags usage, byte magic, string algorithm)
    {
        // The third magic byte becomes S for signing and K otherwise, and the algorithm name
        // follows the same choice. LegacyKeySpec stays 0 for ECC.
        var blob = Blob("ECCPRIVATEBLOB", "ECK2xxxxxxxx"u8.ToArray(), usage, 256);

        Assert.Equal(magic, blob.PrivateKeyBlobData[2]);
        Assert.Equal(algorithm, blob.Algorithm);
        Assert.Equal(0u, blob.LegacyKeySpec);
    }

    [Fact]
    public void PrivateKeyBlob_RejectsAnUnexpectedHeader()
    {
        // The header matches the RSA case but lacks the marker at offset 8, so TransformKeyBlob
        // must refuse it.
        var data = new byte[32];
        data[0] = 0x07; data[1] = 0x02;
        BitConverter.GetBytes(0xA400u).CopyTo(data, 4);

        Assert.Throws<CryptographicException>(() => Blob("CAPIPRIVATEBLOB", data, KeyUsageFlags.KEY_USAGE_ALL, 2048));
    }
}
