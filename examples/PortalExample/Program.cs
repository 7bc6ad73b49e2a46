// Example caller of the model and its services, doing what the portal's pages do: initialize
// ActiveRecord on the database, build each service over its data-access class and go through it.
// Usage: PortalExample.exe "Data Source=host,port;User Id=owner;Password=pwd;Initial Catalog=db;"
using System;
using System.Data;
using ASPNET.StarterKit.Portal.Model;
using ASPNET.StarterKit.Portal.Service;
using ASPNET.StarterKit.Portal.Service.DataAccess;
using Castle.ActiveRecord;

namespace PortalExample
{
    /// <summary>
    /// The program runs once from top to bottom with no try or catch, so the first call that throws
    /// ends it with that exception.
    /// </summary>
    class Program
    {
        static void Main(string[] args)
        {
            // args[0] is the whole connection string from the usage line; with no argument this
            // line throws IndexOutOfRangeException before anything is written. All nine model
            // types are registered in this one call, ahead of every service built below.
            ActiveRecordStarter.Initialize(args[0], typeof(Portal_Announcement), typeof(Portal_Contact), typeof(Portal_Discussion),
                typeof(Portal_Document), typeof(Portal_Event), typeof(Portal_HtmlText), typeof(Portal_Link), typeof(Portal_Role), typeof(Portal_User));
            // One timestamp serves every record, so the announcement expires exactly 30 days after
            // its CreatedDate and the reply is created one minute after the post.
            DateTime now = DateTime.Now;

            AnnounceService announcements = new AnnounceService(new AnnouncementDataAccess());
            Portal_Announcement anno = new Portal_Announcement();
            // ItemID and ModuleID are set by the caller. Each kind of record gets its own module:
            // 1 for announcements, 2 for links, 3 for contacts and 4 for the discussion. Each read
            // below asks for that same module.
            anno.ItemID = 1; anno.ModuleID = 1; anno.CreatedByUser = "admin"; anno.CreatedDate = now; anno.ExpireDate = now.AddDays(30);
            anno.Title = "Welcome"; anno.Description = "The portal is open.";
            announcements.Save(anno);
            // This reads module 1, the module the announcement was saved under, and prints every
            // announcement it returns.
            foreach (Portal_Announcement a in announcements.FindByModuleID(1))
                Console.WriteLine("Announcement {0}: {1} - {2}", a.ItemID, a.Title, a.Description);

            LinkService links = new LinkService(new LinkDataAccess());
            Portal_Link link = new Portal_Link();
            link.ItemID = 1; link.ModuleID = 2; link.CreatedByUser = "admin"; link.CreatedDate = now;
            link.Title = "Mono"; link.Url = "http://www.mono-project.com/"; link.ViewOrder = 1;
            links.Save(link);
            foreach (Portal_Link l in links.FindByModuleID(2))
                Console.WriteLine("Link {0}: {1} {2}", l.ItemID, l.Title, l.Url);

            ContactService contacts = new ContactService(new ContactDataAccess());
            Portal_Contact contact = new Portal_Contact();
            contact.ItemID = 1; contact.ModuleID = 3; contact.CreatedByUser = "admin"; contact.CreatedDate = now;
            contact.Name = "Ana"; contact.Role = "Editor"; contact.Email = "ana@example.org";
            contacts.Save(contact);
            foreach (Portal_Contact c in contacts.FindByModuleID(3))
                Console.WriteLine("Contact {0}: {1}, {2}, {3}", c.ItemID, c.Name, c.Role, c.Email);

            // A post's DisplayOrder is one 23-character segment, its creation time; a reply appends
            // its own segment to its parent's value.
            DiscussionService discussion = new DiscussionService(new DiscussionDataAccess());
            Portal_Discussion post = new Portal_Discussion();
            post.ItemID = 1; post.ModuleID = 4; post.CreatedByUser = "ana"; post.CreatedDate = now;
            post.Title = "First post"; post.Body = "Hello"; post.DisplayOrder = now.ToString("yyyy-MM-dd HH:mm:ss.fff");
            discussion.Save(post);
            Portal_Discussion reply = new Portal_Discussion();
            reply.ItemID = 2; reply.ModuleID = 4; reply.CreatedByUser = "ben"; reply.CreatedDate = now.AddMinutes(1);
            // The reply's DisplayOrder is the post's 23 characters followed by its own 23, which
            // makes 46 in all. It therefore begins with exactly the string passed to
            // GetThreadMessages below.
            reply.Title = "Re: First post"; reply.Body = "Hi"; reply.DisplayOrder = post.DisplayOrder + reply.CreatedDate.ToString("yyyy-MM-dd HH:mm:ss.fff");
            discussion.Save(reply);
            // Both discussion reads return a DataSet whose first table's columns are read by name,
            // and ChildCount is read only for top-level messages.
            foreach (DataRow row in discussion.GetTopLevelMessages(4).Tables[0].Rows)
                Console.WriteLine("Message {0}: {1} by {2}, {3} replies", row["ItemID"], row["Title"], row["CreatedByUser"], row["ChildCount"]);
            // The thread is asked for by the post's DisplayOrder string, not by its ItemID.
            foreach (DataRow row in discussion.GetThreadMessages(post.DisplayOrder).Tables[0].Rows)
                Console.WriteLine("  Reply {0}: {1} by {2}", row["ItemID"], row["Title"], row["CreatedByUser"]);
        }
    }
}
