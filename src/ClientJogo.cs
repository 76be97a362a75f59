/*
 * Keeps one TCP connection to the game server on port 9090 and exchanges newline-terminated ASCII
 * lines over it. Start connects and reads the saved game state synchronously through
 * LastGameState. Only after that does a background task run HandleMultiplayerCommands, which is
 * then the stream's reader. SendMessage learns that the server's OK arrived by waiting on mutexOK,
 * which the listener holds while it waits for and handles each line. When connected turns false,
 * Update returns to scene 0 and destroys this component.
 */
using System.Net;
using System;
using System.Net.Sockets;
using System.IO;
using System.Threading.Tasks;
using Threading = System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

public class ClientJogo : MonoBehaviour {

	private TcpClient conn;
	private Stream stream;
	private int bufferSize = 4096;
	public bool connected {
		get;
		private set;
	}
	private bool loaded;
	/// <summary>
	/// Turns true only in LastGameState, once a saved state is applied or the server reports none.
	/// Update and GameManager wait on it.
	/// </summary>
	public bool updated {
		get;
		private set;
	}
	private bool listening;
	private Task task;

	private Threading.Mutex mutex = new Threading.Mutex();
	/// <summary>
	/// Held by the listener thread from before each ReadLine until that line is handled, so ACK can
	/// take it only after a line has been processed.
	/// </summary>
	private Threading.Mutex mutexOK = new Threading.Mutex();
	private Task taskConnect;
	private int alive;

	//endereço do servidor; vazio usa o ip da maquina (getLocalIp)
	public string serverAddress;

	// singleton
	public static ClientJogo singleton {
		get;
		private set;
	}

	void Awake() {
		singleton = this;
		connected = false;
	    updated = false;
	    loaded = false;
	    listening = false;
		DontDestroyOnLoad(gameObject);
	}

	// Use this for initialization
	void Start () {
		Connect();
		// The listener starts only after LastGameState has read its reply, because both read the
		// same stream and the listener would otherwise take that line.
		if(connected && LastGameState()){
			task = Task.Run(() => { HandleMultiplayerCommands(); });
		}
	}
  
	// Update is called once per frame
	void Update () {
		if(!connected){
			SceneManager.LoadScene(0); 
			Destroy(this);
			return;
		} else {
			if(updated){
				if(this.task == null || this.task.IsCompleted){
					Debug.Log("Entrou aqui!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!!");
					task = Task.Run(() => { HandleMultiplayerCommands(); });
				}
			}
		}

		if(connected && updated && !loaded){
			loaded = true;
			SceneManager.LoadScene(1);
		}
		if(Input.GetKeyDown(KeyCode.F)){
			Debug.Log("Enviando mensagem");
			string mensagem = JsonUtility.ToJson(this);
			Debug.Log(mensagem);
			singleton.AttackMessage(1, mensagem, 1000);
		}
    }

	private string getLocalIp(){
		string ip;
				//Esse código pega o ip da maquina que esta rodando o código
		IPAddress[] localIP = Dns.GetHostByName(Dns.GetHostName()).AddressList;
        ip = "127.0.0.1";
        for (int i = 0; i < localIP.Length; i++)
        {
            ip = localIP[i].ToString();
            if (ip.Split('.')[0].Equals("192"))
                break;
        }
		return ip;
	}

	private void Connect() {
		try {
		  conn = new TcpClient(); 
		  string ip = string.IsNullOrEmpty(serverAddress) ? getLocalIp() : serverAddress;
		  Debug.Log(ip);
		  conn.Connect(ip, 9090); 
		  Debug.Log("Connected"); 
		  stream = conn.GetStream(); 
		  connected = true;
		}catch(Exception e) {
		  // On failure connected stays false, so the next Update returns to scene 0.
		  Debug.Log("Error..... " + e.StackTrace);
		  conn.Close();
		}
	}

	
	

