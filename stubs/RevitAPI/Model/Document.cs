// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;

namespace Autodesk.Revit.DB
{
    /// <summary>An in-memory model: elements by id, parameter bindings, transactions with an undo log.</summary>
    public partial class Document
    {
        private readonly Dictionary<ElementId, Element> elements = new Dictionary<ElementId, Element>();
        private readonly List<Action> undo = new List<Action>();
        private int nextId = 1;

        /// <summary>Model building: a new empty project (or family, when isFamilyDocument) document; path may be empty.</summary>
        public Document(string pathName = "", bool isFamilyDocument = false, Application application = null)
        {
            PathName = pathName ?? "";
            IsFamilyDocument = isFamilyDocument;
            Application = application ?? new Application();
            Application.OpenDocuments.Add(this);
            ParameterBindings = new BindingMap(this);
            if (isFamilyDocument)
            {
                FamilyManager = new FamilyManager(this);
                OwnerFamily = new Family(BuiltInCategory.OST_GenericModel, Title);
            }
        }

        internal const string FileHeader = "In-memory model";

        public Application Application { get; }

        public string PathName { get; private set; }

        internal string Title => PathName.Length == 0 ? (IsFamilyDocument ? "Family1" : "Project1") : Path.GetFileNameWithoutExtension(PathName.Replace('\\', '/'));

        public bool IsFamilyDocument { get; }

        public FamilyManager FamilyManager { get; }

        /// <summary>The family a family document defines (Generic Models).</summary>
        internal Family OwnerFamily { get; set; }

        public BindingMap ParameterBindings { get; }

        public Settings Settings { get; } = new Settings();

        /// <summary>The view shown (set through UIDocument.ActiveView).</summary>
        public View ActiveView { get; internal set; }

        internal Transaction ActiveTransaction { get; set; }

        internal int OpenGroups { get; set; }

        /// <summary>The ids the open transaction added (reported on commit).</summary>
        internal readonly List<ElementId> Added = new List<ElementId>();

        /// <summary>Model building: adds the element to this document (gives it an id) and returns it.</summary>
        public T AddElement<T>(T element) where T : Element
        {
            if (element.Document == this)
                return element;
            element.Document = this;
            element.Id = new ElementId(nextId++);
            elements.Add(element.Id, element);
            Record(() => Remove(element));
            if (ActiveTransaction != null)
                Added.Add(element.Id);
            return element;
        }

        public Element GetElement(ElementId id) => id != null && elements.TryGetValue(id, out Element e) ? e : null;

        public Element GetElement(Reference reference) => GetElement(reference.ElementId);

        internal IEnumerable<Element> Elements => elements.Values.OrderBy(e => e.Id.IntegerValue).ToList();

        /// <summary>Deletes the element and those that depend on it (instances of a deleted type, types of a deleted family).</summary>
        public ICollection<ElementId> Delete(ElementId id)
        {
            CheckModifiable();
            Element e = GetElement(id);
            if (e == null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " is not in the document.");
            var deleted = new List<ElementId>();
            DeleteWithDependents(e, deleted);
            return deleted;
        }

        public ICollection<ElementId> Delete(ICollection<ElementId> ids)
        {
            var deleted = new List<ElementId>();
            foreach (ElementId id in ids.ToList())
            {
                if (!deleted.Contains(id))
                    deleted.AddRange(Delete(id));
            }
            return deleted;
        }

        private void DeleteWithDependents(Element e, List<ElementId> deleted)
        {
            if (e.Document != this)
                return;
            Remove(e);
            deleted.Add(e.Id);
            Element removed = e;
            Record(() => { elements.Add(removed.Id, removed); removed.Document = this; });
            if (e is ParameterElement pe)
                ParameterBindings.Forget(pe.Definition);
            foreach (Element d in elements.Values.Where(x => x.DependsOn(e.Id)).ToList())
                DeleteWithDependents(d, deleted);
        }

        private void Remove(Element e)
        {
            elements.Remove(e.Id);
            e.Document = null;
        }

        /// <summary>Throws unless a transaction is open, as the host does for any change.</summary>
        internal void CheckModifiable()
        {
            if (ActiveTransaction == null)
                throw new Autodesk.Revit.Exceptions.ModificationOutsideTransactionException("Attempt to modify the model outside of transaction.");
        }

        /// <summary>Keeps the undo step of a change while a transaction (or group) is open.</summary>
        internal void Record(Action undoStep)
        {
            if (ActiveTransaction != null || OpenGroups > 0)
                undo.Add(undoStep);
        }

        internal int UndoMark => undo.Count;

        internal void UndoTo(int mark)
        {
            for (int i = undo.Count - 1; i >= mark; i--)
                undo[i]();
            undo.RemoveRange(mark, undo.Count - mark);
        }

        internal void ForgetUndo()
        {
            if (ActiveTransaction == null && OpenGroups == 0)
                undo.Clear();
        }

