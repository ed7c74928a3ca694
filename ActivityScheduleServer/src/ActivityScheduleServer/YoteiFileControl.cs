/*
 * Keeps a fixed-size in-memory table of schedule entries and writes it to a CSV file from a
 * background thread. mPrepare sizes the table and starts a loop that, about once a second, copies
 * the table under the data lock when a save is pending and then writes the copy under the
 * file-save lock, optionally writing or removing an MD5 side file. mInitialize_LoadFile replaces
 * the table from an existing CSV, and mInitialize_SaveFile points later saves at a file that may
 * be created. Both of these, and Dispose, first pause the loop and force any pending save with
 * retries. mGetAndSetYoteiData reads and optionally replaces one entry by its 1-based number and
 * marks the table for saving.
 */
using System;
using System.Text;
using System.IO;
using System.Threading;
using Lorrabex.Tools;
using ExtServerLib.Tools;
using ActivitySchedule.Yotei;


namespace ActivityScheduleServer
{
	internal class YoteiFileControl : IYoteiFileControl, IDisposable
	{
		///------------------------------------------------------
		///<summary>保存試行回数</summary>
		private const int iRETRY_NUM_FORCE_SAVE = 3;
		/// <summary>
		/// Target of every save; stays empty until an initialize method sets it, and a snapshot
		/// taken with an empty path is dropped without writing.
		/// </summary>
		private string strYoteiCsvFile;
		/// <summary>
		/// Entry count fixed by mPrepare; it bounds the numbers mGetAndSetYoteiData accepts and the
		/// rows _mCsvToYoteiDataList reads.
		/// </summary>
		private int iYoteiDataNum;
		/// <summary>
		/// Live table guarded by mrDataLock; index i holds entry number i+1.
		/// </summary>
		private YoteiData[] ydYoteiDataList;
		/// <summary>
		/// True only after a successful load or save-target setup; while false, mGetAndSetYoteiData
		/// returns 2 and mCheckStatus reports not prepared.
		/// </summary>
		private bool bInitialized;
		private bool bCreateMD5File;
		/// <summary>
		/// Set by each write and by mInitialize_SaveFile, cleared when the loop takes its snapshot,
		/// and set again when that save fails so the next pass retries.
		/// </summary>
		private volatile bool bRequiredSaving;
		/// <summary>
		/// Lets _mSaveOperation create a missing CSV; only mInitialize_SaveFile sets it to true.
		/// </summary>
		private volatile bool bAllowCreateFile;
		/// <summary>
		/// Outcome of the latest save attempt, reported by mCheckStatus.
		/// </summary>
		private volatile bool bDataSaveFailed;
		/// <summary>
		/// Pause handshake: _mForceSaveFile raises this and waits for the loop to answer through
		/// bPausedSaveLoop, so its own saves do not run alongside a loop pass.
		/// </summary>
		private volatile bool bRequirePauseSaveLoop;
		private volatile bool bPausedSaveLoop;
		/// <summary>
		/// Checked only at the end of each loop pass, so the thread stops after finishing its
		/// current save and sleep.
		/// </summary>
		private bool bForceFinishFlag;

		private Thread threadSaveThread;
		/// <summary>
		/// Both managers are held through MemoryResourceAutoLock scopes: mrDataLock covers the
		/// table and settings, mrFileSaveLock covers file access; mInitialize_LoadFile nests data
		/// inside file, while _mSaveOperation takes them one after the other.
		/// </summary>
		private ExtServerLib.Tools.MemoryResourceManager mrFileSaveLock;
		private ExtServerLib.Tools.MemoryResourceManager mrDataLock;
		private ILogingTool Log;
		private bool bDisposed;
		//
		#region [ Constructors ]
		public YoteiFileControl()
		{
			strYoteiCsvFile = "";
			iYoteiDataNum = 0;
			ydYoteiDataList = null;
			bInitialized = false;
			bCreateMD5File = false;
			bRequiredSaving = false;
			bAllowCreateFile = false;
			bDataSaveFailed = false;
			bRequirePauseSaveLoop = false;
			bPausedSaveLoop = false;
			bForceFinishFlag = false;
			threadSaveThread = null;
			mrFileSaveLock = new ExtServerLib.Tools.MemoryResourceManager(1);
			mrDataLock = new ExtServerLib.Tools.MemoryResourceManager(1);
			Log = null;
		}

