// Stand-in for the phone SDK's XAML build step (compiled by MSBuild from Xaml.targets): for every XAML
// file with x:Class it writes Name.g.cs with the partial class on the root element's type, one
// internal field per x:Name and InitializeComponent, which loads the embedded XAML
// "/<Assembly>;component/<path>" and sets the fields from FindName. It also gives every XAML resource
// that logical name. <path> is the XamlPath metadata, or else the file's path after its last "src/"
// folder. A XAML file whose code-behind (Name.xaml.cs) exists but is not compiled gets no code.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;

public class PhoneXamlCodeGenerator : Task
{
    private const string Presentation = "http://schemas.microsoft.com/winfx/2006/xaml/presentation";
    private const string Xaml = "http://schemas.microsoft.com/winfx/2006/xaml";

    // Same namespaces, same order as the stand-in's runtime reader.
    private static readonly string[] PresentationClrNamespaces =
    {
        "System.Windows", "System.Windows.Controls", "System.Windows.Controls.Primitives", "System.Windows.Documents",
        "System.Windows.Shapes", "System.Windows.Media", "System.Windows.Media.Animation", "System.Windows.Media.Imaging",
        "System.Windows.Data", "System.Windows.Input", "System.Windows.Navigation", "System.Windows.Markup",
    };

    [Required]
    public ITaskItem[] XamlFiles { get; set; }

    public ITaskItem[] CompileFiles { get; set; }

    [Required]
    public string AssemblyName { get; set; }

    [Required]
    public string ProjectDirectory { get; set; }

    [Required]
    public string OutputDirectory { get; set; }

    [Required]
    public string StandInDirectory { get; set; }

    [Output]
    public ITaskItem[] GeneratedFiles { get; set; }

    [Output]
    public ITaskItem[] XamlResources { get; set; }

    public override bool Execute()
    {
        Dictionary<string, string> presentationTypes = ReadPresentationTypes();
        var compiled = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (ITaskItem item in CompileFiles ?? new ITaskItem[0])
        {
            compiled.Add(Path.GetFullPath(item.GetMetadata("FullPath")));
        }

        var generated = new List<ITaskItem>();
        var resources = new List<ITaskItem>();
        Directory.CreateDirectory(OutputDirectory);
        foreach (ITaskItem item in XamlFiles)
        {
            string fullPath = Path.GetFullPath(item.GetMetadata("FullPath"));
            string xamlPath = XamlPathOf(item, fullPath);
            string component = "/" + AssemblyName + ";component/" + xamlPath;

            var resource = new TaskItem(item);
            resource.SetMetadata("LogicalName", component.Substring(1));
            resources.Add(resource);

            string codeBehind = fullPath + ".cs";
            if (File.Exists(codeBehind) && !compiled.Contains(codeBehind))
            {
                continue;
            }

            XElement root;
            try
            {
                root = XDocument.Load(fullPath).Root;
            }
            catch (Exception e)
            {
                Log.LogError(null, null, null, fullPath, 0, 0, 0, 0, "XAML cannot be read: " + e.Message);
                continue;
            }

            XAttribute classAttribute = root.Attribute(XName.Get("Class", Xaml));
            if (classAttribute == null)
            {
                continue;
            }

            string code = Generate(root, classAttribute.Value, component, xamlPath, presentationTypes);
            string output = Path.Combine(OutputDirectory, xamlPath.Replace('/', '_').Replace(".xaml", ".g.cs"));
            if (!File.Exists(output) || File.ReadAllText(output) != code)
            {
                File.WriteAllText(output, code);
            }

            generated.Add(new TaskItem(output));
        }

        GeneratedFiles = generated.ToArray();
        XamlResources = resources.ToArray();
        return !Log.HasLoggedErrors;
    }

    private string XamlPathOf(ITaskItem item, string fullPath)
    {
        string given = item.GetMetadata("XamlPath");
        if (!string.IsNullOrEmpty(given))
        {
            return given.Replace('\\', '/').TrimStart('/');
        }

        string path = fullPath.Replace('\\', '/');
        int src = path.LastIndexOf("/src/", StringComparison.Ordinal);
        if (src >= 0)
        {
            return path.Substring(src + "/src/".Length);
        }

        string project = Path.GetFullPath(ProjectDirectory).Replace('\\', '/').TrimEnd('/') + "/";
        return path.StartsWith(project, StringComparison.OrdinalIgnoreCase) ? path.Substring(project.Length) : Path.GetFileName(path);
    }

