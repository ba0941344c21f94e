using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace GarlaZa.Core.Web
{
	/// <summary>
	/// Summary description for Blank.
	/// </summary>
	public class Blank : System.Web.UI.Page
	{
	  /// <summary>
	  /// Intentionally empty page; it gives frames or windows a page that renders nothing.
	  /// </summary>
	  protected void Page_Load(object sender, System.EventArgs e)
	  {
	  }

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			// InitializeComponent runs before base.OnInit so any wiring it adds is in place before
			// Init events are raised.
			base.OnInit(e);
		}
		
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
		}
		#endregion
	}
}
