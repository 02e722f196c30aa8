namespace ChefCommPlus.Memento
{
    /// <summary>
    /// The power of one cook mode ("WAVE", "AIR", "TOPAIR", "BOTTOMAIR") in an event.
    /// </summary>
    public class CookModeMemento
    {
        public string Type { get; set; }
        public int PercentPower { get; set; }
    }
}
