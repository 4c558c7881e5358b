/*
 * Checks that work handed to external-event handlers runs only when pending events are drained.
 * Each handler type must run its delegate once per trigger and nothing after the delegate is
 * cleared. The tests follow the call order the handlers need: RegisterEvent, set ExecutedDelegate,
 * TriggerExecute, then ExternalEvent.RunPending.
 */
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CreateGarageCard.extEvent;
using ObnoRex.RevitCommon.ExternalEventHelper;
using UniversalTools.ElevatorParameters.Cmd;
using UniversalTools.ExtEvent;
using Xunit;

namespace UniversalTools.Tests
{
    /// <summary>
    /// Every windowed command hands its work to an external event; Revit runs it later through
    /// IExternalEventHandler.Execute.
    /// </summary>
    public class ExternalEventTests
    {
        [Fact]
        public void ExternalEventPro_RunsTheCommandMethodWhenRevitRunsTheHandler()
        {
            var model = new HostModel();
            var instance = model.AddInstance(BuiltInCategory.OST_SpecialityEquipment, "DT1");
            var command = new ModifyGroup();
            model.Run(command);
            var handler = new ExternalEventPro(model.Doc, null);
            handler.RegisterEvent();

            handler.ExecutedDelegate = command.AddParameters;
            handler.TriggerExecute();
            // Triggering alone changes nothing; the parameter appears only once RunPending runs
            // the queued handler.
            Assert.Null(instance.LookupParameter(ModifyGroup.ParameterName1));
            ExternalEvent.RunPending(model.UIApp);

            // The delegate was the command's AddParameters, so after the run the parameter exists
            // under the Data group.
            Assert.Equal(BuiltInParameterGroup.PG_DATA, instance.LookupParameter(ModifyGroup.ParameterName1).Definition.ParameterGroup);
        }

        [Fact]
        public void Handlers_RunTheHandedDelegateAndNothingOnceCleared()
        {
            var model = new HostModel();
            // Factories give each handler type a fresh instance with its own registration.
            var handlers = new Func<ExternalEventHandlerBase>[]
            {
                () => new ExternalEventPro(model.Doc, null), () => new CreateCardExtEvent(model.Doc, null), () => new ExternalEventUtil(model.Doc, null)
            };
            foreach (var create in handlers)
            {
                var handler = create();
                handler.RegisterEvent();
                int runs = 0;
                handler.ExecutedDelegate = () => runs++;
                handler.TriggerExecute();
                ExternalEvent.RunPending(model.UIApp);

                handler.ClearExecutedDelegate();
                handler.TriggerExecute();
                ExternalEvent.RunPending(model.UIApp);

                // runs is 1 because the first trigger ran the delegate, and the second, after
                // ClearExecutedDelegate, ran nothing.
                Assert.Equal(1, runs);
            }
        }
    }
}
