/*
 * Runs HTTP transfers either on a worker thread that reports back through the listener's
 * DownloadComplete, or as blocking calls that hand back a stream. A constructor fixes the url, the
 * ConnectionType echoed to the listener, and the payload. The payload is a url-encoded string for
 * Upload and BlockingUpload, or a NameValueCollection that processMultiPart turns into a
 * multipart/form-data body. The run flag is set by the Start methods and cleared by Stop; it is
 * checked during reads and uploads and decides whether the listener is called at all. Every chunk
 * read or written is reported through one static progress event shared by all instances.
 */
using System;
using System.Text;
using System.Threading;
using System.Collections.Specialized;
using System.Net;
using System.Security;
using System.IO;
using System.Collections;
using System.Runtime.CompilerServices;

using Belvizo;
using Belvizo.Interfaces;

namespace Belvizo
{
	public class ThreadNetwork
	{
        /// <summary>
        /// Static, so one subscriber list serves every instance; it is changed only through the
        /// synchronized accessors of updateProgressBar.
        /// </summary>
        private static UpdateProgressHandler progressHandler;

		Thread	 thread;
		/// <summary>
		/// Set true by each Start method and by BlockingUploadBinary, and cleared only by Stop; the
		/// workers poll it to end early and to skip the listener callback.
		/// </summary>
		bool	 run = false;

		INetworkListener listener;
		
		string url;
        ConnectionType type;
        /// <summary>
        /// Opaque value handed back unchanged as the third DownloadComplete argument when a
        /// transfer succeeds.
        /// </summary>
        object  data;
        string  postData;
        NameValueCollection collection;
		
		/// <summary>
		/// Kept as fields so CloseResp can reach the last response; each transfer overwrites them,
		/// so CloseResp acts on the latest one only.
		/// </summary>
		HttpWebRequest	req;
		HttpWebResponse response;

        /// <summary>
        /// Passed back to the listener to say what was fetched; ERROR replaces the caller's type
        /// when a transfer fails, with the exception passed as the data.
        /// </summary>
        public enum ConnectionType
        {
            INVALID = 0x00,
            ERROR,
            MARKUP,
            IMAGE,
            USER_ID,
            APPLICATION_UPDATE,
            USER_TAG,
            USER_GROUP,
            USER_SEND
        };
		
		public static event UpdateProgressHandler updateProgressBar
		{
			// Synchronized on a static accessor locks on the type, so subscriptions from different
			// threads at once don't lose handlers.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				progressHandler += value;
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				progressHandler -= value;
			}
		}

		public ThreadNetwork()
		{
		}

		/// <summary>
		/// Used for Download, Upload and BlockingUpload; postdata is read only by the two
		/// url-encoded upload methods.
		/// </summary>
		public ThreadNetwork(INetworkListener listener, String url, ConnectionType type, Object data, string postdata)
		{
			this.listener = listener;
			this.url = url;
			this.type = type;
			this.data = data;
            this.postData = postdata;
		}
        /// <summary>
        /// Used for the multipart uploads; data stays null here, so the listener gets null as its
        /// third argument on success.
        /// </summary>
        public ThreadNetwork(INetworkListener listener, String url, ConnectionType type, NameValueCollection nvCollection)
        {
            this.listener = listener;
            this.url = url;
            this.type = type;
            this.collection = nvCollection;
        }

		/// <summary>
		/// Each Start method returns at once; the result or error arrives later through the
		/// listener, called on the new thread.
		/// </summary>
		public void StartDownload()
		{
			run = true;

			thread = new Thread(Download);
			thread.Start();
		}

        public void StartUpload()
        {
            run = true;

            thread = new Thread(Upload);
            thread.Start();
        }


        public void StartUploadBin()
        {
            run = true;

            thread = new Thread(UploadFilesToRemoteUrl);
            thread.Start(); 
        }

        /// <summary>
        /// Closes the response left by the last transfer, such as the one behind a stream that
        /// BlockingUpload or BlockingUploadBinary returned.
        /// </summary>
        public void CloseResp()
        {
            if (response != null)
                response.Close();
        }

