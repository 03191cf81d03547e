// Stand-in for the data classes of the frame application's interface assembly (PWID).
namespace PWID.Classes
{
    using PWID.Interfaces;

    public class QuaneVelUserInterfaceInformation
    {
        public QuaneVelUserInterfaceInformation() : this("")
        {
        }

        public QuaneVelUserInterfaceInformation(string controlName)
        {
            this.ControlName = controlName;
        }

        // The name of the control class the host creates for an inserted window; empty for a window.
        public string ControlName { get; private set; }
    }

    public class QuaneVelMenuItem
    {
    }

    public class QuaneVelProtocol
    {
        public QuaneVelProtocol(string id)
        {
            this.Id = id;
        }

        public string Id { get; private set; }
    }

    public class QuaneVelDiagnosisDataItem
    {
        public QuaneVelDiagnosisDataItem(IQuaneVelProjectNode node)
        {
            this.Node = node;
        }

        public IQuaneVelProjectNode Node { get; private set; }
    }
}
