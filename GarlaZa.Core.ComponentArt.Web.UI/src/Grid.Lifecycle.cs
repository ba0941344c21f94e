/*
 * Handles the grid's page lifecycle and turns request data into grid state. OnInit decides whether
 * the request is an AJAX callback for this grid, keyed on a query-string name built from
 * GetSaneId, or an ordinary postback, and keeps the client's semicolon-separated event list in
 * EventList. OnLoad confirms the running mode, drops back to server mode when AJAX is disabled,
 * and hands the event list to ExecuteScript. It then raises ItemCommand for postbacks that come
 * from inside a grid item, and registers client scripts when a ScriptManager is present. The
 * remaining helpers collect preload images, bind to a DataView or enumerable, and apply client
 * state commands to the selection, check and edit state.
 */
#region Imports

using System;
using System.ComponentModel.Design;
using System.Collections;
using System.Data;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.Design;
using System.Security.Permissions;
using System.Text;

#endregion

namespace GarlaZa.Core.ComponentArt.Web.UI
{
  public sealed partial class Grid : WebControl, IPostBackEventHandler
  {
    #region Event overrides

    /// <summary>
    /// Runs before OnLoad so that EventList and RunningMode are already set when OnLoad replays the
    /// client events.
    /// </summary>
    protected override void OnInit(EventArgs oArgs)
    {
      base.OnInit(oArgs);

      if (this.Context != null && this.Page != null && this.Context.Request != null)
      {
        // This id is the shared key for every request field the grid reads, so it must match the
        // names the client side posts.
        String sCallbackCode = GetSaneId();

        // A callback counts only when the "Cart_<id>_Callback" query key is present and AJAX is
        // enabled. Otherwise the request falls through to the postback check.
        if (this.Context.Request.QueryString["Cart_" + sCallbackCode + "_Callback"] != null && !IsAjaxDisabled())
        {
          string sId = "Cart_" + sCallbackCode;

          RunningMode = GridRunningMode.Callback;

          // Request.Params searches the query string, form, cookies and server variables, so the
          // callback script may arrive by GET or by POST.
          String sScript = this.Context.Request.Params[sId + "_Callback_Script"];

          // Each ';' separates one command. For example, "SELECT 0 5 x;ADDROW" yields two entries,
          // and a trailing ';' adds an empty last entry.
          if (sScript != null)
            EventList = new ArrayList(sScript.Split(';'));
        }
        else if (Page.IsPostBack)
        {
          // On a plain postback the list is read only from the posted form field "<id>_EventList",
          // not from the query string.
          String sScript = this.Context.Request.Form[sCallbackCode + "_EventList"];

          if (sScript != null)
            EventList = new ArrayList(sScript.Split(';'));
        }
      }
    }

    protected override void OnLoad(EventArgs oArgs)
    {
      base.OnLoad(oArgs);

      string sId = GetSaneId();

      // Sets callback mode even when AJAX is disabled or OnInit skipped detection. The next check
      // then returns a disabled grid to Server mode.
      if (this.Context.Request.QueryString["Cart_" + sId + "_Callback"] != null)
        RunningMode = GridRunningMode.Callback;

      if (RunningMode == GridRunningMode.Callback && IsAjaxDisabled())
        RunningMode = GridRunningMode.Server;

      // Commands captured in OnInit are replayed here, after base.OnLoad, in the order the client
      // sent them.
      if (EventList != null && EventList.Count > 0)
        ExecuteScript(EventList);

      // Only done when an ItemCommand handler is attached and the page is posting back. The
      // postback source comes from the standard __EVENTTARGET field.
      if (_itemCommandHandler != null && Page.IsPostBack)
      {
        string sArg = Page.Request.Params["__EVENTTARGET"];

        if (sArg != null && sArg != "")
        {
          Control oArg = Utils.FindControl(this, sArg);

          if (oArg != null)
          {
            // Walks up from the control that raised the postback until it finds the ancestor whose
            // grandparent is this grid. That ancestor's parent is taken as the item container. The
            // walk stops at the Page or at the root without raising anything.
            for (Control oControl = oArg; oControl.Parent != null && oControl.Parent != Page; oControl = oControl.Parent)
            {
              if (oControl.Parent.Parent == this)
              {
                // The item index is read from the container ID's last '_' segment. For example,
                // "Item_3" gives "3" and so Items[3].
                string sItemId = oControl.Parent.ID;
                string[] sItemIdParts = sItemId.Split('_');
                string sItemIndex = sItemIdParts[sItemIdParts.Length - 1];
                int iItemIndex = Int32.Parse(sItemIndex);

                GridItem oItem = Items[iItemIndex];

                OnItemCommand(new GridItemCommandEventArgs(oItem, oArg));
                // Only the first matching ancestor raises the event.
                break;
              }
            }
          }
        }
      }

      // Script resources are registered with ASP.NET AJAX only when the page has a ScriptManager.
      // The resource names are used as they stand.
      if (System.Web.UI.ScriptManager.GetCurrent(this.Page) != null)
      {
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.client_scripts.A573G988.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.client_scripts.A573P291.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.client_scripts.A573Z388.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts.A573R178.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts.A573R378.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts.A573G188.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts.A573J198.js");
        RegisterScriptForAtlas("GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts.A573L238.js");
      }
    }

