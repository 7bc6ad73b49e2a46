/*
 * Maps the Portal_Events table, whose rows are module-owned event entries with a title, a
 * where-and-when text, a description and an expiry date. Static helpers wrap ActiveRecordBase
 * lookups and writes and cast the results to this type. FindByModuleID gives one module's events
 * with the highest ItemID first. Keys are assigned by the caller.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Events")]
    public class Portal_Event : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _createdByUser;
        private DateTime _createdDate;
        private string _title;
        private string _whereWhen;
        private string _description;
        private DateTime _expireDate;

        /// <summary>
        /// Assigned key: ItemID must be filled in before Create; the framework will not pick one.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int ItemID
        {
            get { return _itemID; }
            set { _itemID = value; }
        }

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
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [Property]
        public string WhereWhen
        {
            get { return _whereWhen; }
            set { _whereWhen = value; }
        }

        [Property]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// Stored only; no finder in this class filters on it, so expired events still come back
        /// from FindAll and FindByModuleID.
        /// </summary>
        [Property]
        public DateTime ExpireDate
        {
            get { return _expireDate; }
            set { _expireDate = value; }
        }

        public static Portal_Event[] FindAll()
        {
            return (Portal_Event[]) ActiveRecordBase.FindAll(typeof(Portal_Event));
        }

        public static Portal_Event Find(int ItemID)
        {
            return (Portal_Event)ActiveRecordBase.FindByPrimaryKey(typeof(Portal_Event), ItemID);
        }

        public static Portal_Event[] FindByModuleID(int ModuleID)
        {
            // Filters on ModuleID and sorts by ItemID descending, so items 1, 8 and 5 come back as
            // 8, 5, 1.
            return (Portal_Event[]) ActiveRecordBase.FindAll(typeof (Portal_Event), new Order[]{Order.Desc("ItemID")}, Expression.Eq("ModuleID", ModuleID));
        }

        public static void Create(Portal_Event even)
        {
            ActiveRecordBase.Create(even);
        }

        public static void Save(Portal_Event even)
        {
            // Save may insert or update, whereas Create only inserts and Update only writes an
            // existing row.
            ActiveRecordBase.Save(even);
        }

        public static void Delete(Portal_Event even)
        {
            ActiveRecordBase.Delete(even);
        }

        public static void DeleteAll()
        {
            // Removes every event across all modules.
            ActiveRecordBase.DeleteAll(typeof (Portal_Event));
        }

        public static void Update(Portal_Event even)
        {
            ActiveRecordBase.Update(even);
        }
    }
}
