/*
 * Maps the Portal_Links table, where each row is a module-owned link with a desktop URL, a mobile
 * URL and a ViewOrder rank. Unlike the other item tables, both list finders sort by ViewOrder
 * ascending rather than by ItemID, so the stored rank decides display order. Static helpers
 * forward to ActiveRecordBase and cast the results. ItemID is assigned by the caller.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Links")]
    public class Portal_Link : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _createdByUser;
        private DateTime _createdDate;
        private string _title;
        private string _url;
        private string _mobileUrl;
        private int _viewOrder;
        private string _description;

        /// <summary>
        /// No generator: the value in ItemID at Create time becomes the key.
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
        public string Url
        {
            get { return _url; }
            set { _url = value; }
        }

        [Property]
        public string MobileUrl
        {
            get { return _mobileUrl; }
            set { _mobileUrl = value; }
        }

        /// <summary>
        /// Display rank used by both list finders; lower values come first.
        /// </summary>
        [Property]
        public int ViewOrder
        {
            get { return _viewOrder; }
            set { _viewOrder = value; }
        }

        [Property]
        public string Description
        {
            get { return _description; }
            set { _description = value; }
        }

        public static Portal_Link[] FindAll()
        {
            // All modules' links, sorted only by ViewOrder, so links of different modules
            // interleave.
            return (Portal_Link[]) ActiveRecordBase.FindAll(typeof (Portal_Link), new Order[] { Order.Asc("ViewOrder") });
        }

        public static Portal_Link Find(int ItemID)
        {
            return (Portal_Link)ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Link), ItemID);
        }

        public static Portal_Link[] FindByModuleID(int ModuleID)
        {
            // Ascending ViewOrder: ranks 3, 1 and 2 come back as 1, 2, 3. Rows with equal ranks
            // have no defined order between them.
            return (Portal_Link[]) ActiveRecordBase.FindAll(typeof (Portal_Link), new Order[] { Order.Asc("ViewOrder") }, Expression.Eq("ModuleID", ModuleID));
        }

        public static void Create(Portal_Link link)
        {
            ActiveRecordBase.Create(link);
        }

        public static void Save(Portal_Link link)
        {
            // Save leaves insert versus update to the framework; Create and Update each do one.
            ActiveRecordBase.Save(link);
        }

        public static void Delete(Portal_Link link)
        {
            ActiveRecordBase.Delete(link);
        }

        public static void DeleteAll()
        {
            // Deletes all links in every module.
            ActiveRecordBase.DeleteAll(typeof (Portal_Link));
        }

        public static void Update(Portal_Link link)
        {
            ActiveRecordBase.Update(link);
        }
    }
}
