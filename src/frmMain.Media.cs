/*
 * Builds the form's lists of data that can be backed up, and restores backed-up media from the
 * server. The Populate methods walk Outlook appointments and tasks, or the image, video and audio
 * folders. They look up each entry in the local database, add new entries as selected, and push
 * rows to the list views through Invoke while a status line tracks count, selection and kilobytes.
 * They share the static lists in Utilities, per-category running flags and the _bStopSearchData
 * stop flag, and cap each list at 300 entries. The Download methods first resend any saved
 * acknowledgement file, then fetch each listed file, record it and acknowledge it.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Resources;
using System.Globalization;

using OpenNETCF;
using OpenNETCF.IO;
using OpenNETCF.Drawing;
using OpenNETCF.Drawing.Imaging;

using Microsoft.WindowsMobile.PocketOutlook;
using Microsoft.WindowsMobile.PocketOutlook.MessageInterception;

using Belvizo;
using Belvizo.Interfaces;



namespace Belvizo
{
	public partial class frmMain : Form, INetworkListener
	{
		#region [Calendar Functions ]
		/// <summary>
		/// Scans appointments and then tasks into Utilities.CalendarList. Both loops fill that one
		/// list, so the 300 cap counts the two kinds together. New items get a database row with
		/// their checksum and are treated as selected (status 1). Stored items keep their status,
		/// and only items at 0 or 1 are listed.
		/// </summary>
		private void PopulateLastCalendarThread()
		{
			if (!isCalendarRunning)
			{
				// The running flag is set before the refresh caption goes up and cleared at the end
				// of the method, so a second call during a scan does nothing.
				isCalendarRunning = true;
				// Invoke runs the handler on the UI thread and waits for it, so the caption is
				// showing before the Outlook session is opened.
				this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {rm.GetString("DEFAULT_REFRESH_CAL",ci)});
				// rowCnt is never incremented, so the Insert calls below always put re-listed
				// items at the top of the list.
				int rowCnt=0;
				Database databaseLayer = new Database();
				int totalSize=0;
				int selectedItem=0;
				databaseLayer.OpenCn();
				// Initial status text, which is also what the finally block reports if the session
				// cannot be opened.
				String syncStatus="0 "+rm.GetString("ITEMS",ci)+", 0 "+rm.GetString("SELECTED",ci)+", 0 "+rm.GetString("KBYTES",ci);
				// Holds the last text sent, so updateSyncDataValue is only called when the count,
				// selection or size changes.
				string prev_syncStatus="";
				// Set when the 300 cap stops a loop; together with the stop flag it decides
				// whether delete marks are purged.
				bool capReached=false;
				OutlookSession objOutlookSession=null;
				try
				{
					objOutlookSession= new OutlookSession();

					AppointmentCollection _appColl = objOutlookSession.Appointments.Items;
					// The first argument picks the calendar status slot 6 (the media scans use 2,
					// 3 and 4); true is passed while the scan runs and false once it ends.
					updateSyncDataValue(6,syncStatus,true);
					this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {"Refreshing Calendar..."});

					foreach(Appointment item in _appColl)
					{
						// The cap is checked before the item is read, so at most 300 entries are
						// listed and the item that meets the cap is not processed.
						if (Utilities.CalendarList.Count>=300)
						{
							MessageBox.Show(rm.GetString("PRIVODEX_FOUND",ci)+300+" "+rm.GetString("FOUND_CALENDAR",ci));
							updateSyncDataValue(6,syncStatus,false);
							capReached=true;
							break;
						}
						else if (_bStopSearchData)
						{
							updateSyncDataValue(6,syncStatus,false);
							break;
						}

						Calendar calendar = new Calendar();
						// The Outlook item id is turned into a long through its string form and
						// keys the calendar row in the database.
						long itemID = System.Convert.ToInt64(item.ItemId.ToString()); 
						// Default status for when no row is found; IsCalendarExist fills calendar
						// by reference when a row exists.
						calendar.status=EVENT_STATUS_NOT_SYNC;
						// Checksum of the item's current contents; comparing it with the stored
						// value shows whether an excluded item has changed.
						int checkSum = Utilities.CalcCalendarCheckSum(item,(int)Constants.CalendarTypeID.APPOINTMENT); 
						bool isExist = databaseLayer.IsCalendarExist(itemID,ref calendar);
						if (!isExist)
						{
							databaseLayer.InsertCalendar(itemID);
							databaseLayer.UpdateCalendar(itemID,"checksum",checkSum);
							calendar.status=1;
						}
						// Icon index 5 marks appointments in the list; tasks use 4.
						calendar.iconIndex=5;
						// Items with status 0 or 1 are listed; 0 stays unchecked, and 1 counts as
						// selected below.
						if (calendar.status<2 && calendar.status>-1)
						{
							CopyCalendarItems(ref calendar,item,0); //zeroth parameter is to indicate the item type appointment
							Utilities.CalendarList.Add(calendar);
							this.Invoke(new EventHandler(UpdateCalendarUI), new object[] {calendar});
						}
						else if (calendar.status==2 && checkSum!= calendar.checkSum && calendar.checkSum>0)
						{
							CopyCalendarItems(ref calendar,item,0); //zeroth parameter is to indicate the item type appointment
							Utilities.CalendarList.Insert(rowCnt,calendar);
							calendar.status=1;
							databaseLayer.UpdateCalendar(calendar.itemID,"status",1);
							databaseLayer.UpdateCalendar(calendar.itemID,"checksum",checkSum);
							this.Invoke(new EventHandler(UpdateCalendarUI), new object[] {calendar});
						}
						// Only selected items add to the size total and the selected count;
						// unchecked listed items count only in the item total.
						if (calendar.status == 1)
						{
							totalSize+=calendar.size;
							selectedItem++;
						}
						// Size is shown in whole kilobytes by integer division, so 2500 bytes
						// shows as 2.
						syncStatus = Utilities.CalendarList.Count+" Items,  "+rm.GetString("ITEMS",ci)+" , "+selectedItem+" "+rm.GetString("SELECTED",ci)+", "+(totalSize/1000)+" "+rm.GetString("KBYTES",ci);
						if (syncStatus != prev_syncStatus)
						{
							updateSyncDataValue(6,syncStatus,true);
							prev_syncStatus = syncStatus;
						}
					}


					// Tasks go through the same steps as appointments, with type TASK for the
					// checksum, icon 4 and item type 1 for CopyCalendarItems.
					TaskCollection _taskColl = objOutlookSession.Tasks.Items;

					foreach(Microsoft.WindowsMobile.PocketOutlook.Task item in _taskColl)
					{
						// The list already holds the appointments, so if the cap was reached
						// above, this check stops at the first task.
						if (Utilities.CalendarList.Count>=300)
						{
							MessageBox.Show(rm.GetString("PRIVODEX_FOUND",ci)+300+" "+rm.GetString("FOUND_CALENDAR",ci));
							updateSyncDataValue(6,syncStatus,false);
							capReached=true;
							break;
						}
						else if (_bStopSearchData)
						{
							updateSyncDataValue(6,syncStatus,false);
							break;
						}

						Calendar calendar = new Calendar();
						long itemID = System.Convert.ToInt64(item.ItemId.ToString());
						calendar.status = EVENT_STATUS_NOT_SYNC;

						int checkSum = Utilities.CalcCalendarCheckSum(item,(int)Constants.CalendarTypeID.TASK); 
						bool isExist = databaseLayer.IsCalendarExist(itemID,ref calendar);
						if (!isExist)
						{
							databaseLayer.InsertCalendar(itemID);
							databaseLayer.UpdateCalendar(itemID,"checksum",checkSum);
							calendar.status=1;
						}
						calendar.iconIndex=4;
						if (calendar.status < 2 && calendar.status>-1)
						{
							CopyCalendarItems(ref calendar,item,1);
							Utilities.CalendarList.Add(calendar);
							this.Invoke(new EventHandler(UpdateCalendarUI), new object[] {calendar});
						}
						else if (calendar.status==2 && checkSum!= calendar.checkSum && calendar.checkSum>0)
						{
							CopyCalendarItems(ref calendar,item,1);
							Utilities.CalendarList.Insert(rowCnt,calendar);
							calendar.status=1;
							databaseLayer.UpdateCalendar(calendar.itemID,"status",1);
							databaseLayer.UpdateCalendar(calendar.itemID,"checksum",checkSum);
							this.Invoke(new EventHandler(UpdateCalendarUI), new object[] {calendar});
						}
						if (calendar.status == 1)
						{
							totalSize+=calendar.size;
							selectedItem++;
						}
						syncStatus = Utilities.CalendarList.Count+" "+rm.GetString("ITEMS",ci)+" , "+selectedItem+" "+rm.GetString("SELECTED",ci)+", "+(totalSize/1000)+" "+rm.GetString("KBYTES",ci);
						if (syncStatus != prev_syncStatus)
						{
							updateSyncDataValue(6,syncStatus,true);
							prev_syncStatus = syncStatus;
						}
					}

					Hashtable deletedItems = new Hashtable();
					databaseLayer.GetDeletedItems(ref deletedItems,"Calendar");
					// Delete-marked rows are only purged after a full pass. A scan stopped or cut
					// short at the 300 cap has not seen every item, so its marks are kept.
					if (!_bStopSearchData && !capReached)
						databaseLayer.DeleteMarkItems("Calendar");
				}
				catch (Exception ex)
				{
					// Any exception from the session or the database ends both loops and shows the
					// message; because the purge is inside the try, delete marks are then kept.
					Utilities.DisplayError(Constants.ErrorLevel.ERROR,rm.GetString("FAILED_SAVE",ci)+"\r\n"+ex.Message);
				}
				finally
				{
					// Reports the final text with false so the slot shows the scan as finished,
					// whether it completed, was stopped or failed.
					updateSyncDataValue(6,syncStatus,false);
					try
					{
						// The session is disposed on every path, also after an exception.
						if (objOutlookSession!=null)
							objOutlookSession.Dispose();
						// Caption clearing and the empty-list refresh run on the UI thread;
						// failures here, and in closing the connection, are swallowed so the
						// running flag below is still reset.
						this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {""});
						this.Invoke(new EventHandler(UpdateEmptyCalendarUI));
						if (databaseLayer!=null)
							databaseLayer.CloseCn();
					}
					catch 
					{}
				}
				// Cleared only after cleanup, so a new scan cannot start while the session and
				// connection are still open.
				isCalendarRunning = false;
			}
		}

		/// <summary>
		/// Writes an XML file of items to delete, with one calendar or contact element per table
		/// entry. Each element holds the key as the id, the value as item1 and a fixed item64 of 0.
		/// Only Calendar and Contacts select a file name, and the file is recreated on each call.
		/// </summary>
		private void PrepareDeleteXMLFiles(Constants.UploadItems enumItems, Hashtable itemsDetails)
		{
			string pathName = Utilities.GetDir();
			string fileName="";
			if (enumItems == Constants.UploadItems.Calendar)
				fileName = Path.Combine(pathName, @"SyncDeleteCalendar.xml");
			else if (enumItems == Constants.UploadItems.Contacts)
				fileName = Path.Combine(pathName, @"SyncDeleteContacts.xml");

			FileStream fileStream = null;
			fileStream = new FileStream(fileName,
				FileMode.Create,
				FileAccess.ReadWrite,
				FileShare.ReadWrite);

			// Entries are written in Hashtable enumeration order, not insertion order. For
			// Calendar key 42 with value 7 the lines are <calendar>, <calendarid>42</calendarid>,
			// <item1>7</item1>, <item64>0</item64> and </calendar>. Keys and values go in through
			// ToString unchanged.
			using (StreamWriter streamWriter = new StreamWriter(fileStream))
			{
				streamWriter.WriteLine("<data>");
				foreach (DictionaryEntry pair in itemsDetails)
				{
					string node="";
					if (enumItems == Constants.UploadItems.Calendar)
					{
						streamWriter.WriteLine("<calendar>");
						node = "<calendarid>"+pair.Key.ToString()+"</calendarid>";
					}
					else if (enumItems == Constants.UploadItems.Contacts)
					{
						streamWriter.WriteLine("<contact>");
						node = "<contactid>"+pair.Key.ToString()+"</contactid>";
					}
					streamWriter.WriteLine(node);
					node = "<item1>"+pair.Value.ToString()+"</item1>";
					streamWriter.WriteLine(node);
					node = "<item64>0</item64>";
					streamWriter.WriteLine(node);
					if (enumItems == Constants.UploadItems.Calendar)
					{
						streamWriter.WriteLine("</calendar>");
					}
					else if (enumItems == Constants.UploadItems.Contacts)
					{
						streamWriter.WriteLine("</contact>");
					}
				}
				streamWriter.Write("</data>");
				streamWriter.Close();
			}
			fileStream.Close();
		}
		#endregion

		#region [Backup and Restore Functions ]
		/// <summary>
		/// Restores media backed up for sessionID and returns how many files were written. A
		/// leftover acknowledgement file is sent first, and if that fails 0 is returned with
		/// nothing downloaded. The server's reply is parsed into Gallery entries, and each file is
		/// fetched and saved under the restore folder for its type. The ids of saved files are
		/// acknowledged at the end.
		/// </summary>
		private int DownloadMedia (string sessionID)
		{
			Stream responseStream = null;
			int resultCnt = 0;
			ArrayList filesColl=null;
			ArrayList updateItems = new ArrayList();

			string pendingUpdates = Path.Combine(Utilities.GetDir(), "4SyncUpdate.xml");
			// 4SyncUpdate.xml holds acknowledgements from an earlier run; sending them must
			// succeed before a new list is requested.
			if (File.Exists(pendingUpdates))
			{
				if (UpdateLastPendingItems(pendingUpdates,"updateDownloadedItemStatus",sessionID)==false)
				{
					return resultCnt;
				}
			}
			string parseError="";
			// The command carries the session id; BlockingUpload sends it and hands back the
			// response stream.
			string cmd = Utilities.prepareRestoreCommand("downloadMedias",sessionID);
			threadNetwork = new ThreadNetwork(this,Constants.URL_SERVER,ThreadNetwork.ConnectionType.MARKUP,null,cmd);
			try
			{				
				if (threadNetwork.BlockingUpload(out responseStream))
				{					
					// On a parse failure the error text is shown and no file is fetched; CloseResp
					// still runs and 0 is returned.
					if (Utilities.ParseSyncItems(responseStream, out parseError, out filesColl))
					{
						if (responseStream!=null)
							responseStream.Close();
						try
						{
							// threadNetwork is replaced for each file, so after the loop it refers
							// to the last download, and CloseResp below acts on that instance.
							foreach(Object item in filesColl)
							{
								Gallery onlineFile = (Gallery)item;								
								this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] {"Download : "+onlineFile.fileName});
								// The progress display is reset so each file starts from zero.
								formConnection.resetProgressValue();
								cmd = onlineFile.fullPath;
								Utilities.Logging("Downloading Media at : "+cmd);
								threadNetwork = new ThreadNetwork(this,cmd,ThreadNetwork.ConnectionType.MARKUP,null,null);
								string oPathName="";
								// downloadType is compared case-insensitively; any other type
								// leaves oPathName empty, so the file name is combined with no
								// folder.
								if (onlineFile.downloadType.ToUpper()=="VIDEO")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.VIDEO);
								}
								else if (onlineFile.downloadType.ToUpper()=="AUDIO")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.AUDIO);
								}
								else if (onlineFile.downloadType.ToUpper()=="IMAGE")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.IMAGE);
								}
								// A failed download skips the file without counting or
								// acknowledging it.
								if (threadNetwork.BlockingDownload(out responseStream))
								{
									string restoreName = Path.GetFileName(onlineFile.fileName);
									string fileNameRestore = Path.Combine(oPathName, restoreName);
									Stream fileStream=null;
									// When the file exists the user chooses. Yes deletes it and
									// writes in its place. No keeps it and saves the new file
									// under "Restore - ", the current day, month, year and 12-hour
									// time, and then the original name.
									if (File.Exists(fileNameRestore))
									{
										DialogResult userResponse = MessageBox.Show(onlineFile.fileName+" file already exist, Do you want to overwrite existing files?","File Exist",
											MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
										if (userResponse == DialogResult.Yes)
										{
											File.Delete(fileNameRestore);
										}
										else
										{
											fileNameRestore = Path.Combine(oPathName, "Restore - "+System.DateTime.Now.ToString("ddMMyy hhmmss")+" "+restoreName);
										}
									}
									// FileMode.Create starts the file empty, and ReadWriteStream
									// copies the response body into it.
									fileStream= File.Open(fileNameRestore,FileMode.Create,FileAccess.Write,FileShare.ReadWrite);
									Utilities.ReadWriteStream(responseStream,fileStream);
									Database databaseLayer = new Database();
									FileInfo fileInfo = new FileInfo(fileNameRestore);
									Gallery gallery = new Gallery();
									gallery.fileName = fileInfo.Name;
									gallery.fullPath = fileNameRestore;
									gallery.size = fileInfo.Length;
									// Substring(1) drops the dot, so ".jpg" becomes "jpg"; a file
									// with no extension throws here, which ends the loop in the
									// empty catch below.
									gallery.mimeType = fileInfo.Extension.Substring(1);
									gallery.size = fileInfo.Length;
									gallery.CreatedDate = fileInfo.CreationTime;
									// Every restored file is recorded with the image type id,
									// whatever its downloadType.
									gallery.typeID=(int)Constants.typeID.Image;
									if (!databaseLayer.IsBinaryExist(ref gallery))
									{
										// Status 2 keeps the row out of the scans' lists, which
										// show only 0 and 1; a file whose row already exists keeps
										// its stored status.
										databaseLayer.InsertBinary(gallery);
										databaseLayer.UpdateBinary(gallery,"status",2);
									}
									// One acknowledgement per saved file, holding the server's
									// item id and item64 of 0, and counted in resultCnt.
									Hashtable itemStatus = new Hashtable();
									itemStatus["allitemid"] = onlineFile.allItemId;
									itemStatus["item64"] = 0;
									resultCnt++;
									updateItems.Add(itemStatus);
								}
							}
						}
						catch
						{
						}
						finally
						{
							// Runs even if a later file failed, so files already saved are still
							// acknowledged; GenUpdateXML is given 4, the number in the pending
							// file name checked above.
							if (updateItems.Count>0)
							{
								string filesPath = "";
								GenUpdateXML(updateItems, ref filesPath, 4);
								UpdateLastPendingItems(filesPath,"updateDownloadedItemStatus",sessionID);
							}
						}
					}
					else
					{
						Utilities.DisplayError(Constants.ErrorLevel.ERROR,parseError);
					}
				}
				// Reached after a failed upload as well; exceptions from here, or from the request
				// and parse steps, are swallowed and the count so far is returned.
				threadNetwork.CloseResp();
			}
			catch
			{
			}
			return resultCnt;
		}

		/// <summary>
		/// Same flow as DownloadMedia, but it uses the group commands, keeps its pending
		/// acknowledgements in 5SyncUpdate.xml and records restored files with status 3.
		/// </summary>
		private int DownloadGroupMedia (string sessionID)
		{
			Stream responseStream = null;
			int resultCnt = 0;
			ArrayList groupFilesColl=null;
			ArrayList updateItems = new ArrayList();

			// A pending group acknowledgement must be sent with the group status command before a
			// new list is requested; if that fails the method returns 0.
			string pendingUpdates = Path.Combine(Utilities.GetDir(), "5SyncUpdate.xml");
			if (File.Exists(pendingUpdates))
			{
				if (UpdateLastPendingItems(pendingUpdates,"updateDownloadedGroupItemStatus",sessionID)==false)
				{
					return resultCnt;
				}
			}
			string parseError="";
			string cmd = Utilities.prepareRestoreCommand("downloadGroupMedias",sessionID);
			threadNetwork = new ThreadNetwork(this,Constants.URL_SERVER,ThreadNetwork.ConnectionType.MARKUP,
										      null, cmd);
			try
			{
				if (threadNetwork.BlockingUpload(out responseStream))
				{
					if (Utilities.ParseSyncItems(responseStream, out parseError, out groupFilesColl))
					{
						if (responseStream!=null)
							responseStream.Close();
						try
						{
							foreach(Object item in groupFilesColl)
							{
								Gallery onlineGroupBackupFile = (Gallery)item;
								this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] {rm.GetString("DOWNLOAD_GROUP",ci)+onlineGroupBackupFile.fileName});
								formConnection.resetProgressValue();
								string oPathName="";
								if (onlineGroupBackupFile.downloadType.ToUpper()=="VIDEO")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.VIDEO);
								}
								else if (onlineGroupBackupFile.downloadType.ToUpper()=="AUDIO")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.AUDIO);
								}
								else if (onlineGroupBackupFile.downloadType.ToUpper()=="IMAGE")
								{
									oPathName = Utilities.GetRestorePath(Constants.BinaryType.IMAGE);
								}
								cmd = onlineGroupBackupFile.fullPath;
								threadNetwork = new ThreadNetwork(this,cmd,ThreadNetwork.ConnectionType.MARKUP,null,null);
								if (threadNetwork.BlockingDownload(out responseStream))
								{
									string restoreName = Path.GetFileName(onlineGroupBackupFile.fileName);
									string fileNameRestore = Path.Combine(oPathName, restoreName);
									Stream fileStream=null;
									if (File.Exists(fileNameRestore))
									{
										DialogResult userResponse = MessageBox.Show(onlineGroupBackupFile.fileName+rm.GetString("FILE_EXIST",ci),"privodex.com",
											MessageBoxButtons.YesNo,MessageBoxIcon.Warning,MessageBoxDefaultButton.Button1);
										if (userResponse == DialogResult.Yes)
										{
											File.Delete(fileNameRestore);
										}
										else
										{
											// Declined overwrites get the "Restore group - "
											// prefix, so they are told apart from copies saved by
											// DownloadMedia.
											fileNameRestore = Path.Combine(oPathName, "Restore group - "+System.DateTime.Now.ToString("ddMMyy hhmmss")+" "+restoreName);
										}
									}
									fileStream= File.Open(fileNameRestore,FileMode.Create,FileAccess.Write,FileShare.ReadWrite);
									Utilities.ReadWriteStream(responseStream,fileStream);
									Database databaseLayer = new Database();
									FileInfo fileInfo = new FileInfo(fileNameRestore);
									Gallery gallery = new Gallery();
									gallery.fileName = fileInfo.Name;
									gallery.fullPath = fileNameRestore;
									gallery.size = fileInfo.Length;
									gallery.mimeType = fileInfo.Extension.Substring(1);
									gallery.size = fileInfo.Length;
									gallery.CreatedDate = fileInfo.CreationTime;
									gallery.typeID=(int)Constants.typeID.Image;
									if (!databaseLayer.IsBinaryExist(ref gallery))
									{
										databaseLayer.InsertBinary(gallery);
										databaseLayer.UpdateBinary(gallery,"status",3);
									}
									Hashtable itemStatus = new Hashtable();
									itemStatus["allitemid"] = onlineGroupBackupFile.allItemId;
									itemStatus["item64"] = 0;
									resultCnt++;
									updateItems.Add(itemStatus);
								}
							}
						}
						catch
						{
						}
						finally
						{
							// As in DownloadMedia, files saved before a failure are still
							// acknowledged.
							if (updateItems.Count>0)
							{
								string filesPath = "";
								GenUpdateXML(updateItems, ref filesPath, 5);
								UpdateLastPendingItems(filesPath,"updateDownloadedGroupItemStatus",sessionID);
							}
						}
					}
					else
					{
						Utilities.DisplayError(Constants.ErrorLevel.ERROR,parseError);
					}
				}
				threadNetwork.CloseResp();
			}
			catch
			{
			}
			return resultCnt;
		}

		#endregion

		#region [Image Functions]
		/// <summary>
		/// Lists image files found by Utilities.SearchAllFile under the image path with
		/// Constants.image_ext. New files get a database row and start selected. Stored files keep
		/// their status, and only files at 0 or 1 are added, in search order, to
		/// Utilities.ImageList and the gallery. The outer try keeps any exception from leaving the
		/// thread.
		/// </summary>
		private void PopulateImageThread()
		{
			try
			{
				if (!isImageRunning) 
				{
					isImageRunning=true;
					// Image scans set slot 2 of isSearch; the video and audio scans use 3 and 4.
					isSearch[2] = true;
					ArrayList fileNameArray = new ArrayList();
					Database databaseLayer = new Database();
					String syncStatus="0 "+rm.GetString("ITEMS",ci)+", 0 "+rm.GetString("SELECTED",ci)+", 0 "+rm.GetString("KBYTES",ci);
					int rowsCnt = 0;
					int totalSize = 0;
					int selectedItem = 0;
					try
					{
						
						this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {rm.GetString("DEFAULT_REFRESH_IMG",ci)});
						fileNameArray = Utilities.SearchAllFile(Utilities.GetPath(Constants.BinaryType.IMAGE),Constants.image_ext);
						updateSyncDataValue(2,syncStatus,true);
						foreach (string filePath in fileNameArray)
						{ 
							// An exception for one file, such as a name with no extension failing
							// at Substring(1), skips just that file.
							try
							{
								// The same 300 cap and stop flag as the calendar scan apply; both
								// report the status with false and end the loop.
								if (Utilities.ImageList.Count>=300)
								{
									MessageBox.Show(rm.GetString("PRIVODEX_FOUND",ci)+300+" "+rm.GetString("FOUND_IMAGE",ci));
									updateSyncDataValue(2,syncStatus,false);
									break;
								}
								else if (_bStopSearchData)
								{
									updateSyncDataValue(2,syncStatus,false);
									break;
								}
								FileInfo fileInfo = new FileInfo(filePath);
								Gallery gallery = new Gallery();
								gallery.fileName = fileInfo.Name;
								gallery.fullPath = filePath;
								gallery.size = fileInfo.Length;
								gallery.mimeType = fileInfo.Extension.Substring(1);
								gallery.size = fileInfo.Length;
								gallery.CreatedDate = fileInfo.CreationTime;
								gallery.typeID=(int)Constants.typeID.Image;
								// Starts at -1, outside the listed range, so an existing row is
								// listed only if IsBinaryExist puts its stored status into
								// gallery.
								gallery.status=-1;
								bool isExist = databaseLayer.IsBinaryExist(ref gallery);
								if (!isExist)
								{
									databaseLayer.InsertBinary(gallery);
									gallery.status=1;
								}
								if (gallery.status<2 && gallery.status>-1)
								{
									if (Utilities.ImageList == null)
									{
										Utilities.ImageList = new List<Gallery>();
									}
									// rowsCnt counts listed files, so inserting at rowsCnt appends
									// them in search order.
									Utilities.ImageList.Insert(rowsCnt++,gallery);
									this.Invoke(new EventHandler(UpdateImageUI), new object[] {gallery});
									if (gallery.status == 1)
									{
										totalSize+=(int)gallery.size;
										selectedItem++;
									}
									syncStatus = Utilities.ImageList.Count+" "+rm.GetString("ITEMS",ci)+" , "+selectedItem+" "+rm.GetString("SELECTED",ci)+", "+(totalSize/1000)+" "+rm.GetString("KBYTES",ci);
									// The status line is pushed at every tenth listed file. With
									// 23 files it updates at 10 and 20, and the finally block then
									// shows 23.
									if (Utilities.ImageList.Count%10 == 0)
										updateSyncDataValue(2,syncStatus,true);
								}
							}
							catch 
							{
							}
						}
					} catch (Exception) 
					{ 
					}
					finally
					{
						updateSyncDataValue(2,syncStatus,false);
						this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {""});
						this.Invoke(new EventHandler(UpdateEmptyImagesUI));
					}
					databaseLayer.CloseCn();
					// While isImageRunning is set, new calls return at once; clearing it lets the
					// next call scan again.
					isImageRunning=false;
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds one gallery row for the Gallery passed as sender, plus a thumbnail at the same
		/// position as the row's ImageIndex. Rows with status 1 are checked and add their size to
		/// g_totalSize, and status 0 rows are unchecked. It is called through Invoke, so it runs on
		/// the UI thread.
		/// </summary>
		private void UpdateImageUI(object sender, EventArgs e)
		{
			if (sender !=null)
			{
				Gallery gallery = (Gallery)sender;
				ListViewItem imgItem = new ListViewItem(gallery.fileName);
				// A full collection is forced before the full-size image is decoded.
				System.GC.Collect();
				try
				{
					ImagingFactory objImageFactory = new ImagingFactoryClass();
					IImage fullResImage;
					objImageFactory.CreateImageFromFile(gallery.fullPath, out fullResImage);
				
					ImageInfo imgInfo;
					fullResImage.GetImageInfo(out imgInfo);

					uint width;
					uint height;
					// Fits the image to the client area while keeping its aspect ratio. It starts
					// from the full width and fits to the height instead when the image would be
					// too tall. With a 240x268 client, 640x480 becomes 240x180, and 480x640 would
					// be 320 high, so it becomes 268 high and 268*480/640 = 201 wide.
					width= (uint)this.ClientRectangle.Width;
					height = width * imgInfo.Height / imgInfo.Width;
					if (height>this.ClientRectangle.Height)
					{
						height = (uint)this.ClientRectangle.Height;
						width = height * imgInfo.Width / imgInfo.Height;
					}
				
					IImage thumbnail;
					fullResImage.GetThumbnail(width,height,out thumbnail);

					IBitmapImage bitmap;
					objImageFactory.CreateBitmapFromImage(thumbnail, width, height,
						System.Drawing.Imaging.PixelFormat.Format24bppRgb, InterpolationHint.InterpolationHintDefault,
						out bitmap);
					// ImageUtils converts the native bitmap into a Bitmap that the ImageList can
					// hold.
					imgThumbNail.Images.Add(OpenNETCF.Drawing.Imaging.ImageUtils.IBitmapImageToBitmap(bitmap));
				}
				catch
				{
					// Any decode failure adds a placeholder instead, so the thumbnail count still
					// matches ImageIndex.
					imgThumbNail.Images.Add(Properties.Resources.noimage);
				}
				imgItem.ImageIndex=ImageIndex;
				// ImageIndex is the next free slot in imgThumbNail; GetImageFiles resets it to 0
				// when it clears the thumbnails.
				ImageIndex=ImageIndex+1;

				if(gallery.status == 1)
				{
					lvGallery.Items.Add(imgItem).Checked=true;
					// g_totalSize is shared with UpdateVideoUI, so the archive status counts
					// checked images and videos together.
					g_totalSize = g_totalSize + (int)gallery.size;
				} else if (gallery.status == 0)
				{
					lvGallery.Items.Add(imgItem).Checked=false;
				}

				UpdateArchiveStatus(g_totalSize);	
				ToggleNoItemDisplay(lvGallery,rm.GetString("DEFAULT_REFRESH_IMG",ci));
			}
		}

		/// <summary>
		/// Runs on the UI thread. It empties the thumbnails, the gallery rows and ImageList and
		/// resets ImageIndex before the worker starts, so indices begin at 0 for the new scan.
		/// </summary>
		private void GetImageFiles()
		{
			try
			{
				imgThumbNail.Images.Clear();
				lvGallery.Items.Clear();
				Utilities.ImageList.Clear();
				ToggleNoItemDisplay(lvGallery,rm.GetString("DEFAULT_REFRESH_IMG",ci));
				ImageIndex=0;
				System.Threading.Thread pop_img_thread = new Thread(new System.Threading.ThreadStart(PopulateImageThread));
				pop_img_thread.Start();
			} 
			catch
			{
			}
		}
		#endregion

		#region [Video Functions]
		/// <summary>
		/// Lists video files the same way PopulateImageThread lists images, using the video path
		/// and extensions, type id Video, status slot 4 and Utilities.VideoList. The 300 cap, the
		/// stop flag and the 0-or-1 status rule are unchanged.
		/// </summary>
		private void PopulateVideoThread()
		{
			try
			{
			if (!isVideoRunning)
			{
				isVideoRunning=true;
				isSearch[3] = true;
				ArrayList fileNameArray = new ArrayList();
				Database databaseLayer = new Database();
				String syncStatus="0 "+rm.GetString("ITEMS",ci)+", 0 "+rm.GetString("SELECTED",ci)+", 0 "+rm.GetString("KBYTES",ci);
				int rowsCnt = 0;
				int totalSize = 0;
				int selectedItem = 0;
				try
				{
					this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {rm.GetString("DEFAULT_REFRESH_VIDEO",ci)});
					fileNameArray = Utilities.SearchAllFile(Utilities.GetPath(Constants.BinaryType.VIDEO),Constants.video_ext);
					updateSyncDataValue(4,syncStatus,true);
					foreach (string filePath in fileNameArray)
					{
						try
						{
							if (Utilities.VideoList.Count>=300)
							{
								MessageBox.Show(rm.GetString("PRIVODEX_FOUND",ci)+300+" "+rm.GetString("FOUND_VIDEO",ci));
								updateSyncDataValue(4,syncStatus,false);
								break;
							}
							else if (_bStopSearchData)
							{
								updateSyncDataValue(4,syncStatus,false);
								break;
							}
							FileInfo fileInfo = new FileInfo(filePath);
							Gallery gallery = new Gallery();
							gallery.fileName = fileInfo.Name;
							gallery.fullPath = filePath;
							gallery.size = fileInfo.Length;
							gallery.mimeType = fileInfo.Extension.Substring(1);
							gallery.size = fileInfo.Length;
							gallery.CreatedDate = fileInfo.CreationTime;
							gallery.typeID=(int)Constants.typeID.Video;
							gallery.status=-1;
							bool isExist = databaseLayer.IsBinaryExist(ref gallery);
							if (!isExist)
							{
								databaseLayer.InsertBinary(gallery);
								gallery.status=1;
							}
							if (gallery.status<2 && gallery.status>-1)
							{
								// Listed in search order; each row is added by UpdateVideoUI on
								// the UI thread.
								Utilities.VideoList.Insert(rowsCnt++,gallery);
								this.Invoke(new EventHandler(UpdateVideoUI), new object[] {gallery});
								if (gallery.status == 1)
								{
									totalSize+=(int)gallery.size;
									selectedItem++;
								}
								syncStatus = Utilities.VideoList.Count+" "+rm.GetString("ITEMS",ci)+" , "+selectedItem+" "+rm.GetString("SELECTED",ci)+", "+(totalSize/1000)+" "+rm.GetString("KBYTES",ci);
								// Every tenth listed video updates slot 4, and the finally block
								// reports the last count.
								if (Utilities.VideoList.Count%10 == 0)
									updateSyncDataValue(4,syncStatus,true);
							}
						}
						catch
						{
						}
					}
				} catch (Exception) { }
				finally
				{
					updateSyncDataValue(4,syncStatus,false);
					// The UI calls in finally are wrapped so a failing Invoke cannot skip closing
					// the connection and clearing isVideoRunning.
					try
					{
						this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {""});
						this.Invoke(new EventHandler(UpdateEmptyVideoUI));
					}
					catch
					{}
				}
				databaseLayer.CloseCn();
				isVideoRunning=false;
			}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Adds a row for one video using the fixed icon 10, so videos get no per-file thumbnails.
		/// The checked state and g_totalSize follow the status as in UpdateImageUI. Any exception,
		/// including a sender that is not a Gallery, is swallowed.
		/// </summary>
		private void UpdateVideoUI(object sender, EventArgs e)
		{
			try
			{
				Gallery gallery = (Gallery)sender;
				ListViewItem imgItem = new ListViewItem(gallery.fileName);
				imgItem.ImageIndex=10;
				if (gallery.status == 1)
				{
					lvVideo.Items.Add(imgItem).Checked=true;
					g_totalSize += (int)gallery.size;
				}
				else if (gallery.status == 0)
				{
					lvVideo.Items.Add(imgItem).Checked=false;
				}

				UpdateArchiveStatus(g_totalSize);	
				ToggleNoItemDisplay(lvVideo,rm.GetString("DEFAULT_REFRESH_VIDEO",ci));
			}
			catch
			{
			}
		}

		/// <summary>
		/// Clears VideoList and the rows before the worker starts; the empty-list text here uses
		/// DEFAULT_EMPTY_VIDEO, while UpdateVideoUI passes DEFAULT_REFRESH_VIDEO.
		/// </summary>
		private void GetVideoFiles()
		{
			try
			{
				Utilities.VideoList.Clear();
				lvVideo.Items.Clear();
				ToggleNoItemDisplay(lvVideo,rm.GetString("DEFAULT_EMPTY_VIDEO",ci));
				System.Threading.Thread pop_video_thread = new Thread(new System.Threading.ThreadStart(PopulateVideoThread));
				pop_video_thread.Start();
			}
			catch 
			{
			}
		}
		#endregion

		#region [Audio Functions]
		/// <summary>
		/// Lists audio files the same way PopulateImageThread lists images, using the audio path
		/// and extensions, status slot 3 and Utilities.AudioList.
		/// </summary>
		private void PopulateAudioThread()
		{
			try
			{
				if (!isAudioRunning)
				{
					isAudioRunning=true;
					isSearch[4] = true;
					ArrayList fileNameArray = new ArrayList();
					Database databaseLayer = new Database();
					String syncStatus="0 "+rm.GetString("ITEMS",ci)+", 0 "+rm.GetString("SELECTED",ci)+", 0 "+rm.GetString("KBYTES",ci);
					int rowsCnt = 0;
					int totalSize = 0;
					int selectedItem = 0;
					try
					{
						this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {rm.GetString("DEFAULT_REFRESH_AUDIO",ci)});
						fileNameArray = Utilities.SearchAllFile(Utilities.GetPath(Constants.BinaryType.AUDIO),Constants.audio_ext);
						updateSyncDataValue(3,syncStatus,true);
						foreach (string filePath in fileNameArray)
						{
							try
							{
								if (Utilities.AudioList.Count>=300)
								{
									MessageBox.Show(rm.GetString("PRIVODEX_FOUND",ci)+300+" "+rm.GetString("FOUND_AUDIO",ci));
									updateSyncDataValue(3,syncStatus,false);
									break;
								}
								else if (_bStopSearchData)
								{
									updateSyncDataValue(3,syncStatus,false);
									break;
								}
								FileInfo fileInfo = new FileInfo(filePath);
								Gallery gallery = new Gallery();
								// Files whose names begin with "VC_" in any letter case are
								// skipped; because this follows the cap and stop checks, they
								// neither count toward 300 nor update the status.
								if (true == fileInfo.Name.ToUpper().StartsWith("VC_")) continue;
								gallery.fileName = fileInfo.Name;
								gallery.fullPath = filePath;
								gallery.size = fileInfo.Length;
								gallery.mimeType = fileInfo.Extension.Substring(1);
								gallery.size = fileInfo.Length;
								gallery.CreatedDate = fileInfo.CreationTime;
								gallery.typeID=(int)Constants.typeID.Audio;
								gallery.status=-1;
								bool isExist = databaseLayer.IsBinaryExist(ref gallery);
								if (!isExist)
								{
									databaseLayer.InsertBinary(gallery);
									gallery.status=1;
								}
								if (gallery.status<2 && gallery.status>-1)
								{
									// Listed in search order through rowsCnt; each row is added by
									// UpdateAudioUI on the UI thread.
									Utilities.AudioList.Insert(rowsCnt++,gallery);
									this.Invoke(new EventHandler(UpdateAudioUI), new object[] {gallery});
									if (gallery.status == 1)
									{
										totalSize+=(int)gallery.size;
										selectedItem++;
									}
									syncStatus = Utilities.AudioList.Count+" "+rm.GetString("ITEMS",ci)+" , "+selectedItem+" "+rm.GetString("SELECTED",ci)+", "+(totalSize/1000)+" "+rm.GetString("KBYTES",ci);
									// Every tenth listed file updates slot 3, and the finally
									// block reports the final count.
									if (Utilities.AudioList.Count%10 == 0)
										updateSyncDataValue(3,syncStatus,true);
								}
							}
							catch 
							{
							}
						}
					} catch (Exception) 
					{ 
					}
					finally
					{
						try
						{
							updateSyncDataValue(3,syncStatus,false);
							this.Invoke(new EventHandler(FinishThreadProcessing), new object[] {""});
							this.Invoke(new EventHandler(UpdateEmptyAudioUI));
						}
						catch
						{}
					}
					databaseLayer.CloseCn();
					// While isAudioRunning is set, new calls return at once; clearing it lets a
					// later call scan again.
					isAudioRunning=false;
				}
			}
			catch
			{
			}
		}
		#endregion
	}
}
