/*
 * Builds an HttpContext with an in-process session and stores the agent ID and contact-masking
 * flag under the library's session keys. It then makes that context current, so code reading
 * HttpContext.Current sees a logged-in agent.
 */
using System.IO;
using System.Web;
using System.Web.SessionState;
using CalreRio.Portals.Data.Helpers;

namespace CalreRio.Portals.Data.Tests
{
    /// <summary>Plays the page after an agent's login: HttpContext.Current with its session.</summary>
    public static class Page
    {
        public static void AgentSession(string agentId, bool maskOtherCustContacts)
        {
            var context = new HttpContext(new HttpRequest("", "http://localhost/", ""), new HttpResponse(TextWriter.Null));
            // The timeout of 20 is in minutes, and the true flag marks the session as new.
            var session = new HttpSessionStateContainer("test", new SessionStateItemCollection(), new HttpStaticObjectsCollection(),
                20, true, HttpCookieMode.UseCookies, SessionStateMode.InProc, false);
            SessionStateUtility.AddHttpSessionStateToContext(context, session);
            context.Session[Constants.Session.AgentID] = agentId;
            context.Session[Constants.Session.AgentMaskOtherCustContacts] = maskOtherCustContacts;
            HttpContext.Current = context;
        }
    }
}
