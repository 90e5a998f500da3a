using Xunit;

namespace Game.Tests
{
    public class SmokeTests
    {
        [Fact]
        public void StartShowsMainMenu()
        {
            using (var game = new Game())
            {
                var look = game.Look();
                Assert.Contains("Button Play", look);
            }
            using (var game = new Game())
            {
                Assert.Contains("Button Play", game.Look());
            }
        }
    }
}
