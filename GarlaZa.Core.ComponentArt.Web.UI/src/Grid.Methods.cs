using System;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Data;
using System.Collections;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using System.ComponentModel.Design.Serialization;
using System.Resources;
using GarlaZa.Core.ComponentArt.Licensing;
using GarlaZa.Core.ComponentArt.Web.UI;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		#region Public properties

		/// <summary>
		/// The width (in pixels) of the slider.
		/// </summary>
		/// <remarks>
		/// Default: 300
		/// </remarks>
		[DefaultValue(300)]
		[Description("The width (in pixels) of the slider. Default: 300.")]
		public int SliderWidth 
		{ 
			get 
			{
				object oValue = ViewState["SliderWidth"];
				return (oValue == null) ? 300 : (int)oValue;
			} 
			set { ViewState["SliderWidth"] = value; }
		}

		/// <summary>
		/// The sort order to use on the data (SQL ORDER BY expression).
		/// </summary>
		/// <remarks>
		/// Default: ""
		/// </remarks>
		[DefaultValue("")]
		[Description("The sort order (SQL ORDER BY expression) to use on the data.")]
		public string Sort 
		{ 
			get 
			{
				string sSort = (string)ViewState["Sort"];
				return (sSort == null) ? string.Empty : sSort;
			}
			set { ViewState["Sort"] = value; }
		}

		/// <summary>
		/// The folder containing tree line images for hierarchical displays.
		/// </summary>
		/// <remarks>
		/// Default: ""
		/// </remarks>
		[DefaultValue("")]
		[Description("The folder which contains the tree line images for hierarchical displays.")]
		public string TreeLineImagesFolderUrl 
		{
			get 
			{
				// The ViewState key differs from the property name. Renaming it would drop values
				// already stored under the old key.
				string sValue = (string)ViewState["TreeLineImagesUrl"];
				return (sValue == null) ? "" : sValue;
			}
			set { ViewState["TreeLineImagesUrl"] = value; }	
		}

		/// <summary>
		/// The height (in pixels) of the tree line images.
		/// </summary>
		/// <remarks>
		/// Default: 0 (no height)
		/// </remarks>
		[DefaultValue(0)]
		[Description("The height (in pixels) of the tree line images.")]
		public int TreeLineImageHeight
		{
			get 
			{
				object oValue = ViewState["TreeLineImageHeight"];
				return (oValue == null) ? 0 : (int)oValue;
			}
			set { ViewState["TreeLineImageHeight"] = value; }
		}

		/// <summary>
		/// The width (in pixels) of the tree line images.
		/// </summary>
		/// <remarks>
		/// Default: 0 (no width)
		/// </remarks>
		[DefaultValue(0)]
		[Description("The width (in pixels) of the tree line images.")]
		public int TreeLineImageWidth
		{
			get 
			{
				object oValue = ViewState["TreeLineImageWidth"];
				return (oValue == null) ? 0 : (int)oValue;
			}
			set { ViewState["TreeLineImageWidth"] = value; }
		}

		/// <summary>
		/// Collapses the given grid item.
		/// </summary>
		/// <param name="oItem"></param>
		/// <param name="iLevel"></param>
		public bool Collapse(GridItem oItem, int iLevel)
		{
			// Only items with children and a key field on their level can be collapsed. Otherwise
			// the method returns false without changing anything.
			if (oItem.Items.Count > 0 && Levels.Count > iLevel && Levels[iLevel].DataKeyField != string.Empty)
			{
			    var key = oItem[Levels[iLevel].DataKeyField];
				// Expanded entries have the form "level key". This must match the format used by
				// Expand and IsExpanded, or the entry is not found.
				var sId = $"{iLevel} {key}";
				if (ExpandedList.Contains(sId))
				{
					ExpandedList.Remove(sId);
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Collapses the given grid item.
		/// </summary>
		/// <param name="oItem"></param>
		public bool Collapse(GridItem oItem)
		{
			return Collapse(oItem, 0);
		}

		/// <summary>
		/// Collapses all the grid items.
		/// </summary>
		public void CollapseAll()
		{
			ExpandedList.Clear();
		}

		/// <summary>
		/// Causes the data bound in the data source control to be bound to the Grid.
		/// </summary>
		public override void DataBind()
		{
			var sClientGridId = GetSaneId();
			// A request whose query string carries this grid's callback key switches the grid into
			// callback mode before any binding.
			if (Context.Request.QueryString[$"Cart_{sClientGridId}_Callback"] != null)
			{
				RunningMode = GridRunningMode.Callback;
			}

			// Clear the current items and total record count.
			Items.Clear();
			RecordCount = 0;

			// The DataSourceID lookup runs only when no DataSource was set directly, so an
			// explicit DataSource takes precedence.
			if (_dataSource == null && DataSourceID != string.Empty)
			{
				var oDataSourceControl = Utils.FindControl(this, DataSourceID);
				if (oDataSourceControl == null) throw new Exception($"Data source control '{DataSourceID}' not found.");

				if (oDataSourceControl is SqlDataSource oSqlDataSourceControl)
				{
				    // In DataSet mode Select returns a DataView, which the DataView branch below
				    // binds. Other modes would not return a DataView.
				    if (oSqlDataSourceControl.DataSourceMode != SqlDataSourceMode.DataSet) throw new Exception("DataSourceMode must be set to DataSet on the SqlDataSource control.");
					_dataSource = oSqlDataSourceControl.Select(DataSourceSelectArguments.Empty);
				}
				else if (oDataSourceControl is ObjectDataSource)
				{
					_dataSource = ((ObjectDataSource) oDataSourceControl).Select();
				}
				else if (oDataSourceControl is IListSource)
				{
					_dataSource = ((IListSource) oDataSourceControl).GetList();
				}
				else
				{
					throw new Exception("Data source control must be a SqlDataSource or ObjectDataSource or must implement IListSource.");
				}
			}

			// If the data source is still null, then raise NeedDataSource to make
			// any remaining attempts at databinding.
			//
			if (_dataSource == null)
			{
				OnNeedDataSource(EventArgs.Empty);
			}

			// Now bind to the data.
			//
			if (_dataSource != null)
			{
				if (_dataSource is DataView || _dataSource is DataSet || _dataSource is DataTable)
				{
					if (_dataSource is DataView)
					{
						_dataView = (DataView) _dataSource;
					}
					else if (_dataSource is DataSet)
					{
						// With a DataMember on the first level, that table is bound; otherwise the
						// first table in the set is bound.
						if (Levels.Count > 0 && Levels[0].DataMember != string.Empty)
						{
							_dataView = ((DataSet) _dataSource).Tables[Levels[0].DataMember].DefaultView;
						}
						else
						{
							_dataView = ((DataSet) _dataSource).Tables[0].DefaultView;
						}
					}
					else
					{
						_dataView = ((DataTable) _dataSource).DefaultView;
					}
					DataBindToDataView(_dataView);
				}
				else if (_dataSource is IEnumerable)
				{
					DataBindToEnumerable((IEnumerable) _dataSource);
				}
				else
				{
					throw new Exception($"Cannot bind to data source of type {_dataSource.GetType()}");
				}
			}

			// Instantiate the server templates.
			//
			InstantiateServerTemplates();

			base.DataBind();

			// Set last, so if binding throws, the pre-render step will try to bind again.
			_dataBound = true;
		}

		/// <summary>
		/// Expands the given grid item.
		/// </summary>
		/// <param name="oItem"></param>
		/// <param name="iLevel"></param>
		public bool Expand(GridItem oItem, int iLevel)
		{
			// Only items with children and a key field on their level are recorded as expanded.
			if (oItem.Items.Count > 0 && Levels.Count > iLevel && Levels[iLevel].DataKeyField != String.Empty)
			{
				object oKey = oItem[Levels[iLevel].DataKeyField];
				ExpandedList.Add($"{iLevel} {oKey}");
			    return true;
			}

			return false;
		}

		/// <summary>
		/// Expands the given grid item.
		/// </summary>
		/// <param name="oItem"></param>
		public bool Expand(GridItem oItem)
		{
			return Expand(oItem, 0);
		}

		/// <summary>
		/// Expands all the grid items.
		/// </summary>
		public void ExpandAll()
		{
			// int.MaxValue puts no limit on the depth.
			ExpandAll(int.MaxValue);
		}

		/// <summary>
		/// Expands all the grid items to the given depth.
		/// </summary>
		/// <param name="iDepth"></param>
		public void ExpandAll(int iDepth)
		{
			ExpandAllRecursive(Items, 0, iDepth);
		}

		/// <summary>
		/// Recursive method to expand all the grid items.
		/// </summary>
		/// <param name="arItems"></param>
		/// <param name="iLevel"></param>
		/// <param name="iMaxLevel"></param>
		void ExpandAllRecursive(GridItemCollection arItems, int iLevel, int iMaxLevel)
		{
			// iMaxLevel counts levels from the root. For example, ExpandAll(1) expands only root
			// items, and ExpandAll(2) expands items at levels 0 and 1.
			if (iLevel < iMaxLevel)
			{
				foreach (GridItem oItem in arItems)
				{
					if (oItem.Items.Count > 0)
					{
						Expand(oItem, iLevel);
						ExpandAllRecursive(oItem.Items, iLevel + 1, iMaxLevel);
					}
				}
			}
		}

		/// <summary>
		/// Finds a control instantiated in the given level/item template.
		/// </summary>
		/// <param name="iLevelIndex">The index of the level for whose template to search.</param>
		/// <param name="iColumnIndex">The index of the column for whose template to search.</param>
		/// <param name="oItem">The GridItem within the Grid.Items collection that dictates the item template in which to search.</param>
		/// <param name="sControlId"></param>
		/// <returns></returns>
		public Control FindControl(int iLevelIndex, int iColumnIndex, GridItem oItem, string sControlId)
		{
			int iItemIndex = 0;
			// Only the first level works out a position. For any other level the item index passed
			// to GetTemplateId stays 0.
			if (iLevelIndex == 0 && Levels.Count > 0)
			{
				if (Levels[0].DataKeyField != "")
				{
					// Have to keep matching up items until we find the item we're looking for,
					// so we can get the position in the child items collection and use that to
					// calculate the ID between callbacks.
				    var iDataKeyFieldIndex = Levels[0].Columns.IndexOf(Levels[0].DataKeyField);
				    var oValue = oItem[iDataKeyFieldIndex];
				    var i = 0;
				    foreach (GridItem oRootItem in Items)
					{
						if (Equals(oRootItem[iDataKeyFieldIndex], oValue))
						{
							iItemIndex = i;
							break;
						}
						i++;
					}
				}
				else
				{
					iItemIndex = Items.IndexOf(oItem);
				}
			}
			string sId = GetTemplateId(iLevelIndex, iColumnIndex, iItemIndex, oItem);
			Control oContainer = FindControl(sId);
			if (oContainer != null)
			{
				return oContainer.FindControl(sControlId);
			}
			return null;
		}

		/// <summary>
		/// Finds a control instantiated in the given level/index template.
		/// </summary>
		/// <param name="iLevelIndex">The index of the level for whose template to search.</param>
		/// <param name="iColumnIndex">The index of the column for whose template to search.</param>
		/// <param name="iItemIndex">The index of the GridItem within the Grid.Items collection that dictates the item template in which to search.</param>
		/// <param name="sControlId"></param>
		/// <returns></returns>
		public Control FindControl(int iLevelIndex, int iColumnIndex, int iItemIndex, string sControlId)
		{
			string sId = GetTemplateId(iLevelIndex, iColumnIndex, iItemIndex, Items[iItemIndex]);
			Control oContainer = FindControl(sId);
			if (oContainer != null)
			{
				return oContainer.FindControl(sControlId);
			}
			return null;
		}

		/// <summary>
		/// Finds a control instantiated in the given group template.
		/// </summary>
		/// <param name="sId"></param>
		/// <returns></returns>
		public override Control FindControl(string sId)
		{
			var oControl = base.FindControl(sId);
			if (oControl == null)
			{
				// Template containers can be naming containers of their own, so their children are
				// not reachable through base.FindControl. Each direct child is searched in turn
				// and the first match wins. The search goes only one naming level deep.
				foreach (var oChild in Controls)
				{
				    var oTemp = ((Control) oChild).FindControl(sId);
					if (oTemp != null)
					{
						return oTemp;
					}
				}
			}
			return oControl;
		}

		/// <summary>
		/// Finds a control instantiated in the given item template.
		/// </summary>
		public Control FindControl(int iColumnIndex, int iItemIndex, string sControlId)
		{
			string sId = GetTemplateId(0, iColumnIndex, iItemIndex, Items[iItemIndex]);
			Control oContainer = FindControl(sId);
			if (oContainer != null)
			{
				return oContainer.FindControl(sControlId);
			}
			return null;
		}

		/// <summary>
		/// Adds all the checked items in the collection to the output collection.
		/// </summary>
		/// <param name="arInItems"></param>
		/// <param name="arOutItems"></param>
		/// <param name="iColumnIndex"></param>
		void GetCheckedItems(GridItemCollection arInItems, GridItemCollection arOutItems, int iColumnIndex)
		{
			foreach (GridItem oItem in arInItems)
			{
				var oValue = oItem[iColumnIndex];
				// Counts as checked when the value is boolean true or its text equals "True"
				// ignoring case, so string-typed columns also work.
				if (Equals(oValue, true) || (oValue != null && oValue.ToString().ToLower() == bool.TrueString.ToLower()))
				{
					arOutItems.Add(oItem);
				}
			}
		}

		/// <summary>
		/// Recursive method used to retrieve all the checked items in the collection.
		/// </summary>
		/// <param name="iLevel"></param>
		/// <param name="iInLevel"></param>
		/// <param name="arInItems"></param>
		/// <param name="arOutItems"></param>
		/// <param name="iColumnIndex"></param>
		void GetCheckedItems(int iLevel, int iInLevel, GridItemCollection arInItems, GridItemCollection arOutItems, int iColumnIndex)
		{
			// Descends until the depth reaches iLevel and collects only items at exactly that
			// depth. For example, iLevel 2 scans the grandchildren of the root items.
			if (iLevel > iInLevel)
			{
				foreach (GridItem oItem in arInItems)
				{
					GetCheckedItems(iLevel, iInLevel + 1, oItem.Items, arOutItems, iColumnIndex);
				}
			}
			else
			{
				GetCheckedItems(arInItems, arOutItems, iColumnIndex);
			}
		}

		/// <summary>
		/// Returns all checked GridItem objects for the given GridLevel and GridColumn.
		/// Only works for GridColumns whose ColumnType is GridColumnType.CheckBox.
		/// </summary>
		/// <param name="oLevel"></param>
		/// <param name="oColumn"></param>
		/// <returns></returns>
		public GridItemCollection GetCheckedItems(GridLevel oLevel, GridColumn oColumn)
		{
			GridItemCollection arItems;
			if (oColumn.ColumnType != GridColumnType.CheckBox)
			{
				return null;
			}
			arItems = new GridItemCollection();
			int iLevelIndex = Levels.IndexOf(oLevel);
			// With a DataField, the checked state lives in the item values. Without one, it lives
			// only in CheckedList.
			if (oColumn.DataField != string.Empty)
			{
				int iColumnIndex = oColumn.ColumnIndex;
				GetCheckedItems(iLevelIndex, 0, Items, arItems, iColumnIndex);
			}
			else
			{
				string[] sArray;
				// Entries are space-separated. Part 0 is the level, part 2 is the column index and
				// part 3 is the URL-encoded XML of the item's values, so each entry needs at least
				// four parts.
				foreach (string sValue in CheckedList)
				{
					sArray = sValue.Split(' ');
					if (sArray[2] == oColumn.ColumnIndex.ToString())
					{
						int iLevel = int.Parse(sArray[0]);
						string sXml = HttpUtility.UrlDecode(sArray[3], Encoding.UTF8);
						GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sXml));
						// At the root level with a key field, the rebuilt item is swapped for the
						// bound item with the same key, so callers get the live instance.
						// Otherwise they get a detached item built from the XML.
						if (iLevel == 0  && Levels[0].DataKeyField != "")
						{
							int iItemIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
							if (iItemIndex >= 0)
							{
								oItem = Items[iItemIndex];
							}
						}
						arItems.Add(oItem);
					}
				}
			}
			return arItems;
		}

		/// <summary>
		/// Returns all checked GridItem objects for the given GridColumn.
		/// Only works for GridColumns whose ColumnType is GridColumnType.CheckBox.
		/// </summary>
		/// <param name="oColumn"></param>
		/// <returns></returns>
		public GridItemCollection GetCheckedItems(GridColumn oColumn)
		{
			GridItemCollection arItems;
			if (oColumn.ColumnType != GridColumnType.CheckBox)
			{
				return null;
			}
			arItems = new GridItemCollection();
			// Only root items are scanned here.
			if (oColumn.DataField != string.Empty)
			{
				int iColumnIndex = oColumn.ColumnIndex;
				GetCheckedItems(Items, arItems, iColumnIndex);
			}
			else
			{
				string[] sArray;
				foreach (string sValue in CheckedList)
				{
					sArray = sValue.Split(' ');
					if (sArray[2] == oColumn.ColumnIndex.ToString())
					{
						int iLevel = int.Parse(sArray[0]);
						string sXml = HttpUtility.UrlDecode(sArray[3], Encoding.UTF8);
						GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sXml));
						// At the root level with a key field, the rebuilt item is swapped for the
						// bound item with the same key, so callers get the live instance.
						// Otherwise they get a detached item built from the XML.
						if (iLevel == 0 && Levels[0].DataKeyField != string.Empty)
						{
							int iItemIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
							if (iItemIndex >= 0)
							{
								oItem = Items[iItemIndex];
							}
						}
						arItems.Add(oItem);
					}
				}
			}
			return arItems;
		}

		/// <summary>
		/// Determines if the passed item is expanded.
		/// </summary>
		/// <param name="oItem"></param>
		public bool IsExpanded(GridItem oItem)
		{
			var iLevel = oItem.Level;
			if (Levels.Count > iLevel && Levels[iLevel].DataKeyField != string.Empty)
			{
				var key = oItem[Levels[iLevel].DataKeyField];
				var id = $"{iLevel} {key}";
				if (ExpandedList.Contains(id))
				{
					// A true result also removes the entry, so asking twice about the same item
					// returns false the second time unless it is expanded again in between.
					ExpandedList.Remove(id);
					return true;
				}
			}
			return false;
		}

		public void RaisePostBackEvent(string eventArgument)
		{
			HandlePostback(eventArgument);
		}

		/// <summary>
		/// Selects the given grid item.
		/// </summary>
		/// <remarks>
		/// This method will return false if the item is not found in the items collection, or
		/// the first level has no data key field.
		/// </remarks>
		/// <param name="oItem"></param>
		/// <returns></returns>
		public bool Select(GridItem oItem)
		{
			if (Levels.Count > 0 && Levels[0].DataKeyField != string.Empty)
			{
				// Only items in the root Items collection can be selected.
				int iItemIndex = Items.IndexOf(oItem);
				if (iItemIndex >= 0)
				{
					var key = oItem[Levels[0].DataKeyField];
					var value = ArrayToXml(oItem.ToArray(), true);
					// Selected entries have the form "0 key xml". The level is always 0 here.
					var id = $"0 {key} {value}";
					SelectedList.Add(id);
				    return true;
				}
			}
		    return false;
		}

		/// <summary>
		/// Uncheck all the grid items.
		/// </summary>
		public void UnCheckAll()
		{
			CheckedList.Clear();
		}

		/// <summary>
		/// Unselects all the grid items.
		/// </summary>
		public void UnSelectAll()
		{
			SelectedList.Clear();
		}

		protected override void ComponentArtPreRender(EventArgs oArgs)
		{
			// Lazy databinding, occurs after the handling of a server-side event, so
			// the event isn't slowed down by time-intensive databind code.
			//
			if (!_dataBound)
			{
				DataBind();
			}
			// Down-level browsers do not get the page-loaded flag script.
			if (!IsDownLevel())
			{
				RegisterStartupScript("ComponentArt_Page_Loaded", "<script type=\"text/javascript\">\n//<![CDATA[\nwindow.ComponentArt_Page_Loaded = true;\n//]]>\n</script>");
			}
		}

		#endregion
	}
}
