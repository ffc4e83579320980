// Stand-in for the phone: its screen as text, and the user's fingers on it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using StandIn;
using Syncfusion.SfSchedule.XForms;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Weldelia.Device
{
    public class Tela
    {
        private int _registros;

        /// <summary>The x:Name (the field holding it) of each element of the pages and cells shown.</summary>
        private static Dictionary<Element, string> Nomes(IEnumerable<object> donos)
        {
            var nomes = new Dictionary<Element, string>();
            foreach (var dono in donos)
            {
                for (var tipo = dono.GetType(); tipo != null && tipo.Assembly != typeof(Element).Assembly; tipo = tipo.BaseType)
                {
                    foreach (var campo in tipo.GetFields(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.DeclaredOnly))
                    {
                        if (campo.GetValue(dono) is Element elemento && !nomes.ContainsKey(elemento) && !campo.Name.Contains('<'))
                            nomes[elemento] = campo.Name;
                    }
                }
            }
            return nomes;
        }

        private static string Texto(Element e)
        {
            switch (e)
            {
                case Label label:
                    return label.Text ?? label.FormattedText?.ToString();
                case Button botao:
                    return botao.Text;
                case TextCell celula:
                    return celula.Text;
                case InputView entrada:
                    return entrada.GetValue(Entry.TextProperty) as string ?? (entrada as Editor)?.Text ?? (entrada as SearchBar)?.Text;
                default:
                    return null;
            }
        }

        private static bool Dentro(Element e, Func<Element, bool> condicao)
        {
            for (var p = e.Parent; p != null; p = p.Parent)
                if (condicao(p))
                    return true;
            return false;
        }

        public string Mostrar(Activity atividade)
        {
            var tela = new StringBuilder();
            if (atividade == null)
                tela.AppendLine("(app closed)");
            else if (!(atividade is FormsAppCompatActivity))
                MostrarAtividade(atividade, tela);
            else
                MostrarPagina(tela);

            foreach (var dialogo in Phone.Dialogs.ToList())
                tela.AppendLine($"dialog: {dialogo.Title} | {dialogo.Message} | {string.Join(" / ", dialogo.Options)}{(dialogo.Input ? " (type the answer)" : string.Empty)}");
            if (Phone.Toast != null)
                tela.AppendLine("toast: " + Phone.Toast);
            var copiado = (Android.App.Application.Context?.GetSystemService(Android.Content.Context.ClipboardService) as Android.Content.ClipboardManager)?.PrimaryClip;
            if (copiado != null)
                tela.AppendLine("clipboard: " + copiado.GetItemAt(0).Text);
            if (Phone.Loading != null)
                tela.AppendLine("loading: " + Phone.Loading);
            foreach (var notificacao in Phone.Notifications.ToList())
                tela.AppendLine($"notification: {notificacao.Title} | {notificacao.Text}");
            foreach (var alarme in AndroidHost.Alarms)
                tela.AppendLine($"alarm: {alarme.TriggerAt.ToLocalTime():yyyy-MM-dd HH:mm}");
            lock (Phone.Log)
            {
                foreach (var registro in Phone.Log.Skip(_registros))
                    tela.AppendLine("phone: " + registro);
                _registros = Phone.Log.Count;
            }
            return tela.ToString().TrimEnd();
        }

        private static void MostrarAtividade(Activity atividade, StringBuilder tela)
        {
            tela.AppendLine($"== {atividade.GetType().Name} ==");
            void Percorrer(Android.Views.View vista)
            {
                if (vista is Android.Widget.TextView texto && !string.IsNullOrEmpty(texto.Text))
                    tela.AppendLine("text: " + texto.Text);
                if (vista is Android.Views.ViewGroup grupo)
                    for (var i = 0; i < grupo.ChildCount; i++)
                        Percorrer(grupo.GetChildAt(i));
            }
            Percorrer(atividade.Window.DecorView);
        }

        private static void MostrarPagina(StringBuilder tela)
        {
            var paginas = PhoneScreen.Pages();
            var pagina = paginas.LastOrDefault();
            if (pagina == null)
                return;
            tela.AppendLine($"== {pagina.Title} ==");
            var menu = paginas.OfType<MasterDetailPage>().FirstOrDefault();
            if (menu != null && menu.IsPresented)
                tela.AppendLine("(menu open)");
            var abas = paginas.OfType<TabbedPage>().LastOrDefault();
            if (abas != null)
                tela.AppendLine("tabs: " + string.Join(" | ", abas.Children.Select(c => c == abas.CurrentPage ? $"[{c.Title}]" : c.Title)));
            var elementos = PhoneScreen.Elements();
            var nomes = Nomes(paginas.Cast<object>().Concat(elementos));
            // An item with only an icon shows by its x:Name, the name a tap finds it by.
            var barra = paginas.SelectMany(p => p.ToolbarItems).Select(t => string.IsNullOrEmpty(t.Text) && nomes.TryGetValue(t, out var nome) ? nome : t.Text).Where(t => !string.IsNullOrEmpty(t)).ToList();
            if (barra.Any())
                tela.AppendLine("toolbar: " + string.Join(" | ", barra));

            foreach (var e in elementos)
            {
                var recuo = Dentro(e, p => p is Cell) ? "  " : string.Empty;
                nomes.TryGetValue(e, out var nome);
                var linha = Linha(e, nome);
                if (linha != null)
                    tela.AppendLine(recuo + linha);
            }
        }

        private static string Linha(Element e, string nome)
        {
            var rotulo = nome == null ? string.Empty : " " + nome;
            switch (e)
            {
                case Label label:
                    var texto = Texto(label);
                    return string.IsNullOrEmpty(texto) ? null : $"label{rotulo}: {texto}";
                case Button botao:
                    return $"button{rotulo}: {botao.Text}";
                case Image imagem:
                    return $"image{rotulo}: {(imagem.Source as FileImageSource)?.File ?? (imagem.Source as UriImageSource)?.Uri.ToString()}";
                case Entry entrada:
                    return $"entry{rotulo}: {entrada.Text}{(string.IsNullOrEmpty(entrada.Text) && !string.IsNullOrEmpty(entrada.Placeholder) ? $" ({entrada.Placeholder})" : string.Empty)}";
                case Editor editor:
                    return $"editor{rotulo}: {editor.Text}";
                case SearchBar busca:
                    return $"search{rotulo}: {busca.Text}{(string.IsNullOrEmpty(busca.Text) ? $" ({busca.Placeholder})" : string.Empty)}";
                case Switch chave:
                    return $"switch{rotulo}: {(chave.IsToggled ? "on" : "off")}";
                case Picker picker:
                    return $"picker{rotulo}: {(picker.SelectedIndex >= 0 && picker.SelectedIndex < picker.Items.Count ? picker.Items[picker.SelectedIndex] : "-")} [{string.Join(" / ", picker.Items)}]";
                case DatePicker data:
                    return $"date{rotulo}: {data.Date:yyyy-MM-dd}";
                case TimePicker hora:
                    return $"time{rotulo}: {hora.Time:hh\\:mm}";
                case TextCell celula:
                    var grupo = e.Parent is ListView lista && lista.IsGroupingEnabled && celula.BindingContext is System.Collections.IEnumerable && !(celula.BindingContext is string);
                    return $"{(grupo ? "group" : "row")}: {celula.Text}{(string.IsNullOrEmpty(celula.Detail) ? string.Empty : " | " + celula.Detail)}";
                case ViewCell _:
                    return "row:";
                case ListView lista2:
                    return $"list{rotulo}:";
                case SfSchedule agenda:
                    var linhas = new StringBuilder($"calendar: {agenda.ScheduleView} {agenda.Date:yyyy-MM-dd}");
                    foreach (var compromisso in agenda.VisibleAppointments)
                        linhas.Append($"\n  appointment: {compromisso.StartTime:yyyy-MM-dd HH:mm} {compromisso.Subject}");
                    return linhas.ToString();
                case View vista when vista.GestureRecognizers.OfType<TapGestureRecognizer>().Any() || Clicavel(vista) != null:
                    return $"tappable{rotulo}";
                default:
                    return null;
            }
        }

        /// <summary>The native view of the element's renderer when it listens to clicks (a tap clicks it).</summary>
        private static Android.Views.View Clicavel(View vista)
        {
            return PhoneScreen.Renderer(vista) is Android.Views.View nativa && nativa.HasOnClickListeners ? nativa : null;
        }

        public void Responder(string resposta)
        {
            var dialogo = Phone.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("no dialog open");
            if (dialogo.Input && !dialogo.Options.Skip(1).Any(o => string.Equals(o, resposta, StringComparison.OrdinalIgnoreCase)))
            {
                dialogo.Close(resposta);
                return;
            }
            var opcao = dialogo.Options.FirstOrDefault(o => string.Equals(o, resposta, StringComparison.OrdinalIgnoreCase))
                ?? dialogo.Options.FirstOrDefault(o => o.IndexOf(resposta, StringComparison.OrdinalIgnoreCase) >= 0)
                ?? throw new InvalidOperationException("no option " + resposta);
            dialogo.Close(opcao);
        }

        private static Element Achar(string alvo, Func<Element, bool> tipo = null)
        {
            var paginas = PhoneScreen.Pages();
            var todos = PhoneScreen.Elements().ToList();
            var elementos = todos.Where(e => tipo == null || tipo(e)).ToList();
            var nomes = Nomes(paginas.Cast<object>().Concat(elementos));
            // A field without name or placeholder, by the label shown before it ("Cargo" for "Cargo:").
            Element DepoisDoRotulo()
            {
                var rotulo = todos.FindIndex(e => e is Label && string.Equals(Texto(e)?.Trim().TrimEnd(':'), alvo, StringComparison.OrdinalIgnoreCase));
                return rotulo < 0 ? null : todos.Skip(rotulo + 1).FirstOrDefault(elementos.Contains);
            }
            return elementos.FirstOrDefault(e => nomes.TryGetValue(e, out var nome) && nome == alvo)
                ?? elementos.FirstOrDefault(e => string.Equals(Texto(e)?.Trim(), alvo, StringComparison.OrdinalIgnoreCase))
                ?? elementos.FirstOrDefault(e => e is Entry entrada && string.Equals(entrada.Placeholder, alvo, StringComparison.OrdinalIgnoreCase))
                ?? DepoisDoRotulo();
        }

        public void Digitar(string alvo, string texto)
        {
            var campo = Achar(alvo, e => e is InputView || e is DatePicker || e is TimePicker);
            if (campo is VisualElement visual && !visual.IsEnabled)
                throw new InvalidOperationException("field " + alvo + " is disabled");
            switch (campo)
            {
                case Entry entrada:
                    // The whole text is set in one step, so TextChanged fires once and Focused or
                    // Unfocused never fires. On a device, typing focuses the field and changes the
                    // text key by key.
                    entrada.Text = texto;
                    break;
                case Editor editor:
                    editor.Text = texto;
                    break;
                case SearchBar busca:
                    busca.Text = texto;
                    break;
                case DatePicker data:
                    // The date is taken straight from the text, with no calendar dialog of the
                    // kind Xamarin.Forms shows on Android before a date is picked.
                    data.Date = DateTime.ParseExact(texto, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker hora:
                    hora.Time = TimeSpan.ParseExact(texto, "hh\\:mm", CultureInfo.InvariantCulture);
                    break;
                default:
                    throw new InvalidOperationException("no field " + alvo);
            }
        }

        public void Escolher(string alvo, string opcao)
        {
            var picker = Achar(alvo, e => e is Picker) as Picker ?? throw new InvalidOperationException("no picker " + alvo);
            var indice = picker.Items.ToList().FindIndex(i => string.Equals(i, opcao, StringComparison.OrdinalIgnoreCase));
            if (indice < 0)
                throw new InvalidOperationException("no option " + opcao);
            // The choice is set directly, while on Android Xamarin.Forms first opens a dialog
            // listing the items.
            picker.SelectedIndex = indice;
        }

        /// <summary>Pulls a list down to refresh it: the list named, else the first list shown that can be refreshed.</summary>
        public void Puxar(string alvo)
        {
            var lista = (alvo == null ? PhoneScreen.Elements().OfType<ListView>().FirstOrDefault(l => l.IsPullToRefreshEnabled) : Achar(alvo, e => e is ListView) as ListView)
                ?? throw new InvalidOperationException("no list to pull " + alvo);
            if (!lista.IsPullToRefreshEnabled)
                throw new InvalidOperationException("the list does not refresh");
            lista.SendRefreshing();
        }

        public void Tocar(string alvo)
        {
            var paginas = PhoneScreen.Pages();
            var nomesBarra = Nomes(paginas);
            var item = paginas.SelectMany(p => p.ToolbarItems).FirstOrDefault(t => string.Equals(t.Text, alvo, StringComparison.OrdinalIgnoreCase) || nomesBarra.TryGetValue(t, out var nome) && nome == alvo);
            if (item != null)
            {
                ((IMenuItemController)item).Activate();
                return;
            }
            var abas = paginas.OfType<TabbedPage>().LastOrDefault();
            var aba = abas?.Children.FirstOrDefault(c => string.Equals(c.Title, alvo, StringComparison.OrdinalIgnoreCase));
            if (aba != null)
            {
                abas.CurrentPage = aba;
                return;
            }

            var agenda = PhoneScreen.Elements().OfType<SfSchedule>().FirstOrDefault();
            if (agenda != null && TocarAgenda(agenda, alvo))
                return;

            var elemento = Achar(alvo, e => !(e is ListView));
            if (elemento != null)
            {
                Tocar(elemento);
                return;
            }
            // Context actions are found here by their text and run from a plain tap, while on a
            // device they only show after a long press on the cell.
            var acao = PhoneScreen.Elements().OfType<Cell>().SelectMany(c => c.ContextActions).FirstOrDefault(m => string.Equals(m.Text, alvo, StringComparison.OrdinalIgnoreCase));
            if (acao != null)
            {
                ((IMenuItemController)acao).Activate();
                return;
            }
            var notificacao = Phone.Notifications.ToList().FirstOrDefault(n => string.Equals(n.Title, alvo, StringComparison.OrdinalIgnoreCase) || string.Equals(n.Text, alvo, StringComparison.OrdinalIgnoreCase));
            if (notificacao != null)
            {
                Phone.Cancel(notificacao.Tag, notificacao.Id);
                notificacao.Open?.Invoke();
                return;
            }
            var menu = paginas.OfType<MasterDetailPage>().FirstOrDefault();
            if (menu != null && string.Equals(alvo, "menu", StringComparison.OrdinalIgnoreCase))
            {
                menu.IsPresented = !menu.IsPresented;
                return;
            }
            throw new InvalidOperationException("nothing to tap: " + alvo);
        }

        /// <summary>
        /// On the calendar: a date ("yyyy-MM-dd") or a time of the day ("yyyy-MM-dd HH:mm") with
        /// no appointment, or one of the appointments shown, by its subject.
        /// </summary>
        private static bool TocarAgenda(SfSchedule agenda, string alvo)
        {
            if (DateTime.TryParseExact(alvo, new[] { "yyyy-MM-dd", "yyyy-MM-dd HH:mm" }, CultureInfo.InvariantCulture, DateTimeStyles.None, out var data))
            {
                agenda.Tap(data, null);
                return true;
            }
            var compromisso = agenda.VisibleAppointments.FirstOrDefault(a => string.Equals(a.Subject, alvo, StringComparison.OrdinalIgnoreCase));
            if (compromisso == null)
                return false;
            agenda.Tap(compromisso.StartTime, compromisso);
            return true;
        }

        private static void Tocar(Element elemento)
        {
            switch (elemento)
            {
                case Button botao:
                    ((IButtonController)botao).SendClicked();
                    return;
                case Switch chave:
                    chave.IsToggled = !chave.IsToggled;
                    return;
                case SearchBar busca:
                    ((ISearchBarController)busca).OnSearchButtonPressed();
                    return;
                case InputView campo:
                    ((IVisualElementController)campo).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, false);
                    ((IVisualElementController)campo).SetValueFromRenderer(VisualElement.IsFocusedPropertyKey, true);
                    return;
                case Cell celula:
                    var lista = celula.Parent as ListView;
                    if (lista == null)
                        return;
                    var itens = ((ITemplatedItemsView<Cell>)lista).TemplatedItems;
                    if (lista.IsGroupingEnabled)
                    {
                        for (var g = 0; g < itens.Count; g++)
                        {
                            var indice = itens.GetGroup(g).IndexOf(celula);
                            if (indice >= 0)
                            {
                                lista.NotifyRowTapped(g, indice, celula);
                                return;
                            }
                        }
                    }
                    else
                        lista.NotifyRowTapped(itens.IndexOf(celula), celula);
                    return;
            }
            for (var e = elemento; e != null; e = e.Parent)
            {
                if (e is View clicavel && Clicavel(clicavel)?.PerformClick() == true)
                    return;
                if (e is View vista && vista.GestureRecognizers.OfType<TapGestureRecognizer>().Any())
                {
                    foreach (var gesto in vista.GestureRecognizers.OfType<TapGestureRecognizer>().ToList())
                        gesto.SendTapped(vista);
                    return;
                }
                if (e is Cell celula)
                {
                    Tocar(celula);
                    return;
                }
            }
            throw new InvalidOperationException("it does not react to a tap");
        }
    }
}
