/*
 * Holds one Excel row of parameter settings. The constructor turns the group, type and instance
 * labels into Revit enum values and keeps name, rules and value as given. Labels are compared
 * exactly, so a label with extra spaces or other wording falls through to INVALID or
 * ParameterType.Invalid.
 */
using Autodesk.Revit.DB;
using System;
using System.Linq;

namespace UniversalTools.TransferParameter.cmd
{
    public class ParameterEntity
    {
        /// <summary>
        /// group, type and instanceOrSymbol must not be null, since each is compared through an
        /// instance method; an empty cell's "" simply matches no label.
        /// </summary>
        public ParameterEntity(string name, string group, string type, string instanceOrSymbol,string rules, string value)
        {
            this.Name = name;
            this.Group = GetGroup(group);
            this.Type = GetParameterType(type);
            this.InstanceOrSymbol = GetType(instanceOrSymbol);
            this.Rules = rules;
            this.Value = value;
        }
        private BuiltInParameterGroup GetGroup(string group)
        {
            if (group.Equals("文字"))
            {
                return BuiltInParameterGroup.PG_TEXT;
            }
            if (group.Equals("标识数据"))
            {
                return BuiltInParameterGroup.PG_IDENTITY_DATA;
            }

            return BuiltInParameterGroup.INVALID;
        }
        private ParameterType GetParameterType(string type)
        {
            if (type.Equals("文字"))
            {
                return ParameterType.Text;
            } else if (type.Equals("长度"))
            {
                return ParameterType.Length;
            }else if (type.Equals("URL"))
            {
                return ParameterType.URL;
            }
            return ParameterType.Invalid;
        }
        private bool GetType(string instanceOrSymbol)
        {
            // True only when the text contains 实例; text containing 类型, and any other text, gives
            // false, which AddParameter takes as a type parameter.
            if (instanceOrSymbol.Contains("实例"))
            {
                return true;
            }
            if (instanceOrSymbol.Contains("类型"))
            {
                return false;
            }
            return false;
        }
        public string Name { get; set; }
        public BuiltInParameterGroup Group { get; set; }
        public ParameterType Type { get; set; }
        public bool InstanceOrSymbol { get; set; }
        public string Rules { get; set; }
        public string Value { get; set; }
    }
}
