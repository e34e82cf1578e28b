/*
 * Defines the sign-in request and nickname answer that cross the wire in binary, the interfaces
 * for sign-in handlers and the account store, and an account store kept in a text file. FTangoAuth
 * and FNicknameResultData each write their fields in a fixed order that their BinRead reads back
 * in the same order. TangoFileMetaDatabase reads every account once when it is built and serves
 * lookups from memory. It rewrites the whole file after each account it creates and each address
 * it links, so the file always matches the list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TangoRules;

/// <summary>The outcome of signing in.</summary>
public enum eTangoAuthStatus { Success, TANGO_AUTH_ALREADY_LINKED, TANGO_AUTH_ERROR_BAD_CREDENTIALS }

/// <summary>
/// Only None is named, so any other bit set in a value has no name here.
/// </summary>
[Flags]
public enum eTangoSessionFlags : ulong { None = 0 }

namespace TangoMeta
{
	/// <summary>The sign-in systems, as bits.</summary>
	[Flags]
	public enum AuthSystem : ulong
	{
		None = 0,
		HackMeta = 1,
		AUTH_ANONYMOUS = 2,
		AUTH_SERENITY = 4,
		AUTH_SERENITY_APP = 8,
		/// <summary>
		/// Each system is its own power of two so they combine with |; the Serenity mask below is 4
		/// | 8 | 16 = 28, and (system &amp; AuthSystem.Serenity) != 0 holds for any of its three
		/// sign-ins.
		/// </summary>
		AUTH_SERENTIY_BROWSER = 16,
		/// <summary>Any of the account service's sign-ins.</summary>
		Serenity = AUTH_SERENITY | AUTH_SERENITY_APP | AUTH_SERENTIY_BROWSER,
	}

	/// <summary>A sign-in request: the sign-in system and what it signs in with (this device's id, an e-mail address).</summary>
	public class FTangoAuth : IBinReadWrite
	{
		public AuthSystem AuthSystem { get; set; }
		public string Username { get; set; }
		public string DeviceId { get; set; }
		public string HackMetaEmailAddress { get; set; }
		public string SerenityEmail { get; set; }
		public string SerenityPassword { get; set; }

		/// <summary>
		/// Reads a ulong and then five strings, in exactly the order BinWrite writes them; adding,
		/// removing or reordering a field in one needs the same change in the other, or every later
		/// field shifts. It always reports success.
		/// </summary>
		public bool BinRead(FBinReader reader)
		{
			// The cast keeps bits that have no name in AuthSystem instead of rejecting them.
			AuthSystem = (AuthSystem)reader.ReadUlong();
			Username = reader.ReadString();
			DeviceId = reader.ReadString();
			HackMetaEmailAddress = reader.ReadString();
			SerenityEmail = reader.ReadString();
			SerenityPassword = reader.ReadString();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write((ulong)AuthSystem);
			writer.Write(Username);
			writer.Write(DeviceId);
			writer.Write(HackMetaEmailAddress);
			writer.Write(SerenityEmail);
			writer.Write(SerenityPassword);
		}
	}

	/// <summary>How a nickname request ended.</summary>
	public enum NicknameResultStatus { Success, NameTaken, NameRestricted, NotConnected, NotSessionOwner, UnknownError, NICKNAME_RESULT_STATUS_AVAILABLE = Success }

	/// <summary>A player's account on the meta server.</summary>
	public class FTangoAccount
	{
		public ulong AccountId { get; set; }
		public string Username { get; set; }
		public string HackEmailAddress { get; set; }
	}

	/// <summary>The answer to a nickname request; SuggestedName is the name the account got.</summary>
	public class FNicknameResultData : IBinReadWrite
	{
		public NicknameResultStatus Status { get; set; }
		public string SuggestedName { get; set; }

		public bool BinRead(FBinReader reader)
		{
			// Written and read as an int, so the enum's numeric order is part of the wire format;
			// an unnamed number passes through the cast unchanged.
			Status = (NicknameResultStatus)reader.ReadInt();
			SuggestedName = reader.ReadString();
			return true;
		}

		public void BinWrite(FBinWriter writer)
		{
			writer.Write((int)Status);
			writer.Write(SuggestedName);
		}
	}

	/// <summary>The bans on a player's account.</summary>
	public class FTangoPlayerBanCollection
	{
	}

	/// <summary>Signs a request in through one sign-in system.</summary>
	public interface IAuthHandler
	{
		void CheckForAuthLockAndStatusMessage(out bool isAuthLock, out bool hasStatusMessage, out string message);
		FTangoSession Handle(FTangoAuth auth);
		FTangoSession CreateSerenityAccount(FTangoAuth auth);
		FTangoSession CanAuth(FTangoAuth auth);
	}

	/// <summary>The meta server's store of accounts.</summary>
	public interface ITangoMetaDatabase
	{
		FTangoAccount LookupAccountByHackEmailAddress(string emailAddress);
		FTangoAccount CreateAccount(string username, bool isSerenityAccount, out FNicknameResultData nicknameResultData);
		bool LinkHackEmailAddressToAccount(FTangoAccount account, string emailAddress);
	}

	/// <summary>The accounts kept in a tab-separated file, accounts.txt, in the given folder.</summary>
	public class TangoFileMetaDatabase : ITangoMetaDatabase
	{
		readonly string mPath;
		/// <summary>
		/// The in-memory accounts that every lookup searches; Save rewrites the file from this
		/// list.
		/// </summary>
		readonly List<FTangoAccount> mAccounts = new List<FTangoAccount>();

		/// <summary>
		/// Reads accounts.txt only if it exists, so a new folder starts with no accounts. A line
		/// needs an id, a tab, a username, a tab and an address; a line with fewer fields or a
		/// non-numeric id throws here.
		/// </summary>
		public TangoFileMetaDatabase(string folder)
		{
			mPath = Path.Combine(folder, "accounts.txt");
			if (File.Exists(mPath))
				foreach (string line in File.ReadAllLines(mPath))
				{
					string[] parts = line.Split('\t');
					// An empty third field means no linked address, so the line "7\tname\t" loads
					// as id 7 with a null address.
					mAccounts.Add(new FTangoAccount { AccountId = ulong.Parse(parts[0]), Username = parts[1], HackEmailAddress = parts[2].Length == 0 ? null : parts[2] });
				}
		}

		public FTangoAccount LookupAccountByHackEmailAddress(string emailAddress)
		{
			// The address match is ordinal and ignores case, and the first matching account wins.
			return mAccounts.FirstOrDefault(a => string.Equals(a.HackEmailAddress, emailAddress, StringComparison.OrdinalIgnoreCase));
		}

		public FTangoAccount CreateAccount(string username, bool isSerenityAccount, out FNicknameResultData nicknameResultData)
		{
			// The new id is one past the largest id in use, so gaps are never reused: with ids 1,
			// 2 and 5 the next is 6, and the very first account gets 1.
			FTangoAccount account = new FTangoAccount { AccountId = mAccounts.Count == 0 ? 1 : mAccounts.Max(a => a.AccountId) + 1, Username = username };
			mAccounts.Add(account);
			Save();
			// Status is left at its default, Success, and the answer echoes the requested name.
			nicknameResultData = new FNicknameResultData { SuggestedName = username };
			return account;
		}

		public bool LinkHackEmailAddressToAccount(FTangoAccount account, string emailAddress)
		{
			// Refuses, changing nothing, when any account already holds this address under the
			// case-insensitive match, including the account passed in.
			if (LookupAccountByHackEmailAddress(emailAddress) != null)
				return false;
			account.HackEmailAddress = emailAddress;
			Save();
			return true;
		}

		void Save()
		{
			// Creates the folder first so the first save into a new folder does not fail.
			Directory.CreateDirectory(Path.GetDirectoryName(mPath));
			// A null address is written as an empty field, which the constructor reads back as
			// null.
			File.WriteAllLines(mPath, mAccounts.Select(a => a.AccountId + "\t" + a.Username + "\t" + a.HackEmailAddress));
		}
	}
}
