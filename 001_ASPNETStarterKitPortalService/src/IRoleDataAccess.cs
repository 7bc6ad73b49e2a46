using ASPNET.StarterKit.Portal.Model;

namespace ASPNET.StarterKit.Portal.Service
{
	public interface IRoleDataAccess
	{
		Portal_Role[] FindAll();
		Portal_Role Find(int RoleID);
		/// <summary>
		/// Roles are grouped by portal; this returns every role for one portal ID.
		/// </summary>
		Portal_Role[] FindByPortalID(int PortalID);
		void Create(Portal_Role role);
		void Save(Portal_Role role);
		void Delete(Portal_Role role);
		void DeleteAll();
		void Update(Portal_Role role);
	}
}
