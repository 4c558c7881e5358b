/*
 * Holds the classification strings of one component as a plain data record. The seven-argument
 * constructor fills every property except FamilyTypeNameComponentName, which only its setter
 * assigns. The empty constructor leaves all eight properties null.
 */
namespace UniversalTools.ElevatorParameters.Entity
{
    public class DataInfos
    {
        public DataInfos() { }
        /// <summary>
        /// Arguments map one-to-one onto the properties in the order listed, with no checks, and
        /// null is stored as given.
        /// </summary>
        public DataInfos(string profession, string subProfessional, string secondLevelSubSpecialties, string componentCategory, string componentSubcategory, string componentType, string componentTypeName)
        {
            Profession = profession;
            SubProfessional = subProfessional;
            SecondLevelSubSpecialties = secondLevelSubSpecialties;
            ComponentCategory = componentCategory;
            ComponentSubcategory = componentSubcategory;
            ComponentType = componentType;
            ComponentTypeName = componentTypeName;

            
        }

        public string Profession { get; set;}
        public string SubProfessional { get; set;}
        public string SecondLevelSubSpecialties { get; set; }
        public string ComponentCategory { get; set; }
        public string ComponentSubcategory { get; set; }
        public string ComponentType { get; set; }
        public string ComponentTypeName { get; set; }

        public string FamilyTypeNameComponentName { get; set; }
    }
}
