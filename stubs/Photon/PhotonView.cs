// Stand-in for Photon PUN classic's PhotonView, Photon.MonoBehaviour and RPCs: an RPC runs locally when its targets include
// the local player, and reaches the room's PhotonPeer when they include it.
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum PhotonTargets { All, Others, MasterClient, AllBuffered, OthersBuffered, AllViaServer, AllBufferedViaServer }

[System.AttributeUsage(System.AttributeTargets.Method)]
public class PunRPC : System.Attribute { }

public struct PhotonMessageInfo { }

public class PhotonStream { }

namespace Photon
{
    public class MonoBehaviour : UnityEngine.MonoBehaviour
    {
        public PhotonView photonView => GetComponent<PhotonView>();
    }
}

public class PhotonView : Photon.MonoBehaviour
{
    /// <summary>Runs on the room's other player (a PhotonPeer, if one is in) and on the local player as the targets say.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        var room = PhotonNetwork.room;
        if (room == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
        var others = target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered;
        var master = target == PhotonTargets.MasterClient;
        if (!master || room.PeerIsMaster) room.Peer?.Receive(methodName, parameters);
        if (!others && (!master || !room.PeerIsMaster)) Execute(methodName, parameters);
    }

    /// <summary>The [PunRPC] methods of this object run on the next frame.</summary>
    internal void Execute(string methodName, object[] parameters)
    {
        Engine.Post(() =>
        {
            if (this == null) return;
            foreach (var b in gameObject.GetComponents<UnityEngine.MonoBehaviour>())
                foreach (var m in b.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                             .Where(m => m.Name == methodName && m.IsDefined(typeof(PunRPC), true)))
                {
                    var ps = m.GetParameters();
                    var args = ps.Length > 0 && ps[ps.Length - 1].ParameterType == typeof(PhotonMessageInfo)
                        ? parameters.Append(new PhotonMessageInfo()).ToArray() : parameters;
                    m.Invoke(b, args);
                }
        });
    }
}
