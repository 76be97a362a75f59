/*
 * Runs a key-driven startup menu for a Unity networking client. Awake starts a connection at once,
 * and while isAtStartup is true Update maps keys to reconnecting, joining a local server or
 * sending this component's fields as JSON through ClientJogo. OnGUI draws the key hints, and each
 * setup method replaces the single myClient.
 */
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.Networking.NetworkSystem;
using UnityEngine.Networking.Match;

public class NetworkManager : MonoBehaviour
{
    NetworkClient myClient;

    /// <summary>
    /// Gates both the key handling in Update and the hint labels in OnGUI.
    /// </summary>
    public bool isAtStartup = true;

    // Address of the server that SetupClient connects to.
    public string serverAddress = "192.168.0.12";

    void Awake()
    {
        // Connecting in Awake means a client already exists before the first Update, so a later C
        // press disconnects it first.
        SetupClient();
        Debug.Log("Acordou");
    }

    private void Start()
    {
        Debug.Log("Startou");
    }

    void Update()
    {
        if(isAtStartup)
        {
            if(Input.GetKeyDown(KeyCode.S))
            {
                Debug.Log("Tecla S pressionada");
            }

            if (Input.GetKeyDown(KeyCode.C))
            {
                SetupClient();
            }

            if (Input.GetKeyDown(KeyCode.B))
            {
                SetupLocalClient();
            }

            if (Input.GetKeyDown(KeyCode.F))
            {
                // JsonUtility serializes only this component's public serializable fields,
                // isAtStartup and serverAddress; the private myClient is left out.
                string json = JsonUtility.ToJson(this);
                Debug.Log(json);
                ClientJogo.singleton.AttackMessage(1,json,1000);
            }
        }
    }

    void OnGUI()
    {
        if (isAtStartup)
        {
            GUI.Label(new Rect(2,10,150,100),"Press S for server");
            GUI.Label(new Rect(2, 30, 150, 100), "Press B for both");
            GUI.Label(new Rect(2, 50, 150, 100), "Press C for client");
        }
    }

    public void OnConnected(NetworkMessage netMsg)
    {
        Debug.Log("Connected to server");
    }

    private void OnError(NetworkMessage netMsg)
    {
        ErrorMessage error = netMsg.ReadMessage<ErrorMessage>();
        Debug.Log("Error while connecting: " + error.errorCode);
    }

    private void OnDisconnected(NetworkMessage netMsg)
    {
        if(netMsg != null)
        {
            // Reads the payload as an ErrorMessage only when a message was passed.
            Debug.Log("errorCode: " + netMsg.ReadMessage<ErrorMessage>().errorCode); 
        }
        Debug.Log("Disconnected");
    }

    public void SetupClient()
    {
        // Each call replaces myClient, so pressing C again starts a fresh client once the earlier
        // one is disconnected.
        if(myClient != null)
        {
            myClient.Disconnect();
        }
        myClient = new NetworkClient();
        myClient.RegisterHandler(MsgType.Connect, OnConnected);
        myClient.Connect(serverAddress, 8080);
        Debug.Log("Tentativa de conexão feita");
    }

    public void SetupLocalClient()
    {
        myClient = ClientScene.ConnectLocalServer();
        // Registers the same Connect handler so OnConnected also logs for the local connection.
        myClient.RegisterHandler(MsgType.Connect, OnConnected);
    }


    public void Login()
    {
        
    }
}
