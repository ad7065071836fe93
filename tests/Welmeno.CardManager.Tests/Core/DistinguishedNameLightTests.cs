using Welmeno.CardManager.Services;
using Xunit;

namespace Welmeno.CardManager.Tests.Core;

/// <summary>
/// The splitting rules of DistinguishedNameLight. Values other than the empty quoted one go through ntdsapi
/// (Windows only), so the parsed names here hold empty quoted values.
/// </summary>
public class DistinguishedNameLightTests
{
    [Fact]
    public void Components_AreSplitOutsideQuotes_AndOrderedOnRequest()
    {
        var dn = new DistinguishedNameLight("OU=\"\", CN=\"\",O=\"\"");

        Assert.Equal(new[] { "OU", "CN", "O" }, dn.Components.Select(c => c.Type));
        Assert.Equal("OU=\"\", CN=\"\", O=\"\"", dn.ToString());
        Assert.Equal("CN=\"\", O=\"\", OU=\"\"", dn.ToString(RelativeDistinguishedNameOrder.Alphabetical));
    }

    [Theory]
    [InlineData("CN=a=b")]
    [InlineData(", CN=a")]
    [InlineData(" =a")]
    [InlineData("CN= ")]
    [InlineData("CN=\"a, O=b")]
    public void MalformedNames_AreRefused(string name)
    {
        Assert.Throws<FormatException>(() => new DistinguishedNameLight(name));
    }
}
