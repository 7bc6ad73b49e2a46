/*
 * Maps the Portal_Announcements table to an ActiveRecord entity and wraps the framework's static
 * finders and persistence calls in typed methods. Each row belongs to one module through ModuleID,
 * and FindByModuleID is the usual way to load a module's list with the highest ItemID first. The
 * key is assigned rather than generated, so a caller fills ItemID before calling Create. The
 * static helpers only forward to ActiveRecordBase and cast its untyped results to this class.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Announcements")]
    public class Portal_Announcement : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _createdByUser;
        private DateTime _createdDate;
        private string _title;
        private string _moreLink;
        private string _mobileMoreLink;
        private DateTime _expireDate;
        private string _description;

        /// <summary>
        /// Assigned key: the framework inserts whatever ItemID holds, so a zero or a repeated value
        /// goes to the database unchanged.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int ItemID
        {
            get { return _itemID; }
            set { _itemID = value; }
        }

        /// <summary>
        /// Module that owns the row; FindByModuleID matches on this column exactly.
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
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [Property]
        public string MoreLink
        {
            get { return _moreLink; }
            set { _moreLink = value; }
        }

        [Property]
        public string MobileMoreLink
        {
            get { return _mobileMoreLink; }
            set { _mobileMoreLink = value; }
        }

        [Property]
        public DateTime ExpireDate
        {
            get { return _expireDate; }
            set { _expireDate = value; }
        }

        [Property]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        /// <summary>
        /// No filter and no ordering, so announcements of every module come back together.
        /// </summary>
        public static Portal_Announcement[] FindAll()
        {
        
            return (Portal_Announcement[]) ActiveRecordBase.FindAll(typeof (Portal_Announcement));
        }

        public static Portal_Announcement Find(int ItemID)
        {
            
            return (Portal_Announcement) ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Announcement), ItemID);
        }

        public static Portal_Announcement[] FindByModuleID(int ModuleID)
        {
            // Sorted by ItemID descending, so items 3, 7 and 5 come back as 7, 5, 3. A module with
            // no rows gives an empty array.
            return (Portal_Announcement[]) ActiveRecordBase.FindAll(typeof(Portal_Announcement), new Order[] { Order.Desc("ItemID") }, Expression.Eq("ModuleID", ModuleID));
        }

        public static void Create(Portal_Announcement anno)
        {
            ActiveRecordBase.Create(anno);
        }

        /// <summary>
        /// Create always inserts and Update writes an existing row, while Save leaves the choice
        /// between the two to the framework.
        /// </summary>
        public static void Save(Portal_Announcement anno)
        {
            ActiveRecordBase.Save(anno);
        }

        public static void Delete(Portal_Announcement anno)
        {
            ActiveRecordBase.Delete(anno);
        }

        /// <summary>
        /// Removes every announcement in every module, not just one module's rows.
        /// </summary>
        public static void DeleteAll()
        {
            ActiveRecordBase.DeleteAll(typeof (Portal_Announcement));
        }

        public static void Update(Portal_Announcement anno)
        {
            ActiveRecordBase.Update(anno);
        }
    }
}
