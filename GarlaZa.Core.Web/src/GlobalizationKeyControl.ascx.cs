/*
 * Edits the translations of one globalization key, named by the key query string, with one text
 * box per culture that is built in code on every request. Rows come from the cultures that already
 * hold the key, minus those removed and plus those added from the drop-down; both lists live in
 * view state, so nothing is stored until Save. Save deletes the removed cultures and then stores
 * each text box under the culture recorded for its ID. Remove deletes the whole key.
 */
using System;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.Globalization;
using System.Collections.Specialized;
using GarlaZa.Core.Globalization;
using GarlaZa.Security;
using GarlaZa.Core.Modules.Security;

namespace GarlaZa.Core.Web
{
  public class GlobalizationKeyControl : UserControl
  {

    protected System.Web.UI.WebControls.Button buttonSave;
    protected System.Web.UI.WebControls.Button buttonRemove;
    protected System.Web.UI.WebControls.Label labelKey;
    protected System.Web.UI.WebControls.Label labelNewCulture;
    protected System.Web.UI.WebControls.DropDownList dropDownListNewCulture;
    protected System.Web.UI.WebControls.Panel panelKeyRow;
    protected System.Web.UI.WebControls.PlaceHolder placeHolderCloseWindow;

    /// <summary>
    /// Read from the query string on every request rather than kept in view state, so the key is
    /// always whatever the current URL carries.
    /// </summary>
    private String m_key;

    protected void Page_Load(object sender, EventArgs e)
    {
      CheckAccess();

      m_key = Request.QueryString["key"];

      if (!IsPostBack)
      {
        InitGlobalization();

        labelKey.Text = "<strong>"+HttpUtility.HtmlEncode(m_key)+"</strong>";
        BindNewCulture();
      }

      // Rows are rebuilt on postbacks too, because dynamically added controls must exist again
      // with the same IDs before their text boxes get posted values and the remove buttons raise
      // Command.
      LoadRows();
    }

    private void CheckAccess()
    {
      IUser user = Settings.DefaultSecurity.CurrentUser;

      // Read access is needed to see the page at all, while the Change right only decides whether
      // Save is enabled, so a read-only user still sees the current texts.
      if(user == null || !user.TotalAdministrativeAccessRights.SystemSettings.Read)
        throw new AccessDeniedException();

      buttonSave.Enabled = user.TotalAdministrativeAccessRights.SystemSettings.Change;
    }

    private void InitGlobalization()
    {
      buttonSave.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.buttonSave");
      buttonRemove.Text = GlobalizationHandler.GetTranslation("GarlaZa.Globalization.buttonRemove");
    }

    private void LoadRows()
    {
      // AddRow ignores a culture whose text box already exists, so a culture that is both stored
      // and added gets a single row.
      foreach(CultureInfo culture in GlobalizationHandler.GetKeyCultures(m_key))
      {
        if(!RemovedCultures.Contains(culture.Name))
          AddRow(m_key, culture);
      }

      foreach(String cultureString in AddedCultures)
      {
        AddRow(m_key, new CultureInfo(cultureString));
      }
    }

    private StringCollection AddedCultures
    {
      get
      {
        // Created on first read so callers always get a collection, and kept in view state so it
        // survives postbacks.
        if(ViewState["addedCultures"] == null) ViewState["addedCultures"] = new StringCollection();
          return (StringCollection) ViewState["addedCultures"];
      }
      set
      {
        ViewState["addedCultures"] = value;
      }
    }

    private StringCollection RemovedCultures
    {
      get
      {
        if(ViewState["removedCultures"] == null) ViewState["removedCultures"] = new StringCollection();
          return (StringCollection) ViewState["removedCultures"];
      }
      set
      {
        ViewState["removedCultures"] = value;
      }
    }

    private void BindNewCulture()
    {
      CultureInfo[] cultures = CultureInfo.GetCultures(CultureTypes.AllCultures);
      Array.Sort(cultures, new ObjectComparer("EnglishName"));

      dropDownListNewCulture.DataTextField = "EnglishName";
      dropDownListNewCulture.DataValueField = "Name";

      dropDownListNewCulture.DataSource = cultures;
      dropDownListNewCulture.DataBind();

      // The prompt at index 0 has no culture behind it; the change handler resets the list to it
      // so that picking any culture next counts as a change.
      dropDownListNewCulture.Items.Insert(0, new ListItem("-- Add Language --"));
    }

