/*
 * Plain data holder for one user's nickname, display name, Base64 avatar and role.
 */
namespace GreenCord__Client_
{
    public class User
    {
        public string Nickname { get; set; }
        public string DisplayName { get; set; }
        public string AvatarBase64 { get; set; }
        public string Role { get; set; }
    }
}
