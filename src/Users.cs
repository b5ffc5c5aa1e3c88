using System;
using System.Linq;
using Act.Framework;
using Act.Framework.Contacts;
using Act.Framework.Roles;
using Act.Framework.Users;

namespace IxviVex
{
	public class Users
	{
		private ActLibrary ac;
		private ActFramework actfwk;

		public Users(ActLibrary actLibrary)
		{
			ac = actLibrary;
			actfwk = ac.actfwk;
		}

		/// <summary>
		/// Returns the contact record linked to the given user. When no user is passed it uses the
		/// framework's current user, and gives null when there is none.
		/// </summary>
		public Contact GetMyRecord(User user = null)
		{
			if (user == null)
				return actfwk.CurrentUser?.Contact;
			else
				return user.Contact;
		}

		public User getUser(Guid userId)
		{
			return actfwk.Users.GetUser(userId);
		}

		/// <summary>
		/// Login name takes precedence. Display name is tried only when the login name is blank, or
		/// when checkBothNames is set and the login lookup found nothing.
		/// </summary>
		public User getUser(string loginName, string displayName = null, bool checkBothNames = false)
		{
			if (!string.IsNullOrWhiteSpace(loginName))
			{
				User result = actfwk.Users.GetUser(loginName);
				if (result != null) return result;

				// If nothing found and checkBothNames is checked, see if User Displayed name matches
				if (result == null && checkBothNames)
				{
					// If checkBothNames is false, a failed login lookup returns null even when
					// displayName would match.
					return getUserFromDisplayName(displayName);
				}
			}
			else
			{
				// Try using displayName
				if (!string.IsNullOrWhiteSpace(displayName))
				{
					return getUserFromDisplayName(displayName);
				}
			}
			return null;
		}

		private User getUserFromDisplayName(string displayName)
		{
			if (!string.IsNullOrWhiteSpace(displayName))
			{
				// The display name match ignores case, and the first user in list order wins when
				// several users share a display name.
				return actfwk.Users.Users.FirstOrDefault(x => x.DisplayName != null && x.DisplayName.Equals(displayName, StringComparison.OrdinalIgnoreCase));
			}
			return null;

		}

		/// <summary>
		/// With no user passed, checks the current user. Only the administrator role counts.
		/// </summary>
		public bool isAdimistrator(User user = null)
		{
			user = user ?? actfwk.CurrentUser;
			return user.Role == actfwk.Roles.Role_Administrator;
		}


		public bool isAdimistratorOrManager(User user = null)
		{
			user = user ?? actfwk.CurrentUser;
			return user.Role == actfwk.Roles.Role_Administrator || user.Role == actfwk.Roles.Role_Manager;
		}
	}
}
