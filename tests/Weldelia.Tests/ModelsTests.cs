using Newtonsoft.Json;
using Weldelia.Models;
using Weldelia.Models.Base;
using Weldelia.Models.Configuracao;
using Xunit;

namespace Weldelia.Tests
{
    public class ModelsTests
    {
        [Fact]
        public void EnvelopeIsAnErrorWhenTheServerSendsAnErrorCode()
        {
            var erro = JsonConvert.DeserializeObject<ReturnModel<ConfiguracaoModel>>("{\"ErrCode\":404,\"Message\":\"Erro_404\"}");
            var ok = JsonConvert.DeserializeObject<ReturnBooleanModel>("{\"IsError\":true,\"ErrCode\":0,\"Result\":true}");

            Assert.True(erro.IsError);
            Assert.Equal("Erro_404", erro.Message);
            // ErrCode comes after IsError here, so it clears the flag.
            Assert.False(ok.IsError);
        }

        [Fact]
        public void MessageStatusesRiseAlongTheLifeOfAMessage()
        {
            Assert.True(TipoMensagemStatus.Enviando < TipoMensagemStatus.Enviada);
            Assert.True(TipoMensagemStatus.Enviada < TipoMensagemStatus.Recebida);
            Assert.True(TipoMensagemStatus.Recebida < TipoMensagemStatus.Lida);
            Assert.True(TipoMensagemStatus.Lida < TipoMensagemStatus.Apagada);
        }
    }
}
