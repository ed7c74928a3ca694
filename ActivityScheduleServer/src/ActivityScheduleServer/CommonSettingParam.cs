/*
 * Holds the schedule server's settings and converts them to and from XML. CommonSettingParam keeps
 * the general options (auto start and its hour, start message, hash-file flag, CSV path) and owns
 * one MediaServerSettingParam holding mode, address, port and the auth user list. mGetXmlElement
 * writes a version attribute, a Settings element and a Server element with one User child per
 * user. mSetFromXmlElement checks that version, resets everything to defaults and reads the same
 * layout back.
 */
using System;
using System.IO;
using System.Xml;
using Lorrabex.Tools.XMLToolsAdv;
using ActivitySchedule;

namespace ActivityScheduleServer
{
	// 行動予定サーバーの設定（XMLで保存する）
	class CommonSettingParam
	{
		/// <summary>
		/// Element and attribute names shared by the writer and the reader; both must use the same
		/// names for a saved file to load back.
		/// </summary>
		static class XmlId
		{
			static public string VersionID = "version";
			/// <summary>
			/// Version marker written on save and required on load.
			/// </summary>
			static public string Version_01 = "YoteiServerSettings01";

			static public string ParamsName = "Settings";
			static public string auto_start = "auto_start";
			static public string auto_start_hour = "auto_start_hour";
			static public string show_message_on_start = "show_message_on_start";
			static public string create_md5_hash_file = "create_md5_hash_file";
			static public string csv_file_path = "csv_file_path";

			static public string ServerName = "Server";
			static public string server_mode = "server_mode";
			static public string server_address = "server_address";
			static public string server_port = "server_port";

			static public string UserName = "User";
			static public string user_name = "user_name";
			static public string user_hash = "user_hash";
		}

		// 予定データCSVファイルの既定のファイル名
		public const string strDEFAULT_CSV_FILE_NAME = "ActivitySchedule.csv";

		/// <summary>
		/// Defaults are set in mInitialize, which both the constructor and mSetFromXmlElement call.
		/// </summary>
		bool bAutoStart;
		int iAutoStartHour;
		bool bShowMessageOnStart;
		bool bCreateMD5HashFile;
		string strCsvFilePath;
		MediaServerSettingParam ServerSettingParam;

		public CommonSettingParam()
		{
			mInitialize();
		}

		public void mInitialize()
		{
			bAutoStart = false;
			iAutoStartHour = 10;
			bShowMessageOnStart = false;
			bCreateMD5HashFile = false;
			// The default CSV path is the server's app-data folder joined with
			// strDEFAULT_CSV_FILE_NAME.
			strCsvFilePath = Path.Combine(CommonPath.mGetActivityScheduleServerAppDataFolderPath(), strDEFAULT_CSV_FILE_NAME);
			// A fresh MediaServerSettingParam replaces any earlier one, so a reset also empties
			// the user list.
			ServerSettingParam = new MediaServerSettingParam();
		}

		/// <summary>
		/// The hour is handed back as stored; neither this method nor mSetAutoStart checks its
		/// range.
		/// </summary>
		public void mGetAutoStart(ref bool bOutAutoStart, ref int iOutHour)
		{
			bOutAutoStart = bAutoStart;
			iOutHour = iAutoStartHour;
		}

		public void mSetAutoStart(bool bInAutoStart, int iInHour)
		{
			bAutoStart = bInAutoStart;
			iAutoStartHour = iInHour;
		}

		public bool mGetShowMessageOnStart()
		{
			return bShowMessageOnStart;
		}

		public void mSetShowMessageOnStart(bool bInShowMessageOnStart)
		{
			bShowMessageOnStart = bInShowMessageOnStart;
		}

		public bool mGetCreateMD5HashFile()
		{
			return bCreateMD5HashFile;
		}

		public void mSetCreateMD5HashFile(bool bInCreateMD5HashFile)
		{
			bCreateMD5HashFile = bInCreateMD5HashFile;
		}

		public string mGetCsvFilePath()
		{
			return strCsvFilePath;
		}

		public void mSetCsvPath(string strInCsvFilePath)
		{
			strCsvFilePath = strInCsvFilePath;
		}

