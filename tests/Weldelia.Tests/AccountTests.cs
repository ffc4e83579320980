using Xunit;

namespace Weldelia.Tests
{
    public class AccountTests
    {
        [Fact]
        public void UserLogsInAndReachesTheHomeWithTheCompanysMenu()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap menu");

                var menu = phone.WaitFor("label _nome: Ana Souza");
                Assert.Contains("row: Conversas", menu);
                Assert.Contains("row: Sair", menu);
            }
        }
    }
}
