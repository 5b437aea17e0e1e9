// Does the runtime's part for the screen handlers named on the command line: creates each by its
// class name from ScreenLinkHandlers.dll, as the runtime's screen launcher would, and walks one
// visit of its screen through IIlboCallOut, IILBO and IContext, printing what each call answers.
// Arguments of the form name=value are data items that the walk sets and reads back.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using Plf.Ramco.WebCallout.Interface;
using Ramco.VW.RT.Web.Core;

namespace RuntimeExample
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            // Splitting with a count of 2 keeps everything after the first '=' in the value, so
            // "note=a=b" gives the name "note" and the value "a=b". Every entry has exactly two
            // elements because only arguments containing '=' get here.
            List<string[]> dataItems = args.Where(a => a.Contains("=")).Select(a => a.Split(new[] { '=' }, 2)).ToList();
            // With no data items given, one default pair is walked so the data-item hooks and
            // calls still run.
            if (dataItems.Count == 0)
                dataItems.Add(new[] { "customer", "C001" });
            // Every argument without '=' counts as a handler name; a repeated name is kept and
            // gets its own visit.
            string[] names = args.Where(a => !a.Contains("=")).ToArray();

            Assembly handlers = Assembly.Load("ScreenLinkHandlers");
            // Known names are simple type names of every type in the assembly assignable to IILBO.
            // They are sorted only for the usage line.
            string[] known = handlers.GetTypes().Where(t => typeof(IILBO).IsAssignableFrom(t)).Select(t => t.Name).OrderBy(n => n).ToArray();
            // Names are compared with ordinary string equality, so a handler name must match the
            // type name's case exactly.
            string[] unknown = names.Where(n => !known.Contains(n)).ToArray();
            // An empty name list and unknown names both end in the usage line; with no names the
            // loop above prints nothing.
            if (names.Length == 0 || unknown.Length > 0)
            {
                foreach (string name in unknown)
                    Console.Error.WriteLine("'" + name + "' is not a screen handler in ScreenLinkHandlers.dll.");
                Console.Error.WriteLine("Usage: RuntimeExample.exe <handler>... [dataitem=value]...; handlers: " + string.Join(", ", known));
                return 1;
            }

            foreach (string name in names)
            {
                // Each handler gets its own session manager, so messages from one visit never
                // appear under the next.
                var objSessionMgr = new SessionManager();
                // HttpContext.Current is replaced before every visit and points at the new
                // manager's session.
                UseSession(objSessionMgr);
                // The type is looked up by its name inside the ScreenLinkHandlers namespace and
                // built with its parameterless constructor. The walk runs to the end before any
                // messages are read.
                new ScreenVisit(name, handlers.CreateInstance("ScreenLinkHandlers." + name), objSessionMgr).Walk(dataItems);
                // The message object is cast to Message to read its list. Each entry is a string
                // array, printed joined with " | ".
                List<string[]> messages = ((Message)objSessionMgr.GetMessageObject()).Messages;
                if (messages.Count == 0)
                    Console.WriteLine(name + " messages: none");
                foreach (string[] message in messages)
                    Console.WriteLine(name + " message: " + string.Join(" | ", message));
            }
            return 0;
        }

        // Sets up HttpContext.Current with a session that holds the session manager under
        // "SessionManager", where FillMessageObject looks for it.
        private static void UseSession(ISessionManager objSessionMgr)
        {
            // The request has an empty file name and query on a localhost URL. The response writes
            // into a StringWriter that nothing reads.
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // This is an in-process, cookie-based, new, writable session with a 20-minute timeout
            // and the id "session".
            var session = new HttpSessionStateContainer("session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            // Attaching the container is what makes context.Session return it; the next line
            // depends on that.
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Session["SessionManager"] = objSessionMgr;
            HttpContext.Current = context;
        }
    }

    // One visit of a screen, in the runtime's order, with the Dictionary form of the hooks.
    internal class ScreenVisit
    {
        private readonly string sHandler;
        private readonly IILBO screen;
        private readonly IContext context;
        private readonly IIlboCallOut callOut;
        /// <summary>
        /// These five fields are passed by ref to hooks, so a hook may replace them, and the
        /// replacement is what every later hook in the same visit receives. IHandler and IDBroker
        /// start null and stay null unless a hook sets them.
        /// </summary>
        private ISessionManager ISManager;
        private IContext ISMContext;
        private IMessage IMsg;
        private IScreenObjectLauncher IHandler;
        private IDataBroker IDBroker;
        /// <summary>
        /// This dictionary is handed by ref to nearly every hook, carrying state from the first
        /// launch hook to the last context hook. A hook may even swap in a new dictionary.
        /// </summary>
        private Dictionary<string, object> htContextItems = new Dictionary<string, object>();

        /// <summary>
        /// All three casts are on the same object, and each throws InvalidCastException if the
        /// handler lacks that interface.
        /// </summary>
        public ScreenVisit(string sHandler, object handler, ISessionManager objSessionMgr)
        {
            this.sHandler = sHandler;
            screen = (IILBO)handler;
            context = (IContext)handler;
            callOut = (IIlboCallOut)handler;
            ISManager = objSessionMgr;
            // ISMContext starts as the handler itself. A hook can swap it, while the context field
            // keeps the handler for the direct IContext calls.
            ISMContext = context;
            // The message object is taken once from the session manager; Program reads the
            // messages back through that same manager.
            IMsg = objSessionMgr.GetMessageObject();
        }

        /// <summary>
        /// The phases share htContextItems and the ref fields, so their order decides what each
        /// hook sees from the earlier ones.
        /// </summary>
        public void Walk(List<string[]> dataItems)
        {
            Launch();
            Screen(dataItems);
            Task();
            Context();
        }

        /// <summary>
        /// Only hooks run here, no IILBO member. Hooks that return something print their answer,
        /// and void hooks print "done".
        /// </summary>
        private void Launch()
        {
            Print("Constructor_Start", callOut.Constructor_Start(ref htContextItems));
            callOut.InitializeControls_Start(ref htContextItems);
            Print("InitializeControls_Start");
            callOut.InitializeControls_End(ref htContextItems);
            Print("InitializeControls_End");
            Print("Constructor_After_InitializeControls", callOut.Constructor_After_InitializeControls(ref htContextItems));
            callOut.AddViewInfo_Start(ref htContextItems);
            Print("AddViewInfo_Start");
            callOut.AddViewInfo_After_Context(ref htContextItems, ref ISManager, ref ISMContext);
            Print("AddViewInfo_After_Context");
            callOut.AddViewInfo_End(ref htContextItems, ref ISManager, ref ISMContext);
            Print("AddViewInfo_End");
            Print("Constructor_After_AddViewInfo", callOut.Constructor_After_AddViewInfo(ref htContextItems));
            Print("Constructor_End", callOut.Constructor_End(ref htContextItems));
        }

        /// <summary>
        /// The tab name and node go by ref, so GetScreenData_Start may change the tab or replace
        /// the node before the screen reads them. GetScreenData_End then sees whatever the screen
        /// got.
        /// </summary>
        private void Screen(List<string[]> dataItems)
        {
            string sTabName = "main";
            // The element belongs to a throwaway document and is never appended, so the screen
            // receives an empty, parentless node.
            XmlNode nodeScreenInfo = new XmlDocument().CreateElement("screen");
            callOut.GetScreenData_Start(ref sTabName, ref nodeScreenInfo, ref htContextItems);
            Print("GetScreenData_Start");
            screen.GetScreenData(sTabName, nodeScreenInfo);
            Print("GetScreenData");
            callOut.GetScreenData_End(ref sTabName, ref nodeScreenInfo, ref htContextItems);
            Print("GetScreenData_End");

            foreach (string[] dataItem in dataItems)
            {
                // The link id, name, value and instance are set fresh for each pair. Hooks may
                // rewrite them by ref before the IILBO calls, and the printed labels show the
                // rewritten values. For "customer=C001" with hooks that change nothing, the calls
                // are SetDataItem("customer", 1, "C001") and then GetDataItem("customer", 1).
                string sLinkID = "";
                string sDataItemName = dataItem[0];
                string sValue = dataItem[1];
                long nInstance = 1;
                Print("GetDataItemInstances_Start", callOut.GetDataItemInstances_Start(ref sLinkID, ref sDataItemName, ref htContextItems));
                Print("GetDataItemInstances(\"" + sDataItemName + "\")", screen.GetDataItemInstances(sLinkID, sDataItemName));
                Print("GetDataItemInstances_End", callOut.GetDataItemInstances_End(ref sLinkID, ref sDataItemName, ref htContextItems));
                callOut.SetDataItem_Start(ref sLinkID, ref sDataItemName, ref nInstance, ref sValue, ref htContextItems);
                Print("SetDataItem_Start");
                screen.SetDataItem(sLinkID, sDataItemName, nInstance, sValue);
                Print("SetDataItem(\"" + sDataItemName + "\", " + nInstance + ", \"" + sValue + "\")");
                callOut.SetDataItem_End(ref sLinkID, ref sDataItemName, ref nInstance, ref sValue, ref htContextItems);
                Print("SetDataItem_End");
                Print("GetDataItem_Start", callOut.GetDataItem_Start(ref sLinkID, ref sDataItemName, ref nInstance, ref htContextItems));
                Print("GetDataItem(\"" + sDataItemName + "\", " + nInstance + ")", screen.GetDataItem(sLinkID, sDataItemName, nInstance));
                Print("GetDataItem_End", callOut.GetDataItem_End(ref sLinkID, ref sDataItemName, ref nInstance, ref htContextItems));
            }

            string sControlID = "btnSubmit";
            // By ref, the hook can redirect which control GetControl looks up.
            Print("GetControl_Start", callOut.GetControl_Start(ref htContextItems, ref sControlID));
            Print("GetControl(\"" + sControlID + "\")", screen.GetControl(sControlID));
            Print("GetControl_End", callOut.GetControl_End(ref htContextItems, ref sControlID));
            string sVariable = "user";
            // The hook may rename the variable before screen.GetVariable reads it; the label shows
            // the name actually read.
            Print("GetVariable hook", callOut.GetVariable(ref sVariable, ref htContextItems));
            Print("GetVariable(\"" + sVariable + "\")", screen.GetVariable(sVariable));
        }

        private void Task()
        {
            Print("PreProcess1_Start", callOut.PreProcess1_Start(ref htContextItems));
            Print("PreProcess1", screen.PreProcess1());
            Print("PreProcess1_End", callOut.PreProcess1_End(ref htContextItems));
            Print("PreProcess2_Start", callOut.PreProcess2_Start(ref htContextItems));
            Print("PreProcess2", screen.PreProcess2());
            Print("PreProcess2_After_ExecuteService", callOut.PreProcess2_After_ExecuteService(ref htContextItems));
            Print("PreProcess2_End", callOut.PreProcess2_End(ref htContextItems));
            Print("PreProcess3_Start", callOut.PreProcess3_Start(ref htContextItems));
            Print("PreProcess3", screen.PreProcess3());
            Print("PreProcess3_After_ExecuteService", callOut.PreProcess3_After_ExecuteService(ref htContextItems));
            Print("PreProcess3_End", callOut.PreProcess3_End(ref htContextItems));

            // sTargetURL is an out parameter, so each call must assign it. Each printed URL is
            // from that call alone.
            string sControlID = "btnSubmit", sEventName = "click", sEventDetails = "", sTargetURL;
            string sServiceName = "submit";
            // bServiceResult starts true and goes by ref, so PerformTask_After_ExecuteService can
            // change what PerformTask_End receives.
            bool bServiceResult = true;
            PrintTask("PerformTask_Start", callOut.PerformTask_Start(sControlID, sEventName, sEventDetails, out sTargetURL, ref htContextItems), sTargetURL);
            PrintTask("PerformTask_After_Context", callOut.PerformTask_After_Context(sControlID, sEventName, sEventDetails, out sTargetURL,
                ref htContextItems, ref ISMContext, ref ISManager, ref IMsg, ref IHandler, ref IDBroker), sTargetURL);
            PrintTask("PerformTask_Before_ExecuteService", callOut.PerformTask_Before_ExecuteService(sControlID, sEventName, sEventDetails, out sTargetURL,
                ref htContextItems, ref ISMContext, ref ISManager, ref IMsg, ref IHandler, ref IDBroker), sTargetURL);
            // The service hooks are called directly by the walk, not by the screen, and the End
            // hook sees any name the Start hook set.
            Print("ExecuteService_Start(\"" + sServiceName + "\")", callOut.ExecuteService_Start(ref sServiceName));
            Print("ExecuteService_End(\"" + sServiceName + "\")", callOut.ExecuteService_End(ref sServiceName));
            PrintTask("PerformTask_After_ExecuteService", callOut.PerformTask_After_ExecuteService(sControlID, sEventName, sEventDetails, out sTargetURL,
                ref htContextItems, ref ISMContext, ref ISManager, ref IMsg, ref IHandler, ref IDBroker, ref bServiceResult), sTargetURL);
            // The screen's own PerformTask runs after the After_ExecuteService hook and before
            // PerformTask_End.
            PrintTask("PerformTask", screen.PerformTask(sControlID, sEventName, sEventDetails, out sTargetURL), sTargetURL);
            PrintTask("PerformTask_End", callOut.PerformTask_End(sControlID, sEventName, sEventDetails, out sTargetURL,
                ref htContextItems, ref ISMContext, ref ISManager, ref IMsg, ref IHandler, ref IDBroker, ref bServiceResult), sTargetURL);

            string sTabName = "main", sTaskName = "submit";
            // A fresh empty node is used here, separate from the one in Screen.
            XmlNode nodeScreenInfo = new XmlDocument().CreateElement("screen");
            callOut.UpdateScreenData_Start(ref sTabName, ref nodeScreenInfo, ref htContextItems);
            Print("UpdateScreenData_Start");
            callOut.UpdateScreenData_Inside_SelectCase_TabName(ref sTabName, ref nodeScreenInfo, ref htContextItems);
            Print("UpdateScreenData_Inside_SelectCase_TabName");
            screen.UpdateScreenData(sTabName, nodeScreenInfo);
            Print("UpdateScreenData");
            callOut.UpdateScreenData_End(ref sTabName, ref nodeScreenInfo, ref htContextItems);
            Print("UpdateScreenData_End");
            // GetTaskData gets the tab name as the UpdateScreenData hooks left it, and the same
            // node the update used.
            screen.GetTaskData(sTabName, sTaskName, nodeScreenInfo);
            Print("GetTaskData");
            Print("GetDisplayURL", screen.GetDisplayURL(sTabName));
        }

        private void Context()
        {
            string sContextName = "company";
            // The value is typed object so the by-ref hooks can replace it with any type; the
            // label prints it through its ToString.
            object sContextValue = "RAMCO";
            callOut.SetContextValue_Start(ref sContextName, ref sContextValue, ref htContextItems);
            Print("SetContextValue_Start");
            context.SetContextValue(sContextName, sContextValue);
            Print("SetContextValue(\"" + sContextName + "\", \"" + sContextValue + "\")");
            callOut.SetContextValue_End(ref sContextName, ref sContextValue, ref htContextItems);
            Print("SetContextValue_End");
            Print("GetContextValue_Start", callOut.GetContextValue_Start(ref sContextName, ref htContextItems));
            Print("GetContextValue(\"" + sContextName + "\")", context.GetContextValue(sContextName));
            Print("GetContextValue_End", callOut.GetContextValue_End(ref sContextName, ref htContextItems));
            // ResetControls is the last call of the visit, after the context value has been set
            // and read.
            screen.ResetControls();
            Print("ResetControls");
        }

        private void Print(string sCall)
        {
            Console.WriteLine(sHandler + " " + sCall + " -> done");
        }

        private void Print(string sCall, object answer)
        {
            Console.WriteLine(sHandler + " " + sCall + " -> " + Show(answer));
        }

        private void PrintTask(string sCall, bool answer, string sTargetURL)
        {
            Console.WriteLine(sHandler + " " + sCall + " -> " + answer + ", target URL " + Show(sTargetURL));
        }

        /// <summary>
        /// A null answer prints as null and a string is quoted, so an empty string shows as "".
        /// Anything else uses ToString, so a bool prints as True or False.
        /// </summary>
        private static string Show(object answer)
        {
            return answer == null ? "null" : answer is string ? "\"" + answer + "\"" : answer.ToString();
        }
    }
}
