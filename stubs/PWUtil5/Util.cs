// Small working replacement of the frame application's utility library (PWUtil5): string,
// registry, id, collection, trace, diagnosis and message helpers.
namespace PWUtil5
{
    using Microsoft.Win32;
    using PWID.Enumerations;
    using PWID.Interfaces;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;

    public static class clsStringUtil
    {
        // Takes the text before the next separator off the front of data; found gets the
        // separator, or "" when data had none left.
        public static string NextString(ref string data, string separator, ref string found, bool trim)
        {
            string text = data;
            int pos = data.IndexOf(separator, StringComparison.Ordinal);
            found = "";
            data = "";
            if (pos >= 0)
            {
                found = separator;
                data = text.Substring(pos + separator.Length);
                text = text.Substring(0, pos);
            }
            return trim ? text.Trim() : text;
        }

        public static string FillString(string text, string value)
        {
            int pos = text.IndexOf("%s", StringComparison.Ordinal);
            return pos < 0 ? text : text.Substring(0, pos) + value + text.Substring(pos + 2);
        }

        public static string FormatString(string text)
        {
            return text.Replace("\\n", Environment.NewLine);
        }
    }

    public static class clsRegistry
    {
        public static object GetRegValue(RegistryKey root, string path, string subkey, string name, object defaultValue)
        {
            using (RegistryKey key = root.OpenSubKey(path + "\\" + subkey))
            {
                return key == null ? defaultValue : key.GetValue(name, defaultValue);
            }
        }

        public static void SetRegValue(RegistryKey root, string path, string subkey, string name, object value)
        {
            using (RegistryKey key = root.CreateSubKey(path + "\\" + subkey))
            {
                key.SetValue(name, value);
            }
        }
    }

    public static class clsGuid
    {
        public static string GetGuid(bool braces)
        {
            return Guid.NewGuid().ToString(braces ? "B" : "D");
        }
    }

    // Keyed and 1-based, as the callers index it.
    public class clsCollection
    {
        private readonly List<object> m_Items = new List<object>();
        private readonly Dictionary<string, object> m_Keys = new Dictionary<string, object>();

        public int Count { get { return this.m_Items.Count; } }

        public void Add(object item, string key, object before, object after)
        {
            if (key != null)
            {
                this.m_Keys.Add(key, item);
            }
            this.m_Items.Add(item);
        }

        public object Item(object index, object defaultValue)
        {
            object item;
            if (index is int)
            {
                int i = (int) index;
                return (i >= 1 && i <= this.m_Items.Count) ? this.m_Items[i - 1] : defaultValue;
            }
            return this.m_Keys.TryGetValue(index.ToString(), out item) ? item : defaultValue;
        }
    }

    public static class PWDebug
    {
        [Conditional("DEBUG")]
        public static void TraceIn()
        {
            Debug.WriteLine("> " + new StackFrame(1).GetMethod().Name);
        }

        [Conditional("DEBUG")]
        public static void TraceOut(object result)
        {
            Debug.WriteLine("< " + new StackFrame(1).GetMethod().Name + " " + result);
        }
    }

    public static class DiagnosisInfo
    {
        private static readonly Dictionary<QuaneVelEnumDiagnosisState, Icon> s_Icons = new Dictionary<QuaneVelEnumDiagnosisState, Icon>();

        public static string GetText(QuaneVelEnumDiagnosisState state)
        {
            switch (state)
            {
                case QuaneVelEnumDiagnosisState.Ok: return "OK";
                case QuaneVelEnumDiagnosisState.Maintenance: return "Maintenance required";
                case QuaneVelEnumDiagnosisState.OutOfSpecification: return "Out of specification";
                case QuaneVelEnumDiagnosisState.FunctionCheck: return "Function check";
                default: return "Failure";
            }
        }

        // A plain placeholder: a square in a colour of the state.
        public static Icon GetIcon(QuaneVelEnumDiagnosisState state)
        {
            lock (s_Icons)
            {
                Icon icon;
                if (!s_Icons.TryGetValue(state, out icon))
                {
                    Color[] colours = { Color.Green, Color.Blue, Color.Yellow, Color.Orange, Color.Red };
                    using (Bitmap bmp = new Bitmap(16, 16))
                    {
                        using (Graphics g = Graphics.FromImage(bmp))
                        using (Brush brush = new SolidBrush(colours[(int) state]))
                        {
                            g.FillRectangle(brush, 3, 3, 10, 10);
                        }
                        icon = Icon.FromHandle(bmp.GetHicon());
                    }
                    s_Icons[state] = icon;
                }
                return icon;
            }
        }
    }

    public static class AsyncActionHelper
    {
        public static QuaneVelEnumMessageReturn ShowMessageBox(IQuaneVelUIKernel kernel, IWin32Window owner, string text, string caption, QuaneVelEnumMessageTypes types)
        {
            return kernel.EndShowMessageBox(kernel.BeginShowMessageBox(owner, text, caption, types, null, null));
        }
    }
}
