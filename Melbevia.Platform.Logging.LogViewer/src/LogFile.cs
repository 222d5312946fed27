/*
 * Tails a single log file on a background thread and raises an event for each parsed entry. Start
 * creates the worker thread and a FileSystemWatcher. On each pass the worker opens the file, reads
 * from the remembered offset to the end, groups lines into messages, hands each one to the
 * matching message class for parsing, and then closes the file. Between passes it waits on the
 * watcher or compares the file size. Stop clears the running flag and disposes the watcher, and a
 * later Start runs a fresh thread.
 */
using System;
using System.IO;
using System.Threading;

namespace Melbevia.Platform.Logging.LogViewer
{
	public class LogFile : BaseLoggingClass
	{
		private const string MSG_TYPE_TEXT  = ":STD:";
		private const string MSG_TYPE_WEB   = ":WEB:";
		private const string MSG_TYPE_UI    = ":UI:";

		/// <summary>
		/// Split separator for BuildMessageObject; only single spaces divide fields.
		/// </summary>
		private	char[]			CHUNK_DELIMITER	= new char[] {' '};
		private FileInfo		m_FileInfo;
		/// <summary>
		/// Cleared by Stop; the worker checks it once per outer loop pass.
		/// </summary>
		private bool			m_Running;
		private Thread			m_ProcessingThread;
		private StreamReader	m_FileReader;
		private FileSystemWatcher m_FileWatcher;
		/// <summary>
		/// Length and read offset recorded at the end of the last pass; a later, shorter length
		/// counts as truncation and reading restarts at zero.
		/// </summary>
		private	long			m_FileLength;
		private	long			m_LastPosition;

		public	LogFile(FileInfo fileInfo)
		{
			m_FileInfo   = fileInfo;
			m_Running    = false;
			m_FileLength = 0;
			m_LastPosition = 0;
			// The thread is only created here; Start runs it.
			m_ProcessingThread = new Thread(new ThreadStart(ProcessLogFile));
			m_ProcessingThread.Priority = ThreadPriority.BelowNormal;
			m_ProcessingThread.Name = fileInfo.Name + ".Thread";
		}

		public void	Start()
		{
			if ( !m_Running )
			{
				// A thread cannot be started twice, so after an earlier run this waits for the old
				// worker to finish and builds a new one.
				if ( m_ProcessingThread.ThreadState != ThreadState.Unstarted )
				{
					m_ProcessingThread.Join();
					m_ProcessingThread = new Thread(new ThreadStart(ProcessLogFile));
					m_ProcessingThread.Priority = ThreadPriority.BelowNormal;
					m_ProcessingThread.Name = m_FileInfo.Name + ".Thread";
				}

				// Stop nulls this field, so each Start after a Stop makes a new watcher.
				if ( m_FileWatcher == null )
				{
					m_FileWatcher = new FileSystemWatcher(m_FileInfo.DirectoryName, m_FileInfo.Name);
					m_FileWatcher.NotifyFilter = (NotifyFilters.Size | NotifyFilters.LastWrite | NotifyFilters.LastAccess | NotifyFilters.CreationTime );
				}

				m_Running = true;
				m_ProcessingThread.Start();
			}
		}

		public void Stop()
		{
			m_Running = false;
			// The worker reads the field into a local and exits when the watcher throws
			// ObjectDisposedException, so disposing it here ends a wait early.
			FileSystemWatcher watcher = m_FileWatcher;
			m_FileWatcher = null;
			if ( watcher != null )
			{
				watcher.Dispose();
			}
		}

		public bool	IsAlive
		{
			get { return m_ProcessingThread.IsAlive; }
		}

		/// <summary>
		/// All three events are raised on the worker thread, not on the thread that called Start.
		/// </summary>
		public event LogMsgEventHandler NewMessageEvent;
		public event EventHandler BeginReadingEvent;
		public event EventHandler EndReadingEvent;

