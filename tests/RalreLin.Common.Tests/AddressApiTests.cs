using System.Linq;
using Autofac;
using RalreLin.Common.Services;
using Xunit;

namespace RalreLin.Common.Tests
{
    /// <summary>
    /// The address book's API client, as the container joins it, against the address API
    /// stand-in started on a free loopback port.
    /// </summary>
    public class AddressApiTests
    {
        [Theory]
        [InlineData("KRAKÓW", null, null, "Urząd Miasta Krakowa|Sąd Rejonowy dla Krakowa-Śródmieścia|Anna Nowak")]
        [InlineData("urząd", "address.town", "kraków", "Urząd Miasta Krakowa")]
        [InlineData(null, "lastName", "kowalsky", "")]
        public void SearchFindsTheEntriesMatchingEveryConditionOfTheFilter(string text, string field, string contains, string names)
        {
            using (var server = new AddressApiServer.AddressApiServer(LexStandIn.FreePort()))
            using (var container = CommonContainer.Build())
            {
                server.Start();
                var service = container.Resolve<IAddressApiService>();
                var filter = new RalreLin.Services.Contracts.EntryFilter { Text = text };
                if (field != null)
                {
                    filter.Fields = new System.Collections.Generic.List<RalreLin.Services.Contracts.EntryFieldFilter>
                    {
                        new RalreLin.Services.Contracts.EntryFieldFilter { Field = field, Contains = contains }
                    };
                }

                var entries = service.Search(service.GetStatus(server.Url), filter);

                Assert.Equal(names, string.Join("|", entries.Select(e => e.Name)));
            }
        }

        [Fact]
        public void StatusOfAnAddressWhereNothingListensIsAConnectionError()
        {
            using (var container = CommonContainer.Build())
            {
                var service = container.Resolve<IAddressApiService>();

                var error = Assert.Throws<ApiException>(() => service.GetStatus($"http://127.0.0.1:{LexStandIn.FreePort()}/"));

                Assert.Equal(ApiErrorCode.ConnectionException, error.ErrorCode);
            }
        }
    }
}
