// Stands in for the Ramco VirtualWorks runtime: its session manager, kept in the session under
// "SessionManager", and the message object it hands out.
using System.Collections.Generic;

namespace Ramco.VW.RT.Web.Core
{
    public class SessionManager : ISessionManager
    {
        private readonly Message objMessage = new Message();

        public IMessage GetMessageObject()
        {
            return objMessage;
        }
    }

    public class Message : IMessage
    {
        // Every message added, in order: number, text, method, details, severity.
        public List<string[]> Messages { get; } = new List<string[]>();

        public void AddMessage(string sErrNumber, string sErrMessage, string sMethod, string sDetails, string sSeverity)
        {
            Messages.Add(new[] { sErrNumber, sErrMessage, sMethod, sDetails, sSeverity });
        }
    }
}
