/*
 * Holds the state of one authenticated session and converts it to and from a versioned binary
 * form. BinWrite always writes every field in the current-version layout, and BinRead accepts that
 * layout or any older one by reading only the fields that existed in the version it finds. The two
 * factory methods each fill only their own key fields. Neither read nor write touches the machine
 * ID or PlayerBans, so a binary round trip leaves them at their defaults.
 */
using System;
using TangoRules;
using BXPCoreUtil;

public class FTangoSession : IBinReadWrite {
  /// <summary>
  /// BinWrite always stamps this value, and BinRead rejects any payload whose version is higher.
  /// </summary>
  const uint cCurrentVersion = 5;
  public uint Version { get; set; }
  public string ConnectionId { get; set; }
  public ulong AccountId { get; set; }
  public uint ActiveSeasonId { get; set; }
  public ulong SessionToken { get; set; }
  public String Message { get; set; }
  public eTangoAuthStatus Status { get; set; }
  public TangoMeta.AuthSystem SessionAuthSystem { get; set; }
  public eTangoSessionFlags Flags { get; set; }
  /// <summary>
  /// Used to indicate whether or not the login is performed on a an account pulled from the Serenity distribution service
  /// </summary>
  public bool IsSerenityAccount { get; set; }
  /// <summary>
  /// Indicates whether or not the temporary nickname resulted in success or the causal failure.
  /// </summary>
  public TangoMeta.FNicknameResultData NicknameResultData { get; set; }
  public TangoMeta.FTangoPlayerBanCollection PlayerBans { get; set; }

  protected uint mMachineID { get; set; }


  public FTangoSession() {
    // Empty but we need this to enable binary serialization
  }

  /// <summary>
  /// Sets only the account and season; every other field keeps its default, including Status.
  /// </summary>
  public static FTangoSession CreateForAccountSUID(ulong accountId, uint seasonId) {
    return new FTangoSession { AccountId = accountId, ActiveSeasonId = seasonId };
  }

  /// <summary>
  /// Only the machine ID is set, and it exists only in memory because serialization never carries
  /// it.
  /// </summary>
  public static FTangoSession CreateForMachineID(uint machineId) {
    return new FTangoSession() { mMachineID = machineId };
  }

  /// <summary>
  /// Returns a well-conditioned session token.
  /// </summary>
  /// <returns></returns>
  public static ulong GenerateToken() {
    // Eight bytes from the cryptographic generator become one ulong, so any value, including 0,
    // can come out.
    byte[] tokenBytes = new byte[sizeof(ulong)];
    using (System.Security.Cryptography.RNGCryptoServiceProvider rng = new System.Security.Cryptography.RNGCryptoServiceProvider()) {
      rng.GetBytes(tokenBytes);
    }
    // BitConverter uses the machine's byte order, but since every byte is random the spread of
    // values is the same either way.
    return BitConverter.ToUInt64(tokenBytes, 0);
  }

  /// <summary>
  /// Returns the machine ID of the Session.
  /// </summary>
  public uint GetMachineID() {
    return mMachineID;
  }

  public bool BinRead(FBinReader reader) {
    Version = reader.ReadUInt();
    // When this returns false, Version has already been overwritten, while every later field keeps
    // its previous value.
    if (Version > cCurrentVersion) {
      FCoreUtil.Warning("FServerHello packet version ({0}) is a higher than we understand ({1})", Version, cCurrentVersion);
      return false;
    }

    ConnectionId = reader.ReadString();
    SessionToken = reader.ReadUlong();
    AccountId = reader.ReadUlong();
    Message = reader.ReadString();
    Status = (eTangoAuthStatus)reader.ReadUlong();

    // Each block reads only when the payload is new enough. For example, a version-2 payload reads
    // through Flags and leaves IsSerenityAccount, NicknameResultData and ActiveSeasonId untouched.
    if (Version >= 1) {
      SessionAuthSystem = (TangoMeta.AuthSystem)reader.ReadUlong();
    }

    if (Version >= 2) {
      Flags = (eTangoSessionFlags)reader.ReadUlong();
    }

    if (Version >= 3) {
      IsSerenityAccount = reader.ReadBool();
    }

    if (Version >= 4) {
      NicknameResultData = reader.ReadBinaryObject<TangoMeta.FNicknameResultData>(true);
    }

    if(Version >= 5) {
      ActiveSeasonId = reader.ReadUInt();
    }

    return true;
  }

  public void BinWrite(FBinWriter writer) {
    // The write order must match the read order in BinRead exactly, because the fields carry no
    // tags.
    writer.Write(cCurrentVersion);
    writer.Write(ConnectionId);
    writer.Write(SessionToken);
    writer.Write(AccountId);
    writer.Write(Message);
    writer.Write((ulong)Status);
    writer.Write((ulong)SessionAuthSystem);
    writer.Write((ulong)Flags);
    writer.Write(IsSerenityAccount);
    // The flag passed here has to agree with the one BinRead passes to ReadBinaryObject.
    writer.Write((IBinReadWrite)NicknameResultData, true);
    writer.Write(ActiveSeasonId);
  }
}
