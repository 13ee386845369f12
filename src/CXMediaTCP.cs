/*
 * Runs the phone's TCP service for the PC application. XMTCPListen accepts connections one at a
 * time on its calling thread and hands each one to XMReceive. XMReceive buffers bytes until the
 * first byte, plus a complete header or message, shows what arrived. Files go to XMReceiveFile,
 * which picks a path, writes the stream to disk, reports progress through the two events and
 * checks frmMain for a cancel. Messages go to XMDoCommand, and its answer is written back before
 * the connection closes. XMFileSize2String, XMNameFileUniquely and XMSendMsg are public static
 * helpers.
 */
using System;
using System.Collections;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Security;
using System.Text;
using System.Threading;
using System.Xml;
using NorneRo.Properties;

namespace NorneRo
{
	/// <summary>
	/// TCP通讯机: listens on one port for the PC application. A connection whose text starts
	/// with '1' carries a file (the header CXMTCPSendFiles.XMSendFile writes, then the bytes);
	/// one starting with '0' carries a message "0&lt;id&gt;N&lt;/id&gt;&lt;body&gt;…&lt;/body&gt;",
	/// answered on the same connection with the result of command N.
	/// </summary>
	class CXMediaTCP
	{
		/// <summary>
		/// Receives progress text; an empty string is sent when a batch ends or is canceled, to
		/// clear it.
		/// </summary>
		public delegate void DXMSetProgress(string strText);
		/// <summary>
		/// Receives true when a received file starts, and false after the last file of a batch or
		/// after a cancel.
		/// </summary>
		public delegate void DShowFrmXMProgress(bool bShow);
		public event DXMSetProgress OnXMSetProgress;
		public event DShowFrmXMProgress OnShowFrmXMProgress;

		//主窗体，用于进度栏和取消
		public static NorneRo frmMain;

		private int nPort;
		/// <summary>
		/// Null until XMTCPListen runs; closing it through StopXMSocket makes the blocked Accept
		/// throw, which ends the accept loop.
		/// </summary>
		private Socket xmSocket;

		public CXMediaTCP(int iPort)
		{
			nPort = iPort;
		}

		/// <summary>
		/// 停止对指定端口的TCP监听
		/// </summary>
		public void StopXMSocket()
		{
			if (xmSocket != null)
			{
				xmSocket.Close();
			}
		}

