/*
 * Stores threaded discussion messages and answers the thread views with hand-written SQL over the
 * DisplayOrder string. The queries treat DisplayOrder as blocks of 23 characters: its length
 * divided by 23 gives the depth, the first 23 characters name the thread root, and a shared prefix
 * marks descendants. GetTopLevelMessages lists the roots of a module, and GetThreadMessages takes
 * a root's prefix and returns the replies under it. GetSingleMessage first runs GetPrevMessageID
 * and GetNextMessageID, each of which loads the message twice through Find, and then inlines their
 * results into its own query.
 */
using System;
using System.Data;
using NHibernate.Criterion;
using Castle.ActiveRecord;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_Discussion")]
    public class Portal_Discussion : ActiveRecordBase
    {
        private int _itemID;
        private int _moduleID;
        private string _title;
        private DateTime _createdDate;
        private string _body;
        /// <summary>
        /// Position in the thread tree, held as text; every comparison and sort on it is character
        /// by character, not numeric.
        /// </summary>
        private string _displayOrder;
        private string _createdByUser;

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
        public string Title
        {
            get { return _title; }
            set { _title = value; }
        }

        [Property]
        public DateTime CreatedDate
        {
            get { return _createdDate; }
            set { _createdDate = value; }
        }

        [Property]
        public string Body
        {
            get { return _body; }
            set { _body = value; }
        }

        [Property]
        public string DisplayOrder
        {
            get { return _displayOrder; }
            set { _displayOrder = value; }
        }

        [Property]
        public string CreatedByUser
        {
            get { return _createdByUser; }
            set { _createdByUser = value; }
        }

        public static Portal_Discussion[] FindAll()
        {
            return (Portal_Discussion[]) ActiveRecordBase.FindAll(typeof (Portal_Discussion));
        }

        public static Portal_Discussion Find(int ItemID)
        {
            return (Portal_Discussion) ActiveRecordBase.FindByPrimaryKey(typeof (Portal_Discussion), ItemID);
        }

        public static Portal_Discussion[] FindByModuleID(int ModuleID)
        {
            return (Portal_Discussion[]) ActiveRecordBase.FindAll(typeof(Portal_Discussion), new Order[] { Order.Desc("ItemID") }, Expression.Eq("ModuleID", ModuleID));
        }

        public static DataSet GetTopLevelMessages(int ModuleID)
        {
            // Roots are rows where len/23 = 1, that is 23 to 45 characters; a 46-character reply
            // gives 2 and is left out. ChildCount counts rows whose DisplayOrder starts with this
            // row's trimmed value and takes 1 off for the row itself, so a root with two replies
            // shows 2. Parent is the first 23 characters, the value GetThreadMessages expects.
            // ModuleID is an int, so concatenating it adds only digits.
            SqlExecuteDataSet query = new SqlExecuteDataSet("select ItemID,DisplayOrder,left(DisplayOrder, 23) as Parent,(select count(*) -1  from Portal_Discussion Disc2 where left(Disc2.DisplayOrder,len(rtrim(Disc.DisplayOrder))) = Disc.DisplayOrder) as ChildCount,Title,CreatedByUser,CreatedDate from Portal_Discussion Disc where ModuleID= "+ModuleID+" and (len( DisplayOrder ) / 23 ) = 1 order by ItemID desc", typeof(Portal_Discussion));
            return (DataSet) ActiveRecordBase.ExecuteQuery(query);
        }

        public static DataSet GetThreadMessages(string parent)
        {
            // parent is meant to be a 23-character root prefix such as the Parent column above.
            // The length test drops the root row itself. Ordering by DisplayOrder puts each reply
            // right after its ancestors, because a child's value extends its parent's. Quotes in
            // parent are doubled before it enters the literal.
            SqlExecuteDataSet query = new SqlExecuteDataSet("select ItemID,DisplayOrder,Title,CreatedByUser,CreatedDate,Body from Portal_Discussion where left(DisplayOrder, 23) = '"+QuoteLiteral(parent)+"' and (len( DisplayOrder ) / 23 ) > 1 order by DisplayOrder", typeof (Portal_Discussion));
            return (DataSet) ActiveRecordBase.ExecuteQuery(query);
        }

        public static DataSet GetSingleMessage(int itemId)
        {
            // The previous and next IDs are worked out first, each by its own scalar query, and
            // inlined as numeric literals. The returned row therefore carries them as plain
            // columns, at the cost of several round trips besides this select.
            SqlExecuteDataSet query = new SqlExecuteDataSet("select ItemID,ModuleID,Title,CreatedByUser,CreatedDate,Body,DisplayOrder,"+GetPrevMessageID(itemId)+" as PrevMessageID,"+GetNextMessageID(itemId)+" as NextMessageID from Portal_Discussion where ItemID="+itemId,typeof (Portal_Discussion));
            return (DataSet) ActiveRecordBase.ExecuteQuery(query);
        }

        /// <summary>
        /// The previous message is the one with the nearest smaller DisplayOrder in the same
        /// module, which may belong to another thread; 0 when there is no earlier message.
        /// </summary>
        public static int GetPrevMessageID(int ItemID)
        {
             // The text comparison plus the descending sort make the first row, which is the
             // scalar result, the nearest smaller DisplayOrder in the same module.
             SqlExecuteScalar query = new SqlExecuteScalar("select ItemID from Portal_Discussion  where ModuleID="+GetModuleID(ItemID)+" and  DISPLAYORDER < '"+QuoteLiteral(GetDisplayOrder(ItemID))+"' order by DISPLAYORDER desc", typeof (Portal_Discussion));
            return Convert.ToInt32(ActiveRecordBase.ExecuteQuery(query));
        }

        /// <summary>
        /// Same as GetPrevMessageID in the other direction; 0 for the last message in the module.
        /// </summary>
        public static int GetNextMessageID(int ItemID)
        {
            
            // Ascending order makes the first row the nearest larger DisplayOrder.
            SqlExecuteScalar query = new SqlExecuteScalar("select ItemID from Portal_Discussion  where ModuleID="+GetModuleID(ItemID)+" and  DISPLAYORDER > '"+QuoteLiteral(GetDisplayOrder(ItemID))+"' order by DISPLAYORDER asc", typeof (Portal_Discussion));
            return Convert.ToInt32(ActiveRecordBase.ExecuteQuery(query));
        }

        public static string GetDisplayOrder(int ItemID)
        {
            // Loads the whole entity to read one field; the neighbour queries use the result as a
            // bound.
            Portal_Discussion dis = Find(ItemID);
            return dis.DisplayOrder;
        }

        public static int GetModuleID(int ItemID)
        {
            Portal_Discussion dis = Find(ItemID);
            return dis.ModuleID;
        }

        private static string QuoteLiteral(string value)
        {
            // Doubles each single quote so the value stays inside a SQL '...' literal, e.g.
            // O'Brien becomes O''Brien. A null passes through and concatenates as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        public static void Create(Portal_Discussion disc)
        {
            ActiveRecordBase.Create(disc);
        }

        public static void Save(Portal_Discussion disc)
        {
            ActiveRecordBase.Save(disc);
        }

        public static void Delete(Portal_Discussion disc)
        {
            ActiveRecordBase.Delete(disc);
        }

        public static void DeleteAll()
        {
            // Clears the whole table, threads of every module included.
            ActiveRecordBase.DeleteAll(typeof (Portal_Discussion));
        }

        public static void Update(Portal_Discussion disc)
        {
            ActiveRecordBase.Update(disc);
        }
    }
}
