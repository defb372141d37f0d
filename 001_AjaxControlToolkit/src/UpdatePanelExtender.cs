/*
 * Runs a long server-side operation for an UpdatePanel on a background thread pool, and lets the
 * browser poll for its state and cancel it. A page starts the work with ReserveLongOperation,
 * either directly or through the page method named by GetExecutorMethod. That call wraps the
 * executor in a work request, stores an initial state in the session-keyed synchronizer and posts
 * the request to the pool, and the work request then updates that state as it runs. Poll, cancel
 * and start requests carry a command in the query string and are answered by ResolveCommandResult,
 * which replaces the response with a small HTML page holding the serialized state. On a later
 * postback the operation GUID returns through client state, ProcessServerMethods consumes the
 * finished state and raises ExecutionComplete or ExecutionFailed, and OnPreRender and
 * GetScriptDescriptors emit the client script that resumes waiting, hides the popup or starts the
 * behavior.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using AjaxControlToolkit;
using AjaxControlToolkit.LongOperations;
using System.Web.Script.Serialization;

namespace AjaxControlToolkit
{
    [Designer("ControlToolkitExtended.UpdatePanelExtender, AjaxControlToolkit")]
    [ClientScriptResource("Sys.Extended.UI.UpdatePanelExtender", "ControlToolkitExtended.LongOperations.UpdatePanelExtenderBehavior.js", LoadOrder = 1)]
    [TargetControlType(typeof(UpdatePanel))]
    [ClientCssResource("ControlToolkitExtended.LongOperations.UpdatePanelExtenderStyle.css")]
    [RequiredScript(typeof(CommonToolkitScripts), 0)]
    public class UpdatePanelExtender : ExtenderControlBase
    {
        /// <summary>
        /// One pool is shared by every instance of the extender in the application domain, so
        /// queued operations keep running after the request that posted them has finished.
        /// </summary>
        private static AjaxControlToolkit.LongOperations.ThreadPool _threadPool;

        static UpdatePanelExtender()
        {
            // The static constructor creates and starts the pool once before the type is first
            // used; OnInit starts it again if it reports that it is not started.
            _threadPool = new AjaxControlToolkit.LongOperations.ThreadPool(5, 20, "UPDATE_PANEL_THREADPOOL");
            _threadPool.Start();
        }

        /// <summary>
        /// Adapts an IOperationExecutor to the pool's WorkRequest: the base gets no delegate, and
        /// targetProc is then pointed at DelegateWrapper, which records each state change under the
        /// session ID and this request's WorkRequestID.
        /// </summary>
        private class WorkReuestWrapper : WorkRequest
        {
            delegate void DelegateWrapperDelegate(object state);

            internal IOperationExecutor _executor;
            IOperationResultSynchronizer _synchronizer;
            string _sessionID;
            public WorkReuestWrapper(IOperationExecutor executor, IOperationResultSynchronizer synchronizer, string sessionID )
                : base((Delegate)null, null, true, true, true, true)
            {
                _sessionID = Guid.Empty.ToString();
                _executor = executor;
                _synchronizer = synchronizer;
                // procArgs is a one-element array, matching the single object parameter of
                // DelegateWrapperDelegate; procArg stays null, so DelegateWrapper ignores its
                // argument.
                this.targetProc = new DelegateWrapperDelegate(DelegateWrapper);
                this.procArgs = new object[1];
                this.procArg = null;
                // The session ID is captured while the page request is active, so DelegateWrapper
                // can key its states without any request context on the pool thread.
                this._sessionID = sessionID;
            }

            private void DelegateWrapper(object state)
            {
                // Executing is stored before the executor runs, so a poll made during the run sees
                // it; its start time is read back afterwards and copied into the final state.
                UpdatePanelExtenderEventArgs args = new UpdatePanelExtenderEventArgs("", DateTime.Now, ExecutionResultState.Executing);
                _synchronizer.SetOperationState(_sessionID, this.WorkRequestID.ToString(), args);
                string res = "";
                try
                {
                    // The executor's returned string becomes ExecutionResult of the Successed
                    // state, which the page later passes to ExecutionComplete handlers.
                    res = _executor.Execute();
                    args = _synchronizer.GetOperationState(_sessionID, this.WorkRequestID.ToString());
                    args = new UpdatePanelExtenderEventArgs(res, args.StartExecutionTime, ExecutionResultState.Successed);
                }
                catch (System.Threading.ThreadAbortException)
                {
                    args = _synchronizer.GetOperationState(_sessionID, this.WorkRequestID.ToString());
                    args = new UpdatePanelExtenderEventArgs("", args.StartExecutionTime, ExecutionResultState.Canceled);
                }
                catch (Exception ex)
                {
                    args = _synchronizer.GetOperationState(_sessionID, this.WorkRequestID.ToString());
                    args = new UpdatePanelExtenderEventArgs(ex.Message, args.StartExecutionTime, ExecutionResultState.Error);
                }
                _synchronizer.SetOperationState(_sessionID, this.WorkRequestID.ToString(), args);
            }
        }

        /// <summary>
        /// Holds the string form of the current operation's WorkRequestID. It is set by
        /// ReserveLongOperation or restored from client state on postback; an empty value means no
        /// operation is known for this request.
        /// </summary>
        private string _startedProcessGUID = "";
        ModalPopupExtender _modalPopup = null;
        Panel _popupPanel = null;
        Button _cancelButton = null;
        Label _statusLabel = null;
        Image _customTrobber = null;
        /// <summary>
        /// Set when this instance posts an operation during the current request; together with the
        /// finished flag it blocks a second start and a second ProcessServerMethods in the same
        /// page life cycle.
        /// </summary>
        bool _isExecutionWasStarted = false;
        UpdatePanel _updatePanel = null;

        IOperationResultSynchronizer _synchronizer = null;
        /// <summary>
        /// Set once a finished state has been consumed and an event raised; OnPreRender then emits
        /// the hide-popup script instead of the wait script.
        /// </summary>
        bool _serverMethodCalledWithFinishedState = false;
        /// <summary>
        /// Caches the postback script built by GetUpdatePanelRefreshFunction; an empty string means
        /// it has not been built yet.
        /// </summary>
        string _updatePanelRefreshFunction = "";
        /// <summary>
        /// Kept in a plain field rather than ViewState, so the value must be assigned on every
        /// request, for example from markup.
        /// </summary>
        private string _getExecutorMethodName;

        /// <summary>
        /// Client state is enabled so the client can send processGUID back to the server.
        /// Query-string commands other than the start command are answered right here in the
        /// constructor, with the element ID taken from the query string. The start command is left
        /// to OnInit, because starting needs the Page to resolve GetExecutorMethod.
        /// </summary>
        public UpdatePanelExtender()
        {
            _synchronizer = LongOperationResultManager.Instance;
            this.EnableClientState = true;
            this.ClientStateValuesLoaded += new EventHandler(UpdatePanelExtender_ClientStateValuesLoaded);
            if (System.Web.HttpContext.Current != null)
            {
                if (System.Web.HttpContext.Current.Request.QueryString[Constants.UpdatePanelExtenderCommandKey] != null)
                {
                    string cmd = System.Web.HttpContext.Current.Request.QueryString[Constants.UpdatePanelExtenderCommandKey];
                    if (cmd != Constants.cmd_StartExecution)
                        ResolveCommandResult(cmd,
                            System.Web.HttpContext.Current.Request.QueryString[Constants.UpdatePanelExtenderProcessGUIDKey],
                            System.Web.HttpContext.Current.Request.QueryString[Constants.UpdatePanelExtenderElementID]);
                }
            }
        }

        #region Public Properties

        /// <summary>
        /// When this ID resolves to a ModalPopupExtender, that popup replaces the built-in one, and
        /// the built-in status label and cancel button are not handed to the client behavior.
        /// </summary>
        [Category("Behavior")]
        [IDReferenceProperty]
        [Description("ID of ModalPopup")]
        [DefaultValue("")]
        public string ModalpopupID
        {
            get { return (string)(ViewState["ModalpopupID"] ?? string.Empty); }
            set { ViewState["ModalpopupID"] = value; }
        }

        /// <summary>
        /// Names a public instance or static page method, matched case-insensitively, that returns
        /// the IOperationExecutor used by the parameterless ReserveLongOperation.
        /// </summary>
        [DefaultValue("")]
        public string GetExecutorMethod
        {
            get { return _getExecutorMethodName; }
            set { _getExecutorMethodName = value; }
        }

        [Description("Update status period in milliseconds")]
        [DefaultValue(1000)]
        [ClientPropertyName("updatePeriod")]
        [Category("Behavior")]
        public int UpdateStatusRequestFrequency
        {
            get 
            {
                // Sent to the client as updatePeriod and defaults to 1000 when it was never set.
                return GetPropertyValue<int>("UpdateStatusRequestFrequency", 1000);
            }
            set 
            {
                SetPropertyValue<int>("UpdateStatusRequestFrequency", value);
            }
        }

        #endregion

        #region Public Events

        /// <summary>
        /// Static key objects identify each event's handlers in the control's Events list; one key
        /// per event keeps the two handler chains apart.
        /// </summary>
        static private readonly object _eventComplete = new object();

        public event UpdatePanelExtenderEventHandler ExecutionComplete
        {
            add
            {
                Events.AddHandler(_eventComplete, value);
            }
            remove
            {
                Events.RemoveHandler(_eventComplete, value);
            }
        }

        /// <summary>
        /// Called from ProcessServerMethods with the Successed state, whose ExecutionResult is the
        /// string the executor returned.
        /// </summary>
        protected void OnExecutionComplete(UpdatePanelExtenderEventArgs e)
        {
            UpdatePanelExtenderEventHandler complete = (UpdatePanelExtenderEventHandler)Events[_eventComplete];
            if (complete != null)
            {
                complete(this, e);
            }
        }

        static private readonly object _eventFailed = new object();
        public event UpdatePanelExtenderEventHandler ExecutionFailed
        {
            add
            {
                Events.AddHandler(_eventFailed, value);
            }
            remove
            {
                Events.RemoveHandler(_eventFailed, value);
            }
        }

        /// <summary>
        /// Called from ProcessServerMethods with the Error state, whose ExecutionResult is the
        /// exception message recorded on the pool thread.
        /// </summary>
        protected void OnExecutionFailed(UpdatePanelExtenderEventArgs e)
        {
            UpdatePanelExtenderEventHandler failed = (UpdatePanelExtenderEventHandler)Events[_eventFailed];
            if (failed != null)
            {
                failed(this, e);
            }
        }

        #endregion

        #region Override methods

        protected override void OnInit(EventArgs e)
        {
            // A command request reaching this point, including the start command, is answered with
            // this ClientID as the div ID; base.OnInit is skipped because the response is ended
            // inside ResolveCommandResult.
            if (this.Page.Request.QueryString[Constants.UpdatePanelExtenderCommandKey] != null)
            {
                ResolveCommandResult(this.Page.Request.QueryString[Constants.UpdatePanelExtenderCommandKey],
                    this.Page.Request.QueryString[Constants.UpdatePanelExtenderProcessGUIDKey],
                    this.ClientID);
            }
            else
            {
                base.OnInit(e);
                if (!_threadPool.IsStarted)
                {
                    _threadPool.Start();
                }
                // PreLoad is used so the built-in popup controls exist before the later stages
                // that read them, such as GetScriptDescriptors.
                this.Page.PreLoad += new EventHandler(Page_PreLoad);
            }
        }

        void Page_PreLoad(object sender, EventArgs e)
        {
            PopulatePopup();
            // If the GUID is already known here, the handler detaches itself and processes the
            // result at once; otherwise ProcessServerMethods runs when client state is loaded. The
            // flags make a second call do nothing.
            if (!string.IsNullOrEmpty(_startedProcessGUID))
            {
                this.Page.PreLoad -= Page_PreLoad;
                ProcessServerMethods();
            }
        }

        /// <summary>
        /// The client state is JSON whose processGUID member carries the GUID the client has been
        /// polling; an empty state means there is nothing to resume.
        /// </summary>
        void UpdatePanelExtender_ClientStateValuesLoaded(object sender, EventArgs e)
        {
            string clientState = this.ClientState;
            if (!string.IsNullOrEmpty(clientState))
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                ClientStateValue values = serializer.Deserialize<ClientStateValue>(clientState);
                _startedProcessGUID = values.processGUID;
                ProcessServerMethods();
            }
        }

        /// <summary>
        /// Reads the stored state for this session and GUID, then clears every stored state of the
        /// session, so a result is consumed only once. Only Successed and Error raise events;
        /// Undefined, Executing and Canceled raise nothing but are still cleared. For example, a
        /// Successed state with result "done" sets the finished flag and calls ExecutionComplete
        /// with "done", and OnPreRender then registers the hide-popup script.
        /// </summary>
        protected void ProcessServerMethods()
        {
            if (!_serverMethodCalledWithFinishedState && !_isExecutionWasStarted)
            {
                // Context.Session is required here, so the page must run with session state
                // enabled for this extender to work.
                UpdatePanelExtenderEventArgs eventArgs = _synchronizer.GetOperationState(Context.Session.SessionID, _startedProcessGUID);
                _synchronizer.ClearOperationStates(Context.Session.SessionID);

                if (eventArgs.ExecutionResultState != ExecutionResultState.NotFound)
                {
                    if (eventArgs.ExecutionResultState == ExecutionResultState.Successed)
                    {
                        _serverMethodCalledWithFinishedState = true;
                        _isExecutionWasStarted = false;
                        OnExecutionComplete(eventArgs);
                    }
                    else if (eventArgs.ExecutionResultState == ExecutionResultState.Error)
                    {
                        _serverMethodCalledWithFinishedState = true;
                        _isExecutionWasStarted = false;
                        OnExecutionFailed(eventArgs);
                    }
                }
            }
        }

        #endregion


        #region Protected Methods

        /// <summary>
        /// Deserialization target for the client state JSON; the field name must match the member
        /// the client writes.
        /// </summary>
        class ClientStateValue
        {
            public string processGUID;
        }

        /// <summary>
        /// With a GUID, this method reads the stored state, returns it unchanged for the get-state
        /// command, tries an abort for the cancel command, and reports Error for any other command.
        /// Without a GUID, only the start command is accepted. Every outcome, including an
        /// exception, ends in PushResultToClint.
        /// </summary>
        private void ResolveCommandResult(string command, string processGUID, string elementID)
        {
            UpdatePanelExtenderEventArgs eventArgs;

            try
            {
                if (!string.IsNullOrEmpty(processGUID))
                {
                    HttpContext context = System.Web.HttpContext.Current;
                    eventArgs = _synchronizer.GetOperationState(context.Session.SessionID, processGUID);

                    // The get-state command sends back the stored state as it is.
                    if (command == Constants.cmd_GetState)
                    {
                    }
                    else if (command == Constants.cmd_CancelExecution)
                    {
                        // Abort is attempted only when a state exists for this GUID; a successful
                        // abort is reported as Error, which also clears the session's states
                        // below.
                        if (eventArgs.ExecutionResultState != ExecutionResultState.NotFound &&
                            _threadPool.AbortWorkRequest(new Guid(processGUID)))
                        {
                            eventArgs = new UpdatePanelExtenderEventArgs("Porcess aborted", eventArgs.StartExecutionTime, ExecutionResultState.Error);
                        }
                        else
                        {
                            // When the abort is not attempted or fails, the current state is kept
                            // and only the message changes.
                            eventArgs = new UpdatePanelExtenderEventArgs("Can't abort task", eventArgs.StartExecutionTime, eventArgs.ExecutionResultState);
                        }
                    }
                    else
                    {
                        eventArgs = new UpdatePanelExtenderEventArgs("Command is not supported", eventArgs.StartExecutionTime, ExecutionResultState.Error);
                    }

                    // Missing or terminal states other than Successed are cleared at once; a
                    // Successed state is kept, so the next postback's ProcessServerMethods can
                    // still read it and raise ExecutionComplete.
                    if (eventArgs.ExecutionResultState == ExecutionResultState.Error ||
                        eventArgs.ExecutionResultState == ExecutionResultState.Canceled ||
                        eventArgs.ExecutionResultState == ExecutionResultState.NotFound)
                    {
                        _synchronizer.ClearOperationStates(context.Session.SessionID);
                    }
                }
                else
                {
                    if (command == Constants.cmd_StartExecution)
                    {
                        // ReserveLongOperation resolves GetExecutorMethod on the page, so this
                        // branch only succeeds when that property names a usable page method.
                        if (ReserveLongOperation())
                        {
                            // The new GUID travels in ExecutionResult with the Started state, so
                            // the client can use it for its later poll and cancel requests.
                            eventArgs = new UpdatePanelExtenderEventArgs(this._startedProcessGUID, DateTime.Now, ExecutionResultState.Started);
                        }
                        else
                        {
                            eventArgs = new UpdatePanelExtenderEventArgs("An error hase occured when starting process", DateTime.Now, ExecutionResultState.Error);
                        }
                    }
                    else
                    {
                        eventArgs = new UpdatePanelExtenderEventArgs("processGUID can not be empty", DateTime.Now, ExecutionResultState.Error);
                    }
                }
            }
            catch (Exception exc)
            {
                // Exceptions, including ones thrown by the page's executor method, become an Error
                // reply carrying the message and stack trace.
                eventArgs = new UpdatePanelExtenderEventArgs(exc.Message + " " + exc.StackTrace, DateTime.Now, ExecutionResultState.Error);
            }
            PushResultToClint(eventArgs, elementID);
        }



        /// <summary>
        /// Повернути серверному асинхронному запиту результат виконання обробника, коли дана операція запущена не з кліенського java скрипту.
        /// </summary>
        /// <param name="context"></param>
        /// <param name="processGUID"></param>
        private static readonly JavaScriptSerializer _serializer = new JavaScriptSerializer();
        private static void PushResultToClint(UpdatePanelExtenderEventArgs e, string elementID)
        {
            // Only Error and Started replies carry text; for other states the result is blanked,
            // so a successful result is not sent through this path.
            string execRes = (e.ExecutionResultState == ExecutionResultState.Error || e.ExecutionResultState == ExecutionResultState.Started) ? e.ExecutionResult : "";
            UpdatePanelExtenderEventArgs args = new UpdatePanelExtenderEventArgs(execRes, e.StartExecutionTime, e.ExecutionResultState);

            string messageToClient = _serializer.Serialize(args);
            var response = System.Web.HttpContext.Current.Response;
            TextWriter writer = response.Output;
            // Clears any output buffered so far, so the reply holds only this document; the
            // serialized state sits in a div whose id is the attribute-encoded element ID.
            response.ClearContent();
            writer.Write("<!DOCTYPE html PUBLIC \"-//W3C//DTD XHTML 1.0 Transitional//EN\" \"http://www.w3.org/TR/xhtml1/DTD/xhtml1-transitional.dtd\">\r\n"+
                "<html xmlns=\"http://www.w3.org/1999/xhtml\"><head><title></title></head><body><div id='" + HttpUtility.HtmlAttributeEncode(elementID) + "'>");
            writer.Write(messageToClient);
            writer.Write("</div></body></html>");
            // Response.End stops processing the rest of the page for this request, which is why
            // command requests never reach the normal life cycle.
            response.End();
        }


        /// <summary>
        /// Query-string keys and command values. The command value is compared with these strings
        /// by ordinal equality; the GUID and element-ID keys carry the operation and the div ID for
        /// the reply.
        /// </summary>
        private static class Constants
        {
            static readonly public string cmd_GetState = "upegs";
            static readonly public string cmd_CancelExecution = "upece";
            static readonly public string cmd_StartExecution = "upse";
            // client parameters
            static readonly public string UpdatePanelExtenderProcessGUIDKey = "upeGUID";
            static readonly public string UpdatePanelExtenderCommandKey = "upec";
            static readonly public string UpdatePanelExtenderElementID = "elemid";
        }

        /// <summary>
        /// Client function for starting execution.
        /// </summary>
        public string GetClientStartScript()
        {
            // The returned script finds the client behavior by ClientID, so it only works after
            // the extender's behavior has been created on the page.
            return   "$find('" + this.ClientID + "').ClientStartExecution();";
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// Знаходмить метод для отримання аргументів та повертає його делегат.
        /// </summary>
        /// <param name="owner"></param>
        /// <param name="methodName"></param>
        /// <returns></returns>
        private static GetExecutorDelegate ResolveGetExecutorMethod(object owner, string methodName)
        {
            // A null or empty name yields null, which the parameterless ReserveLongOperation turns
            // into false.
            if (string.IsNullOrEmpty(methodName))
                return null;

            Type ownerType = owner.GetType();
            // FlattenHierarchy adds public static methods of base types; public instance methods
            // of base types are returned anyway.
            MethodInfo[] methods = ownerType.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.Static | BindingFlags.FlattenHierarchy);

            GetExecutorDelegate dele = null;
            if (methods != null)
            {
                // The first non-generic method whose name matches case-insensitively wins, in
                // GetMethods order; the loop stops at it even when other overloads exist.
                for (int i = 0; i < methods.Length; i++)
                    if (string.Equals(methodName, methods[i].Name, StringComparison.OrdinalIgnoreCase) && !methods[i].IsGenericMethodDefinition)
                    {
                        try
                        {
                            // Because throwOnBindFailure is true, a signature that does not fit
                            // GetExecutorDelegate throws here, and that failure is wrapped with
                            // the message below.
                            dele = (GetExecutorDelegate)Delegate.CreateDelegate(typeof(GetExecutorDelegate), owner, methods[i], true);
                        }
                        catch (Exception ex)
                        {
                            throw new Exception("Method 'GetExecutorMethod' must be compareble with getExecutorDelegate delegate", ex);
                        }
                        break;
                    }
            }
            return dele;
        }

        /// <summary>
        /// Знайти контролі типу <see cref="T"/> - тобто колекціеш контролів будуть мати тип <see cref="T"/>
        /// 
        /// </summary>
        /// <typeparam name="T">Тип контрола, що буде знайдено. Обидва типи шуканого  - шукаємого контролу мають бути рівні</typeparam>
        /// <param name="control"></param>
        /// <returns></returns>
        private List<T> FindChilds<T>(Control control) where T : class
        {
            List<T> res = new List<T>();
            for (int i = 0; i < control.Controls.Count; i++)
            {
                T contr = control.Controls[i] as T;
                if (contr != null)
                {
                    res.Add(contr);
                }
            }
            return res;
        }

        private List<T> FindControls<T>(Control firstChiled) where T : class
        {
            List<T> res = new List<T>();
            // Starts at the parent, not at the control itself, and walks up to the root. The
            // result is the siblings of the control and of each of its ancestors, never its
            // descendants. An UpdatePanelAnimationExtender placed next to the UpdatePanel is found
            // as a child of the panel's parent.
            for (Control contr = firstChiled.Parent; contr !=null; contr = contr.Parent)
            {
                res.AddRange(FindChilds<T>(contr)); //найти все контролы, перебирая всі контролы, що є в контенері
            }
            return res;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Зарезерувати виконання операції на довгий термін.
        /// Запускає асинхронний запит проти серверного потоку
        /// </summary>
        /// <param name="executor">Обєкт, що сповіщає серверу готовність до заніття потоку та лишає ключ операції. В імплементації інтерфейсу можна перепризначати модель операцій. </param>
        /// <returns>Повертає <value>true</value> якщо метод запущено, інакше <value>false</value>. Наприклад якщо метод запущено.</returns>
        public bool ReserveLongOperation(IOperationExecutor executor)
        {
            // Returns false if this instance already started an operation or consumed a finished
            // one during the current request, or if the executor is null.
            if (_serverMethodCalledWithFinishedState || _isExecutionWasStarted)
            return false;
            
            if (executor != null)
            {
                _isExecutionWasStarted = true;
                _serverMethodCalledWithFinishedState = false;
                WorkReuestWrapper request = new WorkReuestWrapper(executor, _synchronizer, this.Context.Session.SessionID);
                // The GUID comes from the work request itself, so the ID the client polls with
                // equals the ID the pool uses for AbortWorkRequest.
                _startedProcessGUID = request.WorkRequestID.ToString();

                // set initial operation states
                _synchronizer.SetOperationState(this.Context.Session.SessionID, _startedProcessGUID, new UpdatePanelExtenderEventArgs("", DateTime.Now, ExecutionResultState.Undefined));
                // The initial Undefined state is stored before posting, so a poll arriving before
                // DelegateWrapper runs finds a state instead of NotFound.
                _threadPool.PostRequest(request);

                return true;
            }
            return false;
        }

        /// <summary>
        /// Зарезерувати виконання операції на довгий термін.
        /// Запускає асинхронний запит проти серверного потоку
        /// </summary>
        /// <note>Потрібно задати властивість <see cref="GetExecutorMethod"/> - ім'я методу сторінки, що повертає необхідний IOperationExecutor</note>
        /// <returns>Повертає <value>true</value> якщо метод запущено, інакше <value>false</value>. Наприклад якщо метод запущено.</returns>
        public bool ReserveLongOperation()
        {
            // Returns false when GetExecutorMethod is empty or matches no method; an exception
            // thrown by the page method itself propagates to the caller.
            GetExecutorDelegate dele = ResolveGetExecutorMethod(this.Page, GetExecutorMethod);
            if (dele != null)
            {
                IOperationExecutor exec = dele();
                return ReserveLongOperation(exec);
            }
            return false;
        }

        private UpdatePanelControlTrigger _trigger = null;
        /// <summary>
        /// Returns the panel's first trigger, in collection order, that is an AsyncPostBackTrigger
        /// or PostBackTrigger, or null. Only a non-null result is cached, so a null answer is
        /// computed again on the next call.
        /// </summary>
        protected UpdatePanelControlTrigger GetUpdatePanelTrigger()
        {
            if (_trigger != null)
                return _trigger;

            UpdatePanelControlTrigger res = null;
            PopulateUpdatePanel();
            if (_updatePanel != null)
            {
                if (_updatePanel.Triggers.Count > 0)
                {
                    for (int i = 0; i < _updatePanel.Triggers.Count; i++)
                    {
                        if (_updatePanel.Triggers[i] is AsyncPostBackTrigger)
                        {
                            res = (AsyncPostBackTrigger)_updatePanel.Triggers[i];
                            break;
                        }
                        if (_updatePanel.Triggers[i] is PostBackTrigger)
                        {
                            res = (PostBackTrigger)_updatePanel.Triggers[i];
                            break;
                        }
                    }
                }
            }
            _trigger = res;
            return res;
        }

        private string GetUpdatePanelRefreshFunction()
        {
            if (!string.IsNullOrEmpty(_updatePanelRefreshFunction))
                return _updatePanelRefreshFunction;

            ClientScriptManager manager = this.Page.ClientScript;
            // The default script posts back with the UpdatePanel itself as the target and an empty
            // argument.
            string scr = manager.GetPostBackEventReference(_updatePanel,"");
            UpdatePanelControlTrigger trigger = GetUpdatePanelTrigger();
            if (trigger != null)
            {
                // When a trigger exists, the postback is raised as if by the trigger's control,
                // looked up from this extender's naming container by the trigger's ControlID.
                Control cont = this.FindControl(trigger.ControlID);
                PostBackOptions opt = new PostBackOptions(cont, "");
                scr = manager.GetPostBackEventReference(opt, false);
            }
            _updatePanelRefreshFunction = scr;
            return scr;
        }

        protected void RegisterStartupScript(string key, string script)
        {
            // An empty key or script is ignored, which also drops the empty animation script that
            // OnPreRender can build.
            if (string.IsNullOrEmpty(key) || string.IsNullOrEmpty(script))
                return;

            ClientScriptManager manager = this.Page.ClientScript;
            ScriptManager scriptManager = ScriptManager.GetCurrent(this.Page);
            // With partial rendering, registration goes through ScriptManager against the
            // UpdatePanel, so the script also runs after an asynchronous postback that refreshes
            // that panel; otherwise it is registered once per key on the page.
            if (scriptManager != null && scriptManager.SupportsPartialRendering)
            {
                ScriptManager.RegisterStartupScript(_updatePanel, typeof(string), key, script, true);
            }
            else
            {
                if (!manager.IsStartupScriptRegistered(key))
                {
                    manager.RegisterStartupScript(typeof(string), key, script, true);
                }
            }
        }

        #endregion

        /// <summary>
        /// Works in three steps. A finished operation gets the hide-popup script and returns early.
        /// A started operation on postback gets a wait script with its GUID. Any postback then gets
        /// a script that stops the updating animation and plays the updated one for animation
        /// extenders on the same panel.
        /// </summary>
        protected override void OnPreRender(EventArgs e)
        {
            base.OnPreRender(e);
            PopulateUpdatePanel();
            string script;
            // method called with finished state, displaing result
            if (_serverMethodCalledWithFinishedState)
            {
                script = " if ($find('" + this.ClientID + "')){ $find('" + this.ClientID + "')._freeUpdatePanel() }";
                RegisterStartupScript("hidePopup", script);
                if (_updatePanel != null)
                {
                    // In Conditional mode the panel is refreshed explicitly, so the registered
                    // script goes out with this asynchronous response.
                    if (_updatePanel.UpdateMode == UpdatePanelUpdateMode.Conditional)
                    {
                        _updatePanel.Update();
                    }
                }
                return;
            }

            // processing is not finished yet.. restoring state
            if (_isExecutionWasStarted && Page.IsPostBack)
            {
                if (_updatePanel != null)
                {
                    script = " $find('" + this.ClientID + "').WaitForExecutionComplete('" + _startedProcessGUID + "'); ";
                    RegisterStartupScript("startWaiting", script);
                    if (_updatePanel.UpdateMode == UpdatePanelUpdateMode.Conditional)
                    {
                        _updatePanel.Update();
                    }
                }
            }
            // Hide animations
            if (Page.IsPostBack)
            {
                if (_updatePanel != null)
                {
                    // Search for update panel Aninamtion extenders
                    List<UpdatePanelAnimationExtender> extenders = FindControls<UpdatePanelAnimationExtender>(_updatePanel);
                    script = "";
                    for (int i = 0; i < extenders.Count; i++)
                    {
                        // Only animation extenders whose TargetControlID matches this extender's
                        // target are stopped, so animations of other panels keep running.
                        if (extenders[i].TargetControlID == this.TargetControlID)
                        {
                            script +=   "if ($find('" + extenders[i].ClientID + "')) $find('" + extenders[i].ClientID + "')._onUpdating.quit(); " +
                                        "if ($find('" + extenders[i].ClientID + "')) $find('" + extenders[i].ClientID + "')._onUpdated.play();";
                            if (_updatePanel.UpdateMode == UpdatePanelUpdateMode.Conditional)
                            {
                                _updatePanel.Update();
                            }
                        }
                    }
                    // A fresh GUID key keeps this registration from being skipped as a duplicate
                    // of an earlier one.
                    RegisterStartupScript(Guid.NewGuid().ToString(), script);
                }
            }
        }

        protected override void Render(HtmlTextWriter writer)
        {
            base.Render(writer);
        }

        /// <summary>
        /// Extends only the first ScriptBehaviorDescriptor returned by the base class, then stops.
        /// It relies on PopulatePopup having run at PreLoad for the built-in popup, label and
        /// cancel button references.
        /// </summary>
        protected override IEnumerable<ScriptDescriptor> GetScriptDescriptors(Control targetControl)
        {
            List<ScriptDescriptor> res = null;
            IEnumerable<ScriptDescriptor> baseScriptDescriptors = base.GetScriptDescriptors(targetControl);
            if (baseScriptDescriptors != null)
            {
                res = new List<ScriptDescriptor>(baseScriptDescriptors);
                for (int i = 0; i < res.Count; i++)
                {
                    if (res[i] is ScriptBehaviorDescriptor)
                    {
                        PopulateUpdatePanel();

                        ((ScriptBehaviorDescriptor)res[i]).AddProperty("postBackUrl", this.Page.Request.RawUrl);
                        ((ScriptBehaviorDescriptor)res[i]).AddProperty("formName", System.IO.Path.GetFileName(this.Page.Form.Name));
                        bool useCustomModalpopup = false;
                        if (!string.IsNullOrEmpty(ModalpopupID))
                        {
                            Control contr = this.FindControl(ModalpopupID) as ModalPopupExtender;
                            if (contr != null)
                            {
                                useCustomModalpopup = true;
                                ((ScriptBehaviorDescriptor)res[i]).AddComponentProperty("popup", contr.ClientID);
                            }
                        }

                        if (!useCustomModalpopup)
                        {
                            if (_modalPopup != null)
                            {
                                ((ScriptBehaviorDescriptor)res[i]).AddComponentProperty("popup", _modalPopup.ClientID);
                            }
                            if (_statusLabel != null)
                            {
                                ((ScriptBehaviorDescriptor)res[i]).AddElementProperty("processingLabel", _statusLabel.ClientID);
                            }
                            if (_cancelButton != null)
                            {
                                ((ScriptBehaviorDescriptor)res[i]).AddElementProperty("cancelButton", _cancelButton.ClientID);
                            }
                        }
                        if (_updatePanel != null)
                        {
                            ((ScriptBehaviorDescriptor)res[i]).AddElementProperty("updatepanel", _updatePanel.ClientID);
                        }
                        // The first animation extender with the same target becomes the behavior's
                        // animationextender component; any further matches are ignored.
                        List<UpdatePanelAnimationExtender> extenders = FindControls<UpdatePanelAnimationExtender>(_updatePanel);

                        for (int j = 0; j < extenders.Count; j++)
                        {
                            if (extenders[j].TargetControlID == this.TargetControlID)
                            {
                                ((ScriptBehaviorDescriptor)res[i]).AddComponentProperty("animationextender", extenders[j].ClientID);
                                break;
                            }
                        }

                        string scr = GetUpdatePanelRefreshFunction();
                        ((ScriptBehaviorDescriptor)res[i]).AddProperty("updatePanelRefreshFunction", scr);

                        // An operation started during a first GET is handed to the client as JSON
                        // with the GUID and the refresh script, so waiting begins when the page
                        // loads.
                        if (_isExecutionWasStarted && !this.Page.IsPostBack && !_serverMethodCalledWithFinishedState)
                        {
                            if (_updatePanel != null)
                            {
                                var val = new { guid = _startedProcessGUID, scr = scr };
                                string startUpOperation = _serializer.Serialize(val);
                                ((ScriptBehaviorDescriptor)res[i]).AddProperty("startUpOperation", startUpOperation);
                            }
                        }
                        else
                        {
                            // After a finished result has been consumed, startUpOperation is sent
                            // as the string null, so no waiting is resumed.
                            if (_serverMethodCalledWithFinishedState == true)
                            {
                                ((ScriptBehaviorDescriptor)res[i]).AddProperty("startUpOperation", "null");
                            }
                        }
                        break;
                    }
                }
            }
            return res;
        }

        private void PopulateUpdatePanel()
        {
            // Resolves TargetControlID lazily; if the control is not an UpdatePanel the field
            // stays null and the lookup is retried on each call.
            if (_updatePanel == null)
            {
                if (!string.IsNullOrEmpty(this.TargetControlID))
                {
                    UpdatePanel panel = this.FindControl(this.TargetControlID) as UpdatePanel;
                    if (panel != null)
                    {
                        _updatePanel = panel;
                    }
                }
            }
        }


        /// <summary>
        /// Builds the default wait dialog once per instance. It is a hidden panel with a header, a
        /// throbber, a status label and a cancel button, shown by a ModalPopupExtender whose cancel
        /// script calls the client behavior's CanelExecution.
        /// </summary>
        protected void PopulatePopup()
        {
            if (_popupPanel != null)
                return;

            _popupPanel = new Panel();
            // The panel is added to the extender's parent, so it becomes a sibling of the extender
            // and shares its naming container; the short IDs must therefore be unique within that
            // container.
            this.Parent.Controls.Add(_popupPanel);
            _popupPanel.ID = "ppp";
            _popupPanel.Style["display"] = "none";
            _popupPanel.Style[HtmlTextWriterStyle.TextAlign] = "center";
            _popupPanel.Style[HtmlTextWriterStyle.VerticalAlign] = "middle";
            _popupPanel.Width = new Unit("200px");
            _popupPanel.Height = new Unit("100px");
            _popupPanel.Style[HtmlTextWriterStyle.BackgroundColor] = "white";
            _popupPanel.Style[HtmlTextWriterStyle.BorderWidth] = "3px";
            _popupPanel.Style[HtmlTextWriterStyle.BorderColor] = "Gray";

            Table table = new Table();
            _popupPanel.Controls.Add(table);
            table.ID = "pct";
            table.Width = new Unit("100%");
            table.Height = new Unit("100%");
            table.BorderWidth = new Unit("1px");

            table.Rows.Add(new TableRow());
            // header
            table.Rows[0].Cells.Add(new TableCell());
            table.Rows[0].Cells[0].ColumnSpan = 2;
            table.Rows[0].Cells[0].Text = "Зачекайте";
            table.Rows[0].Cells[0].BackColor = System.Drawing.ColorTranslator.FromHtml("#DBE5F1");
            // end header
            // throbber and status
            table.Rows.Add(new TableRow());
            table.Rows[1].Height = new Unit("32px");
            table.Rows[1].Cells.Add(new TableCell());
            table.Rows[1].Cells[0].Width = new Unit("18px");
            table.Rows[1].Cells[0].VerticalAlign = VerticalAlign.Top;
            table.Rows[1].Cells.Add(new TableCell());
            table.Rows[1].Cells[1].VerticalAlign = VerticalAlign.Top;
            _customTrobber = new Image();
            table.Rows[1].Cells[0].Controls.Add(_customTrobber);
            _customTrobber.ID = "ppt";
            // The throbber image is served as an embedded web resource of this assembly rather
            // than a file on the site.
            _customTrobber.ImageUrl = this.Page.ClientScript.GetWebResourceUrl(typeof(UpdatePanelExtender), "ControlToolkitExtended.LongOperations.loading2.gif");

            _statusLabel = new Label();
            table.Rows[1].Cells[1].Controls.Add(_statusLabel);
            _statusLabel.ID = "ppsl";

            // end of throbber and status
            // button
            table.Rows.Add(new TableRow());
            table.Rows[2].Cells.Add(new TableCell());
            table.Rows[2].Cells[0].ColumnSpan = 2;
            table.Rows[2].Cells[0].HorizontalAlign = HorizontalAlign.Right;
            _cancelButton = new Button();
            table.Rows[2].Cells[0].Controls.Add(_cancelButton);
            _cancelButton.ID = "ceb";
            _cancelButton.Text = "Відмінити виконання";
            // end of button
            _modalPopup = new ModalPopupExtender();
            // The popup extender is a child of this extender, so its ClientID is what
            // GetScriptDescriptors passes as the popup component.
            this.Controls.Add(_modalPopup);
            _modalPopup.ID = "mpp";
            // The panel serves as both target and popup, so no visible control opens the popup;
            // only the client behavior shows it.
            _modalPopup.TargetControlID = _popupPanel.ID;
            _modalPopup.PopupControlID = _popupPanel.ID;
            _modalPopup.RepositionMode = ModalPopupRepositionMode.RepositionOnWindowResizeAndScroll;
            _modalPopup.DropShadow = false;
            _modalPopup.CancelControlID = _cancelButton.ID;
            _modalPopup.OnCancelScript = "$find('" + this.ClientID + "').CanelExecution();";
            
            // The background CSS class is defined in the stylesheet registered by the
            // ClientCssResource attribute.
            _modalPopup.BackgroundCssClass = "ajax_UpdatePanelExtender_modalpopup_bg";
        }
    }
}
