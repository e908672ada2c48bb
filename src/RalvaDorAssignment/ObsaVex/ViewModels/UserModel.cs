using ObsaVex.DBModels;

namespace ObsaVex.ViewModels
{
    /// <summary>
    /// A user as the API shows it, without password, hash or salt
    /// </summary>
    public class UserModel : CommonBase<long>
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? CompanyName { get; set; }
        public string? Title { get; set; }
        public string? Gender { get; set; }
        public string? Email { get; set; }
    }

    /// <summary>
    /// The user that a JWT carries
    /// </summary>
    public class UserTokenModel
    {
        public long Id { get; set; }
        public string? Email { get; set; }
        public int RoleId { get; set; }
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
    }
}
