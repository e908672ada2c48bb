using System.ComponentModel.DataAnnotations;

namespace ObsaVex.DBModels
{
    /// <summary>
    /// Input shape for a new refresh token. RefreshTokenService.Add assigns its Id, then maps it to
    /// RefreshToken before inserting.
    /// </summary>
    public class AddRefreshToken : CommonBase<long>
    {
        /// <summary>
        /// user Id
        /// </summary>
        [Required]
        public long UserId { get; set; }

        /// <summary>
        /// Expiration
        /// </summary>
        [Required]
        public DateTime Expires { get; set; }

        /// <summary>
        /// Token
        /// </summary>
        [Required]
        public string Token { get; set; } = string.Empty;

        /// <summary>
        /// Createdbyidaddress
        /// </summary>
        [Required]
        public string CreatedByIp { get; set; } = string.Empty;
    }
}