		/// <summary>
		/// Only clears the flag: a connect or read already under way runs to its end, and the
		/// listener is then not called.
		/// </summary>
		public void Stop()
		{
			run = false;
		}
        /// <summary>
        /// DNS probe for checking internet connection
        /// </summary>
        /// <returns></returns>
		public bool IsConnectionOk()
		{
			try
			{
                System.Net.Dns.GetHostEntry(Constants.URL_SERVER);
				return true;
			}
			catch
			{
				return false;
			}
		}
		
        /// <summary>
        /// download with listener callback capability
        /// </summary>
		private void Download()
		{
			Stream	stream = null;
			Stream dataStream = null;
			long totalBytes = 0;

			try
			{
				//Move all HTTP connection into separate thread
				req				= (HttpWebRequest)WebRequest.Create(url);
                // Same UserAgent as every request here: a fixed prefix plus the platform type and
                // OEM info, joined by a hyphen.
                req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();
				response		= (HttpWebResponse)req.GetResponse();

				totalBytes		= response.ContentLength;
				stream			= response.GetResponseStream();

                //initial values stuff
				int	iBytesToRead	= (int)totalBytes;
				int	iBytesRead		= 0;
                int iTotalBytesRead = 0;
				// Sized from Content-Length; Max guards against the -1 reported when the header is
				// absent, which makes the buffer start empty.
				byte[] buffer		= new byte[Math.Max(totalBytes, 0)];
                //initial values stuff

				//Do reading and update values of from the thread
                do
                {
                    // Buffer full: with a known length the body is complete; with an unknown
                    // length the buffer grows from 0 to 4096, then to 12288 bytes, and the room
                    // left is recomputed, which also replaces the initial read count of -1.
                    if (iTotalBytesRead >= buffer.Length)
                    {
                        //no Content-Length (-1, e.g. a chunked reply): read on until the stream ends
                        if (totalBytes >= 0)
                            break;
                        Array.Resize(ref buffer, buffer.Length * 2 + 4096);
                        iBytesToRead = buffer.Length - iTotalBytesRead;
                    }

                    // Reads at the running offset, so partial reads fill the buffer in order.
                    iBytesRead = stream.Read(buffer, iTotalBytesRead, iBytesToRead);
                    if (iBytesRead == 0)
                        break;

                    iTotalBytesRead += iBytesRead;
                    iBytesToRead -= iBytesRead;

                    // Reports this chunk's size, not the running total; total is -1 when
                    // Content-Length is missing.
                    UpdateProgressValue(iBytesRead, (int)totalBytes);
                    
				}while(run && iBytesRead > 0);


				//close the DI
				response.Close();

				//download OK
				if(run)
				{
					// Wraps only the filled part of the buffer; the finally block closes it once
					// DownloadComplete returns, so the listener must read it before returning.
					dataStream	= new MemoryStream(buffer, 0, iTotalBytesRead);
					listener.DownloadComplete(dataStream, type, data);
				}
			}
			catch(Exception e)
			{
                 // Errors after Stop are dropped silently; otherwise the listener receives ERROR
                 // with the exception as data.
                 if (!run)
                    //donoting
                    return;
                else
                    listener.DownloadComplete(null, ConnectionType.ERROR, e);
			}
			finally
			{
				if(stream != null)
					stream.Close();

				if(dataStream != null)
					dataStream.Close();
			}
		}

