namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// A cook mode an oven model has, such as "WAVE" or "TOPAIR".
    /// </summary>
    public class OvenCookMode
    {
        private string _id;

        public OvenCookMode(string id)
        {
            _id = id;
        }

        public string ID
        {
            get { return _id; }
        }
    }
}
