/*
 * Maps the Portal_HtmlText table, which holds one row of content per module: desktop HTML and
 * separate mobile summary and detail text. ModuleID is the primary key itself, so there is no item
 * ID and no per-module list finder. Find(ModuleID) loads a module's content directly, and the
 * other helpers forward to ActiveRecordBase.
 */
using Castle.ActiveRecord;
using NHibernate.Criterion;

namespace ASPNET.StarterKit.Portal.Model
{
    [ActiveRecord("Portal_HtmlText")]
    public class Portal_HtmlText : ActiveRecordBase
    {
        private int _moduleID;
        private string _desktopHtml;
        private string _mobileSummary;
        private string _mobileDetails;

        /// <summary>
        /// The module's ID doubles as the key, so a module has at most one row here, and Create
        /// with an existing ModuleID clashes with that row.
        /// </summary>
        [PrimaryKey(PrimaryKeyType.Assigned)]
        public int ModuleID
        {
            get { return _moduleID; }
            set { _moduleID = value; }
        }

        [Property]
        public string DesktopHtml
        {
            get { return _desktopHtml; }
            set { _desktopHtml = value; }
        }

        [Property]
        public string MobileSummary
        {
            get { return _mobileSummary; }
            set { _mobileSummary = value; }
        }

        [Property]
        public string MobileDetails
        {
            get { return _mobileDetails; }
            set { _mobileDetails = value; }
        }
       
        public static Portal_HtmlText[] FindAll()
        {
            return (Portal_HtmlText[]) ActiveRecordBase.FindAll(typeof (Portal_HtmlText));
        }

        /// <summary>
        /// Lookup by primary key, which here is the module, not an item.
        /// </summary>
        public static Portal_HtmlText Find(int ModuleID)
        {
            return (Portal_HtmlText)ActiveRecordBase.FindByPrimaryKey(typeof (Portal_HtmlText), ModuleID);
        }
       
        public static void Create(Portal_HtmlText html)
        {
            ActiveRecordBase.Create(html);
        }

        public static void Save(Portal_HtmlText html)
        {
            ActiveRecordBase.Save(html);
        }

        public static void Delete(Portal_HtmlText html)
        {
            ActiveRecordBase.Delete(html);
        }

        /// <summary>
        /// Wipes the content of every module at once.
        /// </summary>
        public static void DeleteAll()
        {
            ActiveRecordBase.DeleteAll(typeof (Portal_HtmlText));
        }

        public static void Update(Portal_HtmlText html)
        {
            ActiveRecordBase.Update(html);
        }
    }
}
