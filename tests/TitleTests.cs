using Sound;
using Xunit;

namespace Tests
{
    public class TitleTests
    {
        [Fact]
        public void BootingTheTitleScenePlaysTheTitleBgm()
        {
            Game.Boot("Title");
            Assert.Equal("BuiltIn/BGM_01", SoundDevice.Playing["BGM"]);
            Assert.True(Assets.CRISoundPlayer.Instance.isInit);
        }
    }
}
