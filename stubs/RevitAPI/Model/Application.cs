// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The host application: open documents, the shared-parameter file, saved files.</summary>
    public partial class Application
    {
        internal readonly List<Document> OpenDocuments = new List<Document>();
        internal readonly Dictionary<string, Document> SavedDocuments = new Dictionary<string, Document>(StringComparer.OrdinalIgnoreCase);

        /// <summary>The host version.</summary>
        public string VersionNumber { get; } = "2018";

        public string SharedParametersFilename { get; set; } = "";

        public Autodesk.Revit.Creation.Application Create { get; } = new Autodesk.Revit.Creation.Application();

        /// <summary>Library name -> folder of the host's content libraries (none here).</summary>
        public IDictionary<string, string> GetLibraryPaths() => new Dictionary<string, string>();

        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);

        /// <summary>Reads the file named by SharedParametersFilename; null when none is set or it does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename))
                return null;
            return DefinitionFile.Read(SharedParametersFilename);
        }

        internal Document FindSaved(string path)
        {
            if (string.IsNullOrEmpty(path))
                return null;
            string full = Path.GetFullPath(path);
            return File.Exists(full) && SavedDocuments.TryGetValue(full, out Document d) ? d : null;
        }

        /// <summary>Opens a model this application saved (SaveAs) or the host registered with Document.SaveAs.</summary>
        public Document OpenDocumentFile(string path)
        {
            // Only models this application wrote with Save or SaveAs can be opened, whatever the
            // file on disk holds, unlike Revit, which reads the model file itself.
            Document d = FindSaved(path);
            if (d == null)
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The model file " + path + " cannot be opened.");
            if (!OpenDocuments.Contains(d))
                OpenDocuments.Add(d);
            return d;
        }

        /// <summary>
        /// The open options are ignored here, while Revit applies them, for example when detaching
        /// from central.
        /// </summary>
        public Document OpenDocumentFile(ModelPath path, OpenOptions options) => OpenDocumentFile(ModelPathUtils.ConvertModelPathToUserVisiblePath(path));

        /// <summary>A new family document from the family template file (Generic Models category).</summary>
        public Document NewFamilyDocument(string templateFileName)
        {
            if (!File.Exists(templateFileName))
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The family template " + templateFileName + " does not exist.");
            // The template is only checked for existence and its content is never read, so every
            // new family is Generic Models, unlike Revit, which builds the family from the
            // template.
            return new Document("", true, this);
        }

        /// <summary>A new untitled project; the template must be a model this application saved, or empty.</summary>
        public Document NewProjectDocument(string templateFileName)
        {
            if (!string.IsNullOrEmpty(templateFileName) && FindSaved(templateFileName) == null)
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The template " + templateFileName + " cannot be opened.");
            return new Document("", false, this);
        }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public CategorySet NewCategorySet() => new CategorySet();

        public InstanceBinding NewInstanceBinding(CategorySet categories) => new InstanceBinding(categories);

        public TypeBinding NewTypeBinding(CategorySet categories) => new TypeBinding(categories);
    }
}

namespace Autodesk.Revit.DB
{
    public abstract partial class ModelPath
    {
        internal string Path { get; set; }
    }

    public partial class FilePath : ModelPath
    {
        public FilePath(string path)
        {
            Path = path;
        }
    }

    public static partial class ModelPathUtils
    {
        public static string ConvertModelPathToUserVisiblePath(ModelPath path) => path.Path;
    }

    /// <summary>The file an element (a link's or import's type) was made from.</summary>
    public partial class ExternalFileReference
    {
        private readonly string path;

        internal ExternalFileReference(string path)
        {
            this.path = path;
        }

        public ModelPath GetAbsolutePath() => new FilePath(System.IO.Path.GetFullPath(path));
    }

    public static partial class ExternalFileUtils
    {
        private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Element, ExternalFileReference> files = new System.Runtime.CompilerServices.ConditionalWeakTable<Element, ExternalFileReference>();

        public static bool IsExternalFileReference(Document document, ElementId id) => document.GetElement(id) is Element e && files.TryGetValue(e, out _);

        public static ExternalFileReference GetExternalFileReference(Document document, ElementId id)
        {
            Element e = document.GetElement(id);
            if (e == null || !files.TryGetValue(e, out ExternalFileReference r))
                throw new Autodesk.Revit.Exceptions.ArgumentException("The element " + id + " has no external file reference.");
            return r;
        }
    }

    /// <summary>
    /// Only DoNotDetach exists in this stub, whereas Revit's enum also offers detach choices.
    /// </summary>
    public enum DetachFromCentralOption { DoNotDetach }

    public partial class OpenOptions
    {
        public DetachFromCentralOption DetachFromCentralOption { get; set; } = DetachFromCentralOption.DoNotDetach;
    }

    public partial class SaveOptions
    {
    }

    public partial class SaveAsOptions
    {
        public bool OverwriteExistingFile { get; set; }
    }

    /// <summary>What a saved model file says about itself (read from its first line).</summary>
    public partial class BasicFileInfo
    {
        private BasicFileInfo() { }

        public static BasicFileInfo Extract(string file)
        {
            if (!File.Exists(file))
                throw new Autodesk.Revit.Exceptions.FileNotFoundException("The file " + file + " does not exist.");
            string[] head = (File.ReadLines(file).FirstOrDefault() ?? "").Split('\t');
            if (head[0] != Document.FileHeader)
                throw new Autodesk.Revit.Exceptions.InvalidOperationException("The file " + file + " is not a model file.");
            // Nothing beyond the header line is read, so the result carries none of the version or
            // worksharing details that Revit reads from a model file.
            return new BasicFileInfo();
        }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class FileNotFoundException : ApplicationException
    {
        internal FileNotFoundException(string message) : base(message) { }
    }
}
