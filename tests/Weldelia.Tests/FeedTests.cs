/*
 * End-to-end tests of the publications feed, its posts, likes and comments, the about page and
 * push notifications. They run one or two phones against a fresh server. AbrirFeed and
 * AbrirDestaque bring a phone to the feed and then into its first post, and most tests start from
 * there. Some tests dispose a phone and reopen a new one over the same folder, with a kept login,
 * to check offline behavior and a closed app.
 */
using System.IO;
using System.Linq;
using System.Net.Http;
using Newtonsoft.Json;
using Xunit;

namespace Weldelia.Tests
{
    /// <summary>The publications feed (seed.publicacao.json), the about page and notifications.</summary>
    public class FeedTests
    {
        /// <summary>
        /// The featured post's text. It shows first in the feed, so its arrival means the feed has
        /// loaded.
        /// </summary>
        private const string Destaque = "Bem-vindos ao novo canal de notícias da Weldelia!";

        /// <summary>Logs in and opens the feed; the screen once the featured post (an image) shows first.</summary>
        private static string AbrirFeed(Phone phone, string email, string password, bool keepLoggedIn = false)
        {
            phone.LogIn(email, password, keepLoggedIn);
            phone.Do("tap Publicações");
            return phone.WaitFor(Destaque);
        }

        /// <summary>Opens the first post of the feed, the featured one; the screen once its page shows its last comments.</summary>
        private static string AbrirDestaque(Phone phone)
        {
            // The first PnlImage on the feed belongs to the featured post, so this opens it.
            phone.Do("tap PnlImage");
            return phone.WaitFor("label LblTexto: Já baixei o aplicativo.");
        }

        [Fact]
        public void UserReadsTheFeedPageByPageAndPullsToRefreshIt()
        {
            using (var server = new Server())
            using (var ana = new Phone(server))
            {
                AbrirFeed(ana, "ana@weldelia.example", "ana123");
                // The oldest post comes with the second page, once the end of the first is seen.
                ana.WaitFor("Primeira publicação do mural: bem-vindos ao aplicativo!");
                // The featured post starts with 12 comments.
                Assert.Contains("button BtnComentario: 12", ana.Screen());

                // Bruno's phone is disposed before Ana pulls, so his comment is already on the
                // server when she refreshes.
                using (var bruno = new Phone(server))
                {
                    AbrirFeed(bruno, "bruno@weldelia.example", "bruno123");
                    AbrirDestaque(bruno);
                    bruno.Do("type TxtComentario Que notícia boa!");
                    bruno.Do("tap BtnComentar");
                    bruno.WaitFor("label LblTexto: Que notícia boa!");
                }

                ana.Do("pull");
                // The pull brings in Bruno's comment: 12 + 1 = 13.
                ana.WaitFor("button BtnComentario: 13");
            }
        }

        [Fact]
        public void UserOpensAPublicationAndItsPicture()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var foto = new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 };
                // The picture is put into the object store under the key the featured post uses,
                // before the app asks for it.
                using (var http = new HttpClient())
                    http.PutAsync(server.Url + "yatapp/large/boas-vindas.jpg", new ByteArrayContent(foto)).Result.EnsureSuccessStatusCode();
                AbrirFeed(phone, "ana@weldelia.example", "ana123");
                var tela = AbrirDestaque(phone);
                Assert.Contains("toolbar: MenuGostar | MenuNaoGostar", tela);

