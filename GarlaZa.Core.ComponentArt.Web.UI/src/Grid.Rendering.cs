/*
 * Renders the grid in one of three ways: a downlevel fallback, an XML reply to a client callback,
 * or a full uplevel page made of an HTML shell plus an inline script that builds and configures
 * the client-side grid object. ComponentArtRender picks the path, using IsDownLevel first and then
 * a callback flag in the query string built from the sane id. The full render writes a table whose
 * cells carry id suffixes (_header, _dom, _scroll, _footer), two hidden inputs (_EventList, _Data)
 * that post client state back, and a script that waits for the client libraries before creating
 * the grid. On postback, LoadViewState reads the _Data field back, restores level definitions from
 * view state, replays the event list and instantiates server templates. HandleCallback writes
 * parameters, templates and data for one item level inside a GridResponse XML root and ends the
 * response.
 */
using System;
using System.Text;
using System.ComponentModel.Design;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

using GarlaZa.Core.ComponentArt.Licensing;
using GarlaZa.Core.ComponentArt.Licensing.Providers;
using GarlaZa.Core.ComponentArt.Web.UI.Design;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Which output is produced depends first on IsDownLevel and then on the callback flag, so
		/// for an uplevel browser a callback request writes no HTML here; HandleCallback writes the
		/// whole response and ends it.
		/// </summary>
		protected override void ComponentArtRender(HtmlTextWriter output)
		{
			// The sane id prefixes every element id and hidden field name and also names the
			// global JavaScript variable, so these ids must match what LoadViewState reads and
			// what the client script looks up. Example: sane id Grid1 gives Grid1_header,
			// Grid1_dom and Grid1_Data.
			string mySaneId = GetSaneId();
			string dataFieldID = mySaneId + "_Data";

			if(IsDownLevel())
			{
				DownLevelRender(output);
			}
			else
			{
				// The key has the form Cart_{id}_Callback, the same key appended to the default
				// CallbackPrefix below with the value yes, so callbacks sent to that URL arrive
				// here. Only the key's presence is tested, not its value.
				if(Context.Request.QueryString[String.Format("Cart_{0}_Callback", mySaneId)] != null)
				{
					HandleCallback();
				}
				else {
					// Wrapping the writer with an empty tab string means nested tags are written
					// without indentation characters.
					output = new HtmlTextWriter(output, String.Empty);
					StringBuilder script = new StringBuilder();

                    // When an ASP.NET AJAX ScriptManager is on the page, none of the inline script
                    // includes below is written.
                    System.Web.UI.ScriptManager ajaxScriptManager = System.Web.UI.ScriptManager.GetCurrent(this.Page);
                    // Register client-side scripts.
                    if (ajaxScriptManager == null)
                    {
                        if (!IsDownLevel() && Page != null)
                        {
                            // Each registration has an empty body and serves only as a per-page
                            // marker. The first grid on a page writes the include through
                            // WriteGlobalClientScript, and later grids find the key already
                            // registered and skip it, so each file is written once per page. The
                            // first three come from the shared client_scripts resource namespace,
                            // the rest from the Grid one.
                            if (!Page.IsClientScriptBlockRegistered("A573G988.js"))
                            {
                                Page.RegisterClientScriptBlock("A573G988.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.client_scripts", "A573G988.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573P291.js"))
                            {
                                Page.RegisterClientScriptBlock("A573P291.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.client_scripts", "A573P291.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573Z388.js"))
                            {
                                Page.RegisterClientScriptBlock("A573Z388.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.client_scripts", "A573Z388.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573R178.js"))
                            {
                                Page.RegisterClientScriptBlock("A573R178.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts", "A573R178.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573J198.js"))
                            {
                                Page.RegisterClientScriptBlock("A573J198.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts", "A573J198.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573R378.js"))
                            {
                                Page.RegisterClientScriptBlock("A573R378.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts", "A573R378.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573G188.js"))
                            {
                                Page.RegisterClientScriptBlock("A573G188.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts", "A573G188.js");
                            }
                            if (!Page.IsClientScriptBlockRegistered("A573L238.js"))
                            {
                                Page.RegisterClientScriptBlock("A573L238.js", "");
                                WriteGlobalClientScript(output, "GarlaZa.Core.ComponentArt.Web.UI.Grid.client_scripts", "A573L238.js");
                            }
                        }
                    }
                    // Register images to be loaded for preloading.
                    if(!IsDownLevel()) 
					{
						// BuildImageList fills PreloadImages. Preloading markup is written only
						// when that list ends up with at least one entry.
						BuildImageList();
						if(PreloadImages.Count > 0)
						{
							RenderPreloadImages(output);
						}
					}

					RenderServerTemplates(output);

					// On always shows the scrollbar column. Auto shows it only when the records
					// exceed one page. Example: RecordCount 120 with PageSize 50 shows it;
					// RecordCount 50 with PageSize 50 does not, because the test is strictly
					// greater. The same flag later decides the ScrollBar properties, so the markup
					// and the client settings agree.
					bool renderScrollBar = ScrollBar == GridScrollBarMode.On || (ScrollBar == GridScrollBarMode.Auto && RecordCount > PageSize);
					
					// Attributes queued with AddAttribute attach to the next RenderBeginTag, so
					// the control's own attributes, onselectstart and the spacing attributes all
					// land on the outer table tag.
					AddAttributesToRender(output);
					if(!AllowTextSelection)
					{
						// Returning false from onselectstart cancels text selection in browsers
						// that raise that event.
						output.AddAttribute("onselectstart", "return false;");
					}

					output.AddAttribute("cellpadding", "0");
					output.AddAttribute("cellspacing", "0");
					output.AddAttribute("border", "0");
					output.RenderBeginTag(HtmlTextWriterTag.Table);

					// The header row holds a single empty cell identified by the _header suffix.
					// When the scrollbar column exists, the cell spans two columns so it covers
					// both the data and the scrollbar cells.
					if(ShowHeader)
					{
						output.RenderBeginTag(HtmlTextWriterTag.Tr);
						
						if(HeaderCssClass != String.Empty)
						{
							output.AddAttribute("class", HeaderCssClass);
						}
						output.AddAttribute("id", mySaneId + "_header");
						if(renderScrollBar)
						{
							output.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
						}
						output.RenderBeginTag(HtmlTextWriterTag.Td);
						output.RenderEndTag();

						output.RenderEndTag();
					}

					output.RenderBeginTag(HtmlTextWriterTag.Tr);
					
					// The _dom id goes on exactly one element. With horizontal scrolling off it is
					// on the cell itself; with it on, it is on an inner div that scrolls sideways
					// and hides vertical overflow. Either way the data area is reached by the same
					// id. The vertical-align style queued next applies to the cell.
					if(!AllowHorizontalScrolling)
					{
						output.AddAttribute("id", mySaneId + "_dom");
					}
					output.AddStyleAttribute("vertical-align", "top");
					output.RenderBeginTag(HtmlTextWriterTag.Td);

					if(AllowHorizontalScrolling)
					{
						output.AddAttribute("id", mySaneId + "_dom");
						output.AddStyleAttribute("overflow-x", "auto");
						output.AddStyleAttribute("overflow-y", "hidden");
						output.AddStyleAttribute("vertical-align", "top");
						output.AddStyleAttribute("height", "100%");
						// Only a pixel width is copied onto the scrolling div. A percentage width
						// is instead sent to the client as PercentageWidth, and a resize handler
						// is set up for it at the end of the script.
						if(Width.Type == UnitType.Pixel)
						{
							output.AddStyleAttribute("width", Width.ToString());
						}
						output.RenderBeginTag(HtmlTextWriterTag.Div);
					}

					// A non-breaking space keeps the cell from being empty when it is first
					// rendered.
					output.Write("&nbsp;");

					if(AllowHorizontalScrolling)
					{
						output.RenderEndTag();
					}

					output.RenderEndTag();
					
					// The scrollbar cell gets the _scroll suffix, its width from ScrollBarWidth,
					// and full height.
					if(renderScrollBar)
					{
						bool needsScroll = RecordCount > PageSize;
						output.AddAttribute("id", mySaneId + "_scroll");
						output.AddAttribute("width", ScrollBarWidth.ToString());
						output.AddStyleAttribute("height", "100%");
						output.RenderBeginTag(HtmlTextWriterTag.Td);
						output.Write("&nbsp;");
						output.RenderEndTag();
					}

					// Closes the data row. The footer row below mirrors the header, with the
					// _footer suffix and the same colspan rule.
					output.RenderEndTag();

					if(ShowFooter)
					{
						output.RenderBeginTag(HtmlTextWriterTag.Tr);
						
						if(FooterCssClass != String.Empty)
						{
							output.AddAttribute("class", FooterCssClass);
						}
						output.AddAttribute("id", mySaneId + "_footer");
						if(renderScrollBar)
						{
							output.AddAttribute(HtmlTextWriterAttribute.Colspan, "2");
						}
						output.RenderBeginTag(HtmlTextWriterTag.Td);
						output.RenderEndTag();

						output.RenderEndTag();
					}

					// Closes the outer table. The hidden inputs come after it, outside the table.
					output.RenderEndTag();
					
					// Both hidden inputs start empty and are posted with the form. LoadViewState
					// reads Request.Form[sane id + "_Data"], so renaming the _Data field on either
					// side stops client state from being restored.
					output.AddAttribute("id", mySaneId + "_EventList");
					output.AddAttribute("name", mySaneId + "_EventList");
					output.AddAttribute("value", String.Empty);
					output.AddAttribute("type", "hidden");
					output.RenderBeginTag(HtmlTextWriterTag.Input);
					output.RenderEndTag();

					output.AddAttribute("id", mySaneId + "_Data");
					output.AddAttribute("name", mySaneId + "_Data");
					output.AddAttribute("value", String.Empty);
					output.AddAttribute("type", "hidden");
					output.RenderBeginTag(HtmlTextWriterTag.Input);
					output.RenderEndTag();

					// The CDATA markers sit inside JavaScript comments, so XHTML parsers do not
					// treat the script body as markup and browsers ignore the markers.
					script.Append("<script type=\"text/javascript\">\n//<![CDATA[\n");
					script.Append("/*** GarlaZa.Core.ComponentArt.Web.UI.Grid " + VersionString + " " + mySaneId + " ***/\n");
					// The init function is stored on window and checks that every listed client
					// library has set its loaded flag and that the element with ClientID exists.
					// If anything is missing, it reschedules itself 50 ms later and returns, so
					// the script can run before the includes or the DOM are ready. The element
					// check uses ClientID, while the variable names use the sane id.
					script.Append("window.ComponentArt_Init_" + mySaneId + " = function() {\n");					
					script.Append("if(!window.ComponentArt_Page_Loaded ||" +
									"!window.ComponentArt_Grid_Kernel_Loaded || !window.ComponentArt_Grid_Support_Loaded || !window.ComponentArt_Grid_Callback_Loaded || !window.ComponentArt_Grid_Keyboard_Loaded || " +
									"!window.ComponentArt_DragDrop_Loaded || !window.ComponentArt_Keyboard_Loaded || !window.ComponentArt_Utils_Loaded || " +
									"!document.getElementById('" + this.ClientID +"'))\n");
					script.Append("\t{window.setTimeout('window.ComponentArt_Init_" + mySaneId + "()', 50); return; }\n\n");
					
					// The grid object becomes a global named by the sane id. Its Data is the
					// GenerateStorage output for the root Items, followed by the statements from
					// GenerateLevelData.
					script.AppendFormat("window.{0} = new ComponentArt_Grid('{0}');\n", mySaneId);
					script.Append(mySaneId + ".Data = ");
					script.Append(GenerateStorage(Items, 0));
					script.Append(";\n");
					script.Append(GenerateLevelData(mySaneId));
					
					if(ClientTemplates.Count > 0)
					{
						script.Append(mySaneId + ".ClientTemplates = [");
						int j = 0;
						foreach(ClientTemplate template in ClientTemplates)
						{
							// Each template is written inside a single-quoted JavaScript literal,
							// so line breaks are removed and single quotes are escaped. Example:
							// it's becomes it\'s.
							string serializedTemplate = template.Text.Replace("\n","").Replace("\r","").Replace("'", "\\'");
							script.Append("['" + template.ID + "','" + serializedTemplate + "']");
							// The counter puts a comma between entries but not after the last, so
							// three templates give [a,b,c].
							if(j < ClientTemplates.Count - 1)
							{
								script.Append(",");
							}
							j++;
						}
						script.Append("];\n");
					}
					if(Page != null)
					{
						// Postback wraps the page's postback reference for this control, so client
						// code can start a server postback aimed at this IPostBackEventHandler.
						script.Append(mySaneId + ".Postback = function() { " + Page.GetPostBackEventReference(this) + " };\n");
					}
					// When the sane id differs from ID, a second global named by ID points to the
					// same object unless that name is already taken, and GlobalAlias records the
					// alias.
					if(this.ID != mySaneId)
					{
						script.Append("if(!window['" + this.ID + "']) { window['" + this.ID + "'] = window." + mySaneId + "; " + mySaneId + ".GlobalAlias = '" + this.ID + "'; }\n");
					}
					// properties is an array of [name, value] pairs handed to
					// ComponentArt_SetProperties. Boolean options appear only when true, written
					// as 1; otherwise they are omitted. Every entry ends with a comma except the
					// final RecordOffset entry, which keeps the array free of a trailing comma, so
					// any new entry must go before it.
					script.Append("var properties = [\n");
					if(_addRow) script.Append("['AddingRow',1],");
					if(AllowEditing) script.Append("['AllowEditing',1],");
					if(AllowHorizontalScrolling) script.Append("['AllowHorizontalScrolling',1],");
					if(AllowMultipleSelect) script.Append("['AllowMultipleSelect',1],");
					if(AllowPaging) script.Append("['AllowPaging',1],");
					if(AutoAdjustPageSize) script.Append("['AutoAdjustPageSize',1],");
					if(AutoCallBackOnCheckChanged) script.Append("['AutoCallBackOnCheckChanged',1],");
					if(AutoCallBackOnColumnReorder) script.Append("['AutoCallBackOnColumnReorder',1],");
					if(AutoCallBackOnDelete) script.Append("['AutoCallBackOnDelete',1],");
					if(AutoCallBackOnInsert) script.Append("['AutoCallBackOnInsert',1],");
					if(AutoCallBackOnUpdate) script.Append("['AutoCallBackOnUpdate',1],");
					if(AutoFocusSearchBox) script.Append("['AutoFocusSearchBox',1],");
					if(AutoPostBackOnCheckChanged) script.Append("['AutoPostBackOnCheckChanged',1],");
					if(AutoPostBackOnColumnReorder) script.Append("['AutoPostBackOnColumnReorder',1],");
					if(AutoPostBackOnDelete) script.Append("['AutoPostBackOnDelete',1],");
					if(AutoPostBackOnInsert) script.Append("['AutoPostBackOnInsert',1],");
					if(AutoPostBackOnUpdate) script.Append("['AutoPostBackOnUpdate',1],");
					if(AutoPostBackOnSelect) script.Append("['AutoPostBackOnSelect',1],");
					// An explicit CallbackPrefix is used as it is. Otherwise the response URL,
					// with single quotes escaped, gets the callback flag appended with & when the
					// request already has query parameters and ? when it has none. Example: for id
					// Grid1 and URL U with parameters, the result is U&Cart_Grid1_Callback=yes.
					script.Append("['CallbackPrefix','" + (CallbackPrefix != "" ? CallbackPrefix : Utils.GetResponseUrl(this.Context).Replace("'", "\\'") + (Context.Request.QueryString.Count > 0 ? "&" : "?") + "Cart_" + mySaneId + "_Callback=yes") + "'],");
					script.Append("['ClientEvents'," + Utils.ConvertClientEventsToJsObject(_clientEvents) + "],");
					// ClientSideOn values are written without quotes, so they are emitted as
					// JavaScript expressions such as function names rather than as strings.
					if(ClientSideOnAfterCallback != String.Empty) script.Append("['ClientSideOnAfterCallback'," + ClientSideOnAfterCallback + "],");
					if(ClientSideOnBeforeCallback != String.Empty) script.Append("['ClientSideOnBeforeCallback'," + ClientSideOnBeforeCallback + "],");
					if(ClientSideOnCallbackError != String.Empty) script.Append("['ClientSideOnCallbackError'," + ClientSideOnCallbackError + "],");
					if(ClientSideOnCheckChanged != String.Empty) script.Append("['ClientSideOnCheckChanged'," + ClientSideOnCheckChanged + "],");
					if(ClientSideOnColumnReorder != String.Empty) script.Append("['ClientSideOnColumnReorder'," + ClientSideOnColumnReorder + "],");
					if(ClientSideOnColumnResize != String.Empty) script.Append("['ClientSideOnColumnResize'," + ClientSideOnColumnResize + "],");
					if(ClientSideOnDelete != String.Empty) script.Append("['ClientSideOnDelete'," + ClientSideOnDelete + "],");
					if(ClientSideOnDoubleClick != String.Empty) script.Append("['ClientSideOnDoubleClick'," + ClientSideOnDoubleClick + "],");
					if(ClientSideOnGroup != String.Empty) script.Append("['ClientSideOnGroup'," + ClientSideOnGroup + "],");
					if(ClientSideOnInsert != String.Empty) script.Append("['ClientSideOnInsert'," + ClientSideOnInsert + "],");
					if(ClientSideOnLoad != String.Empty) script.Append("['ClientSideOnLoad'," + ClientSideOnLoad + "],");
					if(ClientSideOnPage != String.Empty) script.Append("['ClientSideOnPage'," + ClientSideOnPage + "],");
					if(ClientSideOnSelect != String.Empty) script.Append("['ClientSideOnSelect'," + ClientSideOnSelect + "],");
					if(ClientSideOnSort != String.Empty) script.Append("['ClientSideOnSort'," + ClientSideOnSort + "],");
					if(ClientSideOnUpdate != String.Empty) script.Append("['ClientSideOnUpdate'," + ClientSideOnUpdate + "],");
					// Image URLs pass through Utils.ConvertUrl against ImagesBaseUrl before being
					// quoted. The folder URLs further down use an empty base instead.
					if(CollapseImageUrl != String.Empty) script.Append("['CollapseImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, CollapseImageUrl) + "'],");
					script.Append("['CellSpacing'," + CellSpacing + "],");
					script.Append("['CheckedList'," + GenerateList(CheckedList, 3) + "],");
					script.Append("['CollapseDuration'," + CollapseDuration + "],");
					// Enum settings are sent as their integer values, so the client works with
					// numeric codes; changing an enum's numbering changes what the client
					// receives.
					script.Append("['CollapseSlide'," + ((int)CollapseSlide).ToString() + "],");
					script.Append("['CollapseTransition'," + ((int)CollapseTransition).ToString() + "],");
					if(CollapseTransitionCustomFilter != String.Empty) script.Append("['CollapseTransitionCustomFilter','" + CollapseTransitionCustomFilter + "'],");
					if(ColumnResizeDistributeWidth) script.Append("['ColumnResizeDistributeWidth',1],");
					script.Append("['CurrentPageIndex'," + CurrentPageIndex + "],");
					if(Debug) script.Append("['Debug',1],");
					// A non-null _editingId sends both the id of the item being edited and an
					// EditingDirty flag.
					if(_editingId != null)
					{
						script.Append("['EditingId','" + _editingId + "'],");
						script.Append("['EditingDirty',1],");
					}
					if(EditOnClickSelectedItem) script.Append("['EditOnClickSelectedItem',1],");
					// HttpUtility.JavaScriptStringEncode escapes quotes, backslashes and newlines,
					// so the text cannot end the single-quoted literal early.
					// GroupingNotificationText and SearchText get the same treatment.
					if(EmptyGridText != String.Empty) script.Append("['EmptyGridText','" + HttpUtility.JavaScriptStringEncode(EmptyGridText) + "'],");
					if(EnableViewState) script.Append("['EnableViewState',1],");
					// The expand/collapse image size is sent whenever either image URL is set,
					// even if only one of the two is set.
					if(CollapseImageUrl != String.Empty || ExpandImageUrl != String.Empty)
					{
						script.Append("['ExpandCollapseImageHeight'," + ExpandCollapseImageHeight + "],");
						script.Append("['ExpandCollapseImageWidth'," + ExpandCollapseImageWidth + "],");
					}
					script.Append("['ExpandDuration'," + ExpandDuration + "],");
					script.Append("['ExpandSlide'," + ((int)ExpandSlide).ToString() + "],");
					script.Append("['ExpandTransition'," + ((int)ExpandTransition).ToString() + "],");
					if(ExpandTransitionCustomFilter != String.Empty) script.Append("['ExpandTransitionCustomFilter','" + ExpandTransitionCustomFilter + "'],");
					script.Append("['ExpandedList'," + GenerateList(ExpandedList, 0) + "],");
					if(ExpandImageUrl != String.Empty) script.Append("['ExpandImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, ExpandImageUrl) + "'],");
					if(ExternalDropTargets != String.Empty) script.Append("['ExternalDropTargets','" + ExternalDropTargets + "'],");
					if(FillContainer) script.Append("['FillContainer',1],");
					// Group-by and grouping notification settings are sent only with a visible
					// header. In that case GroupingNotificationText is always sent, even when
					// empty, and the sort image size is sent only when at least one sort image is
					// set.
					if(ShowHeader)
					{
						if(GroupByClientTemplateId != String.Empty) script.Append("['GroupByClientTemplateId','" + GroupByClientTemplateId + "'],");
						if(GroupByCssClass != String.Empty) script.Append("['GroupByCssClass','" + GroupByCssClass + "'],");
						if(GroupByTextCssClass != String.Empty) script.Append("['GroupByTextCssClass','" + GroupByTextCssClass + "'],");
						if(GroupBySortAscendingImageUrl != String.Empty || GroupBySortDescendingImageUrl != String.Empty)
						{
							if(GroupBySortAscendingImageUrl != String.Empty) script.Append("['GroupBySortAscendingImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, GroupBySortAscendingImageUrl) + "'],");
							if(GroupBySortDescendingImageUrl != String.Empty) script.Append("['GroupBySortDescendingImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, GroupBySortDescendingImageUrl) + "'],");
							script.Append("['GroupBySortImageHeight'," + GroupBySortImageHeight + "],");
							script.Append("['GroupBySortImageWidth'," + GroupBySortImageWidth + "],");
						}
						script.Append("['GroupingNotificationText','" + HttpUtility.JavaScriptStringEncode(GroupingNotificationText) + "'],");
						if(GroupingNotificationTextCssClass != String.Empty) script.Append("['GroupingNotificationTextCssClass','" + GroupingNotificationTextCssClass + "'],");
						script.Append("['ShowHeader',1],");
					}
					script.Append("['GroupingPageSize'," + GroupingPageSize + "],");
					if(GroupingPageByRow) script.Append("['GroupingPageByRow',1],");
					script.Append("['Groupings'," + GenerateGroupList(GroupBy) + "],");
					script.Append("['Id','" + mySaneId + "'],");
					if(IndentCellCssClass != String.Empty) script.Append("['IndentCellCssClass','" + IndentCellCssClass + "'],");
					if(KeyboardEnabled) script.Append("['KeyboardEnabled',1],");
					script.Append("['IndentCellWidth'," + IndentCellWidth + "],");
					if(ItemDraggingClientTemplateId != String.Empty) script.Append("['ItemDraggingClientTemplateId','" + ItemDraggingClientTemplateId + "'],");
					if(ItemDraggingCssClass != String.Empty) script.Append("['ItemDraggingCssClass','" + ItemDraggingCssClass + "'],");
					if(ItemDraggingEnabled) script.Append("['ItemDraggingEnabled',1],");
					if(LoadingPanelEnabled) script.Append("['LoadingPanelEnabled',1],");
					// The loading panel position and offsets are sent only together with a
					// template id. The position goes through its string conversion rather than an
					// integer cast.
					if(LoadingPanelClientTemplateId != String.Empty)
					{	
						script.Append("['LoadingPanelClientTemplateId','" + LoadingPanelClientTemplateId + "'],");	
						script.Append("['LoadingPanelPosition','" + LoadingPanelPosition + "'],");
						script.Append("['LoadingPanelOffsetX'," + LoadingPanelOffsetX + "],");
						script.Append("['LoadingPanelOffsetY'," + LoadingPanelOffsetY + "],");
					}
					if(NoExpandImageUrl != String.Empty) script.Append("['NoExpandImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, NoExpandImageUrl) + "'],");
					if(OnContextMenu != String.Empty) script.Append("['OnContextMenu'," + OnContextMenu + "],");
					// Pager settings are sent only with a visible footer. The slider settings
					// further down depend on PagerStyle alone.
					if(ShowFooter)
					{
						if(PagerButtonActiveEnabled) script.Append("['PagerButtonActiveEnabled',1],");
						if(PagerButtonHoverEnabled) script.Append("['PagerButtonHoverEnabled',1],");
						script.Append("['PagerButtonHeight'," + PagerButtonHeight + "],");
						script.Append("['PagerButtonWidth'," + PagerButtonWidth + "],");
						script.Append("['PagerButtonPadding'," + PagerButtonPadding + "],");
						// ConvertUrl gets an empty base, and a slash is added when the configured
						// value lacks one. Example: pager becomes the converted URL followed by /,
						// while pager/ gets nothing added.
						if(PagerImagesFolderUrl != String.Empty) script.Append("['PagerImagesFolderUrl','" + Utils.ConvertUrl(this.Context, "", PagerImagesFolderUrl) + (PagerImagesFolderUrl.EndsWith("/") ? "" : "/") + "'],");
						if(PagerInfoClientTemplateId != String.Empty) script.Append("['PagerInfoClientTemplateId','" + PagerInfoClientTemplateId + "'],");
						if(PagerTextCssClass != String.Empty) script.Append("['PagerTextCssClass','" + PagerTextCssClass + "'],");
						script.Append("['PagerStyle'," + (int)PagerStyle + "],");
						script.Append("['ShowFooter',1],");
					}
					script.Append("['PageSize'," + PageSize + "],");
					if(PreExpandOnGroup) script.Append("['PreExpandOnGroup',1],");
					if(PreloadLevels) script.Append("['PreloadLevels',1],");
					// These positions are sent as lowercased enum member names rather than
					// integers.
					script.Append("['GroupingNotificationPosition','" + GroupingNotificationPosition.ToString().ToLower() + "'],");
					script.Append("['PagerPosition','" + PagerPosition.ToString().ToLower() + "'],");
					script.Append("['PagerInfoPosition','" + PagerInfoPosition.ToString().ToLower() + "'],");
					script.Append("['SearchBoxPosition','" + SearchBoxPosition.ToString().ToLower() + "'],");
					if(renderScrollBar)
					{
						script.Append("['ScrollBar',1],");
						script.Append("['ScrollButtonHeight'," + ScrollButtonHeight + "],");
						script.Append("['ScrollButtonWidth'," + ScrollButtonWidth + "],");
						if(ScrollBarCssClass != String.Empty) script.Append("['ScrollBarCssClass','" + ScrollBarCssClass + "'],");
						if(ScrollGripCssClass != String.Empty) script.Append("['ScrollGripCssClass','" + ScrollGripCssClass + "'],");
						if(ScrollHeaderCssClass != String.Empty) script.Append("['ScrollHeaderCssClass','" + ScrollHeaderCssClass + "'],");
						if(ScrollImagesFolderUrl != String.Empty) script.Append("['ScrollImagesFolderUrl','" + Utils.ConvertUrl(this.Context, "", ScrollImagesFolderUrl) + (ScrollImagesFolderUrl.EndsWith("/") ? "" : "/") + "'],");
						if(ScrollPopupClientTemplateId != String.Empty) script.Append("['ScrollPopupClientTemplateId','" + ScrollPopupClientTemplateId + "'],");
						if(ScrollTopBottomImagesEnabled)
						{
							script.Append("['ScrollTopBottomImagesEnabled',1],");
							script.Append("['ScrollTopBottomImageHeight'," + ScrollTopBottomImageHeight + "],");
							script.Append("['ScrollTopBottomImageWidth'," + ScrollTopBottomImageWidth + "],");
						}
					}
					script.Append("['RunningMode'," + (int)RunningMode + "],");
					script.Append("['SelectedList'," + GenerateList(SelectedList, 2) + "],");
					if(SelfReferencing) script.Append("['SelfReferencing',1],");
					if(ShowSearchBox)
					{
						if(SearchBoxCssClass != String.Empty) script.Append("['SearchBoxCssClass','" + SearchBoxCssClass + "'],");
						if(SearchOnKeyPress) script.Append("['SearchOnKeyPress',1],");
						script.Append("['SearchText','" + HttpUtility.JavaScriptStringEncode(SearchText) + "'],");
						if(SearchTextCssClass != String.Empty) script.Append("['SearchTextCssClass','" + SearchTextCssClass + "'],");
						script.Append("['ShowSearchBox',1],");
					}
					// Slider settings are sent only for the Slider pager style, even when the
					// footer is hidden.
					if(PagerStyle == GridPagerStyle.Slider)
					{
						script.Append("['SliderPopupOffsetX'," + SliderPopupOffsetX + "],");
						script.Append("['SliderGripWidth'," + SliderGripWidth + "],");
						script.Append("['SliderHeight'," + SliderHeight + "],");
						script.Append("['SliderWidth'," + SliderWidth + "],");
						if(SliderPopupClientTemplateId != "") script.Append("['SliderPopupClientTemplateId','" + SliderPopupClientTemplateId + "'],");
					}
					// For a percentage width only the number is sent. Example: 80% sends 80.
					if(Width.Type == UnitType.Percentage)
					{
						script.Append("['PercentageWidth'," + Width.Value + "],");
					}
					if(TreeLineImagesFolderUrl != String.Empty)
					{
						script.Append("['TreeLineImagesFolderUrl','" + Utils.ConvertUrl(this.Context, "", TreeLineImagesFolderUrl) + (TreeLineImagesFolderUrl.EndsWith("/") ? "" : "/") + "'],");
						script.Append("['TreeLineImageHeight'," + TreeLineImageHeight + "],");
						script.Append("['TreeLineImageWidth'," + TreeLineImageWidth + "],");
					}
					// RecordOffset is the last entry and the only one without a trailing comma.
					script.Append("['PageCount'," + PageCount + "],");
					script.Append("['RecordCount'," + RecordCount + "],");
					script.Append("['RecordOffset'," + RecordOffset + "]");
					script.Append("];\n");
					// The properties are applied before Initialize. InitKeyboard, when keyboard
					// support is enabled, runs only after Initialize.
					script.AppendFormat("ComponentArt_SetProperties({0}, properties);\n", mySaneId);
					script.Append(mySaneId + ".Initialize();\n");
					if(KeyboardEnabled)
					{
						script.Append(mySaneId + ".InitKeyboard();\n");
					}
					script.Append("}\n");

					// This handler is defined outside the init function, but it calls
					// ResizeHandler on the global grid object, which exists only once init has
					// completed.
					if(Width.Type == UnitType.Percentage)
					{
						script.Append("window.ComponentArt_" + mySaneId + "_ResizeHandler = function() { " + mySaneId + ".ResizeHandler(); };\n");
					}

					// The init function is called once right away; if the libraries or the DOM are
					// not ready, its own timeout keeps retrying.
					script.Append("\nComponentArt_Init_" + mySaneId + "();\n");
					script.Append("\n//]]>\n</script>\n");

					WriteStartupScript(output, script.ToString());
				}
			}
		}

		/// <summary>
		/// Reads the level and path from Request.Params, which covers query string, form, cookies
		/// and server variables. int.Parse throws when the level parameter is missing or not
		/// numeric. With a path, the children of the item found by GetItemFromPath are used, and
		/// items stays null if no item matches. Without a path, the root Items are used.
		/// </summary>
		private void HandleCallback()
		{
			GridItemCollection items = null;

			string myPrefix = "Cart_" + GetSaneId();
			int callbackLevel = int.Parse(Context.Request.Params[myPrefix + "_Callback_Level"]);
			string callbackPath = Context.Request.Params[myPrefix + "_Callback_Path"];

			if(callbackPath != null)
			{
				GridItem parent = GetItemFromPath(callbackPath);
				if(parent != null)
				{
					items = parent.Items;
				}
			}
			else
			{
				items = Items;
			}
			

			// Clear discards any output already buffered, so the XML is the whole body.
			// Response.End then stops the rest of the page from running. Parameters, templates and
			// data are written in that order inside the GridResponse root.
			this.Context.Response.Clear();
			this.Context.Response.ContentType = "text/xml";

			this.Context.Response.Write("<GridResponse>");
			this.Context.Response.Write(GenerateXmlParams());
            this.Context.Response.Write(GenerateXmlTemplates(items, callbackLevel));
			this.Context.Response.Write(GenerateXmlData(items, callbackLevel));
			this.Context.Response.Write("</GridResponse>");

			this.Context.Response.End();
		}

		/// <summary>
		/// Reports an error to the client in the same GridResponse envelope. The exception message
		/// is wrapped in CDATA so it is not parsed as markup.
		/// </summary>
		private void HandleCallbackError(System.Exception ex)
		{
			this.Context.Response.Clear();
			this.Context.Response.ContentType = "text/xml";

			this.Context.Response.Write("<GridResponse><Error><![CDATA[");
			this.Context.Response.Write(ex.Message);
			this.Context.Response.Write("]]></Error></GridResponse>");

			this.Context.Response.End();
		}

		protected void HandlePostback(string stringArgument)
		{
		}
		
		/// <summary>
		/// An explicit ClientTarget decides the result directly. Under Auto, the result is
		/// downlevel when there is no HTTP context or page, or when the user agent is null or
		/// empty. Otherwise the result comes from user-agent markers.
		/// </summary>
		protected override bool IsDownLevel()
		{
            if (ClientTarget != ClientTargetLevel.Auto)
            {
                return ClientTarget == ClientTargetLevel.Downlevel;
            }
            else
            {
                if (Context == null || Page == null)
                // If we are not running in the context of an HTTP request, or on a Page we should default
                // to downlevel.
                {
                    return true;
                }
                else
                {
                	string uaString = Context.Request.UserAgent;
                	if(uaString == null || uaString == "") return true;
                	else
                	{
                		// A failure while reading MajorVersion is swallowed and leaves 0. That
                		// fails the MSIE and Opera version tests but not the Validator, Gecko or
                		// Safari checks.
                		int majorVer = 0;
                		try
                		{
                			majorVer = Context.Request.Browser.MajorVersion;
                		}
                		catch
                		{
                		}
                		// it has to be IE 5+ strictly speaking (NO MAC => NO Mac IE), or Gecko
                		// or Opera
                		// or Safari, or validator (when downlevel)
                    	if (uaString.IndexOf("Validator") >= 0 || (uaString.IndexOf("MSIE") >= 0 && majorVer >= 5 && !Context.Request.Browser.Platform.ToUpper().StartsWith("MAC")) || uaString.IndexOf("Gecko") >= 0 || (uaString.IndexOf("Opera") >= 0 && majorVer >= 7) || uaString.IndexOf("Safari") >=0)
                    	{
                        	// Examples: an MSIE 6 string with MajorVersion 6 on a Windows platform
                        	// is uplevel, while the same string on a platform starting with MAC is
                        	// downlevel. An Opera string with MajorVersion 6 and none of the other
                        	// markers is downlevel.
                        	return false;
                    	}
                    	else
                    	{
                        	return true;
                    	}
                	}
                }
            }

        }
		
		/// <summary>
		/// Base state is loaded first so that ViewState holds the saved GridLevels XML before
		/// Levels is rebuilt from it.
		/// </summary>
		protected override void LoadViewState(object state)
		{
			base.LoadViewState(state);
			string mySaneId = GetSaneId();

			if(ViewState["GridLevels"] != null)
			{
				Levels.LoadXml((string)ViewState["GridLevels"]);
			}
			
			// The posted _Data field written by the render path is loaded back into the items.
			// Nothing is loaded when the field is absent, for example on a request that did not
			// come from this grid's form.
			string clientData = Context.Request.Form[mySaneId + "_Data"];
			if(clientData != null)
			{
				LoadClientData(clientData);
				// In Client running mode the record count is reset to the loaded item count and
				// the page index is clamped into range. Example: with PageCount 2 and
				// CurrentPageIndex 3 it becomes 1, and with PageCount 0 Math.Max keeps it at 0.
				if(RunningMode == GridRunningMode.Client)
				{
					RecordCount = Items.Count;
					if(!(CurrentPageIndex < PageCount))
					{
						CurrentPageIndex = Math.Max(0,  PageCount - 1);
					}
				}
			}
			// Queued events are replayed only after client data is loaded, so they act on the
			// restored items. Server templates are instantiated last, and then _dataBound is set.
			if(EventList != null && EventList.Count > 0)
			{
				ExecuteScriptStateChanges(EventList);
			}
			InstantiateServerTemplates();
			_dataBound = true;
		}
	}
}
