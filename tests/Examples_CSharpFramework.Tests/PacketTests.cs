using System.Globalization;
using Xunit;

namespace Examples_CSharpFramework.Tests;

public class PacketTests
{
    [Fact]
    public void MAX30208_packet_sets_the_temperature_under_the_invariant_culture()
    {
        var culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        try
        {
            var max30208 = new Habiband.UI_MAX30208();
            Assert.True(max30208.PacketTranslate("Device MAX30208:\rTemperature:36.6"));
            Assert.Equal(36.6f, max30208.Value);
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    [Fact]
    public void A_packet_of_another_device_is_not_claimed_by_MAX30208()
    {
        var max30208 = new Habiband.UI_MAX30208() { Value = 20.5f };
        Assert.False(max30208.PacketTranslate("Device LSM6DSOX:\rTemperature:36.6"));
        Assert.Equal(20.5f, max30208.Value);
    }
}
