using System;
using System.Threading.Tasks;
using _jalroVo;
using Xunit;

namespace jalroVo.Tests
{
    // Sign-in and the reference-data sync, as the Login page calls them.
    [Collection("app")]
    public class AppTests
    {
        [Fact]
        public async Task LoginThenSyncFillsTheTablesAndTheUser()
        {
            Common.CheckDatabase(); // as the App's start does
            await App.Login("demo@vineyard.local", "demo123");
            await App.SyncAnagrafiche(60);

            Assert.Equal("Mario", App.User.Nome);
            Assert.NotNull(App.User.AccessToken);
            using (var conn = App.DBConnect())
            {
                // Exactly one User row must be stored, and it must hold the same token as the
                // in-memory App.User.
                var stored = Assert.Single(conn.Table<User>().ToList());
                Assert.Equal(App.User.AccessToken, stored.AccessToken);
                Assert.NotEmpty(conn.Table<Vigneto>().ToList());
                Assert.Contains(conn.Table<Organo>().ToList(), x => x.Id == 2);
                Assert.NotEmpty(conn.Table<TipoRilievo>().ToList());
            }
        }

        [Fact]
        public async Task WrongPasswordRaisesTheLoginPageMessage()
        {
            var e = await Assert.ThrowsAsync<UnauthorizedAccessException>(() => App.Login("demo@vineyard.local", "sbagliata"));
            Assert.Equal(_jalroVo.Properties.Testo.utente_password_errati, e.Message);
        }

        [Fact]
        public async Task SyncOfflineRaisesConnectionException()
        {
            // Online is static device state seen by every test in the collection, so the finally
            // puts it back; otherwise later tests would run offline.
            Xamarin.Essentials.DeviceState.Online = false;
            try
            {
                await Assert.ThrowsAsync<ConnectionException>(() => App.SyncAnagrafiche(20));
            }
            finally
            {
                Xamarin.Essentials.DeviceState.Online = true;
            }
        }
    }
}
