/*
 * Owns one game-server connection for a networked match, on a GameObject that survives scene loads
 * and is found again by its fixed name. CreateAndConnect builds the object and starts connecting,
 * and the connection's events then drive the helper, which turns connect, failure, reconnect,
 * unresponsiveness and disconnect into wait or OK dialogs. Update pumps the connection until the
 * first successful connect and, every frame, checks for a queued graceful-disconnect message. The
 * shutting-down and showing-disconnected flags are shared by the disconnect handlers so that only
 * one of them reacts, and teardown goes through Destroy so OnDestroy can pass on who asked for it.
 */
using System;
using TangoSim;
using UnityEngine;

public class FSimGameConnectionHelper : MonoBehaviour
{
    /// <summary>
    /// Used by both CreateAndConnect and GetCurrent. GetCurrent finds the helper only by this name.
    /// </summary>
    private const string cGameObjectName = "zzzConnectionHelper";

    protected FPageOkDialog mWaitDialog;
    /// <summary>
    /// While true, Update calls UpdateConnection each frame. OnConnected clears it and nothing here
    /// sets it again.
    /// </summary>
    protected bool mAutoUpdateConnection = true;

    public FSimGameConnection Connection { get; protected set; }

    protected bool mShuttingDown = false;

    protected bool mShowingUnresponsiveDialog = false;
    protected bool mShowingReconnectDialog = false;

    protected bool mShowingDisconnectedDialog = false;
    /// <summary>
    /// Set by OnGracefulServerDisconnect and consumed by CheckGracefulDisconnect on a later frame.
    /// While it is non-null, OnDisconnected shows no dialog of its own.
    /// </summary>
    protected FGameServerMessageDisconnect mGracefulDisconnectMessage = null;

    /// <summary>
    /// Caller stack captured in Destroy and handed to Connection.Disconnect in OnDestroy. It stays
    /// null if the object is destroyed some other way.
    /// </summary>
    protected string mDestroyStackTrace = null;

    public static FSimGameConnectionHelper CreateAndConnect(string serverAddress, int serverPort, Guid clientGuid, GameServerClient gameServerClient)
    {
        var go = new GameObject(cGameObjectName);
        // Keeps the helper and its connection alive across scene loads.
        DontDestroyOnLoad(go);

        var helper = go.AddComponent<FSimGameConnectionHelper>();
        helper.Connect(serverAddress, serverPort, clientGuid, gameServerClient);

        return helper;
    }

    public static FSimGameConnectionHelper GetCurrent()
    {
        var go = GameObject.Find(cGameObjectName);
        return go.GetComponent<FSimGameConnectionHelper>();
    }

    protected void Connect(string serverAddress, int serverPort, Guid clientGuid, GameServerClient gameServerClient)
    {
        Connection = new FSimGameConnection();
        // Handlers are attached before Connect is called, so they are in place for any event the
        // connection attempt raises.
        Connection.ConnectedEvent += OnConnected;
        Connection.ConnectionFailedEvent += OnConnectionFailed;
        Connection.DisconnectedEvent += OnDisconnected;
        Connection.GracefulServerDisconnectEvent += OnGracefulServerDisconnect;

        var serverGameManager = FApp.ServerGameManager;
        // A host whose server game is still Creating or InLobby gets no connecting dialog. A later
        // failure then reaches EndWaitWithMessage with no dialog open, so only Destroy has an
        // effect.
        if (serverGameManager != null &&
            (serverGameManager.CurrentState == GameServerState.Creating ||
            serverGameManager.CurrentState == GameServerState.InLobby))
        {
            // We're the host and we're just waiting for the other guy to be ready, so don't show a "connecting..." dialog
        }
        else
        {
            ShowWaitDialog(FLoc.GetString("GameServer.Connecting"), string.Empty, null);
        }

        Connection.GameServerClient = gameServerClient;
        Connection.Connect(serverAddress, serverPort, clientGuid);
    }

    protected void OnConnected(FGameServerMessageConnectResponse response)
    {
        // From here on Update stops calling UpdateConnection. Connection.Update and the reconnect
        // and unresponsive checks then run only if UpdateConnection is called some other way.
        mAutoUpdateConnection = false;
        ClearWaitDialog();

        if (FApp.VisWorld != null && FApp.VisWorld.SimWorld != null)
        {
            // Sim game is already loaded, probably due to reconnect
        }
        else
        {
            // Hands this helper and the server's connect response to FApp to start the sim game.
            FApp.FinishStartServerSimGame(this, response);
        }
    }

    protected void OnConnectionCanceled()
    {
        // Does nothing unless a wait dialog is open, so a cancel after the dialog is cleared is
        // ignored.
        if (mWaitDialog == null)
        {
            return;
        }

        if (FApp.MetaConnection.SupportsBotNetMessages)
        {
            // Host
            FApp.ServerGameManager.Cancel();
        }

        ClearWaitDialog();
        Destroy();
    }

