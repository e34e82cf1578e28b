/*
 * Turns raw client bytes into messages and sends each one to the handler registered for its exact
 * runtime type. There are two separate tables: one for authenticated clients, whose handlers are
 * keyed by session token, and one for unauthenticated clients, keyed by connection id. Outgoing
 * bytes and lifecycle notifications leave only through events; when nobody subscribes, they are
 * logged or dropped. HandleHelloCookie builds its acknowledgement from the ConnectionId,
 * AuthSupported, Capabilities and ServerString properties, so those must be set before it is
 * called.
 */
using System;
using System.Collections.Generic;
using BXPCoreUtil;
using TangoRules;
using TangoMeta.Messages;

namespace TangoMeta {
  public class FTangoProtocolHandler {
    /// <summary>
    /// Lookup uses the exact runtime type, so a handler registered for a base message type never
    /// receives its subclasses.
    /// </summary>
    protected Dictionary<Type, AuthenticatedClientMessageHandler> mAuthenticatedClientMessageHandlers = new Dictionary<Type, AuthenticatedClientMessageHandler>();
    protected Dictionary<Type, UnauthenticatedClientMessageHandler> mUnauthenticatedClientMessageHandlers = new Dictionary<Type, UnauthenticatedClientMessageHandler>();

    public delegate void AuthenticatedClientMessageHandler(ulong sessionToken, BaseMessage message);

    public delegate void UnauthenticatedClientMessageHandler(string connectionId, BaseMessage message);

    public delegate void RequestCloseConnectionHandler(string connectionId, uint machineId, ushort websocketClosestatusCode, TangoCloseStatusCode tangoStatusCode, string logMessage);

    // Used to transmit data to the client directly. Unlike the core message handler system, in which
    // events are used to transmit data to the actual socket server. This event handler allows the
    // the default UnauthenticatedClientMessageHandler methods to send responses to the client.
    public event Action<byte[]> SendMessageEvent;
    public event Action<ulong> SessionCreatedEvent;
    public event Action<ulong> SessionClosedEvent;
    public event Action<ulong> PlayerConnectedEvent;
    public event Action<ulong> PlayerDisconnectedEvent;
    public event Action<ulong, SessionStateResult> PopulateSessionStateResultEvent;
    public event RequestCloseConnectionHandler CloseConnectionRequestedEvent;
    public event Action<ulong, ulong, string> DeviceIdUnlinkedEvent;

    // Set by the engine off of incoming hello packets
    public String ConnectionId { get; set; }
    public AuthSystem AuthSupported { get; set; }
    public ServerCapabilities Capabilities { get; set; }
    // Server string
    public string ServerString { get; set; }

    /// <summary>
    /// The first registration for a type wins; a duplicate logs an error and keeps the earlier
    /// callback.
    /// </summary>
    public void RegisterAuthenticatedClientMessageHandler(Type type, AuthenticatedClientMessageHandler callback) {
      if (!mAuthenticatedClientMessageHandlers.ContainsKey(type)) {
        mAuthenticatedClientMessageHandlers.Add(type, callback);
      } else {
        FCoreUtil.Error("Already have an authenticated handler registered for message type {0}", type.Name);
      }
    }

    public void RegisterUnauthenticatedClientMessageHandler(Type type, UnauthenticatedClientMessageHandler callback) {
      if (!mUnauthenticatedClientMessageHandlers.ContainsKey(type)) {
        mUnauthenticatedClientMessageHandlers.Add(type, callback);
      } else {
        FCoreUtil.Error("Already have an unauthenticated handler registered for message type {0}", type.Name);
      }
    }

    public void OnOpen() {
    }

    public void OnClose(ushort code, string reason, bool wasClean) {
    }

    public void OnError(Exception exception, string message) {
    }

    public void HandleMessageFromAuthenticatedClient(ulong sessionToken, byte[] data) {
      // A failed deserialization yields a null type, which is logged as an error, and the data is
      // dropped.
      BaseMessage message = BaseMessage.BinRead(data);
      Type msgType = message != null ? message.GetType() : null;
      if (msgType == null) {
        FCoreUtil.Error("Can't determine authenticated message type from given binary data");
        return;
      }

      AuthenticatedClientMessageHandler authHandler;
      if (mAuthenticatedClientMessageHandlers.TryGetValue(msgType, out authHandler)) {
        //don't print out botnet message carriers because they're extremely chatty, and they spam the hell out of the serv log
        bool isBotNetMessageCarrier = msgType == typeof(BotNetMessageCarrier);
        if (!isBotNetMessageCarrier) {
          FCoreUtil.Log(
            "Received authenticated message (handled by method {0}.{1}) on session {2} from client: {3}",
            authHandler.Method.DeclaringType,
            authHandler.Method.Name,
            sessionToken,
            message.ToString()
          );
        }

        // The handler runs synchronously on the caller's thread, after the log line.
        authHandler(sessionToken, message);
      } else {
        // A message type with no registered handler is only warned about and is otherwise
        // discarded.
        FCoreUtil.Warning(
          "No authenticated handler found for message with type '{0}'",
          msgType.Name
        );
      }
    }