                phone.Do("tap PnlImage");
                phone.WaitFor("== ExibirFotoActivity ==");
                // The download is found by searching the phone's whole folder for the file name
                // and comparing its bytes.
                Phone.Until(() => Directory.GetFiles(phone.Folder, "boas-vindas.jpg", SearchOption.AllDirectories).Any(f => File.ReadAllBytes(f).SequenceEqual(foto)), "the picture downloaded");
            }
        }

        [Fact]
        public void UserLikesAPublicationAndOthersSeeTheNewTotal()
        {
            using (var server = new Server())
            using (var bruno = new Phone(server))
            using (var ana = new Phone(server))
            {
                Assert.Contains("label LblLike: 2", AbrirFeed(bruno, "bruno@weldelia.example", "bruno123"));
                // Back in the app, Bruno's app connects to the hub.
                bruno.Do("pause");
                bruno.Do("resume");

                AbrirFeed(ana, "ana@weldelia.example", "ana123");
                AbrirDestaque(ana);
                ana.Do("tap MenuGostar");
                // The total goes from 2 to 3 with Ana's like, and Bruno's feed shows it live.
                ana.WaitFor("button BtnTotalGostei: 3 pessoas gostaram");

                bruno.WaitFor("label LblLike: 3");
            }
        }

        [Fact]
        public void UserCommentsOnAPublicationAndDeletesTheComment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            using (var bruno = new Phone(server))
            {
                AbrirFeed(phone, "ana@weldelia.example", "ana123");
                AbrirDestaque(phone);
                phone.Do("type TxtComentario Parabéns pela iniciativa");
                phone.Do("tap BtnComentar");
                // The new comment shows with its author's name.
                Assert.Contains("label LblTitulo: Ana Souza", phone.WaitFor("label LblTexto: Parabéns pela iniciativa"));
                // Bruno had opened the post with the comment.
                AbrirFeed(bruno, "bruno@weldelia.example", "bruno123");
                bruno.Do("tap PnlImage");
                bruno.WaitFor("label LblTexto: Parabéns pela iniciativa");
                // Bruno's phone is left holding the comment in its cache, so the later reopen
                // checks that the removal reaches another phone.
                bruno.Do("back");

                phone.Do("tap Apagar");
                phone.WaitFor("dialog: Excluir comentário");
                phone.Do("answer Sim");

                // The feed counts the comment out once the server removed it.
                phone.Do("back");
                // The feed's count drops back from 13 to 12.
                phone.WaitFor("button BtnComentario: 12");
                using (var db = phone.Database())
                    Assert.Equal(0, db.ExecuteScalar<int>("SELECT COUNT(*) FROM PublicacaoComentarioModel WHERE Texto = ?", "Parabéns pela iniciativa"));
                bruno.Do("tap PnlImage");
                bruno.WaitFor("label LblTexto: Já baixei o aplicativo.");
                // The old copy may show first, so the test waits until it disappears.
                Phone.Until(() => !bruno.Screen().Contains("Parabéns pela iniciativa"), "the comment gone from Bruno's phone");
            }
        }

        [Fact]
        public void UserSeesWhoLikedAPublicationAndAllItsComments()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirFeed(phone, "ana@weldelia.example", "ana123");
                var publicacao = AbrirDestaque(phone);
                // The post page shows only its latest comments, and this one is older.
                Assert.DoesNotContain("Que ótima notícia!", publicacao);

                phone.Do("tap 2 pessoas gostaram");
                var gostaram = phone.WaitFor("label LblTitulo: Carla Dias");
                Assert.Contains("label LblTitulo: Bruno Lima", gostaram);
                Assert.Contains("label LblTexto: Gostou", gostaram);

                phone.Do("tap BtnVoltar");
                phone.Do("tap BtnTodosComentarios");
                phone.WaitFor("label LblTexto: Que ótima notícia!");
            }
        }

        [Fact]
        public void OfflineAPublicationAndItsLikesSayThereIsNoInternet()
        {
            using (var server = new Server())
            {
                string folder;
                using (var phone = new Phone(server))
                {
                    folder = phone.Folder;
                    AbrirFeed(phone, "ana@weldelia.example", "ana123", keepLoggedIn: true);
                }

                // The phone reopens over the folder of the previous session with "none". The kept
                // login takes it straight to the tabs, and the feed comes from what was cached.
                using (var phone = new Phone(server, folder, "none"))
                {
                    phone.WaitFor("tabs:");
                    phone.Do("tap Publicações");
                    phone.WaitFor(Destaque);
                    phone.Do("tap PnlImage");
                    var tela = phone.WaitFor("label: Sem conexão com a internet.");
                    // No comment box is offered while offline.
                    Assert.DoesNotContain("entry TxtComentario", tela);

                    phone.Do("tap 2 pessoas gostaram");
                    // The likes page still shows the cached total of 2, next to the offline
                    // message.
                    tela = phone.WaitFor("label LblTotalGostei: 2");
                    Assert.Contains("label: Sem conexão com a internet.", tela);
                }
            }
        }

        [Fact]
        public void UserOpensTheAboutPagesLinks()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap menu");
                phone.Do("tap Sobre");
                phone.WaitFor("== Sobre ==");

                phone.Do("tap Facebook");
                phone.WaitFor("phone: browser: https://www.facebook.com/examplecompany/");
                phone.Do("tap Site");
                phone.WaitFor("phone: browser: http://www.company.example/");
                phone.Do("tap Contato");
                phone.WaitFor("phone: email draft: to=contato@company.example");
            }
        }

        [Fact]
        public void UserTapsAPublicationsNotificationWhetherTheAppRunsOrNot()
        {
            // The publication is serialized into the notification's Objeto, and the notification
            // is serialized again into the push's objeto. The app must therefore parse JSON nested
            // inside JSON strings twice.
            var publicacao = new
            {
                Id = 4,
                Texto = "Resultado do primeiro trimestre: crescemos 12% em relação ao ano passado.",
                PermiteComentario = true,
                PermiteGostar = true,
                PermiteNaoGostar = true,
                DataPublicacao = "2026-01-19T12:00:00Z",
                DataAtualizacao = "2026-01-19T12:00:00Z",
                TotalNaoGostei = 1
            };
            // Tipo Interna (3), Modulo Publicacao (4), as the server's push sender would send it.
            var notificacao = new { Tipo = 3, Modulo = 4, Id = 4, Titulo = "Nova publicação", Mensagem = "Resultado do trimestre", Objeto = JsonConvert.SerializeObject(publicacao) };
            var push = "push " + JsonConvert.SerializeObject(new { message = "Nova publicação", empresaId = "1", objeto = JsonConvert.SerializeObject(notificacao) });

            using (var server = new Server())
            {
                string folder;
                using (var phone = new Phone(server))
                {
                    folder = phone.Folder;
                    phone.LogIn("ana@weldelia.example", "ana123", keepLoggedIn: true);
                    phone.Do(push);
                    phone.WaitFor("notification: Nova publicação | Resultado do trimestre");
                    phone.Do("tap Nova publicação");
                    // TotalNaoGostei 1 comes from the push itself, and the label uses the singular
                    // form.
                    Assert.Contains("button BtnTotalGostei: 1 pessoa não gostou", phone.WaitFor("label LblTexto: Resultado do primeiro trimestre"));
                }

                // closed: true starts the phone with the app not running. The notification shows
                // marked "(app closed)", and tapping it still opens the post.
                using (var phone = new Phone(server, folder, closed: true))
                {
                    phone.Do(push);
                    Assert.Contains("(app closed)", phone.WaitFor("notification: Nova publicação"));
                    phone.Do("tap Nova publicação");
                    phone.WaitFor("label LblTexto: Resultado do primeiro trimestre");
                }

                // A chat message from someone the phone has no conversation with opens the list.
                var mensagem = new { Id = 900, TipoConversa = 1, ConversaId = 9, Texto = "Olá, Ana" };
                // The reassignment compiles because this anonymous object has the same property
                // names, types and order as the first one.
                notificacao = new { Tipo = 3, Modulo = 1, Id = 9, Titulo = "Nova mensagem", Mensagem = "Olá, Ana", Objeto = JsonConvert.SerializeObject(mensagem) };
                using (var phone = new Phone(server, folder, closed: true))
                {
                    phone.Do("push " + JsonConvert.SerializeObject(new { message = "Nova mensagem", empresaId = "1", objeto = JsonConvert.SerializeObject(notificacao) }));
                    phone.WaitFor("notification: Nova mensagem");
                    phone.Do("tap Nova mensagem");
                    // ConversaId 9 is a conversation this phone has no record of, so tapping the
                    // notification opens the conversation list instead of a chat.
                    phone.WaitFor("== Conversas ==");
                }
            }
        }
    }
}
