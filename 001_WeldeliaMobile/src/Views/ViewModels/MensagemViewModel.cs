/*
 * Holds a message and the group it belongs to as event data, and defines a conversation view model
 * fixed to user conversations with its own title and icon.
 */
using Acr.UserDialogs;
using DLToolkit.PageFactory;
using System;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.Library;
using Weldelia.Mobile.MobileModels;
using Weldelia.Mobile.MobileServices;
using Weldelia.Mobile.MobileServices.Interfaces;
using Weldelia.Mobile.Views.Base;

namespace Weldelia.Mobile.Views.ViewModels
{
	public class MensagemScrollEventArgs : EventArgs
	{
		public MensagemMobileModel Item { get; set; }
		public Grouping<string, MensagemMobileModel> Grupo { get; set; }
	}

	public class ConversaUsuarioViewModel : ConversaViewModel
	{
		public ConversaUsuarioViewModel()
			: base(Weldelia.Models.TipoConversa.Usuario)
		{
			this.Titulo = FormatHelper.GetString("Conversas");
			this.Icone = "menu_conversa";
		}
	}
}
