/*
 * Code-behind for the home page; its load handler is empty.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace IxvoTec
{
    public class _Default : Page
    {
        protected void Page_Load(object sender, EventArgs e)
        {
        }
    }
}
