using System;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Web;
using System.Web.Caching;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Collections.Specialized;
using System.Security.Permissions;
using System.Resources;

using System.Web.Script.Serialization;

using GarlaZa.Core.ComponentArt.Web.UI;
using GarlaZa.Core.ComponentArt.Licensing;
using GarlaZa.Core.ComponentArt.Licensing.Providers;
using GarlaZa.Core.ComponentArt.Web.UI.DataBinding;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	/// <summary>
	///  Renders a sortable, grouping, data-enabled table.
	/// </summary>
	public sealed partial class Grid: WebControl, IPostBackEventHandler
	{
		#region Public Properties

		/// <summary>
		///  The URL of the image to use for indicating that the grouping sort order is ascending.
		/// </summary>
		[Description("The URL of the image to use for indicating that the grouping sort order is ascending.")]
		[DefaultValue("")]
		public string GroupBySortAscendingImageUrl
		{
			get
			{
				// Every ViewState-backed property here follows the same rule. An unset key reads
				// back as the hard-coded fallback, and any assignment stores the value so it
				// round-trips through view state. The fallback in the getter must match the
				// DefaultValue attribute, because the designer compares against that attribute to
				// decide whether to persist the property.
				object val = ViewState ["GroupBySortAscendingImageUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["GroupBySortAscendingImageUrl"] = value;
			}
		}
		/// <summary>
		///  The URL of the image to use for indicating that the grouping sort order is descending.
		/// </summary>
		[Description("The URL of the image to use for indicating that the grouping sort order is descending.")]
		[DefaultValue("")]
		public string GroupBySortDescendingImageUrl
		{
			get
			{
				object val = ViewState ["GroupBySortDescendingImageUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["GroupBySortDescendingImageUrl"] = value;
			}
		}
		/// <summary>
		///  The height (in pixels) of the grouping sort order images.
		/// </summary>
		[Description("The height (in pixels) of the grouping sort order images.")]
		[DefaultValue(0)]
		public int GroupBySortImageHeight
		{
			get
			{
				object val = ViewState ["GroupBySortImageHeight"];
				// Numeric properties cast the stored object straight to int. The ViewState entry
				// must therefore only ever be written through the typed setter.
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["GroupBySortImageHeight"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the grouping sort order images.
		/// </summary>
		[Description("The width (in pixels) of the grouping sort order images.")]
		[DefaultValue(0)]
		public int GroupBySortImageWidth
		{
			get
			{
				object val = ViewState ["GroupBySortImageWidth"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["GroupBySortImageWidth"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the drop-to-group feedback text.
		/// </summary>
		[Description("The CssClass to apply to the drop-to-group feedback text.")]
		[DefaultValue("")]
		public string GroupByTextCssClass
		{
			get
			{
				object val = ViewState ["GroupByTextCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["GroupByTextCssClass"] = value;
			}
		}
		/// <summary>
		///  The location in the Grid to render the drop-to-group indicator.
		/// </summary>
		[Description("The location in the Grid to render the drop-to-group indicator.")]
		[DefaultValue(GridElementPosition.TopLeft)]
		public GridElementPosition GroupingNotificationPosition
		{
			get
			{
				object val = ViewState ["GroupingNotificationPosition"];
				// An unset value reads as TopLeft. Any stored enum value, including one not
				// declared in GridElementPosition, is cast back as is.
				return val == null ? GridElementPosition.TopLeft : (GridElementPosition)val;
			}
			set
			{
				ViewState ["GroupingNotificationPosition"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the grouping notification text.
		/// </summary>
		[Description("The CssClass to apply to the grouping notification text.")]
		[DefaultValue("")]
		public string GroupingNotificationTextCssClass
		{
			get
			{
				object val = ViewState ["GroupingNotificationTextCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["GroupingNotificationTextCssClass"] = value;
			}
		}
		/// <summary>
		///  The text to use for indicating drop-to-group functionality.
		/// </summary>
		[Description("The text to use for indicating drop-to-group functionality.")]
		[DefaultValue("Drag a column to this area to group by it.")]
		public string GroupingNotificationText
		{
			get
			{
				object val = ViewState ["GroupingNotificationText"];
				// An assigned empty string is not null, so it is returned as is rather than
				// replaced by the default sentence. Setting "" hides the text instead of restoring
				// the default.
				return val == null ? "Drag a column to this area to group by it." : (string)val;
			}
			set
			{
				ViewState ["GroupingNotificationText"] = value;
			}
		}
		/// <summary>
		///  Whether to page based on rows rather than groups, when grouped.
		/// </summary>
		[Description("Whether to page based on rows rather than groups, when grouped.")]
		[DefaultValue(false)]
		public bool GroupingPageByRow
		{
			get
			{
				object val = ViewState ["GroupingPageByRow"];
				// Boolean properties that default to false use "val != null && (bool)val". An
				// unset key reads as false, and only an explicitly stored true reads as true.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["GroupingPageByRow"] = value;
			}
		}
		/// <summary>
		///  The page size to use for grouped data.
		/// </summary>
		[Description("The page size to use for grouped data.")]
		[DefaultValue(20)]
		public int GroupingPageSize
		{
			get
			{
				object val = ViewState ["GroupingPageSize"];
				// Consulted by PageCount only when GroupBy is set and GroupingPageByRow is false.
				// Otherwise PageSize governs paging.
				return val == null ? 20 : (int)val;
			}
			set
			{
				ViewState ["GroupingPageSize"] = value;
			}
		}
		/// <summary>
		///  The CssClass to use for the Grid header.
		/// </summary>
		[Description("The CssClass to use for the Grid header.")]
		[DefaultValue("")]
		public string HeaderCssClass
		{
			get
			{
				object val = ViewState ["HeaderCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["HeaderCssClass"] = value;
			}
		}
		/// <summary>
		///  The base to use for URLs of images used in this Grid.
		/// </summary>
		[Description("The base to use for URLs of images used in this Grid.")]
		[DefaultValue("")]
		public string ImagesBaseUrl
		{
			get
			{
				object val = ViewState ["ImagesBaseUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ImagesBaseUrl"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to indentation cells in hierarchical Grids.
		/// </summary>
		[Description("The CssClass to apply to indentation cells in hierarchical Grids.")]
		[DefaultValue("")]
		public string IndentCellCssClass
		{
			get
			{
				object val = ViewState ["IndentCellCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["IndentCellCssClass"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the indent cells in a hierarchical Grid.
		/// </summary>
		[Description("The width (in pixels) of the indent cells in a hierarchical Grid.")]
		[DefaultValue(16)]
		public int IndentCellWidth
		{
			get
			{
				object val = ViewState ["IndentCellWidth"];
				// An unset value reads as 16 pixels. Any stored value, including 0, is returned
				// unchanged.
				return val == null ? 16 : (int)val;
			}
			set
			{
				ViewState ["IndentCellWidth"] = value;
			}
		}
		/// <summary>
		///  Whether we are currently in a callback request.
		///  </summary>
		[Description("Whether we are currently in a callback request.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool IsCallback
		{
			get
			{
				// The request is scanned only on the first read. The result is then cached in
				// _isCallback and _isCallbackProcessed, so later reads in the same instance return
				// it without looking at the request again.
				if (!_isCallbackProcessed)
				{
					if (this.Context != null && this.Context.Request != null)
					{
						string currentKey;
						// Request.Params merges the query string, form fields, cookies and server
						// variables. A matching key from any of these sources marks the request as
						// a callback.
						string[] keys = this.Context.Request.Params.AllKeys;
						for (int i = 0; i < keys.Length; i++)
						{
							currentKey = keys[i];
							// AllKeys can contain null for values posted without a name, so those
							// entries are skipped. A key counts when it starts with "Cart_" and
							// contains "_Callback". The key already begins with "Cart_", so
							// "_Callback" can never be at index 0, and the > 0 test accepts it
							// anywhere after the prefix.
							if (currentKey != null && currentKey.StartsWith("Cart_") && currentKey.IndexOf("_Callback") > 0)
							{
								_isCallback = true;
								_isCallbackProcessed = true;
								break;
							}
						}
					}
					// The flag is set even when there is no Context or Request. If the first read
					// happens before a request is available, IsCallback stays false for the rest
					// of this control's lifetime.
					_isCallbackProcessed = true; 
				}
				// Returns false unless a matching key was found during the single scan.
				return _isCallback;
			}
		}
		/// <summary>
		///  The collection of GridItems in this Grid.
		/// </summary>
		[Description("The collection of GridItems in this Grid.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GridItemCollection Items
		{
			get
			{
				// Created on first access, so this property never returns null. The collection
				// lives in a field rather than in ViewState, so this accessor does not persist it
				// across postbacks.
				if (_items == null)
				{
					_items = new GridItemCollection();
				}
				return _items;
			}
		}
		/// <summary>
		///  Whether to enable keyboard control of this Grid.
		///  </summary>
		[Description("Whether to enable keyboard control of this Grid.")]
		[DefaultValue(true)]
		[Category("Behavior")]
		public bool KeyboardEnabled
		{
			get
			{
				object val = ViewState ["KeyboardEnabled"];
				// Boolean properties that default to true use "val == null || (bool)val". An unset
				// key reads as true, so the feature can only be turned off by explicitly storing
				// false.
				return val == null || (bool)val;
			}
			set
			{
				ViewState ["KeyboardEnabled"] = value;
			}
		}
		/// <summary>
		///  The collection of GridLevels in this Grid.
		/// </summary>
		[Description("The collection of GridLevels in this Grid.")]
		[Browsable(false)]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		public GridLevelCollection Levels
		{
			get
			{
				if (_levels == null)
				{
					// Created lazily like Items, so this property never returns null. It is marked
					// InnerProperty so nested markup fills this same instance. It is held in a
					// field, not in ViewState.
					_levels = new GridLevelCollection();
				}
				return _levels;
			}
		}
		/// <summary>
		///  The ID of the client template to use for feedback while waiting on a callback to complete.
		/// </summary>
		[Description("The ID of the client template to use for feedback while waiting on a callback to complete.")]
		[DefaultValue("")]
		public string LoadingPanelClientTemplateId
		{
			get
			{
				object val = ViewState ["LoadingPanelClientTemplateId"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["LoadingPanelClientTemplateId"] = value;
			}
		}
		/// <summary>
		///  Whether to display a special feedback panel while callback data is loading.
		/// </summary>
		[Description("Whether to display a special feedback panel while callback data is loading.")]
		[DefaultValue(true)]
		[Category("Behavior")]
		public bool LoadingPanelEnabled
		{
			get
			{
				object val = ViewState ["LoadingPanelEnabled"];
				// The loading panel is on by default. Only an explicitly stored false turns it
				// off.
				return val == null || (bool)val;
			}
			set
			{
				ViewState ["LoadingPanelEnabled"] = value;
			}
		}
		/// <summary>
		///  The position of the loading panel relative to the Grid.
		/// </summary>
		[Description("The position of the loading panel relative to the Grid.")]
		[DefaultValue(GridRelativePosition.TopCenter)]
		[Category("Layout")]
		public GridRelativePosition LoadingPanelPosition
		{
			get
			{
				object val = ViewState ["LoadingPanelPosition"];
				// An unset value reads as TopCenter. The stored object is cast directly, so only
				// GridRelativePosition values should be assigned.
				return val == null ? GridRelativePosition.TopCenter : (GridRelativePosition)val;
			}
			set
			{
				ViewState ["LoadingPanelPosition"] = value;
			}
		}
		/// <summary>
		///  The X offset (in pixels) of the loading panel from its relative position.
		/// </summary>
		[Description("The X offset (in pixels) of the loading panel from its relative position.")]
		[DefaultValue(0)]
		public int LoadingPanelOffsetX
		{
			get
			{
				object val = ViewState ["LoadingPanelOffsetX"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["LoadingPanelOffsetX"] = value;
			}
		}
		/// <summary>
		///  The Y offset (in pixels) of the loading panel from its relative position.
		/// </summary>
		[Description("The Y offset (in pixels) of the loading panel from its relative position.")]
		[DefaultValue(0)]
		public int LoadingPanelOffsetY
		{
			get
			{
				object val = ViewState ["LoadingPanelOffsetY"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["LoadingPanelOffsetY"] = value;
			}
		}
		/// <summary>
		///  Whether to enable manual paging in this Grid.
		/// </summary>
		[Description("Whether to enable manual paging in this Grid.")]
		[DefaultValue(false)]
		[Category("Behavior")]
		public bool ManualPaging
		{
			get
			{
				object val = ViewState ["ManualPaging"];
				// Manual paging stays off unless true has been explicitly stored.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ManualPaging"] = value;
			}
		}
		/// <summary>
		///  URL of image to use for indicating the non-expandability of a Grid item.
		/// </summary>
		[Description("URL of image to use for indicating the non-expandability of a Grid item.")]
		[DefaultValue("")]
		public string NoExpandImageUrl
		{
			get
			{
				object val = ViewState ["NoExpandImageUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["NoExpandImageUrl"] = value;
			}
		}
		/// <summary>
		///  The ID of the client-side handler for the OnContextMenu (right-click) event.
		/// </summary>
		[Description("The ID of the client-side handler for the OnContextMenu (right-click) event.")]
		[DefaultValue("")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		[Browsable(false)]
		public string OnContextMenu
		{
			get
			{
				object val = ViewState ["OnContextMenu"];
				// Hidden from both the property browser and IntelliSense, but still stored in and
				// read from ViewState like the other handler IDs.
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["OnContextMenu"] = value;
			}
		}
		/// <summary>
		///  The number of pages in this Grid. Read-only.
		/// </summary>
		[Description("The number of pages in this Grid. Read-only.")]
		public int PageCount
		{
			get
			{
				// While grouped and not paging by row, pages count groups and use
				// GroupingPageSize. In every other case pages count records and use PageSize.
				// GroupingPageByRow therefore switches a grouped Grid back to record-based paging.
				if (GroupBy != "" && !GroupingPageByRow)
				{
					// Example: 45 groups with GroupingPageSize 20 gives 45 / 20 = 2.25, and the
					// ceiling of that is 3 pages. GroupingPageSize is expected to be positive.
					return (int)Math.Ceiling((double)NumGroupings / (double)GroupingPageSize);
				}
				else
				{
					// Example: RecordCount 45 with PageSize 20 gives the ceiling of 2.25, which is
					// 3 pages. RecordCount 40 gives exactly 2 pages, and RecordCount 0 gives 0
					// pages. PageSize is expected to be positive.
					return (int)Math.Ceiling((double)RecordCount / (double)PageSize);
				}
			}
		}
		/// <summary>
		///  Whether to look for and use active images for the pager (on mouse down).
		/// </summary>
		[Description("Whether to look for and use active images for the pager (on mouse down).")]
		[DefaultValue(false)]
		public bool PagerButtonActiveEnabled
		{
			get
			{
				object val = ViewState ["PagerButtonActiveEnabled"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["PagerButtonActiveEnabled"] = value;
			}
		}
		/// <summary>
		///  Whether to look for and use hover images for the pager (on mouse over).
		/// </summary>
		[Description("Whether to look for and use hover images for the pager (on mouse over).")]
		[DefaultValue(false)]
		public bool PagerButtonHoverEnabled
		{
			get
			{
				object val = ViewState ["PagerButtonHoverEnabled"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["PagerButtonHoverEnabled"] = value;
			}
		}
		/// <summary>
		///  The height (in pixels) of pager buttons.
		/// </summary>
		[Description("The height (in pixels) of pager buttons.")]
		[DefaultValue(0)]
		public int PagerButtonHeight
		{
			get
			{
				object val = ViewState ["PagerButtonHeight"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["PagerButtonHeight"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of pager buttons.
		/// </summary>
		[Description("The width (in pixels) of pager buttons.")]
		[DefaultValue(0)]
		public int PagerButtonWidth
		{
			get
			{
				object val = ViewState ["PagerButtonWidth"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["PagerButtonWidth"] = value;
			}
		}
		/// <summary>
		///  The padding (in pixels) to apply to the pager buttons. Default: 5.
		/// </summary>
		[Description("The padding (in pixels) to apply to the pager buttons. Default: 5.")]
		[DefaultValue(5)]
		public int PagerButtonPadding
		{
			get
			{
				object val = ViewState ["PagerButtonPadding"];
				// An unset value reads as 5 pixels of padding. A stored 0 is kept as 0 and does
				// not fall back to 5.
				return val == null ? 5 : (int)val;
			}
			set
			{
				ViewState ["PagerButtonPadding"] = value;
			}
		}
		/// <summary>
		///  The URL of the folder which contains pager images.
		/// </summary>
		[Description("The URL of the folder which contains pager images.")]
		[DefaultValue("")]
		public string PagerImagesFolderUrl
		{
			get
			{
				object val = ViewState ["PagerImagesFolderUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["PagerImagesFolderUrl"] = value;
			}
		}
		/// <summary>
		///  The relative position within the Grid of the pager info panel.
		/// </summary>
		[Description("The relative position within the Grid of the pager info panel.")]
		[DefaultValue(GridElementPosition.BottomRight)]
		public GridElementPosition PagerInfoPosition
		{
			get
			{
				object val = ViewState ["PagerInfoPosition"];
				// An unset value reads as BottomRight, so the pager info panel sits opposite the
				// pager's default BottomLeft position.
				return val == null ? GridElementPosition.BottomRight : (GridElementPosition)val;
			}
			set
			{
				ViewState ["PagerInfoPosition"] = value;
			}
		}
		/// <summary>
		///  The ID of the client template to use for the pager info panel.
		/// </summary>
		[Description("The ID of the client template to use for the pager info panel.")]
		[DefaultValue("")]
		public string PagerInfoClientTemplateId
		{
			get
			{
				object val = ViewState ["PagerInfoClientTemplateId"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["PagerInfoClientTemplateId"] = value;
			}
		}
		/// <summary>
		///  The relative position within the Grid of the pager.
		/// </summary>
		[Description("The relative position within the Grid of the pager.")]
		[DefaultValue(GridElementPosition.BottomLeft)]
		public GridElementPosition PagerPosition
		{
			get
			{
				object val = ViewState ["PagerPosition"];
				return val == null ? GridElementPosition.BottomLeft : (GridElementPosition)val;
			}
			set
			{
				ViewState ["PagerPosition"] = value;
			}
		}
		/// <summary>
		///  The type of pager to render.
		/// </summary>
		[Description("The type of pager to render.")]
		[DefaultValue(GridPagerStyle.Numbered)]
		public GridPagerStyle PagerStyle
		{
			get
			{
				object val = ViewState ["PagerStyle"];
				// An unset value reads as Numbered. The stored enum is returned without
				// validation.
				return val == null ? GridPagerStyle.Numbered : (GridPagerStyle)val;
			}
			set
			{
				ViewState ["PagerStyle"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the pager text.
		/// </summary>
		[Description("The CssClass to apply to the pager text.")]
		[DefaultValue("")]
		public string PagerTextCssClass
		{
			get
			{
				object val = ViewState ["PagerTextCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["PagerTextCssClass"] = value;
			}
		}
		/// <summary>
		///  The number of items to render per page of the Grid. Default: 20.
		/// </summary>
		[Description("The number of items to render per page of the Grid. Default: 20.")]
		[DefaultValue(20)]
		public int PageSize
		{
			get
			{
				object val = ViewState ["PageSize"];
				// Governs PageCount for ungrouped data, and for grouped data when
				// GroupingPageByRow is true.
				return val == null ? 20 : (int)val;
			}
			set
			{
				ViewState ["PageSize"] = value;
			}
		}
		/// <summary>
		///  Whether to pre-expand all groups.
		/// </summary>
		[Description("Whether to pre-expand all groups.")]
		[DefaultValue(false)]
		[Category("Behavior")]
		public bool PreExpandOnGroup
		{
			get
			{
				object val = ViewState ["PreExpandOnGroup"];
				// Groups are not pre-expanded unless true has been explicitly stored.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["PreExpandOnGroup"] = value;
			}
		}
		/// <summary>
		///  A list of images to preload.
		/// </summary>
		[Description("A list of images to preload.")]
		StringCollection PreloadImages
		{
			get
			{
				// Created lazily, so this property never returns null. Without an access modifier
				// this property is private to Grid and is not part of the public surface.
				if (_preloadImages == null)
				{
					_preloadImages = new StringCollection();
				}
				return _preloadImages;
			}
		}
		/// <summary>
		///  Whether to pre-load all levels. Default: true.
		/// </summary>
		[Description("Whether to pre-load all levels. Default: true.")]
		[DefaultValue(true)]
		[Category("Behavior")]
		public bool PreloadLevels
		{
			get
			{
				object val = ViewState ["PreloadLevels"];
				// Levels are preloaded unless false has been explicitly stored.
				return val == null || (bool)val;
			}
			set
			{
				ViewState ["PreloadLevels"] = value;
			}
		}
		/// <summary>
		///  The number of items (records) that this Grid contains.
		/// </summary>
		[Description("The number of items (records) that this Grid contains.")]
		public int RecordCount
		{
			get
			{
				object val = ViewState ["RecordCount"];
				// Reads as 0 until assigned. Because PageCount is derived from this value, it also
				// reads as 0 pages until the count is known.
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["RecordCount"] = value;
			}
		}
		/// <summary>
		///  The offset to render items from. Setting this will override the paging mechanism.
		/// </summary>
		[Description("The offset to render items from. Setting this will override the paging mechanism.")]
		[DefaultValue(-1)]
		public int RecordOffset
		{
			get
			{
				object val = ViewState ["RecordOffset"];
				// -1 is the value returned when nothing has been stored. Any other stored value is
				// the offset that, per the summary, replaces the normal paging position.
				return val == null ? -1 : (int)val;
			}
			set
			{
				ViewState ["RecordOffset"] = value;
			}
		}
		/// <summary>
		///  The ID of the client template to use for the item being dragged.
		/// </summary>
		[Description("The ID of the client template to use for the item being dragged.")]
		[DefaultValue("")]
		public string ItemDraggingClientTemplateId
		{
			get
			{
				object val = ViewState ["ItemDraggingClientTemplateId"];
				return val == null ? "" : (string)val;
			}
			set
			{
				ViewState ["ItemDraggingClientTemplateId"] = value;
			}
		}
		/// <summary>
		///  The CSS class to apply to the item being dragged.
		/// </summary>
		[Description("The CSS class to apply to the item being dragged.")]
		[DefaultValue("")]
		public string ItemDraggingCssClass
		{
			get
			{
				object val = ViewState ["ItemDraggingCssClass"];
				return val == null ? "" : (string)val;
			}
			set
			{
				ViewState ["ItemDraggingCssClass"] = value;
			}
		}
		/// <summary>
		///  Whether to permit items to be dragged.
		/// </summary>
		[Description("Whether to permit items to be dragged.")]
		[DefaultValue(false)]
		public bool ItemDraggingEnabled
		{
			get
			{
				object val = ViewState ["ItemDraggingEnabled"];
				// Dragging stays off unless true has been explicitly stored.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ItemDraggingEnabled"] = value;
			}
		}
		/// <summary>
		///  The running mode to use for this Grid.
		/// </summary>
		[Description("The running mode to use for this Grid.")]
		[DefaultValue(GridRunningMode.Client)]
		public GridRunningMode RunningMode
		{
			get
			{
				object val = ViewState ["RunningMode"];
				// Reads as GridRunningMode.Client unless another mode has been stored.
				return val == null ? GridRunningMode.Client : (GridRunningMode)val;
			}
			set
			{
				ViewState ["RunningMode"] = value;
			}
		}
		/// <summary>
		///  The search term to apply to the data.
		/// </summary>
		[Description("The search term to apply to the data.")]
		[DefaultValue("")]
		public string Search
		{
			get
			{
				object val = ViewState ["Search"];
				// Reads as an empty string until a term is stored. The empty string is the value
				// meaning no search term.
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["Search"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the search box.
		/// </summary>
		[Description("The CssClass to apply to the search box.")]
		[DefaultValue("")]
		public string SearchBoxCssClass
		{
			get
			{
				object val = ViewState ["SearchBoxCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["SearchBoxCssClass"] = value;
			}
		}
		/// <summary>
		///  The position within the Grid to use for the search box.
		/// </summary>
		[Description("The position within the Grid to use for the search box.")]
		[DefaultValue(GridElementPosition.TopRight)]
		public GridElementPosition SearchBoxPosition
		{
			get
			{
				object val = ViewState ["SearchBoxPosition"];
				// An unset value reads as TopRight, which keeps the search box clear of the
				// grouping notification's default TopLeft position.
				return val == null ? GridElementPosition.TopRight : (GridElementPosition)val;
			}
			set
			{
				ViewState ["SearchBoxPosition"] = value;
			}
		}
		/// <summary>
		///  Whether to perform searches every time a key is pressed inside the search box.
		/// </summary>
		[Description("Whether to perform searches every time a key is pressed inside the search box.")]
		[DefaultValue(false)]
		public bool SearchOnKeyPress
		{
			get
			{
				object val = ViewState ["SearchOnKeyPress"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["SearchOnKeyPress"] = value;
			}
		}
		/// <summary>
		///  The text to render next to the search box.
		/// </summary>
		[Description("The text to render next to the search box.")]
		[DefaultValue("Search:")]
		public string SearchText
		{
			get
			{
				object val = ViewState ["SearchText"];
				// An assigned empty string is kept, so the label is removed rather than reverting
				// to "Search:".
				return val == null ? "Search:" : (string)val;
			}
			set
			{
				ViewState ["SearchText"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to text in the search area.
		/// </summary>
		[Description("The CssClass to apply to text in the search area.")]
		[DefaultValue("")]
		public string SearchTextCssClass
		{
			get
			{
				object val = ViewState ["SearchTextCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["SearchTextCssClass"] = value;
			}
		}
		/// <summary>
		///  Whether to display the vertical scroll bar.
		/// </summary>
		[Description("Whether to display the vertical scroll bar.")]
		[DefaultValue(GridScrollBarMode.Off)]
		[Category("Behavior")]
		public GridScrollBarMode ScrollBar
		{
			get
			{
				object val = ViewState ["ScrollBar"];
				// An unset value reads as Off. The stored enum is returned without validation.
				return val == null ? GridScrollBarMode.Off : (GridScrollBarMode)val;
			}
			set
			{
				ViewState ["ScrollBar"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the scroll bar.
		/// </summary>
		[Description("The CssClass to apply to the scroll bar.")]
		[DefaultValue("")]
		public string ScrollBarCssClass
		{
			get
			{
				object val = ViewState ["ScrollBarCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ScrollBarCssClass"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the vertical scroll bar. Default: 19.
		/// </summary>
		[Description("The width (in pixels) of the vertical scroll bar. Default: 19.")]
		[DefaultValue(19)]
		[Category("Appearance")]
		public int ScrollBarWidth
		{
			get
			{
				object val = ViewState ["ScrollBarWidth"];
				// An unset value reads as 19 pixels. A stored 0 is returned unchanged and is not
				// replaced by the default.
				return val == null ? 19 : (int)val;
			}
			set
			{
				ViewState ["ScrollBarWidth"] = value;
			}
		}
		/// <summary>
		///  Whether to look for and use the scroll button active (on mouse down) images.
		/// </summary>
		[Description("Whether to look for and use the scroll button active (on mouse down) images.")]
		[DefaultValue(false)]
		public bool ScrollButtonActiveEnabled
		{
			get
			{
				object val = ViewState ["ScrollButtonActiveEnabled"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ScrollButtonActiveEnabled"] = value;
			}
		}
		/// <summary>
		///  Whether to look for and use the scroll button active (on mouse over) images.
		/// </summary>
		[Description("Whether to look for and use the scroll button active (on mouse over) images.")]
		[DefaultValue(false)]
		public bool ScrollButtonHoverEnabled
		{
			get
			{
				object val = ViewState ["ScrollButtonHoverEnabled"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ScrollButtonHoverEnabled"] = value;
			}
		}
		/// <summary>
		///  The height (in pixels) of the scroll buttons.
		/// </summary>
		[Description("The height (in pixels) of the scroll buttons.")]
		[DefaultValue(0)]
		public int ScrollButtonHeight
		{
			get
			{
				object val = ViewState ["ScrollButtonHeight"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["ScrollButtonHeight"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the scroll buttons.
		/// </summary>
		[Description("The width (in pixels) of the scroll buttons.")]
		[DefaultValue(0)]
		public int ScrollButtonWidth
		{
			get
			{
				object val = ViewState ["ScrollButtonWidth"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["ScrollButtonWidth"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the scroll grip.
		/// </summary>
		[Description("The CssClass to apply to the scroll grip.")]
		[DefaultValue("")]
		public string ScrollGripCssClass
		{
			get
			{
				object val = ViewState ["ScrollGripCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ScrollGripCssClass"] = value;
			}
		}
		/// <summary>
		///  The CssClass to apply to the scroll header cell.
		/// </summary>
		[Description("The CssClass to apply to the scroll header cell.")]
		[DefaultValue("")]
		public string ScrollHeaderCssClass
		{
			get
			{
				object val = ViewState ["ScrollHeaderCssClass"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ScrollHeaderCssClass"] = value;
			}
		}
		/// <summary>
		///  The folder which contains images for the scroll bar.
		/// </summary>
		[Description("The folder which contains images for the scroll bar.")]
		[DefaultValue("")]
		public string ScrollImagesFolderUrl
		{
			get
			{
				object val = ViewState ["ScrollImagesFolderUrl"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ScrollImagesFolderUrl"] = value;
			}
		}
		/// <summary>
		///  The ID of the client template to use for the scroll popup.
		/// </summary>
		[Description("The ID of the client template to use for the scroll popup.")]
		[DefaultValue("")]
		public string ScrollPopupClientTemplateId
		{
			get
			{
				object val = ViewState ["ScrollPopupClientTemplateId"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["ScrollPopupClientTemplateId"] = value;
			}
		}
		/// <summary>
		///  The height (in pixels) of the scrollbar top and bottom images.
		/// </summary>
		[Description("The height (in pixels) of the scrollbar top and bottom images.")]
		[DefaultValue(0)]
		public int ScrollTopBottomImageHeight
		{
			get
			{
				object val = ViewState ["ScrollTopBottomImageHeight"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["ScrollTopBottomImageHeight"] = value;
			}
		}
		/// <summary>
		///  Whether to render scrollbar top and bottom images.
		/// </summary>
		[Description("Whether to render scrollbar top and bottom images.")]
		[DefaultValue(false)]
		public bool ScrollTopBottomImagesEnabled
		{
			get
			{
				object val = ViewState ["ScrollTopBottomImagesEnabled"];
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ScrollTopBottomImagesEnabled"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the scrollbar top and bottom images.
		/// </summary>
		[Description("The width (in pixels) of the scrollbar top and bottom images.")]
		[DefaultValue(0)]
		public int ScrollTopBottomImageWidth
		{
			get
			{
				object val = ViewState ["ScrollTopBottomImageWidth"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["ScrollTopBottomImageWidth"] = value;
			}
		}
		/// <summary>
		///  The collection of selected GridItems. Read-only.
		/// </summary>
		[Description("The collection of selected GridItems. Read-only.")]
		[Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public GridItemCollection SelectedItems
		{
			get
			{
				// Nothing is cached here. Each read calls GetSelectedItems again, so callers that
				// need the same set more than once should keep the returned collection.
				return GetSelectedItems ();
			}
		}
		/// <summary>
		///  Whether the data source is self-referencing. Default: false.
		/// </summary>
		[Description("Whether the data source is self-referencing. Default: false.")]
		[DefaultValue(false)]
		[Category("Behavior")]
		public bool SelfReferencing
		{
			get
			{
				object val = ViewState ["SelfReferencing"];
				// Reads as false unless true has been explicitly stored.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["SelfReferencing"] = value;
			}
		}
		/// <summary>
		///  Collection of GridServerTemplate controls. 
		/// </summary>
		[Description("Collection of GridServerTemplate controls. ")]
		[PersistenceMode(PersistenceMode.InnerProperty)]
		[Browsable(false)]
		public ControlCollection ServerTemplates
		{
			get
			{
				if (_serverTemplates == null)
				{
					// The ControlCollection is owned by this Grid, so controls added to it get
					// this Grid as their Parent. It is a separate collection from the Grid's own
					// Controls, and it is created on first access.
					_serverTemplates = new ControlCollection (this);
				}
				return _serverTemplates;
			}
		}
		/// <summary>
		///  Whether to render the Grid footer.
		///  </summary>
		[Description("Whether to render the Grid footer.")]
		[DefaultValue(true)]
		public bool ShowFooter
		{
			get
			{
				object val = ViewState ["ShowFooter"];
				// The footer is shown unless false has been explicitly stored, unlike ShowHeader
				// and ShowSearchBox, which stay hidden until true is stored.
				return val == null || (bool)val;
			}
			set
			{
				ViewState ["ShowFooter"] = value;
			}
		}
		/// <summary>
		///  Whether to render the search box.
		/// </summary>
		[Description("Whether to render the search box.")]
		[DefaultValue(false)]
		public bool ShowSearchBox
		{
			get
			{
				object val = ViewState ["ShowSearchBox"];
				// The search box stays hidden unless true has been explicitly stored.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ShowSearchBox"] = value;
			}
		}
		/// <summary>
		///  Whether to render the Grid header.
		/// </summary>
		[Description("Whether to render the Grid header.")]
		[DefaultValue(false)]
		public bool ShowHeader
		{
			get
			{
				object val = ViewState ["ShowHeader"];
				// The header is hidden by default. Only an explicitly stored true makes it render.
				return val != null && (bool)val;
			}
			set
			{
				ViewState ["ShowHeader"] = value;
			}
		}
		/// <summary>
		///  The ID of the client template to use for the slider popup.
		/// </summary>
		[Description("The ID of the client template to use for the slider popup.")]
		[DefaultValue("")]
		public string SliderPopupClientTemplateId
		{
			get
			{
				object val = ViewState ["SliderPopupClientTemplateId"];
				return val == null ? string.Empty : (string)val;
			}
			set
			{
				ViewState ["SliderPopupClientTemplateId"] = value;
			}
		}
		/// <summary>
		///  The X offset (in pixels) to use when displaying the slider popup.
		/// </summary>
		[Description("The X offset (in pixels) to use when displaying the slider popup.")]
		[DefaultValue(0)]
		public int SliderPopupOffsetX
		{
			get
			{
				object val = ViewState ["SliderPopupOffsetX"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["SliderPopupOffsetX"] = value;
			}
		}
		/// <summary>
		///  The width (in pixels) of the slider grip.
		/// </summary>
		[Description("The width (in pixels) of the slider grip.")]
		[DefaultValue(0)]
		public int SliderGripWidth
		{
			get
			{
				object val = ViewState ["SliderGripWidth"];
				return val == null ? 0 : (int)val;
			}
			set
			{
				ViewState ["SliderGripWidth"] = value;
			}
		}
		/// <summary>
		///  The height (in pixels) of the slider. Default: 20.
		/// </summary>
		[Description("The height (in pixels) of the slider. Default: 20.")]
		[DefaultValue(20)]
		public int SliderHeight
		{
			get
			{
				object val = ViewState ["SliderHeight"];
				// An unset value reads as 20 pixels. A stored value replaces it even when it is 0.
				return val == null ? 20 : (int)val;
			}
			set
			{
				ViewState ["SliderHeight"] = value;
			}
		}
		#endregion
	}
}
