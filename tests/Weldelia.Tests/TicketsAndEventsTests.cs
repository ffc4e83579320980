/*
 * Runs the app end to end for support tickets and events, each test using a fresh Server and one
 * or two Phones. Helpers log in and open the ticket history or the events list, and AguardarBanco
 * waits on the local database whenever the screen alone cannot show that a change has synced.
 * Tests with two phones check that data or notifications from one phone reach the other, either
 * through the server on a new phone or through the hub on a phone running in the foreground.
 */
using System;
using System.Threading;
using Xunit;

namespace Weldelia.Tests
{
    public class TicketsAndEventsTests
    {
        /// <summary>Waits until the app's database answers as expected.</summary>
        private static void AguardarBanco(Phone phone, string sql, long esperado)
        {
            Phone.Until(() => phone.Query<long>(sql) == esperado, $"{sql} giving {esperado}");
        }

        /// <summary>
        /// Logs in, opens the ticket history and returns the first screen dump that shows the
        /// history title.
        /// </summary>
        private static string AbrirAtendimentos(Phone phone, string email, string senha)
        {
            phone.LogIn(email, senha);
            phone.Do("tap menu");
            phone.Do("tap Atendimento");
            return phone.WaitFor("== Histórico de atendimentos ==");
        }

        /// <summary>
        /// Always logs in as the same seeded account and returns the events screen once the seeded
        /// year-end party row appears.
        /// </summary>
        private static string AbrirEventos(Phone phone)
        {
            phone.LogIn("ana@weldelia.example", "ana123");
            phone.Do("tap menu");
            phone.Do("tap Eventos");
            return phone.WaitFor("label LblNome: Festa de fim de ano");
        }

        [Fact]
        public void UserSeesHisTicketsNewestFirstWithTheirStatus()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirAtendimentos(phone, "carla@weldelia.example", "carla123");

