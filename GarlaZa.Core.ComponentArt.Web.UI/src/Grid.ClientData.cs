/*
 * Turns the grid's level settings and rows into JavaScript array text for the browser, and turns
 * rows posted back from the browser into typed values. Child items nest as trailing sub-arrays.
 * Lookup, formatted and date columns travel as [raw, display] pairs, and "<" and "&" are swapped
 * for placeholder markers on the way out or before XML parsing. Incoming URL-encoded XML is parsed
 * back column by column, and those markers are reversed for string columns. Paging helpers cut a
 * DataView or enumerator down to the current page, optionally by group, and record the group count
 * in NumGroupings. Server templates are instantiated as child controls, which GenerateXmlTemplates
 * later renders into callback XML.
 */
using System;
using System.Collections;
using System.ComponentModel.Design;
using System.Data;
using System.Drawing.Design;
using System.Globalization;
using System.IO;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Web;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.Design;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.Util;
using System.Xml;

using GarlaZa.Core.ComponentArt.Licensing.Providers;

namespace GarlaZa.Core.ComponentArt.Web.UI
{
	public sealed partial class Grid : WebControl, IPostBackEventHandler
	{
		/// <summary>
		/// Total number of distinct groups across the whole view, set by GetPagedRows only when
		/// server-side grouping is active; otherwise it keeps its previous value.
		/// </summary>
		private int NumGroupings;

		#region Private Methods

		#region Generation