        /// <summary>
        /// Just Plain Old Download using POD stream..
        /// This will block until it finish download
        /// this is usefull for putting in any thread or 
        /// stand alone thread..
        /// </summary>
        public bool BlockingDownload(out Stream dataStream)
        {
            Stream stream = null;
            long totalBytes = 0;
            bool returnVal = false;

            try
            {
                int iMaximumNumberOfConnection = ServicePointManager.DefaultConnectionLimit;

                req = (HttpWebRequest)WebRequest.Create(url);
                req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();
                response = (HttpWebResponse)req.GetResponse();

                totalBytes = response.ContentLength;
                stream = response.GetResponseStream();

                //initial values stuff
                int iBytesToRead = (int)totalBytes;
                int iBytesRead = 0;
                int iTotalBytesRead = 0;
                // Same buffer sizing and growth as Download, but the loop below ignores run, so
                // Stop does not end it early.
                byte[] buffer = new byte[Math.Max(totalBytes, 0)];
                //initial values stuff

                //Do reading and update values of from the thread
                do
                {
                    if (iTotalBytesRead >= buffer.Length)
                    {
                        //no Content-Length (-1, e.g. a chunked reply): read on until the stream ends
                        if (totalBytes >= 0)
                            break;
                        Array.Resize(ref buffer, buffer.Length * 2 + 4096);
                        iBytesToRead = buffer.Length - iTotalBytesRead;
                    }

                    iBytesRead = stream.Read(buffer, iTotalBytesRead, iBytesToRead);
                    if (iBytesRead == 0)
                        break;

                    iTotalBytesRead += iBytesRead;
                    iBytesToRead -= iBytesRead;

                    UpdateProgressValue(iBytesRead, (int)totalBytes);

                } while (iBytesRead > 0);

                //be dataStream as MemoryStream
                dataStream = new MemoryStream(buffer, 0, iTotalBytesRead);

                //close the DI
                response.Close();

                // The MemoryStream handed back stays open and belongs to the caller.
                returnVal = true;
            }
            catch (Exception e)
            {
                // The response is closed before rethrowing so the connection is freed; failures
                // reach the caller as exceptions, so the method only ever returns true.
                dataStream = null;
                //a failed download releases its connection
                CloseResp();
                throw e;
            }

            return returnVal;
        }//end of BlockingDownload

		private void Upload()
		{
			Stream	stream = null;

			try
			{
				//Move all HTTP connection into separate thread
				req				= (HttpWebRequest)WebRequest.Create(url);
                //define the data that will be posted
                string postParams = this.postData;
                // The body is the postData string exactly as given, so the caller must pass it
                // already url-encoded.
                req.Method = "POST";

                //construct the header.. 
                req.ContentType = "application/x-www-form-urlencoded";
                req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();
                req.Timeout = 15000; //upper limit to 15 second => wait for response..

                // This local data shadows the data field, which is why the callback below uses
                // this.data.
                byte[] data = System.Text.Encoding.Default.GetBytes(postParams);

                // ContentLength is set before GetRequestStream and equals the number of bytes
                // written next.
                req.ContentLength = data.Length ;

                Stream requestStream = req.GetRequestStream();
                //write the data into the stream to be send over to the server..

                requestStream.Write(data, 0, data.Length);
                // Reported once as a single chunk equal to the total, so a subscriber sees the
                // upload as complete straight after the write.
                UpdateProgressValue(data.Length, data.Length);
                //close it
                requestStream.Close();
                
                response = (HttpWebResponse)req.GetResponse();
                //just copy the streams from response into the stream..
                stream = response.GetResponseStream();

                if (run)
                {
                    // The listener gets the live response stream, which the finally block closes
                    // right after the callback, so it must be read inside DownloadComplete.
                    listener.DownloadComplete(stream, type, this.data);
                }
      

				//close the DI
				response.Close();

			}
            catch (ObjectDisposedException de)
            {
                // A disposed object here ends the upload without any callback, even while run is
                // still true.
                string sMessage = de.Message;
            }
			catch(Exception e)
			{
                if (run)
                {
                    listener.DownloadComplete(null, ConnectionType.ERROR, e);
                }
            }
			finally
			{
				if(stream != null)
					stream.Close();
			}
		}
        /// <summary>
        /// blocking url-encoded form post
        /// </summary>
        public bool BlockingUpload(out Stream dataStream)
        {
            Stream stream = null;
            bool returnVal = false;

            try
            {
                req = (HttpWebRequest)WebRequest.Create(url);
                //define the data that will be posted
                string postParams = this.postData;
                req.Method = "POST";

                //construct the header.. 
                req.ContentType = "application/x-www-form-urlencoded";
                req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();
                req.Timeout = 10000; //upper limit to 10 second => wait for response..

                // Unlike Upload, which uses the platform default encoding, this encodes the body
                // with code page 1252.
                byte[] data = Encoding.GetEncoding(1252).GetBytes(postParams);

                req.ContentLength = data.Length;

                Stream requestStream = req.GetRequestStream();
                //write the data into the stream to be send over to the server..

                requestStream.Write(data, 0, data.Length);
                UpdateProgressValue(data.Length, data.Length);
                //close it
                requestStream.Close();

                response = (HttpWebResponse)req.GetResponse();
                Encoding enc = Encoding.GetEncoding(1252);

                //get the stream
                dataStream = response.GetResponseStream();
                // The response stream is returned open; the caller reads it and then closes it or
                // calls CloseResp.
                returnVal = true;

            }
            catch (WebException we)
            {
                dataStream = null;
                // A web failure is shown to the user as critical before it is rethrown to the
                // caller.
                Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, we.StackTrace + "\r\n" + we.Message.ToString());
                throw we;
            }
            catch (Exception e)
            {
                dataStream = null;
                throw e;
            }

