using System;
using ChefCommPlus.BusinessObjects;
using ChefCommPlus.Memento;

namespace ChefCommPlus.Device {
    /// <summary> Oven Data Interface
    /// This serial interface for the object used for all serial based oven communication.
    /// This object can be used to test if the Oven is connected to the computer.
    /// 
    /// </summary>
    public class SerialOvenDataInterface : OvenDataInterface {

        private OvenRevision _ovenRevision;
        private String _portName = "COM1";
        private int _percentComplete = 0;

        public SerialOvenDataInterface(OvenRevision revision) {
            _ovenRevision = revision;
        }

        public String port {
            get { return _portName; }
            set { _portName = value; }
        }

        public int getPercentComplete() {
            return _percentComplete;
        }

        /// <summary>
        /// A new RS232 connection on the chosen port is made for each call. _percentComplete is
        /// never updated, so getPercentComplete always returns 0.
        /// </summary>
        public void Export(MenuMemento menu) {
            RS232Interface ovenMenu = new RS232Interface(_ovenRevision, _portName);
            ovenMenu.WriteToOven(menu);
        }

        public MenuMemento Import() {
            RS232Interface ovenMenu = new RS232Interface(_ovenRevision, _portName);
            return ovenMenu.ReadFromOven();
        }
    }
}
