// Stand-in for the other device of a match: a second player that a test drives through the Photon stand-in. It opens a
// room (listed in the lobby) or joins the local player's room, receives the RPCs sent to it and sends its own.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public sealed class PhotonPeer
{
    public Room Room { get; private set; }
    /// <summary>The RPCs that reached this player, in order: method name and parameters.</summary>
    public readonly List<(string Method, object[] Args)> Received = new List<(string, object[])>();

    /// <summary>Opens a room as its master client; the local player finds it in the lobby.</summary>
    public void Open(string roomName, RoomOptions options)
    {
        Room = new Room(roomName, options) { Peer = this, PeerIsMaster = true };
        PhotonNetwork.Lobby.Add(Room);
    }

    /// <summary>Joins the local player's room of this name while it is open and has a place.</summary>
    public bool Join(string roomName)
    {
        var r = PhotonNetwork.room;
        if (r == null || r.Name != roomName || !r.IsOpen || r.PlayerCount >= r.MaxPlayers) return false;
        (r.Peer, Room) = (this, r);
        r.PlayerCount++;
        return true;
    }

    public void Leave()
    {
        if (Room == null) return;
        PhotonNetwork.Lobby.Remove(Room);
        Room.PlayerCount--;
        (Room.Peer, Room) = (null, null);
    }

    /// <summary>Sends an RPC to the local player's views in the same room (PUN matches the view by id; here every view) and, for All, to itself.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var master = target == PhotonTargets.MasterClient;
        if (target.ToString().StartsWith("All") || (master && Room.PeerIsMaster))
            Receive(methodName, parameters);
        if (PhotonNetwork.room == Room && (!master || !Room.PeerIsMaster))
            foreach (var view in Object.FindObjectsOfType<Photon.MonoBehaviour>().Select(b => b.photonView).Distinct()) view.Execute(methodName, parameters);
    }

    internal void Receive(string methodName, object[] parameters) => Received.Add((methodName, parameters));
}
