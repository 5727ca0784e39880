/*
 * In Awake, before any Start runs, sets Photon to full logging, turns off automatic lobby joining,
 * and makes clients follow scene loads from the master client.
 */
using UnityEngine;
using ExitGames.Client.Photon;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

public class PhotonLauncher : MonoBehaviour {

  void Awake()
  {
    PhotonNetwork.logLevel = PhotonLogLevel.Full;
    PhotonNetwork.autoJoinLobby = false;
    PhotonNetwork.automaticallySyncScene = true;
  }
}