		public void Dispose()
		{
			Dispose(true);
		}

		protected virtual void Dispose(bool bDisposing)
		{
			if (bDisposed) return;
			//
			if (bDisposing)
			{
				// マネージ リソースの破棄
				if (this._mForceSaveFile() != 0)
				{
					if (Log != null)
					{
						Log.mOutputLog(LogingSpace.enOut3, "予定データCSVファイルの書き込みに失敗-> 最新のデータが反映されない可能性があります");
					}
				}
				if (threadSaveThread != null)
				{
					// Join can wait up to about a second, because the loop sees the flag only
					// after its one-second sleep.
					bForceFinishFlag = true;
					threadSaveThread.Join();
					threadSaveThread = null;
					bForceFinishFlag = false;
				}
				ydYoteiDataList = null;
				Log = null;
				mrFileSaveLock = null;
				mrDataLock = null;
			}
			bDisposed = true;
		}
		#endregion
		//
		#region [ Static methods ]
		private static YoteiData[] _mCsvToYoteiDataList(string strCsvData, int iYoteiDataNum, ref string strOutErrorMessage)
		{
			// Builds exactly iYoteiDataNum entries from rows 1..N: column 1 number, 2 name, 3
			// plate side, 5 to 7 the three text fields; null plus a message is returned on a
			// malformed CSV or a non-numeric number.
			TextDataRecords tdrRecords = new TextDataRecords();
			if (TextDataRecordTools.mGetTextDataRecordFromCSVText2(strCsvData, tdrRecords) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mCsvToYoteiDataList mGetTextDataRecordFromCSVText Error.");
				strOutErrorMessage = "予定データCSVファイルの読み込みに失敗-> CSVデータの構成に失敗";
				return null;
			}
			bool bDataError = false;
			YoteiData[] ydRetYoteiDataList = new YoteiData[iYoteiDataNum];
			for (int i = 0; i < iYoteiDataNum; i++)
			{
				ydRetYoteiDataList[i] = new YoteiData();
				// An empty number cell leaves the entry numbered -1; non-numeric text aborts the
				// whole load.
				int iNo = -1;
				string strNo = tdrRecords.mGetDataNode(1, i+1);
				if (strNo != "")
				{
					if (!Int32.TryParse(strNo, out iNo))
					{
						Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mCsvToYoteiDataList TryParse Error.");
						bDataError = true;
						break;
					}
				}
				ydRetYoteiDataList[i].mSetNo(iNo);
				ydRetYoteiDataList[i].mSetNamae(tdrRecords.mGetDataNode(2, i+1));
				// Only "SHOW" in any letter case, such as "show", gives SideA; every other value,
				// including an empty cell, gives SideB.
				if (tdrRecords.mGetDataNode(3, i+1).ToUpperInvariant() == "SHOW")
				{
					ydRetYoteiDataList[i].mSetNamaePlateSide(NamaePlateSide.SideA);
				}
				else
				{
					ydRetYoteiDataList[i].mSetNamaePlateSide(NamaePlateSide.SideB);
				}
				ydRetYoteiDataList[i].mSetYotei(tdrRecords.mGetDataNode(5, i+1));
				ydRetYoteiDataList[i].mSetJikoku(tdrRecords.mGetDataNode(6, i+1));
				ydRetYoteiDataList[i].mSetBikou(tdrRecords.mGetDataNode(7, i+1));
			}
			if (bDataError)
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mCsvToYoteiDataList Create Data failure.");
				strOutErrorMessage = "予定データCSVファイルの読み込みに失敗-> CSVデータの内容が不正です";
				return null;
			}
			else
			{
				return ydRetYoteiDataList;
			}
		}

