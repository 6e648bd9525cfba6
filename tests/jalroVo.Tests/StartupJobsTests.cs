using _jalroVo;
using JalroVoDevice;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace jalroVo.Tests
{
    // Jobs 1-5: start-up, sign-in, registration, forgotten password, Home and logout.
    [Collection("app")]
    public class StartupJobsTests
    {
        [Fact]
        public void LoginReachesHomeWithTheUsersName()
        {
            AppHost.StartSignedIn();

            Assert.IsType<_jalroVo.Pagina.Home>(HeadlessPlatform.TopPage);
            Assert.Contains("LblNomeUtente (Label): \"Mario Rossi\"", Phone.Show());
        }
    }
}