    /// <summary>
    /// Level definitions go into the view state bag as XML before the base class serializes it, and
    /// only while view state is enabled.
    /// </summary>
    protected override object SaveViewState()
    {
      if (EnableViewState)
        ViewState["GridLevels"] = Levels.GetXml();

      return base.SaveViewState();
    }

    #endregion

    #region Other methods

    /// <summary>
    /// Wraps each value in a &lt;c&gt; element inside one &lt;r&gt; root. A null value gives an
    /// empty element, so positions are kept. For example, {1, null, "a"} becomes
    /// "&lt;r&gt;&lt;c&gt;1&lt;/c&gt;&lt;c&gt;&lt;/c&gt;&lt;c&gt;a&lt;/c&gt;&lt;/r&gt;". When
    /// bEncode is true, the whole string is URL-encoded.
    /// </summary>
    private string ArrayToXml(Object[] arData, Boolean bEncode)
    {
      StringBuilder oBuilder = new StringBuilder();

      oBuilder.Append("<r>");

      foreach (Object x in arData)
        oBuilder.Append("<c>" + (x == null ? "" : x.ToString()) + "</c>");

      oBuilder.Append("</r>");

      String sResult = oBuilder.ToString();

      if (bEncode)
        sResult = HttpUtility.UrlEncode(sResult);

      return sResult;
    }

    /// <summary>
    /// Fills PreloadImages with resolved image URLs. The single configured images are resolved
    /// against ImagesBaseUrl and added only if not already listed. The folder-based tree-line and
    /// pager images are added without that check.
    /// </summary>
    private void BuildImageList()
    {
      String sImageUrl;

      if (CollapseImageUrl != String.Empty)
      {
        sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, CollapseImageUrl);

        if (!PreloadImages.Contains(sImageUrl))
          PreloadImages.Add(sImageUrl);
      }

      if (ExpandImageUrl != String.Empty)
      {
        sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, ExpandImageUrl);

        if (!PreloadImages.Contains(sImageUrl))
          PreloadImages.Add(sImageUrl);
      }

      if (GroupBySortAscendingImageUrl != String.Empty)
      {
        sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, GroupBySortAscendingImageUrl);

