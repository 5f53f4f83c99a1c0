using System.Linq;
using System.Net.NetworkInformation;
using NetworkSettings.Functions;
using Xunit;

public class NetworkSettingsTests
{
    // MI-05: classification of the adapter description and the name it is renamed to.
    [Theory]
    [InlineData("ASIX AX88179 USB 3.0 to Gigabit Ethernet Adapter", 1, "DigitalHD")]
    [InlineData("Intel(R) I210 Gigabit Network Connection #2", 1, "DigitalHD")]
    [InlineData("Remote NDIS based Internet Sharing Device", 2, "LTE")]
    [InlineData("Intel(R) Ethernet Connection I219-LM", 0, "")]
    public void MI05_AdapterClassificationAndNaming(string description, int usage, string name)
    {
        var detected = new DetectInternUsage().GetInternUsage(description);
        Assert.Equal(usage, detected);
        Assert.Equal(name, new GetInternNetworkName().GetName(detected));
    }

    [Fact]
    public void Find_ListsOnlyEthernetAdaptersWithTheirClassification()
    {
        var find = new FindNetworkInterfaces();
        var raised = 0;
        find.PropertyChanged += (s, e) => raised++;
        find.Find();

        Assert.Equal(1, raised);
        var ethernet = NetworkInterface.GetAllNetworkInterfaces().Where(n => n.NetworkInterfaceType == NetworkInterfaceType.Ethernet).Select(n => n.Name).ToList();
        foreach (var f in find.FoundNetworkInterfaces)
        {
            Assert.Contains(f.Name, ethernet);
            Assert.Equal(new DetectInternUsage().GetInternUsage(f.Description), f.InternUsage);
        }
        Assert.DoesNotContain(find.FoundNetworkInterfaces, f => f.Name == "lo");
    }
}
