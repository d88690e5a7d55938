/*
 * String constants for Facebook permission names, including email under the name UserEmail.
 */
namespace ObleNia.Social
{
    public static class FacebookPermissions
    {
        public const string PublicProfile = "public_profile";
        public const string UserFriends   = "user_friends";
        public const string UserLocation  = "user_location";
        public const string UserEmail     = "email";
    }
}
