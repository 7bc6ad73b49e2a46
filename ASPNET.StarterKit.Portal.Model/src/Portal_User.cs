/*
 * Maps the Portal_Users table and the user side of the user-role link stored in Portal_UserRoles.
 * Besides the ActiveRecordBase wrappers, it offers lookups by email and a Login method that runs
 * caller-built criteria and returns the matched user's name. UserID is assigned by the caller
 * rather than generated. Role membership is changed through Roles, since that list is the side
 * that writes the join rows.
 */
using System.Collections;
using NHibernate;
using NHibernate.Criterion;
using Castle.ActiveRecord;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Users")]
    public class Portal_User : ActiveRecordBase
    {
        private int _userID;
        private string _name;
        private string _password;
        private string _email;
        private IList _roles;

        /// <summary>
        /// Assigned key: UserID has to be set before Create.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int UserID
        {
            get { return _userID; }
            set { _userID = value; }
        }

        [Property]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Property]
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }

        [Property]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }
        
        /// <summary>
        /// Mirrors Portal_Role.Users over the same join table with the key columns swapped; this
        /// side writes the membership rows.
        /// </summary>
        [HasAndBelongsToMany(typeof(Portal_Role), Table="Portal_UserRoles", ColumnKey="UserID", ColumnRef="RoleID")]
        public IList Roles
        {
            get { return _roles; }
            set { _roles = value;} 
        }

        public static Portal_User[] FindAll()
        {
            return (Portal_User[]) ActiveRecordBase.FindAll(typeof (Portal_User));
        }

        public static Portal_User Find(int UserID)
        {
            return (Portal_User) ActiveRecordBase.FindByPrimaryKey(typeof (Portal_User), UserID);
        }

        public static Portal_User[] FindByEmail(string Email)
        {
            // All users with exactly this email; several can match, and none gives an empty array.
            return (Portal_User[]) ActiveRecordBase.FindAll(typeof (Portal_User), Expression.Eq("Email", Email));
        }

        public static Portal_User FindOneByEmail(string Email)
        {
            // Expects at most one match and returns it as a single user.
            return (Portal_User)ActiveRecordBase.FindOne(typeof (Portal_User), Expression.Eq("Email", Email));
        }

        public static void Create(Portal_User user)
        {
            ActiveRecordBase.Create(user);
        }

        public static void Save(Portal_User user)
        {
            ActiveRecordBase.Save(user);
        }

        public static void Delete(Portal_User user)
        {
            ActiveRecordBase.Delete(user);
        }

        public static void DeleteAll()
        {
            ActiveRecordBase.DeleteAll(typeof (Portal_User));
        }

        public static void Update(Portal_User user)
        {
            ActiveRecordBase.Update(user);
        }
        
        /// <summary>
        /// Instance method that ignores this instance; the caller supplies every criterion, such as
        /// email and password equality. The name of the single matching user is returned, and any
        /// failure in the lookup or in reading Name yields string.Empty.
        /// </summary>
        public string Login(ICriterion[] c)
        {
            try
            {
                Portal_User u = (Portal_User)ActiveRecordBase.FindOne(typeof (Portal_User), c);
                return u.Name;
            } 
            catch
            {
                return string.Empty;
            }
        }
    }
}
