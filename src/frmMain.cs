using System;
using System.Collections;
using System.Windows.Forms;
using Microsoft.WindowsCE.Forms;
using System.Xml.Serialization;
using System.IO;
using Microsoft.WindowsMobile.PocketOutlook;
using System.Data;
using MAPIdotnet;
using PackedData;
using System.Net.Sockets;
using Belvizo.Interfaces;
using System.Globalization;
using System.Resources;
using Belvizo.Forms;
using OpenNETCF;
using OpenNETCF.ComponentModel;


namespace Belvizo {
    public partial class frmMain : Form, INetworkListener {
		private int g_totalSize;
		public bool isCallLogRunning;
		public bool isMessagesRunning;
		public bool isImageRunning;
		public bool isVideoRunning;
		public bool isAudioRunning;
		public bool isCalendarRunning;
		public bool isContactRunning;
		private System.ComponentModel.IContainer components;
		private MainMenu mainMenu;
		private MenuItem menuMenu;
		private MenuItem menuOpen;
		private MenuItem menuSelect;
		private MenuItem menuSelectAll;
		private MenuItem menuUnselectAll;
		private MenuItem menuToggleSelect;
		private MenuItem menuShowArchived;
		private MenuItem menuHome;
		private Panel panelCallLogs;
		private ListView lstvCallLogs;
		private Panel panelMessages;
		private ListView lvMessages;
		private Panel panelContacts;
		private ListView lvContacts;
		private Panel panelCalendar;
		private ListView lvCalendar;
		private ImageList imglCallLogs;
		private MenuItem menuRefresh;
		private Panel panelVideo;
		private ListView lvVideo;
		private MenuItem menuSettings;
		private ColumnHeader colNumber;
		private ColumnHeader colDirection;
		private Panel panelGallery;
		private ListView lvGallery;
		private Panel panelAudio;
		private ListView lvAudio;
		private ColumnHeader colAccount;
		private ImageList imgThumbNail;
		private ColumnHeader columnHeader1;
		private ColumnHeader columnHeader2;
		private ColumnHeader columnHeader5;
		private ColumnHeader columnHeader3;
		private ColumnHeader columnHeader4;
		private ColumnHeader columnHeader6;
		private ThreadNetwork threadNetwork;
		private FormNetworkConnection formConnection;
		private MAPI mapi;
		private IMAPIMsgStore[] stores;
		private Database g_db;
		private int currentTabIndex;
		private SmartphoneTab spTab;
		private BackgroundWorker mBW;
		private BackgroundWorker mBWAutoUpload;
		private bool isUploadThreadRunning;
		private Form _parentForm;
		private int _totalSelected;
		private ResourceManager rm;
		private CultureInfo ci;
		private Schedule scheduler;
		private bool backUpInProgress;
		private bool _bStopSearchData;
		private bool _autoStart;

		#region stuff_need_to_organise...
		#region callback_event...
		private int ImageIndex = 0;
        public static event UpdateSyncDataHandler updateSyncData;
        protected void updateSyncDataValue(int type, String line, bool processing) {
            try
            {
                // Events are suppressed while a backup runs; a subscriber that throws is ignored
                // so the caller's loop carries on.
                if (backUpInProgress == false && updateSyncData!= null) {
                    UpdateSyncDataEventArgs arg = new UpdateSyncDataEventArgs();
                    arg.dataType = type;
                    arg.line = line;
                    arg.processing = processing;
                    updateSyncData(this, arg); 
                }
            }
            catch{}
        }
		#endregion

		#region sync_calendar_methods...
		private int DownloadGroupCalendar(String sessionID) {
			Stream syncStream = null;
			int totalCalendar = 0;
			PackedCommon common = new PackedCommon();
			Calendar aCalendar = new Calendar();
			Appointment aAppt = null;
			Microsoft.WindowsMobile.PocketOutlook.Task aTask = null;
			ArrayList calendarSyncList = null;
			ArrayList list = new ArrayList();
			String parseError = null;

			#region _handle_previous_failed
			// A file left over from an earlier run means the server never acknowledged those local
			// ids; they are resent first, and if that still fails nothing new is downloaded, so
			// the pending list is not overwritten.
			String FullFile = Path.Combine(Utilities.GetDir(), "3SyncUpdate.xml");
			if(File.Exists(FullFile)) {
				if(!UpdateLastPendingItems(FullFile, "updateGroupCalendarLocalID", sessionID))
					return totalCalendar;
			}
			#endregion

			Database iDB = new Database();
			common.sessionID = sessionID;

			String aXMLRequest = aCalendar.downloadGroupCalendar(common);
			#region Update_messagebox
			this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[1] { rm.GetString("SYNC_GROUP", ci) } );
			#endregion

