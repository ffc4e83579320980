/*
 * Flat row of a publication for a grid listing, with no serialization or SQLite attributes,
 * joining content, publishing options, highlight order and aggregated counters.
 */
using System;

namespace Weldelia.Models.Publicacao
{
    public class PublicacaoGridModel
    {
        public long       Id             { get; set; }
        public string     Alias          { get; set; }
        public string     Texto          { get; set; }
        public string     Responsavel    { get; set; }
        public bool       Publica        { get; set; }
        public TipoStatus Status         { get; set; }
        public bool       TipoPublicacao { get; set; }
        /// <summary>
        /// Unlike the non-nullable flags in PublicacaoModel, these three permissions can be null,
        /// so callers must decide how to treat an absent value.
        /// </summary>
        public bool?      PermiteComentario { get; set; }
        public bool?      PermiteGostar { get; set; }
        public bool?      PermiteNaoGostar { get; set; }
        public DateTime?  DataPublicacao { get; set; }
        public DateTime?  DataExpiracao { get; set; }
        public TipoAcao?  TipoAcao  { get; set; }
        public string     Acao      { get; set; }
        public bool       Destaque  { get; set; }
        public int?       DestaqueOrdem  { get; set; }
        public DateTime?  DataCriacao  { get; set; }
        public DateTime?  DataAtualizacao { get; set; }
        /// <summary>
        /// Counters are plain ints defaulting to 0, so a row without data shows zero rather than
        /// null.
        /// </summary>
        public int        TotalGrupos { get; set; }
        public int        TotalComentarios { get; set; }
        public int        TotalGostei { get; set; }
        public int        TotalNaoGostei { get; set; }
        public int        TotalVisualizacoes { get; set; }
        public int        TotalCliques { get; set; }
    }
}
