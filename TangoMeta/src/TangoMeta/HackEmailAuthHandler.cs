/*
 * Authenticates by email address, creating and linking a new account when no account matches. The
 * returned session starts as a bad-credentials failure and becomes Success only when an account is
 * found, or when one is created and also linked to the email. The lock check and the Serenity
 * entry points do no work here.
 */
using TangoMeta;
using TangoRules;

namespace TangoMeta {
  // Authenticates a user based on an email address. If no account exists for the email
  // an account is created and linked to the email address.
  public class HackEmailAuthHandler : IAuthHandler {
    protected  ITangoMetaDatabase mDatabase;

    /// <summary>
    /// Default constructor
    /// </summary>
    public HackEmailAuthHandler(ITangoMetaDatabase database) {
      mDatabase = database;
    }

    /// <summary>
    /// Checks to see if the current auth request is an auth lock and whether there is a status message to be displayed as a result.
    /// HACK_EMAIL has no concept of an auth lock, so these out values won't be set for this guy.
    /// </summary>
    /// <param name="isAuthLock">Out value that denotes whether this auth request is from an auth lock situation</param>
    /// <param name="hasStatusMessage">Out value that denotes whether an auth lock message is required</param>
    /// <param name="message">Out value that denotes the message, if any, that should be displayed as a result of the auth</param>
    public void CheckForAuthLockAndStatusMessage(out bool isAuthLock, out bool hasStatusMessage, out string message) {
      // These are always cleared, so a caller never sees an auth lock or a status message from
      // this handler.
      isAuthLock = false;
      hasStatusMessage = false;
      message = "";
    }

    public FTangoSession Handle(FTangoAuth auth) {
      // Every path that does not reach Success returns this failure status.
      FTangoSession resultSession = new FTangoSession { Status = eTangoAuthStatus.TANGO_AUTH_ERROR_BAD_CREDENTIALS };

      // Attempt to lookup an account by the email address
      FTangoAccount account = mDatabase.LookupAccountByHackEmailAddress(auth.HackMetaEmailAddress);
      if (account == null) {
        // We didn't find an account so create one
        if (auth.Username == null) {
          // Special email mode, HackEmail authentication always has a null account name when it gets to the meta engine, so for non GUI clients,
          // we need to make a random username
          auth.Username = "User " + FRandom.Generic.NextInt();
        }

        FNicknameResultData nicknameResultData;
        account = mDatabase.CreateAccount(auth.Username, false, out nicknameResultData);
        // Nickname data is attached whether or not account creation succeeded.
        resultSession.NicknameResultData = nicknameResultData;          

        // If the account is created but linking fails, the status stays bad credentials and
        // AccountId stays 0, even though the account now exists.
        if (account != null && mDatabase.LinkHackEmailAddressToAccount(account, auth.HackMetaEmailAddress)) {
          // Successful creation of the account and the link of an email address to the account
          resultSession.AccountId = account.AccountId;
          resultSession.Status = eTangoAuthStatus.Success;
        }
      }
      else {
        // We found the account
        resultSession.AccountId = account.AccountId;
        resultSession.Status = eTangoAuthStatus.Success;
      }
      // The auth system is set on failures as well as on success.
      resultSession.SessionAuthSystem = AuthSystem.HackMeta;
      return resultSession;
    }

    public FTangoSession CreateSerenityAccount(FTangoAuth auth) {
      // Both of these entry points always return null.
      return null;
    }

    public FTangoSession CanAuth(FTangoAuth auth) {
      return null;
    }
  }
}