    private string Generate(XElement root, string className, string component, string xamlPath, Dictionary<string, string> presentationTypes)
    {
        string ns = null;
        string name = className;
        int dot = className.LastIndexOf('.');
        if (dot >= 0)
        {
            ns = className.Substring(0, dot);
            name = className.Substring(dot + 1);
        }

        string baseType = TypeName(root.Name, presentationTypes) ?? "global::System.Windows.FrameworkElement";
        var fields = new List<KeyValuePair<string, string>>();
        if (baseType != "global::System.Windows.Application")
        {
            CollectNames(root, presentationTypes, fields, new HashSet<string>());
        }

        var code = new StringBuilder();
        code.AppendLine("// <auto-generated>");
        code.AppendLine("// Written by the phone stand-in's XAML build step from " + xamlPath + ".");
        code.AppendLine("// </auto-generated>");
        string indent = string.Empty;
        if (ns != null)
        {
            code.AppendLine("namespace " + ns);
            code.AppendLine("{");
            indent = "    ";
        }

        code.AppendLine(indent + "partial class " + name + " : " + baseType);
        code.AppendLine(indent + "{");
        foreach (KeyValuePair<string, string> field in fields)
        {
            code.AppendLine(indent + "    internal " + field.Value + " " + field.Key + ";");
        }

        code.AppendLine();
        code.AppendLine(indent + "    private bool _contentLoaded;");
        code.AppendLine();
        code.AppendLine(indent + "    public void InitializeComponent()");
        code.AppendLine(indent + "    {");
        code.AppendLine(indent + "        if (_contentLoaded)");
        code.AppendLine(indent + "        {");
        code.AppendLine(indent + "            return;");
        code.AppendLine(indent + "        }");
        code.AppendLine();
        code.AppendLine(indent + "        _contentLoaded = true;");
        code.AppendLine(indent + "        global::System.Windows.Application.LoadComponent(this, new global::System.Uri(\"" + component + "\", global::System.UriKind.Relative));");
        foreach (KeyValuePair<string, string> field in fields)
        {
            code.AppendLine(indent + "        this." + field.Key + " = this.FindName(\"" + field.Key + "\") as " + field.Value + ";");
        }

        code.AppendLine(indent + "    }");
        code.AppendLine(indent + "}");
        if (ns != null)
        {
            code.AppendLine("}");
        }

        return code.ToString();
    }

    private static void CollectNames(XElement element, Dictionary<string, string> presentationTypes, List<KeyValuePair<string, string>> fields, HashSet<string> seen)
    {
        string name = (string)element.Attribute(XName.Get("Name", Xaml));
        if (name == null && !element.Name.LocalName.Contains(".") && element.Name.NamespaceName == Presentation)
        {
            name = (string)element.Attribute("Name");
        }

        if (name != null && seen.Add(name))
        {
            fields.Add(new KeyValuePair<string, string>(name, TypeName(element.Name, presentationTypes) ?? "global::System.Windows.FrameworkElement"));
        }

        foreach (XElement child in element.Elements())
        {
            string local = child.Name.LocalName;
            if (local == "DataTemplate" || local == "ControlTemplate" || local == "ItemsPanelTemplate")
            {
                continue;
            }

            CollectNames(child, presentationTypes, fields, seen);
        }
    }

    private static string TypeName(XName name, Dictionary<string, string> presentationTypes)
    {
        string ns = name.NamespaceName;
        if (ns.StartsWith("clr-namespace:", StringComparison.Ordinal))
        {
            string clr = ns.Substring("clr-namespace:".Length);
            int semicolon = clr.IndexOf(';');
            if (semicolon >= 0)
            {
                clr = clr.Substring(0, semicolon);
            }

            return "global::" + clr + "." + name.LocalName;
        }

        if (ns == Xaml)
        {
            return null;
        }

        string full;
        return presentationTypes.TryGetValue(name.LocalName, out full) ? "global::" + full : null;
    }

    /// <summary>The public types the stand-in declares in the presentation namespaces, read from its sources.</summary>
    private Dictionary<string, string> ReadPresentationTypes()
    {
        var found = new Dictionary<string, List<string>>();
        var namespaceLine = new Regex(@"^\s*namespace\s+([\w.]+)");
        var typeLine = new Regex(@"^\s*public\s+(?:(?:abstract|sealed|static|partial)\s+)*(?:class|struct|enum|interface)\s+(\w+)");
        string directory = Path.GetFullPath(StandInDirectory);
        foreach (string file in Directory.EnumerateFiles(directory, "*.cs", SearchOption.AllDirectories))
        {
            string relative = file.Substring(directory.Length).Replace('\\', '/').TrimStart('/');
            if (relative.StartsWith("obj/") || relative.StartsWith("bin/") || relative.StartsWith("Build/"))
            {
                continue;
            }

            string current = null;
            foreach (string line in File.ReadLines(file))
            {
                Match match = namespaceLine.Match(line);
                if (match.Success)
                {
                    current = match.Groups[1].Value;
                    continue;
                }

                match = typeLine.Match(line);
                if (match.Success && current != null && Array.IndexOf(PresentationClrNamespaces, current) >= 0)
                {
                    List<string> namespaces;
                    if (!found.TryGetValue(match.Groups[1].Value, out namespaces))
                    {
                        namespaces = new List<string>();
                        found[match.Groups[1].Value] = namespaces;
                    }

                    namespaces.Add(current);
                }
            }
        }

        var types = new Dictionary<string, string>();
        foreach (KeyValuePair<string, List<string>> pair in found)
        {
            string first = PresentationClrNamespaces.First(n => pair.Value.Contains(n));
            types[pair.Key] = first + "." + pair.Key;
        }

        return types;
    }
}
