namespace ObnoRex.Common.Bim.RevitTools
{
    using System.IO;
    using System.Linq;
    using System.Text;
    using Autodesk.Revit.ApplicationServices;
    using Autodesk.Revit.DB;

    /// <summary>The software a shared parameter is made for; its name is the parameter's group in the shared-parameter file.</summary>
    public enum SoftWareType
    {
        Revit,
    }

    public static class JtParameter
    {
        /// <summary>The element's parameter of that name, or null.</summary>
        public static Parameter GetParameter(this Element element, string name) => element.LookupParameter(name);

        /// <summary>
        /// Finds the named parameter in the shared-parameter file (made in the software's group when it
        /// is not there) and binds it to the categories, as instance or type parameter, in a
        /// transaction of its own. Categories it was bound to before stay bound.
        /// </summary>
        public static bool CreateSharInfo(Application app, Document doc, string parameterName, BuiltInCategory[] categories, ParameterType parameterType,
            BuiltInParameterGroup parameterGroup, SoftWareType softWareType, out StringBuilder info, bool isInstance)
        {
            info = new StringBuilder();
            DefinitionFile file = OpenSharedParameterFile(app, softWareType);
            Definition definition = file.Groups.SelectMany(g => g.Definitions).FirstOrDefault(d => d.Name == parameterName);
            if (definition == null)
            {
                DefinitionGroup group = file.Groups[softWareType.ToString()] ?? file.Groups.Create(softWareType.ToString());
                definition = group.Definitions.Create(new ExternalDefinitionCreationOptions(parameterName, parameterType));
                info.AppendLine("创建共享参数：" + parameterName);
            }

            CategorySet categorySet = app.Create.NewCategorySet();
            foreach (BuiltInCategory builtInCategory in categories)
            {
                Category category = doc.Settings.Categories.get_Item(builtInCategory);
                if (category != null && category.AllowsBoundParameters)
                    categorySet.Insert(category);
                else
                    info.AppendLine("类别不能绑定参数：" + builtInCategory);
            }
            bool isBound = doc.ParameterBindings.Contains(definition);
            if (isBound && doc.ParameterBindings[definition] is ElementBinding oldBinding)
            {
                foreach (Category category in oldBinding.Categories)
                    categorySet.Insert(category);
            }
            Binding binding = isInstance ? (Binding)app.Create.NewInstanceBinding(categorySet) : app.Create.NewTypeBinding(categorySet);

            bool done;
            using (Transaction transaction = new Transaction(doc, "添加共享参数：" + parameterName))
            {
                transaction.Start();
                done = isBound
                    ? doc.ParameterBindings.ReInsert(definition, binding, parameterGroup)
                    : doc.ParameterBindings.Insert(definition, binding, parameterGroup);
                transaction.Commit();
            }
            info.AppendLine((done ? "绑定参数：" : "绑定失败：") + parameterName);
            return done;
        }

        /// <summary>The application's shared-parameter file; made (empty) when none is set or it does not exist.</summary>
        private static DefinitionFile OpenSharedParameterFile(Application app, SoftWareType softWareType)
        {
            string path = app.SharedParametersFilename;
            if (string.IsNullOrEmpty(path))
            {
                path = Path.Combine(Path.GetTempPath(), softWareType + "SharedParameters.txt");
                app.SharedParametersFilename = path;
            }
            if (!File.Exists(path))
                File.WriteAllText(path, "");
            return app.OpenSharedParameterFile();
        }
    }

    public static class JtString
    {
        /// <summary>Appends the text as a line.</summary>
        public static StringBuilder AddLine(this StringBuilder builder, string text) => builder.AppendLine(text);
    }
}
