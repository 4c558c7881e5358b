/*
 * Runs UniversalTools commands through HostModel, whose Run calls IExternalCommand.Execute and
 * whose Shown text the tests search, and checks result codes, the model afterwards and the
 * messages shown. Two tests call helpers of FireAuto and SplitFloor directly: a point-in-region
 * test by counting ray crossings, and the splitting of a line at given points. Other tests build
 * their input first: a picked pair of faces, door and window instances, an existing family
 * parameter in a family document, or a Word file on a temporary desktop.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using UniversalTools.FaceAreas;
using UniversalTools.FireHydrant.cmd;
using UniversalTools.ModeLayering.cmd;
using UniversalTools.ReadExelFamilyParemter;
using UniversalTools.WDSymbol;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// The commands that run end to end without a window, each through IExternalCommand.Execute.
    /// </summary>
    public class CommandTests
    {
        [Fact]
        public void GetFaceAreas_ShowsThePickedFacesSumInSquareMetres()
        {
            var model = new HostModel();
            var wall = model.Doc.AddElement(new Wall(Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), 1, 10));
            var faces = new[] { new PlanarFace(XYZ.Zero, XYZ.BasisY, 100), new PlanarFace(XYZ.Zero, -XYZ.BasisY, 50) };
            wall.AddGeometry(new Solid(faces));
            // Queues the two faces' references as the answer to the command's pick, so it sums
            // both faces without user input.
            Selection.Picks.Enqueue(faces.Select(f => f.Reference).ToList());

            Assert.Equal(Result.Succeeded, model.Run(new GetFaceAreas()));

            // The faces give 100 + 50 = 150 square feet, and 150 × 0.09290304 = 13.935456 square
            // metres; the digits must appear unrounded, since rounding to four places would show
            // 13.9355.
            Assert.Contains("13.9354", model.Shown);
        }

        [Fact]
        public void CopyWDSymbol_SucceedsWithASingleWindowAndThrowsWithNone()
        {
            var model = new HostModel();
            model.AddInstance(BuiltInCategory.OST_Doors, "M1616");
            // A door alone does not count as a window, so this run throws.
            Assert.Throws<InvalidOperationException>(() => model.Run(new CopyWDSymbol()));

            model.AddInstance(BuiltInCategory.OST_Windows, "C1515");
            // With exactly one window added, the same command succeeds.
            Assert.Equal(Result.Succeeded, model.Run(new CopyWDSymbol()));
        }

        [Fact]
        public void ModellayerAndFireAuto_SucceedLeavingTheModelUnchanged()
        {
            var model = new HostModel();
            model.Doc.AddElement(new Level("F1", 0));
            model.Doc.AddElement(new Level("F2", 12));
            // Every non-type element id is recorded before the runs and compared after both, so
            // the test fails if either command adds or removes an element.
            var before = new FilteredElementCollector(model.Doc).WhereElementIsNotElementType().Select(e => e.Id).ToList();

            Assert.Equal(Result.Succeeded, model.Run(new Modellayer()));
            Assert.Equal(Result.Succeeded, model.Run(new FireAuto()));

            Assert.Equal(before, new FilteredElementCollector(model.Doc).WhereElementIsNotElementType().Select(e => e.Id).ToList());
        }

        [Fact]
        public void FireAuto_IsInArcCountsEachCrossingOfTheRay()
        {
            var fire = new FireAuto();
            // A diamond whose top vertex lies on the ray from its centre; a circle but for the arc
            // below the chord y = -4, whose arc the ray from (4, -3.5) crosses twice.
            var diamond = new List<Curve> { Line.CreateBound(new XYZ(5, 0, 0), new XYZ(10, 5, 0)), Line.CreateBound(new XYZ(10, 5, 0), new XYZ(5, 10, 0)),
                Line.CreateBound(new XYZ(5, 10, 0), new XYZ(0, 5, 0)), Line.CreateBound(new XYZ(0, 5, 0), new XYZ(5, 0, 0)) };
            var cut = new List<Curve> { Arc.Create(new XYZ(-3, -4, 0), new XYZ(3, -4, 0), new XYZ(0, 5, 0)), Line.CreateBound(new XYZ(3, -4, 0), new XYZ(-3, -4, 0)) };

            // The centre's ray passes through the vertex that two edges share; the point reads as
            // inside only if that crossing is counted once, not once per edge.
            Assert.True(fire.IsInArc(new XYZ(5, 5, 0), diamond));
            // This point lies outside the diamond, so its crossing count must come out even.
            Assert.False(fire.IsInArc(new XYZ(10, -1, 0), diamond));
            Assert.False(fire.IsInArc(new XYZ(4, -3.5, 0), cut));
            // All three arc points lie on the circle of radius 5 about the origin; (4, 0) is
            // inside it and above the chord, so its ray crosses the arc once.
            Assert.True(fire.IsInArc(new XYZ(4, 0, 0), cut));
        }

        [Fact]
        public void SplitFloor_SplitsAVerticalLineInOrderDespiteNoiseInX()
        {
            var pieces = SplitFloor.SplitLine(Line.CreateBound(XYZ.Zero, new XYZ(0, 10, 0)), new List<XYZ> { new XYZ(1e-9, 4, 0) });

            // The split point is off the line by 1e-9 in x; the result must still be the pieces 0
            // to 4 and 4 to 10 in that order, compared after rounding Y to six places.
            Assert.Equal(new[] { 0.0, 4, 4, 10 }, pieces.SelectMany(l => new[] { l.GetEndPoint(0).Y, l.GetEndPoint(1).Y }).Select(y => Math.Round(y, 6)));
        }

        [Fact]
        public void AddFamilyParmeter_AddsTypeAndParametersAfterExistingOnesThenRefusesASecondRun()
        {
            // The file name, without folder or extension, is the name the command must give the
            // family type checked below.
            var model = new HostModel(@"D:\族\摄像机.rfa", true);
            var manager = model.Doc.FamilyManager;
            // The existing parameter is added and committed before the command runs, so the checks
            // below can see that the command appends after it.
            using (var transaction = new Transaction(model.Doc, "existing"))
            {
                transaction.Start();
                manager.AddParameter("已有", BuiltInParameterGroup.PG_DATA, ParameterType.Text, false);
                transaction.Commit();
            }

            Assert.Equal(Result.Succeeded, model.Run(new AddFamilyParmeter()));

            Assert.Equal("摄像机", manager.CurrentType.Name);
            var parameters = manager.GetParameters();
            // One existing parameter plus the 28 the command adds gives 29, so the command's first
            // parameter sits at index 1 and its last at 28.
            Assert.Equal(29, parameters.Count);
            Assert.Equal("已有", parameters[0].Definition.Name);
            Assert.Equal("物资编码", parameters[1].Definition.Name);
            Assert.Equal("其他", parameters[28].Definition.Name);
            Assert.Equal("示例资产管理处", manager.CurrentType.AsString(parameters[2]));

            // A second run on the same family must be refused with Failed and a message.
            Assert.Equal(Result.Failed, model.Run(new AddFamilyParmeter()));
            Assert.Contains("该族已创建参数组", model.Shown);
        }

        [Fact]
        public void SplitFloor_ShowsTheDocumentsFirstParagraphTrimmed()
        {
            // The command opens the file of that name on the current user's desktop; Mono takes the
            // desktop from XDG_DESKTOP_DIR, here a new folder.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()));
            // The path is built only after the variable is set, so Desktop resolves to the new
            // temporary folder.
            string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "00 《方案设计规范应用管理办法（景观篇）》-加域版.docx");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // A minimal .docx: a zip holding only word/document.xml with two paragraphs, the first
            // padded with spaces that xml:space keeps.
            using (var zip = ZipFile.Open(path, ZipArchiveMode.Create))
            using (var writer = new StreamWriter(zip.CreateEntry("word/document.xml").Open()))
            {
                writer.Write("<w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                    + "<w:p><w:r><w:t xml:space=\"preserve\">  景观篇 总则  </w:t></w:r></w:p><w:p><w:r><w:t>第二段</w:t></w:r></w:p></w:body></w:document>");
            }

            var model = new HostModel();
            Assert.Equal(Result.Succeeded, model.Run(new SplitFloor()));
            // The variable and the folder are cleared before the assertion, so a failed check
            // still leaves neither behind.
            Environment.SetEnvironmentVariable("XDG_DESKTOP_DIR", null);
            Directory.Delete(Path.GetDirectoryName(path), true);

            // The first paragraph must be shown with its padding trimmed and a newline after it.
            Assert.Contains("大风提示: 景观篇 总则\n", model.Shown);
        }
    }
}
