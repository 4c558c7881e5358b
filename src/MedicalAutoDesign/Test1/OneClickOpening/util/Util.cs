/*
 * Static collectors that return elements of one kind from a document's active view: floors
 * filtered by their structural flag, structural framing, walls, openings, and pipes with ducts.
 * Each builds a FilteredElementCollector scoped to Doc.ActiveView.Id, so only elements that view
 * contains are returned. Each result is materialised as a new List.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Architecture;
using Autodesk.Revit.DB.Structure;
using Autodesk.Revit.UI.Selection;
using System.Collections.Generic;
using System.Linq;

namespace MedicalAutoDesign.Test1.OneClickOpening.util
{
    public static class Util
    {
		/// <summary>
		/// 获取视图中所有的楼板
		/// </summary>
		/// <param name="Doc"></param>
		/// <returns></returns>
		public static List<Floor> GetAllFloor(Document Doc,bool stru=false)
		{
			
			int num;
			// With the default stru = false, num is 1, so the query keeps floors whose
			// FLOOR_PARAM_IS_STRUCTURAL value is 1. Passing true keeps floors whose value is 0.
			if (!stru)
			{
				num = 1; 
			}
			else
			{
				num = 0;
			}
			
			List<Floor> list = (from Floor x in
									new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Floors).OfClass(typeof(Floor)).Cast<Floor>()
								where x.get_Parameter(BuiltInParameter.FLOOR_PARAM_IS_STRUCTURAL).AsInteger() == num
								select x).ToList();
			return list;
		}
		/// <summary>
		/// 遍历视图中所有梁
		/// </summary>
		/// <param name="Doc"></param>
		/// <returns></returns>
		public static List<FamilyInstance> GetAllLiang(Document Doc)
		{
			// Every element in the structural framing category is cast to FamilyInstance, so an
			// element of another class would throw InvalidCastException.
			List<FamilyInstance> list = (from FamilyInstance x in
											new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_StructuralFraming).Cast<FamilyInstance>()
										select x).ToList();
			
			return list;
		}
		/// <summary>
		/// 获取视图中所有墙
		/// </summary>
		/// <param name="Doc"></param>
		/// <returns></returns>
		public static List<Wall> GetAllWall(Document Doc,bool stru=false)
		{
			List<Wall> list = (from Wall x in
								   new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfCategory(BuiltInCategory.OST_Walls).OfClass(typeof(Wall)).Cast<Wall>()
							   select x).ToList();
			return list;
		}
		/// <summary>
		/// 遍历视图中所有开洞
		/// </summary>
		/// <param name="Doc"></param>
		/// <returns></returns>
		public static List<Opening> GetAllOpening(Document Doc)
		{
			List<Opening> list = (from Opening x in
									  new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfClass(typeof(Opening)).Cast<Opening>()
								  select x).ToList();
			return list;
		}
		/// <summary>
		/// 获取所有管道和风管
		/// </summary>
		/// <param name="Doc"></param>
		/// <returns></returns>
		public static List<Element> GetAllPipe(Document Doc)
		{
			// OfClass takes one type, so two collectors are needed; the returned list holds all
			// pipes first, then all ducts.
			List<Element> pipes = (from x in new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfClass(typeof(Autodesk.Revit.DB.Plumbing.Pipe))
								  select x).ToList();
			List<Element> ducts = (from x in new FilteredElementCollector(Doc, Doc.ActiveView.Id).OfClass(typeof(Autodesk.Revit.DB.Mechanical.Duct))
								   select x).ToList();
			pipes.AddRange(ducts);
			return pipes;
		}
	}
}
