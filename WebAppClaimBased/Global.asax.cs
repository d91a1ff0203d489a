using System;
using System.Web;
using System.Web.Security;
using System.Web.SessionState;

namespace WebAppClaimBased
{
    /// <summary>
    /// Application and session events are left empty; they are kept so handlers can be added later.
    /// </summary>
    public class Global : System.Web.HttpApplication
    {
        void Application_Start(object sender, EventArgs e)
        {
        }

        void Application_End(object sender, EventArgs e)
        {
            //  Code that runs on application shutdown

        }

        void Application_Error(object sender, EventArgs e)
        {
            // Code that runs when an unhandled error occurs

        }


        void Session_Start(object sender, EventArgs e)
        {
        }

        void Session_End(object sender, EventArgs e)
        {
        }
    }
}
