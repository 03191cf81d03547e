// Stand-in for the frame application's project storage: a text file, one record a line; blank lines and # comments are skipped.
//   CATALOGUE id|name|dtm|required;protocols|supported;protocols|changeconfig(1/0)     (UPDATE: the same, for the update catalogue)
//   NODE id|parentid|type|tag|caption|dtm|address|visible(1/0)|online|change|devicechange|diagstate|diagtime|catalogueid
//   PROFILE the add-in's profile string
// States are enum names, diagtime is yyyy-MM-dd HH:mm:ss; % | and line breaks in a field are written %25 %7C %0A %0D.
namespace PWHost
{
    using PWID.Enumerations;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Text;

    public static class clsProjectFile
    {
        private const string CTIME = "yyyy-MM-dd HH:mm:ss";

        // Fills the kernel's catalogues and project (raising add events) and returns the profile string.
        public static string Read(clsKernel kernel, string text)
        {
            string profile = "";
            var nodes = new List<Tuple<clsProjectNode, string>>();
            kernel.Catalogue.Entries.Clear();
            kernel.UpdateCatalogue.Entries.Clear();
            string[] lines = text.Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line == "" || line[0] == '#')
                {
                    continue;
                }
                int sp = line.IndexOf(' ');
                string key = sp < 0 ? line : line.Substring(0, sp);
                List<string> f = Split(sp < 0 ? "" : line.Substring(sp + 1));
                try
                {
                    switch (key)
                    {
                        case "CATALOGUE":
                        case "UPDATE":
                            clsCatalogueNode entry = new clsCatalogueNode { Id = f[0], Name = Field(f, 1), DeviceName = Field(f, 2), ChangeConfiguration = Field(f, 5) != "0" };
                            entry.Required.AddRange(Field(f, 3).Split(';').Where(p => p != ""));
                            entry.Supported.AddRange(Field(f, 4).Split(';').Where(p => p != ""));
                            (key == "UPDATE" ? kernel.UpdateCatalogue : kernel.Catalogue).Entries.Add(entry);
                            break;
                        case "NODE":
                            nodes.Add(Tuple.Create(ReadNode(kernel, f), Field(f, 1)));
                            break;
                        case "PROFILE":
                            profile = f[0];
                            break;
                        default:
                            throw new FormatException("unknown record " + key);
                    }
                }
                catch (Exception e)
                {
                    throw new FormatException("Project line " + (i + 1) + ": " + e.Message, e);
                }
            }
            foreach (var n in nodes)
            {
                // Through the Parent setter, so a cycle in the file is refused.
                n.Item1.Parent = nodes.FirstOrDefault(p => p.Item1.Id == n.Item2)?.Item1;
            }
            foreach (var n in nodes)
            {
                kernel.Project.AddLoaded(n.Item1);
            }
            return profile;
        }

        public static string Write(clsKernel kernel, string profile)
        {
            StringBuilder sb = new StringBuilder("# PWFrame project\n");
            foreach (clsCatalogueNode e in kernel.Catalogue.Entries.Concat(kernel.UpdateCatalogue.Entries))
            {
                sb.Append(kernel.Catalogue.Entries.Contains(e) ? "CATALOGUE " : "UPDATE ").Append(Join(e.Id, e.Name, e.DeviceName,
                    string.Join(";", e.Required), string.Join(";", e.Supported), e.ChangeConfiguration ? 1 : 0)).Append('\n');
            }
            foreach (clsProjectNode n in kernel.Project.Nodes)
            {
                sb.Append("NODE ").Append(Join(n.Id, n.ParentId, n.NodeTyp, n.Tagname, n.Caption, n.DeviceName, n.Address,
                    n.Visible ? 1 : 0, n.OnlineState, n.ChangeState, n.DeviceChangeState, n.State,
                    n.TimeStamp == DateTime.MinValue ? "" : n.TimeStamp.ToString(CTIME, CultureInfo.InvariantCulture), n.CatalogueId)).Append('\n');
            }
            return sb.Append("PROFILE ").Append(Join(profile)).Append('\n').ToString();
        }

        // Percent escapes keep field separators and line breaks out of the fields.
        public static List<string> Split(string s) => s.Split('|').Select(Uri.UnescapeDataString).ToList();

        public static string Join(params object[] fields) => string.Join("|", fields.Select(o => Convert.ToString(o, CultureInfo.InvariantCulture)
            .Replace("%", "%25").Replace("|", "%7C").Replace("\n", "%0A").Replace("\r", "%0D")));

        private static clsProjectNode ReadNode(clsKernel kernel, List<string> f)
        {
            string cid = Field(f, 13), time = Field(f, 12);
            clsProjectNode n = new clsProjectNode(kernel, f[0])
            {
                NodeTyp = Enum<QuaneVelEnumProjectNodeTyp>(Field(f, 2)), Tagname = Field(f, 3), Caption = Field(f, 4),
                DeviceName = Field(f, 5), Address = Field(f, 6), Visible = Field(f, 7) != "0",
                OnlineState = Enum<QuaneVelEnumNodeOnlineState>(Field(f, 8)), ChangeState = Enum<QuaneVelEnumNodeChangeState>(Field(f, 9)),
                DeviceChangeState = Enum<QuaneVelEnumDeviceChangeState>(Field(f, 10)), State = Enum<QuaneVelEnumDiagnosisState>(Field(f, 11)),
                TimeStamp = time == "" ? DateTime.MinValue : DateTime.ParseExact(time, CTIME, CultureInfo.InvariantCulture)
            };
            // The view needs an entry for every node; an unknown one gets a plain entry that requires nothing.
            n.CatalogueObject = kernel.Catalogue.Find(cid) ?? kernel.UpdateCatalogue.Find(cid)
                ?? new clsCatalogueNode { Id = cid, Name = n.Caption, DeviceName = n.DeviceName };
            return n;
        }

        private static string Field(List<string> f, int i) => i < f.Count ? f[i].Trim() : "";

        private static T Enum<T>(string s) where T : struct => s == "" ? default(T) : (T) System.Enum.Parse(typeof(T), s, true);
    }
}