		private static YoteiData[] _mLoadFile(FileStream fs, int iYoteiDataNum, ref string strOutErrorMessage)
		{
			string strData = "";
			StreamReader sr = null;
			try
			{
				fs.Seek(0, SeekOrigin.Begin);
				// leaveOpen is true, so disposing the reader here leaves the caller's stream open;
				// the caller disposes it.
				sr = new StreamReader(fs, Encoding.UTF8, false, 131072, true);
				strData = sr.ReadToEnd();
			}
			catch (Exception e)
			{
				Debug.mWriteComment(Debug.enSpace.Debug, "YoteiFileControl._mLoadFile Reading error. -> " + e.Message);
				strOutErrorMessage = "予定データCSVファイルの読み込みに失敗-> " + e.Message;
				return null;
			}
			finally
			{
				if (sr != null)
				{
					sr.Dispose();
				}
			}

			//
			return _mCsvToYoteiDataList(strData, iYoteiDataNum, ref strOutErrorMessage);
		}

		private static string _mYoteiDataToCsv(YoteiData[] ydInYoteiDataList)
		{
			// One record per entry with index i+1 and seven columns; columns 3 and 4 always hold
			// opposite words, SideA writing SHOW then HIDE and any other side HIDE then SHOW. An
			// encoder failure returns "", which _mSaveFile treats as an error.
			TextDataRecords tdrRecords = new TextDataRecords();
			TextDataFields tdiFields= null;
			TextDataNode tdeNo = null;
			TextDataNode tdeNamae = null;
			TextDataNode tdeShow = null;
			TextDataNode tdeHide = null;
			TextDataNode tdeYotei= null;
			TextDataNode tdeJikoku = null;
			TextDataNode tdeBikou = null;
			for (int i = 0; i < ydInYoteiDataList.Length; i++)
			{
				YoteiData ydItem = ydInYoteiDataList[i];

				tdeNo = new TextDataNode();
				tdeNo.mSetData(1, ydItem.mGetNo().ToString());

				tdeNamae = new TextDataNode();
				tdeNamae.mSetData(2, ydItem.mGetNamae());

				NamaePlateSide side = ydItem.mGetNamaePlateSide();
				tdeShow = new TextDataNode();
				tdeHide = new TextDataNode();
				if (side == NamaePlateSide.SideA)
				{
					tdeShow.mSetData(3, "SHOW");
					tdeHide.mSetData(4, "HIDE");
				}
				else
				{
					tdeShow.mSetData(3, "HIDE");
					tdeHide.mSetData(4, "SHOW");
				}

				tdeYotei = new TextDataNode();
				tdeYotei.mSetData(5, ydItem.mGetYotei());

				tdeJikoku = new TextDataNode();
				tdeJikoku.mSetData(6, ydItem.mGetJikoku());

				tdeBikou = new TextDataNode();
				tdeBikou.mSetData(7, ydItem.mGetBikou());

				tdiFields = new TextDataFields();
				tdiFields.iIndex = i + 1;
				tdiFields.mAddDataNode(tdeNo);
				tdiFields.mAddDataNode(tdeNamae);
				tdiFields.mAddDataNode(tdeShow);
				tdiFields.mAddDataNode(tdeHide);
				tdiFields.mAddDataNode(tdeYotei);
				tdiFields.mAddDataNode(tdeJikoku);
				tdiFields.mAddDataNode(tdeBikou);
				// Nodes and records are sorted by index so the CSV columns and rows follow number
				// order.
				tdiFields.mSortDataNode();
				tdrRecords.mAddDataFields(tdiFields);
			}
			tdrRecords.mSortDataFields();
			//
			string strEncodedText = "";
			if (TextDataRecordTools.mGetCSVTextFromTextDataRecord(
				tdrRecords, 7,
				ydInYoteiDataList.Length, ref strEncodedText) != 0)
			{
				Debug.mWriteComment(Debug.enSpace.Debug, "YoteiFileControl._mYoteiDataToCsv error.");
				return "";
			}

			return strEncodedText;
		}

