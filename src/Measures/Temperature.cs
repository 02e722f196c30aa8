/*
 * Wraps a whole-degree Fahrenheit value that can only be built through InFahrenheit, because the
 * constructor is private.
 */
namespace ChefCommPlus.Measures
{
    /// <summary>
    /// A temperature, held in whole degrees Fahrenheit.
    /// </summary>
    public class Temperature
    {
        private int _fahrenheit;

        private Temperature(int fahrenheit)
        {
            _fahrenheit = fahrenheit;
        }

        /// <summary>
        /// Any int is kept as given, including a negative one.
        /// </summary>
        public static Temperature InFahrenheit(int fahrenheit)
        {
            return new Temperature(fahrenheit);
        }

        public int Fahrenheit
        {
            get { return _fahrenheit; }
        }
    }
}