		/// <summary>
		/// 监听指定端口的TCP连接, one connection at a time, until StopXMSocket closes the socket.
		/// </summary>
		public void XMTCPListen()
		{
			// The outer catch also takes bind and listen errors, so a port that can't be bound
			// ends the method without notice.
			try
			{
				xmSocket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				// ReuseAddress lets the port be bound again right after an earlier listener
				// closed, while its old connections still linger.
				xmSocket.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
				xmSocket.Bind(new IPEndPoint(IPAddress.Any, nPort));
				// Up to 10 pending connections wait in the backlog while one client is being
				// served.
				xmSocket.Listen(10);
				// Each client is served to the end on this thread before the next Accept, so
				// transfers and commands never run in parallel here.
				while (true)
				{
					Socket client = xmSocket.Accept();
					// A failure in one connection is swallowed so listening goes on, and the
					// finally always closes that client.
					try
					{
						XMReceive(client);
					}
					catch
					{
					}
					finally
					{
						client.Close();
					}
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Grows a copy of everything received until it can tell what the connection carries. It
		/// returns after one file or one message, and also when the peer closes before a complete
		/// header or message.
		/// </summary>
		private void XMReceive(Socket client)
		{
			byte[] buffer = new byte[CXMDefs.nBuffsize];
			MemoryStream ms = new MemoryStream();
			int nLen;
			while ((nLen = client.Receive(buffer)) > 0)
			{
				ms.Write(buffer, 0, nLen);
				// The whole buffer is copied on each pass, so the header and message checks always
				// see every byte from the start.
				byte[] data = ms.ToArray();
				if (data[0] == '1')
				{
					// The header ends at its third carriage return.
					int nHeadEnd = 0;
					for (int i = 0, nCR = 0; i < data.Length && nHeadEnd == 0; i++)
					{
						// Example: "1" followed by "1|2|tune.mp3", CR, an empty path, CR, "50000",
						// CR puts the third CR at 20, so nHeadEnd is 21, where the file bytes
						// begin; an empty path still has its CR counted.
						if (data[i] == '\r' && ++nCR == 3)
						{
							nHeadEnd = i + 1;
						}
					}
					if (nHeadEnd > 0)
					{
						// File bytes that came in the same reads as the header are passed on so
						// none are lost; the header is decoded with the system default code page,
						// while messages are read as UTF-8.
						XMReceiveFile(client, Encoding.Default.GetString(data, 0, nHeadEnd), data, nHeadEnd);
						return;
					}
				}
				else if (data[0] == '0')
				{
					// Trimmed so trailing whitespace can't hide the closing tag.
					string strMsg = Encoding.UTF8.GetString(data).Trim();
					if (strMsg.EndsWith("</body>"))
					{
						string strAnswer = XMDoCommand(strMsg, ((IPEndPoint)client.RemoteEndPoint).Address.ToString());
						client.Send(Encoding.UTF8.GetBytes(strAnswer));
						return;
					}
				}
				else
				{
					// A first byte other than '0' or '1' ends the connection without an answer.
					return;
				}
			}
		}

		/// <summary>
		/// Saves the announced bytes to the header's destination, or to the category folder
		/// beside the program when the destination is empty, under a free name.
		/// </summary>
		private void XMReceiveFile(Socket client, string strHead, byte[] data, int nHeadEnd)
		{
			// After the type byte, the header splits into "index|total|name", the destination path
			// and the length; for the header above that is item 1 of 2, tune.mp3, an empty path
			// and 50000 bytes; a malformed number throws, and the listener's catch drops the
			// connection.
			string[] strParts = strHead.Substring(1).Split('\r');
			string[] strInfo = strParts[0].Split('|');
			int nIndex = int.Parse(strInfo[0]);
			int nTotal = int.Parse(strInfo[1]);
			string strName = strInfo[2];
			long nFileLen = long.Parse(strParts[2]);

			string strPath = strParts[1];
			// An empty destination files the item in a folder picked by its extension under the
			// current path; a name without a dot passes an empty suffix.
			if (strPath.Length == 0)
			{
				strPath = CXMUserInfo.GetCurrentPath();
				int nPosDot = strName.LastIndexOf('.');
				strPath += CXMUserInfo.GetFolderBySuffix(nPosDot > -1 ? strName.Substring(nPosDot + 1) : "");
				strPath += "\\";
				if (!Directory.Exists(strPath))
				{
					Directory.CreateDirectory(strPath);
				}
				strPath += strName;
			}
			else
			{
				// Keeps the directory part up to and including the last slash or backslash; a bare
				// file name gives an empty string, and then no folder is created.
				string strDir = strPath.Substring(0, strPath.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
				if (strDir.Length > 0 && !Directory.Exists(strDir))
				{
					Directory.CreateDirectory(strDir);
				}
			}
			// Never overwrites: when a file with that name exists, the name gets a (n) suffix.
			strPath = XMNameFileUniquely(strPath);

			if (OnShowFrmXMProgress != null)
			{
				OnShowFrmXMProgress(true);
			}
			bool bCanceled = false;
			FileStream fs = new FileStream(strPath, FileMode.Create, FileAccess.Write);
			try
			{
				// Bytes that arrived with the header count first, capped at the announced length:
				// a 100-byte file that arrives whole with its header writes exactly 100 bytes, and
				// anything past them is dropped.
				long nLenTotal = Math.Min(data.Length - nHeadEnd, nFileLen);
				fs.Write(data, nHeadEnd, (int)nLenTotal);
				byte[] buffer = new byte[CXMDefs.nBuffsize];
				long nLenTmp = 0;
				int nStart = Environment.TickCount;
				// A zero-length file skips this loop, so the percentage below never divides by
				// zero.
				while (nLenTotal < nFileLen)
				{
					if (frmMain != null && frmMain.IsXMCanceledProgress())
					{
						bCanceled = true;
						break;
					}
					// Never asks for more than the bytes still due.
					int nLen = client.Receive(buffer, (int)Math.Min(buffer.Length, nFileLen - nLenTotal), SocketFlags.None);
					if (nLen <= 0)
					{
						break;
					}
					fs.Write(buffer, 0, nLen);
					nLenTotal += nLen;

					int nTimeSpan = Environment.TickCount - nStart;
					// Reports at most about once a second. Speed is the bytes since the last
					// report times 1000, divided by the elapsed milliseconds: 300000 bytes in 1200
					// ms gives 250000 B/s, shown as 244.1KB. The percentage uses integer division,
					// so 25000 of 50000 gives 50.
					if (nTimeSpan > 1000 && OnXMSetProgress != null)
					{
						nStart += nTimeSpan;
						OnXMSetProgress(string.Format(Resources.XMProgressTextFMT, strName, nLenTotal * 100 / nFileLen,
							XMFileSize2String((nLenTotal - nLenTmp) * 1000 / nTimeSpan), nIndex, nTotal));
						nLenTmp = nLenTotal;
					}
				}
			}
			finally
			{
				fs.Close();
				if (bCanceled)
				{
					File.Delete(strPath);
				}
				// The progress window stays up between the files of one batch; it is cleared and
				// hidden only after the last index or a cancel.
				if (bCanceled || nIndex == nTotal)
				{
					if (OnXMSetProgress != null)
					{
						OnXMSetProgress("");
					}
					if (OnShowFrmXMProgress != null)
					{
						OnShowFrmXMProgress(false);
					}
				}
			}
		}

		/// <summary>
		/// Returns the text of the first child with that name, or null when there is none; the
		/// comparisons with "1" treat null as false.
		/// </summary>
		private static string XMField(XmlNode body, string strName)
		{
			XmlNode node = body.SelectSingleNode(strName);
			return node != null ? node.InnerText : null;
		}

		/// <summary>
		/// Returns the texts of all children with that name, in document order, or an empty list
		/// when there are none.
		/// </summary>
		private static ArrayList XMFields(XmlNode body, string strName)
		{
			ArrayList al = new ArrayList();
			foreach (XmlNode node in body.SelectNodes(strName))
			{
				al.Add(node.InnerText);
			}
			return al;
		}

		/// <summary>
		/// Runs the command named by the message's id and builds the answer in the same envelope:
		/// &lt;ret&gt; the method's result, &lt;out&gt; its out or ref string where it has one.
		/// </summary>
		private static string XMDoCommand(string strMsg, string strPeerIP)
		{
			string strId = "";
			int nRet = -1;
			// These defaults form the refusal answer: ret -1 with the refusal text in <out>.
			// Unknown ids keep it, because the default case changes nothing.
			string strOut = Resources.XMPCRequestMatch;
			bool bOut = true;
			try
			{
				// The id is cut out by text search before parsing, so a body that fails to parse
				// is still answered under its own id; a missing <id> throws and leaves the id
				// empty.
				int nIdStart = strMsg.IndexOf("<id>") + 4;
				strId = strMsg.Substring(nIdStart, strMsg.IndexOf("</id>") - nIdStart);
				XmlDocument doc = new XmlDocument();
				// With a null resolver, the parser loads no external DTDs or entities.
				doc.XmlResolver = null;
				// Drops the leading '0' and wraps the id and body in one root, so the text parses
				// as a single XML document.
				doc.LoadXml("<msg>" + strMsg.Substring(1) + "</msg>");
				XmlNode body = doc.SelectSingleNode("msg/body");
				string strIn = XMField(body, "in");
				// The first folder field is read for every command; cases 3 and 4 pass it by ref
				// and answer with the value that comes back.
				string strTmp = XMField(body, "folder");
				ArrayList al;
				// A non-numeric id throws here and gets the refusal answer.
				switch (int.Parse(strId))
				{
					case 2:
						al = XMFields(body, "folder");
						nRet = CXMFileManager.XMWinMobileFileStructure(ref al, XMField(body, "bFolder") == "1",
							XMField(body, "bFile") == "1", XMField(body, "bRecursive") == "1", out strOut);
						break;
					case 3: nRet = CXMFileManager.XMWinMobileCreateFolder(ref strTmp); strOut = strTmp; break;
					case 4: nRet = CXMFileManager.XMWinMobileDelFolder(ref strTmp); strOut = strTmp; break;
					case 5:
						strTmp = XMField(body, "file");
						nRet = CXMFileManager.XMWinMobileDelFile(ref strTmp);
						strOut = strTmp;
						break;
					case 6:
						strTmp = XMField(body, "src");
						string strDest = XMField(body, "dest");
						nRet = CXMFileManager.XMWinMobileRename(ref strTmp, ref strDest);
						strOut = strDest;
						break;
					case 7:
					case 8:
						CXMTCPSendFiles sendFiles = new CXMTCPSendFiles();
						sendFiles.StrIP = strPeerIP;
						sendFiles.NPort = int.Parse(XMField(body, "port"));
						sendFiles.StrDesiredPath = XMField(body, "path");
						// Command 7 lists files and command 8 lists folders; the send goes to the
						// address this message came from, at the port named in the body.
						sendFiles.ArrFiles.AddRange(XMFields(body, strId == "7" ? "file" : "folder"));
						EventWaitHandle ewh;
						if (strId == "7")
						{
							ewh = new AutoResetEvent(false);
							new Thread(new ParameterizedThreadStart(sendFiles.XMSendFileThread)).Start(ewh);
						}
						else
						{
							ewh = new ManualResetEvent(false);
							new Thread(new ParameterizedThreadStart(sendFiles.XMSendFolderThread)).Start(ewh);
						}
						// Holds back the answer until the handle given to the send thread is set:
						// an auto-reset event for 7, a manual-reset one for 8.
						ewh.WaitOne();
						// Ret is the list's count once the wait ends, and no <out> is sent.
						nRet = sendFiles.ArrFiles.Count;
						bOut = false;
						break;
					case 10: nRet = CXMInvokeDll.XMContactNoImgExport(out strOut); break;
					case 11: nRet = CXMInvokeDll.XMDelContactsFromOutlook(strIn); bOut = false; break;
					case 12: nRet = CXMInvokeDll.XMSendSMSFromMobile(strIn); bOut = false; break;
					case 13: nRet = CXMInvokeDll.XMDelAllContactFromOutlook(); bOut = false; break;
					case 14: nRet = CXMInvokeDll.XMXMGetSingleContactByOid(strIn, out strOut); break;
					case 15: nRet = CXMInvokeDll.XMInsertContactIntoOutlook(strIn, out strOut); break;
					case 16: nRet = CXMInvokeDll.XMContactsInsert2SIM(strIn, out strOut); break;
					case 17: nRet = CXMInvokeDll.XMUpdateContactsFromOutlook(ref strIn); strOut = strIn; break;
					case 18: nRet = CXMInvokeDll.XMUpdateContactsFromSIM(strIn); bOut = false; break;
					case 19: nRet = CXMInvokeDll.XMContactInfoExport(out strOut); break;
					case 20: nRet = CXMInvokeDll.XMPhoneBookFromSIMInfoExport(out strOut); break;
					case 21: nRet = CXMInvokeDll.XMBackupSMS(out strOut); break;
					case 22: nRet = CXMInvokeDll.XMDelContactsFromSIM(strIn); bOut = false; break;
					case 23: nRet = CXMInvokeDll.XMExportCalendar(out strOut); break;
					case 24: nRet = CXMInvokeDll.XMExportTask(out strOut); break;
					case 25: nRet = CXMInvokeDll.XMDeleteSMS(strIn); bOut = false; break;
					case 26: nRet = CXMInvokeDll.XMImportSMS(strIn); bOut = false; break;
					case 27: nRet = CXMInvokeDll.XMImportTask(strIn); bOut = false; break;
					case 28: nRet = CXMInvokeDll.XMImportCalendar(strIn); bOut = false; break;
					case 29: nRet = CXMInvokeDll.XMContactInfoImport(XMField(body, "clear") == "1", strIn); bOut = false; break;
					case 30: nRet = CXMInvokeDll.XMContactsImport2SIM(strIn); bOut = false; break;
					case 31: nRet = CXMInvokeDll.XMExportSMS(strIn, out strOut); break;
					case 32: nRet = CXMInvokeDll.XMDelAllContactsFromSIM(); bOut = false; break;
					case 33: nRet = CXMInvokeDll.XMDeviceInfoEx(out strOut); break;
					case 34: nRet = CXMInvokeDll.XMListApplications(out strOut); break;
					case 35: nRet = CXMInvokeDll.XMUninstallApplication(strIn); bOut = false; break;
					case 36: nRet = CXMInvokeDll.XMGetAllRingtone(out strOut); break;
					case 37: nRet = CXMInvokeDll.XMSetWallPaper(strIn); bOut = false; break;
					case 38: nRet = CXMInvokeDll.XMSetRingtones(strIn); bOut = false; break;
					default: break;
				}
			}
			catch
			{
				// Any exception, even one thrown after a command began, replaces whatever was set
				// with the refusal answer.
				nRet = -1;
				strOut = Resources.XMPCRequestMatch;
				bOut = true;
			}
			string strBody = "<ret>" + nRet + "</ret>";
			if (bOut)
			{
				// Escaping turns <, >, &, quotes and apostrophes into entities, so returned text
				// can't break the envelope.
				strBody += "<out>" + SecurityElement.Escape(strOut) + "</out>";
			}
			return string.Format("0<id>{0}</id><body>{1}</body>", SecurityElement.Escape(strId), strBody);
		}

		/// <summary>
		/// 文件大小转为文本, for example 512 gives "512B" and 1536 gives "1.5KB".
		/// </summary>
		public static string XMFileSize2String(long nSize)
		{
			// The thresholds are binary. The format keeps at most one decimal and drops a zero
			// one, so 1048576 gives "1MB" and 1500000 gives "1.4MB".
			if (nSize < 1024)
			{
				return nSize + "B";
			}
			if (nSize < 1024 * 1024)
			{
				return string.Format("{0:0.#}KB", nSize / 1024.0);
			}
			if (nSize < 1024 * 1024 * 1024)
			{
				return string.Format("{0:0.#}MB", nSize / (1024.0 * 1024));
			}
			return string.Format("{0:0.#}GB", nSize / (1024.0 * 1024 * 1024));
		}

		/// <summary>
		/// Returns the path, or when a file is there the first free "name(n).ext" beside it.
		/// </summary>
		public static string XMNameFileUniquely(string strPath)
		{
			int nPosDot = strPath.LastIndexOf('.');
			// A dot counts as an extension only when it follows the last separator, so C:\a.b\file
			// becomes C:\a.b\file(1).
			bool bExt = nPosDot > strPath.LastIndexOfAny(new char[] { '\\', '/' });
			string strBase = bExt ? strPath.Substring(0, nPosDot) : strPath;
			string strExt = bExt ? strPath.Substring(nPosDot) : "";
			// Each try is rebuilt from the base name: if tune.mp3 is taken, it tries tune(1).mp3,
			// then tune(2).mp3, never tune(1)(2).mp3.
			for (int i = 1; File.Exists(strPath); i++)
			{
				strPath = strBase + "(" + i + ")" + strExt;
			}
			return strPath;
		}

		/// <summary>
		/// Connects, sends the text and closes. Like XMUDPSend it fails silently.
		/// </summary>
		public static void XMSendMsg(string strIP, string strMsg, int nPort)
		{
			try
			{
				Socket s = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
				s.Connect(new IPEndPoint(IPAddress.Parse(strIP), nPort));
				// The text is sent as UTF-8 with no length prefix or terminator added.
				byte[] msg = Encoding.UTF8.GetBytes(strMsg);
				s.Send(msg);
				s.Shutdown(SocketShutdown.Both);
				s.Close();
			}
			catch
			{
			}
		}
	}
}
