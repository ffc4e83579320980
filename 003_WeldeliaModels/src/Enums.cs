namespace Weldelia.Models
{
    // The app and the server exchange these values as numbers. Where the code writes one value
    // under several names, the first is its name and the others are aliases: ToString gives the
    // first (.NET does so today without promising it), and the code builds resource keys from it
    // ("Enum_Atendimento_" + StatusAtendimento, say), so the name those keys need comes first.

    public enum Ambiente
    {
        Producao = 1
    }

    public enum TipoAutorizacao
    {
        /// <summary>App key and company: calls made before a session exists.</summary>
        Initial = 1,
        Nenhum = Initial,
        Publica = Initial,
        SemAutorizacao = Initial,

        /// <summary>The stored session token.</summary>
        SessionToken = 2,
        SomenteUsuario = SessionToken,
        Usuario = SessionToken,
        JwtUsuario = SessionToken,
        Token = SessionToken,
        Geral = SessionToken,
        Quiosque = SessionToken
    }

    public enum ModuloSistema
    {
        Conversa = 1,
        Chat = Conversa,
        Grupo = 2,
        ChatGrupo = Grupo,
        Atendimento = 3,
        Publicacao = 4,
        Evento = 5,
        Agenda = 6,
        Favorito = 7,
        Bloqueio = 8,
        CADAP = 9,
        Equipamento = 10,
        Keepo = 11,
        Cartao = 12,
        Boleto = 13
    }

    /// <summary>One-to-one conversations (with a user, or with the company when the id is 0) and groups.</summary>
    public enum TipoConversa
    {
        Individual = 1,
        Pessoa = Individual,
        Single = Individual,
        Usuario = Individual,
        Privada = Individual,
        Privado = Individual,
        Suporte = Individual,
        Intera = Individual,
        Conversa = Individual,
        Grupo = 2
    }

    public enum TipoMensagem
    {
        Enviada = 1,
        Enviado = Enviada,
        Imagem = Enviada,
        Recebida = 2,
        Recebido = Recebida,
        Usuario = Recebida
    }

    /// <summary>The values rise along a message's life, and the code compares them with &lt; and &gt;.</summary>
    public enum TipoMensagemStatus
    {
        Enviando = 1,
        Enviada = 2,
        Enviado = Enviada,
        NaoEntregue = Enviada,
        Entregue = 3,
        Recebida = Entregue,
        NaoLida = Entregue,
        Lida = 4,
        Apagada = 5,
        Removida = Apagada,
        Cancelado = Apagada
    }

    public enum TipoAnexo
    {
        Nenhum = 0,
        None = Nenhum,
        Imagem = 1,
        Image = Imagem,
        Foto = Imagem,
        FotoImagem = Imagem,
        Video = 2,
        Audio = 3,
        Pdf = 4,
        Documento = 5,
        Doc = Documento,
        Word = Documento,
        Excel = 6,
        Xls = Excel,
        Xml = 7,
        Ofx = 8,
        Url = 9,
        Localizacao = 10,
        YouTube = 11,
        Youtube = YouTube,
        YouTubeVideo = YouTube,
        Desconhecido = 12
    }

    public enum TipoCampo
    {
        Texto = 1,
        Text = Texto,
        Numerico = 2,
        Int = Numerico,
        Booleano = 3,
        Bool = Booleano,
        Cadastro = 4,
        Lista = Cadastro,
        Data = 5,
        Hora = 6,
        DataHora = 7
    }

    public enum StatusConfirmacaoCompromisso
    {
        Pendente = 1,
        Aguardando = Pendente,
        AguardandoConfirmacao = Pendente,
        NaoConfirmado = Pendente,
        Confirmado = 2,
        Aceito = Confirmado,
        Recusado = 3
    }

    public enum StatusAtendimento
    {
        Novo = 1,
        Started = Novo,
        EmAtendimento = 2,
        InPause = EmAtendimento,
        Finalizado = 3,
        Closed = Finalizado,
        Transferido = 4,
        Refused = Transferido,
        Cancelado = 5,
        Canceled = Cancelado
    }

    public enum TipoAcao
    {
        Nenhuma = 0,
        AbrirLink = 1,
        AbrirModal = 2
    }

    public enum TipoPeriodo
    {
        Minutos = 1,
        Horas = 2,
        Dias = 3,
        Semanas = 4
    }

    public enum PlataformaMensagem
    {
        Android = 1,
        Ios = 2,
        Mobile = 3
    }

    public enum TipoTelefone
    {
        Fixo = 1,
        Celular = 2
    }

    public enum TipoProtocolo
    {
        Ipv4 = 1,
        Ipv6 = 2
    }

    public enum TipoInternet
    {
        Wifi = 1,
        Dados = 2
    }

    public enum TipoUsuario
    {
        Unknown = 0
    }

    public enum ExibicaoTexto { }

    public enum TipoGrupo { }

    public enum TipoFiltro { }

    public enum TipoStatus { }

    public enum TipoQuizz { }

    public enum StatusQuizz { }

    public enum PublicoAlvoQuizz { }

    public enum TipoUsuarioContato { }
}

namespace Weldelia.Models.Notificacao
{
    public enum TipoNotificacao
    {
        Nenhum = 0,
        Aplicativo = 1,
        OpenURL = 2,
        Interna = 3,
        Externa = 4,
        Agendado = 5,
        Alerta = 6,
        Genérica = 7
    }

    public enum TipoSom
    {
        notificacao = 0,
        Chat = 1,
        Atendimento = 2,
        Alarme = 3,
        Campainha = 4
    }
}

namespace Weldelia.Models.Facebook
{
    public enum TipoPost
    {
        Foto = 1,
        Link = 2
    }
}
