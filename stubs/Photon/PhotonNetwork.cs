// Stand-in for Photon PUN classic's PhotonNetwork and rooms: in process, no network; in the program nobody else joins
// (a test's PhotonPeer may, as another device would).
using System.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;

public enum PhotonLogLevel { ErrorsOnly, Informational, Full }

public class ServerSettings
{
    public string AppID = "";
}

public class TypedLobby
{
    public string Name = "";
    public bool IsDefault => string.IsNullOrEmpty(Name);
}

public class RoomOptions
{
    public bool IsVisible = true;
    public bool IsOpen = true;
    public byte MaxPlayers;
    public ExitGames.Client.Photon.Hashtable CustomRoomProperties;
    public string[] CustomRoomPropertiesForLobby;
}

public class RoomInfo
{
    public ExitGames.Client.Photon.Hashtable CustomProperties { get; } = new ExitGames.Client.Photon.Hashtable();
    public string Name { get; protected set; }
    [System.Obsolete("Please use Name (updated case for naming).")]
    public string name => Name;
    public int PlayerCount { get; internal set; }
}

public class Room : RoomInfo
{
    public bool IsOpen { get; set; }
    public int MaxPlayers { get; }
    /// <summary>The other player in the room, and whether that player opened it (is its master client).</summary>
    internal PhotonPeer Peer;
    internal bool PeerIsMaster;

    internal Room(string roomName, RoomOptions options)
    {
        Name = roomName;
        IsOpen = options?.IsOpen ?? true;
        MaxPlayers = options?.MaxPlayers ?? 0;
        if (options?.CustomRoomProperties != null)
            foreach (var kv in options.CustomRoomProperties) CustomProperties[kv.Key] = kv.Value;
        PlayerCount = 1;
    }

    public override string ToString() => $"Room: '{Name}' {(IsOpen ? "open" : "closed")} {PlayerCount}/{MaxPlayers} players.";
}

/// <summary>
/// Connecting always succeeds on the next frame. A room the local player creates lives while that player is in it
/// (Photon closes an empty room); the lobby lists the open rooms that peers opened, and only those can be joined.
/// The player who opened a room is its master client.
/// Callbacks reach every active MonoBehaviour by PUN's message names, on the frame loop.
/// </summary>
public static class PhotonNetwork
{
    public static PhotonLogLevel logLevel = PhotonLogLevel.ErrorsOnly;
    public static bool autoJoinLobby = true;
    public static bool automaticallySyncScene;
    public static ServerSettings PhotonServerSettings = new ServerSettings();

    private static bool _connected;
    private static int _pending, _session;

    public static bool connected => _connected;
    public static bool connectedAndReady => _connected && _pending == 0;
    public static TypedLobby lobby { get; } = new TypedLobby();
    public static Room room { get; private set; }
    public static bool isMasterClient => room != null && !room.PeerIsMaster;
    internal static readonly System.Collections.Generic.List<Room> Lobby = new System.Collections.Generic.List<Room>();

    public static bool ConnectUsingSettings(string gameVersion)
    {
        if (_connected) { Debug.LogWarning("ConnectUsingSettings() failed. Can only connect while disconnected."); return false; }
        Later(() => { _connected = true; ToMaster(); });
        return true;
    }

    public static void Disconnect()
    {
        if (!_connected && _pending == 0) return;
        _session++;
        _pending = 0;
        _connected = false;
        Leave();
        Engine.Post(() => Send("OnDisconnectedFromPhoton"));
    }

    public static RoomInfo[] GetRoomList() => Lobby.Where(r => r.IsOpen).ToArray<RoomInfo>();

    public static bool CreateRoom(string roomName, RoomOptions roomOptions, TypedLobby typedLobby)
    {
        if (!Ready("CreateRoom")) return false;
        Later(() =>
        {
            room = new Room(roomName ?? System.Guid.NewGuid().ToString(), roomOptions);
            Send("OnCreatedRoom");
            Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool JoinRoom(string roomName)
    {
        if (!Ready("JoinRoom")) return false;
        Later(() =>
        {
            var r = Lobby.FirstOrDefault(x => x.Name == roomName && x.IsOpen && x.PlayerCount < x.MaxPlayers);
            if (r == null) { Send("OnPhotonJoinRoomFailed", new object[] { (short)32758, "Game does not exist" }); return; }
            r.PlayerCount++;
            room = r;
            Send("OnJoinedRoom");
        });
        return true;
    }

    public static bool LeaveRoom()
    {
        if (room == null) { Debug.LogWarning("PhotonNetwork.room is null. You don't have to call LeaveRoom() when you're not in one."); return false; }
        Leave();
        Later(ToMaster);
        return true;
    }

    private static void Leave()
    {
        if (room != null) room.PlayerCount--;
        room = null;
    }

    private static void ToMaster()
    {
        if (!autoJoinLobby) { Send("OnConnectedToMaster"); return; }
        Send("OnJoinedLobby");
        Send("OnReceivedRoomListUpdate");
    }

    private static bool Ready(string op)
    {
        if (connectedAndReady && room == null) return true;
        Debug.LogError(op + " failed. Client is not on Master Server or not yet ready to call operations.");
        return false;
    }

    /// <summary>Runs a server answer on the next frame, unless a disconnect came first.</summary>
    private static void Later(System.Action answer)
    {
        int session = _session;
        _pending++;
        Engine.Post(() =>
        {
            if (session != _session) return;
            _pending--;
            answer();
        });
    }

    /// <summary>PUN's SendMonoMessage: calls the named method on every active object that has it.</summary>
    internal static void Send(string methodName, object arg = null)
    {
        if (logLevel == PhotonLogLevel.Full) Debug.Log("PUN: " + methodName);
        foreach (var go in Object.FindObjectsOfType<MonoBehaviour>().Select(b => b.gameObject).Distinct().ToArray())
            if (go != null) go.SendMessage(methodName, arg);
    }
}

public static class SceneManagerHelper
{
    public static string ActiveSceneName => SceneManager.GetActiveScene().name;
}

namespace ExitGames.Client.Photon
{
    public class Hashtable : System.Collections.Generic.Dictionary<object, object> { }
}
