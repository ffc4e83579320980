/*
 * Regex patterns for checking emails, coordinates, YouTube links and S3 file names.
 */
namespace Weldelia.Models.Contants
{
    public class RegularExpression
    {
        public const string Email = @"^[A-Za-z0-9](([_\.\-\+]?[a-zA-Z0-9]+)*)@([A-Za-z0-9]+)(([\.\-]?[a-zA-Z0-9]+)*)\.([A-Za-z]{2,})$";

        /// <summary>
        /// Decimals use a comma, so "-23,5" matches and "-23.5" does not.
        /// </summary>
        public const string Latitude = @"^(\+|-)?((0{0,2})(90|[1-9]|[1-7][0-9])?)(\,[0-9]{1,9})?$";

        public const string Longitude = @"^(\+|-)?((0{0,3})(180|([1-9]?[0-9])|(1[0-7][0-9]))?)(\,[0-9]{1,9})?$";

        public const string LinkYouTube = @"^(https?\:\/\/)?(www\.)?((youtu\.be)|(youtube\.com))\/[^ ]+$";

        /// <summary>
        /// Unanchored, so it finds a link inside longer text.
        /// </summary>
        public const string LinkYouTubeSearch = @"(https?\:\/\/)?(www\.)?((youtu\.be)|(youtube\.com))\/[^ ]+";

        public const string sPatternFileS3 = @"^([a-z0-9]{8})-([a-z0-9]{4}-){3}([a-z0-9]{12})\.[a-z0-9]{3}$";
    }
}
