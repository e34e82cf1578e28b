/*
 * Links the player's game account to a Facebook login and keeps the local Facebook state in step
 * with the game server. Init starts the Facebook SDK, and InitCallback or LoginAndSyncSpitfire
 * then logs in. StartPullingFacebookData fetches the player's profile, then the friend list, then
 * sends one RequestConnectFacebookAccount per session. The server's reply arrives through
 * OnBotNetMessage; it updates IDs and friend accounts, then processes pending app invites.
 * ClearFacebookState is the single reset point: it logs out, empties the friends and timer state
 * and notifies listeners. Timers around each Graph request and each portrait download feed one
 * timing analytics fact per session.
 */
using Facebook.MiniJSON;
using Facebook.Unity;
using NetworkProtocols;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.Facebook {
  public class FFacebookManager {
    /// <summary>
    /// Started when an interactive login begins and stopped only when the timing analytics fact is
    /// sent, so its duration runs from login to the last portrait load.
    /// </summary>
    private FHighPerfTimer mLoginTimer;
    private FHighPerfTimer mPlayerInfoTimer;
    private FHighPerfTimer mFriendsInfoTimer;
    /// <summary>
    /// One portrait-download timer per Facebook ID, including an entry for the player's own ID;
    /// CheckForAnalyticData expects exactly Friends.Count + 1 entries.
    /// </summary>
    private Dictionary<ulong, FHighPerfTimer> mPortraitTimers;
    /// <summary>
    /// Counts Facebook and connection errors; it is never reset here and is reported to the server
    /// with every connect request.
    /// </summary>
    private uint mErrorCount;
    /// <summary>
    /// Keeps the timing fact to one send per session; ClearFacebookState resets it.
    /// </summary>
    private bool mFacebookTimingsAnalyticsSent;
    /// <summary>
    /// Keeps GetFriendInfoCallback to one connect request per session; ClearFacebookState resets
    /// it.
    /// </summary>
    private bool mSpitfireConnectRequestSent;
    /// <summary>
    /// Set when the user cancels the login dialog so Init won't reopen it automatically; only a
    /// later successful login clears it, not ClearFacebookState.
    /// </summary>
    private bool mWasLoginCancelled;
    private event System.Action OnFacebookDataChanged;
    protected event System.Action OnFriendsDataChanged;
    private readonly List<string> readPermissions = new List<string> { "user_friends" };
    /// <summary>
    /// Maps the exact runtime type of a server message to its handler; OnBotNetMessage looks up
    /// this table.
    /// </summary>
    private Dictionary<System.Type, System.Action<NetworkProtocols.BotNetMessage>> mMessageHandlers = new Dictionary<System.Type, System.Action<NetworkProtocols.BotNetMessage>>();
    public FFacebookManager() {
      Friends = new List<SocialPlayerData>();
      mLoginTimer = new FHighPerfTimer();
      mPlayerInfoTimer = new FHighPerfTimer();
      mFriendsInfoTimer = new FHighPerfTimer();
      mPortraitTimers = new Dictionary<ulong, FHighPerfTimer>();
      mMessageHandlers.Add(typeof(NetworkProtocols.ResponseConnectFacebookAccount), Handle_ResponseConnectFacebookAccount);
      mMessageHandlers.Add(typeof(NetworkProtocols.ResponseAppInviteAccepted), Handle_ResponseAppInviteAccepted);
    }

    public bool IsLoggedIn {
      // Both checks are needed: the SDK login state only counts once the SDK is initialized.
      get { return FB.IsInitialized && FB.IsLoggedIn; }
    }
    public string FacebookName { get; protected set; }
    public List<SocialPlayerData> Friends { get; protected set; }
    public ulong FacebookID { get; set; }
    /// <summary>
    /// Does nothing until player metadata exists. If the SDK is already logged in as a different
    /// user from the stored FacebookID, that session is cleared first. The stored ID is then copied
    /// in, which overwrites the 0 set by the clear. The first call initializes the SDK and defers
    /// to InitCallback; later calls log in again only when an ID is linked and the user hasn't
    /// cancelled.
    /// </summary>
    public void Init() {
      if (FApp.PlayerMeta == null) {
        return;
      }

      if (FB.IsLoggedIn) {
        UInt64 fbID = UInt64.Parse(AccessToken.CurrentAccessToken.UserId);
        if (fbID != FApp.PlayerMeta.FacebookID) {
          ClearFacebookState();
        }
      }

      FacebookID = FApp.PlayerMeta.FacebookID;

      if (!FB.IsInitialized) {
        FB.Init(InitCallback);
      } else if (FacebookID != 0 && !mWasLoginCancelled) {
        LoginAndSyncSpitfire();
      }
    }
    /// <summary>
    /// Removing before adding keeps a handler from being subscribed twice, however often this is
    /// called.
    /// </summary>
    public void AddOnFriendsChanged(Action action) {
      OnFriendsDataChanged -= action;
      OnFriendsDataChanged += action;
    }
    /// <summary>
    /// Fetches the profile and a 176x176 picture of one newly added friend; FriendInfoCallback
    /// handles the reply. Skipped when logged out or when the friend has no Facebook ID.
    /// </summary>
    internal void OnFriendAdded(FriendItem newFriendItem) {
      if (!IsLoggedIn || newFriendItem.FacebookID == 0) {
        return;
      }
      String requestString = String.Format("/{0}?fields=id,first_name,last_name, picture.width(176).height(176)", newFriendItem.FacebookID);
      FB.API(requestString,
        HttpMethod.GET,
        (FacebookDelegate<IGraphResult>)FriendInfoCallback);
    }
    private void FriendInfoCallback(IGraphResult result) {
      if (result.Error != null) {
        HandleFacebookError(result);
        return;
      }

      UInt64 fbID = UInt64.Parse(result.ResultDictionary["id"] as String);
      string firstName = result.ResultDictionary["first_name"] as String;
      string lastName = result.ResultDictionary["last_name"] as String;

      // A friend who is already listed is not added twice, but the portrait is still reloaded
      // below.
      if (Friends.All(x => x.FacebookID != fbID)) {
        Friends.Add(
          new SocialPlayerData {
            FacebookID = fbID,
            FacebookName = firstName + " " + lastName
          }
        );
      }

      String pictureURL = GraphUtil.DeserializePictureURL(result.ResultDictionary);
      if (String.IsNullOrEmpty(pictureURL)) {
        return;
      }

      GraphUtil.LoadImgFromURL(
          pictureURL, 
          delegate (Texture pictureTexture) {
            if (pictureTexture != null) {
              // Portraits are stored in the atlas under the decimal Facebook ID, for example
              // "12345". Listeners are notified only after a texture actually loads; no portrait
              // timer is started for these friends.
              Futile.AtlasManager.LoadAtlasFromTexture(fbID.ToString(), pictureTexture);
              if (OnFriendsDataChanged != null) {
                OnFriendsDataChanged();
              }
            }
          }
      );
    }

    /// <summary>
    /// Returns true only when a handler is registered for the message's exact type, so the caller
    /// can offer unhandled messages elsewhere. Subclasses of a registered type are not matched.
    /// </summary>
    public bool OnBotNetMessage(NetworkProtocols.BotNetMessage message) {
      System.Type messageType = message.GetType();
      if (mMessageHandlers.ContainsKey(messageType)) {
        mMessageHandlers[messageType](message);
      } else {
        return false;
      }

      return true;
    }
    public void AddOnFacebookDataChanged(Action action) {
      OnFacebookDataChanged -= action;
      OnFacebookDataChanged += action;
    }

    //Login+Sync with Spitfire
    public void LoginAndSyncSpitfire() {
      if (!FB.IsInitialized) {
        return;
      }

      if (!FApp.MetaConnection.CanSendMessage()) {
        FApp.HUD.OpenOkDialog(
          FLoc.GetString("Friends.ConnectFacebook.ConnectionError.Title"),
          FLoc.GetString("Friends.ConnectFacebook.ConnectionError.Body")
        );
        return;
      }

      if (!FB.IsLoggedIn) {
        ClearFacebookState();

        mLoginTimer = FHighPerfTimer.CreateAndStart();
        FB.LogInWithReadPermissions(readPermissions, delegate(ILoginResult result) {
          if (FB.IsLoggedIn) {
            mWasLoginCancelled = false;
            StartPullingFacebookData();
          } else {
            if (result.Cancelled) {
              mWasLoginCancelled = true;
            } else if (result.Error != null) {
              HandleFacebookError(result);
            }
          }
        });
      }
    }
    internal void LogOut() {
      ClearFacebookState();
    }
    /// <summary>
    /// State is cleared before the request is sent, so the friend ID list sent with the unlink (ID
    /// 0) is empty.
    /// </summary>
    public void DisconnectAndSync() {
      if (FB.IsInitialized) {
        ClearFacebookState();
        SendRequestConnectFacebookAccount(0);
      }
    }
    /// <summary>
    /// An ID of 0 asks the server to unlink. The request also carries the current error count and
    /// the IDs of the cached friends, so its content depends on when it is called relative to
    /// ClearFacebookState.
    /// </summary>
    public void SendRequestConnectFacebookAccount(ulong facebookID) {
      if (!FB.IsInitialized) {
        return;
      }

      RequestConnectFacebookAccount message = new RequestConnectFacebookAccount();
      message.ErrorCount = mErrorCount;
      message.FacebookID = facebookID;
      message.FacebookIDs = Friends.Select(x => x.FacebookID).ToList();

      FApp.MetaConnection.SendMessageToServer(message);
    }
    /// <summary>
    /// Only forwards invites addressed to the current player; an invite for any other ID is dropped
    /// silently.
    /// </summary>
    public void SendRequestAppInviteAccepted(string appRequestID, ulong invitorFacebookID, ulong invitedFacebookID) {
      if (!FB.IsInitialized || FacebookID != invitedFacebookID) {
        return;
      }

      if (!FApp.MetaConnection.CanSendMessage(false)) {
        return;
      }

      RequestAppInviteAccepted message = new RequestAppInviteAccepted();
      message.AppRequestID = appRequestID;
      message.InvitorFacebookID = invitorFacebookID;
      message.InvitedFacebookID = invitedFacebookID;

      FApp.MetaConnection.SendMessageToServer(message);
    }
    public void SendRequestCheckForPlayerSocialRewards() {
      if (!FApp.MetaConnection.CanSendMessage(false)) {
        return;
      }

      RequestCheckForPlayerSocialRewards message = new RequestCheckForPlayerSocialRewards();
      message.AccountSUID = FApp.MetaConnection.GetAccountId();

      FApp.MetaConnection.SendMessageToServer(message);
    }

    /// <summary>
    /// The "app_non_users" filter limits the picker to friends who don't use the app yet. Results
    /// with an error are ignored with no dialog.
    /// </summary>
    public void ShowAppRequestDialog() {
      String message = FLoc.GetString("Social.AppRequest.FacebookAppInvite.Details");
      List<object> filters = new List<object> { "app_non_users" };
      FB.AppRequest(
          message,
          null,
          filters,
          null, null,
          null,
          FLoc.GetString("Social.AppRequest.FacebookAppInvite.Title"),
          delegate (IAppRequestResult result) {
            if (result.Error == null) {
              AppRequestDialogCallback(result);
            }
          }
      );
    }
    /// <summary>
    /// Returns without analytics when no request ID came back. Otherwise it sends one fact for the
    /// request with the recipient count, then one fact per recipient; for two recipients that is
    /// three facts.
    /// </summary>
    public void AppRequestDialogCallback(IAppRequestResult result) {
      if (result.RequestID == null) {
        return;
      }

      UInt64 requestID = UInt64.Parse(result.RequestID);
      AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRequest(FApp.MetaManager, FacebookID, FApp.MetaConnection.GetAccountId(), requestID, result.To.Count());

      foreach (string facebookIDString in result.To) {
        UInt64 invitedFacebookID = UInt64.Parse(facebookIDString);
        AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFacebookAppInviteRecipient(FApp.MetaManager, requestID, invitedFacebookID);
      }
    }

    /// <summary>
    /// With a linked ID and a live session it pulls data directly. With a linked ID but no session
    /// it logs in again. Without a linked ID it resets everything, which also logs out any session.
    /// </summary>
    private void InitCallback() {
      FB.ActivateApp();
      if (IsLoggedIn && FacebookID != 0) {
        StartPullingFacebookData();
      } else if (!IsLoggedIn && FacebookID != 0) {
        LoginAndSyncSpitfire();
      } else {
        ClearFacebookState();
      }
    }

    private void Handle_ResponseConnectFacebookAccount(NetworkProtocols.BotNetMessage obj) {
      // The server has answered, so the connection watch set up by ShowFacebookConnectingDialog is
      // no longer needed.
      FMetaManagerClient.ConnectivityStatusChangedEvent -= OnConnectivityStatusChanged;

      if (!FB.IsInitialized) {
        return;
      }

      NetworkProtocols.ResponseConnectFacebookAccount message = obj as NetworkProtocols.ResponseConnectFacebookAccount;
      if (message == null) {
        return;
      }

      // Both association failures reset state, show a dialog and return before friends or rewards
      // are requested; listeners were already notified by ClearFacebookState.
      if (message.Status == NetworkProtocols.eFacebookOperationStatus.Failure_AccountAssociatedToDifferentFacebookID) {
        ClearFacebookState();
        FApp.HUD.OpenOkDialog(
          FLoc.GetString("Friends.ConnectFacebook.AssociatedToADifferentFacebookID.Title"),
          FLoc.GetString("Friends.ConnectFacebook.AssociatedToADifferentFacebookID.Body")
        );
        return;
      } else if (message.Status == NetworkProtocols.eFacebookOperationStatus.Failure_FacebookIDAssociatedToDifferentAccount) {
        ClearFacebookState();
        FApp.HUD.OpenOkDialog(
          FLoc.GetString("Friends.ConnectFacebook.AssociatedToADifferentAccount.Title"),
          FLoc.GetString("Friends.ConnectFacebook.AssociatedToADifferentAccount.Body")
        );
        return;
      } else if (message.Status == NetworkProtocols.eFacebookOperationStatus.Success_FacebookAccountDisconnected) {
        ClearFacebookState();
      }

      FApp.SocialManager.SendRequestGetFriends();
      SendRequestCheckForPlayerSocialRewards();

      if (FApp.PlayerMeta != null) {
        FApp.PlayerMeta.FacebookID = message.FacebookID;
        FacebookID = message.FacebookID;

        if (FacebookID != 0) {
          // Only friends already cached from the friend list get server account data; server
          // entries with no local match are ignored.
          foreach (var facebookFriend in message.FacebookFriends) {
            SocialPlayerData friend = Friends.FirstOrDefault(x => x.FacebookID == facebookFriend.FacebookID);
            if (friend != null) {
              friend.AccountSUID = facebookFriend.AccountSUID;
              friend.PlayerName = facebookFriend.PlayerName;
            }
          }

          // App requests are processed only once an account link is confirmed, since
          // SendRequestAppInviteAccepted needs FacebookID set.
          GetAppRequests();
        }
      }

      if (OnFacebookDataChanged != null) {
        OnFacebookDataChanged();
      }
    }
    private void Handle_ResponseAppInviteAccepted(NetworkProtocols.BotNetMessage obj) {
      if (!FB.IsInitialized) {
        return;
      }

      NetworkProtocols.ResponseAppInviteAccepted message = obj as NetworkProtocols.ResponseAppInviteAccepted;
      if (message == null) {
        return;
      }

      // An invite the server accepted is deleted from Facebook so it is not processed again on the
      // next sync.
      if (message.Status == NetworkProtocols.eSocialRewardOperationStatus.Success) {
        DeleteAppRequest(message.AppRequestID);
      }
    }

    /// <summary>
    /// Logs out only when the SDK is initialized, since logout needs it. The login-cancel flag and
    /// the error count survive this reset. It also resets the social page layout and notifies
    /// listeners, so callers don't need to.
    /// </summary>
    private void ClearFacebookState() {
      if (FB.IsInitialized) {
        FB.LogOut();
      }
      FacebookID = 0;
      FacebookName = string.Empty;
      Friends.Clear();
      mPortraitTimers.Clear();
      mFacebookTimingsAnalyticsSent = false;
      mSpitfireConnectRequestSent = false;

      FApp.HUD.PageSocial.LayoutFacebookPrecursor();

      if (OnFacebookDataChanged != null) {
        OnFacebookDataChanged();
      }
    }
    /// <summary>
    /// Starts the sequence: player info, then GetPlayerInfoCallback requests friend info, whose
    /// callback sends the connect request.
    /// </summary>
    private void GetPlayerInfo() {
      if (!IsLoggedIn) {
        return;
      }
      mPlayerInfoTimer = FHighPerfTimer.CreateAndStart();
      String requestString = "/me?fields=id, first_name, last_name, picture.width(176).height(176)";
      FB.API(requestString,
        HttpMethod.GET,
        GetPlayerInfoCallback);
    }
    /// <summary>
    /// On error the chain stops, so no friend info is fetched and no connect request is sent.
    /// </summary>
    private void GetPlayerInfoCallback(IGraphResult result) {
      mPlayerInfoTimer.Stop();
      if (result.Error != null) {
        HandleFacebookError(result);
        return;
      }
      CachePlayerInfo(result.ResultDictionary);
      GetFriendInfo();
    }
    /// <summary>
    /// Counts the error, then parses the raw JSON in three passes: error.code, then a string error
    /// containing "400 Bad Request", then error.facebookErrorCode. Codes 190, 400, 464 or 467
    /// unlink on the server before clearing state and show the app-removed dialog. Codes 460 or 463
    /// only clear state and show the session dialog. Anything unmatched falls through to the
    /// generic error dialog.
    /// </summary>
    private void HandleFacebookError(IResult result) {
      mErrorCount++;

      Dictionary<string, object> errorObj = Json.Deserialize(result.RawResult) as Dictionary<string, object>;
      if (errorObj != null) {
        Dictionary<string, object> errorInfo = errorObj["error"] as Dictionary<string, object>;
        if (errorInfo != null) {
          string code = errorInfo["code"].ToString();
          if (code == "190" || code == "400" || code == "464" || code == "467") {
            SendRequestConnectFacebookAccount(0);
            ClearFacebookState();
            FApp.HUD.OpenOkDialog(
              FLoc.GetString("Friends.FacebookAppRemoved.Title"),
              FLoc.GetString("Friends.FacebookAppRemoved.Body")
            );
            return;
          } else if (code == "460" || code == "463") {
            ClearFacebookState();
            FApp.HUD.OpenOkDialog(
              FLoc.GetString("Friends.FacebookSessionError.Title"),
              FLoc.GetString("Friends.FacebookSessionError.Body")
            );
            return;
          }
        }

        string errorString = errorObj["error"].ToString();
        if (errorString != null && errorString.Contains("400 Bad Request")) {
          SendRequestConnectFacebookAccount(0);
          ClearFacebookState();
          FApp.HUD.OpenOkDialog(
            FLoc.GetString("Friends.FacebookAppRemoved.Title"),
            FLoc.GetString("Friends.FacebookAppRemoved.Body")
          );
          return;
        }

        Dictionary<string, object> facebookErrorInfo = errorObj["error"] as Dictionary<string, object>;
        if (facebookErrorInfo != null) {
          string code = facebookErrorInfo.ContainsKey("facebookErrorCode") ? facebookErrorInfo["facebookErrorCode"].ToString() : null;
          if (code == "190" || code == "400" || code == "464" || code == "467") {
            SendRequestConnectFacebookAccount(0);
            ClearFacebookState();
            FApp.HUD.OpenOkDialog(
              FLoc.GetString("Friends.FacebookAppRemoved.Title"),
              FLoc.GetString("Friends.FacebookAppRemoved.Body")
            );
            return;
          } else if (code == "460" || code == "463") {
            ClearFacebookState();
            FApp.HUD.OpenOkDialog(
              FLoc.GetString("Friends.FacebookSessionError.Title"),
              FLoc.GetString("Friends.FacebookSessionError.Body")
            );
            return;
          }
        }
      }

      FApp.HUD.OpenOkDialog(
        FLoc.GetString("Friends.FacebookError.Title"),
        FLoc.GetString("Friends.FacebookError.Body")
      );
    }
    /// <summary>
    /// Nothing is cached without player metadata, though GetPlayerInfoCallback still moves on to
    /// friend info. The player's own portrait timer is created here; it is stopped at once when
    /// there is no picture URL, or else after the download finishes whether or not a texture came
    /// back.
    /// </summary>
    private void CachePlayerInfo(IDictionary<string, object> resultsDictionary) {
      if (FApp.PlayerMeta != null) {

        UInt64 fbID = UInt64.Parse(resultsDictionary["id"] as String);
        String firstName = resultsDictionary["first_name"] as String;
        String lastName = resultsDictionary["last_name"] as String;

        FacebookID = fbID;
        FacebookName = firstName + " " + lastName;

        if (!mPortraitTimers.ContainsKey(fbID)) {
          mPortraitTimers.Add(fbID, null);
        }
        mPortraitTimers[fbID] = FHighPerfTimer.CreateAndStart();

        String pictureURL = GraphUtil.DeserializePictureURL(resultsDictionary);
        if (string.IsNullOrEmpty(pictureURL)) {
          mPortraitTimers[fbID].Stop();
          return;
        }

        GraphUtil.LoadImgFromURL(
            pictureURL,
            delegate(Texture pictureTexture) {
              if (pictureTexture != null) {
                Futile.AtlasManager.LoadAtlasFromTexture(fbID.ToString(), pictureTexture);
              }

              if (mPortraitTimers.ContainsKey(fbID)) {
                mPortraitTimers[fbID].Stop();
              }

              CheckForAnalyticData();
            }
        );
      }
    }
    private void GetAppRequests() {
      if (!IsLoggedIn) {
        return;
      }

      String requestString = "/me/apprequests";
      FB.API(requestString,
        HttpMethod.GET,
        GetAppRequestsCallback);
    }
    /// <summary>
    /// Only the first invite from each sender is forwarded to the server; later ones are deleted at
    /// once. For requests from A, B, A, the first A and B are sent and the second A is deleted.
    /// </summary>
    private void GetAppRequestsCallback(IGraphResult result) {
      if (result.Error != null) {
        HandleFacebookError(result);
        return;
      }

      List<UInt64> friendsThatSentYouInvites = new List<UInt64>();

      System.Object dataObjects;
      if (result.ResultDictionary.TryGetValue("data", out dataObjects)) {
        List<System.Object> dataObjectList = (List<System.Object>)dataObjects;
        foreach (Dictionary<string, object> dataObject in dataObjectList) {
          string appRequestID = dataObject["id"] as string;

          Dictionary<string, object> fromID = dataObject["from"] as Dictionary<string, object>;
          UInt64 invitorFacebookID = UInt64.Parse(fromID["id"] as string);

          Dictionary<string, object> recipientInfo = dataObject["to"] as Dictionary<string, object>;
          UInt64 invitedFacebookID = UInt64.Parse(recipientInfo["id"] as string);

          if (friendsThatSentYouInvites.Contains(invitorFacebookID)) {
            DeleteAppRequest(appRequestID);
          } else {
            friendsThatSentYouInvites.Add(invitorFacebookID);
            SendRequestAppInviteAccepted(appRequestID, invitorFacebookID, invitedFacebookID);
          }
        }
      }
    }
    private void DeleteAppRequest(string appRequestID) {
      if (!IsLoggedIn) {
        return;
      }

      string message = string.Format("/{0}", appRequestID);
      FB.API(message, HttpMethod.DELETE);
    }
    /// <summary>
    /// Friend info is requested only after the player's info has been cached by
    /// GetPlayerInfoCallback.
    /// </summary>
    private void GetFriendInfo() {
      if (!IsLoggedIn) {
        return;
      }
      mFriendsInfoTimer = FHighPerfTimer.CreateAndStart();
      String requestString = "/me/friends?fields=id,first_name,last_name, picture.width(176).height(176)";
      FB.API(requestString,
        HttpMethod.GET,
        GetFriendInfoCallback);
    }
    private void GetFriendInfoCallback(IGraphResult result) {
      mFriendsInfoTimer.Stop();
      if (result.Error != null) {
        HandleFacebookError(result);
        return;
      }

      System.Object dataObject;
      if (result.ResultDictionary.TryGetValue("data", out dataObject)) {
        List<System.Object> dataObjectList = (List<System.Object>)dataObject;
        if (dataObjectList.Any()) {
          CacheFriendInfo(dataObjectList);
        }
      }

      // The connect request is sent even when the friend list is empty or missing, but only once
      // until state is cleared.
      if (!mSpitfireConnectRequestSent) {
        SendRequestConnectFacebookAccount(FacebookID);
        mSpitfireConnectRequestSent = true;
      }
    }
    /// <summary>
    /// Adds each friend not already listed and starts a portrait timer for each one with a picture
    /// URL. A timer is stopped, and analytics checked, only when its texture loads.
    /// </summary>
    private void CacheFriendInfo(List<System.Object> friendsList) {
      for (Int32 i = 0; i < friendsList.Count; ++i) {
        Dictionary<string, object> friendDictionary = friendsList[i] as Dictionary<string, object>;
        UInt64 fbID = UInt64.Parse(friendDictionary["id"] as String);
        String firstName = friendDictionary["first_name"] as String;
        String lastName = friendDictionary["last_name"] as String;

        if (Friends.All(x => x.FacebookID != fbID)) {
          Friends.Add(
            new SocialPlayerData {
              FacebookID = fbID,
              FacebookName = firstName + " " + lastName
            }
          );
        }

        String pictureURL = GraphUtil.DeserializePictureURL(friendDictionary);
        if (string.IsNullOrEmpty(pictureURL)) {
          continue;
        }

        if (!mPortraitTimers.ContainsKey(fbID)) {
          mPortraitTimers.Add(fbID, null);
        }
        mPortraitTimers[fbID] = FHighPerfTimer.CreateAndStart();

        GraphUtil.LoadImgFromURL(
          pictureURL, 
          delegate (Texture pictureTexture) {
            if (pictureTexture != null) {
              Futile.AtlasManager.LoadAtlasFromTexture(fbID.ToString(), pictureTexture);
              if (mPortraitTimers.ContainsKey(fbID)) {
                mPortraitTimers[fbID].Stop();
                CheckForAnalyticData();
              }
            }
          }
        );
      }
    }
    
    /// <summary>
    /// Removing before adding keeps the handler subscribed once; the subscription lasts until the
    /// server responds or a connection error occurs.
    /// </summary>
    private void ShowFacebookConnectingDialog() {
      FMetaManagerClient.ConnectivityStatusChangedEvent -= OnConnectivityStatusChanged;
      FMetaManagerClient.ConnectivityStatusChangedEvent += OnConnectivityStatusChanged;

      FApp.HUD.PageSocial.LayoutConnectingToFacebook();
    }
    /// <summary>
    /// Unsubscribes first so the handler can't fire again while state is being cleared.
    /// </summary>
    private void HandleConnectionError() {
      FMetaManagerClient.ConnectivityStatusChangedEvent -= OnConnectivityStatusChanged;
      mErrorCount++;

      ClearFacebookState();
      FApp.HUD.OpenOkDialog(
        FLoc.GetString("Friends.ConnectFacebook.ConnectionError.Title"),
        FLoc.GetString("Friends.ConnectFacebook.ConnectionError.Body")
      );
    }

    private void OnConnectivityStatusChanged() {
      // Any concern level at or above Concerned aborts the pending link and counts as an
      // error.
      if (FApp.MetaManager.GetConcernLevel() >= MetaConcernLevel.Concerned) {
        HandleConnectionError();
      }
    }
    /// <summary>
    /// The connecting layout and the connectivity watch must be in place before the first Graph
    /// request goes out.
    /// </summary>
    private void StartPullingFacebookData() {
      ShowFacebookConnectingDialog();
      GetPlayerInfo();
    }
    /// <summary>
    /// Sends only when player info, friend info and every portrait timer have finished, with one
    /// timer per friend plus the player's own. For example, with three friends, friend info of 200
    /// ms, friend portraits of 50, 60 and 70 ms and the player's own portrait of 40 ms, the friends
    /// total is 200 + 220 = 420 ms, because the sum includes the player's own portrait. With player
    /// info of 100 ms, the player total is 100 + 40 = 140 ms.
    /// </summary>
    private void CheckForAnalyticData() {
      if (!mFacebookTimingsAnalyticsSent) {
        if (mPlayerInfoTimer != null &&
          mPlayerInfoTimer.DurationMilli > 0.0 &&
          mLoginTimer != null &&
          mFriendsInfoTimer != null &&
          mFriendsInfoTimer.DurationMilli > 0.0 &&
          mPortraitTimers.Count == Friends.Count + 1 &&
          mPortraitTimers.All(x => x.Value != null && x.Value.DurationMilli > 0.0)
        ) {
          mLoginTimer.Stop();
          double totalFriendsInfoTime = mFriendsInfoTimer.DurationMilli + mPortraitTimers.Sum(x => x.Value.DurationMilli);
          double totalPlayerInfoTime = mPlayerInfoTimer.DurationMilli + mPortraitTimers[FacebookID].DurationMilli;
          AnalyticsHelper.CreateAndSendAnalyticsFactTangoClientFacebookTimings(FApp.MetaManager, FacebookID, mLoginTimer.DurationMilli, totalPlayerInfoTime, totalFriendsInfoTime, Friends.Count);
          mFacebookTimingsAnalyticsSent = true;
        }
      }
    }
  }
}
