// Stand-in for the interfaces of the frame application's interface assembly (PWID): the calls
// between the host, its kernel and the add-in, in the forms the add-in uses them.
namespace PWID.Interfaces
{
    using PWID.Classes;
    using PWID.Enumerations;
    using PWID.EventArgs;
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    public interface IQuaneVelDescriptor
    {
        string Id { get; }
        QuaneVelEnumObjectTyp ObjectTyp { get; }
    }

    public interface IQuaneVelInfomation
    {
        string Name { get; }
        Icon Icon { get; }
    }

    public interface IQuaneVelAddinKernel
    {
        event EventHandler<QuaneVelEventMenuChangedArgs> MenuChangedEvent;
        QuaneVelEnumAddinTyp AddinTyp { get; }
        int Language { get; }
        IAsyncResult BeginInitialise(IQuaneVelUIKernel kernel, AsyncCallback callback, object state);
        bool EndInitialise(IAsyncResult asyncResult);
        IAsyncResult BeginSetLanguage(int languageid, AsyncCallback callback, object state);
        bool EndSetLanguage(IAsyncResult asyncResult);
        IAsyncResult BeginStartApplication(QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state);
        string EndStartApplication(IAsyncResult asyncResult);
        IAsyncResult BeginTerminateApplication(string refid, AsyncCallback callback, object state);
        bool EndTerminateApplication(IAsyncResult asyncResult);
        IAsyncResult BeginGetMenu(QuaneVelEnumMenuTyp typ, IQuaneVelProjectNode node, AsyncCallback callback, object state);
        ReadOnlyCollection<QuaneVelMenuItem> EndGetMenu(IAsyncResult asyncResult);
        IAsyncResult BeginUnload(AsyncCallback callback, object state);
        bool EndUnload(IAsyncResult asyncResult);
    }

