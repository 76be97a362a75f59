using System.Collections.Generic;
using UnityEngine;
using System;

/// <summary>
/// Concrete subclass of the generic dictionary, so Unity serialization and JsonUtility can handle
/// it.
/// </summary>
[System.Serializable]
public class MyDictionary : SerializableDictionary<string,Player>
{ }

[System.Serializable]
public class Player
{
    /// <summary>
    /// Static registry keyed by username that is shared by every Player. FromJson replaces it
    /// wholesale.
    /// </summary>
    private static MyDictionary players = new MyDictionary(); //dicionário com todos os players cadastrados

    [SerializeField]
    public string username; //nickname do jogador
    public string passwordHash;//senha
    public int ether;//saldo de Ether do jogador
    public int wood;//recurso madeira
    public int stone; //recurso pedra
    public List<Island> islands = new List<Island>();//lista de ilhas do jogador
    public int maxStorage = 1000;//quantidade máxima de recursos que pode armazenar

    public Player(string user, string passHash, out bool ok)//construtor
    {

        if(players == null)//inicializa a estrutura para guardar os jogadores
        {
            players = new MyDictionary();
        }

        // A duplicate username leaves this object half built: ok is false, its fields keep their
        // defaults, and it is not registered.
        if (players != null && !players.ContainsKey(user))//caso jogador ainda não foi registrado
        {
            this.username = user;
            this.passwordHash = passHash;
            // New players start with 1000 ether and a single island.
            this.ether = 1000;
            Island island = new Island();//cria uma ilha para o jogador
            islands.Add(island);
            Debug.Log(islands[0].maxPopulation);
            players.Add(user, this);//adicionar jogador ao dicionário
            ok = true;
        }
        else
        {
            ok = false;
        }
        
    }

    public void actualizaRecursos()//atualiza os recursos das ilhas do jogador
    {
        int woodold, stoneold;

        foreach(Island i in islands)
        {
            woodold = i.extractedWood;
            stoneold = i.extractedStone;
            i.actualizaRecursos();

            // Each island raises wood or stone by at most 1 per call, however much its extracted
            // amount grew.
            if (i.extractedWood > woodold)
            {
                wood++;
            }
            if (i.extractedStone > stoneold)
            {
                stone++;
            }
        }
    }

    public void AttackCommand(string playerUser,int islandID,int myIslandID)//comando de ataque de jogador
    {
        // An unknown target username does nothing, and attacking stays unchanged in that case.
        if(players.ContainsKey(playerUser))//caso jogador alvo ainda tenha conta no jogo
        {
            Player p = players[playerUser];//pega o jogador alvo
            if (p == null || p.islands == null || islandID < 0 || islandID >= p.islands.Count || myIslandID < 0 || myIslandID >= islands.Count)//verifica se as ilhas existem
            {
                return;
            }
            p.islands[islandID].SufferingAttackCommand();//ilha recebe modificações devido ao ataque

            // A tie counts as a win for the attacker. Losing removes 30% of the attacking army,
            // truncated, so an army of 7 loses 2 and keeps 5.
            if (p.islands[islandID].getArmy() > islands[myIslandID].getArmy())//caso perca o ataque
            {
                Debug.Log("Perdeu o ataque!");
                islands[myIslandID].army -= (int)(islands[myIslandID].army * 0.3);//perde 30% do seu exército na ilha de onde atacou
            }
            else//caso ganhe
            {
                Debug.Log("Venceu o ataque!");
                // The loot is 30% of the target's stock, truncated, and is added before the cap.
                // Target wood 100 gives +30, capped at maxStorage.
                wood += (int)(p.wood * 0.3);//ganha parte dos recursos que possuia como bônus
                if (wood > maxStorage)
                {
                    wood = maxStorage;
                }

                stone += (int)(p.stone * 0.3);
                if (stone > maxStorage)
                {
                    stone = maxStorage;
                }

                // Island food has no storage cap, unlike wood and stone.
                islands[myIslandID].food += (int)(p.islands[islandID].food * 0.3);//ganha parte dos recursos que possuia como bônus
                p.islands[islandID].food -= (int)(p.islands[islandID].food * 0.3);//alvo perde parte dos recursos que possuia
               
                p.wood -= (int)(p.wood * 0.3);//alvo perde parte dos recursos que possuia
                if (p.wood < 0)
                {
                    p.wood = 0;
                }

                p.stone -= (int)(p.stone * 0.3);//alvo perde parte dos recursos que possuia
                if (p.stone < 0)
                {
                    p.stone = 0;
                }
            }

            islands[myIslandID].attacking = false;
        }
    }

