using System.Collections.Generic;
using ChefCommPlus.BusinessObjects;

namespace ChefCommPlus.Memento
{
    /// <summary>
    /// A whole oven menu: the tree of items (menus, groups, recipes, quantities as the oven has
    /// them) and the menu-wide temperatures.
    /// </summary>
    public class MenuMemento
    {
        /// <summary>
        /// The layout a codec writes or found; the values match the codecs' feature ints 0 to 3.
        /// </summary>
        public enum MenuMementoType { Legacy, EventMsgs, Icons, EventMsgsIcons }

        private List<ItemMemento> _items = new List<ItemMemento>();
        private List<TemperatureTableEntry> _cookTemps = new List<TemperatureTableEntry>();
        private List<TemperatureTableEntry> _irIdleTemps = new List<TemperatureTableEntry>();
        private List<TemperatureTableEntry> _temperatureOffsets = new List<TemperatureTableEntry>();

        public List<ItemMemento> Items
        {
            get { return _items; }
        }

        public ItemMemento NewItem()
        {
            ItemMemento item = new ItemMemento();
            _items.Add(item);
            return item;
        }

        public List<TemperatureTableEntry> CookTemps
        {
            get { return _cookTemps; }
        }

        /// <summary>
        /// The first of CookTemps; setting it replaces the first entry, or adds it to an empty list.
        /// </summary>
        public TemperatureTableEntry CookTemp
        {
            get { return First(_cookTemps); }
            set { SetFirst(_cookTemps, value); }
        }

        public void NewCookTemp(TemperatureTableEntry entry)
        {
            _cookTemps.Add(entry);
        }

        public List<TemperatureTableEntry> IRIdleTemps
        {
            get { return _irIdleTemps; }
        }

        /// <summary>
        /// The first of IRIdleTemps, kept the same way as CookTemp.
        /// </summary>
        public TemperatureTableEntry IRIdleTemp
        {
            get { return First(_irIdleTemps); }
            set { SetFirst(_irIdleTemps, value); }
        }

        public void NewIRIdleTemp(TemperatureTableEntry entry)
        {
            _irIdleTemps.Add(entry);
        }

        public List<TemperatureTableEntry> TemperatureOffsets
        {
            get { return _temperatureOffsets; }
        }

        public MenuMementoType OvenCapability { get; set; }

        public bool Stone { get; set; }

        /// <summary>
        /// The folder a file-based import read the menu from.
        /// </summary>
        public string Path { get; set; }

        private static TemperatureTableEntry First(List<TemperatureTableEntry> list)
        {
            return list.Count > 0 ? list[0] : null;
        }

        private static void SetFirst(List<TemperatureTableEntry> list, TemperatureTableEntry value)
        {
            if (list.Count > 0)
                list[0] = value;
            else
                list.Add(value);
        }
    }
}
