using System.Collections.Generic;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// An oven model as the oven data describes it: how its item labels are laid out, its cook
    /// modes, its family (ModelType) and its revisions.
    /// </summary>
    public class OvenModel
    {
        /// <summary>
        /// Model families; SmartCardInterface sizes the card by them.
        /// </summary>
        public enum ModelType
        {
            SOTA_1, SOTA_2, SOTA_3, SOTA_4, BSOTA_1, BSOTA_2, SOTH, NSTA_1, NSTA_2,
            CTCOMBI_1, CTCOMBI_2, CTCOMBI_3, CTCOMBI_4, NAIS_ASTRO, DFDCOMBI, ANG_UPGRADE, SCC210MVGroupABC
        }

        private string _ovenModelID;
        private string _label;
        private int _numItemLabelRows;
        private int _numItemLabelCharactersPerRow;
        private ModelType _modelType;
        private List<OvenCookMode> _ovenCookModes;
        private List<OvenRevision> _revisions = new List<OvenRevision>();

        public OvenModel(string ovenModelID, string label, int numItemLabelRows, int numItemLabelCharactersPerRow,
            ModelType modelType, List<OvenCookMode> ovenCookModes)
        {
            _ovenModelID = ovenModelID;
            _label = label;
            _numItemLabelRows = numItemLabelRows;
            _numItemLabelCharactersPerRow = numItemLabelCharactersPerRow;
            _modelType = modelType;
            _ovenCookModes = ovenCookModes;
        }

        public string OvenModelID
        {
            get { return _ovenModelID; }
        }

        public string Label
        {
            get { return _label; }
        }

        public int NumItemLabelRows
        {
            get { return _numItemLabelRows; }
        }

        public int NumItemLabelCharactersPerRow
        {
            get { return _numItemLabelCharactersPerRow; }
        }

        public List<OvenCookMode> OvenCookModes
        {
            get { return _ovenCookModes; }
        }

        internal List<OvenRevision> Revisions
        {
            get { return _revisions; }
        }

        /// <summary>
        /// The model's cook mode with this ID, or null.
        /// </summary>
        public OvenCookMode LookupOvenCookMode(string id)
        {
            return _ovenCookModes.Find(delegate(OvenCookMode mode) { return mode.ID == id; });
        }

        /// <summary>
        /// The model's revision with this ID, or null.
        /// </summary>
        public OvenRevision LookupOvenRevision(string revisionID)
        {
            return _revisions.Find(delegate(OvenRevision revision) { return revision.RevisionID == revisionID; });
        }

        public static ModelType GetModelType(string ovenModelID)
        {
            return OvenModelProvider.Instance.GetOvenModel(ovenModelID)._modelType;
        }
    }
}
