using ASPNET.StarterKit.Portal.Model;

namespace ASPNET.StarterKit.Portal.Service
{
	public interface ILinkService
	{
		Portal_Link Find(int ItemID);
		Portal_Link[] FinaAll();
		/// <summary>
		/// Returns an array, so one module can hold any number of links.
		/// </summary>
		Portal_Link[] FindByModuleID(int ModuleID);
		void Create(Portal_Link link);
		void Save(Portal_Link link);
		void Delete(Portal_Link link);
		void DeleteAll();
		void Update(Portal_Link link);
	}
}