	/// <summary>
	/// Reads one line per loop pass on a background task. COMMAND lines are split on single spaces
	/// and dispatched by word position to the named Player, so JSON arguments must contain no
	/// spaces. Example: 'COMMAND p1 CHANGE NOT_DEFINED 1 TO WORKER_WOOD IN 0' calls
	/// ChangeRoleCommand(0, NOT_DEFINED, WORKER_WOOD, 1).
	/// </summary>
	public void HandleMultiplayerCommands(){
		String read;
		StreamReader reader = new StreamReader(stream);
		Debug.Log("thread: " + alive);
		alive ++;
		listening = true;
		while(connected){
	      try {
			mutexOK.WaitOne();
	        Debug.Log("Ouvindo...");   
			read = reader.ReadLine();
			
			Debug.Log("------------------------Comando recebido: " + read);
			// ReadLine returns null at end of stream. The mutex is released before closing so a
			// waiting ACK is not left blocked.
			if(read == "" || read == null){
				mutexOK.ReleaseMutex();
				conn.Close();
				connected = false;
				listening = false;
				break;
			}
			
			String[] words = read.Split(' ');
			
			if(string.Equals(words[0],"COMMAND")){
				Debug.Log("Recebido um comando do player: " + words[1]);
				Player p = Player.findPlayer(words[1]);
				if(p == null){
					Debug.Log("Player não encontrado");
				}else{
					if(string.Equals(words[2],"ATTACK")){
						Debug.Log("Executando comando ATTACK");
						// Takes words[3] as the target and words[4] and words[6] as numbers, as in
						// 'COMMAND p1 ATTACK p2 2 FROM 0'.
						p.AttackCommand(words[3], Int32.Parse(words[4]), Int32.Parse(words[6].Replace("\n",string.Empty)));
					}else if(string.Equals(words[2],"CHANGE")) {
						Debug.Log("Executando comando CHANGE");
						p.ChangeRoleCommand(Int32.Parse(words[8].Replace("\n",string.Empty)), words[3], words[6], Int32.Parse(words[4]));
					}else if(string.Equals(words[2],"EXPLORE")) {
						Debug.Log("Executando comando EXPLORE");
						p.AddNewIslandCommand(words[3], Int32.Parse(words[4].Replace("\n",string.Empty)));
					}else if(string.Equals(words[2],"BET")) {
						p.ChangeBetCommand(Int32.Parse(words[3].Replace("\n",string.Empty)));
					}else if(string.Equals(words[2],"CREATE")) {
						if(string.Equals(words[3],"ETHER")){
							p.CreateEtherCommand(Int32.Parse(words[4].Replace("\n",string.Empty)));
						}
					}else if(string.Equals(words[2],"REGISTER")) {
						Debug.Log("ERRO: Register no lugar errado!!!");
					}
					Debug.Log("Mensagem recebida com sucesso!");
				}
				// The OK is written without waiting for a reply, because this thread is the only
				// reader and could not receive its own acknowledgement through the listener.
				SendMessage3("OK\n");
				mutexOK.ReleaseMutex();
			}else if(string.Equals(words[0].Replace("\n", string.Empty), "REGISTER")){  
				Player.registerPlayerFromJSON(words[1].Replace("\n", string.Empty));
				SendMessage3("OK\n");
				mutexOK.ReleaseMutex();
			} else if(string.Equals(words[0].Replace("\n", string.Empty), "OK")) {
				// Releasing here is what lets a pending ACK in SendMessage take the mutex and
				// report the server's OK.
				mutexOK.ReleaseMutex();
			} else if(string.Equals(words[0], "ERROR")) {
				Debug.Log("OCORREU UM ERRO DE CÓDIGO: " + words[1].Replace("\n", string.Empty));
				mutexOK.ReleaseMutex();
			} else if(string.Equals(words[0], "END")) {
				if(string.Equals(words[1].Replace("\n", string.Empty), "BLOCK")){
					Debug.Log("Enviando GAMESTATE após execução dos comandos do bloco");
					string gameState = Player.ToJson();
					// Sent with SendMessage2, which reads the server's reply itself on this thread
					// while the listener is busy here.
					SendMessage2("GAMESTATE " + gameState + "\n");
					mutexOK.ReleaseMutex();
				} else {
					Debug.Log("Erro: mensagem recebida do servidor inválida: " + read);
					mutexOK.ReleaseMutex();
				}
			} else {
				Debug.Log("Erro: mensagem recebida do servidor inválida: " + read);
				if(read == ""){
					mutexOK.ReleaseMutex();
					conn.Close();
					connected = false;
					listening = false;
					break;
				}
				mutexOK.ReleaseMutex();
			}
		
		  } catch(System.IO.IOException ioe){ 
				Debug.Log("Error..... " + ioe.StackTrace);
				mutexOK.ReleaseMutex();
				conn.Close();
				connected = false;
				listening = false;
				break;
		  } catch(Exception e) {
		      Debug.Log("Error..... " + e.StackTrace);
			  mutexOK.ReleaseMutex();
			  conn.Close();
			  connected = false;
			  listening = false;
			  break;
		  }
		}
    }

