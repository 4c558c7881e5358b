/*
 * Revit external command in manual transaction mode whose DoWork leaves the document untouched and
 * returns Succeeded every time it runs.
 */
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using ObnoRex.Common.Bim.Revit;
using ObnoRex.Common.Bim.RevitTools;
using System;
using System.Collections.Generic;
using System.Linq;

namespace UniversalTools.ModeLayering.cmd
{
    [Transaction(Autodesk.Revit.Attributes.TransactionMode.Manual)]
    public class Modellayer : YjBaseCommand
    {
        public override Result DoWork(ExternalCommandData commandData, ref string message, ElementSet elements)
        {
            return Result.Succeeded;
        }
    }
}
