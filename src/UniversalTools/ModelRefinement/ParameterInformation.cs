/*
 * Holds one sheet row for EntryInformation.SetValue as strings: element name, parameter name,
 * parameter value and an optional room condition.
 */
namespace UniversalTools.ModelRefinement
{
    public class ParameterInformation
    {
        public string Category
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string Vaule
        {
            get;
            set;
        }

        public string Condition
        {
            get;
            set;
        }
    }
}
