/*
 * Request body carrying a refresh token string, which data-annotation validation marks as
 * required.
 */
using System.ComponentModel.DataAnnotations;

namespace ObsaVex.DBModels
{
    public class RefreshTokenModel
    {
        /// <summary>
        /// Token
        /// </summary>
        [Required]
        public string RefreshToken { get; set; } = string.Empty;
    }
}