    public void AddNewIslandCommand(string jsonIsland,int islandFrom)//comando para adicionar uma nova ilha conquistada ao jogador
    {
        // The JSON is added without any validation. islandFrom is not used.
        Island newIsland = JsonUtility.FromJson<Island>(jsonIsland);
        
        islands.Add(newIsland);
        Debug.Log("Nova ilha adicionada ao player: "+username);
    }

    public void ChangeRoleCommand(int islandID,string oldRole,string newRole,int qtd)//comando de mudar o papel de uma pessoa na ilha
    {
        if(islandID >= 0 && islandID < islands.Count)//verifica se jogador possui a ilha
        {
            islands[islandID].ChangeRole(oldRole,newRole,qtd);//realiza a mudança na ilha
        }
    }

    public void ChangeBetCommand(int qtd)//comando de atualização do valor das aposts de eleição de rei
    {
        if (qtd < 0)
        {
            return;
        }

        // Betting more than the balance does not fail; it sets ether to 0.
        if (ether - qtd >= 0)//caso possua ether suficiente para colocar aposta
        {
            ether -= qtd;//tira o ether do jogador
        }else
        {
            ether = 0;
            Debug.Log("ERROR: Possível tentativa de burlar");
        }
    }

    public void CreateEtherCommand(int qtd)//comando de criação de Ether
    {
        Debug.Log("Adicionando Ether a carteira do jogador");
        if(qtd > 0)
        {
            // Each ether costs 10 wood and 10 stone, and both must stay strictly above 0
            // afterwards. With wood 20, qtd 2 fails, because 20 - 20 is not greater than 0.
            if(wood - qtd*10 > 0 && stone - qtd*10 > 0)//caso possua recursos para criação
            {
                wood -= qtd*10;
                stone -= qtd*10;
                ether += qtd;
            }
            else
            {
                Debug.Log("Recursos insuficientes para a criação");
            }
        }
    }

    /// <summary>
    /// Returns true only when the stored hash matches exactly. A null registry or unknown user
    /// fails.
    /// </summary>
    public static bool ValidateLogin(string user, string passHash)//valida login do jogador
    {
        if(players != null && players.ContainsKey(user))
        {
            if(players[user].passwordHash == passHash)//caso username e senha sejam validos
            {
                return true;
            }
            else
            {
                Debug.Log("Erro na senha");
            }
        }
        else
        {
            Debug.Log("Erro no username");
        }

        return false;
    }

    public static string ToJson()//converte a estrutura de jogadores para JSON
    {
        return JsonUtility.ToJson(players);
    }

    public static bool FromJson(string json)//carrega a estrutura de jogadores pelo JSON
    {
        // A null or invalid result replaces the registry and still returns true.
        players = JsonUtility.FromJson<MyDictionary>(json); 

        return true;
    }

    public static Dictionary<string, Player>.ValueCollection getPlayersList()//retorna lista de jogadores
    {
        // Returns the live value collection, so later registrations show up in it.
        if(players == null)
        {
            return null;
        }
        else
        {
            return players.Values;
        }
    }

    public static Player findPlayer(string user)//procura jogador na estrutura de jogadores
    {
        // Throws if players was set to null by FromJson.
        if (players.ContainsKey(user))
        {
            return players[user];
        }
        return null;
    }

    public static void registerPlayerFromJSON(string json)//adiciona um jogador na estrutura de jogadores a partir da string JSON
    {
        Player player = JsonUtility.FromJson<Player>(json);
        // Existing usernames are kept, and the incoming JSON is silently ignored.
        if(!players.ContainsKey(player.username))
        {
            players.Add(player.username, player);
        }
    }
}
