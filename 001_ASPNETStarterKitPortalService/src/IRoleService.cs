using ASPNET.StarterKit.Portal.Model;

namespace ASPNET.StarterKit.Portal.Service
{
	/// <summary>
	/// Mirrors IRoleDataAccess member for member, so callers see the same role operations.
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
}
