using System.Resources;
using Xunit;

public class SmokeTests
{
    [Fact]
    public void ResourceLoads()
    {
        var rm = new ResourceManager("Priveren.Web.Resources.Strings", typeof(Priveren.Web.Marker).Assembly);
        Assert.Equal("Log In", rm.GetString("btnLogin"));
    }
}
