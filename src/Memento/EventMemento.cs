using System.Collections.Generic;

namespace ChefCommPlus.Memento
{
    /// <summary>
    /// One step of a recipe: its share of the cook time and the power of each cook mode.
    /// </summary>
    public class EventMemento
    {
        private List<CookModeMemento> _cookModes = new List<CookModeMemento>();

        public int PercentTime { get; set; }

        public List<CookModeMemento> CookModes
        {
            get { return _cookModes; }
        }

        public CookModeMemento[] CookModesArray
        {
            get { return _cookModes.ToArray(); }
        }

        public CookModeMemento NewCookMode()
        {
            CookModeMemento cookMode = new CookModeMemento();
            _cookModes.Add(cookMode);
            return cookMode;
        }

        /// <summary>
        /// Text the oven shows during the event, on layouts that keep it.
        /// </summary>
        public string Instruction { get; set; }
    }
}
