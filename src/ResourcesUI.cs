/*
 * Shows resource counts and a growing list of command strings on screen. Awake publishes the
 * component as instance so other code can call SetResourcesValues and AddCommand, and OnGUI draws
 * the list once a command has arrived.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class ResourcesUI : MonoBehaviour
{
    public static ResourcesUI instance { get; private set; }

    public Text WoodText;
    public Text StoneText;
    public Text FoodText;
    public Text EtherText;
    public Text PopulationText;
    public Text StoneWorkerText;
    public Text WoodWorkerText;
    public Text FoodWorkerText;

    public List<string> CommandsList = new List<string>();

    bool HasCommands = false;


    void Awake()
    {
        instance = this;
    }

    /// <summary>
    /// Arguments map to labels by name, not position: ether comes last in the signature.
    /// </summary>
    public void SetResourcesValues(int wood,int stone,int food,int population,int stoneWorker,int woodWorker,int foodWorker,int ether)
    {
        WoodText.text = wood.ToString();
        StoneText.text = stone.ToString();
        FoodText.text = food.ToString();
        EtherText.text = ether.ToString();
        PopulationText.text = population.ToString();
        StoneWorkerText.text = stoneWorker.ToString();
        WoodWorkerText.text = woodWorker.ToString();
        FoodWorkerText.text = foodWorker.ToString();
    }

    void OnGUI()
    {
        if(HasCommands)
        {
            int y = 0;
            foreach(string s in CommandsList)
            {
                // Rows start at y 350 and step down 20 pixels, so the third command draws at y
                // 390.
                GUI.Label(new Rect(900,350+y,150,100), s);
                y += 20;
            }
        }
    }

    public void AddCommand(string command)
    {
        if(!HasCommands)
        {
            HasCommands = true;
        }

        CommandsList.Add(command);
    }
}
