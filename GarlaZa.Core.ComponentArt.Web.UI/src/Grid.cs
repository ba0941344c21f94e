using System;
using System.Diagnostics;
using System.Collections;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.IO.Compression;
using System.Runtime.InteropServices;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	#region class Grid

	[
	LicenseProvider(typeof(GarlaZa.Core.ComponentArt.Licensing.Providers.RedistributableLicenseProvider)),
	Designer(typeof(GridDesigner)),
	ToolboxData("<{0}:Grid runat=\"server\" Width=\"500\"></{0}:Grid>"),
	ParseChildren(true),
	Guid("0BFF86B9-D270-41D9-870C-AB7F81855AA1")
	]
	
	public sealed partial class Grid : Core.ComponentArt.Web.UI.WebControl, IPostBackEventHandler
	{
		#region Members

		private ArrayList _clientTemplates;
		private DataView _dataView;
		private object _dataSource;
		/// <summary>
		/// Remains null until assigned elsewhere. Code reading these fields must handle null.
		/// </summary>
		private GridItemCollection _items = null;
		private GridLevelCollection _levels = null;
		/// <summary>
		/// Created eagerly, unlike the lazily created collections, so it is never null.
		/// </summary>
		private StringCollection _preloadImages = new StringCollection();
		private ControlCollection _serverTemplates;
		#endregion
		
		#region PersistenceMode Properties

		[
		Description("Collection of client-templates that may be used by this Grid."),
		Browsable(false),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty)
		]
		public ArrayList ClientTemplates
		{
			get
			{
				// Created on first access, so the property never returns null. Markup-declared
				// templates are added to this same instance.
				if (_clientTemplates == null)
				{
					_clientTemplates = new ArrayList();
				}
				return _clientTemplates;
			}
		}
		#endregion

		#region Control Layout
		/// <summary>
		/// Spacing to apply between cells in the Grid.
		/// </summary>
		[
		Description("Spacing to apply between cells in the Grid."),
		DefaultValue(0),
		Category("Layout")
		]
		public int CellSpacing
		{
			get
			{
				object o = this.ViewState["CellSpacing"];
				if(o == null)
				{
					return 0;
				}
				else
				{
					// The setter stores an int, so the cast holds. Writing any other type to this
					// ViewState key by other means throws here.
					return (int)o;
				}
			}
			set
			{
				this.ViewState["CellSpacing"] = value;
			}
		}

		/// <summary>
		/// Whether to take on the dimensions of the containing element.
		/// </summary>
		[
		Description("Whether to take on the dimensions of the containing element."),
		DefaultValue(false),
		Category("Layout")
		]
		public bool FillContainer
		{
			get
			{
				object o = this.ViewState["FillContainer"];
				if(o == null)
				{
					return false;
				}
				else
				{
					return (bool)o;
				}
			}
			set
			{
				this.ViewState["FillContainer"] = value;
			}
		}
		#endregion			
		#region Grid Behaviors
		/// <summary>
		/// Whether to allow multiple selection in this Grid.
		/// </summary>
		[
		Description("Whether to allow multiple selection in this Grid."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool AllowMultipleSelect
		{
			get
			{
				object o = this.ViewState["AllowMultipleSelect"];
				// A missing entry reads as true, matching DefaultValue(true). Only an explicitly
				// stored false disables the feature.
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["AllowMultipleSelect"] = value;
			}
		}
		
		/// <summary>
		/// Whether to allow paging in this Grid.
		/// </summary>
		[
		Description("Whether to allow paging in this Grid."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool AllowPaging
		{
			get
			{
				object o = this.ViewState["AllowPaging"];
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["AllowPaging"] = value;
			}
		}

		/// <summary>
		/// Whether to allow editing of data in this Grid.
		/// </summary>
		[
		Description("Whether to allow editing of data in this Grid."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AllowEditing
		{
			get
			{
				object o = this.ViewState["AllowEditing"];
				// A missing entry reads as false, matching DefaultValue(false). Only an explicitly
				// stored true enables the feature.
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AllowEditing"] = value;
			}
		}
		
		/// <summary>
		/// Whether to automatically adjust the page size to the height of the Grid.
		/// </summary>
		[
		Description("Whether to automatically adjust the page size to the height of the Grid."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoAdjustPageSize
		{
			get
			{
				object o = this.ViewState["AutoAdjustPageSize"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoAdjustPageSize"] = value;
			}
		}
		
		/// <summary>
		/// Whether to switch a selected item into edit mode when it is clicked.
		/// </summary>
		[
		Description("Whether to switch a selected item into edit mode when it is clicked."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool EditOnClickSelectedItem
		{
			get
			{
				object o = this.ViewState["EditOnClickSelectedItem"];
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["EditOnClickSelectedItem"] = value;
			}
		}
		
		/// <summary>
		/// Whether to allow horizontal scrolling of this Grid.
		/// </summary>
		[
		Description("Whether to allow horizontal scrolling of this Grid."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AllowHorizontalScrolling
		{
			get
			{
				object o = this.ViewState["AllowHorizontalScrolling"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AllowHorizontalScrolling"] = value;
			}
		}
		
		/// <summary>
		/// Whether to allow HTML content in this Grid.
		/// </summary>
		[
		Description("Whether to allow HTML content in this Grid."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool AllowHtmlContent
		{
			get
			{
				object o = this.ViewState["AllowHtmlContent"];
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["AllowHtmlContent"] = value;
			}
		}
		
		/// <summary>
		/// Whether to distribute the width difference to all columns to the right, when a column is resized. 
		/// </summary>
		[
		Description("Whether to distribute the width difference to all columns to the right, when a column is resized."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool ColumnResizeDistributeWidth
		{
			get
			{
				object o = this.ViewState["ColumnResizeDistributeWidth"];
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["ColumnResizeDistributeWidth"] = value;
			}
		}
		
		/// <summary>
		/// Whether to allow text selection in this Grid.
		/// </summary>
		[
		Description("Whether to allow text selection in this Grid."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AllowTextSelection
		{
			get
			{
				object o = this.ViewState["AllowTextSelection"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AllowTextSelection"] = value;
			}
		}
		
		/// <summary>
		/// Whether to automatically set focus to the search box.
		/// </summary>
		[
		Description("Whether to automatically set focus to the search box."),
		DefaultValue(true),
		Category("Behavior")
		]
		public bool AutoFocusSearchBox
		{
			get
			{
				object o = this.ViewState["AutoFocusSearchBox"];
				return o == null || (bool)o;
			}
			set
			{
				this.ViewState["AutoFocusSearchBox"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a postback when an item is selected.
		/// </summary>
		[
		Description("Whether to perform a postback when an item is selected."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnSelect
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnSelect"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnSelect"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a postback when an item is checked or unchecked.
		/// </summary>
		[
		Description("Whether to perform a postback when an item is checked or unchecked."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnCheckChanged
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnCheckChanged"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnCheckChanged"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a postback when an item is added.
		/// </summary>
		[
		Description("Whether to perform a postback when an item is added."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnInsert
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnInsert"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnInsert"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a callback when an item is added.
		/// </summary>
		[
		Description("Whether to perform a callback when an item is added."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoCallBackOnInsert
		{
			get
			{
				object o = this.ViewState["AutoCallBackOnInsert"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoCallBackOnInsert"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a postback when an item is edited.
		/// </summary>
		[
		Description("Whether to perform a postback when an item is edited."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnUpdate
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnUpdate"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnUpdate"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a callback when an item is edited.
		/// </summary>
		[
		Description("Whether to perform a callback when an item is edited."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoCallBackOnUpdate
		{
			get
			{
				object o = this.ViewState["AutoCallBackOnUpdate"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoCallBackOnUpdate"] = value;
			}
		}
		/// <summary>
		/// Whether to perform a postback when an item is deleted.
		/// </summary>
		[
		Description("Whether to perform a postback when an item is deleted."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnDelete
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnDelete"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnDelete"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a callback when an item is deleted.
		/// </summary>
		[
		Description("Whether to perform a callback when an item is deleted."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoCallBackOnDelete
		{
			get
			{
				object o = this.ViewState["AutoCallBackOnDelete"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoCallBackOnDelete"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a postback when columns are reordered.
		/// </summary>
		[
		Description("Whether to perform a postback when columns are reordered."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoPostBackOnColumnReorder
		{
			get
			{
				object o = this.ViewState["AutoPostBackOnColumnReorder"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoPostBackOnColumnReorder"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a callback when columns are reordered.
		/// </summary>
		[
		Description("Whether to perform a callback when columns are reordered."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoCallBackOnColumnReorder
		{
			get
			{
				object o = this.ViewState["AutoCallBackOnColumnReorder"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoCallBackOnColumnReorder"] = value;
			}
		}

		/// <summary>
		/// Whether to perform a callback when an item is checked or unchecked.
		/// </summary>
		[
		Description("Whether to perform a callback when an item is checked or unchecked."),
		DefaultValue(false),
		Category("Behavior")
		]
		public bool AutoCallBackOnCheckChanged
		{
			get
			{
				object o = this.ViewState["AutoCallBackOnCheckChanged"];
				return o != null && (bool)o;
			}
			set
			{
				this.ViewState["AutoCallBackOnCheckChanged"] = value;
			}
		}

		/// <summary>
		/// The getter has a side effect. On first read it stores a new empty list in ViewState so
		/// that later Add or Remove calls on the returned list are persisted. Without that store,
		/// changes made before the key exists would be lost.
		/// </summary>
		private ArrayList SelectedList
		{
			get
			{
				// The cast assumes ViewState holds an ArrayList or nothing under this key. Any
				// other type stored here throws InvalidCastException.
				ArrayList selectedList = (ArrayList)this.ViewState["SelectedList"];
				if (selectedList == null)
				{
					selectedList = new ArrayList();
					this.ViewState["SelectedList"] = selectedList;
				}
				return (selectedList);
			}
		}

		/// <summary>
		/// Lazily creates and stores its list in ViewState, as SelectedList does. Callers add and
		/// remove on the returned instance directly.
		/// </summary>
		internal ArrayList CheckedList
		{
			get
			{
				ArrayList checkedList = (ArrayList)this.ViewState["CheckedList"];
				if (checkedList == null)
				{
					checkedList = new ArrayList();
					this.ViewState["CheckedList"] = checkedList;
				}
				return (checkedList);
			}
		}

		/// <summary>
		/// Lazily creates and stores its list in ViewState, as SelectedList does. Every read after
		/// the first returns the same persisted instance.
		/// </summary>
		private ArrayList ExpandedList
		{
			get
			{
				ArrayList expandedList = (ArrayList)this.ViewState["ExpandedList"];
				if (expandedList == null)
				{
					expandedList = new ArrayList();
					this.ViewState["ExpandedList"] = expandedList;
				}
				return (expandedList);
			}
		}

		#endregion
				
		#region Layout Related Properties
		/// <summary>
		/// Text to render to indicate that the Grid has no data.
		/// </summary>
		[
		Description("Text to render to indicate that the Grid has no data."),
		DefaultValue("")
		]
		public string EmptyGridText
		{
			get
			{
				object o = this.ViewState["EmptyGridText"];
				if(o == null)
				{
					// A missing entry returns an empty string, never null. Assigning null stores
					// null, which also reads back as empty.
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["EmptyGridText"] = value;
			}
		}
		#endregion
		
		#region Static Resource Properties
		/// <summary>
		/// The CssClass to use on the footer of the Grid.
		/// </summary>
		[
		Description("The CssClass to use on the footer of the Grid."),
		DefaultValue("")
		]
		public string FooterCssClass
		{
			get
			{
				object o = this.ViewState["FooterCssClass"];
				if(o == null)
				{
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["FooterCssClass"] = value;
			}
		}

		/// <summary>
		/// The ID of the client template to use for the drop-to-group panel on the Grid.
		/// </summary>
		[
		Description("The ID of the client template to use for the drop-to-group panel on the Grid."),
		DefaultValue("")
		]
		public string GroupByClientTemplateId
		{
			get
			{
				object o = this.ViewState["GroupByClientTemplateId"];
				if(o == null)
				{
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["GroupByClientTemplateId"] = value;
			}
		}

		/// <summary>
		/// The CssClass to use for the drop-to-group panel on the Grid.
		/// </summary>
		[
		Description("The CssClass to use for the drop-to-group panel on the Grid."),
		DefaultValue("")
		]
		public string GroupByCssClass
		{
			get
			{
				object o = this.ViewState["GroupByCssClass"];
				if(o == null)
				{
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["GroupByCssClass"] = value;
			}
		}

		/// <summary>
		/// URL of image to use for indicating the collapsability of a Grid item.
		/// </summary>
		[
		Description("URL of image to use for indicating the collapsability of a Grid item."),
		DefaultValue("")
		]
		public string CollapseImageUrl
		{
			get
			{
				object o = this.ViewState["CollapseImageUrl"];
				if(o == null)
				{
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["CollapseImageUrl"] = value;
			}
		}

		/// <summary>
		/// URL of image to use for indicating the expandability of a Grid item.
		/// </summary>
		[
		Description("URL of image to use for indicating the expandability of a Grid item."),
		DefaultValue("")
		]
		public string ExpandImageUrl
		{
			get
			{
				object o = this.ViewState["ExpandImageUrl"];
				if(o == null)
				{
					return string.Empty;
				}
				else
				{
					return (string)o;
				}
			}
			set
			{
				this.ViewState["ExpandImageUrl"] = value;
			}
		}

		/// <summary>
		/// The width (in pixels) of the expand and collapse images.
		/// </summary>
		[
		Description("The width (in pixels) of the expand and collapse images."),
		DefaultValue(0)
		]
		public int ExpandCollapseImageWidth
		{
			get
			{
				object o = this.ViewState["ExpandCollapseImageWidth"];
				if(o == null)
				{
					return 0;
				}
				else
				{
					return (int)o;
				}
			}
			set
			{
				this.ViewState["ExpandCollapseImageWidth"] = value;
			}
		}

		/// <summary>
		/// The height (in pixels) of the expand and collapse images.
		/// </summary>
		[
		Description("The height (in pixels) of the expand and collapse images."),
		DefaultValue(0)
		]
		public int ExpandCollapseImageHeight
		{
			get
			{
				object o = this.ViewState["ExpandCollapseImageHeight"];
				if(o == null)
				{
					return 0;
				}
				else
				{
					return (int)o;
				}
			}
			set
			{
				this.ViewState["ExpandCollapseImageHeight"] = value;
			}
		}
		#endregion

		#region Client Event Handler Properties
		/// <summary>
		/// Client event handler definitions. 
		/// </summary>
		[
		Description("Client event handler definitions."),
		DesignerSerializationVisibility(DesignerSerializationVisibility.Content),
		PersistenceMode(PersistenceMode.InnerProperty),
		Category("Client events")
		]
		public GridClientEvents ClientEvents
		{
			get
			{
				// Created on first access, so callers and the parser always receive a non-null
				// collection.
				if (_clientEvents == null)
				{
					_clientEvents = new GridClientEvents();
				}
				return _clientEvents;
			}
		}

        /// <summary>
        /// Identifier of client-side function to call when an item is double-clicked.
        /// </summary>
        [
        Description("Identifier of client-side function to call when an item is double-clicked."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnDoubleClick
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnDoubleClick"];
			    if(o == null)
			    {
				    // An empty string means no client handler is registered for this event.
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnDoubleClick"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when a checkbox is checked or unchecked.
        /// </summary>
        [
        Description("Identifier of client-side function to call when a checkbox is checked or unchecked."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnCheckChanged
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnCheckChanged"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnCheckChanged"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when columns are reordered.
        /// </summary>
        [
        Description("Identifier of client-side function to call when columns are reordered."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnColumnReorder
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnColumnReorder"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnColumnReorder"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when a columns is resized.
        /// </summary>
        [
        Description("Identifier of client-side function to call when a columns is resized."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnColumnResize
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnColumnResize"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnColumnResize"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call before an item is deleted.
        /// </summary>
        [
        Description("Identifier of client-side function to call before an item is deleted."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnDelete
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnDelete"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnDelete"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when the data is grouped.
        /// </summary>
        [
        Description("Identifier of client-side function to call when the data is grouped."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnGroup
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnGroup"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnGroup"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call before an item is added.
        /// </summary>
        [
        Description("Identifier of client-side function to call before an item is added."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnInsert
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnInsert"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnInsert"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when the Grid is done loading.
        /// </summary>
        [
        Description("Identifier of client-side function to call when the Grid is done loading."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnLoad
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnLoad"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnLoad"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when a paging request is made.
        /// </summary>
        [
        Description("Identifier of client-side function to call when a paging request is made."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnPage
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnPage"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnPage"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when a sort request is made.
        /// </summary>
        [
        Description("Identifier of client-side function to call when a sort request is made."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnSort
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnSort"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnSort"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when an item is selected.
        /// </summary>
        [
        Description("Identifier of client-side function to call when an item is selected."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnSelect
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnSelect"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnSelect"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when an item is edited.
        /// </summary>
        [
        Description("Identifier of client-side function to call when an item is edited."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnUpdate
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnUpdate"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnUpdate"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call before a callback is performed.
        /// </summary>
        [
        Description("Identifier of client-side function to call before a callback is performed."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnBeforeCallback
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnBeforeCallback"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnBeforeCallback"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call after a callback completes.
        /// </summary>
        [
        Description("Identifier of client-side function to call after a callback completes."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnAfterCallback
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnAfterCallback"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnAfterCallback"] = value;
		    }
	    }		
        /// <summary>
        /// Identifier of client-side function to call when a callback error occurs.
        /// </summary>
        [
        Description("Identifier of client-side function to call when a callback error occurs."),
        DefaultValue(""),
        Browsable(false),
        EditorBrowsable(EditorBrowsableState.Never)
	    ]
	    public string ClientSideOnCallbackError
	    {
		    get
		    {
			    object o = this.ViewState["ClientSideOnCallbackError"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ClientSideOnCallbackError"] = value;
		    }
	    }
		#endregion

		#region Expand Behavior
        /// <summary>
        /// The duration (in milliseconds) of the expand animation.
        /// </summary>
        [
        Description("The duration (in milliseconds) of the expand animation."),
        DefaultValue(200),
        Category("Animation")
	    ]
	    public int ExpandDuration
	    {
		    get
		    {
			    object o = this.ViewState["ExpandDuration"];
			    if(o == null)
			    {
				    // This literal must match DefaultValue(200). A missing entry and an explicit
				    // 200 behave the same, but only the latter is serialized.
				    return 200;
			    }
			    else
			    {
				    return (int)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ExpandDuration"] = value;
		    }
	    }		
	    /// <summary>
	    /// The slide type to use for the expand animation.
	    /// </summary>
        [
        Description("The slide type to use for the expand animation."),
        DefaultValue(SlideType.ExponentialDecelerate),
        Category("Animation")
	    ]
	    public SlideType ExpandSlide
	    {
		    get
		    {
			    object o = this.ViewState["ExpandSlide"];
			    if(o == null)
			    {
				    // Must match the DefaultValue attribute, so that the designer omits the
				    // property when it holds the default.
				    return SlideType.ExponentialDecelerate;
			    }
			    else
			    {
				    return (SlideType)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ExpandSlide"] = value;
		    }
	    }		
	    /// <summary>
	    /// The transition effect to use for the expand animation.
	    /// </summary>
        [
        Description("The transition effect to use for the expand animation."),
        DefaultValue(TransitionType.None),
        Category("Animation")
	    ]
	    public TransitionType ExpandTransition
	    {
		    get
		    {
			    object o = this.ViewState["ExpandTransition"];
			    if(o == null)
			    {
				    return TransitionType.None;
			    }
			    else
			    {
				    return (TransitionType)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ExpandTransition"] = value;
		    }
	    }		
        /// <summary>
        /// The string defining a custom transition filter to use for the expand animation.
        /// </summary>
        [
        Description("The string defining a custom transition filter to use for the expand animation."),
        DefaultValue(""),
        Category("Animation")
	    ]
	    public string ExpandTransitionCustomFilter
	    {
		    get
		    {
			    object o = this.ViewState["ExpandTransitionCustomFilter"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ExpandTransitionCustomFilter"] = value;
		    }
	    }
		#endregion
		#region Collapse Behavior
        /// <summary>
        /// The duration (in milliseconds) of the collapse animation.
        /// </summary>
        [
        Description("The duration (in milliseconds) of the collapse animation."),
        DefaultValue(200),
        Category("Animation")
	    ]
	    public int CollapseDuration
	    {
		    get
		    {
			    // The 200 passed here is the fallback when nothing is stored. It must stay equal
			    // to DefaultValue(200), or designer serialization and runtime behaviour disagree.
			    return Utils.ParseInt(this.ViewState["CollapseDuration"], 200);
		    }
		    set
		    {
			    this.ViewState["CollapseDuration"] = value;
		    }
	    }
	    /// <summary>
	    /// The slide type to use for the collapse animation.
	    /// </summary>
        [
        Description("The slide type to use for the collapse animation."),
        DefaultValue(SlideType.ExponentialDecelerate),
        Category("Animation")
	    ]
	    public SlideType CollapseSlide
	    {
		    get
		    {
			    // The fallback comes from Utils.ParseSlideType. The DefaultValue attribute above
			    // must be kept in step with whatever that returns for a missing entry.
			    return Utils.ParseSlideType(this.ViewState["CollapseSlide"]);
		    }
		    set
		    {
			    this.ViewState["CollapseSlide"] = value;
		    }
	    }		
	    /// <summary>
	    /// The transition effect to use for the collapse animation.
	    /// </summary>
        [
        Description("The transition effect to use for the collapse animation."),
        DefaultValue(TransitionType.None),
        Category("Animation")
	    ]
	    public TransitionType CollapseTransition
	    {
		    get
		    {
			    // The fallback comes from Utils.ParseTransitionType. The DefaultValue attribute
			    // above must be kept in step with whatever that returns for a missing entry.
			    return Utils.ParseTransitionType(this.ViewState["CollapseTransition"]);
		    }
		    set
		    {
			    this.ViewState["CollapseTransition"] = value;
		    }
	    }		
        /// <summary>
        /// The string defining a custom transition filter to use for the collapse animation.
        /// </summary>
        [
        Description("The string defining a custom transition filter to use for the collapse animation."),
        DefaultValue(""),
        Category("Animation")
	    ]
	    public string CollapseTransitionCustomFilter
	    {
		    get
		    {
			    object o = this.ViewState["CollapseTransitionCustomFilter"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["CollapseTransitionCustomFilter"] = value;
		    }
	    }
		#endregion
		#region Support Drag and Drop
        /// <summary>
        /// The comma-separated list of IDs of DOM elements and ComponentArt controls which this Grid's items can be dropped onto.
        /// </summary>
        [
        Description("The comma-separated list of IDs of DOM elements and ComponentArt controls which this Grid's items can be dropped onto."),
        DefaultValue(""),
        Category("Animation")
	    ]
	    public string ExternalDropTargets
	    {
		    get
		    {
			    // Stored as one comma-separated string. An empty string means no external targets.
			    object o = this.ViewState["ExternalDropTargets"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["ExternalDropTargets"] = value;
		    }
	    }
		#endregion
		#region Support Filtering and Grouping
        /// <summary>
        /// The filter (SQL WHERE expression) to apply to the data.
        /// </summary>
        [
        Description("The filter (SQL WHERE expression) to apply to the data."),
        DefaultValue("")
	    ]
	    public string Filter
	    {
		    get
		    {
			    // The expression is stored as given. It is not validated here, so a malformed
			    // expression only fails where it is applied to the data.
			    object o = this.ViewState["Filter"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["Filter"] = value;
		    }
	    }		
        /// <summary>
        /// The grouping (SQL GROUP BY expression) to use on the data.
        /// </summary>
        [
        Description("The grouping (SQL GROUP BY expression) to use on the data."),
        DefaultValue("")
	    ]
	    public string GroupBy
	    {
		    get
		    {
			    // Stored as given without validation, the same as Filter.
			    object o = this.ViewState["GroupBy"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["GroupBy"] = value;
		    }
	    }
		#endregion
		#region Callback Properties
        /// <summary>
        /// Callback prefix to use instead of the computed one.
        /// </summary>
        [
        Description("Callback prefix to use instead of the computed one."),
        DefaultValue(""),
        Category("Behavior")
	    ]
	    public string CallbackPrefix
	    {
		    get
		    {
			    // An empty value means no override, so the computed prefix is used.
			    object o = this.ViewState["CallbackPrefix"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["CallbackPrefix"] = value;
		    }
	    }

        /// <summary>
        /// Whether we are currently in a callback request that this control caused.
        /// </summary>
        [
        Description("Whether we are currently in a callback request that this control caused."),
        DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),
        Browsable(false)
	    ]
	    public bool CausedCallback
	    {
		    get
		    {
                // Context or Request can be null, for example at design time. In that case the
                // getter reports false instead of throwing.
                if (this.Context != null && this.Context.Request != null)
                {
                    // The request key is built from the sanitised control ID. For a Grid whose
                    // GetSaneId() returns "Grid1", the key is "Cart_Grid1_Callback". Changing this
                    // format breaks the match with the name the client sends.
                    string pID = string.Format("Cart_{0}_Callback", GetSaneId());
                    object paramsValue = this.Context.Request.Params[pID];
                    // Only the key's presence is tested. An empty value still counts as a
                    // callback, and Request.Params also searches query string, form, cookies and
                    // server variables.
                    if (paramsValue != null)
                    {
					    return true;
				    }
			    }
			
			    return false;
		    }
	    }
		#endregion

		#region Data Properties
        /// <summary>
        /// The current page of data that the Grid is on.
        /// </summary>
        [
        Description("The current page of data that the Grid is on."),
        DefaultValue(0)
	    ]
	    public int CurrentPageIndex
	    {
		    get
		    {
			    // A missing entry means the first page, index 0.
			    object o = this.ViewState["CurrentPageIndex"];
			    if(o == null)
			    {
				    return 0;
			    }
			    else
			    {
				    // No range check is made here. A negative index or one past the last page is
				    // returned as stored.
				    return (int)o;
			    }
		    }
		    set
		    {
			    this.ViewState["CurrentPageIndex"] = value;
		    }
	    }		
        /// <summary>
        /// Whether to provide some debugging feedback at runtime.
        /// </summary>
        [
        Description("Whether to provide some debugging feedback at runtime."),
        DefaultValue(false),
        Category("Behavior")
	    ]
	    public bool Debug
	    {
		    get
		    {
			    object o = this.ViewState["Debug"];
			    if(o == null)
			    {
				    // Off unless explicitly set.
				    return false;
			    }
			    else
			    {
				    return (bool)o;
			    }
		    }
		    set
		    {
			    this.ViewState["Debug"] = value;
		    }
	    }		
        /// <summary>
        /// The DataSource to bind to.
        /// </summary>
        [
        Description("The DataSource to bind to."),
        DefaultValue((string)null)
	    ]
	    public object DataSource
	    {
		    get
		    {
                // The data source lives only in a field, not in ViewState. It does not survive a
                // postback and must be assigned again on each request that binds.
                return _dataSource;
		    }
		    set
		    {
                _dataSource = value;
		    }
	    }		
        /// <summary>
        /// The ID of the data source control to bind to.
        /// </summary>
        [
        Description("The ID of the data source control to bind to."),
        DefaultValue("")
	    ]
	    public string DataSourceID
	    {
		    get
		    {
			    // An empty value means no data source control is named.
			    object o = this.ViewState["DataSourceID"];
			    if(o == null)
			    {
				    return string.Empty;
			    }
			    else
			    {
				    return (string)o;
			    }
		    }
		    set
		    {
			    this.ViewState["DataSourceID"] = value;
		    }
	    }		
		#endregion

		#region Events

        private ArrayList EventList;

        #region Grid item event handlers
        private GridItemEventHandler _insertCommandHandler;
        private GridItemEventHandler _selectCommandHandler;
        private GridItemEventHandler _updateCommandHandler;
        private GridItemEventHandler _deleteCommandHandler;

        private SortCommandEventHandler _sortCommandHandler;
        private NeedRebindEventHandler _needRebindHandler;
        private NeedDataSourceEventHandler _needDataSourceHandler;
        private NeedChildDataSourceEventHandler _needChildDataSourceHandler;
        #endregion

        /// <summary>
        /// Occurs when an item has been checked or unchecked.
        /// </summary>
        private ItemCheckChangedEventHandler _itemCheckChangedHandler;
        /// <summary>
        /// Occurs when an item's command button has been clicked.
        /// </summary>
        private ItemCommandEventHandler _itemCommandHandler;
        /// <summary>
        /// Occurs when the Grid's items are bound to the Grid's DataSource.
        /// </summary>
        private ItemDataBoundEventHandler _itemDataBoundHandler;
        /// <summary>
        /// Occurs when an item has been generated.
        /// </summary>
        private ItemContentCreatedEventHandler _itemContentCreatedHandler;
        private PageIndexChangedEventHandler _pageIndexChangedHandler;
        private ScrollEventHandler _scrollHandler;
        private ColumnReorderEventHandler _columnReorderHandler;
        private FilterCommandEventHandler _filterCommandHandler;
        private GroupCommandEventHandler _groupCommandHandler;
        #endregion
	}

	#endregion
}