			OutlookSession m_session = new OutlookSession();

			try {
				threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, aXMLRequest);
				if(threadNetwork.BlockingUpload(out syncStream)) {
					// The stream is closed only after it parses successfully; on a parse failure
					// it stays open until CloseResp.
					if(Utilities.ParseSyncItems(syncStream, out parseError, out calendarSyncList)) {
						if(syncStream != null)
							syncStream.Close();

						foreach(Object calendar in calendarSyncList) {
							try {
								int checkSum = 0;
								aCalendar = (Calendar) calendar;
								Calendar localCalendar = new Calendar();
								long pocketOutlookItemID = 0;
								bool itemUpdated = false;

								//if exist include delete and add
								while(iDB.IsCalendarExist(aCalendar.itemID, ref localCalendar) == true) {
									ItemId itemID = null;
									try {
										itemID = new ItemId((int)aCalendar.itemID);
									}catch{
										iDB.DeleteCalendar(aCalendar.itemID);
										continue;
									}

									switch(aCalendar.calendarTypeID) {
										case (int)Constants.CalendarTypeID.TASK: //task
											try {
												aTask = new Microsoft.WindowsMobile.PocketOutlook.Task(itemID);
											}catch{
												iDB.DeleteCalendar(aCalendar.itemID);
												continue;
											}
											checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
											// Here the comparison is against the checksum stored
											// in the local database, not the one sent by the
											// server, so any difference raises the conflict
											// dialog, including when the stored value is 0.
											if(localCalendar.checkSum != checkSum){ //different with local calendar
												frmConflict objConflict = new frmConflict(aTask, aCalendar, frmConflict.ConflictType.task);
												DialogResult objDlgResult = objConflict.ShowDialog();
                        
                        // Choosing No keeps the user's edited task: its row is marked status 2
                        // with calendarid 0 and its current checksum before anything else, so it
                        // stays a local item, and the download then goes into a new task with a
                        // new row.
                        if (objDlgResult == DialogResult.No) {
                          //store the local item with conflict checksum immediately                  
                          iDB.UpdateCalendar(aCalendar.itemID, "status", 2);
                          iDB.UpdateCalendar(aCalendar.itemID, "calendarid", 0);
                          iDB.UpdateCalendar(aCalendar.itemID, "checksum", checkSum);

                          aTask = new Microsoft.WindowsMobile.PocketOutlook.Task();
                          //force to add the local item instead of downloaded item
                          m_session.Tasks.Items.Add(aTask);
                          iDB.InsertCalendar(Convert.ToInt64(aTask.ItemId.ToString()));
                        }
                      }
											// Recomputed after assigning, so the stored and
											// reported checksum matches the item as it now looks
											// on the device, not as it looked before the download.
											AssignTaskItems(ref aTask, aCalendar);
											checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
											pocketOutlookItemID = Convert.ToInt64(aTask.ItemId.ToString());
											aTask.Update();
											break;
										default: //appointment
											try {
												aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment(itemID);
											}catch{
												iDB.DeleteCalendar(aCalendar.itemID);
												continue;
											}
											checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
											if(localCalendar.checkSum != checkSum){ //different with local calendar
												frmConflict objConflict = new frmConflict(aAppt, aCalendar, frmConflict.ConflictType.appointment);
												DialogResult objDlgResult = objConflict.ShowDialog();
                        
                        // Same as the task branch: the conflicting local appointment is detached
                        // from the group calendarid and kept, and the downloaded data is written
                        // into a new appointment.
                        if (objDlgResult == DialogResult.No) {
                          //store the local item with conflict checksum immediately                  
                          iDB.UpdateCalendar(aCalendar.itemID, "status", 2);
                          iDB.UpdateCalendar(aCalendar.itemID, "calendarid", 0);
                          iDB.UpdateCalendar(aCalendar.itemID, "checksum", checkSum);

                          aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                          //force to add the local item instead of downloaded item
                          m_session.Appointments.Items.Add(aAppt);
                          iDB.InsertCalendar(Convert.ToInt64(aAppt.ItemId.ToString()));
                        }
											}
                      
											AssignAppointmentItems(ref aAppt, aCalendar);
											checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
											pocketOutlookItemID = Convert.ToInt64(aAppt.ItemId.ToString());
											aAppt.Update();
											break;
									}
									itemUpdated = true;
									break;
								}
								#region add_item
								if(!itemUpdated) {
									switch(aCalendar.calendarTypeID)
                  {
										case (int)Constants.CalendarTypeID.TASK: //task
											aTask = new Microsoft.WindowsMobile.PocketOutlook.Task();											
											// Adding before assigning gives the task its ItemId;
											// Update() then saves the assigned fields.
											m_session.Tasks.Items.Add(aTask);
											AssignTaskItems(ref aTask, aCalendar);
											checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
											
                      pocketOutlookItemID = Convert.ToInt64(aTask.ItemId.ToString());
											aTask.Update();
											break;
										default: //appointment
											aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment();											
											m_session.Appointments.Items.Add(aAppt);
											AssignAppointmentItems(ref aAppt, aCalendar);
											checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
											
											pocketOutlookItemID = Convert.ToInt64(aAppt.ItemId.ToString());
											aAppt.Update();
											break;
									}
									
									iDB.InsertCalendar(pocketOutlookItemID);
								}
								#endregion
								//update group calendarID+checksum in 3SyncUpdate.xml
								Hashtable hash = new Hashtable();
								hash["calendarid"] = aCalendar.calendarID;
								hash["item1"] = pocketOutlookItemID;
								hash["item64"] = checkSum;
								++totalCalendar;
								list.Add(hash);
								
								this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[1] { rm.GetString("ADDING", ci)+aCalendar.subject } );
								iDB.UpdateCalendar(pocketOutlookItemID, "calendarID", aCalendar.calendarID);
								// Group items are recorded with status 3, personal ones with
								// status 2, and a group item kept after a conflict also gets 2.
								iDB.UpdateCalendar(pocketOutlookItemID, "status", 3);
								iDB.UpdateCalendar(pocketOutlookItemID, "checksum", checkSum);
							} 
							catch (Exception e) {
								Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("FAILED_SAVE", ci) + "\r\n" + e.Message);
							}
						}

