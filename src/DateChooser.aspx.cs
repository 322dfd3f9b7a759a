namespace Priveren.Web.Client
{
  using System;
  using System.Web;
  using System.Text;
  using System.Drawing;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;
  using System.Web.SessionState;

  using Priveren.Web.Resources;

  /// <summary>
  /// This webpage is the page used for the compose calendar page.  It allows the users to 
  /// choose a date from the calendar control.
  /// </summary>
  public class DateChooser : System.Web.UI.Page, IRequiresSessionState
  {
    // ***************************************************************************
    // Event Handlers
    // ***************************************************************************
    #region Events

    #endregion /* Events */

    // ***************************************************************************
    // Form Variables
    // ***************************************************************************
    #region Properties

    // Controls
    protected System.Web.UI.WebControls.Calendar calDate;
    /// <summary>
    /// Stays empty until a date is selected. It then carries the script that closes the window.
    /// </summary>
    protected System.Web.UI.WebControls.Literal litJScript;

    // Form
    protected System.Web.UI.HtmlControls.HtmlForm Form1;
    #endregion /* Properties */

    // ***************************************************************************
    // Accessors and Properties
    // ***************************************************************************
    #region Accessors

    #endregion /* Accessors */

    // ***************************************************************************
    // Web Form Designer generated code
    // ***************************************************************************
    #region Web Form Designer generated code

    /// <summary>
    /// This is the page load event. It is called when the system loads the page
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    protected void Page_Load(object sender, System.EventArgs e)
    {
    }
    /// <summary>
    /// This method initializes the components on the web form
    /// </summary>
    /// <param name="e">The arguments associated with this method</param>
    protected override void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
      // The designer setup runs before the base Init, so handlers it wires are in place for the
      // rest of the page lifecycle.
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

    #region Methods
    /// <summary>
    /// WebDayRenderEvent To obtain today's date and change the text color accordingly
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    public void calDate_DayRender(object sender, System.Web.UI.WebControls.DayRenderEventArgs e)
    {
      DateTime dateInCell = e.Day.Date; 

      // Comparing short-date strings in the current culture matches only the calendar day,
      // ignoring time. "Today" is the server's clock.
      if (dateInCell.ToString("d") == DateTime.Now.ToString("d"))
      {
        // Only today's cell is shaded; every other cell keeps the calendar's own styling.
        e.Cell.BackColor = Color.LightGray;
      } 
    }

    /// <summary>
    /// Writes the javascript to close the dialog.
    /// </summary>
    /// <param name="sender">The object that called this method</param>
    /// <param name="e">The arguments associated with this method</param>
    public void calDate_SelectionChanged(object sender, System.EventArgs e)
    {
      // The selected date is not read on the server here. The postback only renders a script that
      // closes the dialog once the page reloads.
      StringBuilder sb = new StringBuilder("");

      sb.Append(@"<script language=""javascript"">");
      sb.Append(Environment.NewLine);
      sb.Append("window.close();");
      sb.Append(Environment.NewLine);
      sb.Append("</script>");
      sb.Append(Environment.NewLine);

      litJScript.Text = sb.ToString();
    }

    #endregion /* Methods */
  }
}
