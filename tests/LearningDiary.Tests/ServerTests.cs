/*
 * Calls NetHttp directly on the main thread, starting with no stored account. A wrong password
 * must return false and store no settings. The right password must store the same access token in
 * settings, and /login must then answer with the account's data.
 */
using System.Threading.Tasks;
using Xunit;

namespace LearningDiary.Tests
{
    /// <summary>
    /// NetHttp against the server stand-in, as the app calls it.
    /// </summary>
    public class ServerTests
    {
        [Fact]
        public async Task OnlyTheRightPasswordStoresATokenThatLoginAccepts()
        {
            using (var app = AppHarness.Start())
            {
                await app.RunOnMain(async () =>
                {
                    Assert.False(await NetHttp.Instance.GetToken(Flows.User, "wrong"));
                    Assert.Null(DatabaseManager.GetSettings());

                    Assert.True(await NetHttp.Instance.GetToken(Flows.User, Flows.Password));
                    Assert.Equal(NetHttp.Instance.AccessToken, DatabaseManager.GetSettings().AccessToken);

                    var login = await NetHttp.Instance.CallGet("/login");
                    // Spaces are removed so the match holds whatever spacing the JSON uses.
                    Assert.Contains("\"UserFirstName\":\"Jane\"", ((string)login["data"]).Replace(" ", ""));
                });
            }
        }
    }
}
