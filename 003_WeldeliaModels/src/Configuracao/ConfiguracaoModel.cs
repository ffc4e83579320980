/*
 * Data contract carrying an S3 path, key and secret values, a TempoSessao and a Versao string.
 */
using System.Runtime.Serialization;

namespace Weldelia.Models.Configuracao
{
    [DataContract]
    public class ConfiguracaoModel
    {
        [DataMember]
        public string S3Path { get; set; }

        [DataMember]
        public string S3Key { get; set; }

        [DataMember]
        public string S3Secret { get; set; }

        [DataMember]
        public int TempoSessao { get; set; }

        [DataMember]
        public string Versao { get; set; }

        public override string ToString()
        {
            // Writes "***" in place of S3Key and S3Secret, so the formatted text never contains
            // them.
            return string.Format("ConfiguracaoModel: S3Path: {0}, S3Key: {1}, S3Secret: {2}, TempoSessao: {3}, Versao: {4}, ", S3Path, "***", "***", TempoSessao, Versao);
        }
    }
}
