using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace ChefCommPlus.BusinessObjects
{
    /// <summary>
    /// The course and dish types a recipe may have, from CCDictionary.xml beside the library.
    /// </summary>
    public class CCDictionary
    {
        private static readonly CCDictionary _instance = new CCDictionary();

        private List<string> _courseTypes = new List<string>();
        private List<string> _dishTypes = new List<string>();

        private CCDictionary()
        {
            string dataFile = Path.Combine(Path.GetDirectoryName(typeof(CCDictionary).Assembly.Location), "CCDictionary.xml");
            XElement root = XDocument.Load(dataFile).Root;
            foreach (XElement courseType in root.Elements("CourseType"))
                _courseTypes.Add(courseType.Value);
            foreach (XElement dishType in root.Elements("DishType"))
                _dishTypes.Add(dishType.Value);
        }

        public static CCDictionary Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// The course type of this name, or null when there is none.
        /// </summary>
        public string LookupCourseType(string name)
        {
            return _courseTypes.Contains(name) ? name : null;
        }

        /// <summary>
        /// The dish type of this name, or null when there is none.
        /// </summary>
        public string LookupDishType(string name)
        {
            return _dishTypes.Contains(name) ? name : null;
        }
    }
}
