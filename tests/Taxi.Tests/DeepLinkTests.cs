using Taxi.Model;
using Taxi.Networking;
using Xunit;

namespace Taxi.Tests
{
    public class DeepLinkTests
    {
        [Fact]
        public void PromocodeLinkLeavesThePromocode()
        {
            var session = TaxiSession.Instance;

            session.ProcessDeepLink("norvodex://promocode?value=ABC");

            var link = Assert.IsType<PromocodeDeepLink>(session.DeepLink);
            Assert.Equal("ABC", link.Promocode);
        }
    }
}
