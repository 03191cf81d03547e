namespace PWCommon
{
    using PWID.Enumerations;
    using PWID.Interfaces;
    using PWUtil5;
    using System.Windows.Forms;

    public class modMessage
    {
        /// <summary>
        /// Looks up a message text by id in the "Errors" section of the language file; an empty
        /// lookup falls back to built-in English text for the two known ids, and any other id
        /// yields "Unknown message id N", so the result is never empty.
        /// </summary>
        public static string GetMessage(clsLanguage mlanguage, int id)
        {
            string str = mlanguage.GetString("Errors", id.ToString(), "");
            if (str == "")
            {
                if (id == MSG_REMOVE_NODE)
                {
                    str = "Remove node <%s>?";
                }
                else if (id == MSG_DELETE_NOT_POSSIBLE_CONNECT)
                {
                    str = "It is not possible to remove devices from project, while a connection with device is open.";
                }
            }
            if (str == "")
            {
                str = "Unknown message id " + id.ToString();
            }
            return str;
        }

        /// <summary>
        /// The title comes from the language file with "QuaneVel" as default; fstr replaces the
        /// placeholder in the message text (such as &lt;%s&gt; in MSG_REMOVE_NODE) before the text
        /// is formatted and shown.
        /// </summary>
        public static QuaneVelEnumMessageReturn ShowMessage(clsLanguage mlanguage, IQuaneVelUIKernel kernel, int id, QuaneVelEnumMessageTypes buttons, string fstr)
        {
            string str = mlanguage.GetString("frmMessage", "frmMessage", "QuaneVel");
            string descriptionText = GetMessage(mlanguage, id);
            descriptionText = clsStringUtil.FillString(descriptionText, fstr);
            descriptionText = clsStringUtil.FormatString(descriptionText);
            return AsyncActionHelper.ShowMessageBox(kernel, null, descriptionText, str, buttons);
        }

        /// <summary>
        /// These ids are the keys used in the "Errors" section of the language file.
        /// </summary>
        public const int MSG_REMOVE_NODE = 0x1f5;
        public const int MSG_DELETE_NOT_POSSIBLE_CONNECT = 0x1f6;
    }
}