						// The pending file is sent only when at least one item was saved, so an
						// empty download leaves no file behind.
						if(list.Count > 0) {
							String aFullFile = "";
							GenUpdateXML(list, ref aFullFile, 3);
							UpdateLastPendingItems(aFullFile, "updateGroupCalendarLocalID", sessionID);
						}
					}
					else {
						Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
					}
				}
				threadNetwork.CloseResp();
			}
			catch(Exception) {
				Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("NETWORK_NO_RESPONSE", ci));
			}

			// Disposed on every path, also after a network or parse failure.
			if(m_session != null)
				m_session.Dispose();

			return totalCalendar;
		}

		private int DownloadCalendar(String sessionID) {
			Stream syncStream = null;
			int totalCalendar = 0;
			PackedCommon common = new PackedCommon();
			Calendar aCalendar = new Calendar();
			Appointment aAppt = null;
			Microsoft.WindowsMobile.PocketOutlook.Task aTask = null;
			ArrayList calendarSyncList = null;
			ArrayList list = new ArrayList();
			String parseError = null;

			#region _handle_previous_failed
			// Same recovery as the group download, but for personal calendars, using the
			// 1SyncUpdate.xml file and the updateCalendarLocalID command.
			String FullFile = Path.Combine(Utilities.GetDir(), "1SyncUpdate.xml");
			if(File.Exists(FullFile)) {
				if(!UpdateLastPendingItems(FullFile, "updateCalendarLocalID", sessionID))
					return totalCalendar;
			}
			#endregion

			Database iDB = new Database();
			common.sessionID = sessionID;

			String aXMLRequest = aCalendar.downloadCalendar(common);
			#region Update_messagebox
			this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[1] { rm.GetString("SYNC_CALENDAR", ci) } );
			#endregion
			
			OutlookSession m_session = null;
			try {
				m_session = new OutlookSession();

				threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, aXMLRequest);
				if(threadNetwork.BlockingUpload(out syncStream)) {
					if(Utilities.ParseSyncItems(syncStream, out parseError, out calendarSyncList)) {
						if(syncStream != null)
							syncStream.Close();

						foreach(Object calendar in calendarSyncList) {
							try
              {
								int checkSum = 0;
								int oldCheckSum = 0;
								aCalendar = (Calendar) calendar;
								long pocketOutlookItemID = 0;
								ItemId itemID = null;
								bool itemFound = false;
							
								// Rows whose item cannot be opened are deleted and the lookup
								// retried until the id is gone or resolves, so itemFound is true
								// only for an item that still exists on the device.
								while(iDB.IsCalendarExist(aCalendar.itemID) == true) {
									try{
										itemID = new ItemId((int)aCalendar.itemID);
										// The item opened here is the one the switch below updates.
										if(aCalendar.calendarTypeID == (int)Constants.CalendarTypeID.TASK)
											aTask = new Microsoft.WindowsMobile.PocketOutlook.Task(itemID);
										else
											aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment(itemID);
										itemFound = true;
										break;
									}catch{
										iDB.DeleteCalendar(aCalendar.itemID); //Delete if item not available
									}
								}

								if(itemFound) {
								switch(aCalendar.calendarTypeID)
                {
									case (int)Constants.CalendarTypeID.TASK: //task
										checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
										oldCheckSum = aCalendar.checkSum;
										// An oldCheckSum of 0 means no checksum has been recorded
										// for this item, so it is overwritten without asking; only
										// a nonzero value that differs from the device's current
										// checksum counts as a local edit.
										if(oldCheckSum != checkSum && oldCheckSum != 0) { //different with local calendar
											frmConflict objConflict = new frmConflict(aTask, aCalendar, frmConflict.ConflictType.task);
                      DialogResult objDlgResult = objConflict.ShowDialog();
                      
                      if (objDlgResult  == DialogResult.No)
                      {
                        // The kept local item no longer stands for the server's item.
                        iDB.UpdateCalendar(aCalendar.itemID, "calendarid", 0);
                        aTask = new Microsoft.WindowsMobile.PocketOutlook.Task();
                        //force to add the local item instead of downloaded item
                        m_session.Tasks.Items.Add(aTask);
                        iDB.InsertCalendar(Convert.ToInt64(aTask.ItemId.ToString()));
                      }
										}
										AssignTaskItems(ref aTask, aCalendar);
										checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
										pocketOutlookItemID = Convert.ToInt64(aTask.ItemId.ToString());

										aTask.Update();
										break;
									default: //appointment
                    // Calculate the check sum of item from unit
										checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
										oldCheckSum = aCalendar.checkSum;
										// Same rule as for tasks: zero skips the conflict dialog,
										// and any other mismatch lets the user keep the local
										// copy.
										if(oldCheckSum != checkSum && oldCheckSum != 0) { //different with local calendar
											frmConflict objConflict = new frmConflict(aAppt, aCalendar, frmConflict.ConflictType.appointment);
											DialogResult objDlgResult = objConflict.ShowDialog();
                      
                      if(objDlgResult == DialogResult.No)
                      {
                        // The kept local item no longer stands for the server's item.
                        iDB.UpdateCalendar(aCalendar.itemID, "calendarid", 0);
                        aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment();
                        //force to add the local item instead of downloaded item
                        m_session.Appointments.Items.Add(aAppt);
                        iDB.InsertCalendar(Convert.ToInt64(aAppt.ItemId.ToString()));
                      }
										}

										AssignAppointmentItems(ref aAppt, aCalendar);
										checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
										pocketOutlookItemID = Convert.ToInt64(aAppt.ItemId.ToString());

										aAppt.Update();
										break;

								}
								}
							#region add_item
								else {
									switch(aCalendar.calendarTypeID)
                  {
									  case (int)Constants.CalendarTypeID.TASK: //task
											// New items are filled in before being added to the
											// session, unlike the group path, which adds first and
											// assigns afterwards; Add assigns the ItemId that is
											// read next.
											aTask = new Microsoft.WindowsMobile.PocketOutlook.Task();											
											AssignTaskItems(ref aTask, aCalendar);
										  checkSum = Utilities.CalcCalendarCheckSum(aTask, (int)Constants.CalendarTypeID.TASK);
											m_session.Tasks.Items.Add(aTask);
                      
											pocketOutlookItemID = Convert.ToInt64(aTask.ItemId.ToString());
											break;
										default: //appointment
											aAppt = new Microsoft.WindowsMobile.PocketOutlook.Appointment();

											AssignAppointmentItems(ref aAppt, aCalendar);
										  checkSum = Utilities.CalcCalendarCheckSum(aAppt, (int)Constants.CalendarTypeID.APPOINTMENT);
											m_session.Appointments.Items.Add(aAppt);
									
											pocketOutlookItemID = Convert.ToInt64(aAppt.ItemId.ToString());
											break;
									}
									iDB.InsertCalendar(pocketOutlookItemID);
								}

								// Update non-group calendarID+checksum in 1SyncUpdate.xml
								Hashtable hash = new Hashtable();
								hash["calendarid"] = aCalendar.calendarID;
								hash["item1"] = pocketOutlookItemID;
								hash["item64"] = checkSum;
								++totalCalendar;
								list.Add(hash);
								
								this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[1] { rm.GetString("ADDING", ci) + aCalendar.subject } ); 
								iDB.UpdateCalendar(pocketOutlookItemID, "calendarID", aCalendar.calendarID);
								iDB.UpdateCalendar(pocketOutlookItemID, "status", 2);
								iDB.UpdateCalendar(pocketOutlookItemID, "checksum", checkSum);
							}
							#endregion
							catch (Exception e) {
								Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("FAILED_SAVE", ci) + "\r\n" + aCalendar.subject);
								Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, aCalendar.subject+ "\r\n\r\n" + e.StackTrace);
								}
						} // calendarsynclist to parse each calendar to replacr

						if(list.Count > 0) {
							String aFullFile = "";
							GenUpdateXML(list, ref aFullFile, 1);
							UpdateLastPendingItems(aFullFile, "updateCalendarLocalID", sessionID);
						}
					}
					else {
						Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
					}
				}
				threadNetwork.CloseResp();
			}
			catch(Exception e) {
				// Any exception escaping the per-item handler (network, parse, session) lands
				// here, so the user sees a no-response message even when the server answered;
				// items already written stay written.
				Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("NETWORK_NO_RESPONSE", ci) + e.Message);
			}

			if(m_session != null)
				m_session.Dispose();

			return totalCalendar;
		}

		private void AssignTaskItems(ref Microsoft.WindowsMobile.PocketOutlook.Task task, Calendar DLCalendar) {
			// Text fields come URL-encoded from the server and are decoded before storing.
			task.Subject = HttpUtility.UrlDecode(DLCalendar.subject);
			task.StartDate = DLCalendar.startDateTime;
			task.DueDate = DLCalendar.endDateTime;
			
			task.Categories = HttpUtility.UrlDecode(DLCalendar.categories);
			task.Sensitivity = (Sensitivity) DLCalendar.sensitivity;
			task.Body = HttpUtility.UrlDecode(DLCalendar.calendarDetails);

			//recurrenceOnce: the server's weekdays replace the stored ones, each added below
			if(DLCalendar.dayMon + DLCalendar.dayTue + DLCalendar.dayWed + DLCalendar.dayThur + DLCalendar.dayFri + DLCalendar.daySat + DLCalendar.daySun > 0)
				task.RecurrencePattern.DaysOfWeekMask = 0;
			if(DLCalendar.dayMon == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Monday;
			}

			if(DLCalendar.dayTue == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Tuesday;
			}

			if(DLCalendar.dayWed == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Wednesday;
			}

			if(DLCalendar.dayThur == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Thursday;
			}

			if(DLCalendar.dayFri == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Friday;
			}

			if(DLCalendar.daySat == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Saturday;
			}

			if(DLCalendar.daySun == 1) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Weekly;
				task.RecurrencePattern.DaysOfWeekMask |= DaysOfWeek.Sunday;
			}

			//recurrenceMonthly
			if(DLCalendar.dayOfMonth > 0) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Monthly;
				task.RecurrencePattern.DayOfMonth = DLCalendar.dayOfMonth; //one start day
			}

			//recurrenceYearly
			if(DLCalendar.monthOfYear > 0) {
				task.RecurrencePattern.RecurrenceType = RecurrenceType.Yearly;
				task.RecurrencePattern.MonthOfYear = (Month)DLCalendar.monthOfYear;
			}
		}
		#endregion
		#endregion
	}
}