		/// <summary>
		/// Emits one JavaScript array of [name, value] pairs per level in a temporary variable
		/// named after the grid variable plus "_level_" and the level index, then creates the level
		/// object and copies the pairs onto it. Most settings are written only when non-empty,
		/// booleans only when true (as 1), and every pair keeps a trailing comma.
		/// </summary>
		private string GenerateLevelData(string sDataGridVarName)
		{
			StringBuilder oBuilder = new StringBuilder();
			ArrayList arProperties = new ArrayList();
			oBuilder.Append(sDataGridVarName + ".Levels = new Array();\n");

			for (int iLevel = 0; iLevel < Levels.Count; iLevel++)
			{
				GridLevel oLevel = (GridLevel) Levels[iLevel];
				// For a grid variable "g" and level 1, this yields "g_level_1".
				string sTempVarName = sDataGridVarName + "_level_" + iLevel;
				oBuilder.Append(sTempVarName + " = [\n");
				oBuilder.Append("['TableName','" + oLevel.TableName + "'],");
				oBuilder.Append("['Columns',[" + GenerateColumnData(oLevel) + "]],");
				oBuilder.Append("['ColumnDisplayOrder',[" + GenerateDisplayOrder(oLevel) + "]],");
				if (oLevel.ConditionalFormats.Count > 0) 
				{
					oBuilder.Append("['ConditionalFormats',[" + GenerateConditionalFormats(oLevel.ConditionalFormats) + "]],");
				}
	  
				// Image URLs go through Utils.ConvertUrl so they are resolved against
				// ImagesBaseUrl rather than sent as typed.
				if (oLevel.ColumnReorderIndicatorImageUrl != string.Empty) 
                        oBuilder.Append("['ColumnReorderIndicatorImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, oLevel.ColumnReorderIndicatorImageUrl) + "'],");
				// Sends the column's position, not its name, so the client refers to the key
				// column by index.
				if (oLevel.DataKeyField != string.Empty) // legacy support
					oBuilder.Append("['DataKeyField'," + oLevel.Columns.IndexOf(oLevel.Columns[oLevel.DataKeyField]) + "],");
				if (oLevel.IndicatedSortColumn != string.Empty) 
				{
					oBuilder.Append("['IndicatedSortColumn'," + oLevel.Columns.IndexOf(oLevel.IndicatedSortColumn) + "],");
					// Any direction other than exactly "DESC" is sent as 0, that is ascending.
					oBuilder.Append("['IndicatedSortDirection'," + (oLevel.IndicatedSortDirection == "DESC" ? 1 : 0) + "],");
				}
				// The filter is sent only in client running mode, where the browser applies it;
				// single quotes are backslash-escaped because the value sits inside a
				// single-quoted script string.
				if (oLevel.FilterExpression != string.Empty && RunningMode == GridRunningMode.Client)
				{
                    oBuilder.Append("['FilterExpression','" + oLevel.FilterExpression.Replace("'", "\\'") + "'],");
				}
				if (oLevel.AlternatingRowCssClass != string.Empty) 
					oBuilder.Append("['AlternatingRowCssClass','" + oLevel.AlternatingRowCssClass + "'],");
				if (oLevel.AlternatingHoverRowCssClass != string.Empty) 
					oBuilder.Append("['AlternatingHoverRowCssClass','" + oLevel.AlternatingHoverRowCssClass + "'],");
				if (oLevel.DataCellCssClass != string.Empty) 
					oBuilder.Append("['DataCellCssClass','" + oLevel.DataCellCssClass + "'],");
				if (oLevel.EditCommandClientTemplateId != string.Empty) 
					oBuilder.Append("['EditCommandClientTemplateId','" + oLevel.EditCommandClientTemplateId + "'],");
				if (oLevel.GroupHeadingClientTemplateId != string.Empty) 
					oBuilder.Append("['GroupHeadingClientTemplateId','" + oLevel.GroupHeadingClientTemplateId + "'],");
				if (oLevel.GroupHeadingCssClass != string.Empty) 
					oBuilder.Append("['GroupHeadingCssClass','" + oLevel.GroupHeadingCssClass + "'],");
				if (oLevel.HeadingCellCssClass != string.Empty) 
					oBuilder.Append("['HeadingCellCssClass','" + oLevel.HeadingCellCssClass + "'],");
				if (oLevel.HeadingCellActiveCssClass != string.Empty) 
					oBuilder.Append("['HeadingCellActiveCssClass','" + oLevel.HeadingCellActiveCssClass + "'],");
				if (oLevel.HeadingCellHoverCssClass != string.Empty) 
					oBuilder.Append("['HeadingCellHoverCssClass','" + oLevel.HeadingCellHoverCssClass + "'],");
				if (oLevel.HeadingRowCssClass != string.Empty) 
					oBuilder.Append("['HeadingRowCssClass','" + oLevel.HeadingRowCssClass + "'],");
				if (oLevel.HeadingSelectorCellCssClass != string.Empty) 
					oBuilder.Append("['HeadingSelectorCellCssClass','" + oLevel.HeadingSelectorCellCssClass + "'],");
				if (oLevel.HeadingTextCssClass != string.Empty) 
					oBuilder.Append("['HeadingTextCssClass','" + oLevel.HeadingTextCssClass + "'],");
				if (oLevel.HoverRowCssClass != string.Empty) 
					oBuilder.Append("['HoverRowCssClass','" + oLevel.HoverRowCssClass + "'],");
				if (oLevel.InsertCommandClientTemplateId != string.Empty) 
					oBuilder.Append("['InsertCommandClientTemplateId','" + oLevel.InsertCommandClientTemplateId + "'],");
				if (oLevel.RowCssClass != string.Empty) 
					oBuilder.Append("['RowCssClass','" + oLevel.RowCssClass + "'],");
				if (oLevel.SelectedRowCssClass != string.Empty) 
					oBuilder.Append("['SelectedRowCssClass','" + oLevel.SelectedRowCssClass + "'],");
				if (oLevel.SelectorImageUrl != string.Empty) 
				{
                    oBuilder.Append("['SelectorImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, oLevel.SelectorImageUrl) + "'],");
					oBuilder.Append("['SelectorImageHeight'," + oLevel.SelectorImageHeight + "],");
					oBuilder.Append("['SelectorImageWidth'," + oLevel.SelectorImageWidth + "],");
				}
				if (oLevel.SelectorCellCssClass != string.Empty) 
					oBuilder.Append("['SelectorCellCssClass','" + oLevel.SelectorCellCssClass + "'],");
				// Always written, even when selector cells are hidden.
				oBuilder.Append("['SelectorCellWidth'," + oLevel.SelectorCellWidth + "],");
				if (oLevel.ShowHeadingCells) 
					oBuilder.Append("['ShowHeadingCells',1],");
				if (oLevel.ShowSelectorCells) 
					oBuilder.Append("['ShowSelectorCells',1],");
				if (oLevel.ShowSortHeadings) 
					oBuilder.Append("['ShowSortHeadings',1],");
				if (oLevel.ShowTableHeading) 
					oBuilder.Append("['ShowTableHeading',1],");
				if (oLevel.SortAscendingImageUrl != string.Empty) 
					oBuilder.Append("['SortAscendingImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, oLevel.SortAscendingImageUrl) + "'],");
				if (oLevel.SortDescendingImageUrl != string.Empty) 
					oBuilder.Append("['SortDescendingImageUrl','" + Utils.ConvertUrl(this.Context, ImagesBaseUrl, oLevel.SortDescendingImageUrl) + "'],");
				// Sort image dimensions are needed as soon as either sort image is set.
				if (oLevel.SortAscendingImageUrl != string.Empty || oLevel.SortDescendingImageUrl != string.Empty) 
				{
					oBuilder.Append("['SortImageHeight'," + oLevel.SortImageHeight + "],");
					oBuilder.Append("['SortImageWidth'," + oLevel.SortImageWidth + "],");
				}
				if (oLevel.SortedDataCellCssClass != string.Empty) 
					oBuilder.Append("['SortedDataCellCssClass','" + oLevel.SortedDataCellCssClass + "'],");
				if (oLevel.SortedHeadingCellCssClass != string.Empty) 
					oBuilder.Append("['SortedHeadingCellCssClass','" + oLevel.SortedHeadingCellCssClass + "'],");
				if (oLevel.SortHeadingCssClass != string.Empty) 
					oBuilder.Append("['SortHeadingCssClass','" + oLevel.SortHeadingCssClass + "'],");
				if (oLevel.SortHeadingClientTemplateId != string.Empty) 
					oBuilder.Append("['SortHeadingClientTemplateId','" + oLevel.SortHeadingClientTemplateId + "'],");
				if (oLevel.TableHeadingCssClass != string.Empty) 
					oBuilder.Append("['TableHeadingCssClass','" + oLevel.TableHeadingCssClass + "'],");
				if (oLevel.TableHeadingClientTemplateId != string.Empty) 
					oBuilder.Append("['TableHeadingClientTemplateId','" + oLevel.TableHeadingClientTemplateId + "'],");
				oBuilder.Append("];\n");
				oBuilder.Append( sDataGridVarName + ".Levels[" + iLevel + "] = new ComponentArt_GridLevel();\n");

				// Creates the level object first and then applies the collected pairs, so the
				// temporary array must be complete before this line.
				oBuilder.AppendFormat("ComponentArt_SetProperties({0}, {1});\n", sDataGridVarName + ".Levels[" + iLevel + "]", sTempVarName);			
			}

			return oBuilder.ToString();

		}

		/// <summary>
		/// Converts a "Column [DESC]" grouping string into a one-element client list of
		/// "columnIndex direction". For "City DESC" where City is column 2 of level 0, the result
		/// is "['2 1']"; an empty string gives "[]".
		/// </summary>
		private string GenerateGroupList(string sGrouping)
		{
			ArrayList aresult = new ArrayList();
			if (sGrouping != "")
			{
				string[] Parts = sGrouping.Split(' ');
				int iCol = Levels[0].Columns.IndexOf(Parts[0]);
				int iDir = (Parts.Length > 1 && Parts[1] == "DESC" ? 1 : 0);
				aresult.Add(iCol + " " + iDir);
			}
			return GenerateList(aresult, 0);
		}

		/// <summary>
		/// Formats a list of space-separated strings as a quoted client array. When
		/// iHowManyElements is positive, each element is cut to its first that many tokens: "3 1"
		/// with 1 becomes "3". An empty list gives "[]".
		/// </summary>
		private string GenerateList(ArrayList arList, int iHowManyElements)
		{
			ArrayList arResult;
			if (iHowManyElements > 0)
			{
				arResult = new ArrayList();

				foreach (string sElem in arList)
				{
					string[] Parts = sElem.Split(' ');
					arResult.Add(string.Join(" ",Parts,0,iHowManyElements));
				}
			}
			else
			{
				arResult = arList;
			}

			return (arResult.Count > 0 ? "['" + string.Join("','",(string[]) arResult.ToArray(typeof(string))) + "']" : "[]");
		}

		/// <summary>
		/// Writes rows as comma-separated arrays of client values, one slot per column of the
		/// level. Columns without a DataField leave an empty slot, so positions still line up with
		/// column indexes. Children are appended as a final nested array, built recursively at the
		/// next level, e.g. [v1,v2,[[c1,c2]]].
		/// </summary>
		private string GenerateItems(GridItemCollection arItems, int iLevel)
		{
			StringBuilder oBuilder = new StringBuilder();
			int i = 0;
			foreach (GridItem row in arItems)
			{
				oBuilder.Append("[");
				int j = 0;
				foreach (GridColumn oColumn in Levels[iLevel].Columns)
				{
					if (oColumn.DataField != "")
					{
						object o = row[oColumn.DataField];
						object oForeign = null;
						if (oColumn.ForeignData != "")
						{
							// ForeignData holds alternating lines of key and display text; the
							// cell value's string form is matched against the key lines only.
							string sval = o.ToString();
							string[] ForeignArray = oColumn.ForeignData.Split('\n');
							// The loop steps by 2 over pairs; an odd trailing line has no display
							// text and is not matched.
							for (int iSearch = 0; iSearch + 1 < ForeignArray.Length; iSearch += 2)
							{
								if (ForeignArray[iSearch] == sval)
								{
									oForeign = ForeignArray[iSearch + 1];
									break;
								}
							}
						}

						// A matched display text makes GetClientValue emit a [raw, display] pair
						// instead of a bare value.
						oBuilder.Append(GetClientValue(o, oColumn, oForeign));
					}
					// The comma is added after every column except the last, including after empty
					// DataField slots.
					if (j < Levels[iLevel].Columns.Count - 1)
					{
						oBuilder.Append(",");
					}
					j++;
				}
				if (row.Items.Count > 0) // recurse
				{
					oBuilder.Append(",[");
					oBuilder.Append(GenerateItems(row.Items, iLevel + 1));
					oBuilder.Append("]");
				}
				oBuilder.Append("]");
				if (i < arItems.Count - 1)
				{
					oBuilder.Append(",");
				}
				i++;
			}
			return oBuilder.ToString();
		}

		/// <summary>
		/// Wraps the item arrays in an outer array to form the complete row storage for a level.
		/// </summary>
		private string GenerateStorage(GridItemCollection arItems, int iLevel)
		{
			StringBuilder oBuilder = new StringBuilder();		
			oBuilder.Append("[");		
			oBuilder.Append(GenerateItems(arItems, iLevel));		
			oBuilder.Append("]");
			return oBuilder.ToString();
		}

		/// <summary>
		/// CDATA keeps the script array text from being parsed as XML markup inside the callback
		/// response.
		/// </summary>
		private string GenerateXmlData(GridItemCollection arItems, int iLevel)
		{
			StringBuilder oBuilder = new StringBuilder();		
			oBuilder.Append("<Data><![CDATA[");		
			oBuilder.Append(GenerateStorage(arItems, iLevel)); 
			oBuilder.Append ("]]></Data>");	

			return oBuilder.ToString();
		}

		/// <summary>
		/// Paging state sent with callback data so the client can update its pager.
		/// </summary>
		private string GenerateXmlParams()
		{
			StringBuilder oBuilder = new StringBuilder();
			oBuilder.Append("<Params>");
			oBuilder.AppendFormat("<CurrentPageIndex>{0}</CurrentPageIndex>", CurrentPageIndex);
			oBuilder.AppendFormat("<PageCount>{0}</PageCount>", PageCount);
			oBuilder.AppendFormat("<RecordCount>{0}</RecordCount>", RecordCount);
			oBuilder.AppendFormat("<RecordOffset>{0}</RecordOffset>", RecordOffset);
			oBuilder.Append("</Params>");
			return oBuilder.ToString();
		}

        /// <summary>
        /// Renders every current child control, not just templates for the given items, into an
        /// element named after the control's ID.
        /// </summary>
        private string GenerateXmlTemplates(GridItemCollection arItems, int iLevel)
        {
            StringBuilder oBuilder = new StringBuilder();
            oBuilder.Append("<Templates>");
            foreach (Control oControl in Controls)
            {
                string sControlId = oControl.ID;
                oBuilder.AppendFormat("<{0}><![CDATA[", sControlId);
                StringBuilder oControlCode = new StringBuilder();
                StringWriter oWriter = new StringWriter(oControlCode);
                HtmlTextWriter oHtmlWriter = new HtmlTextWriter(oWriter, String.Empty);
                oControl.RenderControl(oHtmlWriter);
                oHtmlWriter.Flush();
                oWriter.Flush();
                // A literal "]]>" in the rendered HTML would end the CDATA section early, so it is
                // replaced with a marker before being embedded.
                oBuilder.Append(oControlCode.ToString().Replace("]]>", "$$$CART_CDATA_CLOSE$$$"));
                oBuilder.AppendFormat("]]></{0}>", sControlId);
            }

            oBuilder.Append("</Templates>");
            return oBuilder.ToString();
        }

		#endregion

		/// <summary>
		/// Returns the underlying rows in the view's current sort and filter order.
		/// </summary>
		private DataRow[] GetAllRows(DataView oDataView)
		{
			DataRow[] rowscolls = new DataRow[oDataView.Count];

			for (int j=0;j<oDataView.Count;j++)
			{
				rowscolls[j] = oDataView[j].Row;
			}			
			return rowscolls;
		}

		/// <summary>
		/// Returns one of three shapes: a [raw, display] pair for lookup matches and for date or
		/// formatted columns, an escaped string for string columns, or a plain value. A null value
		/// in a date or formatted column returns "", leaving an empty slot in the row array.
		/// </summary>
		private string GetClientValue(object o, GridColumn oColumn, object oDisplayValue)
		{
			StringBuilder sb;
			if (oDisplayValue != null)
			{
				// "<" is swapped for a marker so the display text cannot start markup;
				// GetXmlValues reverses this for string columns.
				oDisplayValue = oDisplayValue.ToString().Replace("<","#%cLt#%");
				sb = new StringBuilder();
				sb.Append("[");
				sb.Append(ObjectToJavaScriptString(o));
				sb.Append(",");
				sb.Append(ObjectToJavaScriptString(oDisplayValue));
				sb.Append("]");
				return sb.ToString();
			}
			else if (oColumn.DataType == typeof(DateTime) || oColumn.FormatString != string.Empty)
			{
				if (o != null)
				{
					// Non-DateTime values in a date column are parsed; a parse failure leaves the
					// original value, and an empty string becomes null.
					if ((oColumn.DataType == typeof(DateTime)) && !(o is DateTime))
					{
						string val = o.ToString();
						if (val != "")
						{
							try
							{
								o = DateTime.Parse(o.ToString());
							}
							catch {}
						}
						else
							o = null;
					}
					sb = new StringBuilder();
					sb.Append("[");
					sb.Append(ObjectToJavaScriptString(o));
					sb.Append(",");
					// With FormatString "yyyy-MM-dd" and 5 March of a year, the pattern is
					// "{0:yyyy-MM-dd}" and the pair carries the raw date plus that formatted text.
					sb.Append(ObjectToJavaScriptString(String.Format("{0:" + oColumn.FormatString + "}", o)));
					sb.Append("]");
					return sb.ToString();
				}
				else
					return "";
			}
			else if (oColumn.DataType == typeof(string) && o is string && o != null)
			{
				return ObjectToJavaScriptString(((string) o).Replace("<","#%cLt#%"));
			}
			else
			{
				// String values in typed columns are parsed with the invariant culture so that,
				// for example, "1.5" becomes the double 1.5 whatever the server culture is; types
				// not listed stay strings.
				if (o != null && o is string && oColumn.DataType != typeof(string)) // correct these now...not sure why some data source can't handle this themselves
				{
					if (oColumn.DataType == typeof(bool))
					{
						o = bool.Parse((string) o);
					} else if (oColumn.DataType == typeof(Int32))
					{
						o = int.Parse((string) o, CultureInfo.InvariantCulture);
					}
					else if (oColumn.DataType == typeof(double))
					{
						o = double.Parse((string) o, CultureInfo.InvariantCulture);
					}
					else if (oColumn.DataType == typeof(decimal))
					{
						o = decimal.Parse((string) o, CultureInfo.InvariantCulture);
					}
					else if (oColumn.DataType == typeof(float))
					{
						o = float.Parse((string) o, CultureInfo.InvariantCulture);
					}
				}
				return ObjectToJavaScriptString(o);
			}
		}

		/// <summary>
		/// Builds a DataView filter that ORs a LIKE clause over every string column of the first
		/// level. Searching O'Neil over Name and City gives "(Name LIKE '%O''Neil%') OR (City LIKE
		/// '%O''Neil%')". With no levels, or no string columns, the result is "".
		/// </summary>
		private string GetFilterForSearch(string sSearch)
		{
            if (Levels.Count > 0)
            {
                StringBuilder oSearchBuilder = new StringBuilder();
                bool bFirst = true;
                // Single quotes are doubled, which is how DataView filter strings escape a quote
                // inside a literal.
                string sEscapedSearch = sSearch != null ? sSearch.Replace("'", "''") : sSearch;
                for (int i = 0; i < Levels[0].Columns.Count; i++)
                {
                    if (Levels[0].Columns[i].DataType == typeof(string))
                    {
                        if (!bFirst)
                        {
                            oSearchBuilder.Append(" OR ");
                        }
                        bFirst = false;
                        oSearchBuilder.AppendFormat("({0} LIKE '%{1}%')", Levels[0].Columns[i].DataField, sEscapedSearch);
                    }
                }
                return oSearchBuilder.ToString();
            }
            else return "";
		}

		/// <summary>
		/// Resets first so the array always starts from the beginning, regardless of where the
		/// enumerator was left.
		/// </summary>
		private object[] GetObjectsFromEnumerable(IEnumerator oEnumerator)
		{
			ArrayList oArr = new ArrayList();
			oEnumerator.Reset();
			while (oEnumerator.MoveNext())
			{
				oArr.Add(oEnumerator.Current);
			}
			return oArr.ToArray();
		}

		/// <summary>
		/// Copies the current page out of an enumerator. The enumerator must support Reset. With
		/// manual paging or client mode, the first iNumRecords items are returned.
		/// </summary>
		private object[] GetPagedObjects(IEnumerator oEnumerator, int iNumRecords)
		{
			int iMin;
			int iMax;
			if (ManualPaging || RunningMode == GridRunningMode.Client)
			{
				iMin = 0;
				iMax = iNumRecords;
			}
			else
			{
				if (RecordOffset >= 0)
				{
					iMin = RecordOffset;
				}
				else
				{
					// Page 2 with PageSize 10 over 25 records gives iMin 20 and iMax 25, so 5
					// objects.
					iMin = CurrentPageIndex * PageSize;
				}
				iMax = System.Math.Min(iMin + PageSize, iNumRecords);
			}
			// When the start lies past the end, paging restarts at the first record: page 5 of 25
			// records gives iMin 50 and iMax 25, so iMin becomes 0.
			if (iMin > iMax)
			{
				iMin = 0;
			}
			object[] ReturnValues = new object[iMax - iMin];
			int j = 0;
			oEnumerator.Reset();
			// This first MoveNext puts Current on item 0; each later step advances one item, so
			// after the skip loop Current is item iMin.
			oEnumerator.MoveNext();
			while (j<iMin)
			{
				oEnumerator.MoveNext();
				j++;
			}
			while (j<iMax)
			{
				ReturnValues[j - iMin] = oEnumerator.Current;
				oEnumerator.MoveNext();
				j++;
			}
			return ReturnValues;
		}

		/// <summary>
		/// Cuts a DataView to the current page. In server mode with a GroupBy, the page is counted
		/// in rows or in groups, depending on GroupingPageByRow. RecordOffset, when non-negative,
		/// overrides the computed page start.
		/// </summary>
		private DataRow[] GetPagedRows(DataView oDataView)
		{
			int iMin;
			int iMax;
			if (ManualPaging || RunningMode == GridRunningMode.Client)
			{
				iMin = 0;
				iMax = oDataView.Count;
			}
			else
			{
				if (RecordOffset >= 0)
				{
					iMin = RecordOffset;
				}
				else
				{
					// When grouping, the page start is measured in GroupingPageSize units rather
					// than PageSize.
					if (GroupBy != "")
						iMin = CurrentPageIndex * GroupingPageSize;
					else
						iMin = CurrentPageIndex * PageSize;
				}
				iMax = System.Math.Min(iMin + PageSize, oDataView.Count);
			}
			if (iMin > iMax)
			{
				iMin = 0;
			}

			DataRow[] ReturnValues;

			if (RunningMode != GridRunningMode.Client && GroupBy != "")
			{
				ArrayList alRows = new ArrayList();
				// Only the first token of GroupBy, the column name, is used; the direction part is
				// ignored here.
				string[] arGrouping = GroupBy.Split(' ');
				string sGroupBy = arGrouping[0];

				// Paging by row: rows at positions iMin up to iMin + GroupingPageSize are kept,
				// while every row is still scanned to count groups.
				if (GroupingPageByRow)
				{
					int iCurrent = 0;
					int iMax2 = iMin + GroupingPageSize;

					// A fresh Guid cannot equal any group value's text, so the first row always
					// opens group 1.
					object oLastGroupValue = System.Guid.NewGuid();
					object oCheckValue = oLastGroupValue;

					for (int j=0;j<oDataView.Count;j++)
					{
						object oGroupValue = oDataView[j].Row[sGroupBy];					
						// Groups are detected by a change in the string form of the group column
						// between consecutive rows, so the view must already be ordered by that
						// column for groups to be contiguous.
						if (oGroupValue.ToString() != oLastGroupValue.ToString())
						{
							oLastGroupValue = oGroupValue;
							iCurrent ++;
						}

						if (j >= iMin && j < iMax2)
						{
							alRows.Add(oDataView[j].Row);
						}
					}
					NumGroupings = iCurrent;
				} 
				else
				{
					int iCurrent = 0;
					int iMax2 = iMin + GroupingPageSize;

					object oLastGroupValue = System.Guid.NewGuid();
					object oCheckValue = oLastGroupValue;

					for (int j=0;j<oDataView.Count;j++)
					{
						object oGroupValue = oDataView[j].Row[sGroupBy];					
						if (oGroupValue.ToString() != oLastGroupValue.ToString())
						{
							oLastGroupValue = oGroupValue;
							iCurrent ++;
						}
						if (iCurrent -1 >= iMin && iCurrent -1 < iMax2)
						{
							alRows.Add(oDataView[j].Row);
						}
					}
					NumGroupings = iCurrent;
				}
				ReturnValues = (DataRow[]) alRows.ToArray(typeof(DataRow));

			}

			else
			{
				// Ungrouped path: copies the rows at positions iMin to iMax - 1.
				ReturnValues = new DataRow[iMax - iMin];
				for (int j=iMin;j<iMax;j++)
				{
					ReturnValues[j - iMin] = oDataView[j].Row;
				}
			}

			return ReturnValues;
		}

		/// <summary>
		/// Follows an underscore-separated index path through nested items: "2_0_3" is
		/// Items[2].Items[0].Items[3].
		/// </summary>
		private GridItem GetItemFromPath(string sPath)
		{
			string[] coords = sPath.Split('_'); 
			GridItem row = (GridItem) Items[int.Parse(coords[0])];
			for (int j=1;j<coords.Length;j++)
			{
				row = (GridItem) row.Items[int.Parse(coords[j])];
			}
			return row;
		}

		/// <summary>
		/// Finds the view position of the row whose DataKeyField value equals sKey. Any exception,
		/// including running past the end of the view, returns -1, as does a failed Find.
		/// </summary>
		private int GetRowIndexFromKey(DataView oView, string sKey, string sXml, int iLevel)
		{
			try
			{
				// A sorted view can only search on its sort column, so the sort column's value is
				// read from the posted row XML, then the search narrows to the key among rows
				// sharing that value.
				if (oView.Sort != "")
				{
					string sSort = oView.Sort.Split(' ')[0];
					int iColumn = Levels[iLevel].Columns.IndexOf(sSort);
					string sSortValue = GetXmlValue(sXml, iColumn);
					int iRow = oView.Find(sSortValue);
					if (iRow >= 0)
					{
						// Find may land anywhere inside a run of equal sort values, so it first
						// steps back to the run's first row before scanning forward for the key.
						while (iRow > 0 && oView[iRow - 1][sSort].ToString() == sSortValue)
						{
							iRow--;
						}
						while (oView[iRow][Levels[iLevel].DataKeyField].ToString() != sKey)
						{
							iRow ++;
						}
						return iRow;
					}
				}
				else
				{
					// This changes the caller's view; on an unsorted view with a primary key, the
					// default sort is by that key, so Find can search on sKey directly.
					oView.ApplyDefaultSort = true; 
					return oView.Find(sKey);
				}
			}
			catch 
			{
				return -1;
			}
			return -1;
		}

		/// <summary>
		/// Rebuilds selected items from SelectedList entries of the form "level key encodedXml";
		/// entries that do not split into exactly three space-separated parts are skipped.
		/// </summary>
		private GridItemCollection GetSelectedItems()
		{
			GridItemCollection oItems = new GridItemCollection();
			foreach (string selectkey in SelectedList)
			{
				string[] sParts = selectkey.Split(' ');
				if (sParts.Length == 3)
				{
					int iLevel = int.Parse(sParts[0]);
					string sKey = sParts[1];
					string decoded = HttpUtility.UrlDecode(sParts[2], System.Text.Encoding.UTF8);
					object[] ser_values = GetXmlValues(Levels[iLevel].Columns, decoded);
					GridItem oItem = new GridItem(this, iLevel, ser_values);
					// At level 0 with a key field, the live item from Items is preferred over the
					// rebuilt copy when one with the same key exists.
					if (iLevel == 0 && Levels[0].DataKeyField != "") // legacy support
					{
						int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]);
						if (iIndex >= 0)
						{
							oItem = Items[iIndex];
						}
					}
					oItems.Add(oItem);
				}
			}
			return oItems;
		}

		/// <summary>
		/// Builds a container ID of the form saneId_level_column_key. Child levels with a key field
		/// use the key value, other rows their index, so row 5 of level 0 in column 2 gets
		/// "&lt;saneId&gt;_0_2_5".
		/// </summary>
		private string GetTemplateId(int iLevel, int iColumn, int iIndex, GridItem oItem)
		{
			string sKeyValue = (iLevel > 0 && Levels[iLevel].DataKeyField != string.Empty?
				oItem[Levels[iLevel].DataKeyField].ToString(): 
				iIndex.ToString());
			return GetSaneId() + "_" + iLevel + "_" + iColumn + "_" + sKeyValue; 
		}

		/// <summary>
		/// Linear search by ID; returns null when no server template matches.
		/// </summary>
		private GridServerTemplate GetTemplateById(string sTemplateId)
		{
			foreach (GridServerTemplate template in ServerTemplates)
			{
				if (template.ID == sTemplateId)
				{
					return template;
				}
			}
			return null;
		}

		/// <summary>
		/// Maps a column type to a numeric category: 0 integer, 1 string (also for a null type), 2
		/// floating or decimal, 3 boolean, 4 date, 99 anything else.
		/// </summary>
		private int GetTypeNum(Type oType)
		{
			if (oType == typeof(Int16) || oType == typeof(int) || oType == typeof(Int64))
			{
				return 0; // int
			}
			else if (oType == null || oType == typeof(String))
			{
				return 1; // string
			}
			else if (oType == typeof(Single) || oType == typeof(decimal) || oType == typeof(double))
			{
				return 2; // float or decimal
			}
			else if (oType == typeof(bool))
			{
				return 3; // boolean
			}
			else if (oType == typeof (DateTime))
			{
				return 4;
			}
			else
				return 99;
		}

		/// <summary>
		/// Reads one column's text from a posted row's XML. A column node whose first child holds
		/// two nodes is a [key, display] pair, and the key is returned.
		/// </summary>
		private string GetXmlValue(string sXml, int iCol)
		{
			XmlDocument oDocument = new XmlDocument();
			oDocument.XmlResolver = null;
			oDocument.LoadXml(sXml);
			// Throws when iCol is beyond the row's columns; GetRowIndexFromKey turns that into -1.
			XmlNode oNode = oDocument.DocumentElement.ChildNodes[iCol];
			string val = oNode.InnerXml;
			if (oNode.ChildNodes.Count > 0 && oNode.FirstChild.ChildNodes.Count == 2)
			{
				val = oNode.FirstChild.FirstChild.InnerXml; // foreign key
			}
			return val;
		}

		/// <summary>
		/// Converts the child nodes of a posted row into typed values, one per column; missing
		/// nodes, and empty text in non-string columns, become null.
		/// </summary>
		private object[] GetXmlValues(GridColumnCollection arColumns, XmlNodeList arNodes)
		{
			int iCols = arColumns.Count;
			object[] result = new object[iCols];
			for (int iColCount = 0; iColCount < iCols; iColCount++)
			{
				XmlNode oNode = (arNodes.Count > iColCount) ? arNodes[iColCount] : null;
				string val;
				if (oNode == null)
					val = null;
				else if (oNode.ChildNodes.Count > 0 && oNode.FirstChild.ChildNodes.Count == 2)
				{
					// Date pairs take the second (display) child, which is the text formatted with
					// FormatString by GetClientValue, so ParseExact below reads it back with that
					// same format.
					if (arColumns[iColCount].DataType == typeof(DateTime))
					{
						val = oNode.FirstChild.LastChild.InnerXml;
					}
					else
					{
						val = oNode.FirstChild.FirstChild.InnerXml; // foreign key
					}
				}
				else
				{
					val = oNode.InnerXml;
				}

				// Only string or untyped columns get the markers restored to "&" and "<"; typed
				// columns are parsed from their text as it stands.
				if (arColumns[iColCount].DataType == null || arColumns[iColCount].DataType == typeof(string))
				{
					if (val != null)
					{
						val = val.Replace("#$cAmp@*","&");
						val = val.Replace("#%cLt#%","<");
					}
					result[iColCount] = val;
				}
				else
				{
					if (val != "" && val != null)
					{
						GridColumn oColumn = arColumns[iColCount];

						if (oColumn.DataType == typeof(bool))
						{
							result[iColCount] = bool.Parse(val);
						}
						else if (oColumn.DataType == typeof(Int32))
						{
							// Invariant parsing mirrors GetClientValue, which also parses with
							// CultureInfo.InvariantCulture, so decimal points round-trip
							// regardless of server culture.
							result[iColCount] = int.Parse(val, CultureInfo.InvariantCulture);
						}
						else if (oColumn.DataType == typeof(double))
						{
							result[iColCount] = double.Parse(val, CultureInfo.InvariantCulture);
						}
						else if (oColumn.DataType == typeof(decimal))
						{
							result[iColCount] = decimal.Parse(val, CultureInfo.InvariantCulture);
						}
						else if (oColumn.DataType == typeof(float))
						{
							result[iColCount] = float.Parse(val, CultureInfo.InvariantCulture);
						}
						else if (oColumn.DataType == typeof(DateTime))
						{
							if (oColumn.FormatString != "")
							{
								result[iColCount] = DateTime.ParseExact(val, oColumn.FormatString, null);
							}
							else
							{
								result[iColCount] = DateTime.Parse(val);
							}
						}
						else
						{
							result[iColCount] = val;
						}
					}
					else
					{
						result[iColCount] = null;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// "&amp;" is replaced with a marker before loading, so an unescaped ampersand in values
		/// does not break XML parsing; GetXmlValues restores it for string columns.
		/// </summary>
		internal object[] GetXmlValues(GridColumnCollection arColumns, string sXml)
		{
			sXml = sXml.Replace("&","#$cAmp@*");
			XmlDocument oDocument = new XmlDocument();
			oDocument.XmlResolver = null;
			oDocument.LoadXml(sXml);
			return GetXmlValues(arColumns, oDocument.DocumentElement.ChildNodes);
		}

        /// <summary>
        /// Adds one container per Custom edit column with a server template, bound to an empty item
        /// of the level, then recurses through every deeper level. The counter advances for every
        /// column, so the ID suffix is the column's index.
        /// </summary>
        private void InstantiateCustomEditTemplates(int iLevel)
        {
            int iCtr = 0;
            foreach (GridColumn oColumn in Levels[iLevel].Columns)
            {
                if (oColumn.EditControlType == GridColumnEditControlType.Custom &&
                        oColumn.EditCellServerTemplateId != "")
                {
                    GridServerTemplate oTemplate = GetTemplateById(oColumn.EditCellServerTemplateId);
                    if (oTemplate != null)
                    {
                        GridServerTemplateContainer oContainer = new GridServerTemplateContainer(new GridItem(this, iLevel));
                        oTemplate.Template.InstantiateIn(oContainer);
                        oContainer.ID = ClientObjectId + "_EditTemplate_" + iLevel + "_" + iCtr;
                        this.Controls.Add(oContainer);
                    }
                }
                iCtr++;
            }
            if (Levels.Count > (iLevel + 1))
                InstantiateCustomEditTemplates(iLevel + 1);
        }

		/// <summary>
		/// Rebuilds all template child controls: data cell templates for every row, edit templates
		/// when a row is edited, added or updated, then custom edit templates for all levels.
		/// Controls is cleared first because GenerateXmlTemplates renders every child control.
		/// </summary>
		private void InstantiateServerTemplates()
		{
			if (Levels.Count == 0)
			{
				return;
			}

			Controls.Clear();
			InstantiateServerTemplates(Items, 0);

			// if editing, inst'ing edit templates as well....
			// (Don't want to do this at all times because template overhead is considerable)
			if (_editingId != null || _addRow || _haveUpdate)
			{
                // The editing level is the first space-separated token of _editingId; adding or
                // updating without an edit ID uses level 0.
                int iLevel = _editingId != null ? int.Parse(_editingId.Split(' ')[0]) : 0;
				int iCtr = 0;
				foreach (GridColumn oColumn in Levels[iLevel].Columns)
				{
					if (oColumn.EditCellServerTemplateId != "" && oColumn.EditControlType != GridColumnEditControlType.Custom)
					{
						GridServerTemplate oTemplate = GetTemplateById(oColumn.EditCellServerTemplateId);
						if (oTemplate != null)
						{
							// Binds to the row being edited when there is one; otherwise an empty
							// item of the level serves, for example when adding a row.
							GridServerTemplateContainer oContainer = _editingItem != null ?
								new GridServerTemplateContainer(_editingItem) :
                                new GridServerTemplateContainer(new GridItem(this, iLevel));
							oTemplate.Template.InstantiateIn(oContainer);
							oContainer.ID = ClientObjectId + "_EditTemplate_" + iLevel + "_" +  iCtr;
							oContainer.DataBind();
							this.Controls.Add(oContainer);
						}
					}
					iCtr++;
				}
			}
            InstantiateCustomEditTemplates(0);
		}

		/// <summary>
		/// Instantiates each column's data cell server template once per row, binds it to that row,
		/// and raises OnItemContentCreated so handlers can adjust the content; children are
		/// processed recursively at the next level.
		/// </summary>
		private void InstantiateServerTemplates(GridItemCollection arItems, int iLevel)
		{
			string sSaneId = GetSaneId();
			for (int i = 0; i < arItems.Count; i++)
			{
				GridItem row = arItems[i];
				int j = 0;
				foreach (GridColumn oColumn in Levels[iLevel].Columns)
				{
					if (oColumn.DataCellServerTemplateId != string.Empty)
					{
						GridServerTemplate oTemplate = GetTemplateById(oColumn.DataCellServerTemplateId);
						if (oTemplate != null)
						{
							GridServerTemplateContainer oContainer = new GridServerTemplateContainer(row);
							oTemplate.Template.InstantiateIn(oContainer);
							oContainer.ID = GetTemplateId(iLevel, j, i, row);
							oContainer.DataBind();
							this.Controls.Add(oContainer);
							OnItemContentCreated(new GridItemContentCreatedEventArgs(row, oColumn, oContainer));
						}
					}
					j++;
				}
				if (row.Items.Count > 0) // recurse
				{
					InstantiateServerTemplates(row.Items, iLevel + 1);
				}
			}
		}

		/// <summary>
		/// An explicit ClientTarget decides directly: only Downlevel disables. With Auto, a missing
		/// Context or Page disables. Otherwise the user agent is checked: Opera below 8 disables,
		/// while MSIE 5+ off Mac, Gecko, Opera 8+ and Safari enable. Any other agent disables.
		/// </summary>
		private bool IsAjaxDisabled()
		{
			if (ClientTarget != ClientTargetLevel.Auto)
			{
				return (ClientTarget == ClientTargetLevel.Downlevel);
			}
			else
			{
				if (Context == null || Page == null)
				{
					return true;
				}
				string userAgent = Context.Request.UserAgent ?? "";
				long MajorVersion = 0;
				try 
				{
					// If the browser version cannot be read, it stays 0, which counts as Opera
					// below 8 and as MSIE below 5.
					MajorVersion = Context.Request.Browser.MajorVersion;
				} 
				catch {}
				if (userAgent.IndexOf("Opera") >= 0 && MajorVersion < 8) // Opera 7-
				{
					return true;
				}
				else if ((userAgent.IndexOf("MSIE") >= 0 && MajorVersion >= 5 && ! Context.Request.Browser.Platform.ToUpper().StartsWith("MAC")) ||  
					(userAgent.IndexOf("Gecko") >= 0) ||
					(userAgent.IndexOf("Opera") >= 0 && MajorVersion >= 8) ||
					(userAgent.IndexOf("Safari") >= 0))
				{
					return false;
				}
				else
				{
					return true;
				}
			}
		}
		
		/// <summary>
		/// Loads posted client rows into Items starting at level 0. An empty string loads nothing.
		/// </summary>
		private void LoadClientData(string sData)
		{
			try
			{
				if (sData != string.Empty)
				{
					sData = HttpUtility.UrlDecode(sData, System.Text.Encoding.UTF8); 
					// Done after URL decoding so ampersands that were encoded in the posted data
					// are also protected from the XML parser.
					sData = sData.Replace("&","#$cAmp@*");
					XmlDocument oDocument = new XmlDocument();
					oDocument.XmlResolver = null;
					oDocument.LoadXml(sData);
					XmlNode oDataNode = oDocument.DocumentElement;
					if (oDataNode != null && oDataNode.ChildNodes.Count > 0)
					{
						LoadClientXmlRows(oDataNode.ChildNodes, this.Items, 0);
					}
				}
			}
			catch (Exception e)
			{
				// Wraps any failure with the original exception text in the message.
				throw new Exception("Error loading postback data: " + e);
			}
		}
		#endregion
	}
}
