/*
 * Plain profile data: a display name, Base64 avatar and role, plus a list of usernames.
 */
using System.Collections.Generic;

namespace GreenCord__Client_
{
    public class UserProfile
    {
        public string DisplayName { get; set; }
        public List<string> Usernames { get; set; }
        public string AvatarBase64 { get; set; }
        public string Role { get; set; }
    }
}
