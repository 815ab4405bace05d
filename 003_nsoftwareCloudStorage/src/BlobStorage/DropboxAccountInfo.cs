using System;

namespace BlobStorage
{
	// The account of the authenticated Dropbox user (users/get_current_account and users/get_space_usage).
	internal class DropboxAccountInfo
	{
		private string accountId = "";
		private int accountType;
		private string country = "";
		private string displayName = "";
		private string email = "";
		private string givenName = "";
		private string surname = "";
		private string homeNamespace = "";
		private string homePath = "";
		private string rootNamespace = "";
		private string teamId = "";
		private string teamMemberId = "";
		private string teamName = "";
		private long spaceAllocated;
		private long spaceUsed;
		private long teamSpaceAllocated;
		private long teamSpaceUsed;

		public string GetAccountId()
		{
			return accountId;
		}

		public void SetAccountId(string value)
		{
			accountId = value ?? "";
		}

		public int GetAccountType()
		{
			return accountType;
		}

		public void SetAccountType(int value)
		{
			accountType = value;
		}

		public string GetCountry()
		{
			return country;
		}

		public void SetCountry(string value)
		{
			country = value ?? "";
		}

		public string GetDisplayName()
		{
			return displayName;
		}

		public void SetDisplayName(string value)
		{
			displayName = value ?? "";
		}

		public string GetEmail()
		{
			return email;
		}

		public void SetEmail(string value)
		{
			email = value ?? "";
		}

		public string GetGivenName()
		{
			return givenName;
		}

		public void SetGivenName(string value)
		{
			givenName = value ?? "";
		}

		public string GetSurname()
		{
			return surname;
		}

		public void SetSurname(string value)
		{
			surname = value ?? "";
		}

		public string GetHomeNamespace()
		{
			return homeNamespace;
		}

		public void SetHomeNamespace(string value)
		{
			homeNamespace = value ?? "";
		}

		public string GetHomePath()
		{
			return homePath;
		}

		public void SetHomePath(string value)
		{
			homePath = value ?? "";
		}

		public string GetRootNamespace()
		{
			return rootNamespace;
		}

		public void SetRootNamespace(string value)
		{
			rootNamespace = value ?? "";
		}

		public string GetTeamId()
		{
			return teamId;
		}

		public void SetTeamId(string value)
		{
			teamId = value ?? "";
		}

		public string GetTeamMemberId()
		{
			return teamMemberId;
		}

		public void SetTeamMemberId(string value)
		{
			teamMemberId = value ?? "";
		}

		public string GetTeamName()
		{
			return teamName;
		}

		public void SetTeamName(string value)
		{
			teamName = value ?? "";
		}

		public long GetSpaceAllocated()
		{
			return spaceAllocated;
		}

		public void SetSpaceAllocated(long value)
		{
			spaceAllocated = value;
		}

		public long GetSpaceUsed()
		{
			return spaceUsed;
		}

		public void SetSpaceUsed(long value)
		{
			spaceUsed = value;
		}

		public long GetTeamSpaceAllocated()
		{
			return teamSpaceAllocated;
		}

		public void SetTeamSpaceAllocated(long value)
		{
			teamSpaceAllocated = value;
		}

		public long GetTeamSpaceUsed()
		{
			return teamSpaceUsed;
		}

		public void SetTeamSpaceUsed(long value)
		{
			teamSpaceUsed = value;
		}

		public void Reset()
		{
			accountId = country = displayName = email = givenName = surname = "";
			homeNamespace = homePath = rootNamespace = teamId = teamMemberId = teamName = "";
			accountType = 0;
			spaceAllocated = spaceUsed = teamSpaceAllocated = teamSpaceUsed = 0;
		}

	}
}
