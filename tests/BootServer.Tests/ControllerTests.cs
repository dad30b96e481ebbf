using Xunit;

namespace DRAVEVIO.Robotics.BootServer.Tests
{
    public class ControllerTests
    {
        [Fact]
        public void DefaultUserLogsOnAndGetsTheGrants()
        {
            Sandbox.Fresh();
            Common.Controller.Logon(LoginFrm.DefaultUser, LoginFrm.DefaultPassword);
            Assert.True(Common.Controller.CheckUASRights("UAS_FULL_ACCESS"));
            Assert.False(Common.Controller.CheckUASRights("UAS_SYSTEM_ADMINISTRATION"));
        }

        [Fact]
        public void WrongPasswordIsRefused()
        {
            Sandbox.Fresh();
            GeneralException ex = Assert.ThrowsAny<GeneralException>(() => Common.Controller.Logon("Admin", "wrong"));
            Assert.Equal(unchecked((int)Dcl.ReturnCodeRobAPI.SYS_CTRL_E_UAS_REJECT), ex.HResult);
        }
    }
}