    #region Web Form Designer generated code
    override protected void OnInit(EventArgs e)
    {
      //
      // CODEGEN: This call is required by the ASP.NET Web Form Designer.
      //
      InitializeComponent();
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

    private void AddRow(String key, CultureInfo culture)
    {
      // IDs join key and culture name, e.g. key A.B with culture de-DE gives textbox_A.B_de-DE, so
      // a second call for the same pair adds no duplicate row.
      if(panelKeyRow.FindControl("textbox_"+key+"_"+culture.Name) != null) return;

      HtmlTableRow row = new HtmlTableRow();
      HtmlTableCell cell1 = new HtmlTableCell();
      cell1.Width = "100";
      Label labelCulture = new Label();
      labelCulture.Text = culture.EnglishName;
      labelCulture.CssClass = "label";
      labelCulture.Width = Unit.Pixel(100);
      labelCulture.ID = "label_"+key+"_"+culture.Name;
      cell1.Controls.Add(labelCulture);
      row.Controls.Add(cell1);
      
      HtmlTableCell cell2 = new HtmlTableCell();
      cell2.ColSpan = 3;
      TextBox textBoxCulture = new TextBox();
      textBoxCulture.Text = GlobalizationHandler.GetTranslation(key, culture);
      textBoxCulture.CssClass = "input";
      textBoxCulture.Width = Unit.Pixel(300);
      textBoxCulture.ID = "textbox_"+key+"_"+culture.Name;
      // Save finds the culture through this entry by text box ID instead of parsing the ID, which
      // also contains the key.
      ViewState["culture_"+textBoxCulture.ID] = culture.Name;
      cell2.Controls.Add(textBoxCulture);
      Literal literal = new Literal();
      literal.Text = "&nbsp;";
      cell2.Controls.Add(literal);

      LinkButton removeButton = new LinkButton();
      removeButton.Text = @"<img src=""" + ResolveUrl("../images/general/remove.png") + @""" border="""" style=""cursor:hand"">";
      removeButton.CausesValidation = false;
      removeButton.CommandName = key;
      removeButton.CommandArgument = culture.Name;
      removeButton.Command += new CommandEventHandler(RemoveCulture_Command);
      removeButton.ID = "removebutton_"+key+"_"+culture.Name;
      cell2.Controls.Add(removeButton);
      row.Controls.Add(cell2);

      panelKeyRow.Controls.Add(row);
    }

    protected void dropDownListNewCulture_SelectedIndexChanged(object sender, EventArgs e)
    {
      CultureInfo culture = new CultureInfo(dropDownListNewCulture.SelectedValue);

      AddRow(m_key, culture);
      AddedCultures.Add(culture.Name);

      dropDownListNewCulture.SelectedIndex = 0;
    }

    private void RemoveCulture_Command(object sender, CommandEventArgs e)
    {
      String culture = (String) e.CommandArgument;
      // Removal is only remembered here and happens at Save; the culture also leaves the added
      // list so that LoadRows won't rebuild it.
      if(!RemovedCultures.Contains(culture))
        RemovedCultures.Add(culture);

      AddedCultures.Remove(culture);

      // Only the removed row is taken out, so it disappears in this same response and the other
      // rows keep their posted, unsaved texts.
      panelKeyRow.Controls.Remove(((Control) sender).Parent.Parent);
    }

    protected void ButtonSave_Click(Object sender, EventArgs args)
    {
      if(!Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.SystemSettings.Change)
        throw new AccessDeniedException();

      // Removals run before the text boxes are saved, so a culture removed and then added again
      // ends up with the text from its new row.
      foreach(String culture in RemovedCultures)
        GlobalizationHandler.RemoveTranslation(m_key, new CultureInfo(culture));

      foreach(HtmlTableRow row in panelKeyRow.Controls)
      {
        foreach(HtmlTableCell cell in row.Cells)
        {
          foreach(Control control in cell.Controls)
          {
            if(control is TextBox)
            {
              // Rows removed during this request are no longer in the panel, so their text boxes
              // are skipped.
              String culture = (String) ViewState["culture_"+control.ID];
            
              if(culture != null)
                GlobalizationHandler.SetTranslation(m_key, ((TextBox)control).Text, new CultureInfo(culture));
            }
          }
        }
      }   
      
      placeHolderCloseWindow.Visible = true;
    }

    protected void ButtonRemove_Click(Object sender, EventArgs args)
    {
      // CheckAccess does not disable Remove, so the Change right is enforced here, as it is in
      // Save.
      if(!Settings.DefaultSecurity.CurrentUser.TotalAdministrativeAccessRights.SystemSettings.Change)
        throw new AccessDeniedException();

      GlobalizationHandler.RemoveKey(m_key);
      placeHolderCloseWindow.Visible = true;
    }
  }
}
