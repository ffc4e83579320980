/*
 * End-to-end tests of the app's agenda, each driving a real phone against a fresh server. Each
 * test builds its data through the server's API with Conta, drives the phone through text commands
 * ("tap", "type", "pick", "answer", "pull", "alarm"), then checks both the screen text and what
 * the server holds. Phone.WaitFor and Phone.Until wait for the app and for sync, because phone and
 * server change state asynchronously. The helpers AbrirAgenda and Abrir give the usual path from
 * login to the agenda list or to one open appointment. Some tests reuse a phone folder across
 * Phone instances to keep local storage between runs.
 */
using System;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Threading;
using Xunit;

namespace Weldelia.Tests
{
    /// <summary>
    /// Every test makes its own Server and Phone inside using blocks, so no state crosses tests
    /// except the clock-based Amanha and the fixed user ids below.
    /// </summary>
    public class AgendaTests
    {
        /// <summary>Tomorrow at 10:00 on the phone's clock: a free time ahead.</summary>
        private static readonly DateTime Amanha = DateTime.Today.AddDays(1).AddHours(10);

        /// <summary>
        /// Ids of users the server already has, used as UsuarioId for guests. Bruno's id shows on
        /// screen as "Bruno Lima" and Carla's as "Carla Dias".
        /// </summary>
        private const long Ana = 1, Bruno = 2, Carla = 3;

        /// <summary>
        /// A user signed in to the server's API, to set up what the user then finds in the app,
        /// and to read what the app left on the server.
        /// </summary>
        private sealed class Conta
        {
            /// <summary>
            /// Shared by every call of this account, and also used for the object store URL in
            /// Anexo.
            /// </summary>
            private readonly Server _server;
            /// <summary>
            /// Obtained once in the constructor and reused for every Post. A second Conta for the
            /// same user logs in again and gets its own token.
            /// </summary>
            private readonly string _token;

            public Conta(Server server, string email, string senha)
            {
                _server = server;
                // Logging in here means building a Conta already needs a working server. A bad
                // email or password surfaces at construction, before any setup call.
                _token = server.LogIn(email, senha);
            }

            public JsonNode Post(string rota, object corpo)
            {
                // The route, body and token go to the server in one call. The reply is a JSON
                // envelope with IsError and, depending on the route, Entity or List.
                var retorno = _server.Call(rota, corpo, _token);
                // Any server-side error stops the test here with the route and full reply in the
                // message, so setup failures are not mistaken for app failures.
                Assert.False((bool)retorno["IsError"], rota + ": " + retorno.ToJsonString());
                return retorno;
            }

            /// <summary>An appointment of this user tomorrow from 10:00 to 11:00, with the guests given.</summary>
            public long Compromisso(string titulo, params long[] convidados)
            {
                // Saves first and reads the new Id from Entity, because guests can only be
                // attached to an appointment that already exists.
                var id = (long)Post("Agenda/Salvar", new
                {
                    Titulo = titulo,
                    Local = "Sala 3",
                    CompromissoCategoriaId = 1,
                    DataHoraInicial = Amanha.ToUniversalTime(),
                    DataHoraFinal = Amanha.AddHours(1).ToUniversalTime()
                })["Entity"]["Id"];
                // With no guests only one call is made. Each guest otherwise starts with Status 1,
                // which the app shows as "Pendente".
                if (convidados.Any())
                    Post("Agenda/SalvarConvidados", convidados.Select(u => new { CompromissoId = id, UsuarioId = u, Status = 1 }).ToArray());
                return id;
            }

