/*
 * Checks that NtdsCaSecurityExtension encodes a SID string into extension bytes that decode back
 * to the same SID under OID 1.3.6.1.4.1.311.25.2. It also checks that malformed extension bytes
 * are refused.
 */
using System.Security.Cryptography;
using Welmeno.NtdsCaSecurityExt;
using Xunit;

namespace Welmeno.CardManager.Tests.Ntds;

public class NtdsCaSecurityExtensionTests
{
    [Fact]
    public void ObjectSid_RoundTripsThroughTheEncodedExtension()
    {
        const string sid = "S-1-5-21-3623811015-3361044348-30300820-1013";
        var built = new NtdsCaSecurityExtension(sid, false);

        var decoded = new NtdsCaSecurityExtension(built.RawData, false);

        Assert.Equal(sid, decoded.ObjectSid);
        Assert.Equal("1.3.6.1.4.1.311.25.2", decoded.Oid!.Value);
    }

    [Fact]
    public void MalformedExtensionData_IsRefused()
    {
        Assert.ThrowsAny<CryptographicException>(() => new NtdsCaSecurityExtension(new byte[] { 0x30, 0x05, 0xA0, 0x01 }, false));
    }
}
