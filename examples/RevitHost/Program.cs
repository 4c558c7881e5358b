// Host example: does Revit's part for the add-in, on a small model in the Revit stand-in (not Revit).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Selection;

namespace RevitHost
{
    /// <summary>
    /// RevitHost &lt;command&gt; [face ...]: reads the manifest beside the exe, loads the assembly it names,
    /// runs the command (manifest Text or class name) as Revit does, then the external events it raised,
    /// and prints the result, the dialogs and the parameters it changed. The faces (indices into the first
    /// wall's faces; 0 and 1 when none are given) are what the user picks.
    /// </summary>
    internal static class Program
    {
        /// <summary>
        /// Names and Values are parallel: BuildProject gives each Specialty Equipment instance
        /// Values[i] for the parameter Names[i], so both arrays must keep twelve entries in the
        /// same order.
        /// </summary>
        private static readonly string[] Names = { "单项工程", "单位工程", "子单位工程", "阶段", "专业", "子专业", "二级子专业", "构件类别", "构件子类别", "构件编码", "流水号", "设计文件名称" };
        private static readonly string[] Values = { "1号楼", "土建工程", "地上部分", "施工图", "建筑", "电梯", "客梯", "专用设备", "电梯", "DT", "00", "电梯平面布置图" };
        /// <summary>
        /// Commands whose class name (not the manifest Text) is listed here get the family document
        /// as the active document; every other command gets the project.
        /// </summary>
        private static readonly string[] FamilyCommands = { "AddFamilyParmeter", "ReadFamilyParameter", "PassParameters" };
        /// <summary>
        /// Assembly simple names that mark a type as WPF, used both by IsWpf and when a load
        /// failure's message is checked in Main.
        /// </summary>
        private static readonly string[] WpfAssemblies = { "PresentationFramework", "PresentationCore", "WindowsBase", "System.Xaml" };

        private static int Main(string[] args)
        {
            // UTF-8 without a byte-order mark, so the Chinese parameter names and values reach the
            // console unchanged.
            Console.OutputEncoding = new UTF8Encoding(false);
            string folder = AppDomain.CurrentDomain.BaseDirectory;
            // Every .addin file beside the exe is read and all their AddIn elements are pooled in
            // file order, so one folder can describe several assemblies.
            List<XElement> addIns = Directory.GetFiles(folder, "*.addin").SelectMany(f => XDocument.Load(f).Root.Elements("AddIn")).ToList();
            string name = args.Length > 0 ? args[0] : "";
            // A command matches the manifest Text, the full class name or its last dotted part,
            // ignoring case, and the first match wins: "splitfloor" finds FullClassName
            // "X.SplitFloor". With no argument the name is empty and matches only an AddIn whose
            // Text is empty.
            XElement addIn = addIns.FirstOrDefault(a => new[] { a.Element("Text")?.Value, a.Element("FullClassName").Value, a.Element("FullClassName").Value.Split('.').Last() }
                .Any(n => string.Equals(n, name, StringComparison.OrdinalIgnoreCase)));
            if (addIn == null)
            {
                Console.WriteLine((name.Length == 0 ? "No command given" : "Unknown command: " + name) + ". Usage: RevitHost <command> [face ...]. Commands:");
                addIns.ForEach(a => Console.WriteLine("  " + a.Element("Text")?.Value + "  (" + a.Element("FullClassName").Value + ")"));
                // Exit code 1 marks bad input (an unknown command here, a bad face index below), 2
                // a WPF command, and 0 a command that ran, whatever its Result.
                return 1;
            }

            // The Assembly element is a file name relative to the exe's folder.
            Assembly assembly = Assembly.LoadFrom(Path.Combine(folder, addIn.Element("Assembly").Value));
            // Throws if the assembly has no class with that full name.
            Type type = assembly.GetType(addIn.Element("FullClassName").Value, true);
            // Checked before any model is built, so a command that keeps a WPF object in a field
            // is reported and skipped, not run.
            string wpf = WpfField(type);
            if (wpf != null)
                return NeedsWpf(type, wpf);

            // BuildProject empties and refills this file, so it is rebuilt on every run.
            var application = new Application { SharedParametersFilename = Path.Combine(Path.GetTempPath(), "RevitHost-SharedParameters.txt") };
            Document project = BuildProject(application);
            Document family = new Document(@"C:\族库\摄像机.rfa", true, application);
            // Chosen by class name, as with FamilyCommands.
            Document active = FamilyCommands.Contains(type.Name) ? family : project;
            var uiApp = new UIApplication(application, active);
            // The picks are faces of the project's first wall, even when the family document is
            // active.
            Wall wall = new FilteredElementCollector(project).OfClass(typeof(Wall)).Cast<Wall>().First();
            List<Face> faces = wall.get_Geometry(new Options()).OfType<Solid>().First().Faces.Cast<Face>().ToList();
            string[] picks = args.Length > 1 ? args.Skip(1).ToArray() : new[] { "0", "1" };
            // Each pick must be an integer index into faces: with six faces, "6", "-1" or "a"
            // stops the run before the command is created.
            if (picks.Any(p => !int.TryParse(p, out int i) || i < 0 || i >= faces.Count))
            {
                Console.WriteLine("Faces to pick are numbers 0-" + (faces.Count - 1) + " (the first wall's faces: exterior, interior, two ends, top, bottom).");
                return 1;
            }
            // All picked references go in as one list, in command-line order.
            Selection.Picks.Enqueue(picks.Select(p => faces[int.Parse(p)].Reference).ToList());
            // SplitFloor reads this Word file from the desktop, so a small one is written when it
            // is missing.
            if (type.Name == "SplitFloor")
                WriteWordFile(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Desktop), "00 《方案设计规范应用管理办法（景观篇）》-加域版.docx"));

