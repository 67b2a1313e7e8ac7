using Dapper;
using web_trunk.Web.Framework.Models;

namespace web_trunk.Web.Framework.Website;

// users as 003's sign-up makes and reads them
public static class UsersFramework
{
    // a user's account as the users table holds it; the avatar and forum members have no column in it and stay empty
    public class User
    {
        public long UserID { get; set; }
        public string Username { get; set; }
        public string Description { get; set; }
        public DateTime LastOnline { get; set; }
        public int Status { get; set; }
        public bool IsBanned => Status != (int)AccountStatus.Ok;
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Title { get; set; }
        public long? OldForumId { get; set; }
        public string AvatarType { get; set; }
        public string AvatarColor { get; set; }
        public string BodyColors { get; set; }
        public long? EquippedBackAccessory { get; set; }
        public long? EquippedFaceAccessory { get; set; }
        public long? EquippedFrontAccessory { get; set; }
        public long? EquippedHairAccessory { get; set; }
        public long? EquippedHatAccessory { get; set; }
        public long? EquippedLeftArmAccessory { get; set; }
        public long? EquippedLeftLegAccessory { get; set; }
        public long? EquippedRightArmAccessory { get; set; }
        public long? EquippedRightLegAccessory { get; set; }
        public long? EquippedShirtAccessory { get; set; }
        public long? EquippedPantsAccessory { get; set; }
        public long? EquippedTShirtAccessory { get; set; }
        public long? EquippedNeckAccessory { get; set; }
        public long? EquippedWaistAccessory { get; set; }
        public long? EquippedGearAccessory { get; set; }
        public long? EquippedSkinAccessory { get; set; }

        public string GetUserDisplayName() => Username;
    }

    // a new user with the password hashed as the log-in checks it; returns its id
    public static long CreateUser(string username, string password)
    {
        using var conn = DatabaseFramework.connection;
        return conn.ExecuteScalar<long>("INSERT INTO users (username, passwordhash) VALUES (@username, @passwordhash) RETURNING id",
            new { username, passwordhash = HashFramework.Hash(password) });
    }

    public static User GetUserById(long userId)
    {
        using var conn = DatabaseFramework.connection;
        return conn.QueryFirstOrDefault<User>("SELECT id AS UserID, username, description, lastonline, status FROM users WHERE id = @userId", new { userId });
    }
}
