/*
 * Loads OvenData.xml from the assembly's folder once, in the private constructor behind the static
 * Instance, and builds one OvenModel for each Model element and one OvenRevision for each of its
 * Revision children. Space-separated attribute lists become cook mode IDs, item counts per menu
 * level and temperature tables. Models are keyed by ID, and a later Model with an ID already seen
 * replaces the earlier one. A missing file, or a missing or malformed attribute, throws from the
 * type initializer, so the first use of the class fails with TypeInitializationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// Serves the oven models and revisions of OvenData.xml, the data file shipped beside the
    /// library.
    /// </summary>
    public class OvenModelProvider
    {
        private static readonly OvenModelProvider _instance = new OvenModelProvider();

        private Dictionary<string, OvenModel> _models = new Dictionary<string, OvenModel>();

        private OvenModelProvider()
        {
            string dataFile = Path.Combine(Path.GetDirectoryName(typeof(OvenModelProvider).Assembly.Location), "OvenData.xml");
            foreach (XElement modelElement in XDocument.Load(dataFile).Root.Elements("Model"))
            {
                List<OvenCookMode> cookModes = new List<OvenCookMode>();
                // split returns no entries for a missing attribute, so a model without CookModes
                // gets an empty list.
                foreach (string id in split((string)modelElement.Attribute("CookModes")))
                    cookModes.Add(new OvenCookMode(id));

                OvenModel model = new OvenModel((string)modelElement.Attribute("ID"), (string)modelElement.Attribute("Label"),
                    (int)modelElement.Attribute("LabelRows"), (int)modelElement.Attribute("LabelCharactersPerRow"),
                    (OvenModel.ModelType)Enum.Parse(typeof(OvenModel.ModelType), (string)modelElement.Attribute("ModelType")),
                    cookModes);

                foreach (XElement revisionElement in modelElement.Elements("Revision"))
                {
                    // ItemsByMenuLevel "10 5", for example, becomes {10, 5}, top level first;
                    // int.Parse throws on any entry that is not a number.
                    model.Revisions.Add(new OvenRevision((string)revisionElement.Attribute("ID"), model,
                        Array.ConvertAll(split((string)revisionElement.Attribute("ItemsByMenuLevel")), int.Parse),
                        (int)revisionElement.Attribute("EventsPerRecipe"),
                        table(revisionElement, "CookTemperatures", false),
                        table(revisionElement, "IdleIRTemperatures", false),
                        table(revisionElement, "IRCookTemperatures", false),
                        table(revisionElement, "TemperatureOffsets", true),
                        table(revisionElement, "GasProfileTemperatures", false),
                        table(revisionElement, "CounterTopProfileTemperatures", false)));
                }
                _models[model.OvenModelID] = model;
            }
        }

        public static OvenModelProvider Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The model with this ID, or null.
        /// </summary>
        public OvenModel GetOvenModel(string ovenModelID)
        {
            OvenModel model;
            // TryGetValue leaves model null when the ID is absent; a null ID throws
            // ArgumentNullException.
            _models.TryGetValue(ovenModelID, out model);
            return model;
        }

        private static string[] split(string list)
        {
            // Only the space character separates entries and empty entries are dropped, so "a  b"
            // gives two IDs; tabs and line breaks stay inside an entry.
            return (list ?? "").Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// A table is a list of Fahrenheit values; TableIndex counts from 1 in list order and
        /// Celsius is derived, as a difference for offsets.
        /// </summary>
        private static List<TemperatureTableEntry> table(XElement revisionElement, string name, bool offsets)
        {
            List<TemperatureTableEntry> entries = new List<TemperatureTableEntry>();
            foreach (string value in split((string)revisionElement.Attribute(name)))
            {
                int fahrenheit = int.Parse(value);
                // Integer division truncates toward zero: 350 F gives (318 * 5) / 9 = 176 C, and
                // an offset of 25 F gives 125 / 9 = 13 C with no 32 subtracted, because a
                // difference does not shift with the scale's zero.
                int celsius = offsets ? fahrenheit * 5 / 9 : (fahrenheit - 32) * 5 / 9;
                // entries.Count + 1 gives the first value TableIndex 1, the second 2, and so on.
                entries.Add(new TemperatureTableEntry(entries.Count + 1, celsius, fahrenheit));
            }
            return entries;
        }
    }
}