                var tela = phone.WaitFor("label LblAssunto: Dúvida sobre benefícios");
                Assert.Contains("label LblStatus: Em atendimento", tela);
                Assert.Contains("label LblStatus: Finalizado", tela);
                // The ticket shown first must be the one that is still in progress, ahead of the
                // finished one.
                Assert.True(tela.IndexOf("Dúvida sobre benefícios") < tela.IndexOf("Acesso ao aplicativo"));
            }
        }

        [Fact]
        public void UserOpensATicketWithASubjectAndAText()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirAtendimentos(phone, "ana@weldelia.example", "ana123");
                phone.Do("tap Novo atendimento");
                // The picker starts at "-" and lists the three subjects in alphabetical order.
                phone.WaitFor("picker CboAssunto: - [Acesso ao aplicativo / Dúvida sobre benefícios / Folha de pagamento]");
                phone.Do("pick CboAssunto Folha de pagamento");
                phone.Do("type TxtMensagem Meu holerite de março não chegou.");
                phone.Do("tap Enviar");

                var tela = phone.WaitFor("label LblAssunto: Folha de pagamento");
                Assert.Contains("== Histórico de atendimentos ==", tela);
                Assert.Contains("label LblStatus: Novo", tela);
            }
        }

        // Both fields are required
        [Fact]
        public void NewTicketNeedsASubjectAndAText()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirAtendimentos(phone, "ana@weldelia.example", "ana123");
                phone.Do("tap Novo atendimento");
                phone.WaitFor("picker CboAssunto: - [Acesso ao aplicativo");

                // Sending the empty form fails on the subject first. Once a subject is picked, it
                // fails on the missing message, and the app stays on the new-ticket page.
                phone.Do("tap Enviar");
                phone.WaitFor("toast: Selecione o assunto do atendimento.");
                phone.Do("pick CboAssunto Folha de pagamento");
                phone.Do("tap Enviar");

                Assert.Contains("== Novo atendimento ==", phone.WaitFor("toast: Digite uma mensagem para abrir o atendimento."));
            }
        }

        [Fact]
        public void UserSendsAMessageInATicketAndFindsItThereOnAnotherPhone()
        {
            using (var server = new Server())
            {
                using (var phone = new Phone(server))
                {
                    AbrirAtendimentos(phone, "carla@weldelia.example", "carla123");
                    phone.Do("tap Dúvida sobre benefícios");
                    phone.WaitFor("label: Em atendimento");
                    phone.Do("type TxtMensagem O reembolso já foi aprovado?");
                    phone.Do("tap BtnEnviar");
                    // Only rows with a positive Id are counted, so the wait ends only once the
                    // message carries one. The first phone is closed after that, and a second
                    // phone with its own folder must then get the message from the server.
                    AguardarBanco(phone, "SELECT COUNT(*) FROM MensagemMobileModel WHERE AtendimentoId = 2 AND Id > 0", 1);
                }

                using (var outro = new Phone(server))
                {
                    AbrirAtendimentos(outro, "carla@weldelia.example", "carla123");
                    outro.Do("tap Dúvida sobre benefícios");

                    outro.WaitFor("label LblTexto: O reembolso já foi aprovado?");
                }
            }
        }

        // A finished or cancelled ticket takes no input
        [Fact]
        public void FinishedTicketTakesNoNewMessage()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirAtendimentos(phone, "carla@weldelia.example", "carla123");
                phone.Do("tap Acesso ao aplicativo");
                phone.WaitFor("label: Finalizado");

                // Do returns the app's reply, which here reports the message field as disabled
                // instead of typing into it.
                Assert.Contains("field TxtMensagem is disabled", phone.Do("type TxtMensagem Ainda não consigo entrar"));
            }
        }

        [Fact]
        public void UserCancelsATicket()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirAtendimentos(phone, "carla@weldelia.example", "carla123");
                phone.WaitFor("label LblStatus: Em atendimento");
                phone.Do("tap Cancelar");
                phone.WaitFor("dialog: Atenção | Deseja realmente cancelar este atendimento?");
                phone.Do("answer Sim");

                var tela = phone.WaitFor("label LblStatus: Cancelado");
                // After cancelling, the ticket that was in progress shows as cancelled, and no
                // ticket is listed as in progress any more.
                Assert.DoesNotContain("Em atendimento", tela);
            }
        }

        // NotificarAtendimento
        [Fact]
        public void TicketListRefreshesWhenATicketChangesOnAnotherPhone()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            using (var outro = new Phone(server))
            {
                AbrirAtendimentos(phone, "carla@weldelia.example", "carla123");
                phone.WaitFor("label LblStatus: Em atendimento");
                // The app connects its hub when it comes back to the front.
                phone.Do("pause");
                phone.Do("resume");

                // The second phone logs in as the same account and cancels the ticket. The first
                // phone's list must change without any action on it, which depends on the pause
                // and resume above.
                AbrirAtendimentos(outro, "carla@weldelia.example", "carla123");
                outro.WaitFor("label LblStatus: Em atendimento");
                outro.Do("tap Cancelar");
                outro.Do("answer Sim");
                outro.WaitFor("label LblStatus: Cancelado");

                Assert.DoesNotContain("Em atendimento", phone.WaitFor("label LblStatus: Cancelado"));
            }
        }

        [Fact]
        public void UserSeesTheComingEventsInDateOrder()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                var tela = AbrirEventos(phone);

                Assert.Contains("== Eventos ==", tela);
                // The three seeded events must appear in this order, with the venue shown.
                Assert.True(tela.IndexOf("Palestra de segurança no trabalho") < tela.IndexOf("Festa de fim de ano"));
                Assert.True(tela.IndexOf("Festa de fim de ano") < tela.IndexOf("Inauguração da nova fábrica"));
                Assert.Contains("label LblLocal: Salão de festas da sede", tela);
            }
        }

        [Fact]
        public void UserViewsAnEventWithItsLatestComments()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirEventos(phone);
                phone.Do("tap Palestra de segurança no trabalho");

                var tela = phone.WaitFor("label LblTexto: Comentário 12");
                // The two-space indent in the screen dump puts each text under its author, so this
                // checks that the commenter's name line comes right before the comment.
                Assert.Contains("label LblTitulo: Carla Dias\n  label LblTexto: Comentário 12", tela);
                Assert.Contains("label LblDescricao: Uso de EPI e prevenção de acidentes na fábrica.", tela);
                Assert.Contains("label LblCidade: Campinas", tela);
                Assert.Contains("label LblTexto: Comentário 03", tela);
                Assert.DoesNotContain("Comentário 02", tela);
                Assert.Contains("button BtnTodosComentarios: Ver todos", tela);
            }
        }

        [Fact]
        public void UserCommentsOnAnEvent()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirEventos(phone);
                phone.Do("tap Festa de fim de ano");
                phone.WaitFor("label LblTexto: Vou levar a família!");
                phone.Do("type TxtComentario Haverá estacionamento?");
                phone.Do("tap BtnComentar");

                var tela = phone.WaitFor("label LblTexto: Haverá estacionamento?");
                // The new comment is listed after the existing one.
                Assert.True(tela.IndexOf("Vou levar a família!") < tela.IndexOf("Haverá estacionamento?"));
            }
        }

        [Fact]
        public void UserDeletesHisCommentOnAnEvent()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // The comment is created through the API as the same account the phone uses, so
                // the phone offers to delete it.
                server.Call("Evento/EnviarComentario", new { EventoId = 1, Texto = "Haverá estacionamento?" }, server.LogIn("ana@weldelia.example", "ana123"));
                AbrirEventos(phone);
                phone.Do("tap Festa de fim de ano");
                phone.WaitFor("label LblTexto: Haverá estacionamento?");

                phone.Do("tap Apagar");
                phone.WaitFor("dialog: Excluir comentário");
                phone.Do("answer Sim");

                // Deleting marks the local comment Apagado = 1 instead of removing the row, and
                // the screen hides it while keeping the other comment.
                AguardarBanco(phone, "SELECT COUNT(*) FROM EventoComentarioModel WHERE Texto = 'Haverá estacionamento?' AND Apagado = 1", 1);
                var tela = phone.Screen();
                Assert.DoesNotContain("Haverá estacionamento?", tela);
                Assert.Contains("label LblTexto: Vou levar a família!", tela);
            }
        }

        [Fact]
        public void UserConfirmsAttendanceWithTwoGuestsAndThenCancelsIt()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirEventos(phone);
                phone.Do("tap Festa de fim de ano");
                // The event starts with 2 confirmed. Confirming with 2 guests counts the user and
                // both guests, so 2 + 1 + 2 = 5.
                phone.WaitFor("button BtnTotal: 2 pessoas confirmaram");

                phone.Do("tap Confirmar");
                phone.WaitFor("dialog: Quantos convidados?");
                phone.Do("answer 2");
                phone.WaitFor("button BtnTotal: 5 pessoas confirmaram");
                // Waits until the confirmation with 2 guests is stored and synced.
                AguardarBanco(phone, "SELECT COUNT(*) FROM EventoUsuarioModel WHERE EventoId = 1 AND Id = 1 AND Convidados = 2 AND Apagado = 0 AND Sincronizado = 1", 1);

                // Tapping Confirmar again cancels the attendance: the total returns to 2, and the
                // local row is marked deleted and synced.
                phone.Do("tap Confirmar");
                phone.WaitFor("button BtnTotal: 2 pessoas confirmaram");
                AguardarBanco(phone, "SELECT COUNT(*) FROM EventoUsuarioModel WHERE EventoId = 1 AND Id = 1 AND Apagado = 1 AND Sincronizado = 1", 1);
            }
        }

        [Fact]
        public void UserSeesWhoConfirmedAnEvent()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                // Another account confirms through the API with no guests, raising the total from
                // 2 to 3. The phone user then adds 1 more, for 4.
                server.Call("Evento/AtualizarStatus", new[] { new { EventoId = 1, Convidados = 0 } }, server.LogIn("bruno@weldelia.example", "bruno123"));
                AbrirEventos(phone);
                phone.Do("tap Festa de fim de ano");
                phone.WaitFor("button BtnTotal: 3 pessoas confirmaram");
                phone.Do("tap Confirmar");
                phone.Do("answer 0");
                phone.WaitFor("button BtnTotal: 4 pessoas confirmaram");
                phone.Do("tap BtnTotal");

                phone.WaitFor("label LblNome: Ana Souza");
                phone.WaitFor("label LblNome: Bruno Lima");
                // The confirmed list shows all three seeded accounts under the "Confirmados"
                // heading.
                Assert.Contains("label: Confirmados", phone.WaitFor("label LblNome: Carla Dias"));
            }
        }

        [Fact]
        public void UserSeesAllCommentsOfAnEvent()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            {
                AbrirEventos(phone);
                phone.Do("tap Palestra de segurança no trabalho");
                phone.WaitFor("button BtnTodosComentarios: Ver todos");
                phone.Do("tap Ver todos");

                var tela = phone.WaitFor("label LblTexto: Comentário 01");
                Assert.Contains("label LblTitulo: Bruno Lima\n  label LblTexto: Comentário 01", tela);
                Assert.Contains("label LblTexto: Comentário 12", tela);
                // The full list starts from Comentário 01 and ends at 12, and leaves out the
                // event's description.
                Assert.DoesNotContain("LblDescricao", tela);
            }
        }

        // NotificarEvento
        [Fact]
        public void EventsRefreshWhenSomeoneElseConfirms()
        {
            using (var server = new Server())
            using (var phone = new Phone(server))
            using (var outro = new Phone(server))
            {
                AbrirEventos(phone);
                // The app connects its hub when it comes back to the front.
                phone.Do("pause");
                phone.Do("resume");

                outro.LogIn("bruno@weldelia.example", "bruno123");
                outro.Do("tap menu");
                outro.Do("tap Eventos");
                outro.WaitFor("label LblNome: Festa de fim de ano");
                outro.Do("tap Festa de fim de ano");
                // The second phone confirms with one guest, so the total goes from 2 to 2 + 1 + 1
                // = 4.
                outro.WaitFor("button BtnTotal: 2 pessoas confirmaram");
                outro.Do("tap Confirmar");
                outro.Do("answer 1");
                outro.WaitFor("button BtnTotal: 4 pessoas confirmaram");

                // Waits on the first phone's local row for event 1 until the notification's update
                // has arrived. Only then is the event opened, and it must show the total of 4 set
                // by the other phone.
                AguardarBanco(phone, "SELECT TotalConfirmados FROM EventoMobileModel WHERE Id = 1", 2);
                phone.Do("tap Festa de fim de ano");
                phone.WaitFor("button BtnTotal: 4 pessoas confirmaram");
            }
        }
    }
}
