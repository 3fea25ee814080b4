using Jalvevan.Store.DataModel;
using System.Linq;
using Xunit;

namespace Jalvevan.Tests
{
    public class SmokeTests : AppTest
    {
        [Fact]
        public void GaugeClickRunsATest()
        {
            Start(Servers.ConfigUrl);
            Assert.NotNull(GlobalTestConfiguration.Instance.GetServers());
            Do("click Go");
            Assert.True(RunUntil(() => GlobalTestConfiguration.Instance.GetResultPersistenceManager().LoadResults(1).Any(), 20));
            Assert.Contains(Hits, h => h.Contains("Test Begin"));
        }
    }
}
