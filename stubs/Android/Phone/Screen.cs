// Part of the phone stand-in: what is on the screen, and the user's input, one command a line.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace PhoneStandIn
{
    public sealed partial class Phone
    {
        /// <summary>The screen as text: the page, its visible views, then an open alert, dialog or
        /// fingerprint prompt.</summary>
        public string Screen() => Looper.Invoke(() =>
        {
            var text = new StringBuilder();
            Page page = Page;
            if (page != null)
            {
                text.AppendLine("== " + page.GetType().Name + " ==");
                Dictionary<Element, string> names = Names(page);
                foreach (Element element in Visible(page))
                {
                    names.TryGetValue(element, out string name);
                    string state = element is VisualElement visual && !visual.IsEnabled ? " (disabled)" : "";
                    switch (element)
                    {
                        case Label label when !string.IsNullOrEmpty(label.Text):
                            text.AppendLine(label.Text);
                            break;
                        case Entry entry:
                            text.AppendLine("[entry " + name + ": " + (string.IsNullOrEmpty(entry.Text) ? "(" + entry.Placeholder + ")" : entry.Text) + "]" + state);
                            break;
                        case Button button:
                            text.AppendLine("[button " + name + ": " + button.Text + "]" + state);
                            break;
                        case ImageButton image:
                            text.AppendLine("[image button " + ((FileImageSource)image.Source).File + "]" + state);
                            break;
                        case Picker picker:
                            text.AppendLine("[picker " + name + ": " + string.Join(" | ", picker.Items.Select((item, i) => i == picker.SelectedIndex ? "*" + item + "*" : item)) + "]" + state);
                            break;
                    }
                }
            }
            foreach (AlertDialog dialog in Dialogs)
            {
                text.AppendLine("-- dialog --");
                foreach (var view in dialog.View.Descendants())
                    if (view is Android.Widget.Button button)
                        text.AppendLine("[button " + button.IdName + ": " + button.Text + "]");
                    else if (view is Android.Widget.TextView label)
                        text.AppendLine(label.Text);
            }
            if (Listening?.Prompt != null)
                text.AppendLine("-- fingerprint prompt: " + Listening.Prompt + " --");
            if (alerts.Count > 0)
            {
                AlertArguments alert = alerts[0];
                text.AppendLine("-- alert: " + alert.Title + " --");
                text.AppendLine(alert.Message);
                text.AppendLine((alert.Accept != null ? "[accept: " + alert.Accept + "] " : "") + "[cancel: " + alert.Cancel + "]");
            }
            foreach (string activity in Activities)
                text.AppendLine("-- activity: " + activity + " --");
            return text.ToString();
        });

        static IEnumerable<Element> Visible(Element element)
        {
            if (element is VisualElement visual && (!visual.IsVisible || visual.Opacity == 0))
                yield break;
            yield return element;
            foreach (Element child in ((IElementController)element).LogicalChildren)
                foreach (Element descendant in Visible(child))
                    yield return descendant;
        }

        /// <summary>The x:Name of each named view: the fields that XAML makes for them.</summary>
        static Dictionary<Element, string> Names(Page page)
        {
            var names = new Dictionary<Element, string>();
            foreach (FieldInfo field in page.GetType().GetFields(BindingFlags.Instance | BindingFlags.NonPublic))
                if (field.GetValue(page) is Element element && !names.ContainsKey(element))
                    names[element] = field.Name;
            return names;
        }

        /// <summary>Taps a button of an open dialog, or a view of the page, by name or text, or an
        /// image button by its image.</summary>
        public bool Tap(string name) => Looper.Invoke(() =>
        {
            if (alerts.Count > 0)
                return false;
            foreach (AlertDialog dialog in Dialogs.ToList())
                foreach (var view in dialog.View.Descendants())
                    if (view is Android.Widget.Button button && (button.IdName == name || button.Text == name))
                    {
                        button.PerformClick();
                        return true;
                    }
            if (Dialogs.Count > 0)
                return false;
            VisualElement target = Find(name);
            if (target == null || !target.IsEnabled)
                return false;
            ((IButtonController)target).SendClicked();
            return true;
        });

        public bool Type(string name, string text) => Looper.Invoke(() =>
        {
            if (!(Find(name) is Entry entry) || alerts.Count > 0)
                return false;
            entry.Text = text;
            return true;
        });

        public bool Pick(string name, int index) => Looper.Invoke(() =>
        {
            if (!(Find(name) is Picker picker) || !picker.IsEnabled || alerts.Count > 0 || index < 0 || index >= picker.Items.Count)
                return false;
            picker.SelectedIndex = index;
            return true;
        });

        VisualElement Find(string name)
        {
            Page page = Page;
            Dictionary<Element, string> names = Names(page);
            return Visible(page).OfType<VisualElement>().FirstOrDefault(e =>
                (names.TryGetValue(e, out string field) && field == name)
                || (e is Button button && button.Text == name)
                || (e is ImageButton image && image.Source is FileImageSource file && (file.File == name || Path.GetFileNameWithoutExtension(file.File) == name)));
        }

        /// <summary>Prints the screen when it has changed, or always.</summary>
        public void Print(bool always)
        {
            if (Closed || Out == null)
                return;
            string screen;
            try { screen = Screen(); }
            catch (Exception) { return; }
            lock (Out)
            {
                if (always || screen != shown)
                {
                    shown = screen;
                    Out.WriteLine(screen);
                    Out.Flush();
                }
            }
        }

        /// <summary>Takes the user's commands, one a line, until "quit" or the end of the input.</summary>
        public void Run(TextReader input)
        {
            Print(false);
            string line;
            while (!Closed && (line = input.ReadLine()) != null)
            {
                if (!Execute(line.Trim()))
                    Out?.WriteLine("? " + line);
                Print(line.Trim() == "screen");
            }
            Quit();
        }

        public bool Execute(string line)
        {
            string[] words = line.Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            string argument = words.Length > 1 ? words[1] : null;
            switch (words.FirstOrDefault())
            {
                case "tap": return argument != null && Tap(line.Substring(4).Trim());
                case "type": return argument != null && Type(argument, words.Length > 2 ? words[2] : "");
                case "pick": return words.Length > 2 && int.TryParse(words[2], out int index) && Pick(argument, index);
                case "alert": return (argument == "accept" || argument == "cancel") && AnswerAlert(argument == "accept");
                case "finger": return Finger(argument);
                case "enroll": Enroll(); return true;
                case "screen": return true;
                case "quit": Quit(); return true;
                case "push":
                    Dictionary<string, string> data = Pairs(line.Substring(4));
                    data.TryGetValue("title", out string title);
                    data.Remove("title");
                    Push(title, data).Wait();
                    return true;
                case "open": Launch(App.Assembly, Pairs(line.Substring(4))); return true;
                default: return false;
            }
        }

        /// <summary>KEY=VALUE pairs; a value with spaces is put in double quotes.</summary>
        static Dictionary<string, string> Pairs(string text)
        {
            var pairs = new Dictionary<string, string>();
            foreach (System.Text.RegularExpressions.Match match in System.Text.RegularExpressions.Regex.Matches(text, "(\\w+)=(\"[^\"]*\"|\\S*)"))
                pairs[match.Groups[1].Value] = match.Groups[2].Value.Trim('"');
            return pairs;
        }
    }
}
