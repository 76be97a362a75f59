// Stand-in of Unity (UnityEngine.UI): the UI components that the game's scripts fill and read.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public class Text : MonoBehaviour
    {
        public string text { get; set; } = "";
    }

    public class InputField : MonoBehaviour
    {
        /// <summary>
        /// Setting text fires no onValueChanged here, unlike Unity's InputField.
        /// </summary>
        public string text { get; set; } = "";
    }

    public class Dropdown : MonoBehaviour
    {
        public class OptionData
        {
            public string text;
        }

        public List<OptionData> options { get; set; } = new List<OptionData>();

        public void ClearOptions() { options.Clear(); }

        public void AddOptions(List<string> options)
        {
            foreach (string option in options) this.options.Add(new OptionData { text = option });
        }
    }
}
