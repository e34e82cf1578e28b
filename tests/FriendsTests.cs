/*
 * Tests friends, presence toasts, Facebook linking and invite rewards, both through the app's
 * Social pages and directly against MetaServer. SocialApp starts the meta and game servers. It
 * runs the app once to name the account and end its first-time flow, then starts it again up to
 * the hub. SecondPlayer is a raw socket client signed in as another account. It sends protocol
 * requests and takes replies from an inbox filled by a background reader. Screen checks only see
 * visible nodes. The last two tests use SecondPlayer clients alone and check the server's status
 * codes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Threading;
using System.Threading.Tasks;
using NetworkProtocols;
using TangoMeta;
using TangoMeta.Messages;
using TangoServers;
using UnityEngine;
using Xunit;
using static TestHost;

/// <summary>
/// Another player for the tests, beside the app's own: its own socket to the meta server, signed in as a new
/// device account with a name and a profile; it sends requests and reads what the server sends it.
/// </summary>
sealed class SecondPlayer : IDisposable
{
	readonly ClientWebSocket mSocket = new ClientWebSocket();
	/// <summary>
	/// Filled by Receive on a pool thread and drained by Next, so every access locks it.
	/// </summary>
	readonly List<object> mIncoming = new List<object>();
	int mBatchId;

	/// <summary>Signs in a new account of that name and runs its Init; with a sign-in of its own (e.g. an e-mail's) it only signs in, and its batches are numbered from firstBatchId.</summary>
	public SecondPlayer(int port, string name, FTangoAuth auth = null, int firstBatchId = 0)
	{
		mSocket.ConnectAsync(new Uri("ws://127.0.0.1:" + port + "/"), CancellationToken.None).Wait();
		// The reader starts before the hello is sent, so every reply lands in mIncoming for Next
		// to take.
		Task.Run(Receive);
		Send(new FServerHello { ClientVersion = TangoSim.FSim.EffectiveBuildNumber });
		Next<FServerHelloAck>();
		// The device id is the name plus a new Guid, so each SecondPlayer built without its own
		// auth is a new account.
		Send(new FTangoAuthRequest { Auth = auth ?? new FTangoAuth { AuthSystem = AuthSystem.AUTH_ANONYMOUS, DeviceId = name + Guid.NewGuid(), Username = name } });
		AccountId = Next<FTangoAuthResult>().Session.AccountId;
		mBatchId = firstBatchId;
		// FMetaCommandInit runs only for an account made here; a given auth just signs in.
		if (auth == null)
			Run(new FMetaCommandInit(name));
		Name = name;
	}

	public ulong AccountId { get; private set; }
	public string Name { get; private set; }

	/// <summary>Runs the commands in one batch and waits for its answer.</summary>
	public MetaBatchResultMessage Run(params FMetaCommand[] commands)
	{
		// Batch ids start at firstBatchId and go up by one per Run.
		FMetaCommandBatch batch = new FMetaCommandBatch(mBatchId++);
		foreach (FMetaCommand command in commands)
			batch.AddCommand(command);
		Send(new MetaBatchMessage { Batch = batch });
		// The reply taken is the first unread batch result, whatever its batch id.
		return Next<MetaBatchResultMessage>();
	}

	/// <summary>
	/// Bot-net messages travel inside a carrier, which Receive unwraps into the inbox.
	/// </summary>
	public void Send(BotNetMessage message) { Send(new BotNetMessageCarrier(message)); }

	public void Send(BaseMessage message) { mSocket.SendAsync(new ArraySegment<byte>(message.ToByteArray()), WebSocketMessageType.Binary, true, CancellationToken.None).Wait(); }

	/// <summary>The first message of that type (that matches) read and not yet taken, waiting up to 5 s for it.</summary>
	public T Next<T>(Func<T, bool> match = null) where T : class
	{
		for (int i = 0; i < 500; i++)
		{
			lock (mIncoming)
			{
				// mIncoming holds messages in arrival order, so this is the oldest match. Messages
				// that do not match stay for later calls. 500 tries at 10 ms give the 5 s wait.
				T found = mIncoming.OfType<T>().FirstOrDefault(m => match == null || match(m));
				if (found != null)
				{
					mIncoming.Remove(found);
					return found;
				}
			}
			Thread.Sleep(10);
		}
		throw new TimeoutException("no " + typeof(T).Name);
	}

	async Task Receive()
	{
		byte[] buffer = new byte[65536];
		MemoryStream data = new MemoryStream();
		while (mSocket.State == WebSocketState.Open)
		{
			WebSocketReceiveResult result = await mSocket.ReceiveAsync(new ArraySegment<byte>(buffer), CancellationToken.None);
			// A message can span several frames, so bytes gather until EndOfMessage and the stream
			// is emptied for the next message.
			data.Write(buffer, 0, result.Count);
			if (!result.EndOfMessage)
				continue;
			BaseMessage message = BaseMessage.BinRead(data.ToArray());
			data.SetLength(0);
			lock (mIncoming)
				mIncoming.Add(message is BotNetMessageCarrier ? (object)((BotNetMessageCarrier)message).GetMessage() : message);
		}
	}

	/// <summary>
	/// Abort drops the socket without a close handshake; the later tests use this to make the
	/// player go offline.
	/// </summary>
	public void Dispose() { mSocket.Abort(); }
}

/// <summary>The stand-in servers on free ports and the app signed in to its own named account, as the example starts it.</summary>
sealed class SocialApp : IDisposable
{
	readonly GameObject mApp;
	readonly GameServer mGameServer;

	public SocialApp(string name)
	{
		int port = FreePort(), gamePort = FreePort();
		Environment.SetEnvironmentVariable("TANGO_META_URL", "ws://127.0.0.1:" + port + "/");
		// The game server's port reaches the app through TANGO_GAME_PORT, as the meta server's
		// does through TANGO_META_URL.
		Environment.SetEnvironmentVariable("TANGO_GAME_PORT", gamePort.ToString());
		mGameServer = new GameServer(gamePort);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", Path.Combine(Path.GetTempPath(), "tango-social-" + Guid.NewGuid()));
		Server = new MetaServer(port) { AllowRestrictedMetaCommands = true };
		// A first run names the new account and ends its first-time flow; the app then starts again as a returning player.
		(mApp = new GameObject("App")).AddComponent<FApp>();
		Until(() => FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online);
		FApp.MetaManager.CallFTUEDone();
		FApp.MetaConnection.SendSetNickname(name);
		// Waits on the server's store until the name and FTUEDone are saved.
		Until(() => Account.Info.Username == name && Account.PlayerMeta.FTUEDone);
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		(mApp = new GameObject("App")).AddComponent<FApp>();
		// The second start must be Online with the hub as the top page before any test step runs.
		Until(() => FMetaManagerClient.ConnectivityStatus == ConnectivityStatus.Online && FApp.HUD.TopPage == FApp.HUD.PageBlade);
	}

	public MetaServer Server { get; private set; }
	/// <summary>
	/// Read from the server's store on every access, for the account the app is signed in to.
	/// </summary>
	public MetaAccountStore.Account Account { get { return Server.Store.Get(FApp.MetaConnection.GetAccountId()); } }
	public string FullName { get { return FApp.PlayerMeta.UserName; } }

	/// <summary>Runs frames until the condition holds (at most 10 s).</summary>
	public static void Until(Func<bool> condition)
	{
		// 1000 frames of at least 10 ms each give the 10 s bound. The final assert turns a timeout
		// into a failure.
		for (int i = 0; i < 1000 && !condition(); i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(10);
		}
		Assert.True(condition());
	}

	public static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.Frame(1f / 60f);
			Thread.Sleep(5);
		}
	}

	/// <summary>Touches the (topmost) node of that name on screen, as the example's tap does.</summary>
	public static void Tap(string nodeName)
	{
		FNode node = Futile.FindNode(nodeName);
		Assert.NotNull(node);
		Assert.NotNull(Futile.TouchManager.Tap(node.ScreenCenter));
		Frames(2);
	}

	/// <summary>Touches the button of that name in the row (the nearest node holding both) showing the text.</summary>
	public static void TapBeside(string text, string buttonName)
	{
		FNode label = Find(Futile.Stage, node => node is FLabel && ((FLabel)node).Text == text);
		Assert.NotNull(label);
		FNode button = null;
		// Walks up from the label's parent. The first ancestor holding a visible node of that name
		// gives the button, so a button in the label's own row wins over one further up.
		for (FNode row = label.Parent; row != null && button == null; row = row.Parent)
			button = Find(row, node => node.Name == buttonName);
		Assert.NotNull(button);
		Assert.NotNull(Futile.TouchManager.Tap(button.ScreenCenter));
		Frames(2);
	}

	static FNode Find(FNode node, Func<FNode, bool> match)
	{
		// An invisible node hides its whole subtree from every search.
		if (!node.Visible)
			return null;
		if (match(node))
			return node;
		foreach (FNode child in node.Children)
		{
			FNode found = Find(child, match);
			if (found != null)
				return found;
		}
		return null;
	}

	/// <summary>The texts of the visible labels under the named node, in the tree's order.</summary>
	public static List<string> TextsUnder(string nodeName)
	{
		List<string> texts = new List<string>();
		FNode node = Futile.FindNode(nodeName);
		if (node != null)
			Find(node, child => { if (child is FLabel && !string.IsNullOrEmpty(((FLabel)child).Text)) texts.Add(((FLabel)child).Text); return false; });
		return texts;
	}

	/// <summary>The texts of the visible labels of those names on screen, in the tree's order.</summary>
	public static List<string> Texts(params string[] labelNames)
	{
		List<string> texts = new List<string>();
		Collect(Futile.Stage, labelNames, texts);
		return texts;
	}

	static void Collect(FNode node, string[] names, List<string> texts)
	{
		if (!node.Visible)
			return;
		// Children are still searched after a match, so nested labels of the same names are all
		// collected.
		if (names.Contains(node.Name) && node is FLabel)
			texts.Add(((FLabel)node).Text);
		foreach (FNode child in node.Children)
			Collect(child, names, texts);
	}

	/// <summary>The hub's Social spindle is tapped once the hub has settled.</summary>
	public static void OpenSocial()
	{
		// The 60 frames let the hub settle before the tap. Until then waits for the Social page to
		// finish its transition.
		Frames(60);
		Tap("PageBlade.ButtonSocial.Button");
		Until(() => FApp.HUD.PageSocial.OnStage && !FApp.HUD.PageSocial.IsTransitioning);
	}

	public void Dispose()
	{
		UnityEngine.Object.Destroy(mApp);
		EngineHost.Frame(1f / 60f);
		Server.Dispose();
		mGameServer.Dispose();
		Environment.SetEnvironmentVariable("TANGO_META_URL", null);
		Environment.SetEnvironmentVariable("TANGO_GAME_PORT", null);
		Environment.SetEnvironmentVariable("TANGO_DATA_DIR", null);
	}
}

public class FriendsTests
{
	/// <summary>The friend the app's player makes: the second player asks by name and the app's player accepts.</summary>
	internal static void Befriend(SocialApp app, SecondPlayer other)
	{
		// After the app's player accepts, Bob's PushFriendUpdate is taken here, so later Next
		// calls on him do not see it.
		other.Send(new RequestCreateFriendRequestByName { PlayerName = app.FullName });
		SocialApp.Until(() => FApp.SocialManager.HasFriendRequests);
		FApp.SocialManager.SendAcceptFriendRequest(other.AccountId);
		SocialApp.Until(() => FApp.SocialManager.HasFriends);
		other.Next<PushFriendUpdate>();
	}

	[Fact]
	public void TheAddFriendPageSendsARequestByNameAndShowsTheServersRefusalOfAnUnknownName()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			SocialApp.OpenSocial();
			SocialApp.Tap("Button.Friends.AddFriendsButton");
			Assert.True(FApp.HUD.PageAddFriend.OnStage);
			// An id seven past Bob's names nobody, and the server's PlayerNotFound is shown as the
			// error page's text.
			Futile.TypeText("Bob#" + (bob.AccountId + 7));
			SocialApp.Tap("SearchButton");
			SocialApp.Until(() => FApp.HUD.PageGenericError.OnStage);
			Assert.Equal("Friends.FriendRequestCreate.CreateFriendRequestStatus_PlayerNotFound", FApp.HUD.PageGenericError.Text);

			((FTextEntry)Futile.FindNode("SearchEntry")).SetText(string.Empty, false);
			// The lower-case "bob" with Bob's real id reaches Bob, so the lookup here does not
			// depend on the name's case.
			Futile.TypeText("bob#" + bob.AccountId);
			SocialApp.Tap("SearchButton");
			FriendRequestReceived received = bob.Next<FriendRequestReceived>();
			Assert.Equal((FApp.MetaConnection.GetAccountId(), app.FullName), (received.OriginatorAccountSUID, received.OriginatorName));
		}
	}

	[Fact]
	public void RequestsListOnTopTheAcceptedOneBecomesARankedFriendOnBothSidesAndADeniedOneGoes()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		using (SecondPlayer cid = new SecondPlayer(app.Server.Port, "Cid"))
		{
			// Bob is raised to level 3 so that he ranks above Ann.
			bob.Run(new TangoMeta.MetaCommands.Restricted.FMetaCommandGrantPlayerLevel(3, false));
			SocialApp.OpenSocial();
			cid.Send(new RequestCreateFriendRequestByName { PlayerName = app.FullName });
			SocialApp.Until(() => SocialApp.Texts("Friends.FriendRequest.Name").Count == 1);
			bob.Send(new RequestCreateFriendRequestByName { PlayerName = app.FullName });
			SocialApp.Until(() => SocialApp.Texts("Friends.FriendRequest.Name").Count == 2);
			// Request rows come first in the order they arrived, Cid then Bob, followed by Ann's
			// own friend row.
			Assert.Equal(new[] { "Cid", "Bob", "Ann" }, SocialApp.Texts("Friends.FriendRequest.Name", "Friends.Friend.DisplayName"));

			// The topmost accept button is the last row's: Bob's.
			SocialApp.Tap("Button.Friends.FriendRequest.AcceptButton");
			SocialApp.Until(() => SocialApp.Texts("Friends.Friend.DisplayName").Count == 2);
			// Ranked: Bob's level is above Ann's; the request left stays on top.
			Assert.Equal(new[] { "Cid", "Bob", "Ann" }, SocialApp.Texts("Friends.FriendRequest.Name", "Friends.Friend.DisplayName"));
			// The two friend rows are ranked 1 and 2.
			Assert.Equal(new[] { "1", "2" }, SocialApp.Texts("Friends.Friend.SocialRank"));
			FriendItem bobsNewFriend = bob.Next<PushFriendUpdate>().UpdatedFriendItem;
			Assert.Equal((app.FullName, ePlayerPresence.PlayerPresence_Online), (bobsNewFriend.PlayerName, bobsNewFriend.Presence));

			// Only Cid's request row is left, so its reject button is the one tapped.
			SocialApp.Tap("Button.Friends.FriendRequest.RejectButton");
			SocialApp.Until(() => SocialApp.Texts("Friends.FriendRequest.Name").Count == 0);
			cid.Send(new RequestGetFriends());
			// Cid ends with no friends and Bob with only the app's player.
			Assert.Empty(cid.Next<ResponseGetFriends>().Friends);
			bob.Send(new RequestGetFriends());
			Assert.Equal(new[] { app.FullName }, bob.Next<ResponseGetFriends>().Friends.Select(f => f.PlayerName));
		}
	}

	[Fact]
	public void AFriendsDetailsRemoveTheFriendOnBothSides()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			Befriend(app, bob);
			SocialApp.OpenSocial();
			// The rows are Ann's own (no remove button) and Bob's; the topmost found is the last row, Bob's.
			Assert.Equal(new[] { "Ann", "Bob" }, SocialApp.Texts("Friends.Friend.DisplayName"));
			SocialApp.Tap("Button.Social.PlayerItem.ButtonDetails");
			SocialApp.Until(() => Futile.FindNode("FriendDetails") != null);
			SocialApp.Tap("Button.FriendDetails.RemoveFriendButton");
			// Bob is told of the removal with the app account's id.
			Assert.Equal(FApp.MetaConnection.GetAccountId(), bob.Next<FriendRemoved>().FriendAccountSUID);
			SocialApp.Until(() => !FApp.SocialManager.HasFriends);
			bob.Send(new RequestGetFriends());
			Assert.Empty(bob.Next<ResponseGetFriends>().Friends);
		}
	}

	[Fact]
	public void AFriendsRareCardAndPresenceShowAsToastsOneAtATime()
	{
		using (SocialApp app = new SocialApp("Ann"))
		{
			// Bob is not in a using block because he is disposed partway through to go offline.
			SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob");
			Befriend(app, bob);
			// A common card is no news; the legendary one is.
			bob.Run(new TangoMeta.MetaCommands.Restricted.FMetaCommandGrantCard("Footman", 1));
			bob.Run(new TangoMeta.MetaCommands.Restricted.FMetaCommandGrantCard("ElfQueen", 1));
			bob.Dispose();
			// Aborting Bob's socket must make the server report him offline to the app's friend
			// list.
			SocialApp.Until(() => FApp.SocialManager.GetFriends()[0].Presence == ePlayerPresence.PlayerPresence_Offline);
			List<string> shown = new List<string>();
			// Each frame at most one toast may show. Distinct texts are gathered until two have
			// been seen and none is showing. The common Footman gives no toast.
			SocialApp.Until(() =>
			{
				List<string> toasts = SocialApp.Texts("PageToast.Text");
				Assert.True(toasts.Count <= 1);
				if (toasts.Count == 1 && !shown.Contains(toasts[0]))
					shown.Add(toasts[0]);
				return shown.Count == 2 && toasts.Count == 0;
			});
			Assert.Equal(new[] { "Bob earned ElfQueen!", "Bob is Offline." }, shown);
		}
	}

	[Fact]
	public void FacebookLinkAndInviteGoToTheSignInStandInWhichNeverSignsInSoNoAccountIsLinked()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			SocialApp.OpenSocial();
			// Connecting shows the Facebook error dialog. After it is dismissed, nothing is linked
			// on the client or on the server.
			SocialApp.Tap("Button.Friends.ConnectFacebookButton");
			SocialApp.Until(() => Futile.FindNode("OkDialog") != null);
			Assert.Equal(new[] { "Friends.FacebookError.Title" }, SocialApp.Texts("OkDialog.Title"));
			SocialApp.Tap("OkDialog.Button0");
			Assert.Equal((false, 0UL, 0UL), (FApp.SocialManager.IsFacebookLoggedIn, FApp.PlayerMeta.FacebookID, app.Account.PlayerMeta.FacebookID));

			// The invite asks the stand-in, which answers with an error: nothing is sent, nothing opens.
			Befriend(app, bob);
			// Waits until the invite button is up and no dialog remains before tapping it.
			SocialApp.Until(() => Futile.FindNode("Button.Friends.FacebookInviteButton") != null && Futile.FindNode("OkDialog") == null);
			SocialApp.Tap("Button.Friends.FacebookInviteButton");
			SocialApp.Frames(30);
			Assert.Null(Futile.FindNode("OkDialog"));

			// An account linked elsewhere is unlinked as the account panel's Facebook button does.
			FApp.MetaConnection.SendMessageToServer(new RequestConnectFacebookAccount { FacebookID = 111 });
			SocialApp.Until(() => FApp.PlayerMeta.FacebookID == 111 && app.Account.PlayerMeta.FacebookID == 111);
			// Disconnecting must clear the id to 0 both on the client and in the server's store.
			FApp.SocialManager.DisconnectFacebookAccount();
			SocialApp.Until(() => FApp.PlayerMeta.FacebookID == 0 && app.Account.PlayerMeta.FacebookID == 0);
		}
	}

	[Fact]
	public void AnInviteRewardPushedByTheServerShowsTheRewardButtonAndIsClaimedThroughItsCommand()
	{
		using (SocialApp app = new SocialApp("Ann"))
		using (SecondPlayer bob = new SecondPlayer(app.Server.Port, "Bob"))
		{
			Befriend(app, bob);
			// Ann's account is linked to Facebook ID 111, as a signed-in SDK would have linked it; Bob came through her invite.
			FApp.MetaConnection.SendMessageToServer(new RequestConnectFacebookAccount { FacebookID = 111 });
			SocialApp.Until(() => FApp.PlayerMeta.FacebookID == 111);
			SocialApp.OpenSocial();
			// No rewards button shows before any invite is accepted.
			Assert.Null(Futile.FindNode("Button.Friends.FriendRewardsButton"));
			bob.Send(new RequestConnectFacebookAccount { FacebookID = 222 });
			// Bob links id 222, then reports accepting the invite from 111 to 222. The server
			// pushes the reward to Ann, and the button appears.
			bob.Send(new RequestAppInviteAccepted { AppRequestID = "r1", InvitorFacebookID = 111, InvitedFacebookID = 222 });
			Assert.Equal(eSocialRewardOperationStatus.Success, bob.Next<ResponseAppInviteAccepted>().Status);
			SocialApp.Until(() => Futile.FindNode("Button.Friends.FriendRewardsButton") != null);

			SocialApp.Tap("Button.Friends.FriendRewardsButton");
			SocialApp.Until(() => FApp.HUD.PageSocialReward.OnStage && !FApp.HUD.PageSocialReward.TransitionInInProgress);
			SocialApp.Frames(2);
			SocialApp.Tap("Button.PageSocialReward.ButtonRewards");
			SocialApp.Until(() => FApp.HUD.PageRewards.OnStage);
			// Claiming sets the SocialReward.1 cooldown on the server and empties the client's
			// reward list.
			Assert.NotEqual(DateTime.MinValue, app.Account.PlayerMeta.GetCooldown("SocialReward.1"));
			Assert.Empty(FApp.SocialManager.SocialRewards);
		}
	}

	[Fact]
	public void TheServerRefusesFriendRequestsItCannotMakeAndAnAcceptedOneEndsTheOtherWay()
	{
		using (MetaServer server = new MetaServer(FreePort()))
		using (SecondPlayer ann = new SecondPlayer(server.Port, "Ann"))
		using (SecondPlayer bob = new SecondPlayer(server.Port, "Bob"))
		{
			Func<SecondPlayer, string, eCreateFriendRequestStatus> ask = (player, name) =>
			{
				player.Send(new RequestCreateFriendRequestByName { PlayerName = name });
				return player.Next<ResponseCreateFriendRequestByName>().Status;
			};
			// An id that is not Bob's gives PlayerNotFound, as does a bare name. Ann's own tag
			// gives CannotAddSelf. Bob's real tag succeeds once, then gives AlreadyRequested. Bob
			// asking Ann while her request is pending still succeeds.
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_PlayerNotFound, ask(ann, "Bob#" + ann.AccountId));
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_PlayerNotFound, ask(ann, "Bob"));
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_CannotAddSelf, ask(ann, "Ann#" + ann.AccountId));
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_Success, ask(ann, "Bob#" + bob.AccountId));
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_AlreadyRequested, ask(ann, "Bob#" + bob.AccountId));
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_Success, ask(bob, "Ann#" + ann.AccountId));

			bob.Send(new RequestAcceptFriendRequest { AccountSUID = ann.AccountId });
			// Bob accepts Ann's request once. A second accept or a deny of the same request then
			// fails.
			Assert.Equal(eAcceptFriendRequestStatus.AcceptFriendRequestStatus_Success, bob.Next<ResponseAcceptFriendRequest>().Status);
			bob.Send(new RequestAcceptFriendRequest { AccountSUID = ann.AccountId });
			Assert.Equal(eAcceptFriendRequestStatus.AcceptFriendRequestStatus_Failure, bob.Next<ResponseAcceptFriendRequest>().Status);
			bob.Send(new RequestDenyFriendRequest { AccountSUID = ann.AccountId });
			Assert.Equal(eDenyFriendRequestStatus.DenyFriendRequestStatus_Failure, bob.Next<ResponseDenyFriendRequest>().Status);
			// Bob's request to Ann went with the accept.
			ann.Send(new RequestGetFriendRequests());
			Assert.Empty(ann.Next<ResponseGetFriendRequests>().FriendRequests);
			// Once they are friends, a new request from Ann gives AlreadyFriends.
			Assert.Equal(eCreateFriendRequestStatus.CreateFriendRequestStatus_AlreadyFriends, ask(ann, "Bob#" + bob.AccountId));
		}
	}

	[Fact]
	public void AFacebookIdLinksToOneAccountItsFriendsListAndAnInviteRewardsOnceTillClaimed()
	{
		using (MetaServer server = new MetaServer(FreePort()))
		using (SecondPlayer ann = new SecondPlayer(server.Port, "Ann"))
		using (SecondPlayer bob = new SecondPlayer(server.Port, "Bob"))
		{
			Func<SecondPlayer, ulong, ResponseConnectFacebookAccount> link = (player, facebookID) =>
			{
				// Every link sends 111 as the player's Facebook friend list.
				player.Send(new RequestConnectFacebookAccount { FacebookID = facebookID, FacebookIDs = { 111 } });
				return player.Next<ResponseConnectFacebookAccount>();
			};
			// Ann takes id 111, so Bob cannot take it, and Ann cannot switch to 333. Bob linking
			// 222 with friend 111 gets Ann's account back and lists 111 among his friends.
			Assert.Equal(eFacebookOperationStatus.Success, link(ann, 111).Status);
			Assert.Equal(eFacebookOperationStatus.Failure_FacebookIDAssociatedToDifferentAccount, link(bob, 111).Status);
			Assert.Equal(eFacebookOperationStatus.Failure_AccountAssociatedToDifferentFacebookID, link(ann, 333).Status);
			Assert.Equal(new[] { ann.AccountId }, link(bob, 222).FacebookFriends.Select(f => f.AccountSUID));
			bob.Send(new RequestGetFriends());
			Assert.Equal(new[] { 111UL }, bob.Next<ResponseGetFriends>().Friends.Select(f => f.FacebookID));

			Func<SecondPlayer, eSocialRewardOperationStatus> invited = player =>
			{
				player.Send(new RequestAppInviteAccepted { AppRequestID = "r", InvitorFacebookID = 111, InvitedFacebookID = 222 });
				return player.Next<ResponseAppInviteAccepted>().Status;
			};
			// The first invite succeeds and pushes one FriendInviteAccepted reward to Ann naming
			// Bob. Reporting it again fails, whether Bob or Ann sends it.
			Assert.Equal(eSocialRewardOperationStatus.Success, invited(bob));
			PlayerSocialReward reward = ann.Next<PushPlayerSocialRewardAvailable>().Rewards.Single();
			Assert.Equal((eSocialRewardType.FriendInviteAccepted, bob.AccountId), (reward.RewardType, reward.InvitedAccountSUID));
			Assert.Equal(eSocialRewardOperationStatus.Failure, invited(bob));
			Assert.Equal(eSocialRewardOperationStatus.Failure, invited(ann));
			ann.Send(new RequestCheckForPlayerSocialRewards());
			// The reward is still offered until it is claimed, and gone after the claim.
			Assert.Single(ann.Next<PushPlayerSocialRewardAvailable>().Rewards);
			Assert.True(ann.Run(new FMetaCommandClaimSocialReward(reward.RewardID, (int)reward.RewardType)).BatchResult.CommandResults[0].WasSuccessful());
			ann.Send(new RequestCheckForPlayerSocialRewards());
			Assert.Empty(ann.Next<PushPlayerSocialRewardAvailable>().Rewards);

			// Linking id 0 disconnects Ann: the server clears her Facebook id, and Bob's
			// Facebook-made friendship is gone.
			Assert.Equal(eFacebookOperationStatus.Success_FacebookAccountDisconnected, link(ann, 0).Status);
			Assert.Equal(0UL, server.Store.Get(ann.AccountId).PlayerMeta.FacebookID);
			bob.Send(new RequestGetFriends());
			Assert.Empty(bob.Next<ResponseGetFriends>().Friends);
		}
	}
}