	/// <summary>
	/// Blocks until it can take mutexOK. The listener holds it while waiting in ReadLine, so this
	/// returns only after the listener has handled its next line.
	/// </summary>
	public void ACK() {
		mutexOK.WaitOne();
		mutexOK.ReleaseMutex();
	}

	//envia mensagem e verifica se o ack chegou
	public void SendMessage(string message) {
	    try {
			//o ACK tem de já esperar o mutex quando o OK chegar (senão o listener o retoma e o ACK se perde): começa antes do envio
			Threading.ManualResetEventSlim waiting = new Threading.ManualResetEventSlim();
			// waiting only shows that the task has started; the 1 ms sleep gives it time to reach
			// WaitOne before the line is written.
			Task ack = Task.Run(() => { waiting.Set(); ACK(); });
			waiting.Wait(TimeSpan.FromSeconds(1));
			Threading.Thread.Sleep(1);
			//codifica a mensagem 
			Byte[] data = System.Text.Encoding.ASCII.GetBytes(message); 
			//envia a mensagem
			stream.Write(data, 0, data.Length);
			stream.Flush();
			Debug.Log("Mensagem enviada: " + message);
			if(ack.Wait(TimeSpan.FromSeconds(1))){
				Debug.Log("ACK recebido");
			} else {
				Debug.Log("Timed out");
				throw (new Exception("Timed out"));
			}
	    } 
		catch (ArgumentNullException e) {
            		Debug.Log("ArgumentNullException: {0}"); 
	    } 
		catch (SocketException e) {
		    Debug.Log("SocketException: {0}");
	    } 
		catch(Exception e){
		    Debug.Log("Error..... " + e.StackTrace);
			connected = false;
		}
	}

	/// <summary>
	/// Writes the line and does one raw read limited to one second. The reply counts as an
	/// acknowledgement only when it is exactly 'OK\n'. It reads the stream directly, so it fits
	/// only the listener thread.
	/// </summary>
	public void SendMessage2(string message) {
	    Byte[] buffer = new Byte[bufferSize];

	    try {
			//codifica a mensagem 
			Byte[] data = System.Text.Encoding.ASCII.GetBytes(message); 
			//envia a mensagem
			stream.Write(data, 0, data.Length);
			stream.Flush();
			Debug.Log("Mensagem enviada: " + message);
			int bytes = 0;
			Task<int> task = Task.Run(()=>{return stream.Read(buffer, 0, buffer.Length);});
			if(task.Wait(TimeSpan.FromSeconds(1))){
				Debug.Log("ACK recebido");
				bytes = task.Result;
			} else {
				Debug.Log("Timed out");
				throw (new Exception("Timed out"));
			}
			string response = System.Text.Encoding.ASCII.GetString(buffer, 0, bytes); 
			Debug.Log("RECEBIDA MSG: " + response);
			if(response.Equals("OK\n")) {
				Debug.Log("ACK recebido com sucesso SendMessage2");		
			}else{
				Debug.Log("Erro: mensagem recebida do servidor inválida");
			}
	    } 
		catch (ArgumentNullException e) {
            		Debug.Log("ArgumentNullException: {0}"); 
	    } 
		catch (SocketException e) {
		    Debug.Log("SocketException: {0}");
	    } 
		catch(Exception e){
		    Debug.Log("Error..... " + e.StackTrace);
			connected = false;
		}
	}

	/// <summary>
	/// Writes the line and returns at once without waiting for any reply. A general failure marks
	/// the connection closed.
	/// </summary>
	public void SendMessage3(string message) {
	    try {
			//codifica a mensagem 
			Byte[] data = System.Text.Encoding.ASCII.GetBytes(message); 
			//envia a mensagem
			stream.Write(data, 0, data.Length);
			stream.Flush();
			Debug.Log("Mensagem enviada: " + message);
	    } 
		catch (ArgumentNullException e) {
            		Debug.Log("ArgumentNullException: {0}"); 
	    } 
		catch (SocketException e) {
		    Debug.Log("SocketException: {0}");
	    } 
		catch(Exception e){
		    Debug.Log("Error..... " + e.StackTrace);
			connected = false;
		}
	}

	public void AttackMessage(int island, string target, int qtd){
	    try {
			string message = "COMMAND ATTACK " + target + " FROM " + island + " WITH " + qtd + "\n";
			Debug.Log(message);
			//a resposta chega pelo listener, que lê o stream (uma leitura aqui roubaria a próxima linha)
			SendMessage(message);
	    } 
		catch (ArgumentNullException e) {
            		Debug.Log("ArgumentNullException: {0}"); 
	    } 
		catch (SocketException e) {
		    Debug.Log("SocketException: {0}");
	    } 
		catch(Exception e){
		    Debug.Log("Error..... " + e.StackTrace);
		}
	}

