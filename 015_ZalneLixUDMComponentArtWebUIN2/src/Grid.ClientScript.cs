/*
 * Applies the queued commands a client grid posts back, then builds the JavaScript array text the
 * client reads its column and group layout from. ExecuteScript takes each space-separated command
 * in turn. It changes paging, sorting, grouping, filtering, row and group expansion and column
 * layout, and raises the matching handlers. It puts off any rebinding until an empty command
 * arrives. The Generate methods each write one comma-separated fragment through
 * ObjectToJavaScriptString. The element positions are fixed, so an unset value still leaves an
 * empty slot to keep later values in place. If a command fails during a callback, the error goes
 * to HandleCallbackError; otherwise it is thrown again.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;
using System.IO;
using System.Text;
using Microsoft.Win32;
using ZalneLix.UDM.ComponentArt.Licensing;

namespace ZalneLix.UDM.ComponentArt.Web.UI.N2
{
		#region Grid

		public sealed partial class Grid : WebControl, IPostBackEventHandler
		{
			#region Private methods

			/// <summary>
			/// Each entry is a command name followed by its arguments, and entries run in list
			/// order. A command that changes data only sets dataBindingRequired; the actual
			/// NeedDataSource/NeedRebind pair runs when an empty entry is reached.
			/// </summary>
			private void ExecuteScript(ArrayList arCommands)
			{
				try
				{
					// The flag collects requests from every command before an empty entry, so
					// several changes in one batch lead to a single rebind.
					bool dataBindingRequired = false;
					foreach(string sCommand in arCommands)
					{
						// Arguments are split on single spaces, so any value that may contain
						// spaces, such as row data or filter text, arrives URL-encoded and is
						// decoded as UTF-8 below.
						string[] arCommandData = sCommand.Split(' ');

						switch(arCommandData[0])
						{
							case "ADDROW":
							{
								int iLevel = int.Parse(arCommandData[1]);
								// The record count is raised before PageCount is read, so the page
								// moved to is the last one after the new row is counted.
								RecordCount+=1;
								CurrentPageIndex = PageCount - 1;

								dataBindingRequired = true;
							}
							break;

							case "CHECK":
							{
								// CHECK needs exactly five tokens: the name, the level, a token
								// not read here, the column index and the encoded row data. Any
								// other count is skipped without an error.
								if (arCommandData.Length == 5)
								{
									if (ItemCheckChanged != null)
									{
										int iLevel = int.Parse(arCommandData[1]);
										int iColumn = int.Parse(arCommandData[3]);	
										string sSource = HttpUtility.UrlDecode(arCommandData[4], System.Text.Encoding.UTF8);
										// GetXmlValues turns the decoded row text into values
										// ordered by that level's columns, which gives a detached
										// item built from what the client sent.
										GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
					
										// On level 0 with a data key set, the matching live item
										// in Items replaces the rebuilt one, so handlers see the
										// bound item. If no key matches (index -1), the rebuilt
										// item is passed instead.
										if (iLevel == 0 && Levels[0].DataKeyField != "") 
										{
											int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]); 
											if (iIndex >= 0)
											{
												oItem = Items[iIndex];							
											}															
										}

										GridItemCheckChangedEventArgs oArgs = new GridItemCheckChangedEventArgs(oItem, Levels[iLevel].Columns[iColumn], true);    
										OnItemCheckChanged(oArgs);
									}
								}
							}
							break;

							case "COLLAPSE":
							{
								if (arCommandData.Length == 3)
								{
									// The key is the two arguments joined by one space, the same
									// form EXPAND adds, so the entry EXPAND stored is the one
									// removed.
									ExpandedList.Remove(arCommandData[1] + " " + arCommandData[2]);
								}
							}
							break;

							case "COLGRP":
							{
								if (arCommandData.Length == 3)
								{
									int iLevel = int.Parse(arCommandData[1]);
									string sPath = arCommandData[2];

									ExpandedGroupInfo.Remove(sPath);
								}
							}
							break;

							case "DELETE":
							{
								// DELETE does nothing, and asks for no rebind, unless a
								// DeleteCommand handler is attached.
								if (DeleteCommand != null)
								{
									int iLevel = int.Parse(arCommandData[1]);
									string sSource = HttpUtility.UrlDecode(arCommandData[2], System.Text.Encoding.UTF8);
									GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
						
									if (iLevel == 0 && Levels[0].DataKeyField != "") 
									{
										int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]); 
										if (iIndex >= 0)
										{
											oItem = Items[iIndex];							
										}															
									}

									GridItemEventArgs oArgs = new GridItemEventArgs(oItem);    
									OnDeleteCommand(oArgs);

									dataBindingRequired = true;
								}
							}
							break;

							case "EDIT":
							{
							}
							break;

							case "EXPAND":
							{
								// EXPAND needs four tokens: level, key, and an item path in the
								// fourth. An unknown path (null item) or an item that is already
								// expanded is ignored.
								if (arCommandData.Length == 4)
								{
									GridItem oItem = GetItemFromPath(arCommandData[3]);
									
									if (oItem != null && !IsExpanded(oItem))
									{
										// Children are fetched on demand only when levels are not
										// preloaded, a NeedChildDataSource handler exists, and the
										// item has no children yet. This stops a second expand
										// from loading the children twice.
										if(!this.PreloadLevels && NeedChildDataSource != null && oItem.Items.Count == 0) 
										{
											int iLevel = int.Parse(arCommandData[1]);
											// A self-referencing grid reuses level 0 as its child
											// level. For example, with Levels.Count 2 and iLevel
											// 1, 2 <= 2 is true, so a copy of level 0 becomes
											// level 2 before level-2 children are loaded.
											if (SelfReferencing && Levels.Count <= iLevel + 1) 
											{
												Levels.Add(Levels[0].Clone());
											}

											GridNeedChildDataSourceEventArgs oArgs = new GridNeedChildDataSourceEventArgs(oItem);
											OnNeedChildDataSource(oArgs);
											if (oArgs.DataSource != null) 
											{
												LoadGridItemsFromDataSource(oItem.Items, oArgs.DataSource, iLevel + 1); 
											}

											// Server templates are created for the child
											// collection even when the handler returned no data
											// source.
											InstantiateServerTemplates(oItem.Items, iLevel + 1);
										}


                                        // The expansion is recorded whether or not any children
                                        // were loaded.
                                        ExpandedList.Add(arCommandData[1] + " " + arCommandData[2]);
									}
								}
							}
							break;

							case "EXPGRP":
							{
								if (arCommandData.Length == 4)
								{
									int iLevel = int.Parse(arCommandData[1]);
									string sPath = arCommandData[2];
									string sValue = HttpUtility.UrlDecode(arCommandData[3], System.Text.Encoding.UTF8);
									
									ServerGroup oGroup = new ServerGroup(sValue);
									oGroup.Path = sPath;
									// Index is the number before the first underscore of the path.
									// For example, path "3_1" gives Index 3, and a path with no
									// leading number throws from int.Parse.
									oGroup.Index = int.Parse(sPath.Split('_')[0]);
									
									// A repeated expand of the same path keeps the group stored
									// first.
									if (!ExpandedGroupInfo.ContainsKey(sPath))
									{
										ExpandedGroupInfo.Add(sPath, oGroup);
									}
								}
							}
							break;

							case "FILTER":
							{
								// The filter is always stored on level 0. In non-default running
								// modes the handler runs only when the text differs from Filter,
								// but the page goes back to 0 in either case.
								Levels[0].FilterExpression = HttpUtility.UrlDecode(arCommandData[1], System.Text.Encoding.UTF8);

								if (RunningMode != GridRunningMode.Default)
								{
									string sNewFilter = Levels[0].FilterExpression;
									if (sNewFilter != Filter) 
									{
										GridFilterCommandEventArgs oArgs = new GridFilterCommandEventArgs(sNewFilter);
										OnFilterCommand(oArgs);

										dataBindingRequired = true;
									}

									CurrentPageIndex = 0;
								}
							}
							break;

							case "GROUP":
							{
								int iCol = int.Parse(arCommandData[1]);
								// A negative column index means clear grouping. continue moves on
								// to the next command, and no group expression is built.
								if (iCol < 0)
								{
									//Clear grouping
									GroupBy = string.Empty;
									if (GroupCommand != null) OnGroupCommand(new GridGroupCommandEventArgs(""));
									ExpandedGroupInfo.Clear();
									CurrentPageIndex = 0;
									continue;
								}

								string sGroup = "";
								// The arguments are comma-separated "column direction" pairs. For
								// example, "GROUP 2 0,5 1" with data fields Name and "Order Date"
								// gives "Name ASC, [Order Date] DESC". A field that contains a
								// space is wrapped in brackets.
								string sIds  = sCommand.Substring(sCommand.IndexOf(' ') + 1);
								string[] asIds = sIds.Split(',');

								foreach(string sId in asIds) 
								{
									string[] sPair = sId.Split(' ');
									iCol = int.Parse(sPair[0]);
									int iSort = int.Parse(sPair[1]);

									string grpField = Levels[0].Columns[iCol].DataField;
									if (grpField.IndexOf(" ") >= 0)
									{
										grpField = "[" + grpField + "]"; 
									}
									string sSortDirection = iSort == 1 ? "DESC" : "ASC";

									if (sGroup.Length > 0) sGroup += ", ";
									sGroup += grpField + " " + sSortDirection;
								}

								// The group handler runs, and a rebind is asked for, only when the
								// built expression differs from GroupBy. The page resets to 0
								// either way.
								if (GroupBy != sGroup)
								{
									GridGroupCommandEventArgs oArgs = new GridGroupCommandEventArgs(sGroup);
									OnGroupCommand(oArgs);

									dataBindingRequired = true;
								}

								CurrentPageIndex = 0;
							}
							break;

							case "INSERT":
							{
								// An inserted row is built only from the posted values and is not
								// looked up in Items.
								if (InsertCommand != null)
								{
									int iLevel = int.Parse(arCommandData[1]);
									string sSource = HttpUtility.UrlDecode(arCommandData[2], System.Text.Encoding.UTF8);
									object[] oItemValues = GetXmlValues(Levels[iLevel].Columns, sSource);
									GridItem oItem = new GridItem(this, iLevel, oItemValues);

									GridItemEventArgs oArgs = new GridItemEventArgs(oItem);    
									OnInsertCommand(oArgs);

									dataBindingRequired = true;
								}
							}
							break;

							case "MOVECOL":
							{
								int level    = int.Parse(arCommandData[1]);
								int iCol = int.Parse(arCommandData[2]);

								int to     = int.Parse(arCommandData[3]);
								
								// ColumnDisplayOrder is a comma-separated list of column indices.
								// Moving column 0 to 3 in "0,1,2,3" removes it to give [1,2,3].
								// Because the removal shifted later positions left, to drops to 2,
								// and the result is "1,2,0,3".
								ArrayList list = new ArrayList( Levels[level].ColumnDisplayOrder.Split(',') );
								int index  = list.IndexOf(iCol.ToString());

								// If the column is not in the order list, index is -1 and RemoveAt
								// throws; the outer catch then handles the error.
								list.RemoveAt(index);

								if (index < to) 
								{
									to--;
								}

								// A target at or past the end appends the column.
								if (to < list.Count) 
								{
									list.Insert(to, iCol.ToString());
								}
								else
								{
									list.Add(iCol.ToString());
								}

								Levels[level].ColumnDisplayOrder = String.Join(",", (string[])list.ToArray(typeof(string)));

								// The event receives the column's old position and the adjusted
								// target, not the raw target sent by the client.
								OnColumnReorder(new GridColumnReorderEventArgs(index, to));
							}
							break;

							case "MSELECT":
							{
								// MSELECT is handled exactly like SELECT: four tokens, with the
								// encoded row data in the fourth.
								if (arCommandData.Length == 4)
								{
									if (SelectCommand != null && arCommandData.Length >= 4)
									{
										int iLevel = int.Parse(arCommandData[1]);
										string sSource = HttpUtility.UrlDecode(arCommandData[3], System.Text.Encoding.UTF8);
										GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
						
										if (iLevel == 0 && Levels[0].DataKeyField != "") 
										{
											int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]); 
											if (iIndex >= 0)
											{
												oItem = Items[iIndex];							
											}															
										}

										GridItemEventArgs oArgs = new GridItemEventArgs(oItem);    
										OnSelectCommand(oArgs);
									}
								}
							}
							break;

							case "PAGE":
							{
								int iRequestedPage = int.Parse(arCommandData[1]);

								// In non-default modes with a handler attached, the handler sets
								// the page and a rebind is asked for. Otherwise the requested
								// index is applied directly. The scroll offset is reset in both
								// cases.
								if (RunningMode != GridRunningMode.Default && PageIndexChanged != null)
								{
									OnPageIndexChanged(new GridPageIndexChangedEventArgs(iRequestedPage));
									dataBindingRequired = true;
								}
                                else
                                {
								    CurrentPageIndex = iRequestedPage;
                                }
								RecordOffset = 0;
							}
							break;

							case "RESIZE":
							{
								// Column widths are applied only on full postbacks and always on
								// level 0. Badly formed arguments are ignored without an error.
								if (! IsCallback)
								{
									try 
									{
										int iCol = int.Parse(arCommandData[1]);
										int iWidth = int.Parse(arCommandData[2]);

										Levels[0].Columns[iCol].Width = iWidth;
									} 
									catch
									{
									}
								}
							}
							break;

							case "SCROLL":
							{
								int iOffset = int.Parse(arCommandData[1]);

								// With a Scroll handler attached, the offset goes to the handler
								// and RecordOffset is left unchanged. A rebind is asked for either
								// way.
								if (Scroll != null) 
								{
									GridScrollEventArgs oArgs = new GridScrollEventArgs(iOffset);
									OnScroll(oArgs);
								}
								else
								{
									RecordOffset = iOffset;
								}

								dataBindingRequired = true;
							}
							break;

							case "SEARCH":
							{
							}
							break;

							case "SELECT":
							{
								if (arCommandData.Length == 4)
								{
									if (SelectCommand != null && arCommandData.Length >= 4)
									{
										int iLevel = int.Parse(arCommandData[1]);
										string sSource = HttpUtility.UrlDecode(arCommandData[3], System.Text.Encoding.UTF8);
										GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
						
										if (iLevel == 0 && Levels[0].DataKeyField != "") 
										{
											int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]); 
											if (iIndex >= 0)
											{
												oItem = Items[iIndex];							
											}															
										}

										GridItemEventArgs oArgs = new GridItemEventArgs(oItem);    
										OnSelectCommand(oArgs);
									}
								}
							}
							break;

							case "SORT":
							{
								int iCol = int.Parse(arCommandData[1]);
								int iSort = int.Parse(arCommandData[2]);

								// The sort shown on the client is stored on level 0 unbracketed;
								// brackets are added only in the sort expression below.
								Levels[0].IndicatedSortColumn = Levels[0].Columns[iCol].DataField;
								Levels[0].IndicatedSortDirection = iSort == 1 ? "DESC" : "ASC";

								if (RunningMode != GridRunningMode.Default)
								{
									string sNewColumn = Levels[0].IndicatedSortColumn;
									if (sNewColumn.IndexOf(" ") >= 0)
									{
										sNewColumn = "[" + sNewColumn + "]";
									}
									string sSortFilter = sNewColumn + " " + Levels[0].IndicatedSortDirection;
									if (SortCommand != null && sSortFilter != Sort)
									{
										OnSortCommand(new GridSortCommandEventArgs(sSortFilter));
										dataBindingRequired = true;
									}

									// This keeps the last selected row in view. A SelectedList
									// entry has the form "level key encodedValue", and only
									// level-0 entries are handled. The grid is rebound here
									// straight away, so the pending flag is cleared.
									if (SelectedList.Count > 0)
									{
										string sLast = (string)SelectedList[SelectedList.Count -1];
										string[] sLastData = sLast.Split(' ');

										if (sLastData.Length == 3 && sLastData[0] == "0")
										{
											string sKey = sLastData[1];
											string sKeyValue = HttpUtility.UrlDecode(sLastData[2], System.Text.Encoding.UTF8);
											
											// The data source is requested only when there is no
											// view yet, because the row search below needs
											// _dataView.
											if (_dataView == null)
											{
												OnNeedDataSource(EventArgs.Empty);
											}
											OnNeedRebind(EventArgs.Empty);
											dataBindingRequired = false;

											if (_dataView != null)
											{
												int iRow = GetRowIndexFromKey(_dataView, sKey, sKeyValue, 0);
												if (iRow >= 0)
												{
													// For example, row 57 with PageSize 20 gives
													// floor(2.85) = page 2. continue skips the reset to
													// page 0 further down.
													CurrentPageIndex = (int) Math.Floor((double) iRow / (double) PageSize);
													OnNeedRebind(EventArgs.Empty);
													continue;
												}
											}
										}
									}

									// If no selected row could be located, the page goes back to
									// the first one.
									CurrentPageIndex = 0;
								}
							}
							break;

							case "UNCHECK":
							{
								if (arCommandData.Length == 5)
								{
									if (ItemCheckChanged != null)
									{
										// UNCHECK works like CHECK but raises the event with
										// false, and it needs the same five-token layout.
										string sValue = arCommandData[4];
										
										int iLevel = int.Parse(arCommandData[1]);
										int iColumn = int.Parse(arCommandData[3]);	
										string sSource = HttpUtility.UrlDecode(sValue, System.Text.Encoding.UTF8);
										GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
					
										if (iLevel == 0 && Levels[0].DataKeyField != "") 
										{
											int iIndex = Items.IndexOf(Levels[0].DataKeyField, oItem[Levels[0].DataKeyField]); 
											if (iIndex >= 0)
											{
												oItem = Items[iIndex];							
											}															
										}

										GridItemCheckChangedEventArgs oArgs = new GridItemCheckChangedEventArgs(oItem, Levels[iLevel].Columns[iColumn], false);    
										OnItemCheckChanged(oArgs);
									}
								}
							}
							break;

							case "UNSELECT":
							{
							}
							break;

							case "UPDATE":
							{
								// Like INSERT, the updated item is built from the posted values
								// alone, with no match against Items.
								if (UpdateCommand != null)
								{
									int iLevel = int.Parse(arCommandData[1]);
									string sSource = HttpUtility.UrlDecode(arCommandData[2], System.Text.Encoding.UTF8);
									GridItem oItem = new GridItem(this, iLevel, GetXmlValues(Levels[iLevel].Columns, sSource));
								
									GridItemEventArgs oArgs = new GridItemEventArgs(oItem);    
									OnUpdateCommand(oArgs);

									dataBindingRequired = true;
								}
							}
							break;

							// An empty entry, or one that begins with a space, is the point where
							// the deferred rebind happens. The flag is not cleared here, so a
							// later empty entry rebinds again.
							case "":
							{
								if (dataBindingRequired) 
								{
									OnNeedDataSource(EventArgs.Empty);
									OnNeedRebind(EventArgs.Empty);
								}
							}
							break;
							default:
								// An unknown command name stops the batch. Commands applied before
								// it keep their effects.
								throw (new Exception("Error processing event script: Unknown event: " + arCommandData[0]));
						}
					}
				}
				catch(Exception oError)
				{
					// During a callback the error is reported through HandleCallbackError and the
					// remaining commands are skipped. On a normal postback it is thrown again.
					if (CausedCallback)
					{
						HandleCallbackError(oError);
					}
					else 
					{
						throw;
					}
				}
			}

			/// <summary>
			/// Writes one bracketed array per column of the level, joined by commas but with no
			/// outer brackets. Each position has a fixed meaning, so an unset value still gets its
			/// comma and leaves an empty slot (",,").
			/// </summary>
			private String GenerateColumnData(GridLevel oLevel)
			{
				StringBuilder levelColumnData = new StringBuilder();

				int j = 0;
				foreach(GridColumn oColumn in oLevel.Columns)
				{
					// A column set to Inherit takes the grid-wide AllowEditing value; otherwise
					// its own True or False decides.
					bool bIsEditingAllowed = oColumn.AllowEditing == InheritBool.Inherit ? AllowEditing : oColumn.AllowEditing == InheritBool.True;
					
					levelColumnData.Append("["); 

					// [ 0]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.DataField));
					levelColumnData.Append(",");

					// [ 1]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingText));
					levelColumnData.Append(",");

					// [ 2]  
					levelColumnData.Append(ObjectToJavaScriptString(GetTypeNum(oColumn.DataType)));
					levelColumnData.Append(",");

					// [ 3]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.Width));
					levelColumnData.Append(",");

					// [ 4]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.Visible));
					levelColumnData.Append(",");

					// [ 5]
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.Align.ToString().ToLower()));
					levelColumnData.Append(",");

					// [ 6]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.ColumnType.ToString().ToLower()));
					levelColumnData.Append(",");

					// [ 7]  
					if (oColumn.EditControlType != GridColumnEditControlType.Default)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.EditControlType.ToString()));
					}
					levelColumnData.Append(",");

					// [ 8]  
					levelColumnData.Append(ObjectToJavaScriptString((int)oColumn.DefaultSortDirection));
					levelColumnData.Append(",");


					// [ 9]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.SortImageJustify));
					levelColumnData.Append(",");



					// [10]  
					levelColumnData.Append(ObjectToJavaScriptString(bIsEditingAllowed && (oColumn.EditCellServerTemplateId != String.Empty || (oColumn.DataCellClientTemplateId == String.Empty && oColumn.DataCellServerTemplateId == String.Empty && (oColumn.DataField != String.Empty || oColumn.ColumnType == GridColumnType.CheckBox)))));
					levelColumnData.Append(",");

					// [11]  
					if (Levels.IndexOf(oLevel) == 0 || RunningMode == GridRunningMode.Default || RunningMode == GridRunningMode.WebService)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.AllowGrouping == InheritBool.Inherit ? oLevel.AllowGrouping : oColumn.AllowGrouping == InheritBool.True));
						levelColumnData.Append(",");

						// [12]  
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.AllowSorting == InheritBool.Inherit ? oLevel.AllowSorting : oColumn.AllowSorting == InheritBool.True));
						levelColumnData.Append(",");
					}
					else
					{
						levelColumnData.Append(",,");
					}

					// [13]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.AllowReordering == InheritBool.Inherit ? oLevel.AllowReordering : oColumn.AllowReordering == InheritBool.True));
					levelColumnData.Append(",");

					// [14]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.AllowHtmlContent == InheritBool.Inherit ? AllowHtmlContent : oColumn.AllowHtmlContent == InheritBool.True));
					levelColumnData.Append(",");

					// [15]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.IsSearchable));
					levelColumnData.Append(",");

					// [16]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.DataCellServerTemplateId != string.Empty));
					levelColumnData.Append(",");

					// [17]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.EditCellServerTemplateId != string.Empty));
					levelColumnData.Append(",");



					// [18]  
					levelColumnData.Append(ObjectToJavaScriptString(oColumn.TextWrap));
					levelColumnData.Append(",");

					// [19], [20], [21]
					if (oColumn.HeadingGripImageUrl != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(Utils.ConvertUrl(Context, ImagesBaseUrl, oColumn.HeadingGripImageUrl)));
						levelColumnData.Append(",");
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingGripImageHeight));
						levelColumnData.Append(",");
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingGripImageWidth));
						levelColumnData.Append(",");
					}
					else 
					{
						levelColumnData.Append(",,,");
					}
	

					// [22], [23], [24]
					if (oColumn.HeadingImageUrl != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(Utils.ConvertUrl(Context, ImagesBaseUrl, oColumn.HeadingImageUrl)));
						levelColumnData.Append(",");
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingImageHeight));
						levelColumnData.Append(",");
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingImageWidth));
						levelColumnData.Append(",");
					}
					else 
					{
						levelColumnData.Append(",,,");
					}


					// [25]  
					if (oColumn.DataCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.DataCellCssClass));
					}
					levelColumnData.Append(",");

					// [26]  
					if (oColumn.HeadingCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingCellCssClass));
					}
					levelColumnData.Append(",");

					// [27]  
					if (oColumn.HeadingTextCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingTextCssClass));
					}
					levelColumnData.Append(",");

					// [28]  
					if (oColumn.DataCellClientTemplateId != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.DataCellClientTemplateId));
					}
					levelColumnData.Append(",");

					// [29]  
					if (oColumn.HeadingCellClientTemplateId != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.HeadingCellClientTemplateId));
					}
					levelColumnData.Append(",");

					// [30]  
					if (oColumn.SortedDataCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.SortedDataCellCssClass));
					} 
					else if (oLevel.SortedDataCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oLevel.SortedDataCellCssClass));
					}
					levelColumnData.Append(",");

					// [31]  
					if (oColumn.SortedHeadingCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.SortedHeadingCellCssClass));
					} 
					else if (oLevel.SortedHeadingCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oLevel.SortedHeadingCellCssClass));
					}
					levelColumnData.Append(",");

					// [32]  
					if (oColumn.EditCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.EditCellCssClass));
					}
					else if (oLevel.EditCellCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oLevel.EditCellCssClass));
					}
					levelColumnData.Append(",");

					// [33]  
					if (oColumn.EditFieldCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.EditFieldCssClass));
					}
					else if (oLevel.EditFieldCssClass != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oLevel.EditFieldCssClass));
					}
					levelColumnData.Append(",");

                    
					// [34] 
					if (oColumn.ForeignTable != string.Empty)
					{
						// Edit options go in as a nested array literal rather than a quoted
						// string.
						levelColumnData.Append(GenerateEditOptions(oColumn));
					}
					levelColumnData.Append(",");

					// [35] 
					if (oColumn.CustomEditGetExpression != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.CustomEditGetExpression));
					}
					levelColumnData.Append(",");

    				
					// [36] 
					if (oColumn.CustomEditSetExpression != string.Empty)
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.CustomEditSetExpression));
					}
					levelColumnData.Append(",");

					// [37] 
					if (oColumn.FooterCellClientTemplateId != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.FooterCellClientTemplateId));
					}
					levelColumnData.Append(",");

					// [38] 
					if (oColumn.ContextMenuId != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.ContextMenuId));
					}
					levelColumnData.Append(",");

					// [39] 
					if (oColumn.ContextMenuHotSpotCssClass != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.ContextMenuHotSpotCssClass));
					}
					levelColumnData.Append(",");					

					// [40] 
					if (oColumn.ContextMenuHotSpotHoverCssClass != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.ContextMenuHotSpotHoverCssClass));
					}
					levelColumnData.Append(",");					

					// [41] 
					if (oColumn.ContextMenuHotSpotActiveCssClass != string.Empty) 
					{
						levelColumnData.Append(ObjectToJavaScriptString(oColumn.ContextMenuHotSpotActiveCssClass));
					}
					      
					// [41] has no trailing comma, so a fixed-width column gets an extra element 1
					// and other columns end at [41].
					if (oColumn.FixedWidth) 
					{
						levelColumnData.Append(",1");
					}
				
					levelColumnData.Append("]");
					// The comma goes only between column arrays, never after the last one.
					if (j < oLevel.Columns.Count - 1)
					{
						levelColumnData.Append(",");
					}
					j++;
				}
						
				return levelColumnData.ToString();
			}

			/// <summary>
			/// Writes each conditional format as a five-element array, in collection order, joined
			/// by commas. An empty collection gives an empty string.
			/// </summary>
			private string GenerateConditionalFormats(GridConditionalFormatCollection arFormats) 
			{
				StringBuilder oConditionalFormats = new StringBuilder();

				int j = 0;
				foreach (GridConditionalFormat oCF in arFormats) 
				{
					oConditionalFormats.Append("[");

					// [0]  
					oConditionalFormats.Append(ObjectToJavaScriptString(oCF.ClientFilter));
					oConditionalFormats.Append(",");

					// [1]  
					oConditionalFormats.Append(ObjectToJavaScriptString(oCF.RowCssClass));
					oConditionalFormats.Append(",");

					// [2]  
					oConditionalFormats.Append(ObjectToJavaScriptString(oCF.HoverRowCssClass));
					oConditionalFormats.Append(",");

					// [3]  
					oConditionalFormats.Append(ObjectToJavaScriptString(oCF.SelectedRowCssClass));
					oConditionalFormats.Append(",");

					// [4]  
					oConditionalFormats.Append(ObjectToJavaScriptString(oCF.SelectedHoverRowCssClass));
					oConditionalFormats.Append("]");

					if (j < arFormats.Count - 1) 
					{
						oConditionalFormats.Append(",");
					}					
					j++;
				}

				return oConditionalFormats.ToString();
			}

			/// <summary>
			/// Returns the level's display order without hidden columns. For example, "2,0,1" with
			/// column 0 hidden gives "2,1". An empty order gives an empty string.
			/// </summary>
			private string GenerateDisplayOrder(GridLevel oLevel)
			{
				StringBuilder colDisplayOrder = new StringBuilder();
				
				string sOrder = oLevel.ColumnDisplayOrder;
				if (sOrder != "")
				{
					string[] arOrder = sOrder.Split(',');
					// bIndex stays true until the first visible column is written, so no comma
					// comes before it.
					bool bIndex = true;
					foreach (string sCol in arOrder)
					{
						int iCol = int.Parse(sCol);
						if (oLevel.Columns[iCol].Visible)
						{
							if (! bIndex)
							{
								colDisplayOrder.Append(",");
							}
							colDisplayOrder.Append(sCol);
							bIndex = false;
						}
					}
				}

				return colDisplayOrder.ToString();
			}

			/// <summary>
			/// ForeignData holds values on alternating lines, and each pair is written in reverse
			/// order as [line i+1, line i]. It needs an even number of lines, because an odd count
			/// makes the read at i+1 go past the end and throw.
			/// </summary>
			private string GenerateEditOptions (GridColumn oColumn)
			{
				StringBuilder oOptions = new StringBuilder();

				oOptions.Append("[");
				if (oColumn.ForeignData != "")
				{
					string[] arrData = oColumn.ForeignData.Split('\n');
					for (int i = 0; i < arrData.Length; i += 2)
					{
						oOptions.AppendFormat("[{1},{0}]", ObjectToJavaScriptString(arrData[i]), ObjectToJavaScriptString(arrData[i+1]));

						// A comma follows every pair except the last.
						if (i < arrData.Length - 2)
						{
							oOptions.Append(",");
						}
					}
				}
				oOptions.Append("]");

				return oOptions.ToString();				
			}

			/// <summary>
			/// Writes each expanded group as "path:RenderCount", joined by commas. The order
			/// follows the Hashtable's key order.
			/// </summary>
			private string GenerateExpandedGroupList(Hashtable expandedGroupInfo) 
			{
				StringBuilder oGroups = new StringBuilder();

				foreach(string sKey in expandedGroupInfo.Keys)
				{
					if (oGroups.Length > 0) oGroups.Append(",");
					oGroups.Append(sKey + ":" + ((ServerGroup)expandedGroupInfo[sKey]).RenderCount);
				}

				return oGroups.ToString();
			}

			#endregion
		}

		#endregion

}
