/*
 * An immutable entry of a temperature table: its place in the table plus the same temperature in
 * Celsius and Fahrenheit, set once by a constructor and only read afterwards.
 */
namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// One entry of a revision's temperature table. TableIndex is 1-based within its table.
    /// </summary>
    public class TemperatureTableEntry
    {
        private int _tableIndex;
        private int _celsius;
        private int _fahrenheit;

        /// <summary>
        /// Values are kept as given, with no check that the index is 1 or more or that the two
        /// scales agree.
        /// </summary>
        public TemperatureTableEntry(int tableIndex, int celsius, int fahrenheit)
        {
            _tableIndex = tableIndex;
            _celsius = celsius;
            _fahrenheit = fahrenheit;
        }

        /// <summary>
        /// Copies the three ints, so the new entry shares nothing with the source; a null entry
        /// throws NullReferenceException.
        /// </summary>
        public TemperatureTableEntry(TemperatureTableEntry entry)
            : this(entry._tableIndex, entry._celsius, entry._fahrenheit)
        {
        }

        public int TableIndex
        {
            get { return _tableIndex; }
        }

        public int Celsius
        {
            get { return _celsius; }
        }

        public int Fahrenheit
        {
            get { return _fahrenheit; }
        }
    }
}
