/*
 * Saves and loads one YoteiData record through a target held by YoteiDataSaveManager, which is
 * either a CSV-file target or a server target. Callers call mPrepare first so the log reaches each
 * target created later, then pick a target with one of the mSetDataTarget methods, then call
 * mSaveYoteiData or mLoadYoteiData. Both routes end in mGetAndSetData, where a flag says whether
 * to write. The CSV target keeps the record as one six-field row, opens the file with no sharing,
 * reads the stored record back out and, when writing, overwrites the file in place. Results are
 * int codes: 0 for success, 1 for a read or write failure with a user message, 2 for a missing
 * folder and 128 for a bad call state.
 */
using System;
using System.IO;
using System.Text;
using Lorrabex.Tools;
using ExtServerLib.Tools;
using ActivitySchedule.Yotei;

namespace ActivitySchedule.Yotei
{
	class YoteiDataSaveManager
	{
		//// data target mode
		private YoteiDataTarget ydtDataTarget = YoteiDataTarget.FromCsvFile;

		// data target object
		private IYoteiDataTarget iydtDataTarget = null;

		private ILogingTool Log = null;
		private bool bDisposed = false;
		public YoteiDataSaveManager()
		{
		}
		public void Dispose()
		{
			Dispose(true);
		}
		/// <summary>
		/// bDisposed makes repeated calls do nothing, and only the bDisposing branch releases the
		/// target.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
			if( bDisposed ) return;
			if( bDisposing )
			{
				if( iydtDataTarget != null )
				{
					iydtDataTarget.Dispose();
					iydtDataTarget = null;
				}
				Log = null;
			}
			bDisposed = true;
		}
		/// <summary>
		/// Stores the log that later target creation hands on; a target built before this call
		/// keeps the log it was given then.
		/// </summary>
		public int mPrepare(ILogingTool InLog)
		{
			Log = InLog;
			return 0;
		}
		/// <summary>
		/// Disposes any earlier target before building the new one, so only one target is live at a
		/// time. The path is only stored here; it is checked when data is read or written.
		/// </summary>
		public int mSetDataTarget_CsvFile(string strInCsvFilePath)
		{
			if (iydtDataTarget != null)
			{
				iydtDataTarget.Dispose();
				iydtDataTarget = null;
			}
			YoteiDataTargetFromCsvFile _iydt = new YoteiDataTargetFromCsvFile();
			_iydt.mPrepare(Log);
			_iydt.mSetParameter(strInCsvFilePath);
			iydtDataTarget = _iydt;
			return 0;
		}
		/// <summary>
		/// Follows the same replace-and-dispose sequence as the CSV variant, passing the name,
		/// server, source and credentials to the server target.
		/// </summary>
		public int mSetDataTarget_Server(string strInExtName, string strInServer, string strInSourceName, WebCredentialInfo wciInCredencialInfo)
		{
			if (iydtDataTarget != null)
			{
				iydtDataTarget.Dispose();
				iydtDataTarget = null;
			}
			YoteiDataTargetFromServer _iydt = new YoteiDataTargetFromServer();
			_iydt.mPrepare(Log);
			_iydt.mSetPatrameters(strInExtName, strInServer, strInSourceName, wciInCredencialInfo);
			iydtDataTarget = _iydt;
			return 0;
		}
		/// <summary>
		/// Writes ydInData and returns the record that was stored before the write in ydOutOldData.
		/// ydOutOldData must come in as null, because the CSV target rejects a non-null one with
		/// 128.
		/// </summary>
		public int mSaveYoteiData(YoteiData ydInData, ref YoteiData ydOutOldData, ref string strMessage)
		{
			if (iydtDataTarget == null)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataSaveManager.mSaveYoteiData iydtDataTarget is null.");
				return 128;
			}

