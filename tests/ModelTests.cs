/*
 * Exercises the portal model against the fixture's installed database, with each test building the
 * services it needs over their data-access classes. Each test first clears its tables with
 * DeleteAll, because rows left by other tests would change the lists and counts. It then creates
 * rows with fixed ids and one fixed CreatedDate, and reads them back to check ordering, updates,
 * deletes, one-per-module rules and user–role links. The discussion tests build threads from
 * DisplayOrder strings that concatenate timestamps, and the last tests run raw SQL through
 * ActiveRecordBase.ExecuteQuery on the mapped types' connection.
 */
using System;
using System.Collections;
using System.Data;
using System.Linq;
using ASPNET.StarterKit.Portal.Model;
using ASPNET.StarterKit.Portal.Service;
using ASPNET.StarterKit.Portal.Service.DataAccess;
using Castle.ActiveRecord;
using NHibernate.Criterion;
using Xunit;

namespace Portal.Tests
{
    /// <summary>
    /// The model through its services, each service built over its data-access class, on a
    /// database installed by the DB scripts.
    /// </summary>
    [Collection("Database")]
    public class ModelTests
    {
        /// <summary>
        /// One fixed instant so expected dates can be computed exactly, for example Day.AddDays(7)
        /// for an announcement's expiry.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2026, 3, 1, 10, 0, 0);

        public ModelTests(SqlServerFixture sql)
        {
            // xUnit builds a new class instance for every test, so InitializeModel runs before
            // each one.
            sql.InitializeModel();
        }

        private static Portal_Announcement Announcement(int itemId, int moduleId, string title)
        {
            Portal_Announcement anno = new Portal_Announcement();
            anno.ItemID = itemId; anno.ModuleID = moduleId; anno.Title = title; anno.CreatedByUser = "admin";
            anno.CreatedDate = Day; anno.ExpireDate = Day.AddDays(7);
            return anno;
        }

        [Fact]
        public void AnnouncementsAreListedByModuleNewestFirstAndUpdatedAndDeleted()
        {
            AnnounceService service = new AnnounceService(new AnnouncementDataAccess());
            // Clearing first leaves only the three rows created here.
            service.DeleteAll();
            service.Create(Announcement(1, 10, "one"));
            service.Create(Announcement(2, 10, "two"));
            service.Create(Announcement(3, 11, "other module"));

            // Module 10 holds items 1 and 2, both created at the same instant, and FindByModuleID
            // returns 2 before 1; item 3 of module 11 is left out.
            Assert.Equal(new[] { 2, 1 }, service.FindByModuleID(10).Select(a => a.ItemID));
            Portal_Announcement anno = service.Find(1);
            Assert.Equal(Day.AddDays(7), anno.ExpireDate);
            anno.Title = "changed";
            service.Update(anno);
            Assert.Equal("changed", service.Find(1).Title);
            service.Delete(service.Find(2));
            // After item 2 is deleted, items 1 and 3 remain; FindAll's order is not part of the
            // check, so the ids are sorted before comparing.
            Assert.Equal(new[] { 1, 3 }, service.FindAll().Select(a => a.ItemID).OrderBy(i => i));
            service.DeleteAll();
            Assert.Empty(service.FindAll());
        }

        [Fact]
        public void ContactsAreSavedAndListedByModule()
        {
            ContactService service = new ContactService(new ContactDataAccess());
            service.DeleteAll();
            foreach (int id in new[] { 1, 2, 3 })
            {
                Portal_Contact cont = new Portal_Contact();
                // Items 1 and 2 go to module 20 and item 3 to module 21.
                cont.ItemID = id; cont.ModuleID = id < 3 ? 20 : 21; cont.Name = "name" + id; cont.Email = id + "@example.org"; cont.CreatedDate = Day;
                service.Save(cont);
            }
            // Save on a found contact updates it in place: the Role comes back and FindAll still
            // counts 3.
            Portal_Contact first = service.Find(1);
            first.Role = "Editor";
            service.Save(first);

            Assert.Equal(new[] { "name2", "name1" }, service.FindByModuleID(20).Select(c => c.Name));
            Assert.Equal("Editor", service.Find(1).Role);
            Assert.Equal(3, service.FindAll().Length);
        }

