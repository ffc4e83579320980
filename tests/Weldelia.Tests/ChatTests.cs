/*
 * End-to-end tests of the chat. Each test drives Ana's phone, and in one test a second phone for
 * Bruno, through private and group conversations. It checks the screen text, the phone's local
 * MensagemMobileModel table, and the server's view of the same messages, read back under another
 * user's session. Checks that depend on background sync poll through Phone.Until instead of
 * checking once. In the API calls, Ana, Bruno and Carla are users 1, 2 and 3; a private
 * conversation is TipoConversa 1 and is named by the other user's id, and a group is TipoConversa
 * 2.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using Xunit;

namespace Weldelia.Tests
{
    public class ChatTests
    {
        /// <summary>A 1×1 PNG picture.</summary>
        private static readonly byte[] Foto = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");

        /// <summary>The messages of the user's conversation with another user, as the server gives them to the user.</summary>
        private static JsonArray Mensagens(Server server, string token, long conversaId)
        {
            // Asks the server for the private conversation (Tipo 1) with the user id given, as the
            // session's user sees it. The List array carries each message's per-user fields, such
            // as UsuarioStatus and MeuStatus.
            return server.Call("Mensagem/ListarMensagens", new { ObjectFilter = new { Id = conversaId, Tipo = 1 } }, token)["List"].AsArray();
        }

        /// <summary>A phone whose gallery holds the files given (name, content) in Pictures or Movies.</summary>
        private static Phone ComGaleria(Server server, params (string Pasta, string Nome, byte[] Conteudo)[] arquivos)
        {
            // Each call gets a fresh temp folder named by a new GUID, so galleries from earlier
            // tests never mix. The files are written before the Phone starts on that folder.
            var pasta = Path.Combine(Path.GetTempPath(), "weldelia-test-" + Guid.NewGuid().ToString("N"));
            foreach (var arquivo in arquivos)
            {
                Directory.CreateDirectory(Path.Combine(pasta, arquivo.Pasta));
                File.WriteAllBytes(Path.Combine(pasta, arquivo.Pasta, arquivo.Nome), arquivo.Conteudo);
            }
            return new Phone(server, pasta);
        }

        /// <summary>Logs in and opens the chat with the person or group named, once its history shows the text given.</summary>
        private static string AbrirConversa(Phone phone, string nome, string texto)
        {
            // Always logs in as Ana. The name must be listed before it is tapped, and the chat
            // title must show before the text is awaited, so the returned screen is the open chat.
            phone.LogIn("ana@weldelia.example", "ana123");
            phone.WaitFor("LblTitulo: " + nome);
            phone.Do("tap " + nome);
            phone.WaitFor("== " + nome + " ==");
            return phone.WaitFor(texto);
        }

        /// <summary>The hub connects from a resume after the first, as MainActivity connects it.</summary>
        private static void ConectarHub(Phone phone)
        {
            // The first start leaves the hub unconnected, so a pause and resume is needed. The
            // test then polls the phone's logcat until the Connected state change appears.
            phone.Do("pause");
            phone.Do("resume");
            Phone.Until(() =>
            {
                // FileShare.ReadWrite lets the read open the log while the phone still holds it
                // open for writing.
                using (var log = new FileStream(Path.Combine(phone.Folder, "logcat.txt"), FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    return new StreamReader(log).ReadToEnd().Contains("ChangeState(Connecting, Connected)");
            }, "hub connected");
        }

        [Fact]
        public void UserSeesPrivateConversationsNewestFirstWithUnreadCount()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");

                // Two unread messages are counted, Carla's conversation is listed above Bruno's,
                // and a last message Ana sent shows with the Você prefix.
                var tela = phone.WaitFor("LblNaoLidas: 2 mensagens não lidas");
                Assert.Contains("tabs: [Conversas] | Grupos", tela);
                Assert.True(tela.IndexOf("LblTitulo: Carla Dias") < tela.IndexOf("LblTitulo: Bruno Lima"));
                Assert.Contains("LblTexto: Você: Mensagem 30", tela);
            }
        }

        [Fact]
        public void UserSeesGroupConversations()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap Grupos");

                var tela = phone.WaitFor("LblTitulo: Projetos");
                Assert.Contains("LblTitulo: Equipe Weldelia", tela);
            }
        }

        [Fact]
        public void UserOpensAConversationScrollsUpToOlderMessagesAndReadsTheNewest()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Bruno posts to group 1 through the API before Ana logs in, so the group holds a
                // message newer than its welcome message.
                server.Call("Mensagem/EnviarPorLista", new[] { new { TipoConversa = 2, ConversaId = 1, Texto = "Reunião às 15h", IdInterno = 1 } }, server.LogIn("bruno@weldelia.example", "bruno123"));
                var tela = AbrirConversa(phone, "Carla Dias", "LblTexto: Mensagem 5");

                // The newline keeps Mensagem 1 from matching Mensagem 10 to 19, so the oldest
                // message itself must be on screen.
                Assert.Contains("LblTexto: Mensagem 1\n", tela);
                Assert.Contains("LblTexto: Mensagem 30", tela);
                var carla = server.LogIn("carla@weldelia.example", "carla123");
                // Opening the chat must mark the newest messages read: Carla's view of Mensagem 29
                // has to reach UsuarioStatus 4.
                Phone.Until(() => (int)Mensagens(server, carla, 1).Single(m => (string)m["Texto"] == "Mensagem 29")["UsuarioStatus"] == 4, "Mensagem 29 read by Ana");

                // The group's first sync keeps its last days only; the older messages load when it opens.
                phone.Do("back");
                phone.Do("tap Grupos");
                phone.WaitFor("LblTitulo: Equipe Weldelia");
                phone.Do("tap Equipe Weldelia");
                phone.WaitFor("LblTexto: Reunião às 15h");
                phone.WaitFor("LblTexto: Bem-vindos ao grupo da equipe!");
            }
        }

        [Fact]
        public void UserSendsATextAndAYouTubeLink()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirConversa(phone, "Bruno Lima", "Veja a apresentação");
                phone.Do("type TxtMensagem Bom dia, Bruno");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("LblTexto: Bom dia, Bruno");
                // The phone first stores the message as queued. Exactly one row with a server Id
                // and an echoed IdInterno shows that the server's copy replaced the queued row
                // instead of being added beside it.
                Phone.Until(() => phone.Query<int>("SELECT COUNT(*) FROM MensagemMobileModel WHERE Texto = 'Bom dia, Bruno' AND Id > 0 AND IdInterno > 0") == 1, "the server's copy in place of the queued one");

                phone.Do("type TxtMensagem https://www.youtube.com/watch?v=Kx8mV2pQ7aE");
                phone.Do("tap BtnEnviar");

                // The YouTube link is sent with the video's title as its text, the title the
                // store's video-id-to-title map gives for that id.
                phone.WaitFor("LblTexto: Treinamento de segurança");
                var bruno = server.LogIn("bruno@weldelia.example", "bruno123");
                // On the server, the message carries a TipoAnexo 11 attachment whose Path is the
                // full watch URL.
                Phone.Until(() => Mensagens(server, bruno, 1).Any(m => (string)m["Texto"] == "Treinamento de segurança" && (int)m["Anexo"]?["TipoAnexo"] == 11 && (string)m["Anexo"]["Path"] == "https://www.youtube.com/watch?v=Kx8mV2pQ7aE"), "YouTube attachment");

                // A short link names the video in its path.
                phone.Do("type TxtMensagem https://youtu.be/wlx2dY8vGxk");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("LblTexto: Apresentação da Weldelia");
                // The id wlx2dY8vGxk, taken from the short link's path, is rebuilt into the
                // watch?v= form.
                Phone.Until(() => Mensagens(server, bruno, 1).Any(m => (string)m["Texto"] == "Apresentação da Weldelia" && (string)m["Anexo"]?["Path"] == "https://www.youtube.com/watch?v=wlx2dY8vGxk"), "YouTube attachment from a short link");
            }
        }

        [Fact]
        public async System.Threading.Tasks.Task UserSendsAPhotoAndAVideoFromTheGallery()
        {
            using (var server = new Server())
            using (var phone = ComGaleria(server, ("Pictures", "praia.png", Foto), ("Movies", "festa.mp4", new byte[20000])))
            {
                AbrirConversa(phone, "Bruno Lima", "Veja a apresentação");
                phone.Do("tap BtnAnexo");
                phone.Do("answer Enviar foto");
                phone.WaitFor("== Enviar foto ==");
                phone.Do("type TxtMensagem Olha a foto");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("LblTexto: Olha a foto");

                phone.Do("tap BtnAnexo");
                phone.Do("answer Enviar vídeo");
                phone.WaitFor("== Enviar vídeo ==");
                phone.Do("tap BtnEnviar");

                var bruno = server.LogIn("bruno@weldelia.example", "bruno123");
                Phone.Until(() => Mensagens(server, bruno, 1).Any(m => (int?)m["Anexo"]?["TipoAnexo"] == 2), "video message");
                // Type 11 attachments are left out, so only this test's photo and video remain, in
                // send order: photo 1, then video 2.
                var anexos = Mensagens(server, bruno, 1).Where(m => m["Anexo"] != null && (int)m["Anexo"]["TipoAnexo"] != 11).Select(m => m["Anexo"]).ToList();
                Assert.Equal(new[] { 1, 2 }, anexos.Select(a => (int)a["TipoAnexo"]).ToArray());
                using (var cliente = new HttpClient())
                {
                    // The files are in the object store, under the keys the app reads them from.
                    Assert.Equal(Foto, await cliente.GetByteArrayAsync(server.Url + "yatapp/large/" + (string)anexos[0]["Path"]));
                    // The zero-filled video is checked by length only: 20000 bytes must come back
                    // under videos/.
                    Assert.Equal(20000, (await cliente.GetByteArrayAsync(server.Url + "yatapp/videos/" + (string)anexos[1]["Path"])).Length);
                }
            }
        }

        [Fact]
        public void UserCannotSendAVideoOver15MB()
        {
            // 16 * 1024 * 1024 is 16,777,216 bytes, above the 15 MB in the test name, so choosing
            // this video shows the too-large message.
            using (var server = new Server())
            using (var phone = ComGaleria(server, ("Movies", "longo.mp4", new byte[16 * 1024 * 1024])))
            {
                AbrirConversa(phone, "Bruno Lima", "Veja a apresentação");
                phone.Do("tap BtnAnexo");
                phone.Do("answer Enviar vídeo");

                phone.WaitFor("O arquivo é muito grande para ser enviado.");
            }
        }

        [Fact]
        public void UserSharesAFileFromAnotherAppIntoAChat()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // A uniquely named PDF in the temp folder is handed to the phone through share, as
                // another app would hand it.
                var arquivo = Path.Combine(Path.GetTempPath(), "relatorio-" + Guid.NewGuid().ToString("N") + ".pdf");
                File.WriteAllText(arquivo, "%PDF-1.4 relatorio");
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.WaitFor("LblTitulo: Carla Dias");

                phone.Do("share " + arquivo);
                phone.WaitFor("LblNome: Carla Dias");
                phone.Do("tap Carla Dias");

                phone.WaitFor("== Carla Dias ==");
                phone.WaitFor("LblTexto: " + Path.GetFileName(arquivo));
                var carla = server.LogIn("carla@weldelia.example", "carla123");
                // Carla's view must hold a message titled with the file name and carrying a
                // TipoAnexo 4 attachment.
                Phone.Until(() => Mensagens(server, carla, 1).Any(m => (string)m["Texto"] == Path.GetFileName(arquivo) && (int?)m["Anexo"]?["TipoAnexo"] == 4), "the shared file in Carla's chat");

                // The PDF opens in a viewer and shares as the file downloaded.
                phone.Do("tap PnlImage");
                var aberto = Regex.Match(phone.WaitFor("act=android.intent.action.VIEW"), "dat=file://(\\S+\\.pdf)").Groups[1].Value;
                Assert.Equal(File.ReadAllText(arquivo), File.ReadAllText(aberto));
                phone.Do("tap Compartilhar");
                // Sharing must pass that same downloaded path as the STREAM extra.
                Assert.Contains("android.intent.extra.STREAM=file://" + aberto, phone.WaitFor("act=android.intent.action.SEND"));

                // Shared while the server is down, the file is not sent and its progress dialog closes.
                server.Stop();
                phone.Do("share " + arquivo);
                phone.WaitFor("loading: Lendo arquivo");
                Phone.Until(() => !phone.Screen().Contains("loading:"), "the progress dialog closed");
            }
        }

        [Fact]
        public void UserForwardsAMessageToAnotherConversation()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirConversa(phone, "Bruno Lima", "LblTexto: Tudo ótimo, e você?");
                // Encaminhar on the awaited message opens a contact list. Picking Carla sends a
                // copy there, and her view marks it with Tipo 2.
                phone.Do("tap Encaminhar");
                phone.WaitFor("LblNome: Carla Dias");
                phone.Do("tap Carla Dias");

                phone.WaitFor("== Carla Dias ==");
                phone.WaitFor("LblTexto: Tudo ótimo, e você?");
                var carla = server.LogIn("carla@weldelia.example", "carla123");
                Phone.Until(() => Mensagens(server, carla, 1).Any(m => (string)m["Texto"] == "Tudo ótimo, e você?" && (int)m["Tipo"] == 2), "forwarded message at Carla's");
            }
        }

        [Fact]
        public void UserCopiesATextAndSharesAPhoto()
        {
            using (var server = new Server())
            using (var phone = ComGaleria(server, ("Pictures", "praia.png", Foto)))
            {
                AbrirConversa(phone, "Bruno Lima", "LblTexto: Tudo ótimo, e você?");
                phone.Do("tap Copiar");
                // Copiar puts the message text on the phone's clipboard.
                phone.WaitFor("clipboard: Tudo ótimo, e você?");

                phone.Do("tap BtnAnexo");
                phone.Do("answer Enviar foto");
                phone.WaitFor("== Enviar foto ==");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("tappable PnlImage");
                var bruno = server.LogIn("bruno@weldelia.example", "bruno123");
                Phone.Until(() => Mensagens(server, bruno, 1).Any(m => (int?)m["Anexo"]?["TipoAnexo"] == 1), "the photo at Bruno's");
                // The } right after the path keeps a longer path that merely starts with the
                // photo's path from matching the SEND intent text.
                var foto = (string)Mensagens(server, bruno, 1).Single(m => (int?)m["Anexo"]?["TipoAnexo"] == 1)["Anexo"]["Path"];
                phone.Do("tap Compartilhar");

                Assert.Contains(foto + "}", phone.WaitFor("act=android.intent.action.SEND"));
            }
        }

        [Fact]
        public void UserDeletesAMessage()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirConversa(phone, "Bruno Lima", "LblTexto: Oi Ana, tudo bem?");
                // After confirming, the message leaves Ana's screen. The server keeps it, with
                // Ana's own MeuStatus set to 5 in her conversation with Bruno.
                phone.Do("tap Apagar");
                phone.WaitFor("dialog: Apagar mensagem");
                phone.Do("answer Sim");

                Phone.Until(() => !phone.Screen().Contains("Oi Ana, tudo bem?"), "the message gone");
                var ana = server.LogIn("ana@weldelia.example", "ana123");
                Phone.Until(() => (int)Mensagens(server, ana, 2).Single(m => (string)m["Texto"] == "Oi Ana, tudo bem?")["MeuStatus"] == 5, "deleted on the server");
            }
        }

        [Fact]
        public void UserOpensAYouTubeAttachment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Ana sent the seed's video from her other client (the web chat).
                server.Call("Mensagem/EnviarPorLista", new[] { new { TipoConversa = 1, ConversaId = 3, Texto = "Apresentação da Weldelia", AnexoId = 1 } }, server.LogIn("ana@weldelia.example", "ana123"));
                AbrirConversa(phone, "Carla Dias", "LblTexto: Apresentação da Weldelia");
                // The attachment panel is tappable once the message has synced. Tapping it opens
                // the YouTube player activity, cued with the video id from the seeded attachment.
                phone.WaitFor("tappable PnlImage");
                phone.Do("tap PnlImage");

                Assert.Contains("== YouTubePlayerActivity ==", phone.WaitFor("phone: youtube cue: wlx2dY8vGxk"));
            }
        }

        [Fact]
        public void UserClearsAConversation()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirConversa(phone, "Carla Dias", "LblTexto: Mensagem 30");
                phone.Do("type TxtMensagem Até amanhã");
                phone.Do("tap BtnEnviar");
                // Waits for a server Id, so the message is on the server before the clear and the
                // clear has to cover it too.
                Phone.Until(() => phone.Query<int>("SELECT COUNT(*) FROM MensagemMobileModel WHERE Texto = 'Até amanhã' AND Id > 0") == 1, "the message sent");
                phone.Do("tap Menu");
                phone.Do("answer Limpar conversa");
                phone.WaitFor("dialog: Atenção");
                phone.Do("answer Sim");

                phone.WaitFor("toast: Conversa limpa.");
                Phone.Until(() => !phone.Screen().Contains("Mensagem 30"), "the messages gone from the chat");
                var ana = server.LogIn("ana@weldelia.example", "ana123");
                // After clearing, every message between Ana and Carla, the one just sent included,
                // has Ana's own status at 5.
                Assert.All(Mensagens(server, ana, 3), m => Assert.Equal(5, (int)m["MeuStatus"]));

                // The cleared conversation still takes new messages, and Carla receives them.
                phone.Do("type TxtMensagem Recomeçando");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("LblTexto: Recomeçando");
                var carla = server.LogIn("carla@weldelia.example", "carla123");
                Phone.Until(() => Mensagens(server, carla, 1).Any(m => (string)m["Texto"] == "Recomeçando"), "the new message at Carla's");
            }
        }

        [Fact]
        public void UserViewsAGroupsInformationAndMembers()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap Grupos");
                phone.WaitFor("LblTitulo: Equipe Weldelia");
                phone.Do("tap Informações do grupo");

                // The info page shows the group's name, its description and a count of three
                // members, and then lists each member by name.
                var tela = phone.WaitFor("LblMembros: 3 membros");
                Assert.Contains("LblNome: Equipe Weldelia", tela);
                Assert.Contains("LblTexto: Avisos e conversas da equipe", tela);
                tela = phone.WaitFor("Carla Dias");
                Assert.Contains("Ana Souza", tela);
                Assert.Contains("Bruno Lima", tela);
            }
        }

        [Fact]
        public void MessageFromAnotherPhoneArrivesLiveWithTypingOnlineAndReadTicks()
        {
            using (var server = new Server())
            using (var ana = new Phone(server))
            using (var bruno = new Phone(server))
            {
                ana.LogIn("ana@weldelia.example", "ana123");
                ana.WaitFor("LblTitulo: Bruno Lima");
                // Both phones connect the hub before anything happens, so the typing, message and
                // read events below reach them live.
                ConectarHub(ana);
                bruno.LogIn("bruno@weldelia.example", "bruno123");
                bruno.WaitFor("LblTitulo: Ana Souza");
                ConectarHub(bruno);

                // Bruno types on his other client (the web chat).
                server.Call("Mensagem/Digitando", new { ConversaId = 1, TipoConversa = 1, Status = true }, server.LogIn("bruno@weldelia.example", "bruno123"));
                ana.WaitFor("LblDigitando: Bruno Lima");

                bruno.Do("tap Ana Souza");
                bruno.WaitFor("== Ana Souza ==");
                bruno.Do("type TxtMensagem Chegou o relatório?");
                bruno.Do("tap BtnEnviar");

                // Ana's list shows Bruno's text with one unread message, in the singular wording.
                ana.WaitFor("LblTexto: Chegou o relatório?");
                ana.WaitFor("LblNaoLidas: 1 mensagem não lida");
                ana.Do("tap Bruno Lima");
                ana.WaitFor("== Bruno Lima ==");
                // Inside the chat, Bruno shows as On-line while his phone is connected.
                ana.WaitFor("label: On-line");
                // Once Ana opens the chat, the stored copy on Bruno's phone, the sender's, moves
                // to UsuarioStatus 4.
                Phone.Until(() => bruno.Query<int>("SELECT UsuarioStatus FROM MensagemMobileModel WHERE Texto = 'Chegou o relatório?' AND Id > 0") == 4, "read tick on Bruno's phone");
            }
        }
    }
}
