/*
 * Implements a host add-in as pairs of asynchronous Begin and End calls: each Begin packs its
 * arguments and a typed AsyncResult into an action parameter and hands a matching private Action
 * method to AsyncResultFactory.StartAction, and each Action method unpacks them, does the work and
 * completes the result with a value or with the caught exception. Initialise has to run first,
 * because it stores the UI kernel, the kernel and the language object that the later calls read,
 * and it subscribes the window load and new project handlers that Unload later detaches. A profile
 * data string is shared between the registered project view, SetInformation, GetInformation and
 * the new project handler. Window load events and ReactivateProjectView work together to show the
 * project view window again once an awaited window has loaded.
 */
namespace PWPROJECT3
{
    using PWID.Classes;
    using PWID.Enumerations;
    using PWID.EventArgs;
    using PWID.Interfaces;
    using PWUtil5;
    using System;
    using System.Collections.ObjectModel;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Every Action method completes its result in all cases, so the matching End call receives
    /// either the value or the exception that the action caught.
    /// </summary>
    public class clsAddin : clsPWBase, IQuaneVelAddinKernel, IQuaneVelDescriptor, IQuaneVelControlInformation, IQuaneVelProfileInformation
    {
        public clsAddin()
        {
        }

        public event EventHandler<QuaneVelEventMenuChangedArgs> MenuChangedEvent;

        /// <summary>
        /// A project view calls this with itself to register and with null to unregister, and on
        /// unregistering its current layout is saved so that later GetInformation calls still
        /// return it.
        /// </summary>
        internal void SetProfileInfoInterface(ctrlProjectView projectview)
        {
            // ActionGetInformation takes the same lock, so it never reads a view that is going
            // away nor overwrites the layout captured here.
            lock (this.m_LockObject)
            {
                // Only the step from a view to null saves; replacing one view directly with
                // another drops the old view's layout without saving it.
                if ((this.m_ProjectView != null) && (projectview == null))
                {
                    this.m_ProfileInfoDataStream = this.m_ProjectView.GetProfileInformation();
                }
                this.m_ProjectView = projectview;
            }
        }

        /// <summary>
        /// Unlike the other Begin calls, this one passes the UI kernel's GUIThreadInvoker to
        /// StartAction, and it reads m_PWPOUiKernel directly, so calling it before Initialise has
        /// completed throws here before any action is started.
        /// </summary>
        IAsyncResult IQuaneVelAddinKernel.BeginStartApplication(QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameterResult2<QuaneVelEnumUserinterfaceType, string>(new AsyncResult<string>(callback, state), "", typ, typinfo), new WaitCallback(this.ActionStartApplication), this.m_PWPOUiKernel.GUIThreadInvoker);
        }

