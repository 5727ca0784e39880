/*
 * Sends a text RPC over a Photon view and forwards the ones it receives. SendMessageRPC calls
 * MessageRPC by name on the chosen targets, others by default. On each receiver, MessageRPC logs
 * the text and, if a callback is set, passes it the text and sender info as an RpcMessage. Only
 * one callback is kept; setting another replaces it.
 */
using UnityEngine;

namespace Battle.Network
{
    /// <summary>
    /// ネットワーク対戦用テストスクリプト.
    /// </summary>
    public class MessageRPCView : Photon.MonoBehaviour
    {
        //Photon通信したこと知らせる処理
        private System.Action<RpcMessage> onMessageRPC;
        public void SendMessageRPC(string text, PhotonTargets target = PhotonTargets.Others)
        {
            // The name string must match the PunRPC method below; renaming one without the other
            // breaks delivery.
            photonView.RPC("MessageRPC", target, text);
        }
        public void SetRPCCallback(System.Action<RpcMessage> callback)
        {
            this.onMessageRPC = callback;
        }
        [PunRPC]
        public  void MessageRPC(string text, PhotonMessageInfo info)
        {
            Debug.Log(text); // 送信側で設定した情報が取れる

            // RPCを受信したので、通知する
            if (this.onMessageRPC != null)
            {
                this.onMessageRPC(new RpcMessage(text, info));
            }
        }
        private void OnPhotonSerializeView(PhotonStream stream, PhotonMessageInfo info)
        {

        }

        public class RpcMessage
        {
            /// <summary>
            /// RPCで送られたテキスト
            /// </summary>
            public string text;
            /// <summary>
            /// RPCの呼び出し情報
            /// </summary>
            public PhotonMessageInfo info;

            public RpcMessage(string text, PhotonMessageInfo info)
            {
                this.text = text;
                this.info = info;
            }
        }
    }
}
