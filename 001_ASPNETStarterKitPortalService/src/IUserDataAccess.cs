using ASPNET.StarterKit.Portal.Model;

namespace ASPNET.StarterKit.Portal.Service
{
	public interface IUserDataAccess
	{
		Portal_User[] FindAll();
		Portal_User Find(int UserID);
		/// <summary>
		/// Returns an array, so the contract allows several users to share one e-mail address.
		/// </summary>
		Portal_User[] FindByEmail(string Email);
		Portal_User FindOneByEmail(string Email);
		void Create(Portal_User user);
		void Save(Portal_User user);
		void Delete(Portal_User user);
		void DeleteAll();
		void Update(Portal_User user);
	}
}
