namespace ChefCommPlus.Device
{
    public partial class RS232Interface
    {
        /// <summary>
        /// Re-establishes contact with an oven that was connected or powered on after the program
        /// started: the oven must answer a software version query, or the read times out.
        /// </summary>
        private void verifyOven()
        {
            queryOven(CMD_GetSWVer);
        }
    }
}