        [Fact]
        public void DocumentContentLargerThan8000BytesComesBackWhole()
        {
            DocumentService service = new DocumentService(new DocumentDataAccess());
            service.DeleteAll();
            // Byte i holds i % 251, so byte 251 is 0 and byte 8000 is 219, and a value lost or
            // shifted at any offset shows up.
            byte[] content = Enumerable.Range(0, 20000).Select(i => (byte)(i % 251)).ToArray();
            foreach (int id in new[] { 1, 2 })
            {
                Portal_Document docu = new Portal_Document();
                docu.ItemID = id; docu.ModuleID = 30; docu.FileFriendlyName = "file" + id; docu.CreatedDate = Day;
                // Item 1 carries the 20000-byte content and item 2 three bytes, and ContentSize is
                // set from each array's length.
                docu.Content = id == 1 ? content : new byte[] { 1, 2, 3 }; docu.ContentSize = docu.Content.Length; docu.ContentType = "application/octet-stream";
                service.Create(docu);
            }

            Assert.Equal(new[] { 2, 1 }, service.FindByModuleID(30).Select(d => d.ItemID));
            // Assert.Equal compares the arrays element by element, so all 20000 bytes must come
            // back in order.
            Assert.Equal(content, service.Find(1).Content);
            Assert.Equal(new byte[] { 1, 2, 3 }, service.Find(2).Content);
        }

        [Fact]
        public void EventsAreListedByModuleWithTheirExpiry()
        {
            EventService service = new EventService(new EventDataAccess());
            service.DeleteAll();
            foreach (int id in new[] { 1, 2 })
            {
                Portal_Event even = new Portal_Event();
                // The id sets the expiry: event1 expires one day after Day and event2 two days
                // after.
                even.ItemID = id; even.ModuleID = 40; even.Title = "event" + id; even.WhereWhen = "Hall " + id; even.CreatedDate = Day; even.ExpireDate = Day.AddDays(id);
                service.Create(even);
            }

            Portal_Event[] events = service.FindByModuleID(40);
            Assert.Equal(new[] { "event2", "event1" }, events.Select(e => e.Title));
            // events[0] is event2, so its expiry is Day plus two days.
            Assert.Equal(Day.AddDays(2), events[0].ExpireDate);
        }

        [Fact]
        public void HtmlTextIsOnePerModuleFoundByModuleId()
        {
            HtmlTextService service = new HtmlTextService(new HtmlTextDataAccess());
            service.DeleteAll();
            foreach (int moduleId in new[] { 50, 51 })
            {
                Portal_HtmlText html = new Portal_HtmlText();
                // These rows have no ItemID and are looked up by ModuleID alone.
                html.ModuleID = moduleId; html.DesktopHtml = "<p>" + moduleId + "</p>";
                service.Create(html);
            }

            Assert.Equal("<p>51</p>", service.Find(51).DesktopHtml);
            // Creating the row found for module 50 a second time fails, so a module holds at most
            // one HtmlText row; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => service.Create(service.Find(50)));
        }

