/*
 * Tests ServiceDVBI's two readers against files served under DataUrl. The first test checks that a
 * registry fills the provider and offering classes, the second that a service list fills the
 * service classes. The third checks that a body of the wrong kind, or a missing file, gives null
 * rather than an exception.
 */
using TV_Universal.DataModel.DVBI;

namespace tvonlineuniv.Tests
{
    public class DvbiTests : AppTest
    {
        /// <summary>GetRegistry reads the providers, their names, lists and every list address.</summary>
        [Fact]
        public async Task RegistryGivesProvidersListsAndAddresses()
        {
            var reg = await ServiceDVBI.Instance.GetRegistry(DataUrl("dvbi/registry.xml"));
            Assert.Equal("Sample registry", reg.ServiceListRegistryEntity.Name.Text);
            Assert.Equal(["North Provider", "South Provider"], reg.ProviderOffering.Select(p => p.Provider.Name.Text));
            // Each offering is flattened to "name>uri1,uri2". The expected value then shows North
            // Radio keeping both of its addresses in order, including one to a missing file, so
            // reading the registry does not fetch the lists it names.
            var lists = reg.ProviderOffering.Select(p => p.ServiceListOffering.Select(o => o.ServiceListName.Single().Text + ">" + string.Join(",", o.ServiceListURI.Select(u => u.URI))));
            Assert.Equal([
                ["North Channels>" + DataUrl("dvbi/north.xml"), "North Radio>" + DataUrl("dvbi/missing.xml") + "," + DataUrl("dvbi/radio.xml")],
                ["North Channels>" + DataUrl("dvbi/south.xml")]], lists);
        }

        /// <summary>GetChannelsFromListDVBI reads each service's name, DASH address and logo.</summary>
        [Fact]
        public async Task ServiceListGivesNamesDashAddressesAndLogo()
        {
            var list = await ServiceDVBI.Instance.GetChannelsFromListDVBI(DataUrl("dvbi/north.xml"));
            Assert.Equal(["North One", "North Two", "North Air"], list.Service.Select(s => s.ServiceName));
            // The third service has no DASHDeliveryParameters, so the ?. gives null for it.
            Assert.Equal([DataUrl("dash/one/manifest.mpd"), DataUrl("dash/two/manifest.mpd"), null],
                list.Service.Select(s => s.ServiceInstance.DASHDeliveryParameters?.UriBasedLocation.URI));
            Assert.Equal(DataUrl("logos/one.png"), list.Service[0].RelatedMaterial.MediaLocator.MediaUri.Text);
            Assert.Null(list.Service[1].RelatedMaterial);
        }

        /// <summary>Both readers give null for a body that is not their document.</summary>
        [Fact]
        public async Task OtherBodiesGiveNull()
        {
            Assert.Null(await ServiceDVBI.Instance.GetRegistry(DataUrl("lists/home.m3u")));
            // A well-formed service list still gives null from the registry reader, and the
            // registry gives null from the list reader at 736, so each reader checks which
            // document it was given.
            Assert.Null(await ServiceDVBI.Instance.GetRegistry(DataUrl("dvbi/north.xml")));
            Assert.Null(await ServiceDVBI.Instance.GetChannelsFromListDVBI(DataUrl("lists/home.m3u")));
            Assert.Null(await ServiceDVBI.Instance.GetChannelsFromListDVBI(DataUrl("dvbi/registry.xml")));
            Assert.Null(await ServiceDVBI.Instance.GetChannelsFromListDVBI(DataUrl("dvbi/missing.xml")));
        }
    }
}