            return returnVal;
        }//end of BlockingUpload

        /// <summary>
        /// this the the uploading of binary
        /// </summary>
        private void UploadFilesToRemoteUrl()
        {
            Stream stream = null;


            // Locking the instance serializes this with BlockingUploadBinary, since both send
            // through the shared req and response fields.
            lock (this)
            {
                try
                {
                    //Move all HTTP connection into separate thread
                    req = (HttpWebRequest)WebRequest.Create(url);
                    req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();

                    processMultiPart(req, collection);

                    response = (HttpWebResponse)req.GetResponse();
                    Encoding enc = Encoding.GetEncoding(1252);
                    //just copy the streams from response into the stream..
                    stream = response.GetResponseStream();

                    if (run)
                    {
                        // As in Upload, the response stream is closed in finally once the listener
                        // returns, so the listener must read it during the callback.
                        listener.DownloadComplete(stream, type, data);
                    }
                }
                catch (Exception e)
                {
                    if (run)
                    {
                        listener.DownloadComplete(null, ConnectionType.ERROR, e);
                    }
                }
                finally
                {
                    if (stream != null)
                        stream.Close();
                }
            }
        }//end upload

        /// <summary>
        /// special for multipart-form data for uploading attachment
        /// </summary>
        public bool BlockingUploadBinary(out Stream dataStream)
        {
            bool returnVal = false;
            dataStream = null;
            // Sets run itself, so this works without a Start call; a Stop from another thread can
            // still cut the file copy in processMultiPart short.
            run = true;

            lock (this)
            {
                try
                {
                    req = (HttpWebRequest)WebRequest.Create(url);
                    req.UserAgent = "WindowsMobile " + Utilities.GetPlatformType() + "-" + Utilities.GetOemInfo();

                    processMultiPart(req, collection);

                    // If run was cleared during the upload, no response is read and the method
                    // still returns true with dataStream null.
                    if (run)
                    {
                        response = (HttpWebResponse)req.GetResponse();
                        Encoding enc = Encoding.GetEncoding(1252);

                        //get the stream
                        dataStream = response.GetResponseStream();
                    }

                    returnVal = true;
                }
                catch (WebException we)
                {
                    dataStream = null;
                    Utilities.DisplayError(Constants.ErrorLevel.CRITICAL, we.StackTrace);
                    throw we;
                }
                catch (Exception e)
                {
                    dataStream = null;
                    throw e;
                }
            }

            return returnVal;
        }//end of BlockingUploadBinary

        /// <summary>
        /// do the http multipart/form request
        /// </summary>
        private void processMultiPart(HttpWebRequest webCnt, System.Collections.Specialized.NameValueCollection queryStr)
        {
            //preambles..
            string boundary = DateTime.Now.Ticks.ToString("x");
            // The boundary is the current tick count in hex, so it differs per call; the footer
            // ends the body with that boundary followed by two dashes.
            byte[] postFooter = Encoding.ASCII.GetBytes("\r\n--" + boundary + "--\r\n\r\n");

            // All text parts are gathered into subHeaders first; the request stream is opened only
            // after ContentLength is computed below.
            webCnt.SendChunked = true;
            webCnt.Method = "POST";
            webCnt.ContentType = "multipart/form-data; boundary=" + boundary;

            string fileFullPath = null;
            string subHeaders = null;

            string[] attachedFiles = null;
            bool fileAttFlag = false;

            // Each key adds zero or more parts to subHeaders in the collection's key order; file
            // bytes are written later, after all these text parts.
            foreach(string qKey in queryStr.Keys)
            {
                //two possible for the value of qKey
                //the first one is 'file' and the second one is the mimetype 'image/jpg'
                //you can seperate it by '/' and get the last one
                if( qKey == "mediaFile" || qKey == "contactFile" || qKey == "calendarFile" || qKey == "itemFile" )
                {
                    //file
                    subHeaders += ("\r\n--" + boundary + "\r\n" +
                        "Content-Disposition: form-data; name=\"" + qKey + "\"; " +
                        "fileName=\"" + queryStr.Get(qKey) + "\"\r\n" +
                        "Content-Type: " + queryStr.Get("mimeType") + "\r\n\r\n");

                    // Only the last file key seen is kept; its part's Content-Type is the full
                    // mimeType value, while the mimeType field itself sends only the subtype.
                    fileFullPath = queryStr.Get(qKey);
                }
                else if (qKey == "mimeType")
                {
                    char ch = '/';
                    string[] sTokens = queryStr.Get(qKey).Split(ch);
                    // Keeps only the text after the last slash: 'image/jpg' splits into 'image'
                    // and 'jpg', so 'jpg' is sent.
                    string tmpMimeType = sTokens[sTokens.Length - 1];

                    subHeaders += ("\r\n--" + boundary + "\r\n" +
                        "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + tmpMimeType);
                }
                else if (qKey == "localContactID")
                {
                    char delimiters = ';';
                    Hashtable phoneNo = Utilities.GetContactList();
                    // Each semicolon-separated id is matched against the values of the contact
                    // table, and the matching key, not the id, is sent as one part per match; with
                    // no match at all, an empty part is still added.
                    bool bContactFound = false;

                    try
                    {

                        string[] dummyContact = queryStr.Get(qKey).Split(delimiters);

                        foreach (string strContact in dummyContact)
                        {
                            foreach (DictionaryEntry de in phoneNo)
                            {
                                if (de.Value.ToString() == strContact)
                                {
                                    subHeaders += ("\r\n--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + de.Key);
                                    bContactFound = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch
                    {
                        //if current contact id number is not find..
                        //just do nothing..
                        subHeaders += ("\r\n--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n");
                    }
                    finally
                    {
                        //if current contact is invalid..
                        //just put it in as string.. 
                        if (bContactFound == false)
                            subHeaders += ("\r\n--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n");
                    }

                }
                else if (qKey == "tag")
                {
                    char delimiters = ',';

                    try
                    {
                        // Empty tokens are kept, so 'a,,b' sends three tag parts, one of them
                        // empty.
                        string[] dummyTags = queryStr.Get(qKey).Split(delimiters);

                        foreach (string sTag in dummyTags)
                        {
                             subHeaders += ("\r\n--" + boundary + "\r\n" +
                                 "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + sTag);

                        }
                    }
                    catch { }
                }
                else if (qKey == "groupID")
                {
                    char delimiters = ',';

                    try
                    {
                        string[] dummyGroups = queryStr.Get(qKey).Split(delimiters);

                        foreach (string sGroup in dummyGroups)
                        {
                            // Unlike tags, empty group ids are skipped, so 'a,,b' gives two parts.
                            if (sGroup.Length > 0)
                            {
                                subHeaders += ("\r\n--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + sGroup);
                            }
                        }
                    }
                    catch { }
                }
                else if (qKey == "sendID")
                {
                    char delimiters = ',';

                    try
                    {
                        string[] dummyGroups = queryStr.Get(qKey).Split(delimiters);

                        foreach (string sGroup in dummyGroups)
                        {
                            // Same handling as groupID, under the sendID field name.
                            if (sGroup.Length > 0)
                            {
                                subHeaders += ("\r\n--" + boundary + "\r\n" +
                                    "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + sGroup);
                            }
                        }
                    }
                    catch { }
                }
                else if (qKey == "attachmentFileName")
                {
                    char delimiters = ',';

                    try
                    {
                        attachedFiles = queryStr.Get(qKey).Split(delimiters);
                        // Switches the body to the attachment branch below, where the path from a
                        // single file key is not uploaded.
                        fileAttFlag = true;
                    }
                    catch { }

                }
                else
                {
                    // Any other key becomes a plain text field carrying its value unchanged.
                    subHeaders += ("\r\n--" + boundary + "\r\n" +
                        "Content-Disposition: form-data; name=\"" + qKey + "\"\r\n\r\n" + 
                        queryStr.Get(qKey));
                }
            }//foreach
            
            //output for debug
            Utilities.Logging(subHeaders);

            //convert the multipart-data headers
            byte[] postHeader = Encoding.UTF8.GetBytes(subHeaders);

            //make the stream for the file
            FileStream fileStream = null;
            Stream requestStream = null;

            try
            {               
                if (fileAttFlag == false)
                {
                    if (fileFullPath != null)
                    {
                        //open the stream with file to transfer
                        fileStream = new FileStream(fileFullPath, FileMode.Open, FileAccess.Read);
                        // The length counts the UTF-8 header bytes, the file bytes and the footer,
                        // which is what this branch writes when the copy runs to the end.
                        webCnt.ContentLength = postHeader.Length + fileStream.Length + postFooter.Length;
                    }
                    else
                    {
                        webCnt.ContentLength = postHeader.Length + postFooter.Length;
                    }

                    long totBytesToSend = webCnt.ContentLength;

                    //make the stream for request

                    //writing the request body
                    requestStream = webCnt.GetRequestStream();

                    //1. the header
                    requestStream.Write(postHeader, 0, postHeader.Length);
                    UpdateProgressValue(postHeader.Length, (int)totBytesToSend);

                    //2. the file
                    if (fileStream != null)
                    {
                        // The buffer is 4096 bytes, or the file size if smaller; an empty file
                        // gives a zero-length buffer, Read returns 0, and nothing is written.
                        byte[] tempBuffer = new byte[Math.Min(4096, (int)fileStream.Length)];
                        int bytesRead = 0;
                        int totalBytesUpload = 0;

                        while ((bytesRead = fileStream.Read(tempBuffer, 0, tempBuffer.Length)) != 0)
                        {
                            // Stopping ends the file copy early, yet the footer is still written
                            // below.
                            if (!run)
                            {
                                break;
                            }

                            totalBytesUpload += bytesRead;
                            UpdateProgressValue(bytesRead, (int)totBytesToSend);
                            requestStream.Write(tempBuffer, 0, bytesRead);
                        }
                    }
                }
                else//end multiple file attachment
                {
                    long totBytesToSend = 0;
                    FileInfo fileInfo = null;
                    Hashtable postHeaderAtt = new Hashtable();

                    // The first pass sizes each attachment from the Attachment folder under the
                    // application directory and builds its two parts: its name as a field, then
                    // the file part, with the extension minus its dot as Content-Type.
                    foreach (string attachmentName in attachedFiles)
                    {
                        try
                        {
                            fileInfo = new FileInfo(Utilities.GetDir() + "\\Attachment\\" + attachmentName);
                            totBytesToSend += fileInfo.Length;

                            string subHeaderAtt = ("\r\n--" + boundary + "\r\n" +
                                "Content-Disposition: form-data; name=\"attachmentFileName\"\r\n\r\n" +
                                 attachmentName);

                            subHeaderAtt += ("\r\n--" + boundary + "\r\n" +
                                        "Content-Disposition: form-data; name=\"attachment\"; " +
                                        "fileName=\"" + Utilities.GetDir() + "\\" + attachmentName + "\"\r\n" +
                                        "Content-Type: " + fileInfo.Extension.Substring(1) + "\r\n\r\n");

                            totBytesToSend += subHeaderAtt.Length;

                            // An attachment whose size can't be read, that has no extension
                            // (Substring(1) throws on an empty one), or that repeats a name
                            // (Hashtable.Add throws) is dropped by the catch.
                            postHeaderAtt.Add(attachmentName, subHeaderAtt);
                        }
                        catch { }
                    }//end get files size

                    //here, total file size
                    webCnt.ContentLength = postHeader.Length + totBytesToSend + postFooter.Length;

                    totBytesToSend = webCnt.ContentLength;
                    requestStream = webCnt.GetRequestStream();

                    //1. the header
                    requestStream.Write(postHeader, 0, postHeader.Length);
                    UpdateProgressValue(postHeader.Length, (int)totBytesToSend);

                    int bytesRead = 0;
                    int totalBytesUpload = 0;

                    // Hashtable enumeration order is not the order the names were given, so
                    // attachments may be sent in any order.
                    foreach (DictionaryEntry de in postHeaderAtt)
                    {
                        string attachFileName = Utilities.GetDir() + "\\Attachment\\" + de.Key.ToString();
                        string sHeader = de.Value.ToString();

                        postHeader = Encoding.UTF8.GetBytes(sHeader);
                        requestStream.Write(postHeader, 0, postHeader.Length);

                        fileStream = new FileStream(attachFileName, FileMode.Open, FileAccess.Read);

                        byte[] tempBuffer = new byte[Math.Min(4096, (int)fileStream.Length)];


                        while ((bytesRead = fileStream.Read(tempBuffer, 0, tempBuffer.Length)) != 0)
                        {
                            if (!run)
                            {
                                break;
                            }

                            totalBytesUpload += bytesRead;
                            UpdateProgressValue(bytesRead, (int)totBytesToSend);
                            requestStream.Write(tempBuffer, 0, bytesRead);
                        }

                        // Each file is closed and then deleted from the Attachment folder after
                        // its copy loop, even when Stop cut that loop short.
                        fileStream.Close();

                        //the attachment is sent, delete it
                        File.Delete(attachFileName);

                    }//end inside go through every attachment
                }//end get files size

                //3.The footer
                requestStream.Write(postFooter, 0, postFooter.Length);
            }
            finally
            {
                // Closing the request stream completes the body; the caller then reads the reply
                // with GetResponse.
                if (requestStream != null)
                    requestStream.Close();

                if (fileStream != null)
                    fileStream.Close();
            }

        }//end of processMultipart

        /// <summary>
        /// progress bar center
        /// </summary>
        /// <param name="progress"></param>
        /// <param name="total"></param>
        protected void UpdateProgressValue(int progress, int total)
        {
            try
            {
                // Handlers run on the transfer's own thread; any exception they throw is
                // swallowed, so progress reporting never aborts a transfer.
                if (progressHandler != null)
                {
                    UpdateProgressEventArgs updatePerc = new UpdateProgressEventArgs();
                    updatePerc.ProgressValue = progress; //be the number of bytes downloaded
                    updatePerc.TotalProgress = total;

                    // The sender is this instance, so a shared handler can tell concurrent
                    // transfers apart.
                    progressHandler(this, updatePerc);
                }
            }
            catch
            {
            }
        }
	}//end of ThreadNetwork
}//end namespace