        [Fact]
        public void LinksAreListedInViewOrder()
        {
            LinkService service = new LinkService(new LinkDataAccess());
            service.DeleteAll();
            // Each row is ItemID, ModuleID, ViewOrder.
            int[,] rows = { { 1, 60, 3 }, { 2, 60, 1 }, { 3, 61, 2 } };
            for (int i = 0; i < 3; i++)
            {
                Portal_Link link = new Portal_Link();
                link.ItemID = rows[i, 0]; link.ModuleID = rows[i, 1]; link.ViewOrder = rows[i, 2]; link.Title = "link" + rows[i, 0]; link.CreatedDate = Day;
                service.Create(link);
            }

            // FinaAll orders by ViewOrder across modules: orders 1, 2 and 3 belong to items 2, 3
            // and 1.
            Assert.Equal(new[] { 2, 3, 1 }, service.FinaAll().Select(l => l.ItemID));
            // Within module 60, item 2 (order 1) comes before item 1 (order 3), and item 3 of
            // module 61 is excluded.
            Assert.Equal(new[] { 2, 1 }, service.FindByModuleID(60).Select(l => l.ItemID));
        }

        private static Portal_User User(int userId, string name, string email)
        {
            Portal_User user = new Portal_User();
            // The password is "pw" followed by the id, so user 2's password is pw2, which the
            // login test relies on.
            user.UserID = userId; user.Name = name; user.Password = "pw" + userId; user.Email = email;
            return user;
        }

        [Fact]
        public void UsersAddedToARoleComeBackOnBothSides()
        {
            RoleService roles = new RoleService(new RoleDataAccess());
            UserService users = new UserService(new UserDataAccess());
            roles.DeleteAll();
            users.DeleteAll();
            users.Create(User(1, "ana", "ana@example.org"));
            users.Create(User(2, "ben", "ben@example.org"));
            foreach (int id in new[] { 1, 2, 3 })
            {
                Portal_Role role = new Portal_Role();
                // Roles 1 and 2 belong to portal 0 and role 3 to portal 1, so FindByPortalID(0)
                // returns roles 1 and 2.
                role.RoleID = id; role.PortalID = id < 3 ? 0 : 1; role.RoleName = "role" + id;
                roles.Create(role);
            }

            // Both lists are kept in step and both records saved: the membership is stored once.
            Portal_Role admins = roles.Find(1);
            foreach (int id in new[] { 1, 2 })
            {
                Portal_User user = users.Find(id);
                admins.Users.Add(user);
                user.Roles.Add(admins);
                roles.Save(admins);
                users.Save(user);
            }

            Assert.Equal(new[] { 1, 2 }, roles.FindByPortalID(0).Select(r => r.RoleID).OrderBy(i => i));
            Assert.Equal(new[] { "ana", "ben" }, roles.Find(1).Users.Cast<Portal_User>().Select(u => u.Name).OrderBy(n => n));
            // Counting the join table directly gives 2, one row for each user added to role 1.
            Assert.Equal(2, ActiveRecordBase.ExecuteQuery(new SqlExecuteScalar("select count(*) from Portal_UserRoles", typeof(Portal_Role))));
            Assert.Equal(new[] { "role1" }, users.Find(2).Roles.Cast<Portal_Role>().Select(r => r.RoleName));
            Portal_User cy = User(3, "cy", "cy@example.org");
            // Here the membership is set only on the user's side before Create, yet the role's
            // Users list shows cy as well.
            cy.Roles = new ArrayList { roles.Find(2) };
            users.Create(cy);
            Assert.Equal(new[] { "cy" }, roles.Find(2).Users.Cast<Portal_User>().Select(u => u.Name));
            Assert.Equal(new[] { "role2" }, users.Find(3).Roles.Cast<Portal_Role>().Select(r => r.RoleName));
            // Deleting role 1 removes its memberships, so ben, who held only role1, is left with
            // an empty Roles list.
            roles.Delete(roles.Find(1));
            Assert.Empty(users.Find(2).Roles);
        }