        /// <summary>Brings derived data up to date: every element gets the parameters its category is bound to.</summary>
        public void Regenerate()
        {
            CheckModifiable();
            // Regeneration here only gives elements their bound parameters, whereas Revit also
            // recomputes geometry and other derived data.
            foreach (Element e in elements.Values)
                ParameterBindings.For(e).ToList();
        }

        internal void Save()
        {
            if (PathName.Length == 0)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document has never been saved.");
            Write(PathName);
        }

        /// <summary>
        /// The save options are ignored.
        /// </summary>
        public void Save(SaveOptions options) => Save();

        public void SaveAs(string path)
        {
            if (ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The document cannot be saved while a transaction is open.");
            if (File.Exists(path))
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + path + " already exists.");
            Write(path);
            PathName = path;
        }

        public void SaveAs(string path, SaveAsOptions options)
        {
            if (options.OverwriteExistingFile && ActiveTransaction == null && File.Exists(path))
                File.Delete(path);
            SaveAs(path);
        }

        /// <summary>Writes the model's element list (id, class, category, name) as the saved file.</summary>
        private void Write(string path)
        {
            string dir = Path.GetDirectoryName(path);
            if (!string.IsNullOrEmpty(dir))
                Directory.CreateDirectory(dir);
            var lines = new List<string> { FileHeader + "\t" + Application.VersionNumber };
            // The saved file is a text list of elements rather than a Revit model, so only an
            // application that wrote it in this session can open it again.
            lines.AddRange(Elements.Select(e => e.Id + "\t" + e.GetType().Name + "\t" + e.Category?.Name + "\t" + e.Name));
            File.WriteAllLines(path, lines);
            Application.SavedDocuments[Path.GetFullPath(path)] = this;
        }

        public bool Close() => Close(true);

        public bool Close(bool saveModified)
        {
            // Any document with a path is saved on close, changed or not, whereas Revit saves only
            // a modified document.
            if (saveModified && PathName.Length > 0)
                Save();
            Application.OpenDocuments.Remove(this);
            return true;
        }

        /// <summary>Opens the family's definition as a family document.</summary>
        public Document EditFamily(Family family)
        {
            if (IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("EditFamily is for project documents.");
            if (ActiveTransaction != null)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("A transaction is open.");
            // The family document made here holds one type per symbol and no parameters or
            // geometry, unlike Revit, which opens the family's full definition.
            if (family.Definition == null)
            {
                family.Definition = new Document(family.Name + ".rfa", true, Application) { OwnerFamily = family };
                family.Definition.FamilyManager.Fill(family, this);
            }
            return family.Definition;
        }

        /// <summary>Loads this family document into the target document; returns the family there.</summary>
        public Family LoadFamily(Document target)
        {
            if (!IsFamilyDocument)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("Only a family document can be loaded.");
            return target.Load(this);
        }

        public bool LoadFamily(string filename) => LoadFamily(filename, out Family _);

        public bool LoadFamily(string filename, out Family family)
        {
            CheckModifiable();
            family = null;
            // A family can be loaded by file name only when this application saved that family
            // document, whereas Revit reads the family file from disk.
            Document source = Application.FindSaved(filename);
            if (source == null || !source.IsFamilyDocument)
                return false;
            string name = Path.GetFileNameWithoutExtension(filename.Replace('\\', '/'));
            if (elements.Values.OfType<Family>().Any(f => f.Name == name))
                return false;
            family = Load(source);
            return true;
        }

        /// <summary>Makes (or updates) the family and one symbol per family type of the family document.</summary>
        internal Family Load(Document source)
        {
            bool own = ActiveTransaction == null;
            Transaction t = own ? new Transaction(this, "Load family") : null;
            t?.Start();
            string name = source.Title;
            Family family = elements.Values.OfType<Family>().FirstOrDefault(f => f.Name == name);
            if (family == null)
                family = AddElement(new Family((BuiltInCategory)(source.OwnerFamily.FamilyCategory?.Id.IntegerValue ?? -1), name));
            family.Definition = source;
            foreach (FamilyType type in source.FamilyManager.Types)
            {
                FamilySymbol symbol = family.GetFamilySymbolIds().Select(GetElement).OfType<FamilySymbol>().FirstOrDefault(s => s.Name == type.Name)
                    ?? AddElement(new FamilySymbol(family, type.Name));
                source.FamilyManager.CopyValues(type, symbol);
            }
            t?.Commit();
            return family;
        }

        /// <summary>The project information element (null when the model holds none).</summary>
        public ProjectInfo ProjectInformation => elements.Values.OfType<ProjectInfo>().FirstOrDefault();
    }

    public partial class Element
    {
        internal virtual bool DependsOn(ElementId id) => TypeId == id;
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ModificationOutsideTransactionException : InvalidOperationException
    {
        internal ModificationOutsideTransactionException(string message) : base(message) { }
    }
}
