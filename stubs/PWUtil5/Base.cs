// Small working replacement of the frame application's utility library (PWUtil5): the bases of
// an add-in and of its controls, through which the host describes and drives them.
namespace PWUtil5
{
    using PWID.Enumerations;
    using PWID.Interfaces;
    using System.Drawing;
    using System.Windows.Forms;

    public class clsPWBase : IQuaneVelDescriptor, IQuaneVelInfomation
    {
        public string Id { get { return this.IQuaneVelDescriptor_id; } }
        public QuaneVelEnumObjectTyp ObjectTyp { get { return this.IQuaneVelDescriptor_ObjectTyp; } }
        public string Name { get { return this.IQuaneVelInfomation_Name; } }
        public Icon Icon { get { return null; } }

        protected virtual string IQuaneVelDescriptor_id { get { return ""; } }
        protected virtual QuaneVelEnumObjectTyp IQuaneVelDescriptor_ObjectTyp { get { return QuaneVelEnumObjectTyp.enmObjectTyp_Addin; } }
        protected virtual string IQuaneVelInfomation_Name { get { return this.GetType().Name; } }
    }

    public class ctrlPWBase : UserControl, IQuaneVelControl
    {
        public object Source { get; private set; }
        public IQuaneVelWindow Wnd { get; private set; }
        public int Language { get; private set; }

        string IQuaneVelDescriptor.Id { get { return this.IQuaneVelDescriptor_Id; } }
        QuaneVelEnumObjectTyp IQuaneVelDescriptor.ObjectTyp { get { return QuaneVelEnumObjectTyp.enmObjectTyp_Addin; } }
        string IQuaneVelInfomation.Name { get { return this.Name; } }
        Icon IQuaneVelInfomation.Icon { get { return this.IQuaneVelInfomation_Icon; } }

        protected virtual string IQuaneVelDescriptor_Id { get { return ""; } }
        public virtual Icon IQuaneVelInfomation_Icon { get { return null; } }

        public bool Initialise(object source, IQuaneVelWindow wnd)
        {
            this.Source = source;
            this.Wnd = wnd;
            IQuaneVelAddinKernel addin = source as IQuaneVelAddinKernel;
            if (addin != null)
            {
                this.Language = addin.Language;
            }
            return this.OnInitialized();
        }

        public void SetLanguage(int languageid)
        {
            this.Language = languageid;
            this.OnLanguage();
        }

        public bool Unload()
        {
            return this.OnUnload();
        }

        protected virtual bool OnInitialized()
        {
            return this.Source != null && this.Wnd != null;
        }

        protected virtual bool OnUnload()
        {
            return true;
        }

        protected virtual void OnLanguage()
        {
        }
    }
}
