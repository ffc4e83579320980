/*
 * Runs the app end to end through a Phone attached to a fresh Server in each test, covering people
 * search, profiles, likes, favourites and blocking. Each test logs in a seeded account, taps
 * through screens by their visible text, and waits for expected screen text before acting again,
 * because taps, syncs and page loads finish asynchronously. Results are checked in three places:
 * the screen dump that WaitFor returns, the app's local database through Query, and the server's
 * API through Call with a token from server.LogIn.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace Weldelia.Tests
{
    public class PeopleTests
    {
        /// <summary>
        /// Registers an account through the server API and derives its e-mail from the name, so
        /// "Pessoa 07" gets the local part "pessoa.07" and every generated name gets a distinct
        /// login.
        /// </summary>
        private static void Cadastrar(Server server, string nome)
        {
            server.Call("Usuario/Cadastrar", new { Nome = nome, Email = nome.Replace(" ", ".").ToLowerInvariant() + "@weldelia.example", Senha = "senha123" });
        }

        /// <summary>
        /// Opens people search from the conversations page and returns the first screen dump that
        /// shows a seeded user, so callers can check which users are listed and in what order.
        /// Waiting for the toolbar item before tapping it makes sure the conversations page has
        /// finished loading.
        /// </summary>
        private static string BuscarPessoas(Phone phone)
        {
            phone.Do("tap menu");
            phone.Do("tap Conversas");
            phone.WaitFor("toolbar: Buscar pessoas");
            phone.Do("tap Buscar pessoas");
            return phone.WaitFor("Carla Dias");
        }

        [Fact]
        public void UserSearchesPeoplePageByPagePullsToRefreshAndStartsAConversation()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                // Registers 22 more accounts, "Pessoa 01" through "Pessoa 22", all containing the
                // word the filter below searches for.
                for (var i = 1; i <= 22; i++)
                    Cadastrar(server, $"Pessoa {i:00}");
                BuscarPessoas(phone);

                phone.Do("type TxtPesquisa pessoa");
                // The filter has to reach the last generated name and leave out the seeded account
                // whose name does not match.
                Assert.DoesNotContain("Bruno Lima", phone.WaitFor("Pessoa 22"));

                // This account is created after the results were loaded, so it can only appear
                // through the pull-to-refresh that follows.
                Cadastrar(server, "Pessoa 23");
                phone.Do("pull");
                phone.WaitFor("Pessoa 23");
                // Sends a message to each of the two accounts, returning to the search after each
                // one, so that two new conversations exist.
                foreach (var pessoa in new[] { "Pessoa 23", "Pessoa 22" })
                {
                    phone.Do("tap " + pessoa);
                    phone.WaitFor("== " + pessoa + " ==");
                    phone.Do("type TxtMensagem Olá, " + pessoa);
                    phone.Do("tap BtnEnviar");
                    phone.WaitFor("LblTexto: Olá, " + pessoa);
                    phone.Do("back");
                    phone.WaitFor("== Buscar pessoas ==");
                }
                // Leaving the search lands on the conversations list, which now shows the new
                // chats. Reopening "Pessoa 23" from there must show the message sent earlier.
                phone.Do("back");
                phone.WaitFor("LblTitulo: Pessoa 22");
                phone.Do("tap Pessoa 23");

                Assert.Contains("== Pessoa 23 ==", phone.WaitFor("LblTexto: Olá, Pessoa 23"));
            }
        }

        [Fact]
        public void UserViewsSomeonesProfileWithWhoLikedThem()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                var busca = BuscarPessoas(phone);
                // The two seeded names must come back in this order in the search results.
                Assert.True(busca.IndexOf("Bruno Lima") < busca.IndexOf("Carla Dias"));
                phone.Do("tap Exibir perfil");

                // The profile opened must list its likers: the seeded liker's name and status
                // text.
                var perfil = phone.WaitFor("label LblTitulo: Carla Dias");
                Assert.Contains("label LblNome: Bruno Lima", perfil);
                Assert.Contains("label LblTexto: No escritório", perfil);
            }
        }

        [Fact]
        public void UserLikesAndUnlikesSomeoneAndTheCountFollows()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                BuscarPessoas(phone);
                phone.Do("tap Exibir perfil");
                phone.WaitFor("label LblTitulo: Carla Dias");
                // Reads the Gostei, TotalGostei and Sincronizado columns of the local row with Id
                // 2 as one comma-joined string, so a single comparison checks the like flag, the
                // count and the sync flag together.
                string Bruno() => phone.Query<string>("SELECT Gostei || ',' || TotalGostei || ',' || Sincronizado FROM UsuarioMobileModel WHERE Id = 2");

                phone.Do("tap BtnGostei");
                phone.WaitFor("label LblTitulo: Ana Souza");
                // "1,2,1" means liked, the count raised from the seeded 1 to 2, and the change
                // synced.
                Phone.Until(() => Bruno() == "1,2,1", "the like synchronized");

                phone.Do("tap BtnGostei");
                // Unliking returns the count to 1 and must sync again.
                Phone.Until(() => Bruno() == "0,1,1", "the unlike synchronized");
                // Logged in as the liked account, the server's likers list must hold only the
                // pre-existing liker, which shows the unlike reached the server as well as the
                // phone.
                var gosteis = server.Call("Usuario/ListarGostei", new { ObjectFilter = new { Id = 2 }, RecordsPerPage = 21 }, server.LogIn("bruno@weldelia.example", "bruno123"));
                Assert.Equal(1, (int)gosteis["ListConfig"]["RecordCount"]);
                Assert.Equal("Carla Dias", (string)gosteis["List"][0]["Nome"]);
            }
        }

        [Fact]
        public void WithoutNetworkTheProfileSaysItCannotListWhoLiked()
        {
            using (var server = new Server())
            {
                string folder;
                // The first session only logs in with keepLoggedIn so that the stored session
                // stays in the folder it leaves behind.
                using (var phone = new Phone(server))
                {
                    folder = phone.Folder;
                    phone.LogIn("carla@weldelia.example", "carla123", keepLoggedIn: true);
                }
                // Reopening the same folder with no network starts already logged in, at the tabs.
                // Favourites still load from local data, but opening a profile shows the offline
                // message.
                using (var phone = new Phone(server, folder, network: "none"))
                {
                    phone.WaitFor("tabs:");
                    phone.Do("tap menu");
                    phone.Do("tap Favoritos");
                    phone.WaitFor("Bruno Lima");
                    phone.Do("tap Perfil");

                    phone.WaitFor("Sem conexão com a internet.");
                }
            }
        }

        [Fact]
        public void UserAddsSomeoneToFavouritesFromTheChatAndIsToldWhenTheyAlreadyAre()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                BuscarPessoas(phone);
                phone.Do("tap Bruno Lima");
                phone.WaitFor("== Bruno Lima ==");

                // "answer" picks an entry from the action sheet that the chat's Menu opens.
                phone.Do("tap Menu");
                phone.WaitFor("Adicionar aos favoritos /");
                phone.Do("answer Adicionar aos favoritos");
                // Waits for a live (Apagado = 0) local favourite linking user 1 to user 2 before
                // trying to add it again.
                Phone.Until(() => phone.Query<int>("SELECT COUNT(*) FROM UsuarioFavoritoModel WHERE UsuarioId = 1 AND UsuarioFavoritoId = 2 AND Apagado = 0") == 1, "the favourite stored");
                phone.Do("tap Menu");
                phone.WaitFor("Adicionar aos favoritos /");
                phone.Do("answer Adicionar aos favoritos");

                // The second attempt only raises the "already a favourite" dialog, and the server
                // still holds exactly one favourite, so no duplicate was created.
                Assert.Contains("dialog: Adicionar aos favoritos | Este usuário já está nos seus favoritos.", phone.WaitFor("já está nos seus favoritos"));
                Assert.Equal(1, ((JsonArray)server.Call("Favorito/Listar", new { }, server.LogIn("ana@weldelia.example", "ana123"))["List"]).Count);
            }
        }

        [Fact]
        public void UserListsFavouritesAndOpensAChatWithOne()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("carla@weldelia.example", "carla123");
                phone.Do("tap menu");
                phone.Do("tap Favoritos");
                // The favourites list comes already seeded with one entry, and tapping it opens a
                // chat with that user.
                phone.WaitFor("label LblTitulo: Bruno Lima");
                phone.Do("tap Bruno Lima");

                phone.WaitFor("== Bruno Lima ==");
            }
        }

        [Fact]
        public void UserRemovesAFavourite()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("carla@weldelia.example", "carla123");
                phone.Do("tap menu");
                phone.Do("tap Favoritos");
                phone.WaitFor("label LblTitulo: Bruno Lima");
                phone.Do("tap Apagar");
                phone.WaitFor("Deseja remover este usuário dos seus favoritos?");
                phone.Do("answer Sim");

                // Removal is a soft delete: the screen shows the empty message, while the server
                // still returns the entry with Apagado set to true.
                phone.WaitFor("Nenhum favorito.");
                var favoritos = server.Call("Favorito/Listar", new { }, server.LogIn("carla@weldelia.example", "carla123"))["List"];
                Assert.True((bool)favoritos[0]["Apagado"]);
            }
        }

        [Fact]
        public void UserBlocksSomeoneFromTheChatWhichIsClearedAndTheyLeaveTheSearch()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                // The seeded conversation is on the first page after login, so no search is needed
                // to open it.
                phone.Do("tap Bruno Lima");
                phone.WaitFor("== Bruno Lima ==");
                // Counts the local conversation row with Id 2 and Tipo 1, which exists before the
                // block and must be gone after it.
                int Conversas() => phone.Query<int>("SELECT COUNT(*) FROM ConversaMobileModel WHERE Id = 2 AND Tipo = 1");
                Assert.Equal(1, Conversas());

                phone.Do("tap Menu");
                phone.WaitFor("Bloquear usuário /");
                phone.Do("answer Bloquear usuário");
                phone.WaitFor("Deseja realmente bloquear este usuário?");
                phone.Do("answer Sim");
                Phone.Until(() => Conversas() == 0, "the conversation cleared");

                // The next sync of the conversations leaves him out.
                phone.Do("pull");
                // Gives the refresh time to finish, so the conversations list reflects the server
                // before it is checked.
                phone.Do("wait 2");
                Assert.DoesNotContain("Bruno Lima", phone.WaitFor("LblTitulo: Carla Dias"));
                Assert.DoesNotContain("Bruno Lima", BuscarPessoas(phone));
                // The blocked user must be gone from both the conversations and the search, and
                // the phone must hold one live block record for them.
                Assert.Equal(1, phone.Query<int>("SELECT COUNT(*) FROM UsuarioBloqueioModel WHERE UsuarioBloqueadoId = 2 AND Apagado = 0"));
            }
        }

        [Fact]
        public void UserListsTheBlockedUsers()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                // The block is made through the server API rather than on the phone, so the
                // blocked list on the phone has to come from the server.
                server.Call("Bloqueio/Bloquear", new { Id = 2 }, server.LogIn("ana@weldelia.example", "ana123"));
                phone.Do("tap menu");
                phone.Do("tap Bloqueados");

                Assert.Contains("== Lista de bloqueio ==", phone.WaitFor("label LblTitulo: Bruno Lima"));
            }
        }

        [Fact]
        public void UserUnblocksSomeone()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                // One token serves both the block and the final listing.
                var token = server.LogIn("ana@weldelia.example", "ana123");
                server.Call("Bloqueio/Bloquear", new { Id = 2 }, token);
                phone.Do("tap menu");
                phone.Do("tap Bloqueados");
                phone.WaitFor("label LblTitulo: Bruno Lima");
                phone.Do("tap Remover");
                phone.WaitFor("Deseja desbloquear este usuário?");
                phone.Do("answer Sim");

                phone.WaitFor("Nenhum usuário bloqueado.");
                // Unblocking is a soft delete: the server still lists the block, now with Apagado
                // true.
                Assert.True((bool)server.Call("Bloqueio/Listar", new { }, token)["List"][0]["Apagado"]);
            }
        }
    }
}
