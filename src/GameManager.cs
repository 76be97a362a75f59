using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;
using UnityEngine.SceneManagement;
using System.Threading.Tasks;

/// <summary>
/// Survives scene loads and holds the logged-in player that the island screen reads.
/// </summary>
public class GameManager : MonoBehaviour
{

	public InputField username;
	public InputField password;

	[SerializeField]
	private List<GameObject> islands = new List<GameObject>();
	private List<Player> players = new List<Player>();

	//If player is validated the page can switch to the instantiation game page
	public bool ValidatedLogin { get; private set; }

	public Player actualPlayer;

	// singleton
	public static GameManager singleton {
		get;
		private set;
	}

	void Awake() {
		singleton = this;
		ValidatedLogin = false;
		DontDestroyOnLoad(gameObject);
	}

	private Task task; 
	private float clock;
	// Use this for initialization
	void Start() {
		
	}

	// Update is called once per frame
	void Update() {
		//seria um handle pro caso do server cair...
		if(!ClientJogo.singleton.connected) {
			// Removed once the connection is lost.
			Destroy(this);
			return;
		}

		// Resources only grow after the saved state has been loaded.
		if(!ClientJogo.singleton.updated){
			Debug.Log("Aguardando jogo atualizar");
			return;
		}
		//se não tem jogadores pula update

		Dictionary<string, Player>.ValueCollection pList = Player.getPlayersList();
		
		if(pList == null) { return; }
		foreach (Player p in pList){	
			p.actualizaRecursos();
		}

	}

	//loginPage
	public void Login() {
		if(ClientJogo.singleton.Login(username.text, password.text)){
			Debug.Log("Login validado!");
			ValidatedLogin = true;	
		}
	}

	public void Register() {
		if(ClientJogo.singleton.Register(username.text, password.text)){
			Debug.Log("Usuário registrado!");
			Debug.Log("Login validado!");
			ValidatedLogin = true;	
		}
	}

	//changePage
	public void ChangeScene() {
		if (ValidatedLogin) {
			SceneManager.LoadScene(2); //muda de scene
		} else {
			Debug.Log("Usuário não validado, login ou senha incorreta");
		}
	}

	/// <summary>
	/// Sent without waiting for the server's OK.
	/// </summary>
	public void SaveGameState(){
		string updateGame = Player.ToJson();
		ClientJogo.singleton.SendMessage3("GAMESTATE " + updateGame + "\n");
	}
	
	public void SaveGameState2(){
		string updateGame = Player.ToJson();
		//o OK chega pelo listener; SendMessage2 lê o stream e só serve dentro do listener
		ClientJogo.singleton.SendMessage("GAMESTATE " + updateGame + "\n");
	}
}
