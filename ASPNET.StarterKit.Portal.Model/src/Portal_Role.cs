/*
 * Maps the Portal_Roles table, with each role tied to a portal through PortalID and linked to
 * users through the Portal_UserRoles join table. The Users list is filled by the framework from
 * that table but is not the side that writes it. Static helpers forward to ActiveRecordBase, and
 * FindByPortalID lists one portal's roles.
 */
using System.Collections;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using NHibernate;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Roles")]
    public class Portal_Role : ActiveRecordBase
    {
        private int _roleID;
        private int _portalID;
        private string _roleName;
        private IList _users;

        /// <summary>
        /// RoleID is assigned, not generated, so set it before Create.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int RoleID
        {
            get { return _roleID; }
            set { _roleID = value; }
        }

        /// <summary>
        /// Portal that owns the role; FindByPortalID matches it exactly.
        /// </summary>
        [Property]
        public int PortalID
        {
            get { return _portalID; }
            set { _portalID = value; }
        }

        [Property]
        public string RoleName
        {
            get { return _roleName; }
            set { _roleName = value; }
        }

        /// <summary>
        /// Both sides map the same join table. This side is the inverse one: membership rows are
        /// written through the user's Roles list, so keep that list in step with this one.
        /// </summary>
        [HasAndBelongsToMany(typeof(Portal_User), Table="Portal_UserRoles", ColumnKey="RoleID", ColumnRef="UserID", Inverse=true)]
        public IList Users
        {
            get { return _users; }
            set { _users = value;} 
        }

        public static Portal_Role[] FindAll()
        {
            return (Portal_Role[]) ActiveRecordBase.FindAll(typeof (Portal_Role));
        }

        public static Portal_Role Find(int RoleID)
        {
            return (Portal_Role)ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Role), RoleID);
        }

        public static Portal_Role[] FindByPortalID(int PortalID)
        {
            // No ordering is requested, so roles come back in whatever order the database returns;
            // a portal with no roles gives an empty array.
            return (Portal_Role[]) ActiveRecordBase.FindAll(typeof (Portal_Role), Expression.Eq("PortalID", PortalID));
        }

        public static void Create(Portal_Role role)
        {
            ActiveRecordBase.Create(role);
        }

        public static void Save(Portal_Role role)
        {
            ActiveRecordBase.Save(role);
        }

        public static void Delete(Portal_Role role)
        {
            ActiveRecordBase.Delete(role);
        }

        public static void DeleteAll()
        {
            // Removes every role of every portal.
            ActiveRecordBase.DeleteAll(typeof (Portal_Role));
        }

        public static void Update(Portal_Role role)
        {
            ActiveRecordBase.Update(role);
        }

    }
}
