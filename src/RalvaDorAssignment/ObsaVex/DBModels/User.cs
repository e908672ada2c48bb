/*
 * User is the stored document and keeps both a plain Password field and PasswordHash/PasswordSalt;
 * AddUser is the create and update input, with only the plain password. AddUserModel adds the hash
 * and salt so UserService can write them after clearing Password. UserSignInModel is the sign-in
 * request, with Email and Password both required by validation.
 */
using System.ComponentModel.DataAnnotations;
namespace ObsaVex.DBModels
{
    public class User : CommonBase<long>
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? CompanyName { get; set; } = null!;
        public string? Title { get; set; }
        public string? Gender { get; set; }
        public string? Email { get; set; }
        public string? Password { get; set; }
        public byte[]? PasswordHash { get; set; }
        public byte[]? PasswordSalt { get; set; }
    }

    public class AddUser : CommonBase<long>
    {
        public string? FirstName { get; set; }
        public string? LastName { get; set; }
        public string? CompanyName { get; set; } = null!;
        public string? Title { get; set; }
        public string? Gender { get; set; }
        public string? Email { get; set; }
        public string? Password { get; set; }
    }
    public class AddUserModel : AddUser
    {

        public byte[]? PasswordHash { get; set; }
        public byte[]? PasswordSalt { get; set; }
    }
    
    public class UserSignInModel
    {
        [Required]
        public string Email { get; set; } = string.Empty;
        [Required]
        public string Password { get; set; } = string.Empty;
    }
}
