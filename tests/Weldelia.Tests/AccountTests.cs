/*
 * End-to-end tests of sign-in, registration, profile, photo and session handling. Each test starts
 * a Server and drives a Phone through text commands (LogIn, Do, WaitFor). It then checks the
 * screen text WaitFor returns, the server's Output, the server's API through Call, or the phone's
 * local database through Query. A Phone built on another phone's Folder reuses that phone's stored
 * data, which is how a test restarts the app. Stop and Start on the server take it away and bring
 * it back while a phone runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Xunit;

namespace Weldelia.Tests
{
    public class AccountTests
    {
        /// <summary>
        /// After login, the menu's name label shows the user's name, and the same screen text must
        /// hold the Conversas and Sair rows.
        /// </summary>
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

        [Fact]
        public void AWrongPasswordIsRefusedWithTheServersReason()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // An empty e-mail field is refused first with a dialog. After answering it, the
                // toolbar text must not hold the Entrar title twice.
                phone.WaitFor("entry login");
                phone.Do("tap btnLogar");
                phone.WaitFor("dialog:  | Informe o seu e-mail.");
                phone.Do("answer OK");
                Assert.DoesNotContain("Entrar | Entrar", phone.WaitFor("toolbar: Entrar"));

                // With a known e-mail and a wrong password, the dialog shows the reason text the
                // server gives.
                phone.Do("type login ana@weldelia.example");
                phone.Do("type senha errada");
                phone.Do("tap btnLogar");

                phone.WaitFor("dialog: Erro | Senha inválida.");
            }
        }

        [Fact]
        public void WithoutTheServerTheLastLoginStillOpensTheHome()
        {
            // The first phone logs in while the server runs, leaving its login in the phone
            // folder. Once the server stops, the second phone, started on the same folder, has
            // only that stored login to go on.
            using (var server = new Server())
            {
                string folder;
                using (var phone = new Phone(server))
                {
                    phone.LogIn("ana@weldelia.example", "ana123");
                    folder = phone.Folder;
                }
                server.Stop();

                using (var phone = new Phone(server, folder))
                {
                    phone.LogIn("ana@weldelia.example", "ana123");
                    // Two seconds with no dialog on screen show the offline login was taken
                    // without an error message.
                    phone.Do("wait 2");
                    Assert.DoesNotContain("dialog:", phone.Screen());
                }
            }
        }

        [Fact]
        public void KeptLoginOpensTheHomeOnTheNextStart()
        {
            using (var server = new Server())
            {
                string folder;
                using (var phone = new Phone(server))
                {
                    // keepLoggedIn stores the login, so the next start on the same folder reaches
                    // the tabs without LogIn, and the menu must still name Bruno.
                    phone.LogIn("bruno@weldelia.example", "bruno123", keepLoggedIn: true);
                    folder = phone.Folder;
                }

                using (var phone = new Phone(server, folder))
                {
                    phone.WaitFor("tabs:");
                    phone.Do("tap menu");
                    phone.WaitFor("label _nome: Bruno Lima");
                }
            }
        }

        [Fact]
        public void NewUserRegistersWithTheCompanysExtraFields()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Besides the standard fields, the registration form shows the company's extra
                // fields Cargo, Área and Admissão. With Admissão filled but Cargo empty, the form
                // is refused with a toast naming Cargo.
                phone.WaitFor("button btncriarC");
                phone.Do("tap btncriarC");
                phone.WaitFor("label: Cargo:");
                phone.Do("type txtNomeReal Davi Lima");
                phone.Do("type txtEmail davi@weldelia.example");
                phone.Do("type txtSenha davi123");
                phone.Do("type txtConfSenha davi123");
                phone.Do("type Admissão 2019-05-06");
                phone.Do("tap btnCadastrar");
                phone.WaitFor("toast: O campo Cargo é obrigatório.");

                // With Cargo typed and an Área picked, registration reaches the tabs, and the
                // profile page then shows both saved values.
                phone.Do("type Cargo Soldador");
                phone.Do("pick Área Engenharia");
                phone.Do("tap btnCadastrar");
                phone.WaitFor("tabs:");
                phone.Do("tap menu");
                phone.Do("tap Meu perfil");

                var perfil = phone.WaitFor("entry: Soldador");
                Assert.Contains("picker: Engenharia", perfil);

                // A second user leaves the optional list untouched: it is sent empty. The required
                // date left untouched is refused.
                phone.Do("tap menu");
                phone.Do("tap Sair");
                phone.WaitFor("button btncriarC");
                phone.Do("tap btncriarC");
                phone.WaitFor("label: Cargo:");
                phone.Do("type txtNomeReal Eva Rocha");
                phone.Do("type txtEmail eva@weldelia.example");
                phone.Do("type txtSenha eva123");
                phone.Do("type txtConfSenha eva123");
                phone.Do("type Cargo Pintora");
                phone.Do("tap btnCadastrar");
                phone.WaitFor("toast: O campo Admissão é obrigatório.");
                phone.Do("type Admissão 2020-03-02");
                phone.Do("tap btnCadastrar");
                phone.WaitFor("tabs:");
                // Reads Eva's profile straight from the API with a fresh session. Single would
                // throw if extra field 2 were missing, so it must be present with an empty string
                // as its value.
                var campos = server.Call("Usuario/ObterPerfil", new { }, server.LogIn("eva@weldelia.example", "eva123"))["Entity"]["CamposAdicionais"];
                Assert.Equal("", (string)campos.AsArray().Single(c => (int)c["CampoAdicionalId"] == 2)["Valor"]);
            }
        }

        [Fact]
        public void ForgottenPasswordIsSentToTheEmailTyped()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // With no e-mail typed, the forgotten-password button asks for one. Once an e-mail
                // is typed, the server answers with success and writes the mail it sends to that
                // address into its Output.
                phone.WaitFor("button btnEsqueci");
                phone.Do("tap btnEsqueci");
                phone.WaitFor("dialog:  | Informe o seu e-mail.");
                phone.Do("answer OK");

                phone.Do("type login carla@weldelia.example");
                phone.Do("tap btnEsqueci");
                phone.WaitFor("Senha enviada com sucesso");
                Assert.Contains("e-mail to carla@weldelia.example: Sua nova senha:", server.Output);
            }
        }

        [Fact]
        public void StatusPageShowsWhetherTheServerAnswers()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap menu");
                phone.Do("tap Sobre");
                phone.Do("tap Status");
                // The status page shows both server and internet labels. After the server stops,
                // leaving and reopening the page is enough for the server label to show Off-Line.
                var status = phone.WaitFor("label LblServidor: On-Line");
                Assert.Contains("label LblInternet: Conectado", status);

                server.Stop();
                phone.Do("back");
                phone.Do("tap Status");
                phone.WaitFor("label LblServidor: Off-Line");
            }
        }

        [Fact]
        public void LoggingOutRemovesTheLocalDataAndShowsTheLogin()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123", keepLoggedIn: true);
                phone.Do("tap menu");
                phone.Do("tap Sair");

                phone.WaitFor("button btnLogar");
                // Only output written after logout is checked: the length taken here skips earlier
                // lines, and the three-second wait gives background work time to report an app
                // error.
                var saida = server.Output.Length;
                phone.Do("wait 3");
                Assert.DoesNotContain("app error", server.Output.Substring(saida));
                // Logging out leaves no stored login, session or profile rows in the phone's
                // database, even though the login was kept.
                Assert.Equal(0, phone.Query<int>("select count(*) from LoginModel"));
                Assert.Equal(0, phone.Query<int>("select count(*) from SessionModel"));
                Assert.Equal(0, phone.Query<int>("select count(*) from UsuarioPerfilModel"));
            }
        }

        [Fact]
        public void ErrorsRecordedWithoutTheServerReachItLater()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.WaitFor("button btnEsqueci");
                // The server stops after the login page is up, so each forgotten-password tap
                // fails with a dialog while the app records the error locally.
                server.Stop();
                phone.Do("type login ana@weldelia.example");
                for (var i = 0; i < 2; i++)
                {
                    phone.Do("tap btnEsqueci");
                    phone.WaitFor("dialog:");
                    phone.Do("answer OK");
                    // Waits until the loading indicator is gone, so the next tap lands on a free
                    // page.
                    Phone.Until(() => !phone.Screen().Contains("loading:"), "the page free again");
                }

                // After the server is back and Ana logs in, it has logged exactly two errors, one
                // per failed tap, and the phone's error table is empty.
                server.Start();
                phone.LogIn("ana@weldelia.example", "ana123");

                Assert.Equal(2, Regex.Matches(server.Output, "app error: Weldelia.Mobile.Views.Pages.Login.esqueci_Clicked").Count);
                Assert.Equal(0, phone.Query<int>("select count(*) from ErroMobileModel"));
            }
        }

        [Fact]
        public void UserEditsTheProfileWithStateCityAndExtraFields()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Registered with no nickname, no birth date and an area no longer on the list.
                server.Call("Usuario/Cadastrar", new { Nome = "Davi Lima", Email = "davi@weldelia.example", Senha = "davi123", CamposAdicionais = new[] { new { CampoAdicionalId = 2, Valor = "Vendas" } } });
                phone.LogIn("davi@weldelia.example", "davi123");
                phone.Do("tap menu");
                phone.Do("tap Meu perfil");
                phone.WaitFor("entry txtNome: Davi Lima");
                // Saving fails on the missing fields one toast at a time: first the required date,
                // then, once that is typed, Cargo.
                phone.Do("tap Salvar");
                phone.WaitFor("toast: O campo Admissão é obrigatório.");
                phone.Do("type Admissão 2021-04-05");
                phone.Do("tap Salvar");
                phone.WaitFor("toast: O campo Cargo é obrigatório.");

                phone.Do("type txtTelefone (11) 98888-7777");
                phone.Do("pick cboStatus Ocupado");
                phone.Do("pick cboEstado São Paulo");
                // The city picker opens a search page, and typing part of a name filters the list
                // until Campinas shows.
                phone.Do("tap cboCidade");
                phone.Do("type TxtPesquisa Camp");
                phone.WaitFor("label LblNome: Campinas");
                phone.Do("tap Campinas");
                phone.Do("type Cargo Engenheira");
                phone.Do("tap Salvar");
                phone.WaitFor("tabs:");

                phone.Do("tap menu");
                phone.Do("tap Sair");
                // Logging out clears the local profile, so logging back in reloads it from the
                // server. The checks below therefore see what was saved, not what the form still
                // held.
                phone.LogIn("davi@weldelia.example", "davi123");
                phone.Do("tap menu");
                phone.Do("tap Meu perfil");
                var perfil = phone.WaitFor("entry cboCidade: Campinas");
                // The birth date that was never given stays null after the round trip.
                Assert.Equal(1, phone.Query<int>("select count(*) from UsuarioPerfilModel where DataNascimento is null"));
                Assert.Contains("entry txtTelefone: (11) 98888-7777", perfil);
                Assert.Contains("picker cboStatus: Ocupado", perfil);
                Assert.Contains("entry: Engenheira", perfil);
                Assert.Contains("date: 2021-04-05", perfil);
                // The stored area Vendas matches no picker choice, so the picker shows Selecione
                // and the local extra field 2 is an empty string.
                Assert.Contains("picker: Selecione", perfil);
                Assert.Equal("", phone.Query<string>("select Valor from CampoAdicionalUsuarioModel where CampoAdicionalId = 2"));
            }
        }

        [Fact]
        public void UserChangesThePasswordOnceTheOldOneIsRight()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("bruno@weldelia.example", "bruno123");
                phone.Do("tap menu");
                phone.Do("tap Meu perfil");
                phone.Do("tap Alterar senha");
                // A wrong current password is refused with a dialog. With the right one, the
                // change reaches the tabs, the stored login holds the new password, and that
                // password works for a fresh login.
                phone.WaitFor("entry TxtSenha");
                phone.Do("type TxtSenha errada");
                phone.Do("type TxtNovaSenha nova123");
                phone.Do("type TxtConfirmacao nova123");
                phone.Do("tap Alterar");
                phone.WaitFor("Senha inválida.");
                phone.Do("answer OK");

                phone.Do("type TxtSenha bruno123");
                phone.Do("tap Alterar");
                phone.WaitFor("tabs:");
                Assert.Equal("nova123", phone.Query<string>("select Senha from LoginModel"));

                phone.Do("tap menu");
                phone.Do("tap Sair");
                phone.LogIn("bruno@weldelia.example", "nova123");
            }
        }

        [Fact]
        public async Task UserChangesThePhotoFromTheGalleryAndRemovesIt()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var foto = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mNk+M9QDwADhgGAWjR9awAAAABJRU5ErkJggg==");
                // The picture bytes go into Pictures in the phone folder, where the gallery choice
                // finds them as eu.png.
                Directory.CreateDirectory(Path.Combine(phone.Folder, "Pictures"));
                File.WriteAllBytes(Path.Combine(phone.Folder, "Pictures", "eu.png"), foto);

                phone.LogIn("ana@weldelia.example", "ana123");
                phone.Do("tap menu");
                phone.Do("tap Minha foto");
                phone.WaitFor("toolbar: Menu");
                phone.Do("tap Menu");
                phone.Do("answer Galeria");
                phone.WaitFor("toolbar: Salvar");
                phone.Do("tap Salvar");
                // The profile image URL names the uploaded file under small/; for example,
                // small/ab12.jpg gives ab12.jpg. The server must return exactly the bytes that
                // were chosen for that name.
                var nome = Regex.Match(phone.WaitFor("image ImgPerfil: http"), "small/(\\w+\\.jpg)").Groups[1].Value;

                using (var http = new HttpClient())
                    Assert.Equal(foto, await http.GetByteArrayAsync(server.Url + "yatapp/small/" + nome));
                phone.Do("back");
                phone.Do("tap menu");
                // The side menu shows the photo from a local path under the phone's data folder,
                // not from the URL.
                phone.WaitFor("image _foto: " + Path.Combine(phone.Folder, "data"));

                phone.Do("tap Minha foto");
                phone.WaitFor("toolbar: Menu");
                phone.Do("tap Menu");
                // After confirming the removal, the placeholder image comes back and the server's
                // file answers 404.
                phone.Do("answer Remover foto");
                phone.WaitFor("Deseja remover a sua foto?");
                phone.Do("answer Sim");
                phone.WaitFor("image ImgPerfil: SemFoto_original");
                using (var http = new HttpClient())
                    Assert.Equal(System.Net.HttpStatusCode.NotFound, (await http.GetAsync(server.Url + "yatapp/small/" + nome)).StatusCode);
            }
        }
    }
}
