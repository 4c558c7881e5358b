/*
 * Tests one-click opening. The command must refuse a pick that is not a linked model. Its
 * matchFamilySymbol must yield an active sleeve type for a requested diameter. Util's wall and
 * floor collectors must skip in-place families. Each test builds its own model, and the collectors
 * are called only after an active 3D view has been set.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;
using MedicalAutoDesign.Test1.OneClickOpening.cmd;
using MedicalAutoDesign.Test1.OneClickOpening.util;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// One-click opening: the picked link, the sleeve type it makes, and the view's walls and floors.
    /// </summary>
    public class OneClickOpeningTests
    {
        [Fact]
        public void PickOfAnElementNotALink_IsRefused_AndANewSleeveTypeIsActivated()
        {
            var model = new HostModel();
            var wall = model.Doc.AddElement(new Wall(Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), 1, 10));
            // The queued reference is what the command's pick returns, so it receives a plain wall
            // instead of a link.
            Selection.Picks.Enqueue(new Reference(wall));
            var command = new OneClickOpening_Cmd();

            // A refused pick ends the run with Failed and a message asking for a linked model.
            Assert.Equal(Result.Failed, model.Run(command));
            Assert.Contains("请选择链接模型", model.Shown);

            // The sleeve family with one type, its diameter D a type parameter.
            var family = model.Doc.AddElement(new Family(BuiltInCategory.OST_GenericModel, "DF_套管圆形"));
            model.Doc.AddElement(new FamilySymbol(family, "套管圆形 - 25mm"));
            var categories = model.UIApp.Application.Create.NewCategorySet();
            categories.Insert(model.Doc.Settings.Categories.get_Item(BuiltInCategory.OST_GenericModel));
            // D is defined in the shared-parameter file and then bound as a type parameter of
            // Generic Model, so every sleeve type carries its own diameter.
            var definition = model.UIApp.Application.OpenSharedParameterFile().Groups.Create("套管").Definitions.Create(new ExternalDefinitionCreationOptions("D", ParameterType.Length));
            using (var transaction = new Transaction(model.Doc, "D"))
            {
                transaction.Start();
                model.Doc.ParameterBindings.Insert(definition, model.UIApp.Application.Create.NewTypeBinding(categories), BuiltInParameterGroup.PG_DATA);
                transaction.Commit();
            }

            // 32 / 304.8 is 32 mm in Revit's internal feet, about 0.105. The only existing type is
            // 25mm, so the match must produce a type for 32 mm. That type must be active before
            // instances of it can be placed.
            Assert.True(command.matchFamilySymbol("套管圆形", 32 / 304.8, 0, 0, 0, 0, out FamilySymbol symbol));
            Assert.True(symbol.IsActive);
        }

        [Fact]
        public void GetAllWallAndGetAllFloor_LeaveOutInPlaceFamilies()
        {
            var model = new HostModel();
            var wall = model.Doc.AddElement(new Wall(Line.CreateBound(XYZ.Zero, new XYZ(10, 0, 0)), 1, 10));
            // These Walls and Floors category instances are the in-place families the collectors
            // have to leave out.
            model.AddInstance(BuiltInCategory.OST_Walls, "内建墙");
            model.AddInstance(BuiltInCategory.OST_Floors, "内建楼板");
            // A 3D view to be the active view (a view family type is otherwise only Revit's own).
            var viewType = model.Doc.AddElement((ViewFamilyType)Activator.CreateInstance(typeof(ViewFamilyType), true));
            using (var transaction = new Transaction(model.Doc, "view"))
            {
                transaction.Start();
                model.UIApp.ActiveUIDocument.ActiveView = View3D.CreateIsometric(model.Doc, viewType.Id);
                transaction.Commit();
            }

            // Only the real Wall comes back, and no floors, because the only floor-category
            // element is in-place.
            Assert.Equal(new[] { wall }, Util.GetAllWall(model.Doc));
            Assert.Empty(Util.GetAllFloor(model.Doc));
        }
    }
}
