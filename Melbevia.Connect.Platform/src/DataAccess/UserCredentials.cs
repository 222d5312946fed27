namespace Melbevia.Platform.DataAccess
{
	/// <summary>
	/// The user id and password of a database login.
	/// </summary>
	public class UserCredentials
	{
		private string m_UserId = string.Empty;
		private string m_Password = string.Empty;

		public string UserId
		{
			get { return m_UserId; }
			set { m_UserId = value; }
		}

		public string Password
		{
			get { return m_Password; }
			set { m_Password = value; }
		}
	}
}
