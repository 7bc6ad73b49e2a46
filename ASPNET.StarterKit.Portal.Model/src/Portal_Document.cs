/*
 * Maps the Portal_Documents table, whose rows describe a module's documents. A row holds either a
 * link in FileNameUrl or the file bytes in Content along with their type and size. Rows belong to
 * a module through ModuleID and are listed per module with the highest ItemID first. The static
 * helpers forward to ActiveRecordBase and cast its results, and ItemID is supplied by the caller
 * because the key is assigned.
 */
using System;
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Documents")]
    public class Portal_Document : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _createdByUser;
        private DateTime _createdDate;
        private string _fileNameUrl;
        private string _fileFriendlyName;
        private string _category;
        private byte[] _content;
        private string _contentType;
        private int _contentSize;

        /// <summary>
        /// The key is not generated; set it before Create or the row is inserted with whatever
        /// value the field holds, 0 by default.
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
        public string FileNameUrl
        {
            get { return _fileNameUrl; }
            set { _fileNameUrl = value; }
        }

        [Property]
        public string FileFriendlyName
        {
            get { return _fileFriendlyName; }
            set { _fileFriendlyName = value; }
        }

        [Property]
        public string Category
        {
            get { return _category; }
            set { _category = value; }
        }

        /// <summary>
        /// Whole file body, mapped as a property, so it is read and written with the row itself.
        /// </summary>
        [Property]
        public byte[] Content
        {
            get { return _content; }
            set { _content = value; }
        }

        [Property]
        public string ContentType
        {
            get { return _contentType; }
            set { _contentType = value; }
        }

        /// <summary>
        /// Stored on its own column and not derived from Content here; set it alongside Content so
        /// the two agree, e.g. 2048 for a 2048-byte array.
        /// </summary>
        [Property]
        public int ContentSize
        {
            get { return _contentSize; }
            set { _contentSize = value; }
        }

        public static Portal_Document[] FindAll()
        {
            return (Portal_Document[]) ActiveRecordBase.FindAll(typeof (Portal_Document));
        }

        public static Portal_Document Find(int ItemID)
        {
            return (Portal_Document) ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Document), ItemID);
        }

        public static Portal_Document[] FindByModuleID(int ModuleID)
        {
            // Only rows with this exact ModuleID, newest ItemID first; an empty array when the
            // module has none.
            return (Portal_Document[]) ActiveRecordBase.FindAll(typeof (Portal_Document), new Order[]{Order.Desc("ItemID")}, Expression.Eq("ModuleID", ModuleID));
        }

        public static void Create(Portal_Document docu)
        {
            ActiveRecordBase.Create(docu);
        }

        public static void Save(Portal_Document docu)
        {
            ActiveRecordBase.Save(docu);
        }

        /// <summary>
        /// Delete removes one row, and its stored Content goes with it.
        /// </summary>
        public static void Delete(Portal_Document docu)
        {
            ActiveRecordBase.Delete(docu);
        }

        public static void DeleteAll()
        {
            // Deletes every document of every module.
            ActiveRecordBase.DeleteAll(typeof (Portal_Document));
        }

        public static void Update(Portal_Document docu)
        {
            ActiveRecordBase.Update(docu);
        }
    }
}
