/*
 * Gives the portal's announcement, contact, discussion, document, event, HtmlText, link, role and
 * user records a two-layer access path, with a data-access interface and class and a service
 * interface and class for each record type. Each data-access class passes every call straight to
 * the static method of the same name on the matching model type from
 * ASPNET.StarterKit.Portal.Model, and that model type does the actual lookup and storage. Each
 * service class receives a data-access object in its constructor, keeps it in a readonly field and
 * forwards every call to it unchanged, so callers can swap the data layer by passing another
 * implementation. No state is shared between types, and nothing here requires calls in a
 * particular order. DiscussionService alone adds two DataSet queries that go to the model type
 * directly.
 */
namespace ASPNET.StarterKit.Portal.Service
{
    using System;
    using System.Data;
    using ASPNET.StarterKit.Portal.Model;
	#region Announcement
	/// <summary>
	/// Contract for the announcement data layer: reads by item ID, by module ID or all at once, and
	/// writes through separate Create, Save, Update and Delete calls plus a bulk DeleteAll.
	/// </summary>
	public interface IAnnouncementDataAccess
	{
		Portal_Announcement[] FindAll();
		Portal_Announcement Find(int ItemID);
		Portal_Announcement[] FindByModuleID(int ModuleID);
		void Create(Portal_Announcement anno);
		void Save(Portal_Announcement anno);
		void Delete(Portal_Announcement anno);
		void DeleteAll();
		void Update(Portal_Announcement anno);
	}
	/// <summary>
	/// Mirrors IAnnouncementDataAccess member for member, so a service implementation can pass each
	/// call through without adapting arguments or results.
	/// </summary>
	public interface IAnnouncementService
	{
		Portal_Announcement[] FindAll();
		Portal_Announcement Find(int ItemID);
		Portal_Announcement[] FindByModuleID(int ModuleID);
		void Create(Portal_Announcement anno);
		void Save(Portal_Announcement anno);
		void Delete(Portal_Announcement anno);
		void DeleteAll();
		void Update(Portal_Announcement anno);
	}
	/// <summary>
	/// Declared directly in the Service namespace, like the role and user data-access classes,
	/// while the contact, discussion, document, event, HtmlText and link data-access classes sit in
	/// the nested DataAccess namespace.
	/// </summary>
	public class AnnouncementDataAccess: IAnnouncementDataAccess
	{
		/// <summary>
		/// Each member is a one-line pass-through to the static Portal_Announcement method of the
		/// same name. Results, including whatever Find gives for an unknown ID, come back exactly
		/// as the model returns them.
		/// </summary>
		public Portal_Announcement[] FindAll() {return Portal_Announcement.FindAll();}
		public Portal_Announcement Find(int ItemID) {return Portal_Announcement.Find(ItemID);}
		public Portal_Announcement[] FindByModuleID(int ModuleID) {return Portal_Announcement.FindByModuleID(ModuleID);}
		public void Create(Portal_Announcement anno) {Portal_Announcement.Create(anno);}
		public void Save(Portal_Announcement anno) {Portal_Announcement.Save(anno);}
		public void Delete(Portal_Announcement anno) {Portal_Announcement.Delete(anno);}
		public void DeleteAll() {Portal_Announcement.DeleteAll();}
		public void Update(Portal_Announcement anno) {Portal_Announcement.Update(anno);}
    }
    #endregion
	/// <summary>
	/// Named AnnounceService but implements IAnnouncementService, so code typed against the
	/// interface reaches these members under the interface's names.
	/// </summary>
	public class AnnounceService : IAnnouncementService
	{
		/// <summary>
		/// Set once by the constructor and never reassigned; every method below goes through it.
		/// </summary>
		private readonly IAnnouncementDataAccess Anno;
		/// <summary>
		/// The argument is stored without a null check, so a null data layer is accepted here and
		/// the first method call then throws NullReferenceException.
		/// </summary>
		public AnnounceService(IAnnouncementDataAccess anno){Anno = anno;}
		public Portal_Announcement[] FindAll() {return Anno.FindAll();}
		public Portal_Announcement Find(int ItemID) {return Anno.Find(ItemID);}
		public Portal_Announcement[] FindByModuleID(int ModuleID) {return Anno.FindByModuleID(ModuleID);}
		/// <summary>
		/// Create, Save, Update and Delete stay separate calls all the way down to the model, so
		/// the caller decides which one applies; this class never chooses between them.
		/// </summary>
		public void Create(Portal_Announcement anno) {Anno.Create(anno);}
		public void Save(Portal_Announcement anno) {Anno.Save(anno);}
		public void Delete(Portal_Announcement anno) {Anno.Delete(anno);}
		public void DeleteAll() {Anno.DeleteAll();}
		public void Update(Portal_Announcement anno) {Anno.Update(anno);}
	}
    #region Contact Moduler
    /// <summary>
    /// Contact data contract with the same member set as the announcement one: item lookup, module
    /// lookup, all records, and the individual and bulk write calls.
    /// </summary>
    public interface IContactDataAccess
    {
        Portal_Contact[] FindAll();
        Portal_Contact Find(int ItemID);
        Portal_Contact[] FindByModuleID(int ModuleID);
        void Create(Portal_Contact cont);
        void Save(Portal_Contact cont);
        void Delete(Portal_Contact cont);
        void DeleteAll();
        void Update(Portal_Contact cont);
    }
    /// <summary>
    /// Lists Find before FindAll, unlike the data-access interface; member order makes no
    /// difference to implementers or callers.
    /// </summary>
    public interface IContactService
    {
        Portal_Contact Find(int ItemID);
        Portal_Contact[] FindAll();
        Portal_Contact[] FindByModuleID(int ModuleID);
        void Create(Portal_Contact cont);
        void Save(Portal_Contact cont);
        void Delete(Portal_Contact cont);
        void DeleteAll();
        void Update(Portal_Contact cont);
    }
    namespace DataAccess
    {
    /// <summary>
    /// Because this class sits in the nested DataAccess namespace, its full name carries the extra
    /// DataAccess segment, and code outside must import or qualify it. ContactService never names
    /// it, only the outer IContactDataAccess interface.
    /// </summary>
    public class ContactDataAccess : IContactDataAccess
    {
        /// <summary>
        /// Each method hands the call to the static Portal_Contact method of the same name.
        /// </summary>
        public Portal_Contact[] FindAll() { return Portal_Contact.FindAll(); }
        public Portal_Contact Find(int ItemID) { return Portal_Contact.Find(ItemID); }
        public Portal_Contact[] FindByModuleID(int ModuleID) { return Portal_Contact.FindByModuleID(ModuleID); }
        public void Create(Portal_Contact cont) { Portal_Contact.Create(cont); }
        public void Save(Portal_Contact cont) { Portal_Contact.Save(cont); }
        public void Delete(Portal_Contact cont) { Portal_Contact.Delete(cont); }
        public void DeleteAll() { Portal_Contact.DeleteAll(); }
        public void Update(Portal_Contact cont) { Portal_Contact.Update(cont); }
    }
    }
    /// <summary>
    /// Holds no state beyond the injected data layer, so one instance can serve any number of
    /// calls.
    /// </summary>
    public class ContactService : IContactService
    {
        /// <summary>
        /// Readonly, so the data layer chosen at construction stays for the life of the service.
        /// </summary>
        private readonly IContactDataAccess Cont;
        public ContactService(IContactDataAccess cont) { Cont = cont; }
        public Portal_Contact Find(int ItemID) { return Cont.Find(ItemID); }
        public Portal_Contact[] FindAll() { return Cont.FindAll(); }
        public Portal_Contact[] FindByModuleID(int ModuleID) { return Cont.FindByModuleID(ModuleID); }
        public void Create(Portal_Contact cont) { Cont.Create(cont); }
        public void Save(Portal_Contact cont) { Cont.Save(cont); }
        public void Delete(Portal_Contact cont) { Cont.Delete(cont); }
        public void DeleteAll() { Cont.DeleteAll(); }
        public void Update(Portal_Contact cont) { Cont.Update(cont); }
    }
    #endregion
    #region Discussion
    /// <summary>
    /// Discussion data contract; it has no thread or top-level message queries, which exist only on
    /// DiscussionService.
    /// </summary>
    public interface IDiscussionDataAccess
    {
        Portal_Discussion[] FindAll();
        Portal_Discussion Find(int ItemID);
        Portal_Discussion[] FindByModuleID(int ModuleID);
        void Create(Portal_Discussion disc);
        void Save(Portal_Discussion disc);
        void Delete(Portal_Discussion disc);
        void DeleteAll();
        void Update(Portal_Discussion disc);
    }
    /// <summary>
    /// Declares only the find and write members. GetTopLevelMessages and GetThreadMessages are not
    /// on this interface, so callers holding an IDiscussionService reference cannot reach them
    /// without the concrete type.
    /// </summary>
    public interface IDiscussionService
    {
        Portal_Discussion Find(int ItemID);
        Portal_Discussion[] FindAll();
        Portal_Discussion[] FindByModuleID(int ModuleID);
        void Create(Portal_Discussion disc);
        void Save(Portal_Discussion disc);
        void Delete(Portal_Discussion disc);
        void DeleteAll();
        void Update(Portal_Discussion disc);
    }
    namespace DataAccess
    {
    /// <summary>
    /// Forwards each call to the static Portal_Discussion member of the same name.
    /// </summary>
    public class DiscussionDataAccess : IDiscussionDataAccess
    {
        public Portal_Discussion[] FindAll() { return Portal_Discussion.FindAll(); }
        public Portal_Discussion Find(int ItemID) { return Portal_Discussion.Find(ItemID); }
        public Portal_Discussion[] FindByModuleID(int ModuleID) { return Portal_Discussion.FindByModuleID(ModuleID); }
        public void Create(Portal_Discussion disc) { Portal_Discussion.Create(disc); }
        public void Save(Portal_Discussion disc) { Portal_Discussion.Save(disc); }
        public void Delete(Portal_Discussion disc) { Portal_Discussion.Delete(disc); }
        public void DeleteAll() { Portal_Discussion.DeleteAll(); }
        public void Update(Portal_Discussion disc) { Portal_Discussion.Update(disc); }
    }
    }
    public class DiscussionService : IDiscussionService
    {
        /// <summary>
        /// Assigned only by the one-argument constructor.
        /// </summary>
        private readonly IDiscussionDataAccess Disc;
        public DiscussionService(IDiscussionDataAccess disc) { Disc = disc; }
        /// <summary>
        /// Leaves Disc at its default of null. GetTopLevelMessages and GetThreadMessages never read
        /// Disc, so they behave the same whichever constructor built the instance.
        /// </summary>
        public DiscussionService() { }
        public Portal_Discussion Find(int ItemID) { return Disc.Find(ItemID); }
        public Portal_Discussion[] FindAll() { return Disc.FindAll(); }
        public Portal_Discussion[] FindByModuleID(int ModuleID) { return Disc.FindByModuleID(ModuleID); }
        /// <summary>
        /// Calls Portal_Discussion directly rather than Disc, so the data layer passed to the
        /// constructor plays no part in this query. The result is a DataSet rather than an array of
        /// model objects.
        /// </summary>
        public DataSet GetTopLevelMessages(int ModuleID) { return Portal_Discussion.GetTopLevelMessages(ModuleID); }
        /// <summary>
        /// Takes the parent as a string rather than an int and passes it unchanged to the model's
        /// static query; like the method above, it bypasses Disc.
        /// </summary>
        public DataSet GetThreadMessages(string parent) { return Portal_Discussion.GetThreadMessages(parent); }
        public void Create(Portal_Discussion disc) { Disc.Create(disc); }
        public void Save(Portal_Discussion disc) { Disc.Save(disc); }
        public void Delete(Portal_Discussion disc) { Disc.Delete(disc); }
        public void DeleteAll() { Disc.DeleteAll(); }
        public void Update(Portal_Discussion disc) { Disc.Update(disc); }
    }
    #endregion
    #region Document
    /// <summary>
    /// Document data contract, with the same member set as the other module-scoped content types.
    /// </summary>
    public interface IDocumentDataAccess
    {
        Portal_Document[] FindAll();
        Portal_Document Find(int ItemID);
        Portal_Document[] FindByModuleID(int ModuleID);
        void Create(Portal_Document docu);
        void Save(Portal_Document docu);
        void Delete(Portal_Document docu);
        void DeleteAll();
        void Update(Portal_Document docu);
    }
    /// <summary>
    /// Service-side mirror of IDocumentDataAccess, so DocumentService can forward each member one
    /// to one.
    /// </summary>
    public interface IDocumentService
    {
        Portal_Document Find(int ItemID);
        Portal_Document[] FindAll();
        Portal_Document[] FindByModuleID(int ModuleID);
        void Create(Portal_Document docu);
        void Save(Portal_Document docu);
        void Delete(Portal_Document docu);
        void DeleteAll();
        void Update(Portal_Document docu);
    }
    namespace DataAccess
    {
    /// <summary>
    /// Lives in the nested DataAccess namespace and forwards every call to the static
    /// Portal_Document member of the same name.
    /// </summary>
    public class DocumentDataAccess : IDocumentDataAccess
    {
        public Portal_Document[] FindAll() { return Portal_Document.FindAll(); }
        public Portal_Document Find(int ItemID) { return Portal_Document.Find(ItemID); }
        public Portal_Document[] FindByModuleID(int ModuleID) { return Portal_Document.FindByModuleID(ModuleID); }
        public void Create(Portal_Document docu) { Portal_Document.Create(docu); }
        public void Save(Portal_Document docu) { Portal_Document.Save(docu); }
        public void Delete(Portal_Document docu) { Portal_Document.Delete(docu); }
        public void DeleteAll() { Portal_Document.DeleteAll(); }
        public void Update(Portal_Document docu) { Portal_Document.Update(docu); }
    }
    }
    /// <summary>
    /// The constructor argument alone decides where documents are read from and written to; the
    /// methods add no logic of their own.
    /// </summary>
    public class DocumentService : IDocumentService
    {
        private readonly IDocumentDataAccess Docu;
        public DocumentService(IDocumentDataAccess docu) { Docu = docu; }
        public Portal_Document Find(int ItemID) { return Docu.Find(ItemID); }
        public Portal_Document[] FindAll() { return Docu.FindAll(); }
        public Portal_Document[] FindByModuleID(int ModuleID) { return Docu.FindByModuleID(ModuleID); }
        public void Create(Portal_Document docu) { Docu.Create(docu); }
        public void Save(Portal_Document docu) { Docu.Save(docu); }
        public void Delete(Portal_Document docu) { Docu.Delete(docu); }
        public void DeleteAll() { Docu.DeleteAll(); }
        public void Update(Portal_Document docu) { Docu.Update(docu); }
    }
    #endregion
    #region Event
    /// <summary>
    /// Event data contract: lookups by item ID, by module ID or all at once, and the usual write
    /// calls.
    /// </summary>
    public interface IEventDataAccess {
        Portal_Event[] FindAll();
        Portal_Event Find(int ItemID);
        Portal_Event[] FindByModuleID(int ModuleID);
        void Create(Portal_Event even);
        void Save(Portal_Event even);
        void Delete(Portal_Event even);
        void DeleteAll();
        void Update(Portal_Event even);
    }
    /// <summary>
    /// Mirrors IEventDataAccess so each EventService member maps to exactly one data-layer member.
    /// </summary>
    public interface IEventService
    {
        Portal_Event Find(int ItemID);
        Portal_Event[] FindAll();
        Portal_Event[] FindByModuleID(int ModuleID);
        void Create(Portal_Event even);
        void Save(Portal_Event even);
        void Delete(Portal_Event even);
        void DeleteAll();
        void Update(Portal_Event even);
    }
    namespace DataAccess
    {
    /// <summary>
    /// Nested in the DataAccess namespace. Each member passes straight through to the static
    /// Portal_Event method of the same name.
    /// </summary>
    public class EventDataAccess : IEventDataAccess
    {
        #region IEventDataAccess Members
        public Portal_Event[] FindAll() { return Portal_Event.FindAll(); }
        public Portal_Event Find(int ItemID) { return Portal_Event.Find(ItemID); }
        public Portal_Event[] FindByModuleID(int ModuleID) { return Portal_Event.FindByModuleID(ModuleID); }
        public void Create(Portal_Event even) { Portal_Event.Create(even); }
        public void Save(Portal_Event even) { Portal_Event.Save(even); }
        public void Delete(Portal_Event even) { Portal_Event.Delete(even); }
        public void DeleteAll() { Portal_Event.DeleteAll(); }
        public void Update(Portal_Event even) { Portal_Event.Update(even); }
        #endregion
    }
    }
    public class EventService : IEventService
    {
        /// <summary>
        /// Differs from the methods' parameter name even only by case. C# names are case-sensitive,
        /// so inside the methods the lowercase even is the event argument and Even is this field.
        /// </summary>
        private readonly IEventDataAccess Even;
        public EventService(IEventDataAccess even) { Even = even; }
        public Portal_Event Find(int ItemID) { return Even.Find(ItemID); }
        public Portal_Event[] FindAll() { return Even.FindAll(); }
        public Portal_Event[] FindByModuleID(int ModuleID) { return Even.FindByModuleID(ModuleID); }
        /// <summary>
        /// Here even is the event supplied by the caller and Even is the stored data layer;
        /// swapping the two would not compile, since Portal_Event has no Create method taking no
        /// arguments on an instance...
        /// </summary>
        public void Create(Portal_Event even) { Even.Create(even); }
        public void Save(Portal_Event even) { Even.Save(even); }
        public void Delete(Portal_Event even) { Even.Delete(even); }
        public void DeleteAll() { Even.DeleteAll(); }
        public void Update(Portal_Event even) { Even.Update(even); }
    }
    #endregion
    #region HtmlText
    /// <summary>
    /// Unlike the other content contracts, Find takes a ModuleID rather than an ItemID, and there
    /// is no FindByModuleID; HtmlText records are reached by module ID through Find itself.
    /// </summary>
    public interface IHtmlTextDataAccess
    {
        Portal_HtmlText[] FindAll();
        Portal_HtmlText Find(int ModuleID);
        void Create(Portal_HtmlText html);
        void Save(Portal_HtmlText html);
        void Delete(Portal_HtmlText html);
        void DeleteAll();
        void Update(Portal_HtmlText html);
    }
    /// <summary>
    /// Mirrors IHtmlTextDataAccess, including the module-keyed Find and the missing FindByModuleID.
    /// </summary>
    public interface IHtmlTextService
    {
        Portal_HtmlText Find(int ModuleID);
        Portal_HtmlText[] FindAll();
        void Create(Portal_HtmlText html);
        void Save(Portal_HtmlText html);
        void Delete(Portal_HtmlText html);
        void DeleteAll();
        void Update(Portal_HtmlText html);
    }
    namespace DataAccess
    {
    public class HtmlTextDataAccess : IHtmlTextDataAccess
    {
        #region IHtmlTextDataAccess Members
        public Portal_HtmlText[] FindAll() { return Portal_HtmlText.FindAll(); }
        /// <summary>
        /// Passes the module ID straight to Portal_HtmlText.Find as the lookup key.
        /// </summary>
        public Portal_HtmlText Find(int ModuleID) { return Portal_HtmlText.Find(ModuleID); }
        public void Create(Portal_HtmlText html) { Portal_HtmlText.Create(html); }
        public void Save(Portal_HtmlText html) { Portal_HtmlText.Save(html); }
        public void Delete(Portal_HtmlText html) { Portal_HtmlText.Delete(html); }
        public void DeleteAll() { Portal_HtmlText.DeleteAll(); }
        public void Update(Portal_HtmlText html) { Portal_HtmlText.Update(html); }
        #endregion
    }
    }
    /// <summary>
    /// Forwards each call to the injected IHtmlTextDataAccess; like the other services it adds no
    /// checks.
    /// </summary>
    public class HtmlTextService : IHtmlTextService
    {
        private readonly IHtmlTextDataAccess Html;
        public HtmlTextService(IHtmlTextDataAccess html) { Html = html; }
        /// <summary>
        /// Callers must pass a module ID here, because that value is what the data layer's Find
        /// receives as its key.
        /// </summary>
        public Portal_HtmlText Find(int ModuleID) { return Html.Find(ModuleID); }
        public Portal_HtmlText[] FindAll() { return Html.FindAll(); }
        public void Create(Portal_HtmlText html) { Html.Create(html); }
        public void Save(Portal_HtmlText html) { Html.Save(html); }
        public void Delete(Portal_HtmlText html) { Html.Delete(html); }
        public void DeleteAll() { Html.DeleteAll(); }
        public void Update(Portal_HtmlText html) { Html.Update(html); }
    }
    #endregion
    #region Link
    /// <summary>
    /// Link data contract. FindAll is spelled normally here, while the service contract below names
    /// the same query FinaAll.
    /// </summary>
    public interface ILinkDataAccess
    {
        Portal_Link[] FindAll();
        Portal_Link Find(int ItemID);
        Portal_Link[] FindByModuleID(int ModuleID);
        void Create(Portal_Link link);
        void Save(Portal_Link link);
        void Delete(Portal_Link link);
        void DeleteAll();
        void Update(Portal_Link link);
    }
    namespace DataAccess
    {
    /// <summary>
    /// Nested in the DataAccess namespace and forwards every call to the static Portal_Link member
    /// of the same name.
    /// </summary>
    public class LinkDataAccess : ILinkDataAccess
    {
        #region ILinkDataAccess Members
        public Portal_Link[] FindAll() { return Portal_Link.FindAll(); }
        public Portal_Link Find(int ItemID) { return Portal_Link.Find(ItemID); }
        public Portal_Link[] FindByModuleID(int ModuleID) { return Portal_Link.FindByModuleID(ModuleID); }
        public void Create(Portal_Link link) { Portal_Link.Create(link); }
        public void Save(Portal_Link link) { Portal_Link.Save(link); }
        public void Delete(Portal_Link link) { Portal_Link.Delete(link); }
        public void DeleteAll() { Portal_Link.DeleteAll(); }
        public void Update(Portal_Link link) { Portal_Link.Update(link); }
        #endregion
    }
    }
    /// <summary>
    /// The all-records query is named FinaAll in this contract, so callers typed against
    /// ILinkService must use that name, not FindAll.
    /// </summary>
    public interface ILinkService
    {
        Portal_Link Find(int ItemID);
        Portal_Link[] FinaAll();
        Portal_Link[] FindByModuleID(int ModuleID);
        void Create(Portal_Link link);
        void Save(Portal_Link link);
        void Delete(Portal_Link link);
        void DeleteAll();
        void Update(Portal_Link link);
    }
    public class LinkService : ILinkService
    {
        /// <summary>
        /// Set once by the constructor; every member below goes through it.
        /// </summary>
        private readonly ILinkDataAccess Link;
        public LinkService(ILinkDataAccess link) { Link = link; }
        #region ILinkService Members
        public Portal_Link Find(int ItemID) { return Link.Find(ItemID); }
        /// <summary>
        /// Implements the interface's FinaAll by calling the data layer's FindAll, so the two names
        /// reach the same query.
        /// </summary>
        public Portal_Link[] FinaAll() { return Link.FindAll(); }
        public Portal_Link[] FindByModuleID(int ModuleID) { return Link.FindByModuleID(ModuleID); }
        public void Create(Portal_Link link) { Link.Create(link); }
        public void Save(Portal_Link link) { Link.Save(link); }
        public void Delete(Portal_Link link) { Link.Delete(link); }
        public void DeleteAll() { Link.DeleteAll(); }
        public void Update(Portal_Link link) { Link.Update(link); }
        #endregion
    }
    #endregion
    #region Role
    /// <summary>
    /// Role data contract: Find takes a RoleID, and the filtered lookup is by portal ID rather than
    /// by module ID.
    /// </summary>
    public interface IRoleDataAccess
    {
        Portal_Role[] FindAll();
        Portal_Role Find(int RoleID);
        Portal_Role[] FindByPortalID(int PortalID);
        void Create(Portal_Role role);
        void Save(Portal_Role role);
        void Delete(Portal_Role role);
        void DeleteAll();
        void Update(Portal_Role role);
    }
    /// <summary>
    /// Mirrors IRoleDataAccess, including FindByPortalID.
    /// </summary>
    public interface IRoleService
    {
        Portal_Role[] FindAll();
        Portal_Role Find(int RoleID);
        Portal_Role[] FindByPortalID(int PortalID);
        void Create(Portal_Role role);
        void Save(Portal_Role role);
        void Delete(Portal_Role role);
        void DeleteAll();
        void Update(Portal_Role role);
    }
    /// <summary>
    /// Declared directly in the Service namespace. Each member forwards to the static Portal_Role
    /// method of the same name.
    /// </summary>
    public class RoleDataAccess : IRoleDataAccess
    {
        #region IRoleDataAccess Members
        public Portal_Role[] FindAll() { return Portal_Role.FindAll(); }
        public Portal_Role Find(int RoleID) { return Portal_Role.Find(RoleID); }
        /// <summary>
        /// The portal ID goes unchanged to Portal_Role.FindByPortalID; any filtering happens there.
        /// </summary>
        public Portal_Role[] FindByPortalID(int PortalID) { return Portal_Role.FindByPortalID(PortalID); }
        public void Create(Portal_Role role) { Portal_Role.Create(role); }
        public void Save(Portal_Role role) { Portal_Role.Save(role); }
        public void Delete(Portal_Role role) { Portal_Role.Delete(role); }
        public void DeleteAll() { Portal_Role.DeleteAll(); }
        public void Update(Portal_Role role) { Portal_Role.Update(role); }
        #endregion
    }
    public class RoleService : IRoleService
    {
        /// <summary>
        /// The data layer every RoleService method forwards to; readonly, so it cannot change after
        /// construction.
        /// </summary>
        private readonly IRoleDataAccess RDA;
        /// <summary>
        /// Stores the argument without a null check, so a null data layer surfaces only when a
        /// method is first called.
        /// </summary>
        public RoleService(IRoleDataAccess rda) { RDA = rda; }
        #region IRoleService Members
        public Portal_Role[] FindAll() { return RDA.FindAll() ; }
        public Portal_Role Find(int RoleID) { return RDA.Find(RoleID); }
        public Portal_Role[] FindByPortalID(int PortalID) { return RDA.FindByPortalID(PortalID); }
        public void Create(Portal_Role role) { RDA.Create(role); }
        public void Save(Portal_Role role) { RDA.Save(role); }
        public void Delete(Portal_Role role) { RDA.Delete(role); }
        public void DeleteAll() { RDA.DeleteAll(); }
        public void Update(Portal_Role role) { RDA.Update(role); }
        #endregion
    }
    #endregion
	#region User
	/// <summary>
	/// User data contract with two email lookups: FindByEmail returns an array of matches, and
	/// FindOneByEmail returns a single user.
	/// </summary>
	public interface IUserDataAccess
	{
		Portal_User[] FindAll();
		Portal_User Find(int UserID);
		Portal_User [] FindByEmail(String Email);
		Portal_User FindOneByEmail(String Email);
		void Create(Portal_User user);
		void Save(Portal_User user);
		void Delete(Portal_User user);
		void DeleteAll();
		void Update(Portal_User user);
	}
	/// <summary>
	/// Same members as IUserDataAccess, with the email lookups listed last; order has no effect on
	/// implementers.
	/// </summary>
	public interface IUserService
	{
		Portal_User[] FindAll();
		Portal_User Find(int UserID);
		void Create(Portal_User user);
		void Save(Portal_User user);
		void Delete(Portal_User user);
		void DeleteAll();
		void Update(Portal_User user);
		Portal_User [] FindByEmail(String Email);
		Portal_User FindOneByEmail(String Email);
	}
	/// <summary>
	/// Declared in the outer namespace. Each member passes straight through to the static
	/// Portal_User method of the same name.
	/// </summary>
	public class UserDataAccess: IUserDataAccess
	{
		public Portal_User[] FindAll() {return Portal_User.FindAll();}
		public Portal_User Find(int UserID) {return Portal_User.Find(UserID);}
		/// <summary>
		/// The email string reaches the model untouched; any case or trimming rules for matching
		/// are up to Portal_User.
		/// </summary>
		public Portal_User [] FindByEmail(String Email) {return Portal_User.FindByEmail(Email);}
		public Portal_User FindOneByEmail(String Email) {return Portal_User.FindOneByEmail(Email);}
		public void Create(Portal_User user) {Portal_User.Create(user);}
		public void Save(Portal_User user) {Portal_User.Save(user);}
		public void Delete(Portal_User user) {Portal_User.Delete(user);}
		public void DeleteAll() {Portal_User.DeleteAll();}
		public void Update(Portal_User user) {Portal_User.Update(user);}
	}
	public class UserService : IUserService
	{
		/// <summary>
		/// The data layer every UserService method forwards to; set only in the constructor.
		/// </summary>
		private readonly IUserDataAccess UDA;
		/// <summary>
		/// No null check, so passing null here makes every later call throw NullReferenceException.
		/// </summary>
		public UserService(IUserDataAccess uda) {UDA = uda;}
		public Portal_User [] FindAll() {return UDA.FindAll();}
		public Portal_User Find(int UserID) { return UDA.Find(UserID);}
		public void Create(Portal_User user) {UDA.Create(user);}
		public void Save(Portal_User user) {UDA.Save(user);}
		public void Delete(Portal_User user) {UDA.Delete(user);}
		public void DeleteAll() {UDA.DeleteAll();}
		public void Update(Portal_User user) {UDA.Update(user);}
		/// <summary>
		/// Use FindByEmail when the caller needs every match as an array, and FindOneByEmail below
		/// when it wants a single Portal_User. Both pass the string on unchanged.
		/// </summary>
		public Portal_User [] FindByEmail(String Email) {return UDA.FindByEmail(Email);}
		public Portal_User FindOneByEmail(String Email) {return UDA.FindOneByEmail(Email);}
	}
	#endregion
}
