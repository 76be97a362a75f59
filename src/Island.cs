/*
 * Holds one island's state as public fields so JsonUtility can carry it in protocol messages,
 * while the private fractional accumulators stay out of the JSON. The constructor rolls random
 * capacities. actualizaRecursos turns elapsed frame time into whole resource units per worker
 * group. ChangeRole and the Set methods move people between idle population, workers and army.
 */
using UnityEngine;
using System;

[System.Serializable]
public class Island
{

	
	public int maxPopulation;
	public int maxWood;
	public int maxStone;
	public int maxFood;

	public int population;

	public int extractedWood;
	public int extractedStone;
	public int food;

	public int army;

	private float auxWood;
	private float auxStone;
	private float auxFood;

	public bool attacking;
	public bool underAttack;

	/// <summary>
	/// Starting workers come from these initializers, so a new island counts 10 idle + 10 + 20 + 30
	/// = 70 people in getActualPopulation.
	/// </summary>
	public int woodWorker = 10;
	public int stoneWorker = 20;
	public int foodWorker = 30;

	public Island()
	{
		System.Random rnd = new System.Random();
		// Random.Next excludes the upper bound: population cap 50 to 99, resource caps 900 to
		// 1499.
		maxPopulation = rnd.Next(50, 100);
		maxWood = rnd.Next(900, 1500);
		maxStone = rnd.Next(900, 1500);
		maxFood = rnd.Next(900, 1500);
		population = 10;
		attacking = false;
		underAttack = false;
	}

	public void SetWoodWorker() {
		// The Set methods leave at least one person idle.
		if(population>1) {
			population--;
			woodWorker++;
		}
	}

	public void SetFoodWorker() {
		if(population>1) {
			population--;
			foodWorker++;
		}
	}

	public void SetStoneWorker() {
		if(population>1) {
			population--;
			stoneWorker++;
		}
	}

	public void SetArmy() {
		if(population>1) {
			population--;
			food--;
			army++;
		}
	}

	public void IncrementWood(int amount)
	{
		extractedWood = Mathf.Clamp(extractedWood + amount, 0, maxWood);
	}

	public void actualizaRecursos() {
		// Each worker yields 0.01 units per second, so 10 wood workers reach 1 after 10 seconds.
		// Once the accumulator reaches 1, its whole part is added, capped at the maximum, and the
		// fraction is dropped: 1.3 adds 1 and loses 0.3.
		auxWood += (Time.deltaTime * woodWorker) / 100f;
		if(auxWood >= 1){
			extractedWood = Mathf.Clamp(extractedWood + (int)auxWood, 0, maxWood); 
			auxWood = 0;
		}
		auxStone += (Time.deltaTime * stoneWorker) / 100f;
		if(auxStone >= 1){
			extractedStone = Mathf.Clamp(extractedStone + (int)auxStone, 0, maxStone); 
			auxStone = 0;
		}
		auxFood += (Time.deltaTime * foodWorker) / 100f;
		if(auxFood >= 1){
			food = Mathf.Clamp(food + (int)auxFood, 0, maxFood); 
			auxFood = 0;
		}
	}

	public void AttackCommand() {
		if(!underAttack && !attacking){
			attacking = true;	
		}
	}

	/// <summary>
	/// Moves qtd people from oldRole to newRole after checking the source holds at least qtd;
	/// NOT_DEFINED draws from idle population. Unknown names or a short source only log. Example:
	/// population 10 and woodWorker 10, NOT_DEFINED to WORKER_WOOD with 1, leaves 9 and 11.
	/// </summary>
	public void ChangeRole(string oldRole, string newRole, int qtd){
		if(String.Equals(oldRole,"WORKER_WOOD")){
			if(woodWorker < qtd) {Debug.Log("ERRO: quantidade insuficiente para a troca"); return;}  
			if(String.Equals(newRole,"WORKER_STONE")){
				woodWorker -= qtd;
				stoneWorker += qtd;	
			}else if(String.Equals(newRole,"WORKER_FOOD")){
				woodWorker -= qtd;
				foodWorker += qtd;	
			}else if(String.Equals(newRole,"SOLDIER")){
				woodWorker -= qtd;
				army += qtd;	
			}else{
				Debug.Log("ERRO: nomes inconsistentes no comando");
			}
		}else if(String.Equals(oldRole,"WORKER_FOOD")){
			if(foodWorker < qtd) {Debug.Log("ERRO: quantidade insuficiente para a troca"); return;}  
			if(String.Equals(newRole,"WORKER_WOOD")){
				foodWorker -= qtd;
				woodWorker += qtd;	
			}else if(String.Equals(newRole,"WORKER_STONE")){
				foodWorker -= qtd;
				stoneWorker += qtd;	
			}else if(String.Equals(newRole,"SOLDIER")){
				foodWorker -= qtd;
				army += qtd;	
			}else{
				Debug.Log("ERRO: nomes inconsistentes no comando");
			}
		}else if(String.Equals(oldRole,"WORKER_STONE")){
			if(stoneWorker < qtd) {Debug.Log("ERRO: quantidade insuficiente para a troca"); return;}  
			if(String.Equals(newRole,"WORKER_WOOD")){
				stoneWorker -= qtd;
				woodWorker += qtd;	
			}else if(String.Equals(newRole,"WORKER_FOOD")){
				stoneWorker -= qtd;
				foodWorker += qtd;	
			}else if(String.Equals(newRole,"SOLDIER")){
				stoneWorker -= qtd;
				army += qtd;	
			}else{
				Debug.Log("ERRO: nomes inconsistentes no comando");
			}
		}else if(String.Equals(oldRole,"NOT_DEFINED")){
			if(population < qtd) {Debug.Log("ERRO: quantidade insuficiente para a troca"); return;}  
			if(String.Equals(newRole,"WORKER_WOOD")){
				population -= qtd;
				woodWorker += qtd;	
			}else if(String.Equals(newRole,"WORKER_FOOD")){
				population -= qtd;
				foodWorker += qtd;	
			}else if(String.Equals(newRole,"WORKER_STONE")){
				population -= qtd;
				stoneWorker += qtd;	
			}else if(String.Equals(newRole,"SOLDIER")){
				population -= qtd;
				army += qtd;	
			}else{
				Debug.Log("ERRO: nomes inconsistentes no comando");
			}
		}else{
				Debug.Log("ERRO: nomes inconsistentes no comando");
		}
	}

	public void SufferingAttackCommand() {
		if(!underAttack){
			underAttack = true;
		}
	}

	public int getArmy(){
		//if an army is attacking it isnt on it
		if(attacking) return 0;
		return army;
	}

	public int getActualPopulation(){
		// Everyone on the island, whether idle, working or in the army.
		return population + woodWorker + foodWorker + stoneWorker + army;
	}
}
