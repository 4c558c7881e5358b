// Stand-in for the Revit host API (not Revit): a plain in-memory model. Views: their kind, level, sketch plane and display settings.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public partial class Element
    {
        /// <summary>True when the element is one the view draws (instances, not types or views) and so may be hidden there.</summary>
        public bool CanBeHidden(View view) => Document != null && view.Document == Document && !(this is ElementType) && !(this is View);

        /// <summary>True when the element itself is hidden in the view.</summary>
        public bool IsHidden(View view) => view.HidesElement(Id);
    }

    public enum ViewType { FloorPlan, ThreeD }

    public enum ViewFamily { ThreeDimensional, FloorPlan }

    public enum DisplayStyle { Wireframe, HLR, Shading, Realistic, FlatColors }

    public partial class View : Element
    {
        /// <summary>A view of the kind, showing the level (null for none).</summary>
        protected View(ViewType viewType, string name, Level level = null) : base(BuiltInCategory.OST_Views, name)
        {
            ViewType = viewType;
            GenLevel = level;
            if (level != null)
            {
                SketchPlane = new SketchPlane(Plane.CreateByNormalAndOrigin(XYZ.BasisZ, new XYZ(0, 0, level.Elevation))) { Name = level.Name };
            }
            // The view's own parameters, at the values of a new view.
            AddParameter(BuiltInParameter.VIEW_DISCIPLINE, StorageType.Integer, 1);
            AddParameter(BuiltInParameter.VIEWER_MODE, StorageType.Integer, 0);
            AddParameter(BuiltInParameter.VIEWER_ANNOTATION_CROP_ACTIVE, StorageType.Integer, 0);
        }

        public ViewType ViewType { get; }

        /// <summary>The level a plan view shows (null for other views).</summary>
        public Level GenLevel { get; }

        /// <summary>The plane sketches in this view are drawn on.</summary>
        public SketchPlane SketchPlane { get; }

        public ViewDetailLevel DetailLevel { get; set; } = ViewDetailLevel.Coarse;

        public DisplayStyle DisplayStyle { get; set; } = DisplayStyle.Wireframe;

        /// <summary>Only templates fix their detail level, and no view here is one.</summary>
        public bool CanModifyDetailLevel() => true;

        private HashSet<ElementId> hiddenElements = new HashSet<ElementId>();
        /// <summary>Hides the elements in this view; each must be one the view can hide.</summary>
        public void HideElements(ICollection<ElementId> elementIds)
        {
            Document.CheckModifiable();
            if (elementIds.Any(id => Document.GetElement(id)?.CanBeHidden(this) != true))
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("An element cannot be hidden in this view.");
            }
            var old = new HashSet<ElementId>(hiddenElements);
            Document.Record(() => hiddenElements = old);
            hiddenElements.UnionWith(elementIds);
        }

        internal bool HidesElement(ElementId id) => hiddenElements.Contains(id);

        /// <summary>True when the element or its category is hidden here.</summary>
        internal bool Hides(Element e) => hiddenElements.Contains(e.Id) || (e.Category != null && hiddenCategories.Contains(e.Category.Id));

        internal override IEnumerable<XYZ> ExtentPoints() => Enumerable.Empty<XYZ>();
    }

    public partial class ViewPlan : View
    {
        private ViewPlan(Level level, string name) : base(ViewType.FloorPlan, name, level)
        {
        }

        internal override bool Shows(Element e) => base.Shows(e) && !(e is SectionBox) && !Hides(e);

        public static ViewPlan Create(Document document, ElementId viewFamilyTypeId, ElementId levelId)
        {
            document.CheckModifiable();
            var type = document.GetElement(viewFamilyTypeId) as ViewFamilyType;
            var level = document.GetElement(levelId) as Level;
            if (type == null || level == null)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("A view family type and a level are needed.");
            }
            var plan = document.AddElement(new ViewPlan(level, level.Name));
            plan.TypeId = viewFamilyTypeId;
            return plan;
        }
    }

    public partial class View3D : View
    {
        private BoundingBoxXYZ sectionBox;

        private View3D(string name) : base(ViewType.ThreeD, name)
        {
        }

        /// <summary>Shows its own section box outline, and, while the section box is on, only what reaches into the box.</summary>
        internal override bool Shows(Element e)
        {
            if (e is SectionBox box)
            {
                return box.View == this && !Hides(e);
            }
            if (!base.Shows(e) || Hides(e))
            {
                return false;
            }
            BoundingBoxXYZ extent = IsSectionBoxActive && sectionBox != null ? e.get_BoundingBox(this) : null;
            return extent == null || (extent.Min.X <= sectionBox.Max.X && extent.Max.X >= sectionBox.Min.X
                && extent.Min.Y <= sectionBox.Max.Y && extent.Max.Y >= sectionBox.Min.Y
                && extent.Min.Z <= sectionBox.Max.Z && extent.Max.Z >= sectionBox.Min.Z);
        }

        internal bool IsSectionBoxActive { get; private set; }

        public static View3D CreateIsometric(Document document, ElementId viewFamilyTypeId)
        {
            document.CheckModifiable();
            if (!(document.GetElement(viewFamilyTypeId) is ViewFamilyType type) || type.ViewFamily != ViewFamily.ThreeDimensional)
            {
                throw new Autodesk.Revit.Exceptions.ArgumentException("The type is not a 3D view family type.");
            }
            var view = document.AddElement(new View3D("{3D}"));
            view.TypeId = viewFamilyTypeId;
            return view;
        }

        /// <summary>Turns the view (a change to the model, so inside a transaction); nothing reads the orientation back.</summary>
        public void SetOrientation(ViewOrientation3D newOrientation) => Document?.CheckModifiable();

        internal BoundingBoxXYZ GetSectionBox() => sectionBox;

        /// <summary>Turns the section box on at the box; its outline is an element of the section box category.</summary>
        public void SetSectionBox(BoundingBoxXYZ box)
        {
            Document?.CheckModifiable();
            BoundingBoxXYZ oldBox = sectionBox;
            bool oldActive = IsSectionBoxActive;
            Document?.Record(() => { sectionBox = oldBox; IsSectionBoxActive = oldActive; });
            sectionBox = box;
            IsSectionBoxActive = true;
            if (Document != null && !Document.Elements.OfType<SectionBox>().Any(s => s.View == this))
            {
                Document.AddElement(new SectionBox(this));
            }
        }
    }

    /// <summary>The outline of a 3D view's section box.</summary>
    internal class SectionBox : Element
    {
        internal SectionBox(View3D view) : base(BuiltInCategory.OST_SectionBox, "Section Box")
        {
            View = view;
        }

        internal View3D View { get; }

        internal override bool DependsOn(ElementId id) => base.DependsOn(id) || View.Id == id;

        internal override IEnumerable<XYZ> ExtentPoints()
        {
            BoundingBoxXYZ box = View.GetSectionBox();
            return box == null ? Enumerable.Empty<XYZ>() : new[] { box.Min, box.Max };
        }
    }

    public partial class ViewFamilyType : ElementType
    {
        private ViewFamilyType()
        {
        }

        public ViewFamily ViewFamily { get; }
    }

    /// <summary>Where a 3D view looks from; nothing reads it back.</summary>
    public partial class ViewOrientation3D
    {
        public ViewOrientation3D(XYZ eyePosition, XYZ upDirection, XYZ forwardDirection)
        {
        }
    }

    /// <summary>A plane that sketches (model and detail curves, extrusion profiles) are drawn on.</summary>
    public partial class SketchPlane : Element
    {
        internal SketchPlane(Plane plane)
        {
            this.plane = plane;
        }

        private readonly Plane plane;

        internal Plane GetPlane() => plane;
    }
}
