// Stand-in for the event arguments of the frame application's interface assembly (PWID).
namespace PWID.EventArgs
{
    using PWID.Classes;
    using PWID.Enumerations;
    using PWID.Interfaces;

    public class QuaneVelEventBaseArgs : System.EventArgs
    {
    }

    public class QuaneVelEventActionBaseArgs : QuaneVelEventBaseArgs
    {
    }

    public class QuaneVelEventBeforeActionBaseArgs : QuaneVelEventBaseArgs
    {
    }

    public class QuaneVelEventActionProjectArgs : QuaneVelEventActionBaseArgs
    {
    }

    public class QuaneVelEventBeforeActionProjectArgs : QuaneVelEventBeforeActionBaseArgs
    {
    }

    public class QuaneVelEventActionProjectNodeArgs : QuaneVelEventActionBaseArgs
    {
        public QuaneVelEventActionProjectNodeArgs(IQuaneVelProjectNode node)
        {
            this.ProjectNode = node;
        }

        public IQuaneVelProjectNode ProjectNode { get; private set; }
    }

    public class QuaneVelEventActionMoveProjectNodeArgs : QuaneVelEventActionProjectNodeArgs
    {
        public QuaneVelEventActionMoveProjectNodeArgs(IQuaneVelProjectNode node) : base(node)
        {
        }
    }

    public class QuaneVelEventDiagnosisDataItemArgs : System.EventArgs
    {
        public QuaneVelEventDiagnosisDataItemArgs(QuaneVelDiagnosisDataItem item)
        {
            this.DataItem = item;
        }

        public QuaneVelDiagnosisDataItem DataItem { get; private set; }
    }

    public class QuaneVelEventWindowArgs : System.EventArgs
    {
        public QuaneVelEventWindowArgs(string invokeId)
        {
            this.InvokeId = invokeId;
        }

        public string InvokeId { get; private set; }
    }

    public class QuaneVelEventMenuChangedArgs : System.EventArgs
    {
        public QuaneVelEventMenuChangedArgs(QuaneVelEnumMenuTyp typ, IQuaneVelProjectNode node)
        {
            this.MenuTyp = typ;
            this.Node = node;
        }

        public QuaneVelEnumMenuTyp MenuTyp { get; private set; }
        public IQuaneVelProjectNode Node { get; private set; }
    }
}