        [Fact]
        public void UsersSharingAnEmailAreFoundTogetherButNotAsOne()
        {
            UserService users = new UserService(new UserDataAccess());
            users.DeleteAll();
            users.Create(User(1, "ana", "shared@example.org"));
            users.Create(User(2, "ben", "shared@example.org"));
            users.Create(User(3, "cy", "cy@example.org"));

            // FindByEmail returns every user with the address; here that is ids 1 and 2, sorted
            // because the order is not fixed.
            Assert.Equal(new[] { 1, 2 }, users.FindByEmail("shared@example.org").Select(u => u.UserID).OrderBy(i => i));
            Assert.Equal("cy", users.FindOneByEmail("cy@example.org").Name);
            // FindOneByEmail returns null when no user matches, and throws when two users match.
            Assert.Null(users.FindOneByEmail("nobody@example.org"));
            Assert.ThrowsAny<Exception>(() => users.FindOneByEmail("shared@example.org"));
        }

        [Fact]
        public void LoginReturnsTheNameOnlyForMatchingCriteria()
        {
            UserService users = new UserService(new UserDataAccess());
            users.DeleteAll();
            users.Create(User(1, "ana", "ana@example.org"));
            users.Create(User(2, "ben", "ben@example.org"));

            Portal_User login = new Portal_User();
            // Login is called on a new, unsaved user and returns the Name of the row matching all
            // criteria; pw1 is ana's password, so the second call matches nothing and returns an
            // empty string rather than null.
            Assert.Equal("ben", login.Login(new ICriterion[] { Expression.Eq("Email", "ben@example.org"), Expression.Eq("Password", "pw2") }));
            Assert.Equal(string.Empty, login.Login(new ICriterion[] { Expression.Eq("Email", "ben@example.org"), Expression.Eq("Password", "pw1") }));
        }

        private static Portal_Discussion Message(int itemId, string displayOrder, string title)
        {
            Portal_Discussion disc = new Portal_Discussion();
            disc.ItemID = itemId; disc.ModuleID = 70; disc.Title = title; disc.Body = "body of " + title;
            disc.CreatedByUser = "ana"; disc.CreatedDate = Day; disc.DisplayOrder = displayOrder;
            return disc;
        }

        /// <summary>
        /// A top-level message's DisplayOrder is its own timestamp string; a reply's DisplayOrder
        /// is its parent's string with its own timestamp appended.
        /// </summary>
        private const string First = "2026-03-01 10:00:00.000";
        private const string Second = "2026-03-01 11:00:00.000";
        private const string Reply = "2026-03-01 10:30:00.000";

        [Fact]
        public void DiscussionMessagesAreCreatedUpdatedAndDeleted()
        {
            DiscussionService service = new DiscussionService(new DiscussionDataAccess());
            service.DeleteAll();
            service.Create(Message(1, First, "first"));
            service.Create(Message(2, Second, "second"));

            Portal_Discussion disc = service.Find(1);
            disc.Body = "edited";
            service.Update(disc);
            Assert.Equal("edited", service.Find(1).Body);
            // FindByModuleID lists item 2 before item 1.
            Assert.Equal(new[] { 2, 1 }, service.FindByModuleID(70).Select(d => d.ItemID));
            service.Delete(service.Find(2));
            Assert.Equal(new[] { 1 }, service.FindAll().Select(d => d.ItemID));
        }

