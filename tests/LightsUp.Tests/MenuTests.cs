using Microsoft.Phone.Controls;
using Xunit;

namespace LightsUp.Tests
{
    public class MenuTests : PhoneTest
    {
        public MenuTests(ScreenFixture screen) : base(screen) { }

        [Fact]
        public void TheManifestStartPageIsTheMenu()
        {
            Assert.IsType<MainPage>(CurrentPage);
            Assert.Contains("playButton", Phone.Run("show"));
        }
    }
}
