using System.ComponentModel.DataAnnotations;
namespace ObsaVex.DBModels
{

    public class RefreshToken : CommonBase<long>
    {
        /// <summary>
        /// Expiration
        /// </summary>
        public DateTime Expires { get; set; }

        public long UserId { get; set; }

        /// <summary>
        /// Checking if token is expired
        /// </summary>
        public bool IsExpired => DateTime.UtcNow >= Expires;

        /// <summary>
        /// Revoked
        /// </summary>
        public DateTime? Revoked { get; set; }

        /// <summary>
        /// Checking if token is revoked
        /// </summary>
        public bool IsRevoked => Revoked.HasValue;

        public string Token { get; set; } = string.Empty;
        public string? CreatedByIp { get; set; } = string.Empty;
        public string RevokedByIp { get; set; } = string.Empty;
        public string ReplacedByToken { get; set; } = string.Empty;
        public string ReasonRevoked { get; set; } = string.Empty;
        /// <summary>
        /// Hides CommonBase.IsActive with a computed value. Code typed as RefreshToken sees this
        /// one; code typed as CommonBase sees the stored flag.
        /// </summary>
        public bool IsActive => !IsRevoked && !IsExpired;
    }
}
