/*
 * Holds one revision's item counts per menu level, events per recipe and six temperature tables,
 * all passed in by OvenModelProvider, and answers lookups over them. The Lowest and Highest
 * methods scan a table for its extreme Fahrenheit value, and the Nearest methods look for the
 * entry closest to a requested temperature; both kinds return null on an empty table and use table
 * order only to break ties. The static methods GetRevisionType and GetRevisionTypeDescription map
 * between revision ID strings and RevisionType by reflecting over the enum's fields, where a
 * Description attribute takes the place of a field's name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using ChefCommPlus.Measures;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// One software revision of an oven model: its menu size, events per recipe and temperature
    /// tables.
    /// </summary>
    public class OvenRevision
    {
        /// <summary>
        /// The revisions the codecs tell apart. A type's description, its name unless a Description
        /// says otherwise, is the ID of its revision; the names after the first group stand for
        /// the same value under the name another file uses.
        /// </summary>
        public enum RevisionType
        {
            /// <summary>
            /// Unknown is the value GetRevisionType returns when no field matches an ID; it also
            /// matches the ID "Unknown".
            /// </summary>
            Unknown,
            I5,
            Pre4ButtonI5,
            I3,
            I3PBLX,
            SOTA,
            CPW5E84350,
            NACOGZ_48EC1_0,
            NACOGZ_48MC1_0,
            NACOGZ_45ED1_1,
            NACOGZ_24GAS2_6,
            NACOGZ_24GAS5_3,
            NACOGZ_25L352_24ECS_V708,
            UF_40T_V6_18,
            UNIPAC2D,
            UR6190ZXR,
            /// <summary>
            /// With this attribute, "DUALNGC" is HCCTH's ID, and the name "HCCTH" itself matches no
            /// field, so GetRevisionType("HCCTH") gives Unknown.
            /// </summary>
            [Description("DUALNGC")]
            HCCTH,
            HCTCDNK,
            HCSGWDNK,
            Nxt,
            G2,
            G5_1,
            NGI,
            NGII,

            /// <summary>
            /// An alias has no Description of its own, so GetRevisionType matches it by its name:
            /// "DEKA_ITPS" and "DUALNGC" both give HCCTH, while GetRevisionTypeDescription(HCCTH)
            /// gives "DUALNGC".
            /// </summary>
            strictI5 = I5,
            Multi = Pre4ButtonI5,
            NUKE = I3PBLX,
            DEKA_ITPS = HCCTH,
            DEKA_ITPS_EC = HCTCDNK,
            DQHE = HCSGWDNK
        }

        private string _revisionID;
        private OvenModel _ovenModel;
        private int[] _numItemsByMenuLevel;
        private int _eventsPerRecipe;
        private List<TemperatureTableEntry> _cookTemperatures;
        private List<TemperatureTableEntry> _idleIRTemperatures;
        private List<TemperatureTableEntry> _irCookTemperatures;
        private List<TemperatureTableEntry> _temperatureOffsets;
        private List<TemperatureTableEntry> _gasProfileTemperatures;
        private List<TemperatureTableEntry> _counterTopProfileTemperatures;

        public OvenRevision(string revisionID, OvenModel ovenModel, int[] numItemsByMenuLevel, int eventsPerRecipe,
            List<TemperatureTableEntry> cookTemperatures, List<TemperatureTableEntry> idleIRTemperatures,
            List<TemperatureTableEntry> irCookTemperatures, List<TemperatureTableEntry> temperatureOffsets,
            List<TemperatureTableEntry> gasProfileTemperatures, List<TemperatureTableEntry> counterTopProfileTemperatures)
        {
            _revisionID = revisionID;
            _ovenModel = ovenModel;
            _numItemsByMenuLevel = numItemsByMenuLevel;
            _eventsPerRecipe = eventsPerRecipe;
            _cookTemperatures = cookTemperatures;
            _idleIRTemperatures = idleIRTemperatures;
            _irCookTemperatures = irCookTemperatures;
            _temperatureOffsets = temperatureOffsets;
            _gasProfileTemperatures = gasProfileTemperatures;
            _counterTopProfileTemperatures = counterTopProfileTemperatures;
        }

        public string RevisionID
        {
            get { return _revisionID; }
        }

        public OvenModel OvenModel
        {
            get { return _ovenModel; }
        }

        /// <summary>
        /// Items at each level of the menu, top level first.
        /// </summary>
        public int[] NumItemsByMenuLevel
        {
            // The property returns this array itself, not a copy, so a change made through it
            // changes the revision.
            get { return _numItemsByMenuLevel; }
        }

        public int RecipeEvents_EventsPerRecipe
        {
            get { return _eventsPerRecipe; }
        }

        /// <summary>
        /// The cook set points, TableIndex 1, 2, ...
        /// </summary>
        public List<TemperatureTableEntry> OvenSet_TemperatureRange
        {
            get { return _cookTemperatures; }
        }

        public void NewOvenSet_TemperatureRange(TemperatureTableEntry entry)
        {
            // The entry is added to the same list that OvenSet_TemperatureRange returns and that
            // the cook lookups scan, so later lookups include it; its TableIndex is whatever the
            // entry carries.
            _cookTemperatures.Add(entry);
        }

        public List<TemperatureTableEntry> IdleIRTemp_IdleIRRange
        {
            get { return _idleIRTemperatures; }
        }

        public static RevisionType GetRevisionType(string revisionID)
        {
            foreach (FieldInfo field in typeof(RevisionType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // The comparison is ordinal and case-sensitive, so "i5" or a null ID matches no
                // field and gives Unknown.
                if (getDescription(field) == revisionID)
                    return (RevisionType)field.GetValue(null);
            }
            return RevisionType.Unknown;
        }

        public static string GetRevisionTypeDescription(RevisionType type)
        {
            // Fields come in declaration order, so a value's first name is found before its
            // aliases.
            foreach (FieldInfo field in typeof(RevisionType).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // type is boxed and compared with each field's boxed value; null comes back only
                // for a value that has no field, such as (RevisionType)99.
                if (type.Equals(field.GetValue(null)))
                    return getDescription(field);
            }
            return null;
        }

        private static string getDescription(FieldInfo field)
        {
            DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
            return description != null ? description.Description : field.Name;
        }

        public TemperatureTableEntry LowestCookTemperatureEntry()
        {
            return end(_cookTemperatures, -1);
        }

        public TemperatureTableEntry HighestCookTemperatureEntry()
        {
            return end(_cookTemperatures, 1);
        }

        public TemperatureTableEntry LowestIdleIRTemperatureEntry()
        {
            return end(_idleIRTemperatures, -1);
        }

        public TemperatureTableEntry HighestIdleIRTemperatureEntry()
        {
            return end(_idleIRTemperatures, 1);
        }

        public TemperatureTableEntry NearestCookTemperatureEntry(Temperature temperature)
        {
            return nearest(_cookTemperatures, temperature);
        }

        public TemperatureTableEntry NearestIRCookTemperatureEntry(Temperature temperature)
        {
            return nearest(_irCookTemperatures, temperature);
        }

        public TemperatureTableEntry NearestTemperatureOffsetTemperatureEntry(Temperature temperature)
        {
            return nearest(_temperatureOffsets, temperature);
        }

        public TemperatureTableEntry NearestGasProfileTemperatureEntry(Temperature temperature)
        {
            return nearest(_gasProfileTemperatures, temperature);
        }

        public TemperatureTableEntry NearestCounterTopProfileTemperatureEntry(Temperature temperature)
        {
            return nearest(_counterTopProfileTemperatures, temperature);
        }

        /// <summary>
        /// The entry with the lowest (direction -1) or highest (1) Fahrenheit; null for an empty
        /// table.
        /// </summary>
        private static TemperatureTableEntry end(List<TemperatureTableEntry> table, int direction)
        {
            TemperatureTableEntry end = null;
            foreach (TemperatureTableEntry entry in table)
            {
                // direction flips the sign of the difference: with -1 an entry replaces the
                // current end only when its Fahrenheit is lower. Equal values keep the earlier
                // entry.
                if (end == null || (entry.Fahrenheit - end.Fahrenheit) * direction > 0)
                    end = entry;
            }
            return end;
        }

        /// <summary>
        /// The entry closest to the temperature, the first of two equally close; null for an empty
        /// table.
        /// </summary>
        private static TemperatureTableEntry nearest(List<TemperatureTableEntry> table, Temperature temperature)
        {
            TemperatureTableEntry nearest = null;
            foreach (TemperatureTableEntry entry in table)
            {
                // Because the test is strict, ties keep the earlier entry: for a table of 300, 350
                // and 400 and a request for 325, 350 is also 25 away, not closer, so 300 is
                // returned.
                if (nearest == null || Math.Abs(entry.Fahrenheit - temperature.Fahrenheit) < Math.Abs(nearest.Fahrenheit - temperature.Fahrenheit))
                    nearest = entry;
            }
            return nearest;
        }
    }
}
