using Xunit;

namespace CalvoTia.Tests;

public class WatchAccountsTests
{
    [Fact]
    public void MuMapNames_NamesAKnownMapAndNotAnUnknownOne()
    {
        Assert.Equal("Lorencia", MuMapNames.Get(0));
        // 9999 is neither listed nor inside an event range, so the row shows watch.mapNumber.
        Assert.Null(MuMapNames.Get(9999));
    }
}
