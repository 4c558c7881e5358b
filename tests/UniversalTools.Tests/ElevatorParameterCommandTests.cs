/*
 * Exercises the elevator-parameter commands on a HostModel. AddParameter must bind twelve text
 * parameters to specialty-equipment instances only. ModifyGroup must move them into the Data group
 * and keep each instance's values. On failure it must report by message and leave the parameters
 * in place. Each test builds its own model, runs commands through model.Run, and reads what the
 * command displayed from model.Shown.
 */
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using UniversalTools.ElevatorParameters.Cmd;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// AddParameter binds the twelve text parameters; ModifyGroup moves them to the Data group keeping the values.
    /// </summary>
    public class ElevatorParameterCommandTests
    {
        /// <summary>
        /// The twelve parameter names both commands work with; every test iterates all of them, so
        /// a name left out here is never checked.
        /// </summary>
        private static readonly string[] Names =
        {
            "单项工程", "单位工程", "子单位工程", "阶段", "专业", "子专业", "二级子专业", "构件类别", "构件子类别", "构件编码", "流水号", "设计文件名称"
        };

        [Fact]
        public void AddParameter_PutsTheTwelveParametersOnSpecialtyEquipmentOnly()
        {
            var model = new HostModel();
            var equipment = new[] { model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT1"), model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT2") };
            // The window instance is the negative case: AddParameter must give it none of the
            // twelve parameters.
            var window = model.AddInstance(BuiltInCategory.OST_Windows, "C1515");

            Assert.Equal(Result.Succeeded, model.Run(new AddParameter()));

            foreach (var instance in equipment)
            {
                Assert.All(Names, name => Assert.Equal(StorageType.String, instance.LookupParameter(name).StorageType));
            }
            Assert.All(Names, name => Assert.Null(window.LookupParameter(name)));
        }

        [Fact]
        public void ModifyGroup_RecreatesTheParametersUnderDataKeepingEveryValue()
        {
            var model = new HostModel();
            var instances = new[] { model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT1"), model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT2") };
            model.Run(new AddParameter());
            // Values are set and committed in a transaction of their own, so ModifyGroup starts
            // from stored data. Each value joins type name and parameter name, e.g. DT1 and 流水号
            // give "DT1流水号", which makes every value distinct per instance.
            using (var transaction = new Transaction(model.Doc, "values"))
            {
                transaction.Start();
                foreach (var instance in instances)
                {
                    foreach (var name in Names)
                        instance.LookupParameter(name).Set(instance.Symbol.Name + name);
                }
                transaction.Commit();
            }

            Assert.Equal(Result.Succeeded, model.Run(new ModifyGroup()));

            // Besides returning Succeeded, the command must have shown the success message.
            Assert.Contains("修改成功", model.Shown);
            foreach (var instance in instances)
            {
                foreach (var name in Names)
                {
                    var parameter = instance.LookupParameter(name);
                    Assert.Equal(BuiltInParameterGroup.PG_DATA, parameter.Definition.ParameterGroup);
                    Assert.Equal(instance.Symbol.Name + name, parameter.AsString());
                }
            }
        }

        [Fact]
        public void ModifyGroup_RecreatingFails_KeepsTheParametersAndTheirValues()
        {
            var model = new HostModel();
            var instance = model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT1");
            model.Run(new AddParameter());
            using (var transaction = new Transaction(model.Doc, "values"))
            {
                transaction.Start();
                foreach (var name in Names)
                    instance.LookupParameter(name).Set(name);
                transaction.Commit();
            }
            // The shared-parameter file's folder is gone, so recreating fails after the delete.
            model.UIApp.Application.SharedParametersFilename = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName(), "shared.txt");

            // The result is not asserted here; only the failure message and the surviving values
            // matter.
            model.Run(new ModifyGroup());

            Assert.Contains("修改失败", model.Shown);
            // The ?. turns a missing parameter into null, so a delete that was not undone fails as
            // a value mismatch rather than a null reference.
            Assert.All(Names, name => Assert.Equal(name, instance.LookupParameter(name)?.AsString()));
        }

        [Fact]
        public void ModifyGroup_InstanceLackingAParameter_ShowsFailureAndSucceeds()
        {
            var model = new HostModel();
            // AddParameter is never run, so this instance lacks every parameter.
            model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT1");

            // A missing parameter still yields Succeeded, with the failure reported only as a
            // shown message.
            Assert.Equal(Result.Succeeded, model.Run(new ModifyGroup()));

            Assert.Contains("修改失败", model.Shown);
        }
    }
}