			return iydtDataTarget.mGetAndSetData(true, ydInData, ref ydOutOldData, ref strMessage);
		}
		/// <summary>
		/// Builds a record that carries only the number and asks the target for a read without a
		/// write. With the CSV target, if the file does not exist yet, this record is written as
		/// the new file content and then read back, so the first load creates the file.
		/// </summary>
		public int mLoadYoteiData(int iNo, ref YoteiData ydOutData, ref string strMessage)
		{
			if (iydtDataTarget == null)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataSaveManager.mLoadYoteiData iydtDataTarget is null.");
				return 128;
			}
			YoteiData _ydNo = new YoteiData();
			_ydNo.mSetNo(iNo);
			return iydtDataTarget.mGetAndSetData(false, _ydNo, ref ydOutData, ref strMessage);
		}
	}

	/// <summary>
	/// ydReceivedYoteiData holds the last record parsed from the file and ydSendYoteiData the last
	/// record written; callers receive new YoteiData objects built from them.
	/// </summary>
	class YoteiDataTargetFromCsvFile : IYoteiDataTarget, IDisposable
	{
		/// <summary>
		/// Byte limit for an existing file; a negative value turns the check off.
		/// </summary>
		private int iFILE_MAXDATASIZE = 10000;
		private bool bDisposed = false;
		private string strCsvFilePath = "";
		private YoteiData ydReceivedYoteiData = new YoteiData();
		private YoteiData ydSendYoteiData = new YoteiData();
		private ILogingTool Log = null;
		public YoteiDataTargetFromCsvFile()
		{
		}
		public void Dispose()
		{
			Dispose(true);
		}
		protected virtual void Dispose(bool bDisposing)
		{
			if( bDisposed ) return;
			if( bDisposing )
			{
				ydReceivedYoteiData = null;
				ydSendYoteiData = null;
				Log = null;
			}
			bDisposed = true;
		}
		/// <summary>
		/// Reads the whole stream as UTF-8 from the start, parses it into records and maps fields 1
		/// to 6 onto a YoteiData that is copied into ydReceivedYoteiData.
		/// </summary>
		private int _mLoadCsvFile(FileStream strmFile, ref string strOutMessage)
		{
			if (strmFile == null)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadCsvFile strmFile is null.");
				return 128;
			}
			Encoding _encUtf8 = Encoding.GetEncoding("utf-8");
			string _strTextData = "";
			StreamReader _srReader = null;
			try
			{
				// Rewinding is needed because after a save on the same open stream the position
				// sits at the end of the written bytes.
				strmFile.Seek(0, SeekOrigin.Begin);
				// The last argument keeps the FileStream open when the reader is closed, since the
				// caller still writes to it or closes it afterwards.
				_srReader = new StreamReader(strmFile, _encUtf8, false, 1024, true);
				_strTextData = _srReader.ReadToEnd();
			}
			catch (Exception _expt)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadCsvFile Reading error. -> " + _expt.Message);
				strOutMessage = "ファイル読み込み失敗 (CSV形式のファイルが正しくありません)";
				return 1;
			}
			finally
			{
				if (_srReader != null)
				{
					_srReader.Close();
					_srReader.Dispose();
				}
			}

			// 文字列からレコードを生成する。
			TextDataRecords _tdrRecordsRead = new TextDataRecords();
			if (TextDataRecordTools.mGetTextDataRecordFromCSVText2(_strTextData, _tdrRecordsRead) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadCsvFile Record Creating error.");
				strOutMessage = "ファイル読み込み失敗 (CSV形式のファイルが正しくありません)";
				return 1;
			}

			int _iNo = 0;
			// A non-numeric or empty number leaves 0.
			int.TryParse(_tdrRecordsRead.mGetDataNode(1, 1), out _iNo);
			// Only a value equal to "show", ignoring case, at (2, 3) gives SideA; anything else,
			// including "hide", gives SideB. This matches the save side, which writes SHOW into
			// node 2 of field 3 for SideA.
			NamaePlateSide _nsNamaePlateSide = NamaePlateSide.SideB;
			if (_tdrRecordsRead.mGetDataNode(2, 3).ToLowerInvariant() == "show")
			{
				_nsNamaePlateSide = NamaePlateSide.SideA;
			}

			YoteiData _ydRead = new YoteiData();
			_ydRead.mSetNo(_iNo);
			_ydRead.mSetNamae(_tdrRecordsRead.mGetDataNode(1, 2)); ;
			_ydRead.mSetNamaePlateSide(_nsNamaePlateSide);
			_ydRead.mSetYotei(_tdrRecordsRead.mGetDataNode(1, 4));
			_ydRead.mSetJikoku(_tdrRecordsRead.mGetDataNode(1, 5));
			_ydRead.mSetBikou(_tdrRecordsRead.mGetDataNode(1, 6));
			ydReceivedYoteiData.mCopy(_ydRead);

			return 0;
		}
		/// <summary>
		/// Builds one record of six fields, each field index matching the column read in
		/// _mLoadCsvFile, turns it into CSV text and overwrites the stream with its UTF-8 bytes.
		/// </summary>
		private int _mSaveCsvFile(FileStream strmFile, YoteiData InYotei, ref string strOutMessage)
		{
			if (strmFile == null)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mSaveCsvFile strmFile is null.");
				return 128;
			}

			// ファイルにデータを保存する。
			TextDataRecords _tdrRecordToWrite = new TextDataRecords();

			TextDataFields _tdfIndexToWrite = new TextDataFields();
			_tdfIndexToWrite.iIndex = 1;
			TextDataFields _tdfNamaeToWrite = new TextDataFields();
			_tdfNamaeToWrite.iIndex = 2;
			TextDataFields _tdfNamaePlateSideToWrite = new TextDataFields();
			_tdfNamaePlateSideToWrite.iIndex = 3;
			TextDataFields _tdfYoteiToWrite = new TextDataFields();
			_tdfYoteiToWrite.iIndex = 4;
			TextDataFields _tdfJikokuToWrite = new TextDataFields();
			_tdfJikokuToWrite.iIndex = 5;
			TextDataFields _tdfBikouToWrite = new TextDataFields();
			_tdfBikouToWrite.iIndex = 6;

			TextDataNode _tdndIndexNodeNoToWrite = new TextDataNode() { iIndex = 1, strTextData = InYotei.mGetNo().ToString() };
			_tdfIndexToWrite.mAddDataNode(_tdndIndexNodeNoToWrite);

			TextDataNode _tdndNamaeNodeToWrite = new TextDataNode();
			_tdndNamaeNodeToWrite.iIndex = 1;
			_tdndNamaeNodeToWrite.strTextData = InYotei.mGetNamae();
			_tdfNamaeToWrite.mAddDataNode(_tdndNamaeNodeToWrite);

			// Field 3 gets two nodes that are always opposite: SideB writes SHOW then HIDE, and
			// SideA writes HIDE then SHOW.
			string _strNamaePlateTo = "HIDE";
			string _strNamaePlateFrom = "HIDE";
			if (InYotei.mGetNamaePlateSide() == NamaePlateSide.SideB)
			{
				_strNamaePlateTo = "SHOW";
			}
			else
			{
				_strNamaePlateFrom = "SHOW";
			}
			TextDataNode _tdndNamaePlateNodeToWrite1 = new TextDataNode();
			_tdndNamaePlateNodeToWrite1.iIndex = 1;
			_tdndNamaePlateNodeToWrite1.strTextData = _strNamaePlateTo;
			_tdfNamaePlateSideToWrite.mAddDataNode(_tdndNamaePlateNodeToWrite1);
			TextDataNode _tdndNamaePlateNodeToWrite2 = new TextDataNode();
			_tdndNamaePlateNodeToWrite2.iIndex = 2;
			_tdndNamaePlateNodeToWrite2.strTextData = _strNamaePlateFrom;
			_tdfNamaePlateSideToWrite.mAddDataNode(_tdndNamaePlateNodeToWrite2);

			TextDataNode _tdndYoteiNodeToWrite = new TextDataNode();
			_tdndYoteiNodeToWrite.iIndex = 1;
			_tdndYoteiNodeToWrite.strTextData = InYotei.mGetYotei();
			_tdfYoteiToWrite.mAddDataNode(_tdndYoteiNodeToWrite);

			TextDataNode _tdndJikokuNodeToWrite = new TextDataNode();
			_tdndJikokuNodeToWrite.iIndex = 1;
			_tdndJikokuNodeToWrite.strTextData = InYotei.mGetJikoku();
			_tdfJikokuToWrite.mAddDataNode(_tdndJikokuNodeToWrite);

			TextDataNode _tdndBikouNodeToWrite = new TextDataNode();
			_tdndBikouNodeToWrite.iIndex = 1;
			_tdndBikouNodeToWrite.strTextData = InYotei.mGetBikou();
			_tdfBikouToWrite.mAddDataNode(_tdndBikouNodeToWrite);

			_tdrRecordToWrite.mAddDataFields(_tdfIndexToWrite);
			_tdrRecordToWrite.mAddDataFields(_tdfNamaeToWrite);
			_tdrRecordToWrite.mAddDataFields(_tdfNamaePlateSideToWrite);
			_tdrRecordToWrite.mAddDataFields(_tdfYoteiToWrite);
			_tdrRecordToWrite.mAddDataFields(_tdfJikokuToWrite);
			_tdrRecordToWrite.mAddDataFields(_tdfBikouToWrite);
			_tdrRecordToWrite.mSortDataFields();
			Encoding _encUtf8 = Encoding.GetEncoding("utf-8");
			string _strCSVText = "";
			if (TextDataRecordTools.mGetCSVTextFromTextDataRecord(_tdrRecordToWrite, 2, 6, ref _strCSVText) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mSaveCsvFile mGetCSVTextFromTextDataRecord failed.");
				strOutMessage = "CSVテキストを生成できませんでした。";
				return 1;
			}
			byte[] _bytFileData = null;
			_bytFileData = _encUtf8.GetBytes(_strCSVText);
			if (_bytFileData != null)
			{
				try
				{
					// Writing from the start and then setting the length to the byte count drops
					// any tail left by longer earlier content; for example, 300 old bytes
					// overwritten with 250 leave a 250-byte file.
					strmFile.Seek(0, SeekOrigin.Begin);
					strmFile.Write(_bytFileData, 0, _bytFileData.Length);
					strmFile.SetLength(_bytFileData.Length);
				}
				catch (Exception _expt)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mSaveCsvFile strmFile.Write is error. ->" + _expt.Message);
					strOutMessage = "CSVファイルを書き込みむことができませんでした。";
					return 1;
				}
			}
			// The record counts as sent only after the bytes have reached the stream.
			ydSendYoteiData.mCopy(InYotei);
			return 0;
		}
		/// <summary>
		/// OutYotei must arrive null. A missing file is created with CreateNew, which fails if the
		/// file appeared in the meantime; InYotei is written and then read back. An existing file
		/// is size-checked, read, and rewritten only when bSetOrNot is true. The stream is closed
		/// before any failure code is returned, and for an existing file OutYotei is set whenever
		/// the read succeeded, even if the later save fails.
		/// </summary>
		private int _mLoadAndSaveFile(bool bSetOrNot, YoteiData InYotei, ref YoteiData OutYotei, ref string strOutMessage)
		{
			if (OutYotei != null)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile OutYotei is not null.");
				return 128;
			}
			string _strPath = strCsvFilePath;
			if (string.IsNullOrEmpty(_strPath))
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile strPath is empty.");
				return 128;
			}
			if (MP.mGetIsFileExists(_strPath) == false)
			{
				FileStream _fsFileStream = null;
				try
				{
					_fsFileStream = new FileStream(_strPath, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.None);
				}
				catch (Exception _expt)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile fsFileStream is not open. ->" + _expt.Message);
					strOutMessage = "CSVファイルを開けません。-> " + _strPath;
					return 1;
				}
				// For a new file the returned record is the one just written, parsed again from
				// the file, so OutYotei is InYotei after a CSV round trip.
				int _iResult = _mSaveCsvFile(_fsFileStream, InYotei, ref strOutMessage);
				int _iResultLoad = 0;
				if (_iResult == 0)
				{
					// ファイルから読み込む。
					_iResultLoad = _mLoadCsvFile(_fsFileStream, ref strOutMessage);
					if (_iResultLoad == 0)
					{
						OutYotei = new YoteiData(ydReceivedYoteiData);
					}
				}
				_fsFileStream.Close();
				_fsFileStream.Dispose();
				_fsFileStream = null;

				// A read failure is reported ahead of a save failure; the read runs only after a
				// successful save, so both codes are never nonzero together.
				if (_iResultLoad != 0)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile _mLoadCsvFile failed. (NC)");
					return 1;
				}
				if (_iResult != 0)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile _mSaveCsvFile failed. (NC)");
					return 1;
				}
			}
			else
			{
				FileStream _fsFileStream = null;
				try
				{
					_fsFileStream = new FileStream(_strPath, FileMode.Open, FileAccess.ReadWrite, FileShare.None);
				}
				catch (Exception _expt)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile fsFileStream is not open. ->" + _expt.Message);
					strOutMessage = "CSVファイルを開けません。-> " + _strPath;
					return 1;
				}
				// -1 marks an unknown length; in that case the size check is skipped and reading
				// goes ahead.
				long _uiFileSize = -1;
				try
				{
					_uiFileSize = _fsFileStream.Length;
				}
				catch (Exception)
				{
				}
				if (_uiFileSize != -1)
				{
					// Example: with the limit at 10000, a 12000-byte file is refused with code 1
					// and a message naming both sizes, before anything is read.
					if ((iFILE_MAXDATASIZE >= 0) && (_uiFileSize > iFILE_MAXDATASIZE))
					{
						Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile file size is over. -> " + _uiFileSize.ToString() + "[byte]");
						strOutMessage = "ファイルサイズが大きすぎます(" + _uiFileSize.ToString() + ">" + iFILE_MAXDATASIZE.ToString() + "byte [" + _strPath + "]";
						_fsFileStream.Close();
						_fsFileStream.Dispose();
						return 1;
					}
				}
				// ファイルから読み込む。
				int _iResultLoad = _mLoadCsvFile(_fsFileStream, ref strOutMessage);
				if (_iResultLoad == 0)
				{
					OutYotei = new YoteiData(ydReceivedYoteiData);
				}
				// The save runs only after a successful read, so a file that cannot be parsed is
				// left untouched and not overwritten.
				int _iResult = 0;
				if (_iResultLoad == 0)
				{
					if (bSetOrNot)
					{
						_iResult = _mSaveCsvFile(_fsFileStream, InYotei, ref strOutMessage);
					}
				}
				_fsFileStream.Close();
				_fsFileStream.Dispose();
				_fsFileStream = null;

				if (_iResult != 0)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile _mSaveCsvFile failed.");
					return 1;
				}
				if (_iResultLoad != 0)
				{
					Debug.mWriteComment(Debug.enSpace.Warning, "YoteiDataTargetFromCsvFile._mLoadAndSaveFile _mLoadCsvFile failed.");
					return 1;
				}
			}
			return 0;
		}

		//// method
		public int mPrepare(ILogingTool InLog)
		{
			Log = InLog;
			return 0;
		}
		public int mSetParameter(string strInCsvFilePath)
		{
			strCsvFilePath = strInCsvFilePath;
			return 0;
		}
		/// <summary>
		/// Entry point from the manager. The path must contain a directory part (if it is empty,
		/// the call returns 128), and that folder must already exist (if it is missing, the call
		/// returns 2 with a message); the folder is not created here.
		/// </summary>
		public int mGetAndSetData(bool bSetOrNot, YoteiData InYotei, ref YoteiData OutYotei, ref string strOutMessage)
		{
			string _strPath = strCsvFilePath;
			string _strDir = FilePath.mGetDirectoryPathFromFilePath(_strPath);
			if (_strDir == "")
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile.mGetAndSetData strCsvFilePath error.");
				return 128;
			}
			if (FileControl.mGetIsDirectoryExists(_strDir) == false)
			{
				Debug.mWriteComment(Debug.enSpace.Error, "YoteiDataTargetFromCsvFile.mGetAndSetData directory dir not found.");
				strOutMessage = "CSV保存先のフォルダが存在しません。[ " + _strDir + " ]";
				return 2;
			}
			int _iResult = _mLoadAndSaveFile(bSetOrNot, InYotei, ref OutYotei, ref strOutMessage);
			return _iResult;
		}
	}
}
