/*
 * Holds the add-in's string constants: the class ids of the add-in and of its about and project
 * view controls, the registry key paths for per-user settings and for the machine-wide add-in
 * entry, and the value names for the project view's column sort and column widths.
 */
namespace PWPROJECT3
{
    public class Consts
    {
        public const string CCLASSID_ADDIN = "{5BF9A816-4768-474f-98AB-4A82DEDAFE7B}";
        public const string CCLASSID_CTRL_ABOUT = "{748BADF8-1203-4945-92D1-FBFA1B0D3DEC}";
        public const string CCLASSID_CTRL_PROJECTVIEW = "{938C697A-8182-452e-9B52-FCC9D404F7F1}";
        public const string CREGPATH_CURRENTUSER = "Software\\QuaneVel\\QuaneVel 4.0\\Settings";
        public const string CREGPATH_HKEYLOCALMACHINE = "Software\\QuaneVel\\QuaneVel 4.0\\PWADDIN";
        /// <summary>
        /// These are value names, not paths, so they are meant to be read or written under one of
        /// the registry paths above.
        /// </summary>
        public const string CREGPROJECTVIEW_COLSORT = "ColSort";
        public const string CREGPROJECTVIEW_COLWIDTH = "ColWidth";
    }
}
