/*
 * Writes a small DXF drawing with a line, a text and a block insert on one layer and a line on
 * another, reads it through CADRead.GetCADEntity asking for the first layer only, and checks that
 * the result holds one entry for that layer with its text, its line's end point and the insert's
 * position, scale and rotation, while the other layer's line is left out.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ObnoRex.CADMonomer;
using ObnoRex.Common.Entity.CAD;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// CovertType and CmdFireHydrant read the imported drawing's texts, curves and blocks layer by layer.
    /// </summary>
    public class CADReadTests
    {
        [Fact]
        public void GetCADEntity_GivesTheRequestedLayersTextsCurvesAndBlocksOnly()
        {
            string path = Path.Combine(Path.GetTempPath(), "plan-" + Path.GetRandomFileName() + ".dxf");
            // These are standard DXF group codes: 0 starts an entity, 8 gives its layer, 10/20/30
            // and 11/21/31 the start and end points, 40 the text height, 1 the text, 2 the block
            // name, 41/42/43 the scales and 50 the rotation in degrees.
            File.WriteAllText(path, string.Join("\n",
                "0", "SECTION", "2", "ENTITIES",
                "0", "LINE", "8", "消火栓", "10", "0", "20", "0", "30", "0", "11", "100", "21", "0", "31", "0",
                "0", "TEXT", "8", "消火栓", "10", "5", "20", "6", "30", "0", "40", "2.5", "1", "XHS-1",
                "0", "INSERT", "8", "消火栓", "2", "XHS", "10", "10", "20", "20", "30", "0", "41", "2", "42", "3", "43", "1", "50", "90",
                "0", "LINE", "8", "墙", "10", "0", "20", "0", "30", "0", "11", "0", "21", "50", "31", "0",
                "0", "ENDSEC", "0", "EOF"));
            // Starting from null means GetCADEntity must fill the ref list itself; the checks
            // below need exactly one entry, for the requested layer.
            List<Model> models = null;

            CADRead.GetCADEntity(path, ref models, new[] { "消火栓" });

            var layer = Assert.Single(models);
            Assert.Equal("消火栓", layer.LayerName);
            Assert.Equal("XHS-1", Assert.Single(layer.CADTextTags).Text);
            var curve = Assert.Single(layer.CADModels);
            // The requested layer's line ends at x = 100, while the other layer's line, ending at
            // (0, 50), must not show up here.
            Assert.Equal(100, curve.EndPoint.X);
            var block = Assert.Single(layer.Block_Bases);
            Assert.Equal(new[] { 10.0, 20.0, 2, 3 }, new[] { block.location.X, block.location.Y, block.Proportion_X, block.Proportion_Y });
            // The insert's group-50 value of 90 degrees must come back in radians, π/2, to nine
            // decimal places.
            Assert.Equal(Math.PI / 2, block.Rotation, 9);
            File.Delete(path);
        }
    }
}