	//hash da senha, o mesmo em toda execução (string.GetHashCode muda a cada execução)
	public static string PasswordHash(string password) {
		int hash = 0;
		foreach(char c in password) {
			// Base-31 polynomial over the characters, wrapping on overflow: 'ab' gives 97*31 + 98
			// = 3105, and an empty password gives '0'.
			hash = unchecked(hash * 31 + c);
		}
		return hash.ToString();
	}

	public bool Login(string username, string password) {
		Debug.Log("Realizando login: " + username);
		// The login is checked against the locally loaded players first. LOGIN goes to the server
		// only when that check passes, and SendMessage waits for its OK.
		bool resp = Player.ValidateLogin(username, PasswordHash(password));
		Debug.Log("resp================= " + resp.ToString());
		if(resp){
			//envia login para o servidor
			string message = "LOGIN " + username + " " + PasswordHash(password) + "\n";
			SendMessage(message);
			GameManager.singleton.actualPlayer = Player.findPlayer(username);
		}
		return resp; //true = ok, false = incorrect login/password 
	}

	public bool Register(string username, string password){
		Debug.Log(username);
		bool resp;
		// The Player constructor reports through resp whether registration succeeded. On success
		// REGISTER carries the player's JSON, then Login sends LOGIN, each waiting for the
		// server's OK.
		GameManager.singleton.actualPlayer = new Player(username, PasswordHash(password), out resp);
		if(resp){
			string message ="REGISTER " + JsonUtility.ToJson(GameManager.singleton.actualPlayer) + "\n";
			SendMessage(message);
			Login(username, password);			
		}
		return resp;
	}

	/// <summary>
	/// Runs on the main thread before any listener exists, so it reads the stream itself. It
	/// returns true when a state was applied or none exists. On timeout or error it returns false
	/// and updated stays false.
	/// </summary>
	public bool LastGameState(){
		bool update = false;
		Byte[] buffer = new Byte[bufferSize];
		if(!connected){ return update;}
		//PRECISA ESPERAR A RESPOSTA DO SERVIDOR
	    try {
			string message = "SAVED GAMESTATE\n";
			Debug.Log(message);
			//codifica a mensagem 
			Byte[] data = System.Text.Encoding.ASCII.GetBytes(message); 
			//envia a mensagem
			stream.Write(data, 0, data.Length);
			stream.Flush();
			int bytes = 0;
			//lê a linha inteira, byte a byte: o estado pode passar do buffer ou chegar em partes, e o que vem depois é do listener
			Task<int> task = Task.Run(()=>{
				MemoryStream line = new MemoryStream();
				int b;
				while((b = stream.ReadByte()) != -1){
					line.WriteByte((byte)b);
					if(b == '\n') break;
				}
				buffer = line.ToArray();
				return buffer.Length;
			});
			if(task.Wait(TimeSpan.FromSeconds(1))){
				bytes = task.Result;
			} else {
				Debug.Log("Timed out");
				throw (new Exception("Timed out"));
			}
			string response = System.Text.Encoding.ASCII.GetString(buffer, 0, bytes); 
			Debug.Log("Mensagem recebida do servidor: " + response);
			if(response.Equals("NOT FOUND\n")) {
				Debug.Log("Não existem jogos salvos");
				updated = true;
				update = true;
			}else{
				// The second space-separated word is taken as the state JSON with its newline
				// removed. A reply with no space throws into the catch and returns false.
				string mSerializada = response.Split(' ')[1].Replace("\n",string.Empty);
				Debug.Log(mSerializada);
			    if(Player.FromJson(mSerializada)) {
					Debug.Log("Jogo atualizado com sucesso!");
					updated = true;
					update = true;
				}else{
					Debug.Log("Erro: mensagem recebida do servidor inválida");
					update = false;
				}
				//envia ok para o servidor
				data = System.Text.Encoding.ASCII.GetBytes("OK\n"); 
				//envia a mensagem
				stream.Write(data, 0, data.Length);
				stream.Flush();
			}
	    } 
		catch (ArgumentNullException e) {
            		Debug.Log("ArgumentNullException: {0}"); 
	    } 
		catch (SocketException e) {
		    Debug.Log("SocketException: {0}");
	    } 
		catch(Exception e){
		    Debug.Log("Error..... " + e.StackTrace);
		}
		Debug.Log("GameState recebido: " + update.ToString());
		return update;
	}
}
