using Xunit;

namespace PRIVELOR.Tests
{
    public partial class ObjectFactoryTests
    {
        [Fact]
        public void On_IdlingBuildsEachMessageUntilOff()
        {
            ReceiveWhileOn(new MeldaRixApp(), new MeldaRixApp_On_Off_Toggled_Command());
        }
    }
}
