/*
 * Checks how ParameterEntity turns spreadsheet text into Revit values. The second, third and
 * fourth constructor arguments give the group, the parameter type and the instance-or-type flag.
 * Unrecognised text maps to INVALID or Invalid rather than throwing.
 */
using Autodesk.Revit.DB;
using UniversalTools.TransferParameter.cmd;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// AutoFamilyParameter maps each spreadsheet row's text to Revit's groups and types through ParameterEntity.
    /// </summary>
    public class ParameterEntityTests
    {
        [Theory]
        [InlineData("文字", BuiltInParameterGroup.PG_TEXT)]
        [InlineData("标识数据", BuiltInParameterGroup.PG_IDENTITY_DATA)]
        [InlineData("其他", BuiltInParameterGroup.INVALID)]
        public void Group_MapsTextAndIdentityData(string group, BuiltInParameterGroup expected)
        {
            // Any group text besides the two known names, such as 其他, gives INVALID.
            Assert.Equal(expected, new ParameterEntity("n", group, "文字", "实例", "", "").Group);
        }

        [Theory]
        [InlineData("文字", ParameterType.Text)]
        [InlineData("长度", ParameterType.Length)]
        [InlineData("URL", ParameterType.URL)]
        [InlineData("数字", ParameterType.Invalid)]
        public void Type_MapsTextLengthAndUrl(string type, ParameterType expected)
        {
            // Type text with no mapping, such as 数字, gives ParameterType.Invalid.
            Assert.Equal(expected, new ParameterEntity("n", "文字", type, "实例", "", "").Type);
        }

        [Theory]
        [InlineData("实例参数", true)]
        [InlineData("类型", false)]
        [InlineData("", false)]
        public void InstanceOrSymbol_IsTrueOnlyForInstance(string kind, bool expected)
        {
            // Only the exact text 实例参数 gives true; 类型 and an empty string both give false.
            Assert.Equal(expected, new ParameterEntity("n", "文字", "文字", kind, "", "").InstanceOrSymbol);
        }
    }
}
