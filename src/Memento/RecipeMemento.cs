/*
 * Holds one recipe as plain settable data. It has a cook time and an ordered list of events, built
 * up with NewEvent or replaced whole through EventArray. It also has temperatures, timings and
 * text fields that nothing here checks or converts.
 */
using System;
using System.Collections.Generic;
using ChefCommPlus.BusinessObjects;

namespace ChefCommPlus.Memento
{
    /// <summary>
    /// A recipe: cook time in seconds, its events and the descriptive fields a cookbook carries.
    /// </summary>
    public class RecipeMemento
    {
        private List<EventMemento> _events = new List<EventMemento>();

        public string Name { get; set; }

        /// <summary>
        /// Cook time in seconds.
        /// </summary>
        public int CookTime { get; set; }

        public List<EventMemento> Events
        {
            get { return _events; }
        }

        /// <summary>
        /// The events as an array; setting it replaces the list.
        /// </summary>
        public EventMemento[] EventArray
        {
            // Each read gives a new array, so changing its slots leaves the list alone, though the
            // events in it are the same objects.
            get { return _events.ToArray(); }
            // Copies the given array into a new list, so later changes to that array don't show
            // here; a null array throws ArgumentNullException.
            set { _events = new List<EventMemento>(value); }
        }

        /// <summary>
        /// Appends a blank event and returns it for the caller to fill in place; events keep the
        /// order of these calls.
        /// </summary>
        public EventMemento NewEvent()
        {
            EventMemento evt = new EventMemento();
            _events.Add(evt);
            return evt;
        }

        /// <summary>
        /// Both entries are held by reference and start as null.
        /// </summary>
        public TemperatureTableEntry IRCookTemperatureEntry { get; set; }
        public TemperatureTableEntry ProfileTemperatureEntry { get; set; }
        public TimeSpan CheckFoodTime { get; set; }
        public TimeSpan BeltSpeedR { get; set; }
        public TimeSpan BeltSpeedF { get; set; }
        public string Icon { get; set; }
        public bool OscRackOn { get; set; }
        public bool OscRackSelectionOn { get; set; }
        public string CourseType { get; set; }
        public string DishType { get; set; }
        public string Description { get; set; }
        public string Comments { get; set; }
        public string FoodManufacturer { get; set; }
        public string FoodProductCode { get; set; }
        public string RecipeFoodSource { get; set; }
        public string RecipePrep { get; set; }
        public string RecipeProcess { get; set; }
        public string Source { get; set; }
        public string StartingState { get; set; }
        public string VesselID { get; set; }
        public string Weight { get; set; }
    }
}