		private static int _mSaveFile(
			FileStream fs, bool bCreateMD5File, string strDataFilePath,
			YoteiData[] ydInYoteiDataList, ref string strOutErrorMessage)
		{
			// Overwrites from the start of the already-open stream, then hashes that same stream
			// for the MD5 step.
			string strData = _mYoteiDataToCsv(ydInYoteiDataList);
			if (strData == "")
			{
				Debug.mWriteComment(Debug.enSpace.Debug, "YoteiFileControl._mSaveFile _mYoteiDataToCsv error.");
				strOutErrorMessage = "予定データCSVファイルが指定されていません";
				return 1;
			}

			//
			byte[] byteData = null;
			byteData = Encoding.UTF8.GetBytes(strData);
			if (byteData != null)
			{
				try
				{
					fs.Seek(0, SeekOrigin.Begin);
					fs.Write(byteData, 0, byteData.Length);
					// Truncates bytes left over from a longer earlier file, e.g. a 500-byte file
					// rewritten with 420 bytes ends at 420.
					fs.SetLength(byteData.Length);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mSaveFile fs operation error. ->" + e.Message);
					strOutErrorMessage = "予定データCSVファイルの書き込みに失敗-> " + e.Message;
					byteData = null;
					return 1;
				}
				byteData = null;
			}
			else
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mSaveFile byteEncodedText is null.");
				strOutErrorMessage = "予定データCSVファイルの書き込みに失敗-> テキストのエンコードに失敗";
				return 1;
			}