        if (!PreloadImages.Contains(sImageUrl))
          PreloadImages.Add(sImageUrl);
      }

      if (GroupBySortDescendingImageUrl != String.Empty)
      {
        sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, GroupBySortDescendingImageUrl);

        if (!PreloadImages.Contains(sImageUrl))
          PreloadImages.Add(sImageUrl);
      }

      // When a tree-line folder is set, all sixteen fixed tree-line file names are added relative
      // to that folder.
      if (TreeLineImagesFolderUrl != String.Empty)
      {
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "dash.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "dashplus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "dashminus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "l.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "lplus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "lminus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "r.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "rplus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "rminus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "t.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "tplus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "tminus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "plus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "minus.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "i.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, TreeLineImagesFolderUrl, "noexpand.gif"));
      }

      // Pager images are needed only when the footer is shown. The four basic buttons are always
      // added, and hover, active and slider variants are added according to their settings.
      if (ShowFooter && PagerImagesFolderUrl != String.Empty)
      {
        PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "first.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "last.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "next.gif"));
        PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "prev.gif"));

        if (PagerButtonHoverEnabled)
        {
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "first_hover.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "last_hover.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "next_hover.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "prev_hover.gif"));
        }

        if (PagerButtonActiveEnabled)
        {
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "first_active.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "last_active.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "next_active.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "prev_active.gif"));
        }

        if (PagerStyle == GridPagerStyle.Slider)
        {
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "slider_bg.gif"));
          PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "slider_grip.gif"));

          if (PagerButtonHoverEnabled)
            PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "slider_grip_hover.gif"));

          if (PagerButtonActiveEnabled)
            PreloadImages.Add(Utils.ConvertUrl(Context, PagerImagesFolderUrl, "slider_grip_active.gif"));
        }
      }

      // Each level may define its own sort, selector and column-reorder images. All of them
      // resolve against the grid's ImagesBaseUrl.
      foreach (GridLevel oLevel in Levels)
      {
        if (oLevel.SortAscendingImageUrl != String.Empty)
        {
          sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, oLevel.SortAscendingImageUrl);

          if (!PreloadImages.Contains(sImageUrl))
            PreloadImages.Add(sImageUrl);
        }

        if (oLevel.SortDescendingImageUrl != String.Empty)
        {
          sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, oLevel.SortDescendingImageUrl);

          if (!PreloadImages.Contains(sImageUrl))
            PreloadImages.Add(sImageUrl);
        }

        if (oLevel.SelectorImageUrl != String.Empty)
        {
          sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, oLevel.SelectorImageUrl);

          if (!PreloadImages.Contains(sImageUrl))
            PreloadImages.Add(sImageUrl);
        }

        if (oLevel.ColumnReorderIndicatorImageUrl != String.Empty)
        {
          sImageUrl = Utils.ConvertUrl(Context, ImagesBaseUrl, oLevel.ColumnReorderIndicatorImageUrl);

          if (!PreloadImages.Contains(sImageUrl))
            PreloadImages.Add(sImageUrl);
        }
      }
    }

    /// <summary>
    /// Levels are loaded from the view first. The view is then sorted and filtered, counted, and
    /// finally paged into Items.
    /// </summary>
    private void DataBindToDataView(DataView oDataView)
    {
      LoadGridLevels(oDataView);

      // Grouping becomes the primary sort key, except with manual paging where grouping is paged
      // by row.
      if (GroupBy != String.Empty && (!ManualPaging || !GroupingPageByRow))
        oDataView.Sort = GroupBy;

      if (Sort != String.Empty)
      {
        // Sort is appended after any grouping key. For example, GroupBy "Country" and Sort "Name
        // DESC" give "Country, Name DESC".
        oDataView.Sort = oDataView.Sort == String.Empty ? Sort : oDataView.Sort + ", " + Sort;

        // Level 0's sort indicator comes from the first two space-separated words. "Name DESC"
        // gives column Name and direction DESC, and "Name" alone defaults to ASC.
        string[] sSortParts = Sort.Split(' ');

        Levels[0].IndicatedSortColumn = sSortParts[0];
        Levels[0].IndicatedSortDirection = sSortParts.Length > 1 ? sSortParts[1] : "ASC";
      }

      // A search filter takes precedence, and Filter applies only when Search is empty.
      if (Search != String.Empty)
      {
        oDataView.RowFilter = GetFilterForSearch(Search);
      }
      else if (Filter != String.Empty)
      {
        oDataView.RowFilter = Filter;
      }

      // The count is taken after filtering and before paging, so it reflects every matching row.
      RecordCount = oDataView.Count;

      LoadGridItems(Items, GetPagedRows(oDataView), 0);
    }

    /// <summary>
    /// Needs at least one level, because column types are inferred from the first object against
    /// level 0's columns.
    /// </summary>
    private void DataBindToEnumerable(IEnumerable arList)
    {
      if (Levels.Count == 0)
        throw new Exception("At least one GridLevel must be defined when binding to object list.");

      IEnumerator arEnumerator = arList.GetEnumerator();

      Int32 iSize = 0;

      // An IList gives its count directly. Any other sequence is enumerated once to count it, then
      // reset and advanced so Current is the first element.
      if (arList is IList)
      {
        iSize = ((IList)arList).Count;
      }
      else
      {
        while (arEnumerator.MoveNext())
          iSize ++;

        arEnumerator.Reset();
        arEnumerator.MoveNext();
      }

      // Column data types come from reflection on the first element only. A property that is not
      // found leaves that column's DataType as it was.
      if (iSize > 0 && Levels.Count > 0)
      {
        Int32 iColumnIndex = 0;

        foreach (GridColumn oColumn in Levels[0].Columns)
        {
          Object oTemp = arList is IList ? ((IList)arList)[0] : arEnumerator.Current;

          // A dotted field such as "Address.City" walks the intermediate property values and takes
          // the type of the last property. A leading dot fails the > 0 test and is looked up as a
          // single name.
          if (oColumn.DataField.IndexOf(".") > 0)
          {
            string[] sParts = oColumn.DataField.Split('.');

            for (int i = 0; i < sParts.Length; i ++)
            {
              PropertyInfo oProperty = oTemp.GetType().GetProperty(sParts[i]);

              if (oProperty != null)
              {
                if (i == sParts.Length - 1)
                  oColumn.DataType = oProperty.PropertyType;
                else
                  oTemp = oProperty.GetValue(oTemp, null);
              }
            }
          }
          else
          {
            PropertyInfo oProperty = oTemp.GetType().GetProperty(oColumn.DataField);
            if (oProperty != null)
              oColumn.DataType = oProperty.PropertyType;
          }

          // ColumnIndex follows the order of level 0's column collection, starting at 0.
          oColumn.ColumnIndex = iColumnIndex;
          iColumnIndex ++;
        }
      }

      // The sort indicator is parsed the same way as for a DataView, but the list itself is not
      // reordered here.
      if (Sort != String.Empty)
      {
        string[] sSortParts = Sort.Split(' ');

        Levels[0].IndicatedSortColumn = sSortParts[0];
        Levels[0].IndicatedSortDirection = sSortParts.Length > 1 ? sSortParts[1] : "ASC";
      }

      RecordCount = iSize;

      // For an IList the enumerator is passed unmoved. Otherwise it is already positioned on the
      // first element.
      LoadGridItems(Items, GetPagedObjects(arEnumerator, iSize), 0);
    }

    /// <summary>
    /// Applies client state commands in order. Each command's first space-separated word selects
    /// the action, and unknown words are ignored. Later commands can undo earlier ones, so the
    /// order matters.
    /// </summary>
    private void ExecuteScriptStateChanges(ArrayList arCommands)
    {
      foreach (String sCommand in arCommands)
      {
        String[] sCommandParts = sCommand.Split(' ');

        switch (sCommandParts[0])
        {
          case "ADDROW":
          {
            _addRow = true;

            continue;
          }

          case "CHECK":
          {
            // A CHECK needs exactly four arguments, stored joined by spaces so UNCHECK can match
            // them by prefix.
            if (sCommandParts.Length == 5)
              CheckedList.Add(sCommandParts[1] + " " + sCommandParts[2] + " " + sCommandParts[3] + " " + sCommandParts[4]);

            continue;
          }

          case "EDIT":
          {
            Int32 iLevel;

            // EDIT is applied only with three arguments and a level index inside Levels. The third
            // argument is URL-decoded as UTF-8 and parsed against that level's columns.
            if (sCommandParts.Length == 4 && Int32.TryParse(sCommandParts[1], out iLevel) && iLevel >= 0 && iLevel < Levels.Count)
            {
              String sUniqueId = sCommandParts[2];
              string sXmlData = HttpUtility.UrlDecode(sCommandParts[3], System.Text.Encoding.UTF8);

              _editingId = iLevel + " " + sUniqueId;
              _editingItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sXmlData));
            }

            continue;
          }

          case "INSERT":
          {
            // INSERT and UPDATE set the same flag.
            _haveUpdate = true;

            continue;
          }

          case "MSELECT":
          {
            // MSELECT adds to the existing selection, while SELECT clears it first.
            if (sCommandParts.Length == 4)
              SelectedList.Add(sCommandParts[1] + " " + sCommandParts[2] + " " + sCommandParts[3]);

            continue;
          }

          case "SELECT":
          {
            // The selection is cleared even when the argument count is wrong, so a malformed
            // SELECT still empties it.
            SelectedList.Clear();

            if (sCommandParts.Length == 4)
              SelectedList.Add(sCommandParts[1] + " " + sCommandParts[2] + " " + sCommandParts[3]);

            continue;
          }

          case "UNCHECK":
          {
            if (sCommandParts.Length < 4)
              continue;

            // Matches checked entries by their first three words. For example, "UNCHECK 0 17 2"
            // removes "0 17 2 x". Any words after the third are ignored.
            String sItemId = sCommandParts[1] + " " + sCommandParts[2] + " " + sCommandParts[3];

            for (Int32 i = 0; i < CheckedList.Count; i ++)
            {
              String sId = (String)CheckedList[i];

              if (sId.StartsWith(sItemId + " "))
              {
                CheckedList.RemoveAt(i);

                // Stepping back after RemoveAt keeps the next entry, which has shifted into this
                // index, from being skipped.
                i --;
              }
            }

            continue;
          }

          case "UNSELECT":
          {
            if (sCommandParts.Length < 3)
              continue;

            // Only the first two words are matched. For example, "UNSELECT 0 17" removes every
            // selected entry starting with "0 17 ".
            String sItemId = sCommandParts[1] + " " + sCommandParts[2];

            for (Int32 i = 0; i < SelectedList.Count; i ++)
            {
              String sId = (String)SelectedList[i];

              if (sId.StartsWith(sItemId + " "))
              {
                SelectedList.RemoveAt(i);

                i --;
              }
            }

            continue;
          }

          case "UPDATE":
          {
            _haveUpdate = true;

            continue;
          }

          default:
          {
            continue;
          }
        }
      }
    }

    #endregion
  }
}
