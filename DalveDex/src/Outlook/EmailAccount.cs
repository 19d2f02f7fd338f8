using ZenleRo.Base;

namespace DalveDex.Outlook
{
	/// <summary>
	/// Container class for an email account.
	/// </summary>
	public class EmailAccount
	{
		private readonly string _username;

		/// <summary>
		/// Gets the username part of the email address.
		/// </summary>
		/// <value>The username.</value>
		public string Username { get { return _username; } }

		/// <summary>
		/// Initializes a new instance of the <see cref="EmailAccount" /> class.
		/// </summary>
		/// <param name="username">The username.</param>
		/// <exception cref="System.ArgumentNullException">username</exception>
		public EmailAccount (string username)
		{
			// Null is rejected; an empty username is accepted as it stands.
			_username = Precondition.NotNull(username, "username");
		}
	}
}