        [Fact]
        public void DiscussionThreadsCountTheirRepliesAndLinkNeighbours()
        {
            DiscussionService service = new DiscussionService(new DiscussionDataAccess());
            service.DeleteAll();
            service.Create(Message(1, First, "first"));
            service.Create(Message(2, Second, "second"));
            // Message 3 replies to message 1 (First + Reply), and message 4 replies to message 3.
            service.Create(Message(3, First + Reply, "reply"));
            service.Create(Message(4, First + Reply + Second, "reply to reply"));

            // GetTopLevelMessages is called on a service built without a data-access class, and it
            // returns a DataSet whose first table has the top-level messages, newest first.
            DataTable top = new DiscussionService().GetTopLevelMessages(70).Tables[0];
            Assert.Equal(new object[] { 2, 1 }, top.Rows.Cast<DataRow>().Select(r => r["ItemID"]));
            // ChildCount counts every message under a top-level one at any depth: message 1 has
            // replies 3 and 4, and message 2 has none.
            Assert.Equal(new object[] { 0, 2 }, top.Rows.Cast<DataRow>().Select(r => r["ChildCount"]));
            // GetThreadMessages takes the parent's DisplayOrder and returns the messages under it,
            // without the parent: items 3 and 4.
            DataTable thread = new DiscussionService().GetThreadMessages(First).Tables[0];
            Assert.Equal(new object[] { 3, 4 }, thread.Rows.Cast<DataRow>().Select(r => r["ItemID"]));

            // Neighbours follow DisplayOrder across the module, which sorts as 1, 3, 4, 2, so
            // reply 3 has previous 1 and next 4.
            DataRow single = Portal_Discussion.GetSingleMessage(3).Tables[0].Rows[0];
            Assert.Equal("reply", single["Title"]);
            Assert.Equal(1, single["PrevMessageID"]);
            Assert.Equal(4, single["NextMessageID"]);
            // The first and the last message of the module have no neighbour on one side.
            Assert.Equal(0, Portal_Discussion.GetSingleMessage(1).Tables[0].Rows[0]["PrevMessageID"]);
            Assert.Equal(0, Portal_Discussion.GetSingleMessage(2).Tables[0].Rows[0]["NextMessageID"]);
        }

        [Fact]
        public void RawQueriesRunOnTheSessionConnection()
        {
            LinkService links = new LinkService(new LinkDataAccess());
            links.DeleteAll();
            // The typeof argument picks which mapped type's session connection runs the raw SQL.
            ActiveRecordBase.ExecuteQuery(new SqlExecuteNonQuery("insert into Portal_Links (ItemID, ModuleID, Title, ViewOrder) values (7, 80, 'seven', 1)", typeof(Portal_Link)));
            ActiveRecordBase.ExecuteQuery(new SqlExecuteNonQuery("insert into Portal_Links (ItemID, ModuleID, Title, ViewOrder) values (8, 80, 'eight', 2)", typeof(Portal_Link)));

            Assert.Equal(2, ActiveRecordBase.ExecuteQuery(new SqlExecuteScalar("select count(*) from Portal_Links where ModuleID = 80", typeof(Portal_Link))));
            // The reader is disposed by the using block, and its rows come in ItemID order: seven,
            // then eight.
            using (IDataReader reader = (IDataReader)ActiveRecordBase.ExecuteQuery(new ExecuteReader("select Title from Portal_Links order by ItemID", typeof(Portal_Link))))
            {
                Assert.True(reader.Read());
                Assert.Equal("seven", reader.GetString(0));
                Assert.True(reader.Read());
                Assert.Equal("eight", reader.GetString(0));
            }
            // Two statements in one batch give a DataSet with two tables, and the second table
            // holds item 8's title.
            DataSet set = (DataSet)ActiveRecordBase.ExecuteQuery(new SqlExecuteDataSet("select ItemID from Portal_Links; select Title from Portal_Links where ItemID = 8", typeof(Portal_Link)));
            Assert.Equal(2, set.Tables.Count);
            Assert.Equal("eight", set.Tables[1].Rows[0]["Title"]);
            // FinaAll also sees the rows inserted by raw SQL, in ViewOrder 1 then 2.
            Assert.Equal(new[] { "seven", "eight" }, links.FinaAll().Select(l => l.Title));
        }

        [Fact]
        public void FindOfAnUnknownIdThrows()
        {
            AnnounceService service = new AnnounceService(new AnnouncementDataAccess());
            // Find with an id that has no row throws rather than returning null, for announcements
            // and discussions alike.
            Assert.ThrowsAny<Exception>(() => service.Find(999));
            Assert.ThrowsAny<Exception>(() => new DiscussionService(new DiscussionDataAccess()).Find(999));
        }
    }
}