    protected void OnConnectionFailed(FGameServerMessageConnectResponse.ConnectionResults connectResult)
    {
        var error = FLoc.GetString("GameServer.ConnectionFailed");

        // if we're already in the middle of a game and we just can't reconnect,
        // we essentially have a disconnect, so handle that path
        if (FApp.VisWorld != null && !FApp.VisWorld.SimWorld.IsDone)
        {
            OnDisconnected();
        }
        else
        {
            // The connecting dialog, if open, becomes an OK dialog showing the failure text, and
            // the helper is torn down.
            EndWaitWithMessage(error);
            Destroy();
        }
    }

    protected void OnDisconnected()
    {
        if (mShuttingDown || mShowingDisconnectedDialog || (Connection != null && Connection.CalledDisconnect))
        {
            // I don't remember why this was the case, but I believe that when we call Disconnect on the connection
            // we get a disconnect message and that triggers this callback. If we have already called disconnect, we
            // want to avoid a dialog like this.
            if (FApp.VisWorld != null && !FApp.VisWorld.GameOver)
            {
                // A disconnect happened for some reason other than game over (probably closing the app)
                // End the game with an outcome of null to indicate it ended mid-game.
                FApp.VisWorld.HandleGameEnd(Fix64.Zero);
            }

            return;
        }

        // A queued graceful message takes precedence, because CheckGracefulDisconnect will show
        // its more specific text instead.
        if (mGracefulDisconnectMessage != null)
        {
            // Don't show disconnect dialog since we have a graceful disconnect message queued
            return;
        }

        // This flag is set before the mid-game check. Even when no dialog opens here, later
        // OnDisconnected and OnGracefulServerDisconnect calls still return early.
        mShowingDisconnectedDialog = true;
        if (FApp.VisWorld != null && !FApp.VisWorld.SimWorld.IsDone)
        {
            FApp.HUD.OpenOkDialog(FLoc.GetString("MP.DisconnectedTitle"), FLoc.GetString("MP.DisconnectedBody"),
                () =>
                {
                    FApp.QuitGame();
                });
        }
    }

    protected void OnGracefulServerDisconnect(FGameServerMessageDisconnect message)
    {
        if (mShuttingDown)
        {
            FCoreUtil.Log("OnGracefulServerDisconnect -- ignoring because we're shutting down.");
            return;
        }

        // Once a disconnect dialog is up, a later graceful message is dropped rather than queued,
        // so at most one such dialog opens.
        if (mShowingDisconnectedDialog)
        {
            FCoreUtil.Log("OnGracefulServerDisconnect -- ignoring because we're showing disconnected dialog.");
            return;
        }

        FCoreUtil.Log("OnGracefulServerDisconnect -- notifying. reason: " + message.Reason);

        // Defer the handling of this message until the next simulation frame, so that sim commands from the other player have time to come in
        mGracefulDisconnectMessage = message;
    }

    /// <summary>
    /// Runs every Update while a graceful message is queued, and acts only once the sim has no
    /// pending commands. Example: the other player withdraws while their last commands are still
    /// pending. The message waits until those commands run, and on a later frame the other-player
    /// dialog opens, unless the sim finished meanwhile, in which case the message is dropped.
    /// </summary>
    protected void CheckGracefulDisconnect()
    {
        if (mGracefulDisconnectMessage == null)
        {
            return;
        }

        if (FApp.VisWorld == null)
        {
            FCoreUtil.Log("Had a graceful disconnect, but visworld was already gone");
            mGracefulDisconnectMessage = null;
            return;
        }

        if (FApp.VisWorld.SimWorld.HasPendingSimCommands)
        {
            // Wait til next frame since we've got commands to process, otherwise the graceful disconnect dialog will show up a frame late
            return;
        }

        if (FApp.VisWorld.SimWorld.IsDone)
        {
            FCoreUtil.Log("Had a graceful disconnect, but game is already done");
            mGracefulDisconnectMessage = null;
            return;
        }

        var reason = mGracefulDisconnectMessage.Reason;
        // Unlike the other early exits, this one keeps the message queued. The check then repeats
        // every frame, and OnDisconnected stays silent.
        if (reason == FGameServerMessageDisconnect.Reasons.ServerClientLostCenter)
        {
            FCoreUtil.Log("Had a graceful disconnect, but game is over");
            return;
        }

        FCoreUtil.Log("Had a graceful disconnect and we're going to show a message, reason: " + reason + ", sim world state: " + FApp.VisWorld.SimWorld.State);

        string title;
        string body;

        // Only a withdrawal or quit by the other side gets the other-player wording. Every other
        // reason uses the generic disconnected text.
        if (reason == FGameServerMessageDisconnect.Reasons.PlayerWithdrew ||
            reason == FGameServerMessageDisconnect.Reasons.ClientQuitGame)
        {
            title = FLoc.GetString("MP.OtherPlayerDisconnectedTitle");
            body = FLoc.GetString("MP.OtherPlayerDisconnectedBody");
        }
        else
        {
            title = FLoc.GetString("MP.DisconnectedTitle");
            body = FLoc.GetString("MP.DisconnectedBody");
        }

        // The flag makes later disconnect callbacks return early. Pressing OK in the dialog quits
        // the game.
        mShowingDisconnectedDialog = true;
        FApp.HUD.OpenOkDialog(title, body,
            () => { FApp.QuitGame(); });

        mGracefulDisconnectMessage = null;
    }