		private void	ProcessLogFile()
		{
			try
			{
				bool	readFile =  true;

				while ( m_Running )
				{
					if ( readFile )
					{
						OpenReader();

						// Example: a file that was 1000 bytes and is now 200 bytes is read again
						// from offset 0.
						if ( m_FileReader.BaseStream.Length < m_FileLength )	// file got smaller/truncated, so start over
						{
							m_FileReader.BaseStream.Position = 0;
							m_LastPosition = 0;
							m_FileLength = m_FileReader.BaseStream.Length;
						}
						else
						{
							m_FileReader.BaseStream.Position = m_LastPosition;	// pick up where we left off
						}

						if ( BeginReadingEvent != null )
						{
							EventArgs	ea = new EventArgs();
							BeginReadingEvent(this, ea);
						}

						string	currentMsgText = null;

						while ( true )
						{
							// A non-null value here is the look-ahead line carried over from the
							// previous message.
							if ( currentMsgText == null )
							{
								currentMsgText = m_FileReader.ReadLine();
							}

							if ( currentMsgText == null )
							{
								break;
							}

							// Lines before the first line that starts with a colon belong to no
							// message and are dropped.
							if ( !currentMsgText.StartsWith(":") )
							{
								currentMsgText = null;
							}
							else
							{
								string	newMsgText = null;

								while ( true )
								{
									newMsgText = m_FileReader.ReadLine();

									if ( newMsgText == null || newMsgText.StartsWith(":") )	// end of file or start of another message
									{
										break;
									}
									else
									{
										// Continuation lines are joined with CRLF; the first colon
										// line that is read stops this loop and becomes the next
										// message through newMsgText.
										currentMsgText += "\r\n" + newMsgText;
										newMsgText = null;
									}
								}

								try
								{
									OnNewMessage(BuildMessageObject(currentMsgText));
								}
								catch (Exception ex)
								{
									// An entry that fails to parse is reported as an Error text
									// message holding the raw text and the exception, so reading
									// continues.
									LogTextMsg	ltm = new LogTextMsg();
									ltm.EventTime	=  DateTime.Now;
									ltm.Severity	=  SeverityType.Error;
									ltm.LogName		=  "LogViewer";
									ltm.SourceLogFile = m_FileInfo.Name;
									ltm.TextMessage	=  string.Format("Failed to parse message:\r\n{0}\r\n{1}", currentMsgText, ex);
									OnNewMessage(ltm);
								}

								currentMsgText = newMsgText;
							}
						}
	
						readFile		=  false;
						// Reading stopped at end of file, so this position is where the next pass
						// resumes.
						m_FileLength	=  m_FileReader.BaseStream.Length;
						m_LastPosition	=  m_FileReader.BaseStream.Position;
						if ( EndReadingEvent != null )
						{
							EventArgs	ea = new EventArgs();
							EndReadingEvent(this, ea);
						}
						CloseReader();
					}

					// A local copy means a concurrent Stop that nulls the field cannot cause a
					// null dereference between the check and the wait.
					FileSystemWatcher watcher = m_FileWatcher;
					if ( watcher != null )
					{
						try
						{
							// Only a Changed event triggers a read; other change types and the
							// 5-second timeout fall through to the size check below.
							readFile = ( watcher.WaitForChanged(WatcherChangeTypes.All, 5000).ChangeType == WatcherChangeTypes.Changed );
						}
						catch ( ObjectDisposedException )
						{
							break;		// watcher was released by Stop
						}

						if ( !readFile )	// occasionally there are size changes w/o an event
						{
							FileInfo	fi = new FileInfo(m_FileInfo.FullName);
							readFile = ( fi.Length != m_FileLength );
						}

						if ( readFile )
						{
							Thread.Sleep(1000);			// give time for a potentially growing file to grow
						}
					}
				}
			}
			catch (ArgumentNullException ex)
			{
				LastResult = string.Format("ArgumentNullException for Log File: {0}: {1}", m_FileInfo.Name, ex.Message);
				throw (ex);		// bubble-up exception to outer spawning thread
			}
			catch (ArgumentException ex)
			{
				LastResult = string.Format("ArgumentException for Log File: {0}: {1}", m_FileInfo.Name, ex.Message);
				throw ( ex );		// bubble-up exception to outer spawning thread
			}
			catch (FileNotFoundException ex)
			{
				// Unlike the other cases, a missing file is only recorded in LastResult, and the
				// thread ends without rethrowing.
				LastResult = string.Format("FileNotFoundException for Log File: {0}: {1}", m_FileInfo.Name, ex.Message);
			}
			catch (IOException ex)
			{
				LastResult = string.Format("IOException for Log File: {0}: {1}", m_FileInfo.Name, ex.Message);
				throw ( ex );		// bubble-up exception to outer spawning thread
			}
			catch (FormatException ex)
			{
				LastResult = string.Format("FormatException for Log File: {0}: {1}", m_FileInfo.Name, ex.Message);
				throw ( ex );		// bubble-up exception to outer spawning thread
			}
		}

		// Parse the log message read from the log file
		private	LogMsg	BuildMessageObject(string messageText)
		{
			LogMsg  msg = null;
			// At most six fields, the last one keeping the rest of the text: ':STD: a b c d e f g'
			// gives ':STD:', 'a', 'b', 'c', 'd', 'e f g'.
			string[] values =  messageText.Split(CHUNK_DELIMITER,6);

			if ( values != null )
			{
				if ( values[0] == MSG_TYPE_TEXT )
				{
					msg = new LogTextMsg();
					msg.Parse(values);
				}
				else if ( values[0] == MSG_TYPE_WEB )
				{
					msg = new LogWebMsg();
					msg.Parse(values);
				}
				else if ( values[0] == MSG_TYPE_UI )
				{
					msg = new LogUIMsg();
					msg.Parse(values);
				}

				// An unknown type tag leaves msg null, which OnNewMessage ignores.
				if ( msg != null )
				{
					msg.SourceLogFile = m_FileInfo.Name;
				}
			}

			return msg;
		}

		// If someone is interested in the new log message, send it to them
		private	void	OnNewMessage(LogMsg msg)
		{
			if ( NewMessageEvent != null && msg != null )
			{
				LogMsgEventArgs	lme = new LogMsgEventArgs(msg);
				NewMessageEvent(this, lme);
			}
		}

		// open up the log file for reading
		private	void	OpenReader()
		{
			if ( m_FileReader == null )
			{
				// FileShare.ReadWrite lets the file be opened while another process still has it
				// open for writing.
				FileStream	fileStream = m_FileInfo.Open(FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				m_FileReader = new StreamReader(fileStream);
			}
		}

		// close the log file; this is necessary because the logging program keeps the log file open
		// so that it can continue to write to it.
		private	void	CloseReader()
		{
			if ( m_FileReader != null )
			{
				m_FileReader.Close();
				m_FileReader = null;
			}
		}
	}
}
