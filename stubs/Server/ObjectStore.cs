// Stand-in for the app's file storage (Amazon S3): a small S3-compatible object store in memory,
// path-style (/bucket/key), taking PUT, GET, HEAD and DELETE of objects. Requests are not signed
// checks: any credentials are accepted.
using System.Collections.Concurrent;
using System.IO;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Http;

namespace Weldelia.Server
{
    public class ObjectStore
    {
        private readonly ConcurrentDictionary<string, byte[]> _objetos = new ConcurrentDictionary<string, byte[]>();

        public async Task Handle(HttpContext context, string bucket, string key)
        {
            var nome = bucket + "/" + key;
            switch (context.Request.Method)
            {
                case "PUT":
                    using (var conteudo = new MemoryStream())
                    {
                        await context.Request.Body.CopyToAsync(conteudo);
                        _objetos[nome] = Decodificar(context, conteudo.ToArray());
                    }
                    context.Response.Headers["ETag"] = "\"" + nome.GetHashCode().ToString("x") + "\"";
                    return;
                case "DELETE":
                    _objetos.TryRemove(nome, out _);
                    context.Response.StatusCode = 204;
                    return;
                default:
                    if (!_objetos.TryGetValue(nome, out var dados))
                    {
                        context.Response.StatusCode = 404;
                        return;
                    }
                    context.Response.ContentLength = dados.Length;
                    if (context.Request.Method != "HEAD")
                        await context.Response.Body.WriteAsync(dados);
                    return;
            }
        }

        /// <summary>
        /// The AWS SDK may send the body in aws-chunked encoding ("size;chunk-signature=...\r\ndata\r\n"
        /// blocks ending with a 0-size block); the object is the data of those blocks.
        /// </summary>
        private static byte[] Decodificar(HttpContext context, byte[] corpo)
        {
            if (!context.Request.Headers["Content-Encoding"].ToString().Contains("aws-chunked")
                && !context.Request.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-"))
                return corpo;
            var saida = new MemoryStream();
            var posicao = 0;
            while (posicao < corpo.Length)
            {
                var fim = System.Array.IndexOf(corpo, (byte)'\n', posicao);
                var cabecalho = System.Text.Encoding.ASCII.GetString(corpo, posicao, fim - posicao).Trim();
                var tamanho = System.Convert.ToInt32(cabecalho.Split(';')[0], 16);
                posicao = fim + 1;
                if (tamanho == 0)
                    break;
                saida.Write(corpo, posicao, tamanho);
                posicao += tamanho + 2;
            }
            return saida.ToArray();
        }
    }
}