			// MD5
			if (_mCreateAndDeleteMD5File(bCreateMD5File, fs,
										strDataFilePath, ref strOutErrorMessage) != 0)
			{
				return 1;
			}
			//
			return 0;
		}

		private static int _mCreateAndDeleteMD5File(
			bool bCreateMD5File, FileStream fsData, string strDataFilePath,
			ref string strOutErrorMessage)
		{
			bool bIsError = false;
			// The side file sits next to the data file, e.g. "C:\d\y.csv" gives
			// "C:\d\y.csv.md5.txt".
			string strMD5FilePath = strDataFilePath + ".md5.txt";
			if (bCreateMD5File)
			{
				FileStream fsMD5HashText = null;
				try
				{
					// The data write left the position at the end, so the hash would cover nothing
					// without this rewind.
					fsData.Seek(0, SeekOrigin.Begin);
					string strMD5HashHexString = MP.mGetStreamHashMD5HexString(fsData);
					byte[] byteHashText = null;
					byteHashText = Encoding.ASCII.GetBytes(strMD5HashHexString);
					// FileMode.Create replaces any earlier hash, and SetLength trims it to the new
					// text.
					fsMD5HashText = new FileStream(strMD5FilePath,
													FileMode.Create,
													FileAccess.ReadWrite, FileShare.None);
					fsMD5HashText.Write(byteHashText, 0, byteHashText.Length);
					fsMD5HashText.SetLength(byteHashText.Length);
				}
				catch (Exception e)
				{
					strOutErrorMessage = e.Message;
					Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mCreateAndDeleteMD5File A MD5 file is not written. -> " + e.Message);
					bIsError = true;
				}
				finally
				{
					if (fsMD5HashText != null)
					{
						fsMD5HashText.Close();
						fsMD5HashText.Dispose();
						fsMD5HashText = null;
					}
				}
			}
			else
			{
				// MD5作成OFFの時には残っているMD5ファイルを削除する。
				if (MP.mGetIsFileExists(strMD5FilePath))
				{
					try
					{
						FileInfo fiFileInfo = new FileInfo(strMD5FilePath);
						fiFileInfo.Delete();
					}
					catch (Exception e)
					{
						strOutErrorMessage = "MD5ハッシュファイルが存在します。手動で削除してください。-> " + strMD5FilePath; 
						Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mCreateAndDeleteMD5File settings specified to not create hash, nevertheless a strMD5FilePath is exist. -> " + e.Message);
						bIsError = true;
					}
					finally
					{
					}
				}
			}

			if (bIsError)
			{
				return 1;
			}
			else
			{
				return 0;
			}
		}

		private static int _mOpenFile(string strDataFilePath, bool bCreateFileWhenNotExist, ref FileStream fsOut)
		{
			// Returns 0 and an exclusive read-write stream, 1 for a path that is not rooted, 2 for
			// a missing or unopenable file, or RETURN_ARGUMENT_ERROR when fsOut is already set.
			if (fsOut != null)
			{
				Debug.mWriteComment(Debug.enSpace.Warning, "YoteiFileControl._mOpenFile fsOut is not null.");
				return Resources.RETURN_ARGUMENT_ERROR;
			}

			//
			if (!FilePath.mGetIsRootedPath(strDataFilePath))
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mOpenFile strInToteiCsvFile is not path.");
				return 1;
			}

			FileStream fsNew = null;
			if (!MP.mGetIsFileExists(strDataFilePath))
			{
				if (bCreateFileWhenNotExist)
				{
					//指定されたパスにファイルがない場合は作る
					try
					{
						// OpenOrCreate also copes with the file appearing between the existence
						// check and this open.
						fsNew = new FileStream(strDataFilePath,
												FileMode.OpenOrCreate,
												FileAccess.ReadWrite, FileShare.None);
					}
					catch (Exception e)
					{
						Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mOpenFile fsFileStream is not open. (1) ->" + e.Message);
						return 2;
					}
				}
				else
				{
					// 無い
					return 2;
				}
			}
			else
			{
				try
				{
					fsNew = new FileStream(strDataFilePath, FileMode.Open, FileAccess.ReadWrite,
											FileShare.None);
				}
				catch (Exception e)
				{
					Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mOpenFile fsFileStream is not open. (2) ->" + e.Message);
					return 2;
				}
			}

			fsOut = fsNew;
			return 0;
		}
		#endregion
		//
		#region [ Thread methods ]
		//
		///<summary>保存処理</summary>
		private int _mSaveOperation()
		{
			//
			bool bAllowCreateFile = false;	// ファイル(予定CSV)が存在してない場合の作成を許可するので
			string strCsvFilePath = "";
			bool bIsCreateMD5File = false;
			YoteiData[] ydYoteiList = null;

			// Each entry is copied through the YoteiData copy constructor while the data lock is
			// held, so the slow file write does not block mGetAndSetYoteiData; a change made
			// during the write sets bRequiredSaving again and is saved on the next pass.
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrDataLock))
			{
				// 保存対象のデータをローカル変数に移す
				if (bRequiredSaving)
				{
					// The field is copied into the same-named local above, and the open below uses
					// that local.
					if (this.bAllowCreateFile)
					{
						bAllowCreateFile = true;
					}
					bRequiredSaving = false;
					//
					strCsvFilePath = strYoteiCsvFile;
					if (strCsvFilePath == "")
					{
						// ありえない状態である
						bDataSaveFailed = false;
						return 0;
					}
					ydYoteiList = new YoteiData[ydYoteiDataList.Length];
					for (int i = 0; i < ydYoteiList.Length; i++)
					{
						ydYoteiList[i] = new YoteiData(ydYoteiDataList[i]);
					}
					bIsCreateMD5File = bCreateMD5File;
				}
				else
				{
					// 保存要求されていない
					return 0;
				}
			}

			//
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrFileSaveLock))
			{
				// Each failure sets bRequiredSaving again so the loop retries about once a second,
				// and bDataSaveFailed stays true until a save succeeds.
				string strErrorMessage = "";
				FileStream fsFileStream = null;
				if (_mOpenFile(strCsvFilePath, bAllowCreateFile, ref fsFileStream) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mSaveOperation _mOpenFile is error.");
					Log.mOutputLog(LogingSpace.enOut3, "予定データCSVファイルが開けません。");
					bDataSaveFailed = true;
					bRequiredSaving = true;	// 保存できなかった要求は次回やり直す
					return 1;
				}
				//
				if (_mSaveFile(
						fsFileStream, bIsCreateMD5File, strCsvFilePath, 
						ydYoteiList, ref strErrorMessage) != 0)
				{
					Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl._mSaveOperation _mSaveFile is error.");
					Log.mOutputLog(LogingSpace.enOut3, strErrorMessage);
					bDataSaveFailed = true;
					bRequiredSaving = true;	// 保存できなかった要求は次回やり直す
					fsFileStream.Dispose();
					fsFileStream = null;
					return 1;
				}
				fsFileStream.Dispose();
				fsFileStream = null;
			}
			//
			bDataSaveFailed = false;
			//
			return 0;
		}

		private void _mSavingLoop()
		{
			// Runs on the thread started by mPrepare; a requested pause parks the loop in 50 ms
			// steps before the next save attempt.
			do
			{
				if (bRequirePauseSaveLoop)
				{
					bPausedSaveLoop = true;
					while (bRequirePauseSaveLoop)
					{
						Thread.Sleep(50);
					}
					bPausedSaveLoop = false;
				}

				this._mSaveOperation();
				Thread.Sleep(1000);

			} while (!bForceFinishFlag);
		}
		#endregion
		//
		#region [ Methods ]
		private int _mForceSaveFile()
		{
			// With no save thread the wait is skipped; otherwise it lasts until the loop reaches
			// its pause check.
			bRequirePauseSaveLoop = true;
			while (!bPausedSaveLoop && threadSaveThread != null)
			{
				Thread.Sleep(50);
			}
			//		
			bool bSuccessed = false;
			// Up to three attempts one second apart; _mSaveOperation returns 0 when nothing is
			// pending, so an idle table succeeds on the first try.
			for (int i = 0; i < iRETRY_NUM_FORCE_SAVE; i++)
			{
				// Create permission survives only while a save is still pending, so once a save
				// succeeds later saves cannot create the file.
				bAllowCreateFile = bAllowCreateFile && bRequiredSaving;	// 作成許可は保存されていない要求にだけ残す
				if (_mSaveOperation() == 0)
				{
					bSuccessed = true;
					break;
				}
				System.Threading.Thread.Sleep(1000);
			}
			// Releases the loop whether or not the save succeeded.
			bRequirePauseSaveLoop = false;
			if (bSuccessed)
			{
				return 0;
			}
			else
			{
				Log.mOutputLog(LogingSpace.enOut3, "予定データCSVファイルを保存することができませんでした。データが失われた可能性があります。");
				return 1;
			}
		}
		#endregion
		//
		#region [ Public methods ]
		public int mPrepare(int iInYoteiNum, ILogingTool InLog)
		{
			//
			if (iInYoteiNum <= 0)
			{
				Debug.mWriteComment(Debug.enSpace.Warning, "YoteiFileControl.mPrepare iYoteiNum is error.");
				return Resources.RETURN_ARGUMENT_ERROR;
			}
			if (InLog == null)
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mPrepare InLog is null.");
				return Resources.RETURN_ARGUMENT_ERROR;
			}
			//
			ydYoteiDataList = null;
			// Numbers entries 1..N, e.g. N=3 gives 1, 2, 3, then starts the save loop; the other
			// methods use the Log and table set here.
			iYoteiDataNum = iInYoteiNum;
			this.Log = InLog;
			ydYoteiDataList = new YoteiData[iInYoteiNum];
			for (int i = 0; i < iInYoteiNum; i++)
			{
				ydYoteiDataList[i] = new YoteiData();
				ydYoteiDataList[i].mSetNo(i + 1);
			}

			//
			threadSaveThread = new Thread(new ThreadStart(this._mSavingLoop));
			threadSaveThread.Name = "data saving thread";
			threadSaveThread.Start();
			//
			return 0;
		}

		public int mSetCreateMD5File(bool bInCreateMD5File)
		{
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrDataLock))
			{
				// Applies from the next snapshot taken by the save loop.
				bCreateMD5File = bInCreateMD5File;
			}
			return 0;
		}

		public int mInitialize_LoadFile(string strInYoteiCsvFile, bool bInCreateMD5File)
		{
			if (strInYoteiCsvFile == "")
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mInitialize_LoadFile strInYoteiCsvFile is error.");
				return 1;
			}

			//
			this._mForceSaveFile();	//保存してたら保存できてない保存要求があったら保存を強制しろ

			//
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrFileSaveLock))
			{
				// bInitialized is cleared before the open and is set again only after a successful
				// load.
				string strErrorMessage = "";
				//
				bInitialized = false;
				//
				using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrDataLock))
				{
					bCreateMD5File = bInCreateMD5File;
					strYoteiCsvFile = strInYoteiCsvFile;
					//
					FileStream fsfStream = null;
					// Opened without create permission, so a missing file fails with 1.
					if (_mOpenFile(strYoteiCsvFile, false, ref fsfStream) != 0)
					{
						Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mInitialize_LoadFile _mOpenFile is error.");
						return 1;
					}
					//
					YoteiData[] yoteiList = _mLoadFile(fsfStream, iYoteiDataNum, ref strErrorMessage);
					fsfStream.Dispose();
					fsfStream = null;
					if (yoteiList == null)
					{
						Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mInitialize_LoadFile _mLoadFile is error.");
						Log.mOutputLog(LogingSpace.enOut3, strErrorMessage);
						return 1;
					}
					// No save is marked pending, so the loaded table reaches the file only after
					// the next change.
					ydYoteiDataList = yoteiList;
				}
				bInitialized = true;
			}
			//
			return 0;
		}

		public int mInitialize_SaveFile(string strInYoteiCsvFile, bool bInCreateMD5File)
		{
			if (strInYoteiCsvFile == "")
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mInitialize_SaveFile strInYoteiCsvFile is error.");
				return 1;
			}

			//
			this._mForceSaveFile();	//保存してたら保存できてない保存要求があったら保存を強制しろ

            // The save loop writes the current table to the new path within about a second,
            // creating the file if it is missing.
            bInitialized = false;
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrDataLock))
			{
				bCreateMD5File = bInCreateMD5File;
				strYoteiCsvFile = strInYoteiCsvFile;
				bRequiredSaving = true;
				bAllowCreateFile = true;
			}
			//
			bInitialized = true;
			return 0;
		}

		// DBオープン：データベースCSVがあれば読み込み、以降はリアルタイムCSVへ保存する
		public int mLoadYoteiData(string strInYoteiDatabaseCsvFile, string strInYoteiRealtimeCsvFile, bool bInCreateMD5File)
		{
			// If the database file exists but fails to load, 1 is returned and the realtime target
			// is left unset; if it is absent, the current table is saved as it is.
			if (MP.mGetIsFileExists(strInYoteiDatabaseCsvFile))
			{
				if (mInitialize_LoadFile(strInYoteiDatabaseCsvFile, bInCreateMD5File) != 0)
				{
					return 1;
				}
			}
			return mInitialize_SaveFile(strInYoteiRealtimeCsvFile, bInCreateMD5File);
		}

		public int mCheckStatus()
		{
			// The not-prepared check comes first, so an uninitialized object never reports a save
			// error.
			if (!bInitialized)
			{
				return Resources.RETURN_ACTIVITYSCHEDULE_FILE_NOT_PREPARED;
			}
			if (bDataSaveFailed)
			{
				return Resources.RETURN_ACTIVITYSCHEDULE_FILE_SAVE_ERROR;
			}
			return 0;
		}

		public int mGetAndSetYoteiData(int iYoteiNo, bool bReadOnly, YoteiData ydInNewYotei, ref YoteiData ydOutCurrentYotei)
		{
			// Numbers are 1-based; with N=10, values 1..10 are valid and number 10 maps to index
			// 9.
			if( ( iYoteiNo < 1 )
				|| ( iYoteiDataNum < iYoteiNo ) )
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mGetAndSetYoteiData iYoteiNo is error.");
				return 1;
			}

			if( ( ( bReadOnly == false )
					&& ( ydInNewYotei == null ) ) )
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mGetAndSetYoteiData ydInNewYotei is null.");
				return 1;
			}
			//
			if (ydOutCurrentYotei != null)
			{
				Debug.mWriteComment(Debug.enSpace.App, "YoteiFileControl.mGetAndSetYoteiData ydOutCurrentYotei is not null.");
				return 1;
			}
			//
			if (bInitialized != true)
			{
				return 2;
			}
			//
			using (new ExtServerLib.Tools.MemoryResourceAutoLock(mrDataLock))
			{
				ydOutCurrentYotei = new YoteiData(ydYoteiDataList[iYoteiNo - 1]);
				if (bReadOnly == false)
				{
					ydYoteiDataList[iYoteiNo - 1].mCopy(ydInNewYotei);
					// Same rule as in _mForceSaveFile: permission to create the file stays only
					// while an earlier save is still pending.
					bAllowCreateFile = bAllowCreateFile && bRequiredSaving;	// 作成許可は保存されていない要求にだけ残す
					bRequiredSaving = true;
				}
			}
			//
			return 0;
		}
		#endregion
	}
}