            /// <summary>A photo attached to the appointment: the file in the object store, registered, named.</summary>
            public void Anexo(long compromissoId, string nome)
            {
                // A new HttpClient is made and disposed per upload. .Result blocks, so the file is
                // in place before it is registered.
                using (var http = new HttpClient())
                    http.PutAsync(_server.Url + "yatapp/large/praia.png", new ByteArrayContent(Foto())).Result.EnsureSuccessStatusCode();
                // TipoAnexo 1 is the photo type, while the video test expects 2. The size is the
                // real byte count of Foto.
                var anexo = Post("Mensagem/EnviarAnexo", new { TipoAnexo = 1, Path = "praia.png", Foto = "praia.png", AlturaAnexo = 3, LarguraAnexo = 4, TamanhoAnexo = Foto().Length });
                // Registering the attachment and naming it for the appointment is a separate step.
                // It uses the Id the previous call returned.
                Post("Agenda/SalvarAnexos", new[] { new { CompromissoId = compromissoId, AnexoId = (long)anexo["Entity"]["Id"], Nome = nome } });
            }

            public JsonArray Lista(string rota, object corpo)
            {
                // Post has already asserted success, so List is read only from a good reply.
                // Routes that return no List would fail here.
                return Post(rota, corpo)["List"].AsArray();
            }
        }

        /// <summary>A 4x3 PNG, what the phone's gallery holds.</summary>
        private static byte[] Foto()
        {
            // A new array is returned on each call. Comparisons against it therefore go by
            // content, through Assert.Equal or SequenceEqual, never by reference.
            return Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAADCAIAAAA7ljmRAAAAEElEQVR4nGP4z8AARww4OQD1MQv1NXv7ggAAAABJRU5ErkJggg==");
        }

        /// <summary>The screen once the text has left it.</summary>
        private static string Sem(Phone phone, string texto)
        {
            string tela = null;
            // The lambda stores every screen it reads. When the condition finally holds, tela is
            // that same screen without the text, not a later read that could differ.
            Phone.Until(() => !(tela = phone.Screen()).Contains(texto), $"\"{texto}\" still on the screen");
            return tela;
        }

        private static string AbrirAgenda(Phone phone)
        {
            // The agenda is reached through the menu each time, so this works from any screen that
            // shows the menu, including an appointment already open.
            phone.Do("tap menu");
            phone.WaitFor("row: Agenda");
            phone.Do("tap Agenda");
            // The calendar toolbar only shows once the agenda screen is up. The returned screen
            // text lets callers assert on it straight away.
            return phone.WaitFor("toolbar: Calendário");
        }

        /// <summary>Logs in, and opens the appointment from the agenda once it shows there.</summary>
        private static string Abrir(Phone phone, string email, string senha, string titulo)
        {
            // Appointments made through Conta before this line reach the phone by sync after
            // login, so the row is waited for rather than expected at once.
            phone.LogIn(email, senha);
            AbrirAgenda(phone);
            phone.WaitFor("row: " + titulo);
            phone.Do("tap " + titulo);
            // The Compromisso tab in brackets marks the open appointment's first tab as selected.
            return phone.WaitFor("tabs: [Compromisso]");
        }

        [Fact]
        public void UserSeesPendingInvitationsNextAppointmentsAndDeclinedOnesInTheAgenda()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Ana's own appointment without guests: expected under upcoming appointments.
                new Conta(server, "ana@weldelia.example", "ana123").Compromisso("Reunião de equipe");
                var carla = new Conta(server, "carla@weldelia.example", "carla123");
                carla.Compromisso("Visita ao cliente", Ana);
                // Both of Carla's appointments invite Ana with Status 1. Only this one is then
                // declined.
                var almoco = carla.Compromisso("Almoço de fim de ano", Ana);
                // Status 3 set by Ana on her invitation is what moves it to the declined group in
                // the agenda.
                new Conta(server, "ana@weldelia.example", "ana123").Post("Agenda/AtualizarStatus", new[] { new { Id = almoco, Status = 3 } });

                phone.LogIn("ana@weldelia.example", "ana123");
                AbrirAgenda(phone);

