/*
 * Four handler classes are loaded by name from the ScreenLinkHandlers assembly and checked through
 * IILBO, IContext, IIlboCallOut and reflection. The checks require answers that let the runtime
 * continue: true for bool, "" for strings and out values, 1 for counts, and null otherwise. Every
 * theory gets the same handler names from Handlers. Only the two FillMessageObject tests install
 * an HttpContext with an in-process session through UseSession, because they expect the handler to
 * find its session manager there.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.SessionState;
using System.Xml;
using Plf.Ramco.WebCallout.Interface;
using Ramco.VW.RT.Web.Core;
using Xunit;

namespace ScreenLinkHandlers.Tests
{
    // Each handler is created by its class name from ScreenLinkHandlers.dll, as the runtime creates
    // it, and called through the runtime's interfaces.
    public class ScreenLinkHandlersTests
    {
        /// <summary>
        /// Names are given without namespace; Create prefixes "ScreenLinkHandlers.".
        /// </summary>
        public static readonly TheoryData<string> Handlers = new TheoryData<string>
        {
            "cmplvwfaadl4", "cmplvwfaent", "IlboScreenHandler", "ScreenIlboHandler"
        };

        private static object Create(string sHandler)
        {
            // CreateInstance yields null for an unknown type name, so a missing handler shows up
            // later as a null reference in the test.
            return Assembly.Load("ScreenLinkHandlers").CreateInstance("ScreenLinkHandlers." + sHandler);
        }

        // Sets up HttpContext.Current with a session; the session manager, when given, is put
        // under "SessionManager" as the runtime puts it.
        private static void UseSession(ISessionManager objSessionMgr)
        {
            // Empty file name and query, with output going to a discarded StringWriter; this is
            // just enough request for a context that carries a session.
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(new StringWriter()));
            // The arguments are a 20-minute timeout, a new session, cookie mode, in-process
            // storage and a writable session.
            var session = new HttpSessionStateContainer("session", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            // With null the key stays unset, which the test for a missing session manager relies
            // on.
            if (objSessionMgr != null)
                context.Session["SessionManager"] = objSessionMgr;
            // HttpContext.Current is replaced by each test that calls UseSession.
            HttpContext.Current = context;
        }

        private static XmlNode ScreenInfo()
        {
            // Each call returns a new, detached element.
            return new XmlDocument().CreateElement("screen");
        }

        [Theory, MemberData(nameof(Handlers))]
        public void ScreenAnswersLetTheRuntimeGoOn(string sHandler)
        {
            var screen = (IILBO)Create(sHandler);

            Assert.Null(screen.GetControl("btnSave"));
            Assert.Equal("", screen.GetDataItem("link", "customer", 1));
            Assert.Equal(1, screen.GetDataItemInstances("link", "customer"));
            Assert.Null(screen.GetVariable("user"));
            // The out URL must also come back empty.
            Assert.True(screen.PerformTask("btnSave", "click", "", out string sTargetURL));
            Assert.Equal("", sTargetURL);
            Assert.True(screen.PreProcess1());
            Assert.True(screen.PreProcess2());
            Assert.True(screen.PreProcess3());
            Assert.Equal("", screen.GetDisplayURL("main"));
            screen.SetDataItem("link", "customer", 1, "C001");
            screen.UpdateScreenData("main", ScreenInfo());
            screen.GetScreenData("main", ScreenInfo());
            screen.GetTaskData("main", "save", ScreenInfo());
            screen.ResetControls();
        }

        [Theory, MemberData(nameof(Handlers))]
        public void ContextValueIsTrueAfterItIsSet(string sHandler)
        {
            var context = (IContext)Create(sHandler);

            context.SetContextValue("company", "RAMCO");

            // A string was stored, yet the getter must answer the bool true, so the handlers are
            // not expected to keep context values.
            Assert.Equal(true, context.GetContextValue("company"));
        }

        [Theory, MemberData(nameof(Handlers))]
        public void EveryCallOutHookLetsTheRuntimeGoOn(string sHandler)
        {
            object handler = Create(sHandler);

            // Invoking an interface MethodInfo dispatches to the handler's implementation; a
            // handler that doesn't implement IIlboCallOut makes Invoke throw.
            foreach (MethodInfo hook in typeof(IIlboCallOut).GetMethods())
            {
                ParameterInfo[] parameters = hook.GetParameters();
                // Ref and out parameters have ByRef types, so the element type picks the argument;
                // Invoke writes out values back into args.
                object[] args = parameters.Select(p => Argument(p.ParameterType.IsByRef ? p.ParameterType.GetElementType() : p.ParameterType)).ToArray();

                object answer = hook.Invoke(handler, args);

                // Void hooks return null from Invoke and fall to the last branch.
                if (hook.ReturnType == typeof(bool))
                    Assert.True((bool)answer, hook.ToString());
                else if (hook.ReturnType == typeof(string))
                    Assert.True("".Equals(answer), hook.ToString());
                else if (hook.ReturnType == typeof(long))
                    Assert.True(1L.Equals(answer), hook.ToString());
                else
                    Assert.True(answer == null, hook.ToString());
                // Out values are read from args after the call.
                foreach (ParameterInfo target in parameters.Where(p => p.IsOut))
                    Assert.True("".Equals(args[target.Position]), hook.ToString());
            }
        }

        /// <summary>
        /// Any type not listed, such as an interface parameter, gets null.
        /// </summary>
        private static object Argument(Type type)
        {
            if (type == typeof(Dictionary<string, object>)) return new Dictionary<string, object>();
            if (type == typeof(Hashtable)) return new Hashtable();
            if (type == typeof(string)) return "main";
            if (type == typeof(long)) return 1L;
            if (type == typeof(bool)) return true;
            if (type == typeof(XmlNode)) return ScreenInfo();
            if (type == typeof(Exception)) return new Exception("service failed");
            return null;
        }

        [Theory, MemberData(nameof(Handlers))]
        public void FillMessageObjectReportsIntoTheSessionsMessageObject(string sHandler)
        {
            var objSessionMgr = new SessionManager();
            UseSession(objSessionMgr);
            object handler = Create(sHandler);

            // FillMessageObject is on no interface, so it is found by name on the concrete type.
            handler.GetType().GetMethod("FillMessageObject").Invoke(handler, new object[] { "GetControl", "ILBO0004", "no control" });

            // Fails unless exactly one message was recorded.
            string[] message = Assert.Single(((Message)objSessionMgr.GetMessageObject()).Messages);
            // Order follows Message.AddMessage: number, text, method, details, severity.
            Assert.Equal(new[] { "ILBO0004", "no control", "GetControl", "", "5" }, message);
        }

        [Theory, MemberData(nameof(Handlers))]
        public void FillMessageObjectWithoutSessionManagerDoesNotThrow(string sHandler)
        {
            UseSession(null);
            object handler = Create(sHandler);

            handler.GetType().GetMethod("FillMessageObject").Invoke(handler, new object[] { "GetControl", "ILBO0004", "no control" });

            // Passing means the call did not throw and left no session manager behind.
            Assert.Null(HttpContext.Current.Session["SessionManager"]);
        }
    }
}
