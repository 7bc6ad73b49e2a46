/*
 * Maps the Portal_Contacts table, where each row is a person entry with name, role, email and two
 * free contact fields, owned by a module through ModuleID. The static methods forward to
 * ActiveRecordBase and cast its results to this type. FindByModuleID is the per-module lister and
 * returns the newest ItemID first. ItemID is assigned by the caller, not generated, so it must be
 * set before Create.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Contacts")]
    public class Portal_Contact : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _createdByUser;
        private DateTime _createdDate;
        private string _name;
        private string _role;
        private string _email;
        private string _contact1;
        private string _contact2;

        /// <summary>
        /// The framework does not generate this value; Create sends whatever is in ItemID.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int ItemID
        {
            get { return _itemID; }
            set { _itemID = value; }
        }

        /// <summary>
        /// Owning module; the only column the finders filter on.
        /// </summary>
        [Property]
        public int ModuleID
        {
            get { return _moduleID; }
            set { _moduleID = value; }
        }

        [Property]
        public string CreatedByUser
        {
            get { return _createdByUser; }
            set { _createdByUser = value; }
        }

        [Property]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; }
        }

        [Property]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [Property]
        public string Role
        {
            get { return _role; }
            set { _role = value; }
        }

        [Property]
        public string Email
        {
            get { return _email; }
            set { _email = value; }
        }

        [Property]
        public string Contact1
        {
            get { return _contact1; }
            set { _contact1 = value; }
        }

        [Property]
        public string Contact2
        {
            get { return _contact2; }
            set { _contact2 = value; }
        }

        /// <summary>
        /// Returns contacts of every module, in no set order.
        /// </summary>
        public static Portal_Contact[] FindAll()
        {
            return (Portal_Contact[]) ActiveRecordBase.FindAll(typeof (Portal_Contact));
        }

        public static Portal_Contact Find(int ItemID)
        {
            return (Portal_Contact) ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Contact), ItemID);
        }

        public static Portal_Contact[] FindByModuleID(int ModuleID)
        { 
           // Exact match on ModuleID, highest ItemID first: items 2, 9 and 4 come back as 9, 4, 2.
           // No match gives an empty array.
           return (Portal_Contact[]) ActiveRecordBase.FindAll(typeof(Portal_Contact), new Order[] { Order.Desc("ItemID") }, Expression.Eq("ModuleID", ModuleID));
        }

        public static void Create(Portal_Contact cont)
        {
            ActiveRecordBase.Create(cont);
        }

        /// <summary>
        /// Save lets the framework decide between insert and update, whereas Create and Update each
        /// do one of them.
        /// </summary>
        public static void Save(Portal_Contact cont)
        {
            ActiveRecordBase.Save(cont);
        }

        public static void Delete(Portal_Contact cont)
        {
            ActiveRecordBase.Delete(cont);
        }

        /// <summary>
        /// Empties the whole table across all modules.
        /// </summary>
        public static void DeleteAll()
        {
            ActiveRecordBase.DeleteAll(typeof (Portal_Contact));
        }

        public static void Update(Portal_Contact cont)
        {
            ActiveRecordBase.Update(cont);
        }
    }
}
