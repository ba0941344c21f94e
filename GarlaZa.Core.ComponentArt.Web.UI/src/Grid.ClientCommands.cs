/*
 * Runs the queue of space-separated commands that the client-side grid posts back, and turns
 * server-side column and format settings into JavaScript array text for the client. ExecuteScript
 * takes commands off the front of the list one at a time. Each command changes paging, sorting,
 * grouping, expansion or column state on the Grid and its Levels, or raises the matching event for
 * the page's handler. Data reloading is postponed until an empty command is reached. The Generate
 * methods build comma-separated array literals through ObjectToJavaScriptString, and
 * GenerateColumnData calls GenerateEditOptions to embed a column's lookup options.
 */
namespace GarlaZa.Core.ComponentArt.Web.UI {
    using System;
    using System.Collections;
    using System.Text;
    using System.Web;
    using System.Web.UI;
    using System.Web.UI.WebControls;

    public sealed partial class Grid : WebControl, IPostBackEventHandler {
        /// <summary>
        /// Consumes arCommands in place: each command is removed from the front before it is run,
        /// so the caller's list ends empty unless a command throws. Any argument that may hold
        /// spaces must arrive URL-encoded, because the command is split on single spaces. The
        /// dataChanged flag collects whether any command changed the data. Only an empty-string
        /// command acts on it by raising NeedDataSource and NeedRebind, so the client is expected
        /// to end a batch with an empty entry.
        /// </summary>
        private void ExecuteScript(ArrayList arCommands)
        {
            // Any failure inside the loop stops processing; the remaining commands stay in the
            // list. This covers bad integer text, an out-of-range level or column index, and an
            // unknown command name.
            try
            {
                bool dataChanged = false;
                while (arCommands.Count > 0)
                {
                    string command = (string)arCommands[0];
                    arCommands.RemoveAt(0);
                    // parts[0] selects the command and the following parts are its positional
                    // arguments. For example, "SORT 3 1" gives parts = ["SORT","3","1"], and an
                    // empty string gives [""], which reaches the empty case.
                    string[] parts = command.Split(new char[] { ' ' });
                    switch (parts[0])
                    {
                        // Counts one more record and jumps to the last page, computed from the new
                        // count, so that the added row is on the page shown.
                        case "ADDROW":
                        {
                            int level = int.Parse(parts[1]);
                            this.RecordCount++;
                            this.CurrentPageIndex = this.PageCount - 1;
                            dataChanged = true;
                            break;
                        }
                        // Expects exactly five parts: level, an unused slot, column index, and the
                        // URL-encoded row XML. With any other count, or no ItemCheckChanged
                        // handler, the command does nothing.
                        case "CHECK":
                        {
                            if ((parts.Length == 5) && (this._itemCheckChangedHandler != null))
                            {
                                int level = int.Parse(parts[1]);
                                int columnIndex = int.Parse(parts[3]);
                                string rowXml = HttpUtility.UrlDecode(parts[4], System.Text.Encoding.UTF8);
                                // Builds a detached item from the column values parsed out of the
                                // posted XML. For level 0 with a key field, it is swapped for the
                                // matching loaded item so that the handler sees the real row; if
                                // no key matches, the detached copy is passed instead.
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if ((level == 0) && (this.Levels[0].DataKeyField != ""))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnItemCheckChanged(new GridItemCheckChangedEventArgs(item, this.Levels[level].Columns[columnIndex], true));
                            }
                            break;
                        }
                        // Removes the same "level key" pair that EXPAND stores, so both commands
                        // must send parts[1] and parts[2] in the same form for a collapse to
                        // match.
                        case "COLLAPSE":
                        {
                            if (parts.Length == 3)
                            {
                                this.ExpandedList.Remove(parts[1] + " " + parts[2]);
                            }
                            break;
                        }
                        // Runs only when a DeleteCommand handler is attached. parts[2] is the
                        // URL-encoded row XML, and the same level-0 key lookup as CHECK replaces
                        // the rebuilt item with the loaded one when it can.
                        case "DELETE":
                        {
                            if (this._deleteCommandHandler != null)
                            {
                                int level = int.Parse(parts[1]);
                                string rowXml = HttpUtility.UrlDecode(parts[2], System.Text.Encoding.UTF8);
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if ((level == 0) && (this.Levels[0].DataKeyField != ""))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnDeleteCommand(new GridItemEventArgs(item));
                                dataChanged = true;
                            }
                            break;
                        }
                        case "EDIT":
                            break;
                        // Expects four parts: level, a key that is stored in ExpandedList, and a
                        // path that GetItemFromPath resolves to the item. An unknown path or an
                        // item that is already expanded leaves the state unchanged.
                        case "EXPAND":
                        {
                            if (parts.Length == 4)
                            {
                                GridItem itemFromPath = this.GetItemFromPath(parts[3]);
                                if ((itemFromPath != null) && !this.IsExpanded(itemFromPath))
                                {
                                    // Loads children on demand only when levels are not preloaded,
                                    // a NeedChildDataSource handler exists, and the item has no
                                    // children yet, so expanding the same item again does not
                                    // reload it.
                                    if (!this.PreloadLevels && (this._needChildDataSourceHandler != null) && (itemFromPath.Items.Count == 0))
                                    {
                                        int level = int.Parse(parts[1]);
                                        // A self-referencing grid reuses level 0's definition for
                                        // every depth. For example, expanding at level 2 while
                                        // only three levels exist clones level 0, so that level 3
                                        // exists before the children are loaded into it.
                                        if (this.SelfReferencing && (this.Levels.Count <= (level + 1)))
                                        {
                                            this.Levels.Add(this.Levels[0].Clone());
                                        }
                                        GridNeedChildDataSourceEventArgs args = new GridNeedChildDataSourceEventArgs(itemFromPath);
                                        this.OnNeedChildDataSource(args);
                                        if (args.DataSource != null)
                                        {
                                            this.LoadGridItemsFromDataSource(itemFromPath.Items, args.DataSource, level + 1);
                                        }
                                        // Server templates are instantiated for the child
                                        // collection even when the handler supplied no data
                                        // source.
                                        this.InstantiateServerTemplates(itemFromPath.Items, level + 1);
                                    }
                                    this.ExpandedList.Add(parts[1] + " " + parts[2]);
                                }
                            }
                            break;
                        }
                        case "FILTER":
                        {
                            // The decoded filter is stored on level 0 in every running mode.
                            // Outside Client mode the FilterCommand event fires only when the
                            // expression differs from Filter, while the page index is reset to 0
                            // regardless.
                            this.Levels[0].FilterExpression = HttpUtility.UrlDecode(parts[1], System.Text.Encoding.UTF8);
                            if (this.RunningMode != GridRunningMode.Client)
                            {
                                string filterExpression = this.Levels[0].FilterExpression;
                                if (filterExpression != this.Filter)
                                {
                                    this.OnFilterCommand(new GridFilterCommandEventArgs(filterExpression));
                                    dataChanged = true;
                                }
                                this.CurrentPageIndex = 0;
                            }
                            break;
                        }
                        // Builds a group expression from a level-0 column index and a direction,
                        // where 1 means DESC and any other number means ASC. A field name with a
                        // space is bracketed, so "Order Date" with direction 0 becomes "[Order
                        // Date] ASC". The event fires only when this differs from GroupBy, but the
                        // page always resets to 0.
                        case "GROUP":
                        {
                            int columnIndex = int.Parse(parts[1]);
                            int direction = int.Parse(parts[2]);
                            string groupColumn = this.Levels[0].Columns[columnIndex].DataField;
                            if (groupColumn.IndexOf(" ") >= 0)
                            {
                                groupColumn = "[" + groupColumn + "]";
                            }
                            string groupDirection = (direction == 1) ? "DESC" : "ASC";
                            string groupBy = groupColumn + " " + groupDirection;
                            if (this.GroupBy != groupBy)
                            {
                                this.OnGroupCommand(new GridGroupCommandEventArgs(groupBy));
                                dataChanged = true;
                            }
                            this.CurrentPageIndex = 0;
                            break;
                        }
                        // Unlike DELETE and UPDATE, the inserted item is never looked up in Items:
                        // it is always the row rebuilt from the posted XML.
                        case "INSERT":
                        {
                            if (this._insertCommandHandler != null)
                            {
                                int level = int.Parse(parts[1]);
                                string rowXml = HttpUtility.UrlDecode(parts[2], System.Text.Encoding.UTF8);
                                object[] xmlValues = this.GetXmlValues(this.Levels[level].Columns, rowXml);
                                GridItem item = new GridItem(this, level, xmlValues);
                                this.OnInsertCommand(new GridItemEventArgs(item));
                                dataChanged = true;
                            }
                            break;
                        }
                        // Moves a column within the level's comma-separated display order. For
                        // example, with order "0,1,2,3", "MOVECOL 0 0 3" removes 0 from position
                        // 0, leaving "1,2,3". Because 0 < 3, the target becomes 2 and the result
                        // is "1,2,0,3". A target past the end appends instead.
                        case "MOVECOL":
                        {
                            int level = int.Parse(parts[1]);
                            int columnIndex = int.Parse(parts[2]);
                            int newPosition = int.Parse(parts[3]);
                            string displayOrder = this.Levels[level].ColumnDisplayOrder;
                            ArrayList columnOrder = new ArrayList(displayOrder.Split(new char[] { ',' }));
                            // If columnIndex is absent from the display order, IndexOf returns -1
                            // and RemoveAt throws, and the outer catch handles it.
                            int oldPosition = columnOrder.IndexOf(columnIndex.ToString());
                            columnOrder.RemoveAt(oldPosition);
                            if (oldPosition < newPosition)
                            {
                                newPosition -= 1;
                            }
                            if (newPosition < columnOrder.Count)
                            {
                                columnOrder.Insert(newPosition, columnIndex.ToString());
                            }
                            else
                            {
                                columnOrder.Add(columnIndex.ToString());
                            }
                            this.Levels[level].ColumnDisplayOrder = string.Join(",", (string[])columnOrder.ToArray(typeof(string)));
                            // The event receives the target position after the adjustment above,
                            // which is 2 in the example, not the index the client sent.
                            this.OnColumnReorder(new GridColumnReorderEventArgs(oldPosition, newPosition));
                            break;
                        }
                        // Handled exactly like SELECT: four parts with the URL-encoded row XML in
                        // parts[3], raising SelectCommand with the loaded item when its level-0
                        // key is found.
                        case "MSELECT":
                        {
                            if ((parts.Length == 4) && (this._selectCommandHandler != null))
                            {
                                int level = int.Parse(parts[1]);
                                string rowXml = HttpUtility.UrlDecode(parts[3], System.Text.Encoding.UTF8);
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if ((level == 0) && (this.Levels[0].DataKeyField != ""))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnSelectCommand(new GridItemEventArgs(item));
                            }
                            break;
                        }
                        case "PAGE":
                        {
                            int pageIndex = int.Parse(parts[1]);
                            // When RunningMode is not the enum's zero value and a PageIndexChanged
                            // handler exists, the handler decides the page and a rebind is
                            // flagged. Otherwise the index is set directly and no rebind is
                            // flagged. In every branch the record offset is reset to -1.
                            if (this.RunningMode != default(GridRunningMode))
                            {
                                if (this._pageIndexChangedHandler == null)
                                {
                                    this.CurrentPageIndex = pageIndex;
                                }
                                else
                                {
                                    this.OnPageIndexChanged(new GridPageIndexChangedEventArgs(pageIndex));
                                    dataChanged = true;
                                }
                            }
                            else
                            {
                                this.CurrentPageIndex = pageIndex;
                            }
                            this.RecordOffset = -1;
                            break;
                        }
                        // Applies a width to a level-0 column only on a full postback. A malformed
                        // number or bad index is swallowed here, so it does not abort the rest of
                        // the queue.
                        case "RESIZE":
                        {
                            if (!this.IsCallback)
                            {
                                try
                                {
                                    int columnIndex = int.Parse(parts[1]);
                                    int width = int.Parse(parts[2]);
                                    this.Levels[0].Columns[columnIndex].Width = width;
                                }
                                catch
                                {
                                }
                            }
                            break;
                        }
                        // A Scroll handler takes the offset if one is attached; otherwise the
                        // offset is stored directly. Either way the data is marked changed, so a
                        // following empty command rebinds.
                        case "SCROLL":
                        {
                            int recordOffset = int.Parse(parts[1]);
                            if (this._scrollHandler != null)
                            {
                                this.OnScroll(new GridScrollEventArgs(recordOffset));
                            }
                            else
                            {
                                this.RecordOffset = recordOffset;
                            }
                            dataChanged = true;
                            break;
                        }
                        case "SELECT":
                        {
                            if ((parts.Length == 4) && (this._selectCommandHandler != null))
                            {
                                int level = int.Parse(parts[1]);
                                string rowXml = HttpUtility.UrlDecode(parts[3], System.Text.Encoding.UTF8);
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if ((level == 0) && (this.Levels[0].DataKeyField != ""))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnSelectCommand(new GridItemEventArgs(item));
                            }
                            break;
                        }
                        // The indicated sort column and direction are set on level 0 in every
                        // mode, with 1 meaning DESC. Outside Client mode a bracketed sort
                        // expression such as "[Unit Price] DESC" is compared with Sort, and
                        // SortCommand fires only on a change and only when a handler exists.
                        case "SORT":
                        {
                            int sortColumnIndex = int.Parse(parts[1]);
                            int sortDirection = int.Parse(parts[2]);
                            this.Levels[0].IndicatedSortColumn = this.Levels[0].Columns[sortColumnIndex].DataField;
                            this.Levels[0].IndicatedSortDirection = (sortDirection == 1) ? "DESC" : "ASC";
                            if (this.RunningMode != GridRunningMode.Client)
                            {
                                string indicatedSortColumn = this.Levels[0].IndicatedSortColumn;
                                if (indicatedSortColumn.IndexOf(" ") >= 0)
                                {
                                    indicatedSortColumn = "[" + indicatedSortColumn + "]";
                                }
                                string sortExpression = indicatedSortColumn + " " + this.Levels[0].IndicatedSortDirection;
                                if ((this._sortCommandHandler != null) && (sortExpression != this.Sort))
                                {
                                    this.OnSortCommand(new GridSortCommandEventArgs(sortExpression));
                                    dataChanged = true;
                                }
                                // Keeps the last selected level-0 row visible after sorting. Its
                                // SelectedList entry must have three parts: the level "0", the key
                                // field and the URL-encoded key value.
                                if (this.SelectedList.Count > 0)
                                {
                                    string lastSelected = (string)this.SelectedList[this.SelectedList.Count - 1];
                                    string[] selectedParts = lastSelected.Split(new char[] { ' ' });
                                    if ((selectedParts.Length == 3) && (selectedParts[0] == "0"))
                                    {
                                        string keyField = selectedParts[1];
                                        string keyValue = HttpUtility.UrlDecode(selectedParts[2], System.Text.Encoding.UTF8);
                                        // The data view is requested first if none is loaded, then
                                        // rebound so that row positions reflect the new sort
                                        // before the key is searched. dataChanged is cleared
                                        // because this rebind already refreshed the data.
                                        if (this._dataView == null)
                                        {
                                            this.OnNeedDataSource(EventArgs.Empty);
                                        }
                                        this.OnNeedRebind(EventArgs.Empty);
                                        dataChanged = false;
                                        if (this._dataView != null)
                                        {
                                            int rowIndex = this.GetRowIndexFromKey(this._dataView, keyField, keyValue, 0);
                                            if (rowIndex >= 0)
                                            {
                                                // Maps the row position to its page. For example,
                                                // row 23 with PageSize 10 gives Floor(2.3) = 2. The
                                                // rebind then renders that page, and continue moves
                                                // to the next command so that the reset to page 0
                                                // below is skipped.
                                                this.CurrentPageIndex = (int)Math.Floor((double)rowIndex / this.PageSize);
                                                this.OnNeedRebind(EventArgs.Empty);
                                                continue;
                                            }
                                        }
                                    }
                                }
                                // Reached when there is no selection, the selection is not a
                                // level-0 key entry, or the key was not found, so the sort shows
                                // the first page.
                                this.CurrentPageIndex = 0;
                            }
                            break;
                        }
                        // Same layout and key lookup as CHECK, but the event reports the checkbox
                        // as cleared.
                        case "UNCHECK":
                        {
                            if ((parts.Length == 5) && (this._itemCheckChangedHandler != null))
                            {
                                int level = int.Parse(parts[1]);
                                int columnIndex = int.Parse(parts[3]);
                                string rowXml = HttpUtility.UrlDecode(parts[4], System.Text.Encoding.UTF8);
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if ((level == 0) && (this.Levels[0].DataKeyField != ""))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnItemCheckChanged(new GridItemCheckChangedEventArgs(item, this.Levels[level].Columns[columnIndex], false));
                            }
                            break;
                        }
                        // Clears grouping directly, without raising an event or flagging a rebind,
                        // and returns to the first page.
                        case "UNGROUP":
                        {
                            this.GroupBy = string.Empty;
                            this.CurrentPageIndex = 0;
                            break;
                        }
                        case "UNSELECT":
                            break;
                        // The loaded-item lookup happens only on a full postback with view state
                        // disabled. In callbacks or with view state on, the handler receives the
                        // item rebuilt from the posted XML.
                        case "UPDATE":
                        {
                            if (this._updateCommandHandler != null)
                            {
                                int level = int.Parse(parts[1]);
                                string rowXml = HttpUtility.UrlDecode(parts[2], System.Text.Encoding.UTF8);
                                GridItem item = new GridItem(this, level, this.GetXmlValues(this.Levels[level].Columns, rowXml));
                                if (((level == 0) && (this.Levels[0].DataKeyField != "")) && (!this.IsCallback && !this.EnableViewState))
                                {
                                    int index = this.Items.IndexOf(this.Levels[0].DataKeyField, item[this.Levels[0].DataKeyField]);
                                    if (index >= 0)
                                    {
                                        item = this.Items[index];
                                    }
                                }
                                this.OnUpdateCommand(new GridItemEventArgs(item));
                                dataChanged = true;
                            }
                            break;
                        }
                        // Marks the end of a batch: data is reloaded and rebound once for all
                        // changes flagged since the start. The flag is not cleared afterwards, so
                        // a later empty command in the same list rebinds again.
                        case "":
                        {
                            if (dataChanged)
                            {
                                this.OnNeedDataSource(EventArgs.Empty);
                                this.OnNeedRebind(EventArgs.Empty);
                            }
                            break;
                        }
                        // An unrecognised command name raises an exception, which the outer catch
                        // routes like any other failure.
                        default:
                            throw new Exception("Error processing event script: Unknown event: " + parts[0]);
                    }
                }
            }
            catch (Exception exception)
            {
                // During a callback the error is handed to HandleCallbackError so that it is
                // reported through the callback response. On a normal postback it is rethrown with
                // its original stack.
                if (this.CausedCallback)
                {
                    this.HandleCallbackError(exception);
                }
                else
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Emits one bracketed array per column, separated by commas but with none after the last.
        /// The slots are positional, so any optional value that is absent still writes its comma
        /// and leaves an empty slot, keeping every later field at a fixed index. The client reads
        /// these arrays by position, so adding or reordering a slot here changes the meaning of
        /// every slot after it.
        /// </summary>
        private string GenerateColumnData(GridLevel oLevel) {
            StringBuilder builder = new StringBuilder();
            int index = 0;
            foreach (GridColumn column in oLevel.Columns) {
                // An Inherit setting on the column falls back to the grid-wide AllowEditing; True
                // or False on the column overrides it.
                bool editingAllowed = (column.AllowEditing == InheritBool.Inherit) ? this.AllowEditing : (column.AllowEditing == InheritBool.True);
                builder.Append("[");
                builder.Append(this.ObjectToJavaScriptString(column.DataField));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.HeadingText));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(this.GetTypeNum(column.DataType)));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.Width));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.Visible));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.Align.ToString().ToLower()));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.ColumnType.ToString().ToLower()));
                builder.Append(",");
                // The edit control type is written only when it is not Default, leaving an empty
                // slot for Default.
                if (column.EditControlType != GridColumnEditControlType.Default) {
                    builder.Append(this.ObjectToJavaScriptString(column.EditControlType.ToString()));
                }
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString((int)column.DefaultSortDirection));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.SortImageJustify));
                builder.Append(",");
                // The editable flag requires editing to be allowed, and then either an edit server
                // template, or no data-cell template of either kind together with a data field or
                // a CheckBox column type. For example, a bound column with a client template is
                // not editable unless it also has an edit server template.
                builder.Append(this.ObjectToJavaScriptString(editingAllowed && ((column.EditCellServerTemplateId != "") || (((column.DataCellClientTemplateId == "") && (column.DataCellServerTemplateId == "")) && ((column.DataField != "") || (column.ColumnType == GridColumnType.CheckBox))))));
                builder.Append(",");
                // Only the top level writes grouping and sorting permissions, each resolved from
                // the column or inherited from the level. Deeper levels write two empty slots in
                // their place.
                if (this.Levels.IndexOf(oLevel) == 0) {
                    builder.Append(this.ObjectToJavaScriptString((column.AllowGrouping == InheritBool.Inherit) ? oLevel.AllowGrouping : (column.AllowGrouping == InheritBool.True)));
                    builder.Append(",");
                    builder.Append(this.ObjectToJavaScriptString((column.AllowSorting == InheritBool.Inherit) ? oLevel.AllowSorting : (column.AllowSorting == InheritBool.True)));
                    builder.Append(",");
                }
                else {
                    builder.Append(",,");
                }
                builder.Append(this.ObjectToJavaScriptString((column.AllowReordering == InheritBool.Inherit) ? oLevel.AllowReordering : (column.AllowReordering == InheritBool.True)));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString((column.AllowHtmlContent == InheritBool.Inherit) ? this.AllowHtmlContent : (column.AllowHtmlContent == InheritBool.True)));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.IsSearchable));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.DataCellServerTemplateId != string.Empty));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.EditCellServerTemplateId != string.Empty));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(column.TextWrap));
                builder.Append(",");
                // The grip image URL is resolved against ImagesBaseUrl and followed by its height
                // and width. Without a URL, all three slots are left empty.
                if (column.HeadingGripImageUrl != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(Utils.ConvertUrl(base.Context, this.ImagesBaseUrl, column.HeadingGripImageUrl)));
                    builder.Append(",");
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingGripImageHeight));
                    builder.Append(",");
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingGripImageWidth));
                    builder.Append(",");
                }
                else {
                    builder.Append(",,,");
                }
                if (column.HeadingImageUrl != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(Utils.ConvertUrl(base.Context, this.ImagesBaseUrl, column.HeadingImageUrl)));
                    builder.Append(",");
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingImageHeight));
                    builder.Append(",");
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingImageWidth));
                    builder.Append(",");
                }
                else {
                    builder.Append(",,,");
                }
                if (column.DataCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.DataCellCssClass));
                }
                builder.Append(",");
                if (column.HeadingCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingCellCssClass));
                }
                builder.Append(",");
                if (column.HeadingTextCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingTextCssClass));
                }
                builder.Append(",");
                if (column.DataCellClientTemplateId != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.DataCellClientTemplateId));
                }
                builder.Append(",");
                if (column.HeadingCellClientTemplateId != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.HeadingCellClientTemplateId));
                }
                builder.Append(",");
                // The sorted, edit-cell and edit-field CSS classes prefer the column's own value
                // and fall back to the level's, leaving the slot empty if both are empty.
                if (column.SortedDataCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.SortedDataCellCssClass));
                }
                else if (oLevel.SortedDataCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(oLevel.SortedDataCellCssClass));
                }
                builder.Append(",");
                if (column.SortedHeadingCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.SortedHeadingCellCssClass));
                }
                else if (oLevel.SortedHeadingCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(oLevel.SortedHeadingCellCssClass));
                }
                builder.Append(",");
                if (column.EditCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.EditCellCssClass));
                }
                else if (oLevel.EditCellCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(oLevel.EditCellCssClass));
                }
                builder.Append(",");
                if (column.EditFieldCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.EditFieldCssClass));
                }
                else if (oLevel.EditFieldCssClass != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(oLevel.EditFieldCssClass));
                }
                builder.Append(",");
                // GenerateEditOptions already returns array text, so it is appended as is rather
                // than passed through ObjectToJavaScriptString. A column with no foreign table
                // leaves this slot empty.
                if (column.ForeignTable != string.Empty) {
                    builder.Append(this.GenerateEditOptions(column));
                }
                builder.Append(",");
                if (column.CustomEditGetExpression != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.CustomEditGetExpression));
                }
                builder.Append(",");
                if (column.CustomEditSetExpression != string.Empty) {
                    builder.Append(this.ObjectToJavaScriptString(column.CustomEditSetExpression));
                }
                // The fixed-width marker is an extra trailing element that appears only for
                // fixed-width columns, so those arrays are one element longer than the rest.
                if (column.FixedWidth) {
                    builder.Append(",1");
                }
                builder.Append("]");
                if (index < (oLevel.Columns.Count - 1)) {
                    builder.Append(",");
                }
                index++;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Writes one five-element array per conditional format: the client filter followed by the
        /// row, hover, selected and selected-hover CSS classes. The arrays are joined by commas,
        /// and an empty collection yields an empty string.
        /// </summary>
        private string GenerateConditionalFormats(GridConditionalFormatCollection arFormats) {
            StringBuilder builder = new StringBuilder();
            int index = 0;
            foreach (GridConditionalFormat format in arFormats) {
                builder.Append("[");
                builder.Append(this.ObjectToJavaScriptString(format.ClientFilter));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(format.RowCssClass));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(format.HoverRowCssClass));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(format.SelectedRowCssClass));
                builder.Append(",");
                builder.Append(this.ObjectToJavaScriptString(format.SelectedHoverRowCssClass));
                builder.Append("]");
                if (index < (arFormats.Count - 1)) {
                    builder.Append(",");
                }
                index++;
            }
            return builder.ToString();
        }

        /// <summary>
        /// Returns the level's display order with the indexes of hidden columns removed, keeping
        /// the rest in order. For example, order "2,0,1" with column 0 hidden gives "2,1". An empty
        /// order gives an empty string, and a non-numeric or out-of-range entry throws.
        /// </summary>
        private string GenerateDisplayOrder(GridLevel oLevel) {
            StringBuilder builder = new StringBuilder();
            string displayOrder = oLevel.ColumnDisplayOrder;
            if (displayOrder != "") {
                string[] columnIndexes = displayOrder.Split(new char[] { ',' });
                bool first = true;
                foreach (string columnIndexText in columnIndexes) {
                    int columnIndex = int.Parse(columnIndexText);
                    if (oLevel.Columns[columnIndex].Visible) {
                        // The first flag puts commas only between the indexes that are kept, so a
                        // hidden column at the start does not leave a leading comma.
                        if (!first) {
                            builder.Append(",");
                        }
                        builder.Append(columnIndexText);
                        first = false;
                    }
                }
            }
            return builder.ToString();
        }

        /// <summary>
        /// Turns ForeignData, which is split on newline characters only, into an array of
        /// two-element pairs. Consecutive lines are paired with the second line of each pair
        /// written first. For example, "a\nb\nc\nd" gives [["b","a"],["d","c"]] before escaping,
        /// and an empty ForeignData gives "[]".
        /// </summary>
        private string GenerateEditOptions(GridColumn oColumn) {
            StringBuilder builder = new StringBuilder();
            builder.Append("[");
            if (oColumn.ForeignData != "") {
                string[] lines = oColumn.ForeignData.Split(new char[] { '\n' });
                // Stepping by two and requiring i + 1 to exist means a trailing unpaired line is
                // dropped, so "a\nb\nc" yields only one pair.
                for (int i = 0; i + 1 < lines.Length; i += 2) {
                    builder.AppendFormat("[{1},{0}]", this.ObjectToJavaScriptString(lines[i]), this.ObjectToJavaScriptString(lines[i + 1]));
                    // A comma is written only when another complete pair follows, which is when i
                    // + 3 is still within the lines, so no trailing comma appears.
                    if (i + 3 < lines.Length) {
                        builder.Append(",");
                    }
                }
            }
            builder.Append("]");
            return builder.ToString();
        }
    }
}
