/*
 * Registers AutoMapper maps in both directions among the user shapes and among the refresh-token
 * shapes. AutoMapper copies same-named properties and leaves the rest at their defaults. So
 * AddUser to AddUserModel yields null PasswordHash and PasswordSalt, which UserService fills in
 * afterwards, and User to UserTokenModel copies Id and Email.
 */
using AutoMapper;
using ObsaVex.DBModels;
using ObsaVex.ViewModels;

namespace ObsaVex.Mapper
{
    public class MappingProfile : Profile
    {
        public MappingProfile()
        {
            this.CreateMap<UserModel, User>();
            this.CreateMap<User, UserModel>();
            this.CreateMap<AddUser, User>();
            this.CreateMap<User, AddUser>();
            this.CreateMap<AddUserModel, User>();
            this.CreateMap<User, AddUserModel>();
            this.CreateMap<AddUserModel, AddUser>();
            this.CreateMap<AddUser, AddUserModel>();
            this.CreateMap<UserModel, AddUserModel>();
            this.CreateMap<AddUserModel, UserModel>();
            this.CreateMap<UserTokenModel, User>();
            this.CreateMap<User, UserTokenModel>();
            this.CreateMap<AddRefreshToken, RefreshToken>();
            this.CreateMap<RefreshToken, AddRefreshToken>();
            this.CreateMap<RefreshToken, RefreshTokenModel>();
            this.CreateMap<RefreshTokenModel, RefreshToken>();
        }
    }

}
