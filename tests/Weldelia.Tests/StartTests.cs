/*
 * Each test starts the server program on a free loopback port and a phone program pointed at it,
 * waits for the app's title screen, then reads the app's SQLite database in the phone's folder to
 * check the stored configuration. Nested usings dispose the phone before the server, so the app
 * quits while its server still runs.
 */
using Xunit;

namespace Weldelia.Tests
{
    public class StartTests
    {
        [Fact]
        public void AppFindsItsCompanyAndReachesTheLoginPage()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var tela = phone.WaitFor("== Weldelia ==");

                Assert.Contains("entry login", tela);
                using (var db = phone.Database())
                {
                    Assert.Equal("weldelia", db.ExecuteScalar<string>("SELECT S3Key FROM ConfiguracaoModel"));
                    Assert.Equal(3, db.ExecuteScalar<int>("SELECT COUNT(*) FROM CampoAdicionalModel"));
                }
            }
        }

        [Fact]
        public void WithoutTheServerTheAppStartsFromItsCompiledCompanyAndLaterTakesTheServersConfiguration()
        {
            using (var server = new Server())
            {
                // With the server stopped, nothing answers at Url when the phone starts; Url is
                // kept, so the later Start relaunches on the same port.
                server.Stop();
                string folder;
                using (var phone = new Phone(server))
                {
                    // Kept so the second Phone reuses this storage, database included, as the same
                    // phone starting the app again.
                    folder = phone.Folder;
                    Assert.Contains("entry login", phone.WaitFor("== Weldelia =="));
                    Assert.Equal("YOUR_S3_ACCESS_KEY", phone.Query<string>("SELECT S3Key FROM ConfiguracaoModel"));
                }

                server.Start();
                using (var phone = new Phone(server, folder))
                {
                    phone.WaitFor("== Weldelia ==");
                    phone.Do("wait 2");
                    Assert.Equal("weldelia", phone.Query<string>("SELECT S3Key FROM ConfiguracaoModel"));
                }
            }
        }
    }
}
