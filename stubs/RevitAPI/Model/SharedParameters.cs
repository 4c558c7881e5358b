// Stand-in for the Revit host API (not Revit): a plain in-memory model.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Autodesk.Revit.DB
{
    public partial class ExternalDefinitionCreationOptions
    {
        public ExternalDefinitionCreationOptions(string name, ParameterType type)
        {
            Name = name;
            Type = type;
        }

        public string Name { get; }

        internal ParameterType Type { get; }

        public bool UserModifiable { get; set; } = true;
    }

    /// <summary>A parameter of the shared-parameter file.</summary>
    public partial class ExternalDefinition : Definition
    {
        internal ExternalDefinition(string name, ParameterType type, Guid guid)
        {
            Name = name;
            ParameterType = type;
            GUID = guid;
        }

        internal Guid GUID { get; }

        /// <summary>The DATATYPE and DATACATEGORY columns as the file has them.</summary>
        internal string DataType { get; set; }

        internal string DataCategory { get; set; } = "";

        internal bool Visible { get; set; } = true;

        internal bool UserModifiable { get; set; } = true;

        internal string Description { get; set; } = "";
    }

    /// <summary>The shared-parameter file (text: META, GROUP and PARAM lines, tab separated); every change is written back.</summary>
    public partial class DefinitionFile
    {
        internal DefinitionFile(string filename)
        {
            Filename = filename;
            Groups = new DefinitionGroups(this);
        }

        internal string Filename { get; }

        public DefinitionGroups Groups { get; }

        internal static DefinitionFile Read(string filename)
        {
            var file = new DefinitionFile(filename);
            var groups = new Dictionary<string, DefinitionGroup>();
            foreach (string line in File.ReadAllLines(filename))
            {
                string[] f = line.Split('\t');
                if (f[0] == "GROUP" && f.Length >= 3)
                    groups[f[1]] = file.Groups.Add(f[2]);
                else if (f[0] == "PARAM" && f.Length >= 6 && groups.TryGetValue(f[5], out DefinitionGroup g))
                {
                    var d = new ExternalDefinition(f[2], ParseType(f[3]), Guid.Parse(f[1]))
                    {
                        DataType = f[3],
                        DataCategory = f[4],
                        Visible = f.Length <= 6 || f[6] != "0",
                        Description = f.Length > 7 ? f[7] : "",
                        UserModifiable = f.Length <= 8 || f[8] != "0",
                    };
                    g.Definitions.Add(d);
                }
                else if (!(line.Length == 0 || line.StartsWith("#") || line.StartsWith("*") || f[0] == "META"))
                    throw new Autodesk.Revit.Exceptions.InvalidOperationException("Invalid line in shared parameter file: " + line);
            }
            return file;
        }

        private static ParameterType ParseType(string text)
        {
            foreach (ParameterType t in Enum.GetValues(typeof(ParameterType)))
            {
                if (string.Equals(t.ToString(), text, StringComparison.OrdinalIgnoreCase))
                    return t;
            }
            return ParameterType.Invalid;
        }

        internal void Write()
        {
            var sb = new StringBuilder();
            sb.Append("# This is a shared parameter file.\r\n# Do not edit manually.\r\n");
            sb.Append("*META\tVERSION\tMINVERSION\r\nMETA\t2\t1\r\n");
            sb.Append("*GROUP\tID\tNAME\r\n");
            List<DefinitionGroup> groups = Groups.ToList();
            for (int i = 0; i < groups.Count; i++)
                sb.Append("GROUP\t" + (i + 1) + "\t" + groups[i].Name + "\r\n");
            sb.Append("*PARAM\tGUID\tNAME\tDATATYPE\tDATACATEGORY\tGROUP\tVISIBLE\tDESCRIPTION\tUSERMODIFIABLE\r\n");
            for (int i = 0; i < groups.Count; i++)
            {
                foreach (ExternalDefinition d in groups[i].Definitions)
                {
                    sb.Append("PARAM\t" + d.GUID.ToString("D") + "\t" + d.Name + "\t" + (d.DataType ?? d.ParameterType.ToString().ToUpperInvariant()) + "\t" + d.DataCategory + "\t" + (i + 1)
                        + "\t" + (d.Visible ? 1 : 0) + "\t" + d.Description + "\t" + (d.UserModifiable ? 1 : 0) + "\r\n");
                }
            }
            File.WriteAllText(Filename, sb.ToString(), Encoding.Unicode);
        }
    }

    public partial class DefinitionGroups : IEnumerable<DefinitionGroup>
    {
        private readonly DefinitionFile file;
        private readonly List<DefinitionGroup> items = new List<DefinitionGroup>();

        internal DefinitionGroups(DefinitionFile file)
        {
            this.file = file;
        }

        /// <summary>The group of that name, or null.</summary>
        public DefinitionGroup this[string name] => items.FirstOrDefault(g => g.Name == name);

        /// <summary>Adds a group to the file (throws when the name is taken).</summary>
        public DefinitionGroup Create(string name)
        {
            if (string.IsNullOrEmpty(name) || this[name] != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The group name is empty or already in use: " + name);
            DefinitionGroup g = Add(name);
            file.Write();
            return g;
        }

        internal DefinitionGroup Add(string name)
        {
            var g = new DefinitionGroup(file, name);
            items.Add(g);
            return g;
        }

        public IEnumerator<DefinitionGroup> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }

    public partial class DefinitionGroup
    {
        internal DefinitionGroup(DefinitionFile file, string name)
        {
            Name = name;
            Definitions = new Definitions(file, this);
        }

        internal string Name { get; }

        public Definitions Definitions { get; }
    }

    public partial class Definitions : IEnumerable<Definition>
    {
        private readonly DefinitionFile file;
        private readonly DefinitionGroup group;
        private readonly List<Definition> items = new List<Definition>();

        internal Definitions(DefinitionFile file, DefinitionGroup group)
        {
            this.file = file;
            this.group = group;
        }

        /// <summary>The definition of that name, or null.</summary>
        public Definition this[string name] => items.FirstOrDefault(d => d.Name == name);

        /// <summary>Adds a parameter (with a new GUID) to the group and the file (throws when the name is taken in the group).</summary>
        public Definition Create(ExternalDefinitionCreationOptions options)
        {
            if (string.IsNullOrEmpty(options.Name) || this[options.Name] != null)
                throw new Autodesk.Revit.Exceptions.ArgumentException("The parameter name is empty or already in use: " + options.Name);
            var d = new ExternalDefinition(options.Name, options.Type, Guid.NewGuid()) { UserModifiable = options.UserModifiable };
            items.Add(d);
            file.Write();
            return d;
        }

        internal void Add(Definition d) => items.Add(d);

        public IEnumerator<Definition> GetEnumerator() => items.GetEnumerator();

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
