// Stand-in for Photon PUN classic's PhotonView, Photon.MonoBehaviour and RPCs: an RPC runs locally when its targets include the local player.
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
    /// <summary>Others receive nothing (there are none); for the local player the [PunRPC] methods of this object run on the next frame.</summary>
    public void RPC(string methodName, PhotonTargets target, params object[] parameters)
    {
        if (PhotonNetwork.room == null) { Debug.LogWarning("RPCs can only be sent in rooms. Call of \"" + methodName + "\" gets executed locally only, if at all."); return; }
        if (target == PhotonTargets.Others || target == PhotonTargets.OthersBuffered) return;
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