                // The three rows are waited for one by one because sync may bring them at
                // different moments. Only the last screen is used for the grouping asserts.
                var tela = phone.WaitFor("row: Almoço de fim de ano | 10:00");
                tela = phone.WaitFor("row: Reunião de equipe | 10:00");
                tela = phone.WaitFor("row: Visita ao cliente | 10:00");
                // Each group holds one row here, so the row must follow its group header straight
                // after the line break. A row in the wrong group fails these checks.
                Assert.Contains("group: Convites pendentes\nrow: Visita ao cliente", tela);
                Assert.Contains("group: Próximos compromissos\nrow: Reunião de equipe", tela);
                Assert.Contains("group: Compromissos recusados\nrow: Almoço de fim de ano", tela);
            }
        }

        [Fact]
        public void UserOpensTheCalendarThenADayThenAnAppointmentOfThatDay()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                new Conta(server, "ana@weldelia.example", "ana123").Compromisso("Reunião de equipe");
                phone.LogIn("ana@weldelia.example", "ana123");
                AbrirAgenda(phone);
                phone.WaitFor("row: Reunião de equipe");

                phone.Do("tap Calendário");
                // The month view lists the appointment by local start time, e.g. tomorrow's date
                // followed by 10:00.
                phone.WaitFor($"appointment: {Amanha:yyyy-MM-dd HH:mm} Reunião de equipe");
                phone.Do($"tap {Amanha:yyyy-MM-dd}");
                // The day view is checked as a calendar line with the appointment indented under
                // it, so an appointment drawn on another day does not match.
                phone.WaitFor($"calendar: DayView {Amanha:yyyy-MM-dd}\n  appointment: {Amanha:yyyy-MM-dd HH:mm} Reunião de equipe");
                phone.Do("tap Reunião de equipe");

                Assert.Contains("label: Reunião de equipe", phone.WaitFor("tabs: [Compromisso]"));
            }
        }

        [Fact]
        public void UserCannotBookAnAppointmentAtATimeAlreadyPast()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                AbrirAgenda(phone);
                phone.Do("tap Calendário");
                phone.WaitFor("calendar: MonthView");
                // Today is chosen so its first slot, 00:00, lies in the past whenever the test
                // runs after midnight.
                phone.Do($"tap {DateTime.Today:yyyy-MM-dd}");
                phone.WaitFor($"calendar: DayView {DateTime.Today:yyyy-MM-dd}");

                phone.Do($"tap {DateTime.Today:yyyy-MM-dd} 00:00");

                // The message must show while the day view is still on screen, so the form must
                // not have opened behind it.
                Assert.Contains("calendar: DayView", phone.WaitFor("Não é possível marcar um compromisso em uma data que já passou."));
                // TxtTitulo belongs to the new-appointment form, so its absence means the form
                // never opened.
                Assert.DoesNotContain("entry TxtTitulo", phone.Screen());
            }
        }

        [Fact]
        public void UserCreatesAnAppointmentAtAFreeTimeOfTheDay()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                AbrirAgenda(phone);
                phone.Do("tap Calendário");
                phone.WaitFor("calendar: MonthView");
                phone.Do($"tap {Amanha:yyyy-MM-dd}");
                phone.WaitFor($"calendar: DayView {Amanha:yyyy-MM-dd}");

                // Tapping a time slot of the day view opens the new-appointment form for that
                // start time.
                phone.Do($"tap {Amanha:yyyy-MM-dd HH:mm}");
                // The category picker's three options show only once the form is ready to be
                // filled in.
                phone.WaitFor("[Pessoal / Reunião / Visita]");
                phone.Do("type TxtTitulo Reunião de equipe");
                phone.Do("pick CboCategoria Reunião");
                phone.Do("tap Salvar");
                // The first Salvar leads to the settings screen. Only the second Salvar stores the
                // appointment.
                phone.WaitFor("== Configurações ==");
                phone.Do("tap Salvar");

                phone.WaitFor($"appointment: {Amanha:yyyy-MM-dd HH:mm} Reunião de equipe");
                var compromisso = new Conta(server, "ana@weldelia.example", "ana123").Lista("Agenda/Listar", new { }).Single();
                Assert.Equal("Reunião de equipe", (string)compromisso["Titulo"]);
                // Picking "Reunião" on the phone is stored as category id 1.
                Assert.Equal(1, (int)compromisso["CompromissoCategoriaId"]);
                // No end time was entered, so the app sets the end one hour after the 10:00 start,
                // i.e. 11:00 local.
                Assert.Equal(Amanha.AddHours(1).ToUniversalTime(), (DateTime)compromisso["DataHoraFinal"]);
            }
        }

        [Fact]
        public void TheNewAppointmentNeedsATitleAndACategory()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                phone.LogIn("ana@weldelia.example", "ana123");
                AbrirAgenda(phone);
                phone.Do("tap Calendário");
                phone.WaitFor("calendar: MonthView");
                phone.Do($"tap {Amanha:yyyy-MM-dd}");
                phone.WaitFor($"calendar: DayView {Amanha:yyyy-MM-dd}");
                phone.Do($"tap {Amanha:yyyy-MM-dd HH:mm}");
                phone.WaitFor("[Pessoal / Reunião / Visita]");

                phone.Do("tap Salvar");
                // The title is checked before the category. The first save, with both empty, only
                // reports the title.
                phone.WaitFor("O título é obrigatório.");
                // The message must be dismissed before the form accepts more input.
                phone.Do("answer Ok");
                phone.Do("type TxtTitulo Reunião de equipe");
                phone.Do("tap Salvar");
                phone.WaitFor("A categoria é obrigatória.");

                // Neither failed save may reach the server, so Ana still has no appointments.
                Assert.Empty(new Conta(server, "ana@weldelia.example", "ana123").Lista("Agenda/Listar", new { }));
            }
        }

        [Fact]
        public void UserOpensAnAppointmentAndGoesThroughItsTabs()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                new Conta(server, "ana@weldelia.example", "ana123").Compromisso("Reunião de equipe", Bruno);

                var tela = Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");

                // The selected tab is in brackets. An appointment with a guest shows all three
                // tabs.
                Assert.Contains("tabs: [Compromisso] | Convidar pessoas | Anexos", tela);
                // The trailing line break tells the category label "Reunião" apart from the title
                // "Reunião de equipe", which also begins with it.
                Assert.Contains("label: Reunião\n", tela);
                Assert.Contains("label: Sala 3", tela);
                phone.Do("tap Convidar pessoas");
                // The guest added through the API with Status 1 shows as pending.
                Assert.Contains("label LblStatus: Pendente", phone.WaitFor("label LblNome: Bruno Lima"));
                phone.Do("tap Anexos");
                phone.WaitFor("Este compromisso não tem anexos.");
            }
        }

        [Fact]
        public void OwnerRenamesAnAppointment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                new Conta(server, "ana@weldelia.example", "ana123").Compromisso("Reunião de equipe");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");

                phone.Do("tap Editar compromisso");
                // The edit form opens filled with the current title. Typing replaces it.
                phone.WaitFor("entry TxtTitulo: Reunião de equipe");
                phone.Do("type TxtTitulo Reunião de diretoria");
                phone.Do("tap Salvar");

                phone.WaitFor("label: Reunião de diretoria");
                // The rename must reach the server. Single also proves no second appointment was
                // made.
                Assert.Equal("Reunião de diretoria", (string)new Conta(server, "ana@weldelia.example", "ana123").Lista("Agenda/Listar", new { }).Single()["Titulo"]);
            }
        }

        [Fact]
        public void GuestAcceptsAnInvitation()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var carla = new Conta(server, "carla@weldelia.example", "carla123");
                var id = carla.Compromisso("Visita ao cliente", Bruno);
                // A guest's appointment shows Accept and Decline in the toolbar, where the owner
                // sees Editar compromisso.
                Assert.Contains("toolbar: Aceitar compromisso | Recusar compromisso", Abrir(phone, "bruno@weldelia.example", "bruno123", "Visita ao cliente"));

                phone.Do("tap Aceitar compromisso");
                // Accepting leads to the settings screen, and the answer is saved from there.
                phone.WaitFor("== Configurações ==");
                phone.Do("tap Salvar");

                AbrirAgenda(phone);
                phone.WaitFor("group: Próximos compromissos\nrow: Visita ao cliente");
                // The answer reaches the server asynchronously, so Carla's guest list is polled
                // until Bruno's Status turns 2. Single throws if Bruno is not listed exactly once.
                Phone.Until(() => (int)carla.Lista("Agenda/ListarConvidados", new { Id = id }).Single(c => (long)c["UsuarioId"] == Bruno)["Status"] == 2, "Bruno's acceptance did not reach the server");
            }
        }

        [Fact]
        public void GuestDeclinesAnInvitationAndFindsItAmongTheDeclined()
        {
            using (var server = new Server())
            {
                var carla = new Conta(server, "carla@weldelia.example", "carla123");
                var id = carla.Compromisso("Visita ao cliente", Bruno);
                var almoco = carla.Compromisso("Almoço", Bruno);
                // The phone's folder is kept so later Phone instances reuse its storage and login.
                string folder;
                using (var phone = new Phone(server))
                {
                    folder = phone.Folder;
                    // keepLoggedIn lets the next phones on this folder start already signed in,
                    // with no LogIn step.
                    phone.LogIn("bruno@weldelia.example", "bruno123", keepLoggedIn: true);
                    AbrirAgenda(phone);
                    // Waiting for the second appointment makes sure both have synced before one is
                    // opened.
                    phone.WaitFor("row: Almoço");
                    phone.Do("tap Visita ao cliente");
                    phone.WaitFor("tabs: [Compromisso]");

                    phone.Do("tap Recusar compromisso");

                    // Status 3 on the server is checked before the agenda, so the list is reloaded
                    // only after the decline has gone out.
                    Phone.Until(() => (int)carla.Lista("Agenda/ListarConvidados", new { Id = id }).Single(c => (long)c["UsuarioId"] == Bruno)["Status"] == 3, "Bruno's answer did not reach the server");
                    AbrirAgenda(phone);
                    phone.WaitFor("group: Compromissos recusados\nrow: Visita ao cliente");
                }

                // Declined without network, the answer waits on the phone; the sync that sends it
                // still brings what changed on the server since the one before.
                using (var phone = new Phone(server, folder, network: "none"))
                {
                    // An empty tabs prefix only tells that the kept session opened the app past
                    // login.
                    phone.WaitFor("tabs:");
                    AbrirAgenda(phone);
                    phone.WaitFor("row: Almoço");
                    phone.Do("tap Almoço");
                    phone.WaitFor("tabs: [Compromisso]");
                    phone.Do("tap Recusar compromisso");
                    // The local table holds the decline with Sincronizado 0. That is the proof it
                    // waits on the phone for a later sync and was not sent.
                    Phone.Until(() => phone.Query<int>("SELECT COUNT(*) FROM CompromissoMobileModel WHERE Titulo = 'Almoço' AND Status = 3 AND Sincronizado = 0") == 1, "the answer kept on the phone");
                }
                // Created while no phone runs, so the next sync must both send the pending decline
                // and bring this new invitation.
                carla.Compromisso("Treinamento", Bruno);
                using (var phone = new Phone(server, folder))
                {
                    phone.WaitFor("tabs:");
                    AbrirAgenda(phone);
                    // pull asks the app to sync now, with the network back.
                    phone.Do("pull");
                    phone.WaitFor("row: Treinamento");
                    // Only after the sync is the waiting decline expected on the server, with
                    // Status 3 for Bruno on Almoço.
                    Phone.Until(() => (int)carla.Lista("Agenda/ListarConvidados", new { Id = almoco }).Single(c => (long)c["UsuarioId"] == Bruno)["Status"] == 3, "the answer given without network did not reach the server");
                }
            }
        }

        [Fact]
        public void UserSetsAReminderHalfAnHourBeforeTheAppointment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                ana.Compromisso("Reunião de equipe");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");

                phone.Do("tap Configurações");
                // The switch starts off because the appointment was saved through the API without
                // Notificar.
                phone.WaitFor("switch SwNotificar: off");
                phone.Do("tap SwNotificar");
                phone.Do("type TxtPeriodo 30");
                // With Minutos picked, 30 becomes a reminder 30 minutes before the 10:00 start, so
                // the alarm is set for 09:30 tomorrow.
                phone.Do("pick CboPeriodo Minutos");
                phone.Do("tap Salvar");

                phone.WaitFor($"alarm: {Amanha.AddMinutes(-30):yyyy-MM-dd HH:mm}");
                // The period is stored on the server as the number typed, 30, whatever unit is
                // picked.
                Phone.Until(() => (int)ana.Lista("Agenda/Listar", new { }).Single()["Periodo"] == 30, "the reminder on the server");

                phone.Do("tap Configurações");
                phone.WaitFor("switch SwNotificar: on");
                // Turning the switch off and saving must cancel the alarm, so no alarm line may
                // remain.
                phone.Do("tap SwNotificar");
                phone.Do("tap Salvar");
                Sem(phone, "alarm:");
            }
        }

        [Fact]
        public void OwnerRemovesAnAppointment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                // Saved with Notificar, Periodo 15 and TipoPeriodo 1, so the phone schedules an
                // alarm as soon as it syncs. The next steps check that it goes away on removal.
                ana.Post("Agenda/Salvar", new { Titulo = "Reunião de equipe", CompromissoCategoriaId = 1, DataHoraInicial = Amanha.ToUniversalTime(), DataHoraFinal = Amanha.AddHours(1).ToUniversalTime(), Notificar = true, Periodo = 15, TipoPeriodo = 1 });
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.WaitFor("alarm: ");
                phone.Do("tap Configurações");
                // The remove button lives on the settings screen of the open appointment.
                phone.WaitFor("button BtnRemover: Remover");

                phone.Do("tap BtnRemover");
                phone.WaitFor("Deseja realmente remover este compromisso?");
                phone.Do("answer Sim");

                // The settings screen closes once removal is confirmed.
                Sem(phone, "== Configurações ==");
                AbrirAgenda(phone);
                // The emptied agenda must show no alarm left behind.
                Assert.DoesNotContain("alarm:", phone.WaitFor("Nenhum compromisso."));
                // Removal is soft: the appointment is still listed on the server with Apagado set.
                Assert.True((bool)ana.Lista("Agenda/Listar", new { }).Single()["Apagado"]);

                // Removed on another phone: the sync takes its alarm away too.
                var almoco = (long)ana.Post("Agenda/Salvar", new { Titulo = "Almoço", CompromissoCategoriaId = 1, DataHoraInicial = Amanha.AddHours(2).ToUniversalTime(), DataHoraFinal = Amanha.AddHours(3).ToUniversalTime(), Notificar = true, Periodo = 15, TipoPeriodo = 1 })["Entity"]["Id"];
                phone.Do("pull");
                // The alarm must exist first, so its later absence shows the sync removed it.
                phone.WaitFor("alarm: ");
                // The removal goes through the server only, and the phone learns of it on the next
                // pull.
                ana.Post("Agenda/Remover", new { Id = almoco });
                phone.Do("pull");
                Sem(phone, "alarm:");
            }
        }

        [Fact]
        public void OwnerInvitesAPersonFoundAmongTheUsers()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                var id = ana.Compromisso("Reunião de equipe");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Convidar pessoas");
                phone.WaitFor("toolbar: Adicionar pessoas");

                phone.Do("tap Adicionar pessoas");
                // The list of users to add includes Bruno, who is not yet a guest.
                phone.WaitFor("row: Bruno Lima");
                phone.Do("tap Bruno Lima");

                Assert.Contains("label LblStatus: Pendente", phone.WaitFor("label LblNome: Bruno Lima"));
                // A guest added from the phone starts pending, Status 1, on the server as well.
                Assert.Contains(ana.Lista("Agenda/ListarConvidados", new { Id = id }), c => (long)c["UsuarioId"] == Bruno && (int)c["Status"] == 1);
            }
        }

        [Fact]
        public void OwnerRemovesAGuest()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                // Two guests are invited, so the list still has a row after one is removed and the
                // screen change can be checked.
                var id = ana.Compromisso("Reunião de equipe", Bruno, Carla);
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Convidar pessoas");
                phone.WaitFor("label LblNome: Bruno Lima");

                // With Bruno first in the list, the first Remover acts on his row.
                phone.Do("tap Remover");

                // Carla stays on the screen once Bruno's name has left it.
                Assert.Contains("label LblNome: Carla Dias", Sem(phone, "Bruno Lima"));
                // The guest is soft-deleted: Bruno stays listed with Apagado set.
                Assert.True((bool)ana.Lista("Agenda/ListarConvidados", new { Id = id }).Single(c => (long)c["UsuarioId"] == Bruno)["Apagado"]);
            }
        }

        [Fact]
        public void UserAttachesAPhotoFromTheGalleryAndNamesIt()
        {
            // A folder unique to this run, with no dashes in the Guid, becomes the phone's folder,
            // so its Pictures subfolder is the gallery the app offers.
            var pasta = Path.Combine(Path.GetTempPath(), "weldelia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(pasta, "Pictures"));
            // The photo is written before the phone starts, so the gallery already holds it.
            File.WriteAllBytes(Path.Combine(pasta, "Pictures", "praia.png"), Foto());
            using (var server = new Server())
            using (var phone = new Phone(server, pasta))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                var id = ana.Compromisso("Reunião de equipe");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("toolbar: Adicionar anexo");

                phone.Do("tap Adicionar anexo");
                phone.WaitFor("Enviar foto");
                // The app asks whether to send a photo or a video, and this picks the photo.
                phone.Do("answer Enviar foto");
                phone.WaitFor("button BtnEnviar: Enviar");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("entry TxtNome");
                phone.Do("type TxtNome Foto da praia");
                phone.Do("tap Salvar");

                phone.WaitFor("label LblNome: Foto da praia");
                var anexo = ana.Lista("Agenda/ListarAnexos", new { Id = id }).Single();
                Assert.Equal("Foto da praia", (string)anexo["Nome"]);
                using (var http = new HttpClient())
                    Assert.Equal(Foto(), http.GetByteArrayAsync(server.Url + "yatapp/large/" + (string)anexo["Anexo"]["Path"]).Result);
            }
        }

        [Fact]
        public void UserAttachesAVideoFromTheGallery()
        {
            var pasta = Path.Combine(Path.GetTempPath(), "weldelia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(pasta, "Movies"));
            // The video is 2048 zero bytes: only its type is checked, never its content.
            File.WriteAllBytes(Path.Combine(pasta, "Movies", "festa.mp4"), new byte[2048]);
            using (var server = new Server())
            using (var phone = new Phone(server, pasta))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                var id = ana.Compromisso("Reunião de equipe");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("toolbar: Adicionar anexo");

                phone.Do("tap Adicionar anexo");
                phone.WaitFor("Enviar vídeo");
                phone.Do("answer Enviar vídeo");
                phone.WaitFor("button BtnEnviar: Enviar");
                phone.Do("tap BtnEnviar");
                phone.WaitFor("entry TxtNome");
                phone.Do("type TxtNome Festa");
                phone.Do("tap Salvar");

                phone.WaitFor("label LblNome: Festa");
                // A file from Movies is stored as TipoAnexo 2, where photos are 1.
                Assert.Equal(2, (int)ana.Lista("Agenda/ListarAnexos", new { Id = id }).Single()["Anexo"]["TipoAnexo"]);
            }
        }

        [Fact]
        public void TheAttachmentNeedsAName()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                // The attachment is made through the API, so this test needs no gallery folder.
                ana.Anexo(ana.Compromisso("Reunião de equipe"), "Foto da praia");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("label LblNome: Foto da praia");
                phone.Do("tap Editar");
                phone.WaitFor("entry TxtNome: Foto da praia");

                // With no text after the field name, the step leaves the name empty, which the
                // following save must reject.
                phone.Do("type TxtNome");
                phone.Do("tap Salvar");

                phone.WaitFor("O nome é obrigatório.");
            }
        }

        [Fact]
        public void UserRenamesAnAttachment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                var id = ana.Compromisso("Reunião de equipe");
                ana.Anexo(id, "Foto da praia");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("label LblNome: Foto da praia");

                phone.Do("tap Editar");
                phone.WaitFor("entry TxtNome: Foto da praia");
                phone.Do("type TxtNome Praia do Forte");
                phone.Do("tap Salvar");

                phone.WaitFor("label LblNome: Praia do Forte");
                Assert.Equal("Praia do Forte", (string)ana.Lista("Agenda/ListarAnexos", new { Id = id }).Single()["Nome"]);
            }
        }

        [Fact]
        public void UserRemovesAnAttachment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                var id = ana.Compromisso("Reunião de equipe");
                ana.Anexo(id, "Foto da praia");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("label LblNome: Foto da praia");

                // With one attachment, Remover acts on it, and the empty-list message must follow.
                phone.Do("tap Remover");

                phone.WaitFor("Este compromisso não tem anexos.");
                // Attachments are soft-deleted too: still listed on the server, with Apagado set.
                Assert.True((bool)ana.Lista("Agenda/ListarAnexos", new { Id = id }).Single()["Apagado"]);
            }
        }

        [Fact]
        public void UserOpensAPhotoAttachment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var ana = new Conta(server, "ana@weldelia.example", "ana123");
                ana.Anexo(ana.Compromisso("Reunião de equipe"), "Foto da praia");
                Abrir(phone, "ana@weldelia.example", "ana123", "Reunião de equipe");
                phone.Do("tap Anexos");
                phone.WaitFor("label LblNome: Foto da praia");

                // Tapping a photo attachment opens the photo screen, which fetches the file.
                phone.Do("tap Foto da praia");

                phone.WaitFor("== ExibirFotoActivity ==");
                // The download is found by name anywhere under the phone's folder and must be
                // byte-equal to the upload. The search repeats until it shows up.
                Phone.Until(() => Directory.GetFiles(phone.Folder, "praia.png", SearchOption.AllDirectories).Any(f => File.ReadAllBytes(f).SequenceEqual(Foto())), "the photo was not downloaded");
            }
        }

        [Fact]
        public void TheReminderGoesOffAndItsNotificationOpensTheAppointment()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                new Conta(server, "ana@weldelia.example", "ana123").Post("Agenda/Salvar", new
                {
                    Titulo = "Reunião de equipe",
                    CompromissoCategoriaId = 1,
                    DataHoraInicial = Amanha.ToUniversalTime(),
                    DataHoraFinal = Amanha.AddHours(1).ToUniversalTime(),
                    Notificar = true,
                    Periodo = 15,
                    TipoPeriodo = 1
                });
                phone.LogIn("ana@weldelia.example", "ana123");
                // The reminder, 15 with TipoPeriodo 1, is 15 minutes before 10:00, so the alarm is
                // set for 09:45 tomorrow once the phone syncs after login.
                phone.WaitFor($"alarm: {Amanha.AddMinutes(-15):yyyy-MM-dd HH:mm}");

                // Fires the scheduled alarm at once rather than waiting for its time.
                phone.Do("alarm");
                phone.WaitFor($"notification: Agenda | Reunião de equipe");
                // Tapping the notification, labelled Agenda, must open the appointment itself, not
                // just the agenda list.
                phone.Do("tap Agenda");

                Assert.Contains("label: Reunião de equipe", phone.WaitFor("tabs: [Compromisso]"));
            }
        }
    }
}