    public interface IQuaneVelControlInformation
    {
        IAsyncResult BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state);
        QuaneVelUserInterfaceInformation EndGetUserInterfaceInfo(IAsyncResult asyncResult);
    }

    public interface IQuaneVelProfileInformation
    {
        IAsyncResult BeginSetInformation(string datastream, AsyncCallback callback, object state);
        bool EndSetInformation(IAsyncResult asyncResult);
        IAsyncResult BeginGetInformation(AsyncCallback callback, object state);
        string EndGetInformation(IAsyncResult asyncResult);
    }

    // A control of an add-in as the host sees it: the host hands it its source and window.
    public interface IQuaneVelControl : IQuaneVelDescriptor, IQuaneVelInfomation
    {
        bool Initialise(object source, IQuaneVelWindow wnd);
        void SetLanguage(int languageid);
        bool Unload();
    }

    public interface IQuaneVelWindow
    {
        string Id { get; }
        object Source { get; }
        QuaneVelEnumUserinterfaceType UiTyp { get; }
        string UiTypInfo { get; }
    }

    public interface IQuaneVelSystemInformation
    {
        // The folder that holds the language files.
        string LanguagePath { get; }
    }

    public interface IQuaneVelUIKernel
    {
        event EventHandler<QuaneVelEventWindowArgs> WindowLoadEvent;
        ISynchronizeInvoke GUIThreadInvoker { get; }
        IQuaneVelSystemInformation SystemInformation { get; }
        IQuaneVelKernel QuaneVelKernel { get; }
        ReadOnlyCollection<IQuaneVelWindow> WindowCollection { get; }
        IQuaneVelUIAction Action { get; }
        IAsyncResult BeginShowWindow(string invokeid, object source, QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state);
        IAsyncResult BeginShowModalWindow(string invokeid, object source, QuaneVelEnumUserinterfaceType typ, string typinfo, IQuaneVelWindow owner, AsyncCallback callback, object state);
        IAsyncResult BeginShowDeviceMenu(string invokeid, IQuaneVelProjectNode node, AsyncCallback callback, object state);
        IAsyncResult BeginShowMessageBox(IWin32Window owner, string text, string caption, QuaneVelEnumMessageTypes types, AsyncCallback callback, object state);
        QuaneVelEnumMessageReturn EndShowMessageBox(IAsyncResult asyncResult);
    }

    public interface IQuaneVelUIAction
    {
        // Each returns the id of what it made or opened, or "" when nothing was done.
        string ClipboardAddProjectNode(string invokeid, IQuaneVelProjectNode node);
        string DoProjectNodeAction(string invokeid, IQuaneVelProjectNode node, QuaneVelEnumUserinterfaceType typ, string typinfo);
        string ProjectAddClipboardNode(string invokeid, IQuaneVelProjectNode parent, IQuaneVelClipboardNode node);
        string ProjectAddCatalogueNode(string invokeid, IQuaneVelProjectNode parent, IQuaneVelCatalogueNode node);
    }

    public interface IQuaneVelKernel
    {
        event EventHandler<QuaneVelEventBeforeActionBaseArgs> TransactionStartEvent;
        event EventHandler<QuaneVelEventActionBaseArgs> TransactionEndEvent;
        event EventHandler<QuaneVelEventActionProjectNodeArgs> SetSelectedProjectNodeEvent;
        IQuaneVelAction Action { get; }
        IQuaneVelProject Project { get; }
        IQuaneVelDiagnosis Diagnosis { get; }
        IQuaneVelCatalogue Catalogue { get; }
        IQuaneVelUpdateManager UpdateManager { get; }
        IQuaneVelClipboard Clipboard { get; }
        IQuaneVelPlant Plant { get; }
        IQuaneVelUIKernel UserInterface { get; }
        QuaneVelEnumPluginUserLevel UserRole { get; }
        IQuaneVelProjectNode SelectedProjectNode { get; }
        IQuaneVelPlantNode SelectedPlantNode { get; }
        IQuaneVelClipboardNode SelectedClipboardNode { get; }
        IAsyncResult BeginSetSelectedProjectNode(string invokeid, IQuaneVelProjectNode node, AsyncCallback callback, object state);
        IAsyncResult BeginSetSelectedPlantNode(string invokeid, IQuaneVelPlantNode node, AsyncCallback callback, object state);
    }

    public interface IQuaneVelAction
    {
        event EventHandler<QuaneVelEventActionProjectArgs> NewProjectEvent;
        event EventHandler<QuaneVelEventBeforeActionProjectArgs> BeforeOpenProjectEvent;
        event EventHandler<QuaneVelEventActionProjectArgs> OpenProjectEvent;
    }

    public interface IQuaneVelProject
    {
        event EventHandler<QuaneVelEventActionProjectNodeArgs> AddProjectNodeEvent;
        event EventHandler<QuaneVelEventActionProjectNodeArgs> RemoveProjectNodeEvent;
        event EventHandler<QuaneVelEventActionMoveProjectNodeArgs> MoveProjectNodeEvent;
        ReadOnlyCollection<IQuaneVelProjectNode> Collection { get; }
        IQuaneVelProjectNode GetProjectNode(string id);
        IAsyncResult BeginRemoveProjectNode(string invokeid, string nodeid, AsyncCallback callback, object state);
        IAsyncResult BeginTriggerProjectChange(string invokeid, AsyncCallback callback, object state);
    }

    public interface IQuaneVelProjectNode
    {
        event EventHandler<QuaneVelEventBaseArgs> IconEvent;
        event EventHandler<QuaneVelEventBaseArgs> VisibleEvent;
        event EventHandler<QuaneVelEventBaseArgs> CaptionEvent;
        event EventHandler<QuaneVelEventBaseArgs> OnlineStateEvent;
        event EventHandler<QuaneVelEventBaseArgs> ChangeStateEvent;
        event EventHandler<QuaneVelEventBaseArgs> DeviceChangeStateEvent;
        event EventHandler<QuaneVelEventBaseArgs> AddressEvent;
        event EventHandler<QuaneVelEventBaseArgs> TagnameEvent;
        string Id { get; }
        ReadOnlyCollection<IQuaneVelProjectNode> Parents { get; }
        ReadOnlyCollection<IQuaneVelProjectNode> Children { get; }
        QuaneVelEnumProjectNodeTyp NodeTyp { get; }
        string Tagname { get; }
        string Caption { get; }
        string DeviceName { get; }
        string Address { get; }
        bool Visible { get; }
        QuaneVelEnumNodeOnlineState OnlineState { get; }
        QuaneVelEnumNodeChangeState ChangeState { get; }
        QuaneVelEnumDeviceChangeState DeviceChangeState { get; }
        Icon Icon { get; }
        IQuaneVelCatalogueNode CatalogueObject { get; }
        IAsyncResult BeginSetTagname(string invokeid, string tagname, AsyncCallback callback, object state);
        bool EndSetTagname(IAsyncResult asyncResult);
    }

    public interface IQuaneVelProjectNodeDiagnosis
    {
        QuaneVelEnumDiagnosisState State { get; }
        DateTime TimeStamp { get; }
    }

    public interface IQuaneVelDiagnosis
    {
        event EventHandler<QuaneVelEventDiagnosisDataItemArgs> ProjectNodeDiagnosisUpdateEvent;
    }

    public interface IQuaneVelCatalogueNode
    {
        string Id { get; }
        ReadOnlyCollection<QuaneVelProtocol> RequiredProtocols { get; }
        ReadOnlyCollection<QuaneVelProtocol> SupportedProtocols { get; }
        bool UseCaseSupported(QuaneVelEnumDeviceUseCase usecase);
    }

    public interface IQuaneVelCatalogue
    {
        ReadOnlyCollection<IQuaneVelCatalogueNode> Collection { get; }
    }

    public interface IQuaneVelUpdateManager
    {
        IQuaneVelCatalogue UpdateCatalogue { get; }
    }

    public interface IQuaneVelClipboardNode
    {
        IQuaneVelCatalogueNode CatalogueObject { get; }
    }

    public interface IQuaneVelClipboard
    {
        IQuaneVelClipboardNode GetClipboardNode(string id);
    }

    public interface IQuaneVelPlantNode
    {
        IQuaneVelProjectNode ProjectNode { get; }
    }

    public interface IQuaneVelPlant
    {
        ReadOnlyCollection<IQuaneVelPlantNode> Collection { get; }
    }
}