        IAsyncResult IQuaneVelControlInformation.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameterResult2<QuaneVelEnumUserinterfaceType, string>(new AsyncResult<QuaneVelUserInterfaceInformation>(callback, state), "", typ, typinfo), new WaitCallback(this.ActionGetUserInterfaceInfo));
        }

        /// <summary>
        /// Returns the string that ActionStartApplication completed with, which is the new window
        /// id for a Window request and empty otherwise.
        /// </summary>
        string IQuaneVelAddinKernel.EndStartApplication(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndAction<string>(asyncResult);
        }

        QuaneVelUserInterfaceInformation IQuaneVelControlInformation.EndGetUserInterfaceInfo(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndAction<QuaneVelUserInterfaceInformation>(asyncResult);
        }

        /// <summary>
        /// Falls back to the base name until SetLanguage has stored a localized name, for example
        /// the default "Project view" when the language file has no entry.
        /// </summary>
        protected override string IQuaneVelInfomation_Name
        {
            get
            {
                if (this.m_NameStr != "")
                {
                    return this.m_NameStr;
                }
                return base.IQuaneVelInfomation_Name;
            }
        }

        protected override string IQuaneVelDescriptor_id
        {
            get
            {
                return Consts.CCLASSID_ADDIN;
            }
        }

        protected override QuaneVelEnumObjectTyp IQuaneVelDescriptor_ObjectTyp
        {
            get
            {
                return QuaneVelEnumObjectTyp.enmObjectTyp_Addin;
            }
        }

        /// <summary>
        /// Always reports a device add-in, whatever state the object is in.
        /// </summary>
        public QuaneVelEnumAddinTyp AddinTyp
        {
            get
            {
                return QuaneVelEnumAddinTyp.enmAddinTyp_Device;
            }
        }

        /// <summary>
        /// Starts no action and returns null; EndGetMenu likewise returns null without using its
        /// argument.
        /// </summary>
        public IAsyncResult BeginGetMenu(QuaneVelEnumMenuTyp typ, IQuaneVelProjectNode node, AsyncCallback callback, object state)
        {
            return null;
        }

        public IAsyncResult BeginGetInformation(AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameter(new AsyncResult<string>(callback, state), ""), new WaitCallback(this.ActionGetInformation));
        }

        /// <summary>
        /// The kernel travels as Result1 of the action parameter, and ActionInitialise stores it.
        /// </summary>
        public IAsyncResult BeginInitialise(IQuaneVelUIKernel kernel, AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameterResult1<IQuaneVelUIKernel>(new AsyncResult<bool>(callback, state), "", kernel), new WaitCallback(this.ActionInitialise));
        }

        /// <summary>
        /// Requires Initialise, because ActionSetLanguage uses the language object created there;
        /// without it, the resulting exception is completed into the result.
        /// </summary>
        public IAsyncResult BeginSetLanguage(int languageid, AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameterResult1<int>(new AsyncResult<bool>(callback, state), "", languageid), new WaitCallback(this.ActionSetLanguage));
        }

        public IAsyncResult BeginSetInformation(string datastream, AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameterResult1<string>(new AsyncResult<bool>(callback, state), "", datastream), new WaitCallback(this.ActionSetInformation));
        }

        /// <summary>
        /// Starts no action and returns null; EndTerminateApplication returns false.
        /// </summary>
        public IAsyncResult BeginTerminateApplication(string refid, AsyncCallback callback, object state)
        {
            return null;
        }

        public IAsyncResult BeginUnload(AsyncCallback callback, object state)
        {
            return AsyncResultFactory.StartAction(new ActionParameter(new AsyncResult<bool>(callback, state), ""), new WaitCallback(this.ActionUnload));
        }

        /// <summary>
        /// Returns the layout of the registered project view if one exists, refreshing the stored
        /// stream from it; otherwise it returns whatever was stored last, which comes from
        /// SetInformation or from a view that unregistered, and is empty after a new project.
        /// </summary>
        private void ActionGetInformation(object state)
        {
            PWDebug.TraceIn();
            ActionParameter parameter = (ActionParameter) state;
            AsyncResult<string> asyncResult = (AsyncResult<string>) parameter.AsyncResult;
            Exception exception = null;
            string str = "";
            try
            {
                // The same lock as SetProfileInfoInterface, so a view cannot unregister between
                // the null check and the call on it.
                lock (this.m_LockObject)
                {
                    if (this.m_ProjectView != null)
                    {
                        this.m_ProfileInfoDataStream = this.m_ProjectView.GetProfileInformation();
                    }
                    str = this.m_ProfileInfoDataStream;
                }
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            // Errors go to the async result instead of escaping the worker callback, which matches
            // the other Action methods.
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(str, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// A Window request gets default information, an InsertWnd request gets information naming
        /// "ctrlProjectView", and any other type completes with null.
        /// </summary>
        private void ActionGetUserInterfaceInfo(object state)
        {
            PWDebug.TraceIn();
            ActionParameterResult2<QuaneVelEnumUserinterfaceType, string> parameter = (ActionParameterResult2<QuaneVelEnumUserinterfaceType, string>) state;
            AsyncResult<QuaneVelUserInterfaceInformation> asyncResult = (AsyncResult<QuaneVelUserInterfaceInformation>) parameter.AsyncResult;
            Exception exception = null;
            QuaneVelUserInterfaceInformation info = null;
            try
            {
                switch (parameter.Result1)
                {
                    case QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window:
                        info = new QuaneVelUserInterfaceInformation();
                        break;

                    case QuaneVelEnumUserinterfaceType.enmUserinterfaceType_InsertWnd:
                        info = new QuaneVelUserInterfaceInformation("ctrlProjectView");
                        break;
                }
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(info, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// The order matters: the UI kernel is stored first because the next lines read its
        /// SystemInformation and QuaneVelKernel, and m_PWBO is set before its Action event is used.
        /// </summary>
        private void ActionInitialise(object state)
        {
            PWDebug.TraceIn();
            bool result = false;
            ActionParameterResult1<IQuaneVelUIKernel> parameter = (ActionParameterResult1<IQuaneVelUIKernel>) state;
            AsyncResult<bool> asyncResult = (AsyncResult<bool>) parameter.AsyncResult;
            Exception exception = null;
            try
            {
                this.m_PWPOUiKernel = parameter.Result1;
                this.m_QuaneVel = this.m_PWPOUiKernel.SystemInformation;
                // If a later line throws, this handler stays attached and the fields set so far
                // keep their values, while the caller receives the exception.
                this.m_PWPOUiKernel.WindowLoadEvent += new EventHandler<QuaneVelEventWindowArgs>(this.UiKernel_WindowLoadEvent);
                this.m_PWBO = this.m_PWPOUiKernel.QuaneVelKernel;
                this.m_MainLanguage = new clsLanguage(this.m_QuaneVel, "PWPROJECT3LNG", "PWPROJECT3ENG.CHM", "", "", 0);
                this.m_PWBO.Action.NewProjectEvent += new EventHandler<QuaneVelEventActionProjectArgs>(this.Action_NewProjectEvent);
                result = true;
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(result, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// Stores the stream as given; GetInformation returns it only while no project view is
        /// registered, because a live view's layout replaces it.
        /// </summary>
        private void ActionSetInformation(object state)
        {
            PWDebug.TraceIn();
            bool result = false;
            ActionParameterResult1<string> parameter = (ActionParameterResult1<string>) state;
            AsyncResult<bool> asyncResult = (AsyncResult<bool>) parameter.AsyncResult;
            Exception exception = null;
            try
            {
                this.m_ProfileInfoDataStream = parameter.Result1;
                result = true;
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(result, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// Switches the language object to the given LCID, then reloads the add-in name from the
        /// "clsAddin" section and key, with "Project view" as default, so the Name property follows
        /// the new language.
        /// </summary>
        private void ActionSetLanguage(object state)
        {
            PWDebug.TraceIn();
            bool result = false;
            ActionParameterResult1<int> parameter = (ActionParameterResult1<int>) state;
            AsyncResult<bool> asyncResult = (AsyncResult<bool>) parameter.AsyncResult;
            Exception exception = null;
            try
            {
                string key = "clsAddin";
                this.m_MainLanguage.SetLanguageLcid(parameter.Result1, false);
                this.m_NameStr = this.m_MainLanguage.GetString(key, key, "Project view");
                result = true;
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(result, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// Only a Window request opens anything: a new GUID becomes the window id and is returned,
        /// while every other type completes with an empty string.
        /// </summary>
        private void ActionStartApplication(object state)
        {
            PWDebug.TraceIn();
            ActionParameterResult2<QuaneVelEnumUserinterfaceType, string> parameter = (ActionParameterResult2<QuaneVelEnumUserinterfaceType, string>) state;
            AsyncResult<string> asyncResult = (AsyncResult<string>) parameter.AsyncResult;
            QuaneVelEnumUserinterfaceType typ = parameter.Result1;
            Exception exception = null;
            string str = "";
            try
            {
                if (typ == QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window)
                {
                    str = clsGuid.GetGuid(false);
                    // No callback is passed and the returned IAsyncResult is not kept, so this
                    // action completes without waiting for the modal window.
                    this.m_PWPOUiKernel.BeginShowModalWindow(str, this.m_PWPOUiKernel, QuaneVelEnumUserinterfaceType.enmUserinterfaceType_Window, "", null, null, null);
                }
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(str, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// The window load and new project handlers are detached here, so the host stops calling
        /// an unloaded add-in.
        /// </summary>
        private void ActionUnload(object state)
        {
            // Calling it twice or before Initialise still completes with true, because the detach
            // is skipped when no UI kernel is stored.
            PWDebug.TraceIn();
            bool result = false;
            ActionParameter parameter = (ActionParameter) state;
            AsyncResult<bool> asyncResult = (AsyncResult<bool>) parameter.AsyncResult;
            Exception exception = null;
            try
            {
                if (this.m_PWPOUiKernel != null)
                {
                    // Failures while detaching are swallowed, so the references below are always
                    // cleared and the unload reports success.
                    try
                    {
                        this.m_PWPOUiKernel.WindowLoadEvent -= new EventHandler<QuaneVelEventWindowArgs>(this.UiKernel_WindowLoadEvent);
                        this.m_PWBO.Action.NewProjectEvent -= new EventHandler<QuaneVelEventActionProjectArgs>(this.Action_NewProjectEvent);
                    }
                    catch
                    {
                    }
                }
                // After this, calls that need these references fail until Initialise runs again;
                // the registered project view and the stored profile stream are left as they are.
                this.m_QuaneVel = null;
                this.m_MainLanguage = null;
                this.m_PWPOUiKernel = null;
                this.m_PWBO = null;
                result = true;
            }
            catch (Exception exception2)
            {
                exception = exception2;
            }
            if (exception != null)
            {
                asyncResult.SetAsCompleted(exception, false);
            }
            else
            {
                asyncResult.SetAsCompleted(result, false);
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// Clears the stored layout so that a new project does not inherit the previous one; a
        /// registered view's layout still replaces it on the next GetInformation.
        /// </summary>
        private void Action_NewProjectEvent(object sender, QuaneVelEventActionProjectArgs e)
        {
            this.m_ProfileInfoDataStream = "";
        }

        public ReadOnlyCollection<QuaneVelMenuItem> EndGetMenu(IAsyncResult asyncResult)
        {
            return null;
        }

        public string EndGetInformation(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndActionString(asyncResult);
        }

        public bool EndInitialise(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndActionBool(asyncResult);
        }

        public bool EndSetLanguage(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndActionBool(asyncResult);
        }

        public bool EndSetInformation(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndActionBool(asyncResult);
        }

        public bool EndTerminateApplication(IAsyncResult asyncResult)
        {
            return false;
        }

        public bool EndUnload(IAsyncResult asyncResult)
        {
            return AsyncResultFactory.EndActionBool(asyncResult);
        }

        /// <summary>
        /// Stores the id of a window to wait for and compares it with the invoke id of the last
        /// loaded window; only when both match is the project view shown again. Trace: a call with
        /// "A" before any load stores "A", which does not match the empty loaded id; a later load
        /// event with InvokeId "A" records "A" and calls this again with "A", which now matches.
        /// </summary>
        internal void ReactivateProjectView(string showWindowId)
        {
            PWDebug.TraceIn();
            this.m_ShowProjNodeWndId = showWindowId;
            // The length check keeps two empty ids from counting as a match.
            if ((this.m_ShowProjNodeWndId.Length > 0) && (this.m_ShowProjNodeWndId == this.m_OnShowProjNodeWndId))
            {
                // Both ids are cleared before the search, so one match triggers a single reshow
                // even if no window is found.
                this.m_ShowProjNodeWndId = "";
                this.m_OnShowProjNodeWndId = "";
                foreach (IQuaneVelWindow window in this.m_PWPOUiKernel.WindowCollection)
                {
                    if (window.Id == this.m_ProjectViewWndId)
                    {
                        // Shows the window again from its own source, type and type info, under a
                        // fresh GUID as the call id.
                        this.m_PWPOUiKernel.BeginShowWindow(clsGuid.GetGuid(false), window.Source, window.UiTyp, window.UiTypInfo, null, null);
                        break;
                    }
                }
            }
            PWDebug.TraceOut(null);
        }

        /// <summary>
        /// The loaded id must be recorded before the call, because ReactivateProjectView compares
        /// the pending id against it.
        /// </summary>
        private void UiKernel_WindowLoadEvent(object sender, QuaneVelEventWindowArgs e)
        {
            this.m_OnShowProjNodeWndId = e.InvokeId;
            this.ReactivateProjectView(this.m_ShowProjNodeWndId);
        }

        internal IQuaneVelUIKernel PWPOUiKernel
        {
            get
            {
                return this.m_PWPOUiKernel;
            }
        }

        internal IQuaneVelKernel PWBO
        {
            get
            {
                return this.m_PWBO;
            }
        }

        internal clsLanguage MainLanguage
        {
            get
            {
                return this.m_MainLanguage;
            }
        }

        /// <summary>
        /// Returns 0 until Initialise creates the language object and again after Unload clears it.
        /// </summary>
        public int Language
        {
            get
            {
                int languageid = 0;
                if (this.m_MainLanguage != null)
                {
                    languageid = this.m_MainLanguage.SelectedLCID;
                }
                return languageid;
            }
        }

        internal string ProfileInfoDataStream
        {
            get
            {
                return this.m_ProfileInfoDataStream;
            }
        }

        /// <summary>
        /// Records which window is the project view for ReactivateProjectView, then tells
        /// subscribers that the main menu has changed.
        /// </summary>
        internal string ProjectViewWndId
        {
            set
            {
                PWDebug.TraceIn();
                this.m_ProjectViewWndId = value;
                // The null check avoids raising the event when nothing is subscribed.
                if (this.MenuChangedEvent != null)
                {
                    this.MenuChangedEvent(this, new QuaneVelEventMenuChangedArgs(QuaneVelEnumMenuTyp.enmMenuTyp_Main, null));
                }
                PWDebug.TraceOut(null);
            }
        }

        private IQuaneVelSystemInformation m_QuaneVel;
        private clsLanguage m_MainLanguage;
        private IQuaneVelUIKernel m_PWPOUiKernel;
        private IQuaneVelKernel m_PWBO;
        private ctrlProjectView m_ProjectView;
        /// <summary>
        /// Guards m_ProjectView and m_ProfileInfoDataStream in SetProfileInfoInterface and
        /// ActionGetInformation.
        /// </summary>
        private object m_LockObject = new object();
        /// <summary>
        /// Stays empty until SetLanguage succeeds, which makes the Name property use the base name.
        /// </summary>
        private string m_NameStr = "";
        private string m_ProfileInfoDataStream = "";
        private string m_ProjectViewWndId = "";
        /// <summary>
        /// The id that ReactivateProjectView is waiting for; it is cleared once it matches
        /// m_OnShowProjNodeWndId.
        /// </summary>
        private string m_ShowProjNodeWndId = "";
        /// <summary>
        /// The invoke id of the most recently loaded window, set by the window load handler.
        /// </summary>
        private string m_OnShowProjNodeWndId = "";
    }
}
