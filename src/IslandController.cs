/*
 * Drives the island screen for the logged-in player. Buttons send nothing at once; they append
 * protocol lines to commandsList. ButtonSendBet sends each queued line and then a BET line through
 * ClientJogo.SendMessage, waiting for each OK. Every frame Update redraws the resource panel,
 * refreshes the player dropdown and lists the queued lines. indiceI picks the shown island from
 * actualPlayer.islands.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;

public class IslandController : MonoBehaviour {

	public Island actualIsland;

	private int indiceI;

	public Transform forestPosition;

	public GameObject forest5Prefab;
	public GameObject forest10Prefab;

	private bool hasCommands;
	public Text textCommands;
	public List<string> commandsList = new List<string>();
	public InputField betValueField;
	/// <summary>
	/// Entry 0 is a placeholder, so dropdown index i maps directly to playersList[i].
	/// </summary>
	private List<string> playersList = new List<string>();
	public Dropdown menu;
	public GameObject menuIslands;
	private string target;

	// Use this for initialization
	void Awake () {
		//toda ilha comeca com o index 0
		indiceI = 0;
		// Needs GameManager.actualPlayer set by a prior login and holding at least one island.
		actualIsland = GameManager.singleton.actualPlayer.islands[indiceI];

	}

	void Start() {
		FillDropdownMenuPlayers();
		SetUIResourcesValues();
		Debug.Log(actualIsland.maxWood);
		// The forest is chosen from the wood left: maxWood 1200 with 300 extracted leaves 900,
		// which gives forest5. It is placed once, not on island switches.
		if(actualIsland.maxWood - actualIsland.extractedWood < 1000) {
			Instantiate(forest5Prefab, forestPosition.position, forestPosition.rotation);	
		}else if(actualIsland.maxWood - actualIsland.extractedWood >= 1000) {
			Instantiate(forest10Prefab, forestPosition.position, forestPosition.rotation);	
		}
	}

	void Update(){
		SetUIResourcesValues();
		FillDropdownMenuPlayers();
		//Mostra quantos comandos foram selecionados
		string t = "";
		if(commandsList.Count > 0) {
			foreach(string c in commandsList){
				t += c;
			}
			textCommands.text = t;	
		}else{
			textCommands.text = "";
		}
	}
 
	public void ButtonAddNewIsland(){
		//Cria uma ilha nova e manda para o servidor
		string command = "COMMAND EXPLORE " + JsonUtility.ToJson(new Island()) + " " + indiceI + "\n";
		AddCommandToList(command);
	}

	public void ButtonAddWoodWorker(){
		Debug.Log("Colocando um trabalhador na madeira");
		// Each of these buttons queues one person from idle population into a role on the shown
		// island.
		string command = "COMMAND CHANGE NOT_DEFINED 1 TO WORKER_WOOD IN " + indiceI + "\n";
		AddCommandToList(command);
	}

	public void ButtonAddStoneWorker(){
		Debug.Log("Colocando um trabalhador na pedra");
		string command = "COMMAND CHANGE NOT_DEFINED 1 TO WORKER_STONE IN " + indiceI + "\n";
		AddCommandToList(command);
	}

	public void ButtonAddFoodWorker(){
		Debug.Log("Colocando um trabalhador na comida");
		string command = "COMMAND CHANGE NOT_DEFINED 1 TO WORKER_FOOD IN " + indiceI + "\n";
		AddCommandToList(command);
	}

	public void ButtonAddArmy(){
		Debug.Log("Colocando um soldado no exército");
		string command = "COMMAND CHANGE NOT_DEFINED 1 TO SOLDIER IN " + indiceI + "\n";
		AddCommandToList(command);	
	}

	public void ButtonSwitchIslandRight(){
		indiceI++;
		// Wraps past the last island back to 0.
		if(GameManager.singleton.actualPlayer.islands.Count == indiceI){
			indiceI = 0;	
		}
		actualIsland = GameManager.singleton.actualPlayer.islands[indiceI];
	}

	public void ButtonSwitchIslandLeft(){
		indiceI--;
		if (indiceI < 0) {
			indiceI = GameManager.singleton.actualPlayer.islands.Count - 1;
		}
		actualIsland = GameManager.singleton.actualPlayer.islands[indiceI];
	}

	public void ButtonSendBet() {
		Debug.Log("Clickado");
		//EnviarBloco de comandos do player e agora espera a resposta do servidor para receber o novo gameState
		foreach(string command in commandsList){						//commandsList é a lista de comandos que o player pretende executar
			Debug.Log(command);
			// Each SendMessage blocks the main thread for up to one second waiting for the OK. An
			// empty bet field sends BET 0.
			ClientJogo.singleton.SendMessage(command);
		}
		string message = "";
		if(betValueField.text != "") {
			message = "BET " + betValueField.text + "\n";
		}else{
			message = ("BET " + 0 + "\n");
		}
		ClientJogo.singleton.SendMessage(message);

		betValueField.text = "";
		commandsList.Clear();
		hasCommands = false;
	}

	public void ButtonAttackSelected(int island) {
		if(island == 0) { return; }
		Debug.Log("Atacando ilha");
		// Dropdown entry 0 is a placeholder, so entry 3 means island 2: 'COMMAND ATTACK p2 2 FROM
		// 0'.
		string command = "COMMAND ATTACK " + target + " " + (island-1) + " FROM " + indiceI + "\n";
		AddCommandToList(command);
	}

	public void ButtonDropdownPlayer(int index) {
		if(index == 0) { return; } //selecionou representante
		menuIslands.SetActive(true);
		Dropdown m = menuIslands.GetComponent<Dropdown>();
		// Lists the chosen player's islands with their populations in the second dropdown.
		Player p = Player.findPlayer(playersList[index]);
		target = playersList[index];
		List<string> islands = new List<string>();
		islands.Add("Select an island");
		for(int i =0;i<p.islands.Count;i++){
			islands.Add("Island: " + i + " Population: " + p.islands[i].getActualPopulation());
		}
		m.ClearOptions();
		m.AddOptions(islands);
	}

	public void FillDropdownMenuPlayers() {
		Dictionary<string, Player>.ValueCollection pList = Player.getPlayersList();

		// Only the count is compared, plus one for the placeholder, so the options are rebuilt
		// only when players are added or removed.
		if(pList.Count + 1 == playersList.Count) {
			return;
		}
		playersList.Clear();
		playersList.Add("Select Player");
		foreach (Player p in pList){	
			playersList.Add(p.username);		
		}
		menu.ClearOptions();
		menu.AddOptions(playersList);
	}

	public void ButtonCreateEther() {
		Debug.Log("Colocando um trabalhador na comida");
		string command = "COMMAND CREATE ETHER " + 1 + "\n";
		AddCommandToList(command);
	}

	public void AttackIsland(){
		string p = "Teste";
		int i = 0;
		string m = "ATTACK " + p + 0 + i + " FROM " + indiceI + "\n";
		ClientJogo.singleton.SendMessage(m);
	}

	public void SetUIResourcesValues(){
		// Wood and stone are shown as what is left to extract, food as the stock held.
		ResourcesUI.instance.SetResourcesValues(actualIsland.maxWood - actualIsland.extractedWood,
												actualIsland.maxStone - actualIsland.extractedStone,
												actualIsland.food,
												actualIsland.getActualPopulation(),
												actualIsland.stoneWorker,
												actualIsland.woodWorker,
												actualIsland.foodWorker,
												GameManager.singleton.actualPlayer.ether);
	}

	public void SaveGameState() {
		GameManager.singleton.SaveGameState();
	}

	/// <summary>
	/// hasCommands only marks that something was queued; ButtonSendBet clears it with the list.
	/// </summary>
	public void AddCommandToList(string comm) {
		if(!hasCommands) {
			hasCommands = true;
		}
		commandsList.Add(comm);
	}

}
