namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// Texts the decoders give to menu parts that the card image does not name.
    /// </summary>
    public class Util
    {
        /// <summary>
        /// Title of the one group of a conveyor oven's menu, as wide as a 16-character item label.
        /// </summary>
        public static string HHCConveyorGroupTitle()
        {
            return "Conveyor Recipes";
        }
    }
}
