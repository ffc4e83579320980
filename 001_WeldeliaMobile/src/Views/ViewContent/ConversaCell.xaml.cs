/*
 * Displays one conversation row in a list and keeps it in step with the bound model. When the
 * binding context changes, the cell moves its PropertyChanged subscription from the previous model
 * to the new one, rebuilds its context actions and loads the photo. A later change to Foto reloads
 * the photo. Each menu choice and the long press only send a MessagingCenter message with this
 * cell as sender, so a subscriber gets the conversation from the cell. The photo comes from a
 * download helper obtained through DependencyService, with a placeholder file shown until a
 * downloaded file is ready.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Text;
using Xamarin.Forms;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.Library;
using Weldelia.Models;
using Weldelia.Mobile.DependencyServices;

namespace Weldelia.Mobile.Views.ViewContent
{
    public partial class ConversaCell : WeldeliaViewCell
    {
        /// <summary>
        /// Model this cell is subscribed to, kept so the handler can be detached when the cell is
        /// rebound to another row.
        /// </summary>
        private ConversaMobileModel _registroAnterior;

        public ConversaCell()
        {
            InitializeComponent();

            // Long press sends the same "Menu" message as the Options item, so both routes lead to
            // the same handling.
            this.LongPressActivated += (sender, args) =>
            {
                MessagingCenter.Send<ConversaCell>(this, "Menu");
            };
        }

        protected override void OnBindingContextChanged()
        {
            try
            {
                base.OnBindingContextChanged();

                // Detach before attaching to the new model; without this a reused cell would still
                // react to Foto changes of a row it no longer shows.
                if (_registroAnterior != null)
                {
                    _registroAnterior.PropertyChanged -= OnPropertyChanged;
                }

                // A null or non-conversation context skips the menu and photo, and the assignment
                // below then sets _registroAnterior to null.
                var conversa = this.BindingContext as ConversaMobileModel;
                if (conversa != null)
                {
                    conversa.PropertyChanged += OnPropertyChanged;

                    // Configura o menu de opções
                    ConfiguraMenu(conversa);
                    
                    //Carrega a foto do usuario ou grupo.
                    CarregarFoto(conversa);
                }

                _registroAnterior = conversa;
            }
            catch (Exception ex)
            {
                // Errors go to ErrorHelper instead of escaping the binding callback.
                ErrorHelper.TratarErro(this, "OnBindingContextChanged", ex, false);
            }
        }

        private void ConfiguraMenu(ConversaMobileModel conversa)
        {
            try
            {
                // Clearing is needed because this runs on every binding change; otherwise items
                // from earlier rows would pile up.
                this.ContextActions.Clear();

                // iOS gets Options and a destructive Clear item; Android gets Options, Profile and
                // Clear, plus Favorite and Block for Individual conversations with a nonzero Id.
                // WinPhone and Default are null, so those platforms get no context actions.
                Device.OnPlatform(
                    iOS: () =>
                    {
                        // Opções
                        var opcoesMenuItem = new MenuItem
                        {
                            Text = FormatHelper.GetString("Opcoes"),
                            Icon = "menu"
                        };
                        // CommandParameter is bound to the whole conversation model, but the
                        // Clicked handler sends only the cell.
                        opcoesMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        opcoesMenuItem.Clicked += (sender, e) =>
                        {
                            MessagingCenter.Send<ConversaCell>(this, "Menu");
                        };
                        this.ContextActions.Add(opcoesMenuItem);

                        // Limpar mensagens
                        var clearMenuItem = new MenuItem
                        {
                            Text = FormatHelper.GetString("LimparConversa"),
                            Icon = "del_msg_white",
                            IsDestructive = true
                        };
                        clearMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        clearMenuItem.Clicked += (sender, e) =>
                        {
                            MessagingCenter.Send<ConversaCell>(this, "LimparConversa");
                        };
                        this.ContextActions.Add(clearMenuItem);
                    },
                    Android: () =>
                    {
                        var opcoesMenuItem = new MenuItem
                        {
                            Text = FormatHelper.GetString("Opcoes"),
                            Icon = "menu"
                        };
                        opcoesMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        opcoesMenuItem.Clicked += (sender, e) =>
                        {
                            MessagingCenter.Send<ConversaCell>(this, "Menu");
                        };
                        this.ContextActions.Add(opcoesMenuItem);

                        // Perfil de Usuario ou Info. do Grupo.
                        var perfilMenuItem = new MenuItem
                        {
                            Text = conversa.Tipo == TipoConversa.Individual ? FormatHelper.GetString("ExibirPerfil") : FormatHelper.GetString("InformacoeDeGrupo"),
                            Icon = "user_perfil_white"
                        };
                        // The label depends on Tipo: a profile label for Individual and a
                        // group-info label otherwise. The message name is "Perfil" in both cases.
                        perfilMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        perfilMenuItem.Clicked += (sender, e) =>
                        {
                            MessagingCenter.Send<ConversaCell>(this, "Perfil");
                        };
                        this.ContextActions.Add(perfilMenuItem);

                        // Adicionar aos favoritos
                        if (conversa.Id != 0 && conversa.Tipo == TipoConversa.Individual)
                        {
                            var favMenuItem = new MenuItem
                            {
                                Text = FormatHelper.GetString("AdicionarFavorito"),
                                Icon = "favorito_add_white"
                            };
                            favMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                            favMenuItem.Clicked += (sender, e) =>
                            {
                                MessagingCenter.Send<ConversaCell>(this, "AddFavorito");
                            };
                            this.ContextActions.Add(favMenuItem);
                        }

                        // Limpar mensagens
                        var clearMenuItem = new MenuItem
                        {
                            Text = FormatHelper.GetString("LimparConversa"),
                            Icon = "del_msg_white"
                        };
                        clearMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                        clearMenuItem.Clicked += (sender, e) =>
                        {
                            MessagingCenter.Send<ConversaCell>(this, "LimparConversa");
                        };
                        this.ContextActions.Add(clearMenuItem);

                        // Bloquear usuário
                        if (conversa.Id != 0 && conversa.Tipo == TipoConversa.Individual)
                        {
                            var blockMenuItem = new MenuItem
                            {
                                Text = FormatHelper.GetString("BloquearUsuario"),
                                Icon = "block_user_white"
                            };
                            blockMenuItem.SetBinding(MenuItem.CommandParameterProperty, new Binding("."));
                            blockMenuItem.Clicked += (sender, e) =>
                            {
                                MessagingCenter.Send<ConversaCell>(this, "BloquearUsuario");
                            };
                            this.ContextActions.Add(blockMenuItem);
                        }
                    },
                    WinPhone: null,
                    Default: null);
            }
            catch (Exception ex)
            {
                ErrorHelper.TratarErro(this, "ConfiguraMenu", ex, false);
            }
        }

        /// <summary>
        /// Only a Foto change reloads the image; other property names are ignored.
        /// </summary>
        private void OnPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            var conversa = sender as ConversaMobileModel;
            if (conversa == null)
            {
                return;
            }

            if (args.PropertyName == "Foto")
            {
                CarregarFoto(conversa);
            }
        }

        /// <summary>
        /// Carrega a imagem para exibição.
        /// </summary>
        /// <param name="item"></param>
        private void CarregarFoto(ConversaMobileModel item)
        {
            // A null or empty Foto shows the placeholder and starts no download.
            if (String.IsNullOrEmpty(item.Foto))
            {
                this.ImgFoto.Source = ImageSource.FromFile("SemFoto_original");
            }
            else
            {
                try
                {
                    //Faz o Download, access Uri e atribui Item.Iamgem                             
                    var download = DependencyService.Get<IDownloadHelper>();
                    // The helper returned by GetDownload replaces the one from DependencyService.
                    // The photo name is appended to a fixed base address.
                    download = download.GetDownload("http://s3.amazonaws.com/yatapp/small/" + item.Foto, null, false);

                    // A finished download is shown at once from its local path.
                    if (download.Status == StatusDownload.Finalizado)
                    {
                        this.ImgFoto.Source = ImageSource.FromFile(download.Uri.AbsolutePath);
                    }
                    else
                    {
                        this.ImgFoto.Source = ImageSource.FromFile("SemFoto_original");

                        //Altera a foto.
                        var progress = download.ProgressReporter as Progress<DownloadBytesProgress>;
                        // Only a Progress<DownloadBytesProgress> reporter can be observed. With
                        // any other reporter, the placeholder stays until the binding or Foto
                        // changes again.
                        if(progress != null)
                        {
                            progress.ProgressChanged += (s, a) =>
                            {
                                // Cells are reused, so a late completion for an earlier item must
                                // not overwrite the photo of the row that is now bound.
                                if (item != this.BindingContext)
                                {
                                    return;
                                }

                                if (a.IsFinished)
                                {
                                    // CheckImagem resolves the file name to a local Uri; when it
                                    // returns null, the placeholder stays.
                                    Uri uri = download.CheckImagem(download.FileName);
                                    if (uri != null)
                                    {
                                        // ProgressChanged may be raised off the UI thread, so the
                                        // image source is set on the main thread.
                                        Device.BeginInvokeOnMainThread(() =>
                                        {
                                            this.ImgFoto.Source = ImageSource.FromFile(uri.AbsolutePath);
                                        });
                                    }
                                }
                            };
                        }
                        // A download that is already in progress is not started again; its
                        // completion still reaches the handler attached above.
                        if (download.Status != StatusDownload.EmAndamento)
                        {
                            //Inicia o download da imagem.
                            download.IniciarDownload();
                        }
                    }
                }
                catch(Exception ex)
                {
                    // A failure while fetching leaves whatever source was last set and reports the
                    // error without rethrowing.
                    ErrorHelper.TratarErro(this, "CarregarFoto", ex, false);
                }
            }
        }
    }
}
