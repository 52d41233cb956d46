// Part of the phone stand-in: the installed app, as the phone reads it: the launcher activity and
// the push service from their attributes, permissions from AndroidManifest.xml, layouts from
// Resources/layout beside the app's assembly, ids from its Resource class.
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.Views;
using Android.Widget;

namespace PhoneStandIn
{
    sealed class AppPackage
    {
        static readonly XNamespace AndroidXml = "http://schemas.android.com/apk/res/android";
        readonly string folder;
        readonly Type resource;

        public AppPackage(Assembly assembly)
        {
            Assembly = assembly;
            folder = Path.GetDirectoryName(new Uri(assembly.CodeBase).LocalPath);
            Type[] types = assembly.GetTypes();
            LauncherActivity = types.Single(t => t.GetCustomAttribute<Android.App.ActivityAttribute>()?.MainLauncher == true);
            MessagingService = types.SingleOrDefault(t => t.GetCustomAttributes<Android.App.IntentFilterAttribute>().Any(f => f.Actions.Contains("com.google.firebase.MESSAGING_EVENT")));
            resource = types.Single(t => t.Name == "Resource" && t.GetNestedType("Layout") != null);
            Permissions = XDocument.Load(Path.Combine(folder, "AndroidManifest.xml")).Descendants("uses-permission")
                .Select(p => (string)p.Attribute(AndroidXml + "name")).ToArray();
        }

        public Assembly Assembly { get; }
        public Type LauncherActivity { get; }
        public Type MessagingService { get; }
        public string[] Permissions { get; }

        public View Inflate(int layout)
        {
            string name = resource.GetNestedType("Layout").GetFields().FirstOrDefault(f => (int)f.GetValue(null) == layout)?.Name
                ?? throw new InvalidOperationException("Resource ID #0x" + layout.ToString("x") + " not found");
            string file = Directory.GetFiles(Path.Combine(folder, "Resources", "layout")).Single(f => string.Equals(Path.GetFileName(f), name + ".xml", StringComparison.OrdinalIgnoreCase));
            return Build(XElement.Load(file));
        }

        View Build(XElement element)
        {
            View view;
            switch (element.Name.LocalName)
            {
                case "Button": view = new Button(); break;
                case "TextView": view = new TextView(); break;
                // Every other tag becomes a plain ViewGroup here, whereas Android inflates the
                // class that the tag names.
                default: view = new ViewGroup(); break;
            }
            string id = (string)element.Attribute(AndroidXml + "id");
            if (id != null)
            {
                view.IdName = id.Substring(id.IndexOf('/') + 1);
                view.Id = (int)resource.GetNestedType("Id").GetField(view.IdName).GetValue(null);
            }
            if (view is TextView text)
                text.Text = (string)element.Attribute(AndroidXml + "text");
            foreach (XElement child in element.Elements())
                ((ViewGroup)view).Children.Add(Build(child));
            return view;
        }
    }
}