    public void HandleMessageFromUnauthenticatedClient(string connectionId, byte[] data) {
      BaseMessage message = BaseMessage.BinRead(data);
      if (message == null) {
        FCoreUtil.Error("Can't deserialize unauthenticated message of length {0} from connection ID {1}", data.Length, connectionId);
        return;
      }

      UnauthenticatedClientMessageHandler unauthHandler;
      // Unlike the authenticated path, every unauthenticated message is logged, with no type
      // excluded.
      if (mUnauthenticatedClientMessageHandlers.TryGetValue(message.GetType(), out unauthHandler)) {
        FCoreUtil.Log(
          "Received unauthenticated message (handled by method {0}.{1}) on connection {2} from client: {3}",
          unauthHandler.Method.DeclaringType,
          unauthHandler.Method.Name,
          connectionId,
          message.ToString()
        );

        unauthHandler(connectionId, message);
      } else {
        FCoreUtil.Warning(
          "No unauthenticated handler found for message with type '{0}'",
          message.GetType().Name
        );
      }
    }

    /// <summary>
    /// The log names the ConnectionId property, not a per-message value, so it shows whichever
    /// connection was last set on this handler.
    /// </summary>
    public void SendMessageToClient(BaseMessage message) {
      byte[] data = message.ToByteArray();
      FCoreUtil.Log("Sending {0} byte binary message to connection {1}: {2}", data.Length, ConnectionId, message.ToString());
      SendMessageToClient(data);
    }

    public void SendMessageToClient(byte[] data) {
      // With no subscriber, the bytes are dropped and only a log line records it.
      if (SendMessageEvent != null) {
        SendMessageEvent(data);
      } else {
        FCoreUtil.Log("WARNING: MetaServerEngine.SendMessageEvent has no handler. This probably a bug!");
      }
    }

    /// <summary>
    /// Every out value is assigned on every path. A null return tells the caller to close using
    /// closeCode.
    /// </summary>
    public FServerHelloAck HandleHelloCookie(FServerHello hello, out TangoCloseStatusCode closeCode, out string closeCodeDetail, out string logMessage) {
      if (hello == null) {
        closeCode = TangoCloseStatusCode.HelloError;
        closeCodeDetail = null;
        logMessage = "Unable to deserialize HELLO cookie";
        return null;
      }

      // The acknowledgement is built before the build check and is discarded if that check fails.
      FServerHelloAck ack = new FServerHelloAck();
      ack.Capabilities = Capabilities;
      ack.ConnectionId = ConnectionId;
      ack.AuthSupported = AuthSupported;
      ack.ServerString = ServerString;

      // Check build numbers
      int clientBuildNumber = hello.ClientVersion;
      int serverBuildNumber = TangoSim.FSim.EffectiveBuildNumber;
      // A client build of 0 skips the check. For example, a client on 1200 against a server on
      // 1201 gets BuildMismatch with the detail "1201".
      if (clientBuildNumber != 0 && clientBuildNumber != serverBuildNumber) {
        closeCode = TangoCloseStatusCode.BuildMismatch;
        closeCodeDetail = serverBuildNumber.ToString();
        logMessage = string.Format("Client reports build version {0}, but server is version {1}.", clientBuildNumber, serverBuildNumber);
        return null;
      }

      closeCode = TangoCloseStatusCode.None;
      logMessage = null;
      closeCodeDetail = null;
      return ack;
    }

    public void RequestCloseConnection(string connectionId, uint machineId, ushort websocketClosestatusCode, TangoCloseStatusCode tangoStatusCode, string logMessage) {
      // When nobody subscribes, the close request is only warned about, and the connection is not
      // closed here.
      if (CloseConnectionRequestedEvent != null) {
        CloseConnectionRequestedEvent(connectionId, machineId, websocketClosestatusCode, tangoStatusCode, logMessage);
      } else {
        FCoreUtil.Warning("No handler for CloseConnectionRequestedEvent({0}, {1}, {2}, {3}, {4})", connectionId, machineId, websocketClosestatusCode, tangoStatusCode, logMessage);
      }
    }

    #region Player counts
    /// <summary>
    /// Each Fire method does nothing when no one subscribes to its event.
    /// </summary>
    public void FireSessionCreatedEvent(ulong sessionToken) {
      if (SessionCreatedEvent != null) {
        SessionCreatedEvent(sessionToken);
      }
    }

    public void FireSessionClosedEvent(ulong sessionToken) {
      if (SessionClosedEvent != null) {
        SessionClosedEvent(sessionToken);
      }
    }

    public void FirePlayerConnectedEvent(ulong sessionToken) {
      if (PlayerConnectedEvent != null) {
        PlayerConnectedEvent(sessionToken);
      }
    }

    public void FirePlayerDisconnectedEvent(ulong sessionToken) {
      if (PlayerDisconnectedEvent != null) {
        PlayerDisconnectedEvent(sessionToken);
      }
    }

    public void FireDeviceIdUnlinkedEvent(ulong accountId, ulong sessionToken, string deviceId) {
      if (DeviceIdUnlinkedEvent != null) {
        DeviceIdUnlinkedEvent(accountId, sessionToken, deviceId);
      }
    }
    #endregion

    #region Sessions
    public void FirePopulateSessionStateResultEvent(ulong sessionToken, Messages.SessionStateResult sessionStateResult) {
      if (PopulateSessionStateResultEvent != null) {
        PopulateSessionStateResultEvent(sessionToken, sessionStateResult);
      }
    }
    #endregion

    #region Helpers
    /// <summary>
    /// For example, "Foo" and "bar" produce "Foo:bar".
    /// </summary>
    public static string BuildMessage(string message, string body) {
      return message + ":" + body;
    }

    public static string BuildMessage(string message, IBinReadWrite body) {
      // The body is serialized to base64 text, then joined with the same colon format.
      return FTangoProtocolHandler.BuildMessage(message, FBinWriter.SerializeToBase64(body));
    }
    #endregion
  }
}