            // Taken just before the command runs and only of the active document, so changes the
            // command makes to the other document are not reported.
            Dictionary<string, string> before = Snapshot(active);
            Result result;
            string message = "";
            try
            {
                // The command class needs a public parameterless constructor; an exception thrown
                // by that constructor arrives wrapped in TargetInvocationException and is
                // unwrapped below.
                var command = (IExternalCommand)Activator.CreateInstance(type);
                result = command.Execute(new ExternalCommandData(uiApp), ref message, new ElementSet());
                // External events raised during Execute run only after it returns, and before the
                // snapshot is compared.
                int events = ExternalEvent.RunPending(uiApp);
                if (events > 0)
                    Console.WriteLine("External events run: " + events);
            }
            catch (Autodesk.Revit.Exceptions.OperationCanceledException ex)
            {
                // Revit takes a cancelled pick as a cancelled command.
                Console.WriteLine(ex.Message);
                result = Result.Cancelled;
            }
            catch (Exception ex)
            {
                // Unwraps the constructor's exception so that its real type and message are shown.
                Exception inner = ex is TargetInvocationException && ex.InnerException != null ? ex.InnerException : ex;
                // A WPF assembly that fails to load at run time, for example a message naming
                // PresentationFramework, is handled like a WPF field: the command is reported as
                // needing WPF, and no result or changes are printed.
                if ((inner is TypeLoadException || inner is FileNotFoundException) && WpfAssemblies.Any(inner.Message.Contains))
                    return NeedsWpf(type, inner.Message);
                // Revit reports a command that throws as failed.
                Console.WriteLine("The command threw " + inner.GetType().FullName + ": " + inner.Message);
                result = Result.Failed;
            }
            // The message is shown only when the command set it.
            Console.WriteLine("Result: " + result + (string.IsNullOrEmpty(message) ? "" : " (" + message + ")"));
            PrintChanges(before, Snapshot(active));
            return 0;
        }

        private static int NeedsWpf(Type type, string why)
        {
            Console.WriteLine(type.Name + " opens a WPF window (" + why + "); WPF does not run here, so it is not run.");
            return 2;
        }

        /// <summary>The first field of the class (or its bases) whose type is a WPF type, or null; a type that cannot be loaded counts as WPF.</summary>
        private static string WpfField(Type type)
        {
            // DeclaredOnly together with the walk up BaseType visits each class's own fields once,
            // including private fields of base classes, which GetFields without DeclaredOnly
            // leaves out.
            const BindingFlags all = BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
            try
            {
                for (Type t = type; t != null; t = t.BaseType)
                {
                    foreach (FieldInfo field in t.GetFields(all))
                    {
                        // Loading a field's type can throw when its assembly is missing; the catch
                        // below turns that into a WPF reason.
                        if (IsWpf(field.FieldType))
                            return "field " + field.Name + ": " + field.FieldType.FullName;
                    }
                }
                return null;
            }
            catch (Exception ex) when (ex is TypeLoadException || ex is FileNotFoundException)
            {
                return "a field's type cannot be loaded: " + ex.Message;
            }
        }

        private static bool IsWpf(Type type)
        {
            for (Type t = type; t != null; t = t.BaseType)
            {
                // A type counts as WPF if it or any base comes from a WPF assembly, or if any
                // generic argument or element type does, checked recursively, so List<Window> and
                // Window[] both count.
                if (WpfAssemblies.Contains(t.Assembly.GetName().Name) || t.GetGenericArguments().Any(IsWpf) || (t.HasElementType && IsWpf(t.GetElementType())))
                    return true;
            }
            return false;
        }

        /// <summary>Three levels, two walls, windows and a door, and two Specialty Equipment instances carrying the twelve shared text parameters (under Identity Data) with values.</summary>
        private static Document BuildProject(Application application)
        {
            var doc = new Document(@"C:\项目\示例项目.rvt", false, application);
            // Levels at elevations 0, 12 and 24; AddElement returns the element it adds, so their
            // ids can be used straight away.
            var levels = new[] { new Level("F1", 0), new Level("F2", 12), new Level("F3", 24) }.Select(doc.AddElement).ToList();
            // Two walls meeting at (20,0,0), 20 and 15 units long, both on F1.
            foreach (Line line in new[] { Line.CreateBound(XYZ.Zero, new XYZ(20, 0, 0)), Line.CreateBound(new XYZ(20, 0, 0), new XYZ(20, 15, 0)) })
                doc.AddElement(new Wall(line, 0.5, 10)).LevelId = levels[0].Id;
            // Each window point lies on a wall line, (5,0,3) on the first wall and (20,8,3) on the
            // second, and the door sits at (12,0,0) on the first.
            AddInstance(doc, BuiltInCategory.OST_Windows, "C1515", new XYZ(5, 0, 3), levels[0]);
            AddInstance(doc, BuiltInCategory.OST_Windows, "C1515", new XYZ(20, 8, 3), levels[0]);
            AddInstance(doc, BuiltInCategory.OST_Doors, "M1021", new XYZ(12, 0, 0), levels[0]);
            // DT1 stands on F1 at height 0 and DT2 on F2 at its elevation of 12.
            var equipment = new[] { AddInstance(doc, BuiltInCategory.OST_SpecialityEquipment, "DT1", new XYZ(3, 5, 0), levels[0]),
                AddInstance(doc, BuiltInCategory.OST_SpecialityEquipment, "DT2", new XYZ(3, 5, 12), levels[1]) };

            // The twelve parameters as a project that had them: in the shared-parameter file, bound to Specialty Equipment, with values.
            File.WriteAllText(application.SharedParametersFilename, "");
            // The file was just emptied, so the group and its definitions are created fresh on
            // each run.
            DefinitionGroup group = application.OpenSharedParameterFile().Groups.Create("Revit");
            CategorySet categories = application.Create.NewCategorySet();
            categories.Insert(doc.Settings.Categories.get_Item(BuiltInCategory.OST_SpecialityEquipment));
            using (var transaction = new Transaction(doc, "项目参数"))
            {
                transaction.Start();
                // Each name becomes a text definition bound as an instance parameter of Specialty
                // Equipment under Identity Data; binding comes before the values are set below,
                // which look the parameters up by name on each instance.
                foreach (string name in Names)
                    doc.ParameterBindings.Insert(group.Definitions.Create(new ExternalDefinitionCreationOptions(name, ParameterType.Text)), application.Create.NewInstanceBinding(categories), BuiltInParameterGroup.PG_IDENTITY_DATA);
                for (int n = 0; n < equipment.Length; n++)
                {
                    // Only 流水号 varies between the two instances: its value "00" becomes "001" on
                    // DT1 and "002" on DT2, while every other parameter gets the same value on
                    // both.
                    for (int i = 0; i < Names.Length; i++)
                        equipment[n].LookupParameter(Names[i]).Set(Values[i] + (Names[i] == "流水号" ? (n + 1).ToString() : ""));
                }
                transaction.Commit();
            }
            return doc;
        }

        private static FamilyInstance AddInstance(Document doc, BuiltInCategory category, string typeName, XYZ point, Level level)
        {
            // Reuses the first family of the category, or makes one named after the category
            // without its "OST_" prefix, e.g. "Windows".
            Family family = doc.All().OfType<Family>().FirstOrDefault(f => f.Category.Id == new ElementId(category)) ?? doc.AddElement(new Family(category, category.ToString().Substring(4)));
            // Types are looked up by name alone, so the second "C1515" window reuses the first
            // one's symbol.
            FamilySymbol symbol = doc.All().OfType<FamilySymbol>().FirstOrDefault(s => s.Name == typeName) ?? doc.AddElement(new FamilySymbol(family, typeName));
            FamilyInstance instance = doc.AddElement(new FamilyInstance(symbol) { Location = new LocationPoint(point) });
            instance.LevelId = level.Id;
            return instance;
        }

        /// <summary>
        /// An unfiltered collector, so every element of the document.
        /// </summary>
        private static IEnumerable<Element> All(this Document doc) => new FilteredElementCollector(doc);

        /// <summary>SplitFloor's Word file (on the current user's desktop): a minimal .docx of two paragraphs, unless it is there.</summary>
        private static void WriteWordFile(string path)
        {
            // An existing file is never overwritten.
            if (File.Exists(path))
                return;
            // The desktop folder is created if it does not exist.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The least a .docx needs: the content types, the package relationship to the main
            // document, and a body of two paragraphs.
            var parts = new Dictionary<string, string>
            {
                ["[Content_Types].xml"] = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\">"
                    + "<Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/>"
                    + "<Override PartName=\"/word/document.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml\"/></Types>",
                ["_rels/.rels"] = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><Relationships xmlns=\"http://schemas.openxmlformats.org/package/2006/relationships\">"
                    + "<Relationship Id=\"rId1\" Type=\"http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument\" Target=\"word/document.xml\"/></Relationships>",
                ["word/document.xml"] = "<?xml version=\"1.0\" encoding=\"UTF-8\"?><w:document xmlns:w=\"http://schemas.openxmlformats.org/wordprocessingml/2006/main\"><w:body>"
                    + "<w:p><w:r><w:t>方案设计规范应用管理办法（景观篇）</w:t></w:r></w:p><w:p><w:r><w:t>第一章 总则</w:t></w:r></w:p></w:body></w:document>",
            };
            // Create mode writes a new archive; the file is known not to exist at this point.
            using (ZipArchive zip = ZipFile.Open(path, ZipArchiveMode.Create))
            {
                foreach (var part in parts)
                {
                    // Written without a byte-order mark, matching the UTF-8 declared in each part.
                    using (var writer = new StreamWriter(zip.CreateEntry(part.Key).Open(), new UTF8Encoding(false)))
                        writer.Write(part.Value);
                }
            }
        }

        /// <summary>Every element's parameters ("[id] name" -> value and group); for a family document also its parameters and the current type's values.</summary>
        private static Dictionary<string, string> Snapshot(Document doc)
        {
            // Keys are "[id] name", so two parameters with one name on an element keep only the
            // last; values read like "\"1号楼\" [PG_IDENTITY_DATA]".
            var values = new Dictionary<string, string>();
            foreach (Element e in doc.All())
            {
                foreach (Parameter p in e.Parameters)
                    values["[" + e.Id + "] " + p.Definition.Name] = Show(p.AsValueString(), p.Definition.ParameterGroup);
            }
            if (doc.IsFamilyDocument)
            {
                FamilyManager manager = doc.FamilyManager;
                FamilyType type = manager.CurrentType;
                if (type != null)
                    values["family current type"] = type.Name;
                IList<FamilyParameter> parameters = manager.GetParameters();
                for (int i = 0; i < parameters.Count; i++)
                {
                    // The parameter's 1-based position is part of the value, so reordering family
                    // parameters shows up as changes; a value reads like "#2 instance [PG_DATA], T
                    // = \"5\"".
                    values["family parameter " + parameters[i].Definition.Name] = "#" + (i + 1) + (parameters[i].IsInstance ? " instance [" : " type [") + parameters[i].Definition.ParameterGroup + "]"
                        + (type == null ? "" : ", " + type.Name + " = " + Show(type.AsValueString(parameters[i]), BuiltInParameterGroup.INVALID));
                }
            }
            return values;
        }

        private static string Show(string value, BuiltInParameterGroup group)
        {
            // The value is quoted so an empty or null value shows as ""; INVALID leaves out the
            // group, as it does for family type values.
            return "\"" + value + "\"" + (group == BuiltInParameterGroup.INVALID ? "" : " [" + group + "]");
        }

        private static void PrintChanges(Dictionary<string, string> before, Dictionary<string, string> after)
        {
            var lines = new List<string>();
            foreach (var kv in after)
            {
                // "+" marks a key that is new and "~" a changed value; keys found only in before
                // are added last with "-".
                if (!before.TryGetValue(kv.Key, out string old))
                    lines.Add("+ " + kv.Key + " = " + kv.Value);
                else if (old != kv.Value)
                    lines.Add("~ " + kv.Key + ": " + old + " -> " + kv.Value);
            }
            lines.AddRange(before.Where(kv => !after.ContainsKey(kv.Key)).Select(kv => "- " + kv.Key + " = " + kv.Value));
            // The header always prints, so a run with no changes is visible as "none".
            Console.WriteLine(lines.Count == 0 ? "Parameters changed: none" : "Parameters changed:");
            lines.ForEach(Console.WriteLine);
        }
    }
}
