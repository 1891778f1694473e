/*
 * Talks to the sync server on behalf of the main form: it logs on, uploads checked contacts, call
 * logs, messages, media files and calendar items, downloads contacts shared with the user's
 * groups, and asks for the current build number. Every request builds a new ThreadNetwork, stores
 * it in the shared threadNetwork field and waits on its blocking calls, while dialogs and status
 * text reach the form through Invoke. MobileLogon must run first, because the session id it yields
 * goes into the PackedCommon header (built by NewCommon) of every later request. Upload methods
 * act only on items at status 1; on success they move the item to status 2 in both the database
 * and the object and bump its Counter slot. SendToServer turns transport failures and server
 * refusals into Constants.ServerResponse values, and group downloads are kept at status 3 and
 * acknowledged through an XML file that is resent first if it could not be delivered.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;
using Belvizo.Interfaces;
using MAPIdotnet;
using Microsoft.WindowsMobile.PocketOutlook;
using PackedData;

namespace Belvizo
{
    public partial class frmMain : Form, INetworkListener
    {
        /// <summary>
        /// The description of the last logon or logout reply, shown when a logon is refused.
        /// </summary>
        private string logonMessage;

        #region Logon
        /// <summary>
        /// Logs on with the stored account. Without one, a manual run asks for it and stores it
        /// once the server accepts it. False stops the run. When the server cannot be reached it
        /// returns true with an empty session id, which ThreadUpload reports as no response.
        /// </summary>
        private bool MobileLogon(ref string sessionId, bool isAuto, ref string quotaUsed, ref string quotaLimit, ref string quotaFlag)
        {
            // Both start empty so the Length checks below treat a missing account as not stored;
            // IsUserExist fills them through ref.
            string user = "";
            string password = "";
            bool loggedIn = false;
            bool stored = false;
            Database db = new Database();
            try
            {
                // A database error is swallowed and leaves stored false, so the config file is
                // tried next; a row with an empty user name also counts as not stored.
                stored = db.IsUserExist(ref user, ref password) && user.Length > 0;
            }
            catch { }
            // The connection is closed whether or not the lookup threw.
            db.CloseCn();
            if (!stored)
            {
                // Second source is the user config file; only a non-empty user name makes the
                // account count as stored.
                user = Utilities.GetUserName();
                password = Utilities.GetPassword();
                stored = user.Length > 0;
            }
            if (!stored)
            {
                // An automatic run has no one to answer a dialog, so it ends quietly instead of
                // asking.
                if (isAuto)
                {
                    return false;
                }
                // AskAccount creates a form, so it runs on the UI thread through Invoke and its
                // object result is cast back; null means the dialog was closed or the name left
                // empty.
                string[] account = (string[])this.Invoke(new Func<string[]>(AskAccount));
                if (account == null)
                {
                    return false;
                }
                user = account[0];
                password = account[1];
            }
            // Stored and typed accounts go through the same request; loggedIn, the session id and
            // the quota refs are filled from the reply.
            Constants.ServerResponse response = MobileLogin(Constants.Logon.LOGIN, user, password, ref sessionId, ref loggedIn, ref quotaUsed, ref quotaLimit, ref quotaFlag);
            // No network is not treated as a refusal: true with an empty session id lets the
            // caller report no response instead of a failed logon.
            if (response == Constants.ServerResponse.ERR_NO_NETWORK)
            {
                sessionId = "";
                return true;
            }
            // Here the server answered but did not log the user on, or its reply could not be
            // parsed.
            if (!loggedIn)
            {
                if (!isAuto)
                {
                    // logonMessage holds the description MobileLogin read from the reply; a
                    // generic text is used when there is none.
                    ShowMessage(string.IsNullOrEmpty(logonMessage) ? "Logon failed" : logonMessage, MessageBoxButtons.OK);
                }
                return false;
            }
            // Only an account typed into the dialog is saved, and only after the server accepted
            // it, so a mistyped password is never stored. It goes to both the database and the
            // config file, the two sources read above.
            if (!stored)
            {
                try
                {
                    db.InsertUser(user, password);
                }
                catch { }
                db.CloseCn();
                Utilities.SaveUserConfigFile(Constants.USERNAME_SECTION, user);
                Utilities.SaveUserConfigFile(Constants.PASSWORD_SECTION, password);
            }
            // Later calls to MobileLogin now send Constants.Login instead of the first-time
            // command.
            Constants.firstTimeLogin = false;
            return true;
        }

        /// <summary>
        /// Logs on (mobileFirstLogin while Constants.firstTimeLogin is set, else mobileLogin) or
        /// logs off. The session id and the quota figures are taken from the reply where it holds
        /// them; the others keep their values.
        /// </summary>
        private Constants.ServerResponse MobileLogin(Constants.Logon action, string user, string password, ref string sessionId, ref bool loggedIn, ref string quotaUsed, ref string quotaLimit, ref string quotaFlag)
        {
            Stream resp = null;
            PackedCommon common = new PackedCommon();
            // For a logout this id names the session to end; for a logon it carries whatever the
            // caller passed in.
            common.sessionID = sessionId;
            // Both outputs are reset so a failed or unparsable reply cannot leave values from an
            // earlier call.
            loggedIn = false;
            logonMessage = null;
            try
            {
                string request;
                if (action == Constants.Logon.LOGIN)
                {
                    // While Constants.firstTimeLogin is true the request uses
                    // Constants.FirstTimeLogin; MobileLogon clears the flag after the first
                    // accepted logon.
                    request = PackedLogon.logon(Constants.firstTimeLogin ? Constants.FirstTimeLogin : Constants.Login, user, password, common);
                }
                else
                {
                    request = PackedLogon.logout(common);
                }
                // Each request replaces the ThreadNetwork in the shared field; the packed string
                // is posted as the request body.
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, request);
                // A failed send and a missing stream both count as no network.
                if (!this.threadNetwork.BlockingUpload(out resp) || resp == null)
                {
                    return Constants.ServerResponse.ERR_NO_NETWORK;
                }
                // The reply is read twice: once for the logon fields and once for the description.
                MemoryStream copy = new MemoryStream();
                // The reply is copied into memory so the network response can be closed before
                // parsing and the same bytes wrapped in two separate streams.
                Utilities.ReadWriteStream(resp, copy);
                byte[] reply = copy.ToArray();
                this.threadNetwork.CloseResp();
                // Only the description output is used here; it is what MobileLogon shows when the
                // logon is refused.
                Utilities.processHttpResp(new MemoryStream(reply), out logonMessage);
                // Only this parse sets loggedIn; fields the reply lacks keep the values passed in.
                Utilities.ParseLoginXML(new MemoryStream(reply), ref loggedIn, ref sessionId, ref quotaLimit, ref quotaUsed, ref quotaFlag);
            }
            catch (WebException)
            {
                // A WebException anywhere in the try, including while reading the reply, is
                // reported the same as no network.
                return Constants.ServerResponse.ERR_NO_NETWORK;
            }
            catch (Exception ex)
            {
                // Other errors are logged and fall through; loggedIn is then false unless the
                // parse had already set it, giving ERR_RESPONSE_ERROR.
                Utilities.Logging("logon error: " + ex.Message);
            }
            // Success depends only on loggedIn, not on the parse calls' return values.
            return loggedIn ? Constants.ServerResponse.ERR_SUCCESS : Constants.ServerResponse.ERR_RESPONSE_ERROR;
        }

        /// <summary>
        /// Asks for the user name and password; null when the user closes the dialog.
        /// </summary>
        private string[] AskAccount()
        {
            // The dialog is built in code with a fixed layout in a 240 by 130 client area: rows at
            // y 8, 26, 52 and 70, the OK button at 98.
            Form form = new Form();
            Label lblUser = new Label();
            Label lblPassword = new Label();
            TextBox txtUser = new TextBox();
            TextBox txtPassword = new TextBox();
            Button btnOk = new Button();
            form.Text = Constants.APPLICATION_NAME;
            form.ClientSize = new Size(240, 130);
            lblUser.Text = "User name";
            lblUser.SetBounds(8, 8, 224, 18);
            txtUser.Name = "txtUser";
            txtUser.SetBounds(8, 26, 224, 20);
            lblPassword.Text = "Password";
            lblPassword.SetBounds(8, 52, 224, 18);
            txtPassword.Name = "txtPassword";
            // The password box masks its input with asterisks.
            txtPassword.PasswordChar = '*';
            txtPassword.SetBounds(8, 70, 224, 20);
            btnOk.Text = "OK";
            // OK closes the dialog with DialogResult.OK; AcceptButton makes Enter do the same.
            btnOk.DialogResult = DialogResult.OK;
            btnOk.SetBounds(8, 98, 80, 24);
            form.Controls.AddRange(new Control[] { lblUser, txtUser, lblPassword, txtPassword, btnOk });
            form.AcceptButton = btnOk;
            string[] account = null;
            // Closing the form any other way, or an empty user name, leaves account null; an empty
            // password is accepted.
            if (form.ShowDialog() == DialogResult.OK && txtUser.Text.Length > 0)
            {
                account = new string[] { txtUser.Text, txtPassword.Text };
            }
            // The form is disposed only after both text boxes have been read.
            form.Dispose();
            return account;
        }

        /// <summary>
        /// Shows a message box on the UI thread, so it can be called from the upload worker.
        /// </summary>
        private DialogResult ShowMessage(string text, MessageBoxButtons buttons)
        {
            // Invoke blocks until the box is closed and returns the delegate's result as an
            // object, cast back so callers can test Yes or No.
            return (DialogResult)this.Invoke(new Func<DialogResult>(delegate
            {
                return MessageBox.Show(text, Constants.APPLICATION_NAME, buttons, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
            }));
        }
        #endregion

        #region Uploads
        /// <summary>
        /// Sends one request, a form post or (with parts) a multipart post, and reads the upload
        /// reply. serverId is the server's contactid or calendarid where the reply holds one.
        /// </summary>
        private Constants.ServerResponse SendToServer(string body, NameValueCollection parts, out string serverId)
        {
            Stream resp = null;
            string errMsg = null;
            string localId = null;
            serverId = null;
            try
            {
                bool sent;
                // With parts the request is a multipart post through BlockingUploadBinary and body
                // is ignored; otherwise body is posted as text.
                if (parts != null)
                {
                    this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, parts);
                    sent = this.threadNetwork.BlockingUploadBinary(out resp);
                }
                else
                {
                    this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, body);
                    sent = this.threadNetwork.BlockingUpload(out resp);
                }
                // A failed send or a missing stream is reported as no network without parsing
                // anything.
                if (!sent || resp == null)
                {
                    return Constants.ServerResponse.ERR_NO_NETWORK;
                }
                // processSyncResp yields the success flag, the error text, a local id and the
                // server id; only the server id is passed back to the caller.
                bool success = Utilities.processSyncResp(resp, out errMsg, out localId, out serverId);
                // The stream and the ThreadNetwork response are both closed before the result is
                // interpreted.
                resp.Close();
                this.threadNetwork.CloseResp();
                if (success)
                {
                    return Constants.ServerResponse.ERR_SUCCESS;
                }
                Utilities.Logging("server refused: " + errMsg);
                // The match ignores case through ToUpper: "exceed_limit" gives ERR_EXCEED_LIMIT,
                // while a null or any other error text gives ERR_RESPONSE_ERROR.
                if (errMsg != null && errMsg.ToUpper() == "EXCEED_LIMIT")
                {
                    return Constants.ServerResponse.ERR_EXCEED_LIMIT;
                }
                return Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            catch (WebException)
            {
                // Only WebException is caught here; other exceptions reach the caller, whose catch
                // blocks turn them into ERR_RESPONSE_ERROR.
                return Constants.ServerResponse.ERR_NO_NETWORK;
            }
        }

        /// <summary>
        /// Builds the header every request carries: the session id and an item type id, which is 0
        /// for call logs, messages and acknowledgements.
        /// </summary>
        private PackedCommon NewCommon(string sessionId, int typeID)
        {
            PackedCommon common = new PackedCommon();
            common.sessionID = sessionId;
            common.typeID = typeID;
            return common;
        }

        /// <summary>
        /// Uploads a checked contact (status 1) and its photo. The server's contactid is stored at
        /// once, so a contact whose photo fails is sent again as an update on the next run.
        /// </summary>
        private Constants.ServerResponse UploadContact(Contacts contact, string sessionId, bool isAuto)
        {
            Constants.ServerResponse response = Constants.ServerResponse.ERR_SUCCESS;
            // Anything other than status 1 (checked, not yet sent) returns success at once, so the
            // caller's loop goes on to the next item.
            if (contact.status != 1)
            {
                return response;
            }
            Database db = new Database();
            string serverId = null;
            try
            {
                // The status line names the contact before its request is sent.
                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { "Upload : " + contact.name });
                // The device contact is reopened from the stored itemID so the upload, photo and
                // checksum use current Outlook data.
                Contact device = new Contact(new ItemId(Convert.ToInt32(contact.itemID)));
                PackedCommon common = NewCommon(sessionId, (int)Constants.typeID.Contact);
                response = SendToServer(PackedContacts.uploadContacts(common, device, contact), null, out serverId);
                // A successful reply without an id leaves contactId as it was; a non-numeric id
                // throws and ends in the catch below.
                if (response == Constants.ServerResponse.ERR_SUCCESS && !string.IsNullOrEmpty(serverId))
                {
                    contact.contactId = Convert.ToInt32(serverId);
                    db.UpdateContact(contact.itemID, "contactid", serverId);
                }
                Image picture = null;
                // Reading Picture may throw; that is treated as no photo.
                try
                {
                    picture = device.Picture;
                }
                catch { }
                // The photo is sent only after the contact itself succeeded, and only when it has
                // a non-zero width and height.
                if (response == Constants.ServerResponse.ERR_SUCCESS && picture != null && picture.Width > 0 && picture.Height > 0)
                {
                    // A fixed file in the application folder holds the JPEG for the multipart
                    // post; response now takes the photo's result.
                    string photoPath = Path.Combine(Utilities.GetDir(), "contactPhoto.jpg");
                    picture.Save(photoPath, ImageFormat.Jpeg);
                    response = SendToServer(null, PackedContacts.uploadContactPhoto(common, contact, photoPath), out serverId);
                    File.Delete(photoPath);
                }
                // Status 2 and the checksum are written only when both the contact and any photo
                // succeeded; the checksum comes from the device contact as it was just sent.
                if (response == Constants.ServerResponse.ERR_SUCCESS)
                {
                    db.UpdateContact(contact.itemID, "status", 2);
                    db.UpdateContact(contact.itemID, "checksum", Convert.ToInt32(Utilities.CalcContactCheckSum(device)));
                    contact.status = 2;
                    Counter[(int)BelvizoIcon.contacts]++;
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("contact upload error: " + ex.Message);
                response = Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            // The connection is closed on every path once it was opened.
            db.CloseCn();
            return response;
        }

        /// <summary>
        /// Uploads one checked call log (status 1) as a text post; on success it marks it status 2,
        /// counts it and lowers remaining. Other statuses return success untouched.
        /// </summary>
        private Constants.ServerResponse UploadCallLogs(CallLogs call, string sessionId, bool isAuto, ref long remaining)
        {
            Constants.ServerResponse response = Constants.ServerResponse.ERR_SUCCESS;
            if (call.status != 1)
            {
                return response;
            }
            Database db = new Database();
            string serverId = null;
            try
            {
                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { "Upload : " + call.Number });
                response = SendToServer(PackedItems.uploadCallLogs(NewCommon(sessionId, 0), call), null, out serverId);
                if (response == Constants.ServerResponse.ERR_SUCCESS)
                {
                    db.UpdateCallLog(call, "status", 2);
                    call.status = 2;
                    Counter[(int)BelvizoIcon.callLogs]++;
                    // remaining drops by call.size only on success, so a failed call log leaves
                    // the caller's figure unchanged.
                    remaining -= call.size;
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("call log upload error: " + ex.Message);
                response = Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            db.CloseCn();
            return response;
        }

        /// <summary>
        /// Uploads one checked message (status 1) and its attachments as a multipart post, then
        /// marks it status 2, counts it and lowers remaining by its size.
        /// </summary>
        private Constants.ServerResponse UploadMessages(Messages msg, string sessionId, bool isAuto, ref long remaining)
        {
            Constants.ServerResponse response = Constants.ServerResponse.ERR_SUCCESS;
            if (msg.status != 1)
            {
                return response;
            }
            Database db = new Database();
            string serverId = null;
            try
            {
                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { "Upload : " + msg.Number });
                // The attachments are copied to <AppDir>\Attachment, where ThreadNetwork sends
                // each one named in attachFileName from and then deletes it.
                IMAPIMessage message = msg.MAPIMessage as IMAPIMessage;
                // A missing MAPI message, or one with no attachments, sends the message alone.
                if (message != null && message.Attachments != null && message.Attachments.Length > 0)
                {
                    // CreateDirectory does nothing when the folder already exists.
                    Directory.CreateDirectory(Utilities.GetDir() + "\\Attachment");
                    // The list is rebuilt from empty: attachments a.jpg and b.txt give
                    // "a.jpg,b.txt".
                    msg.attachFileName = "";
                    foreach (IMAPIAttachment attachment in message.Attachments)
                    {
                        attachment.SaveToFile(Utilities.GetDir() + "\\Attachment\\" + attachment.FileName);
                        msg.attachFileName += (msg.attachFileName.Length > 0 ? "," : "") + attachment.FileName;
                    }
                }
                response = SendToServer(null, PackedItems.uploadSMS(NewCommon(sessionId, 0), msg), out serverId);
                // Errors while saving attachments skip the send and end in the catch below.
                if (response == Constants.ServerResponse.ERR_SUCCESS)
                {
                    db.UpdateMessage(msg.ItemID, "status", 2);
                    msg.status = 2;
                    Counter[(int)BelvizoIcon.messages]++;
                    // The database and in-memory status move together so the same message is not
                    // sent again.
                    remaining -= msg.size;
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("message upload error: " + ex.Message);
                response = Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            db.CloseCn();
            return response;
        }

        /// <summary>
        /// Uploads a checked media file. The size limit is the server's ([image size] and the
        /// others, in bytes) where one is stored, else Constants.max*FileSize; a file at or over it
        /// is not sent.
        /// </summary>
        private Constants.ServerResponse UploadBinaryFiles(Gallery file, Constants.BinaryType type, string sessionId, bool isAuto, ref long remaining)
        {
            Constants.ServerResponse response = Constants.ServerResponse.ERR_SUCCESS;
            if (file.status != 1)
            {
                return response;
            }
            // A missing or non-numeric server value leaves 0, which keeps the current Constants
            // limit.
            int serverLimit = 0;
            try
            {
                serverLimit = Convert.ToInt32(Utilities.GetFileSize(type));
            }
            catch { }
            // A positive server value overwrites the shared Constants field, so it also holds for
            // later files of that type in this process.
            if (serverLimit > 0)
            {
                if (type == Constants.BinaryType.IMAGE)
                {
                    Constants.maxImageFileSize = serverLimit;
                }
                else if (type == Constants.BinaryType.AUDIO)
                {
                    Constants.maxAudioFileSize = serverLimit;
                }
                else
                {
                    Constants.maxVideoFileSize = serverLimit;
                }
            }
            // Any type other than IMAGE or AUDIO falls to the video limit and counter.
            int kind = (int)BelvizoIcon.video;
            long maxSize = Constants.maxVideoFileSize;
            if (type == Constants.BinaryType.IMAGE)
            {
                kind = (int)BelvizoIcon.images;
                maxSize = Constants.maxImageFileSize;
            }
            else if (type == Constants.BinaryType.AUDIO)
            {
                kind = (int)BelvizoIcon.audio;
                maxSize = Constants.maxAudioFileSize;
            }
            Database db = new Database();
            string serverId = null;
            // The test is at or over: with a limit of 1000000 a file of exactly 1000000 bytes is
            // refused.
            if (file.size >= maxSize)
            {
                if (!isAuto)
                {
                    // Integer division by 1000: a size of 2500999 shows as "2500 Kb". The text
                    // comes from the resources for culture ci.
                    ShowMessage(file.fileName + " " + rm.GetString("FILE_SIZE_EXCEED", ci) + "\n\r" + file.size / 1000 + " Kb", MessageBoxButtons.OK);
                }
                // Unchecked in the database too, so the search after the run does not count it
                // as selected.
                db.UpdateBinary(file, "status", 0);
                db.CloseCn();
                file.status = 0;
                // An oversized file is reported as ERR_RESPONSE_ERROR without any request being
                // sent.
                return Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            try
            {
                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { "Upload : " + file.fileName });
                // The file packs its own multipart data, with its own typeID in the header.
                response = SendToServer(null, file.PackedData(NewCommon(sessionId, file.typeID)), out serverId);
                if (response == Constants.ServerResponse.ERR_SUCCESS)
                {
                    db.UpdateBinary(file, "status", 2);
                    file.status = 2;
                    Counter[kind]++;
                    // As with the other uploads, remaining is lowered by the file's size only on
                    // success.
                    remaining -= file.size;
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("media upload error: " + ex.Message);
                response = Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            db.CloseCn();
            return response;
        }

        /// <summary>
        /// Uploads one checked calendar item (status 1) as a text post; on success it stores the
        /// server's calendarid where one is returned, then status 2 and the item's checkSum.
        /// </summary>
        private Constants.ServerResponse UploadCalendar(Calendar cal, string sessionId, bool isAuto)
        {
            Constants.ServerResponse response = Constants.ServerResponse.ERR_SUCCESS;
            if (cal.status != 1)
            {
                return response;
            }
            Database db = new Database();
            string serverId = null;
            try
            {
                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { "Upload : " + cal.subject });
                response = SendToServer(cal.PackedData(NewCommon(sessionId, (int)Constants.typeID.Calendar)), null, out serverId);
                if (response == Constants.ServerResponse.ERR_SUCCESS)
                {
                    // A reply without an id leaves calendarID and its database column unchanged.
                    if (!string.IsNullOrEmpty(serverId))
                    {
                        cal.calendarID = Convert.ToInt32(serverId);
                        db.UpdateCalendar(cal.itemID, "calendarid", cal.calendarID);
                    }
                    db.UpdateCalendar(cal.itemID, "status", 2);
                    // cal.checkSum is stored as it stands; it is not recomputed here.
                    db.UpdateCalendar(cal.itemID, "checksum", cal.checkSum);
                    cal.status = 2;
                    Counter[(int)BelvizoIcon.calendar]++;
                }
            }
            catch (Exception ex)
            {
                // Errors such as a non-numeric server id are logged and reported as
                // ERR_RESPONSE_ERROR, leaving the item at status 1.
                Utilities.Logging("calendar upload error: " + ex.Message);
                response = Constants.ServerResponse.ERR_RESPONSE_ERROR;
            }
            db.CloseCn();
            return response;
        }
        #endregion

        #region Downloads
        /// <summary>
        /// Sends an acknowledgement file with the given command. True only when the server
        /// accepted it; the file is then deleted.
        /// </summary>
        private bool UpdateLastPendingItems(string xmlFilePath, string command, string sessionID)
        {
            string serverId = null;
            try
            {
                // The acknowledgement file goes as a multipart post built from the file, with the
                // command naming what it acknowledges.
                if (SendToServer(null, PackedItems.updateItems(NewCommon(sessionID, 0), command, xmlFilePath), out serverId) == Constants.ServerResponse.ERR_SUCCESS)
                {
                    // The file is deleted only once the server accepts it, so an unsent or refused
                    // acknowledgement stays on disk for the next attempt.
                    File.Delete(xmlFilePath);
                    return true;
                }
            }
            catch (Exception ex)
            {
                // On an exception the file is kept and false is returned.
                Utilities.Logging(command + " error: " + ex.Message);
            }
            return false;
        }

        /// <summary>
        /// DownloadContact for the contacts shared with the user's groups: the same merge and
        /// conflict answers, with the rows kept at status 3 and the local ids acknowledged through
        /// 2SyncUpdate.xml. Returns the number of contacts stored.
        /// </summary>
        private int DownloadGroupContact(string sessionID)
        {
            Stream downloadStream = null;
            int numberDownloaded = 0;
            bool overwriteAll = false;
            ArrayList contactList = null;
            ArrayList downloadList = new ArrayList();
            string parseError = null;
            Database db = new Database();
            // Pending acknowledgements for group contacts always use this one path in the
            // application folder.
            string fileNamepath = Path.Combine(Utilities.GetDir(), "2SyncUpdate.xml");
            this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("SYNC_GROUP", ci) });
            // A leftover file means the last acknowledgement was not delivered; it is sent first,
            // and while it still fails no new download is made.
            if (File.Exists(fileNamepath) && !UpdateLastPendingItems(fileNamepath, Constants.updateGroupContactLocalID, sessionID))
            {
                return numberDownloaded;
            }
            string request = PackedContacts.downloadGroupContacts(NewCommon(sessionID, 0));
            try
            {
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, request);
                // When BlockingUpload fails nothing is parsed and 0 is returned; the response is
                // still closed below.
                if (this.threadNetwork.BlockingUpload(out downloadStream))
                {
                    // ParseSyncItems fills contactList with ContactDL entries; on failure its
                    // error text is shown instead.
                    if (Utilities.ParseSyncItems(downloadStream, out parseError, out contactList))
                    {
                        downloadStream.Close();
                        // One Outlook session serves every new contact added in this loop and is
                        // disposed after it.
                        OutlookSession session = new OutlookSession();
                        foreach (ContactDL items in contactList)
                        {
                            try
                            {
                                int serverChecksum = 0;
                                int checksum = 0;
                                // item1 is read as the local item id and looked up in the database
                                // to decide between update and insert.
                                long itemId = Convert.ToInt64(items.itemsContact["item1"].ToString());
                                Contact contact = null;
                                if (db.IsContactExist(itemId))
                                {
                                    try
                                    {
                                        contact = new Contact(new ItemId(Convert.ToInt32(itemId)));
                                    }
                                    catch
                                    {
                                        // A database row whose Outlook item can no longer be
                                        // opened is removed, and the contact is then created anew
                                        // below.
                                        db.DeleteContact(itemId);
                                    }
                                }
                                if (contact == null)
                                {
                                    // A new contact is filled from the server fields and added
                                    // through the session, which gives it the ItemId used for its
                                    // new database row.
                                    contact = new Contact();
                                    PackedContacts.ContactLookup(ref contact, ref serverChecksum, items.itemsContact);
                                    session.Contacts.Items.Add(contact);
                                    itemId = Convert.ToInt64(contact.ItemId.ToString());
                                    db.InsertContacts(itemId);
                                }
                                else
                                {
                                    // The local checksum is compared with the one ContactLookup
                                    // computes from the server fields.
                                    checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(contact));
                                    Contact serverContact = new Contact();
                                    PackedContacts.ContactLookup(ref serverContact, ref serverChecksum, items.itemsContact);
                                    // Yes is the default, so without a conflict the server copy
                                    // overwrites the local one. Example: local 1234 and server 0
                                    // gives no dialog and an overwrite.
                                    DialogResult result = DialogResult.Yes;
                                    // As in DownloadContact: Yes overwrites, No adds the server
                                    // copy as a new contact, Cancel keeps this one and overwrites
                                    // every later conflict without asking.
                                    if (checksum != serverChecksum && serverChecksum != 0 && !overwriteAll)
                                    {
                                        result = new frmConflict(contact, serverContact, frmConflict.ConflictType.contact).ShowDialog();
                                    }
                                    if (result == DialogResult.Yes)
                                    {
                                        // The server fields are written onto the local contact and
                                        // saved with Update.
                                        PackedContacts.ContactLookup(ref contact, ref serverChecksum, items.itemsContact);
                                        contact.Update();
                                    }
                                    else if (result == DialogResult.No)
                                    {
                                        session.Contacts.Items.Add(serverContact);
                                        contact = serverContact;
                                        itemId = Convert.ToInt64(contact.ItemId.ToString());
                                        db.InsertContacts(itemId);
                                    }
                                    else
                                    {
                                        overwriteAll = true;
                                    }
                                }
                                // item99 present means the server has a photo, fetched by
                                // DownloadContactPhoto; otherwise an existing local photo is
                                // replaced with empty.JPG from the application folder.
                                if (items.itemsContact["item99"] != null)
                                {
                                    this.DownloadContactPhoto(sessionID, items.itemsContact["item99"].ToString(), contact);
                                }
                                else if (contact.Picture != null)
                                {
                                    contact.SetPicture(Utilities.GetDir() + @"\empty.JPG");
                                }
                                // The checksum is recomputed after the merge and photo so the
                                // database holds the state now on the device.
                                checksum = Convert.ToInt32(Utilities.CalcContactCheckSum(contact));
                                // Each hashtable is one acknowledgement row: the server contactid,
                                // the local item id and the checksum.
                                Hashtable hashtable = new Hashtable();
                                hashtable["contactid"] = items.contactId;
                                hashtable["item1"] = itemId;
                                hashtable["item64"] = checksum;
                                db.UpdateContact(itemId, "contactid", items.contactId);
                                // Status 3 marks contacts that came from the group download,
                                // distinct from the status 2 that uploads set.
                                db.UpdateContact(itemId, "status", 3);
                                db.UpdateContact(itemId, "checksum", checksum);
                                numberDownloaded++;
                                downloadList.Add(hashtable);
                                this.Invoke(new EventHandler(UpdateNetworkThreadUI), new object[] { rm.GetString("ADDING", ci) + contact.FileAs });
                            }
                            catch (Exception)
                            {
                                // A failure on one contact shows an error and moves on; that
                                // contact is neither counted nor acknowledged.
                                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, rm.GetString("ERROR_UPLOADING", ci));
                            }
                        }
                        session.Dispose();
                        if (downloadList.Count > 0)
                        {
                            string path = "";
                            // GenUpdateXML writes the rows to a file and returns its path through
                            // ref; if the send below fails, that file stays and is sent at the
                            // start of the next call.
                            GenUpdateXML(downloadList, ref path, 2);
                            UpdateLastPendingItems(path, Constants.updateGroupContactLocalID, sessionID);
                        }
                    }
                    else
                    {
                        Utilities.DisplayError(Constants.ErrorLevel.ERROR, parseError);
                    }
                }
                // The response is closed whether or not the request succeeded, unless an exception
                // skipped this line.
                this.threadNetwork.CloseResp();
            }
            catch (Exception)
            {
                // Any exception outside the per-contact block is shown as no response, and the
                // count reached so far is returned.
                Utilities.DisplayError(Constants.ErrorLevel.ERROR, rm.GetString("NETWORK_NO_RESPONSE", ci) + " \r\n\r\n");
            }
            return numberDownloaded;
        }

        /// <summary>
        /// Asks the server for its current build number (runs once per process). Where it is newer
        /// than Constants.BUILD_VERSION the user is asked; true only when the user chooses to close.
        /// </summary>
        private bool CheckAppVersion()
        {
            Stream resp = null;
            int build = 0;
            // gRunOnce is cleared before anything can fail, so a failed check is still marked as
            // done.
            gRunOnce = false;
            try
            {
                // The request carries an empty session id, so it does not depend on a logon.
                this.threadNetwork = new ThreadNetwork(this, Constants.URL_SERVER, ThreadNetwork.ConnectionType.MARKUP, null, PackedLogon.checkVersion(NewCommon("", 0)));
                if (!this.threadNetwork.BlockingUpload(out resp) || resp == null)
                {
                    return false;
                }
                XmlDocument doc = new XmlDocument();
                doc.Load(resp);
                resp.Close();
                this.threadNetwork.CloseResp();
                // The first version element anywhere in the reply is used; without one build stays
                // 0, which is never newer.
                XmlNodeList versions = doc.GetElementsByTagName("version");
                if (versions.Count > 0)
                {
                    // A non-numeric value throws, is logged, and the check returns false.
                    build = Convert.ToInt32(versions[0].InnerText.Trim());
                }
            }
            catch (Exception ex)
            {
                Utilities.Logging("version check error: " + ex.Message);
                return false;
            }
            // With BUILD_VERSION 120, a server build of 121 prompts the user, while 120 or lower
            // returns false.
            if (build <= Constants.BUILD_VERSION)
            {
                return false;
            }
            // Only Yes returns true; No or any other answer keeps the application running.
            return DialogResult.Yes == ShowMessage("A newer version (build " + build + ") is available. Close " + Constants.APPLICATION_NAME + " now to install it?", MessageBoxButtons.YesNo);
        }
        #endregion
    }
}
