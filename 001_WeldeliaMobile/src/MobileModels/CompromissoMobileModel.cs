/*
 * Extends the appointment model with two stored sync flags and many display-only values derived
 * from the stored fields. The category name and both colors read one category, which is fetched
 * once through AgendaMobileService and then cached. Date strings come from FormatHelper; the day,
 * month and hour parts first convert DataHoraInicial with GetLocalDate.
 */
using System;
using SQLite.Net.Attributes;
using Xamarin.Forms;
using Weldelia.Models;
using Weldelia.Models.Agenda;
using Weldelia.Mobile.Helpers;
using Weldelia.Mobile.MobileServices;

namespace Weldelia.Mobile.MobileModels
{
    public class CompromissoMobileModel : CompromissoModel
    {
        /// <summary>
        /// Unlike the Ignore properties below, these two flags are part of the SQLite mapping and
        /// are stored.
        /// </summary>
        private bool _sincronizado;
        public bool Sincronizado
        {
            get { return _sincronizado; }
            set { SetField(ref _sincronizado, value); }
        }

        private bool _enviadoPorPush;
        public bool EnviadoPorPush
        {
            get { return _enviadoPorPush; }
            set { SetField(ref _enviadoPorPush, value); }
        }

        private CompromissoCategoriaMobileModel _categoria;
        /// <summary>
        /// Loaded on first read by CompromissoCategoriaId and then cached; assigning a value
        /// replaces the cache without a lookup.
        /// </summary>
        [Ignore]
        public CompromissoCategoriaMobileModel Categoria
        {
            get { return _categoria ?? (_categoria = new AgendaMobileService(App.UnitOfWork).ObterCategoria(this.CompromissoCategoriaId)); }
            set { _categoria = value; }
        }

        [Ignore]
        public string CategoriaNome { get { return Categoria?.Nome; } }

        /// <summary>
        /// A group needs more than one invitee, so TotalConvidados 1 gives false; confirmations
        /// count only inside a group.
        /// </summary>
        [Ignore]
        public bool HasGrupo { get { return this.TotalConvidados > 1; } }

        [Ignore]
        public bool HasConfirmados { get { return this.HasGrupo && this.TotalConfirmados > 0; } }

        [Ignore]
        public bool HasAnexo { get { return this.TotalAnexos > 0; } }

        [Ignore]
        public bool HasLocal { get { return !string.IsNullOrEmpty(this.Local); } }

        [Ignore]
        public bool HasDescricao { get { return !string.IsNullOrEmpty(this.Descricao); } }

        /// <summary>
        /// The day is zero-padded, so 5 becomes "05"; the month is the current culture's
        /// abbreviated name in upper case.
        /// </summary>
        [Ignore]
        public string Dia { get { return FormatHelper.GetLocalDate(this.DataHoraInicial).Day.ToString("00"); } }

        [Ignore]
        public string Mes { get { return FormatHelper.GetLocalDate(this.DataHoraInicial).ToString("MMM").ToUpper(); } }

        [Ignore]
        public string HoraFormatada { get { return FormatHelper.GetLocalDate(this.DataHoraInicial).ToString("HH:mm"); } }

        [Ignore]
        public string DataInicialFormatada { get { return FormatHelper.FormatarDataLongaComHora(this.DataHoraInicial); } }

        [Ignore]
        public string DataFinalFormatada { get { return FormatHelper.FormatarDataLongaComHora(this.DataHoraFinal); } }

        /// <summary>
        /// When the category or its color is null, fixed fallback colors are used instead.
        /// </summary>
        [Ignore]
        public Color CorFundo { get { return Color.FromHex(Categoria?.CorFundo ?? "#CCCCCC"); } }

        [Ignore]
        public Color CorTexto { get { return Color.FromHex(Categoria?.CorTexto ?? "#000000"); } }

        /// <summary>
        /// Kept only in memory, because Ignore leaves it out of the table.
        /// </summary>
        [Ignore]
        public bool Novo { get; set; }
    }
}