		public MediaServerSettingParam mGetServerSettingParam()
		{
			// Returns the held object itself, so changes made through it alter these settings
			// without any call to mSetServerSettingParam.
			return ServerSettingParam;
		}

		public void mSetServerSettingParam(MediaServerSettingParam InServerSettingParam)
		{
			// Stores the reference as given. It must be non-null, because mGetXmlElement calls
			// into it.
			ServerSettingParam = InServerSettingParam;
		}

		public int mGetXmlElement(XmlDocument DocHdr, XmlElement OutElem)
		{
			// The version goes on the element passed in, which is the element the loader checks.
			XMLWrite.mAddAttribute(DocHdr, OutElem, XmlId.VersionID, XmlId.Version_01);

			XmlElement Elem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ParamsName);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.auto_start, bAutoStart);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.auto_start_hour, iAutoStartHour);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.show_message_on_start, bShowMessageOnStart);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.create_md5_hash_file, bCreateMD5HashFile);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.csv_file_path, strCsvFilePath);

			// These starting values are overwritten by mGetServerParams.
			MediaServerMode msMode = MediaServerMode.Off;
			string strAddress = "";
			int iPort = -1;
			ServerSettingParam.mGetServerParams(ref msMode, ref strAddress, ref iPort);
			// Elem now points at the Server element, so the User elements below become its
			// children, which matches where the loader looks for them.
			Elem = XMLWrite.mAddChildElement(DocHdr, OutElem, XmlId.ServerName);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.server_mode, (int)msMode);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.server_address, strAddress);
			XMLWrite.mAddAttribute(DocHdr, Elem, XmlId.server_port, iPort);

			int iCount = 0;
			string[] strarrUserNames = null;
			string[] strarrHashes = null;
			ServerSettingParam.mGetAuthParams(ref iCount, ref strarrUserNames, ref strarrHashes);
			// Names and hashes pair up by index, and iCount is the length of the name array.
			for (int i = 0; i < iCount; i++)
			{
				XmlElement UserElem = XMLWrite.mAddChildElement(DocHdr, Elem, XmlId.UserName);
				XMLWrite.mAddAttribute(DocHdr, UserElem, XmlId.user_name, strarrUserNames[i]);
				XMLWrite.mAddAttribute(DocHdr, UserElem, XmlId.user_hash, strarrHashes[i]);
			}
			return (0);
		}

		public int mSetFromXmlElement(XmlElement InElem)
		{
			string strVersion = XMLRead.mGetXMLAttValue(InElem, XmlId.VersionID, "");
			// A missing attribute reads as "" and also fails this check, so a file with another
			// version throws before any field changes.
			if (strVersion != XmlId.Version_01)
			{
				throw (new XmlDataVersionException("CommonSettingParam : バージョンが異なります"));
			}
			// Resetting first means anything absent from the file takes its default instead of
			// keeping an earlier value.
			mInitialize();
			// Children are matched by name and unknown names are skipped. A second Settings or
			// Server element overwrites what the first one set.
			for (XmlElement Elem = XMLRead.mGetFirstChild(InElem); Elem != null; Elem = XMLRead.mGetNextSibling(Elem))
			{
				string strParamName = XMLRead.mGetXMLElementName(Elem);
				if (strParamName == XmlId.ParamsName)
				{
					// Each read passes the current default as the fallback, so a missing attribute
					// leaves that default in place.
					bAutoStart = XMLRead.mGetXMLAttValue(Elem, XmlId.auto_start, bAutoStart);
					iAutoStartHour = XMLRead.mGetXMLAttValue(Elem, XmlId.auto_start_hour, iAutoStartHour);
					bShowMessageOnStart = XMLRead.mGetXMLAttValue(Elem, XmlId.show_message_on_start, bShowMessageOnStart);
					bCreateMD5HashFile = XMLRead.mGetXMLAttValue(Elem, XmlId.create_md5_hash_file, bCreateMD5HashFile);
					strCsvFilePath = XMLRead.mGetXMLAttValue(Elem, XmlId.csv_file_path, strCsvFilePath);
				}
				else if (strParamName == XmlId.ServerName)
				{
					// A missing mode falls back to NetworkMode, a missing address to "" and a
					// missing port to iDEFAULT_SERVER_PORT.
					MediaServerMode msMode = (MediaServerMode)XMLRead.mGetXMLAttValue(Elem, XmlId.server_mode, (int)MediaServerMode.NetworkMode);
					string strAddress = XMLRead.mGetXMLAttValue(Elem, XmlId.server_address, "");
					int iPort = XMLRead.mGetXMLAttValue(Elem, XmlId.server_port, MediaServerSettingParam.iDEFAULT_SERVER_PORT);
					ServerSettingParam.mSetServerParams(msMode, strAddress, iPort);

					var UserNames = new System.Collections.Generic.List<string>();
					var Hashes = new System.Collections.Generic.List<string>();
					// Each child of Server adds one name and one hash, using "" where an attribute
					// is missing, so the two lists always grow together.
					for (XmlElement UserElem = XMLRead.mGetFirstChild(Elem); UserElem != null; UserElem = XMLRead.mGetNextSibling(UserElem))
					{
						UserNames.Add(XMLRead.mGetXMLAttValue(UserElem, XmlId.user_name, ""));
						Hashes.Add(XMLRead.mGetXMLAttValue(UserElem, XmlId.user_hash, ""));
					}
					ServerSettingParam.mSetAuthParams(UserNames.Count, UserNames.ToArray(), Hashes.ToArray());
				}
			}
			return (0);
		}
	}

	// メディアサーバーの設定（動作モード・アドレス・ポート・認証ユーザー）
	class MediaServerSettingParam
	{
		/// <summary>
		/// Port used by the constructor and by the loader when a Server element has no port
		/// attribute.
		/// </summary>
		public const int iDEFAULT_SERVER_PORT = 7545;

		MediaServerMode msServerMode;
		string strServerAddress;
		int iServerPort;
		string[] strarrAuthUserNames;
		string[] strarrAuthHashes;

		public MediaServerSettingParam()
		{
			// 設定画面はローカルモードを表示しないので、既定はこのPCのアドレスでのネットワークモード
			msServerMode = MediaServerMode.NetworkMode;
			strServerAddress = "127.0.0.1";
			iServerPort = iDEFAULT_SERVER_PORT;
			// Empty arrays rather than null, so mGetAuthParams can read Length and Clone on a
			// fresh object.
			strarrAuthUserNames = new string[0];
			strarrAuthHashes = new string[0];
		}

		public void mGetServerParams(ref MediaServerMode msOutMode, ref string strOutAddress, ref int iOutPort)
		{
			msOutMode = msServerMode;
			strOutAddress = strServerAddress;
			iOutPort = iServerPort;
		}

		public void mSetServerParams(MediaServerMode msInMode, string strInAddress, int iInPort)
		{
			msServerMode = msInMode;
			strServerAddress = strInAddress;
			iServerPort = iInPort;
		}

		public void mGetAuthParams(ref int iOutCount, ref string[] strarrOutUserNames, ref string[] strarrOutHashes)
		{
			iOutCount = strarrAuthUserNames.Length;
			// Clones are handed out, so the caller cannot change the stored arrays; sharing the
			// string elements is harmless because strings are immutable.
			strarrOutUserNames = (string[])strarrAuthUserNames.Clone();
			strarrOutHashes = (string[])strarrAuthHashes.Clone();
		}

		// 0件の場合は配列がnull
		public void mSetAuthParams(int iInCount, string[] strarrInUserNames, string[] strarrInHashes)
		{
			// New arrays sized by iInCount replace the old ones; a negative count throws
			// OverflowException when the arrays are created.
			strarrAuthUserNames = new string[iInCount];
			strarrAuthHashes = new string[iInCount];
			// With a count of 0 the inputs are never read, so null arrays are accepted. Otherwise
			// each input must hold at least iInCount items, or Array.Copy throws.
			if (iInCount > 0)
			{
				Array.Copy(strarrInUserNames, strarrAuthUserNames, iInCount);
				Array.Copy(strarrInHashes, strarrAuthHashes, iInCount);
			}
		}
	}
}
