using ASPNET.StarterKit.Portal.Model;

namespace ASPNET.StarterKit.Portal.Service
{
	/// <summary>
	/// Mirrors IUserDataAccess member for member, including both the array and single-user e-mail
	/// lookups.
	/// </summary>
	public interface IUserService
	{
		Portal_User[] FindAll();
		Portal_User Find(int UserID);
		Portal_User[] FindByEmail(string Email);
		Portal_User FindOneByEmail(string Email);
		void Create(Portal_User user);
		void Save(Portal_User user);
		void Delete(Portal_User user);
		void DeleteAll();
		void Update(Portal_User user);
	}
}