    protected void ClearWaitDialog()
    {
        if (mWaitDialog == null)
        {
            return;
        }

        mWaitDialog.ClearActions();
        mWaitDialog.Close();
        mWaitDialog = null;
        // Both flags describe the dialog just closed, so they are reset with it. This lets
        // UpdateConnection show a new reconnect or unresponsive dialog later.
        mShowingUnresponsiveDialog = false;
        mShowingReconnectDialog = false;
    }

    protected void EndWaitWithMessage(string message)
    {
        if (mWaitDialog == null)
        {
            return;
        }

        // Turns the open spinner dialog into a message with an OK button instead of closing it.
        mWaitDialog.SetButton0Visible(true);
        mWaitDialog.SetButton0Text(FLoc.GetString("OkButton"));
        mWaitDialog.AndroidBackButton = FPageOkDialog.AndroidBackButtonType.Button0;
        mWaitDialog.SetBodyText(message);
        mWaitDialog.TurnOffSpinner();
        // The reference is dropped but the dialog stays open for the user to dismiss.
        // ClearWaitDialog no longer reaches it, and ShowWaitDialog may open a new one.
        mWaitDialog = null;
    }

    protected void ShowWaitDialog(string title, string body, Action cancelPress = null)
    {
        // Only one wait dialog is tracked at a time. A request while one is open is ignored and
        // leaves the current title and body.
        if (mWaitDialog != null)
        {
            return;
        }

        mWaitDialog = FApp.HUD.OpenWaitDialog(title, body, cancelPress,
                                              null,
                                              cancelPress,
                                              FUIPage.TransitionStyles.Fade,
                                              cancelPress != null);

    }

    public void Update()
    {
        if (mAutoUpdateConnection)
        {
            UpdateConnection();
        }

        // Runs every frame, including after the connection stops being pumped here.
        CheckGracefulDisconnect();
    }

    public void UpdateConnection()
    {
        Connection.Update();

        // The reconnect dialog is requested once per reconnect and cleared as soon as reconnecting
        // ends.
        if (Connection.IsReconnecting())
        {
            if (!mShowingReconnectDialog)
            {
                mShowingReconnectDialog = true;
                ShowWaitDialog(FLoc.GetString("GameServer.Reconnecting.Title"), FLoc.GetString("GameServer.Reconnecting.Body"));
            }
        }
        else
        {
            if (mShowingReconnectDialog)
            {
                ClearWaitDialog();
            }
        }

        // The 15 check must come first, because a connection unresponsive past 15 also passes the
        // 5 check. Example: at 7 the unresponsive dialog is shown once, and at 15 that dialog is
        // cleared and the connection is dropped.
        if (Connection.Connected && Connection.IsUnresponsive(15f))
        {
            ClearWaitDialog();
            Connection.Disconnect();
        }
        else if (Connection.Connected && Connection.IsUnresponsive(5f))
        {
            if (mWaitDialog == null &&
                !mShowingUnresponsiveDialog)
            {
                ShowWaitDialog(FLoc.GetString("GameServer.Unresponsive.Title"), FLoc.GetString("GameServer.Unresponsive.Body"));
                mShowingUnresponsiveDialog = true;
            }
        }
        else
        {
            // Reached when the connection is responsive again or no longer connected. Either way,
            // the unresponsive dialog goes away.
            if (mShowingUnresponsiveDialog)
            {
                ClearWaitDialog();
            }
        }
    }

    public void OnDestroy()
    {
        // Runs however the GameObject is destroyed. It passes the trace captured by Destroy, or
        // null when Destroy was not used.
        Connection.Disconnect(true, true, mDestroyStackTrace);
    }

    public void Destroy()
    {
        // Repeated calls are ignored, so the trace records the first caller.
        if (mShuttingDown)
        {
            return;
        }

        // Skipping one frame leaves this method out, so the trace starts at whoever asked for
        // teardown. The true argument includes file information.
        mDestroyStackTrace = new System.Diagnostics.StackTrace(1, true).ToString();

        // Set before the object is destroyed, so disconnect callbacks raised during teardown take
        // the shutting-down path in OnDisconnected and are ignored by OnGracefulServerDisconnect.
        mShuttingDown = true;
        // Resolves to UnityEngine.Object.Destroy, which removes the object after the current
        // update and then triggers OnDestroy.
        Destroy(gameObject);
    }
}
