/*
 * Holds app-wide constants: the fixed Ambiente, the database file name, a time zone id,
 * third-party app keys and permissions, an attachment size limit, AWS settings and push
 * identifiers. It also holds three static debug settings that can change at run time.
 */
namespace Weldelia.Models.Contants
{
    public class Keys
    {
        #region Ambiente

        /// <summary>
        /// A const, so changing the environment means rebuilding; AmbienteNome below returns "PROD"
        /// regardless of it.
        /// </summary>
        public const Ambiente Ambiente = Models.Ambiente.Producao;

        #endregion

        #region Chaves

        /// <summary>
        /// Static and writable, so any code can switch debug mode and the two ids; they start as
        /// false and 0.
        /// </summary>
        public static bool Debug { get; set; }

        public static long DebugUsuario { get; set; }

        public static long DebugEmpresa { get; set; }

        public const string NovoCadastro = "NOVO_CADASTRO_KEY_PLACEHOLDER";

        public const string NomeDoBanco = "weldelia300.db3";

        /// <summary>
        /// An IANA time zone id rather than a Windows id, so lookups need a runtime that accepts
        /// IANA names.
        /// </summary>
        public const string TimeZoneWeldelia = "America/Sao_Paulo";

        #region Facebook

        public const string FacebookAppID = "FACEBOOK_APP_ID_PLACEHOLDER";

        #endregion

        #region Youtube

        public const string YouTubeKey = "YOUTUBE_API_KEY_PLACEHOLDER";

        #endregion

        #region Facebook

        /// <summary>
        /// A comma-separated list of permission names.
        /// </summary>
        public const string FacebookExtendedPermissions = "user_about_me,publish_actions";

        public const int FacebookRequestCode = 6;

        #endregion

        #region Anexo

        /// <summary>
        /// 15728640 equals 15 × 1024 × 1024.
        /// </summary>
        public const int TamanhoMaximoAnexo = 15728640;

        #endregion

        #region AWS

        public const string AWSAccessKey = "AWS_ACCESS_KEY_PLACEHOLDER";
        
        public const string AWSSecretKey = "AWS_SECRET_KEY_PLACEHOLDER";

        public const string AWSRegion = "us-east-1";

        public const int AWSTimeout = 1000;

        public const int AWSReadWriteTimeout = 1000;

        public const string ARN_WELDELIA = "arn:aws:sns:us-east-1:AWS_ACCOUNT_ID_PLACEHOLDER";

        #endregion

        #region Cretificado Golden

        public const string GoldenCertificatePassword = "CERTIFICATE_PASSWORD_PLACEHOLDER";

        #endregion

        #region PUSH 

        public const string googleAppId = "GOOGLE_API_KEY_PLACEHOLDER";

        public const string senderId = "PUSH_SENDER_ID_PLACEHOLDER";

        public static string AmbienteNome
        {
            get
            {
                return "PROD";
            }
        }

        public static string AmbienteAPNS
        {
            get
            {
                return "APNS";
            }
        }

        #endregion

        #endregion
    }
}
