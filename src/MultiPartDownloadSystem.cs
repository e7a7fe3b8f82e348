/*
 * Downloads files that were split into numbered part files, tracks each file's progress as an
 * Asset record, and rebuilds the file once every part is on disk. Each record is saved as JSON in
 * a ".multipart" file under persistentDataPath and reloaded on wake. Once per frame, Update sends
 * the next batch of part names to AssetsSystem. The success callback moves the parts into place
 * and advances each Asset through WAITING_ON_HEADER, ACQUIRING_PARTS and READY_TO_ASSEMBLE; a
 * failure enters ERROR and counts down to a retry. Assembly happens later, through
 * AssembleDownloadedAssets or a forced GetAssetStatus, and BreakIntoParts writes the part layout
 * that Asset reads back.
 */
using System.Collections.Generic;
using System.IO;
using System;
using Ionic.Zip;
using Rcs;

// Permits the downloading of pieces of files, which are reassembled after the final part has been downloaded.
public class MultiPartDownloadSystem : AppSingleton<MultiPartDownloadSystem>
{
	/// <summary>
	/// Keyed by Asset.FileName; each entry is written to its own "&lt;key&gt;.multipart" file by
	/// SaveAssetInfos.
	/// </summary>
	private Dictionary<string, Asset> m_assets = new Dictionary<string, Asset>();
	private string m_assetInfoPath;
	/// <summary>
	/// Summed at load from the FinalFileSize of assets whose final file exists; DeleteAsset
	/// subtracts from it.
	/// </summary>
	private long m_totalAssetBytes;

	private bool m_infosLoaded  = false;
	/// <summary>
	/// Dirty flag set by OnAssetInfoChanged and CreateAssetInfo and cleared by SaveAssetInfos;
	/// Update saves whenever it is set.
	/// </summary>
	private bool m_infosChanged = false;

	// Download State.
	public enum AssetStatus
	{
		/// <summary>
		/// Coarse status returned by GetAssetStatus, which folds the finer Asset.State into these
		/// four values.
		/// </summary>
		NOT_REQUESTED,
		DOWNLOADING,
		READY,
		ERROR
	}

	/// <summary>
	/// System-wide state. m_state starts as UNINITIALIZED, the first member, and stays there until
	/// Init; only READY lets Update start a batch, so at most one batch is in flight at a time.
	/// </summary>
	public enum DownloadState
	{
		UNINITIALIZED,
		READY,
		DOWNLOADING,
		ERROR,
	}

	private DownloadState m_state;
	private bool m_permissionToDownload = true;
	private bool m_allDownloadsFinished = true;
	/// <summary>
	/// Seconds left before an ERROR state returns to READY; counted down in Update.
	/// </summary>
	private float m_errorRetry;
	/// <summary>
	/// Consecutive failed batches; reset to zero by OnPartsSuccess.
	/// </summary>
	private int m_errorCount;

	// Request Information.
	private List<string> m_downloadRequests = new List<string>();

	// Housekeeping.
	public const string k_downloadInfoPath = "";
	/// <summary>
	/// Budget for one batch. It is approximate because part sizes are estimated and the part that
	/// crosses the limit is still included.
	/// </summary>
	const int k_approxMaxBytesPerRequest = 512 * 1024;

	const int k_zeroPartRequestSize = 1000 * 512 ;  // When we are requesting the first part to determine how many other parts we need, we just
                                                    // get 512KB so we get the header info.  This is a difficult limit as if we don't get the header we'll hang forever.
	const int k_errorLongRetryThreshold = 5;
	/// <summary>
	/// From the fifth consecutive failure onward, retry delays are multiplied by this: a generic
	/// failure waits 300 seconds instead of 30.
	/// </summary>
	const float k_errorLongRetryFactor = 10.0f;
	const float k_assetNotFoundErrorRetryTime = 1800.0f;
	const float k_genericErrorRetryTime = 30.0f;

	/// <summary>
	/// Error codes; GetDownloadSizeBytes and GetFinalSizeBytes return the literal values -2 and -3,
	/// which match the last two.
	/// </summary>
	public const int k_returnError = -1;
	public const int k_returnAssetDoesntExist = -2;
	public const int k_returnAssetSizeUnknown = -3;

	/// <summary>
	/// Must be called before any download starts, since Update does nothing while the state is
	/// UNINITIALIZED.
	/// </summary>
	public void Init()
	{
		SetDownloadState(DownloadState.READY);
	}

	/// <summary>
	/// Runs only once. It parses every "*.multipart" file into an Asset and calls Update on it, so
	/// part files that arrived before the record was saved move the asset on.
	/// </summary>
	public void LoadAssetInfos()
	{
		if(!m_infosLoaded)
		{
			DirectoryInfo dir = new DirectoryInfo(UnityEngine.Application.persistentDataPath);
			FileInfo[] info = dir.GetFiles("*.multipart");
			m_totalAssetBytes = 0;
			for(int i = 0; i < info.Length; i++)
			{
				using(TextReader reader = File.OpenText(info[i].FullName))
				{
					string text = reader.ReadToEnd();
					// Files that fail to parse give an empty Maybe and are skipped.
					Maybe<Asset> asset = JsonUtils.ParseJsonFileFromBuffer<Asset>(text);
					if(asset.HasValue())
					{
						Asset assetInfo = asset.GetValue();
						m_assets[asset.GetValue().FileName] = assetInfo;
						assetInfo.Update();
						if(assetInfo.FinalFileExists()) m_totalAssetBytes += assetInfo.FinalFileSize;
					}

	                reader.Close();
				}
			}

			m_infosLoaded  = true;
			// Cleared after the loop, including any flag raised by the Asset.Update calls above.
			m_infosChanged = false;
		}
	}

	/// <summary>
	/// Rewrites the file of every asset in the dictionary, not only the changed ones; an existing
	/// file is deleted before it is written again.
	/// </summary>
	public void SaveAssetInfos()
	{
		if(m_infosChanged)
		{
			foreach (KeyValuePair<string, Asset> entry in m_assets)
			{
				var path = UnityEngine.Application.persistentDataPath + "/" + entry.Key + ".multipart";
				if(File.Exists(path)) File.Delete(path);

				using(TextWriter writer = File.CreateText(path))
				{
					string text = JsonUtils.SerialiseDataToJson(entry.Value);
					writer.Write(text);
	                writer.Close();
				}
			}
		}

		// Set even when nothing was saved, so a later LoadAssetInfos call will not read from disk.
		m_infosLoaded  = true;
		m_infosChanged = false;
	}

	public Asset GetAssetInfo(string in_fileName)
	{
		// Returns null for a name that has no record.
		return m_assets.GetValueOrDefault(in_fileName);
	}

	/// <summary>
	/// Registers a new asset in WAITING_ON_HEADER. It returns false and keeps the existing record,
	/// sizes and hash included, when the name is already known.
	/// </summary>
	public bool CreateAssetInfo(string in_fileName, long in_downloadSize, long in_finalSize, long in_hash, bool in_zipped)
	{
		var asset = GetAssetInfo(in_fileName);
		if(asset == null)
		{
			asset = new Asset(in_fileName, 
                              string.Empty,
                              string.Empty, 
                              in_downloadSize, 
                              in_finalSize, 
                              in_hash,
                              in_zipped);

			m_assets[in_fileName] = asset;
			// Lets a part 0 that is already on disk move the new record past the header stage
			// right away.
			asset.Update();
			m_infosChanged = true;
			return true;
		}

		return false;
	}

	public long GetAssetCreatedTime(string in_fileName)
	{
		var asset = m_assets.GetValueOrDefault(in_fileName);
		// The time is returned only for an asset that is COMPLETE with its final file present;
		// otherwise the result is -1.
		if( asset != null && asset.IsReady())
			return asset.CreatedTime;

		return -1;
	}

	/// <summary>
	/// First step of mark-and-sweep pruning: clear every count, let callers IncrementReferenceCount
	/// on the assets they use, then call RemoveAssetsWithZeroReferenceCount.
	/// </summary>
	public void ClearAssetReferenceCounts()
	{
		foreach (KeyValuePair<string, Asset> entry in m_assets)
		{
			entry.Value.ClearReferenceCount();
		}
	}

	public List<string> GetAssetsWithZeroReferenceCount()
	{
		// Names are collected first because DeleteAsset removes entries from m_assets, which
		// cannot happen while the dictionary is being enumerated.
		List<string> remove = new List<string>();

		foreach (KeyValuePair<string, Asset> entry in m_assets)
		{
			if(entry.Value.GetReferenceCount() == 0)
			{
				remove.Add( entry.Key );
			}
		}

		return remove;
	}


	public void RemoveAssets(List<string> in_remove)
	{
		for(int i = 0; i < in_remove.Count; i++)
		{
			DeleteAsset(in_remove[i]);
		}
	}

	// convenience function to remove all the assets that have not been marked as being used.
	public void RemoveAssetsWithZeroReferenceCount()
	{
		List<string> remove = GetAssetsWithZeroReferenceCount();
		RemoveAssets(remove);
	}

	/// <summary>
	/// Called by Asset whenever its state changes; the save happens on the next Update.
	/// </summary>
	public void OnAssetInfoChanged()
	{
		m_infosChanged = true;
	}

	public override void OnAwake()
	{
		m_assetInfoPath = UnityEngine.Application.persistentDataPath + k_downloadInfoPath;
		LoadAssetInfos();
	}
	
	override
	public void OnRelease()
	{
		// Writes any pending record changes before the singleton is released.
		SaveAssetInfos();
	}

	/// <summary>
	/// In DOWNLOADING nothing happens here; the state changes only when AssetsSystem calls
	/// OnPartsSuccess or OnPartsFail.
	/// </summary>
	void Update()
	{
		switch(m_state)
		{
			case DownloadState.READY:
				if(m_downloadRequests.Count > 0)
				{
					DownloadParts();
				}
				break;

			case DownloadState.ERROR:
				// A countdown of zero or less leaves the system in ERROR until RetryNow or another
				// caller changes it.
				if(m_errorRetry > 0.0f)
				{
					m_errorRetry -= Time.getDeltaTime(Time.Channel.APP);
	                if(m_errorRetry <= 0.0f)
					{
						m_errorRetry = 0.0f;
						// Back in READY, the next frame sends a new batch if requests remain.
						SetDownloadState(DownloadState.READY);
					}
				}
				break;
		}


		if(m_infosChanged)
		{
			SaveAssetInfos();
		}
	}

    public void ClearDownloadRequests()
    {
        m_downloadRequests.Clear();
    }

	/// <summary>
	/// Rejects duplicates and names without a record, so CreateAssetInfo must come first. It also
	/// rejects assets at READY_TO_ASSEMBLE or later in the State order; UNINITIALIZED and ERROR can
	/// still be queued.
	/// </summary>
	public bool AddDownloadRequest(string in_asset)
	{
		if(m_downloadRequests.Contains(in_asset))
		{
			return false;
		}

		var assetInfo = GetAssetInfo(in_asset);
		if(assetInfo == null)
		{
			return false;
		}

		if(assetInfo.CurrentState >= Asset.State.READY_TO_ASSEMBLE)
		{
			return false;
		}

		m_downloadRequests.Add(in_asset);
		return true;
	}

	/// <summary>
	/// When nothing is left to request, the state stays READY and no call is made.
	/// </summary>
	private void DownloadParts()
	{
		StringList parts = GetNextPartsToDownload(k_approxMaxBytesPerRequest);

		if(parts.Count > 0)
		{
			// Set before the call, so later frames do not start a second batch while this one is
			// pending.
			SetDownloadState(DownloadState.DOWNLOADING);
			AssetsSystem.GetInstance().DownloadNamedAssets
			(
				parts,
				OnPartsSuccess,
				OnPartsFail,
				OnPartsProgress
			);
		}
	}

	/// <summary>
	/// Walks the queue in order and gives each asset the budget still left. For example, with a
	/// budget of 524288, an asset waiting on its header adds part 0, counted as 512000; the next
	/// asset, with an estimate of 100000 per part, still adds one part, the total reaches 612000,
	/// and the loop stops.
	/// </summary>
	private StringList GetNextPartsToDownload( long in_maxBytes )
	{
		StringList parts = new StringList();
		long bytesRequested = 0;
		for(int i = 0; i < m_downloadRequests.Count; i++)
		{
			Asset request = GetAssetInfo(m_downloadRequests[i]);
			if(request != null)
			{
				long requested = request.AddPartRequests(parts, in_maxBytes - bytesRequested);
				if(requested < 0)
				{
					// An asset with nothing left to request leaves the queue; i-- keeps the next
					// entry from being skipped. A name with no record stays in the queue.
					m_downloadRequests.RemoveAt(i);
					i--;
				}
				else
				{
					bytesRequested += requested;
					if(bytesRequested > in_maxBytes)
					{
						break;
					}
				}
			}
		}

		return parts;
	}

	/// <summary>
	/// Assembles with no key, so parts are read as unencrypted, and each part is deleted once it
	/// has been copied.
	/// </summary>
	public void AssembleDownloadedAssets()
	{
		foreach(KeyValuePair<string, Asset> kvp in m_assets)
		{
			var assetInfo = kvp.Value;
			if(assetInfo.CurrentState == Asset.State.READY_TO_ASSEMBLE)
			{
				assetInfo.Assemble();
			}
		}
	}

	/// <summary>
	/// Keys are part file names such as "a.bin.3", and GetFileNameWithoutExtension turns that into
	/// the asset name "a.bin". Values are the paths where AssetsSystem stored the downloaded files.
	/// </summary>
	void OnPartsSuccess(StringDict in_assets)
	{
		foreach(KeyValuePair<string, string> pair in in_assets)
		{
			string base_file = Path.GetFileNameWithoutExtension(pair.Key);
			Asset partInfo = GetAssetInfo(base_file);
			if(partInfo == null)
			{
				// Parts for an unknown asset are left where AssetsSystem put them.
				continue;
			}

			if(File.Exists(partInfo.GetPartPath() + pair.Key))
			{
				// File.Move throws if the destination exists, so an older copy is removed first.
				File.Delete(partInfo.GetPartPath() + pair.Key);
			}
			File.Move(pair.Value, partInfo.GetPartPath() + pair.Key);
			// Moves the asset forward now that the part is on disk, for example from
			// WAITING_ON_HEADER to ACQUIRING_PARTS once part 0 arrives.
			partInfo.Update();
		}

		SaveAssetInfos();

		m_errorCount = 0;
		SetDownloadState(DownloadState.READY);
	}

	void OnPartsFail(StringList in_assetList, StringList in_assetsMissing, AssetsSystem.ErrorCode in_status, string in_message)
	{
		// Builds the message plus each missing name in parentheses, as in "msg (a.bin.2) ".
		m_errorString = in_message + " ";

		for(int i = 0; i < in_assetsMissing.Count; i++)
		{
			m_errorString += "(" + in_assetsMissing[i] + ") ";
		}

		// A missing asset waits 1800 seconds before retrying; any other failure waits 30.
		if(in_status == AssetsSystem.ErrorCode.ASSET_NOT_FOUND_BLOCKING || in_status == AssetsSystem.ErrorCode.ASSET_NOT_FOUND_NON_BLOCKING)
		{
			OnError(k_assetNotFoundErrorRetryTime);
		}
		else
		{
			OnError(k_genericErrorRetryTime);
		}
	}

    void OnPartsProgress(StringDict downloaded, StringList loading, double totalToDownload, double nowDownloaded)
    {

    }

	/// <summary>
	/// The count rises before the threshold check, so the fifth consecutive failure is the first
	/// one to use the long delay.
	/// </summary>
	void OnError(float in_retryTime)
	{
		SetDownloadState(DownloadState.ERROR);
		m_errorCount++;
		m_errorRetry = in_retryTime;
		if(m_errorCount >= k_errorLongRetryThreshold)
		{
			m_errorRetry *= k_errorLongRetryFactor;
		}
	}

	// For building MultiPart assets!
	public static bool BreakIntoParts(string in_file, string in_outputDir, int in_maxPartSize, string in_encryptionKey = null)
	{
		FileInfo fileInfo = new FileInfo(in_file);
		int fileLength = (int)fileInfo.Length;
		int partCount = ((fileLength-1)/(in_maxPartSize))+1;

		byte[] fullFile;
		using(FileStream fileStream = new FileStream(in_file, FileMode.Open))
		{
			using(BinaryReader reader = new BinaryReader(fileStream))
			{
				fullFile = reader.ReadBytes(fileLength);
				reader.Close();
			}
		}

		int start = 0;
		int end   = 0;
		for(int i=0; i < partCount; i ++)
		{
			start = end;
			end = UnityEngine.Mathf.Min(end + in_maxPartSize, fileLength);

			// Produces "<name>.<index>", the same name Asset.GetPartFileName asks the server for.
			var fileName = in_outputDir + "/" + Path.GetFileName(in_file) + "." + i;

			if(File.Exists(fileName)) File.Delete(fileName);
			using(var partStream = new FileStream(fileName, FileMode.CreateNew))
			{
				using (var writer = new BinaryWriter(partStream))
				{
                    if(i == 0) 
					{
					    // Only part 0 starts with the total length and the part count, each an
					    // Int32; ReadHeaderFromFirstPart reads them back as DownloadFileSize and
					    // PartCount.
					    writer.Write(fileLength);
						writer.Write(partCount);
					}

					// Every part then holds its start and end offsets. Part 0 therefore has a
					// 16-byte plain header and the other parts an 8-byte one, which are the
					// lengths BuildFinalFromParts skips before decrypting.
					writer.Write(start);
					writer.Write(end);

                    if (in_encryptionKey == null)
                    {
					    writer.Write(fullFile, start, end - start);
                    }
                    else
                    {
                        writer.Write(EncryptionUtils.Encrypt(fullFile, start, end - start, in_encryptionKey));                        
                    }
					writer.Close();
				}
			}
		}

		return true;
	}

	public string GetAssetInfoPath()
	{
		return m_assetInfoPath;
	}

	/// <summary>
	/// TOTAL serves as the result for an unknown name.
	/// </summary>
	public MultiPartDownloadSystem.Asset.State GetAssetState(string in_fileName)
	{
		var assetInfo = GetAssetInfo(in_fileName);
		if(assetInfo != null)
		{
			return assetInfo.CurrentState;
		}

		return Asset.State.TOTAL;
	}

	/// <summary>
	/// Returns -1 for an unknown name; otherwise the result comes from Asset.GetProgressFraction.
	/// </summary>
	public float GetProgressFractionForAsset(string in_fileName)
	{
		var assetInfo = GetAssetInfo(in_fileName);
		if(assetInfo == null)
		{
			return -1;
		}

		return assetInfo.GetProgressFraction();
    }

    public AssetStatus GetAssetStatus(string in_fileName, bool in_forceAssembly = false)
    {
		var assetInfo = GetAssetInfo(in_fileName);

		if(assetInfo == null)
		{
			return AssetStatus.NOT_REQUESTED;
		}

		// READY_TO_UNZIP has no case here, so it falls through to ERROR below.
		switch(assetInfo.CurrentState)
		{
			case Asset.State.UNINITIALIZED:
			case Asset.State.WAITING_ON_HEADER:
			case Asset.State.ACQUIRING_PARTS:
				return AssetStatus.DOWNLOADING;
				
            case Asset.State.READY_TO_ASSEMBLE:
                // A forced assembly uses no key, so it reads the parts as unencrypted.
                if (in_forceAssembly)
                {
                    if (assetInfo.Assemble())
                    {
                        return AssetStatus.READY;
                    }
                    else
                    {
                        return AssetStatus.ERROR;
                    }
                }
                else
                {
                    return AssetStatus.DOWNLOADING;
                }
			case Asset.State.COMPLETE:
				return assetInfo.FinalFileExists() ? AssetStatus.READY : AssetStatus.ERROR;
		
			case Asset.State.ERROR:
				return AssetStatus.ERROR;
		}
	
		return AssetStatus.ERROR;
	}

	public long GetDownloadSizeBytes(string in_fileName)
	{
		var assetInfo = GetAssetInfo(in_fileName);
		// -2 matches k_returnAssetDoesntExist.
		return assetInfo == null ? -2 : assetInfo.DownloadFileSize;
	}

	public long GetFinalSizeBytes(string in_fileName)
	{
		var assetInfo = GetAssetInfo(in_fileName);
		// -2 means there is no record, and -3 (k_returnAssetSizeUnknown) means the final size is
		// stored as -1.
		return assetInfo == null ? -2 : assetInfo.FinalFileSize == -1 ? -3 : assetInfo.FinalFileSize;
	}

	public bool DeleteAsset(string in_file)
	{
		var assetInfo = GetAssetInfo(in_file);
		if(assetInfo == null)
		{
			return false;
		}

		// Only assets that are ready subtract from the total, which counts only final files that
		// existed at load.
		if(assetInfo.IsReady() && assetInfo.FinalFileSize > 0)
		{
			m_totalAssetBytes -= assetInfo.FinalFileSize;
		}

		// Also deletes the record's info file. SaveAssetInfos writes only the assets still in the
		// dictionary, so the removed record is not written back.
		assetInfo.RemoveAllFiles();
		m_assets.Remove(in_file);
		return true;
	}

	public void SetDownloadPermission(bool in_permission)
	{
		m_permissionToDownload = in_permission;
	}

	public bool HasDownloadPermission()
	{
		return m_permissionToDownload;
	}

	public DownloadState GetDownloadState()
	{
		return m_state;
	}

	private void SetDownloadState(DownloadState in_state)
	{
		m_state = in_state;
	}

	public long GetTotalAssetBytes()
	{
		return m_totalAssetBytes;
	}

	/// <summary>
	/// Does nothing outside ERROR. Otherwise it shortens the countdown so READY returns within
	/// about a tenth of a second; m_errorCount is not reset.
	/// </summary>
	public void RetryNow()
	{
		if(m_state == DownloadState.ERROR)
		{
			m_errorRetry = 0.1f;
		}
	}

	/// <summary>
	/// Because of the Conditional attribute, calls to this method are compiled away unless
	/// MULTI_PART_DOWNLOAD_SYSTEM_DEBUG is defined. Each message shifts the lines up by one and
	/// goes into the last slot.
	/// </summary>
	[System.Diagnostics.Conditional("MULTI_PART_DOWNLOAD_SYSTEM_DEBUG")]
	public void AddConsoleMessage( string in_message )
	{
		for(int i = 0; i < m_consoleString.Length-1; i ++)
		{
			m_consoleString[i] = m_consoleString[i+1];
		}

		m_consoleString[m_consoleString.Length-1] = in_message + "\n";
	}

	[System.Diagnostics.Conditional("MULTI_PART_DOWNLOAD_SYSTEM_DEBUG")]
	public void ClearConsoleMessage()
	{
		for(int i = 0; i < m_consoleString.Length-1; i ++)
		{
			m_consoleString[i] = null;
		}
	}

	[System.Diagnostics.Conditional("MULTI_PART_DOWNLOAD_SYSTEM_DEBUG")]
	public void SetErrorMessage(string in_message)
	{
		m_errorString = in_message;
	}

	public const int k_consoleLines = 20;
	/// <summary>
	/// OnPartsFail sets this directly, whether or not the debug symbol is defined.
	/// </summary>
	private string m_errorString = string.Empty;
	private string[] m_consoleString = new string[k_consoleLines];

	/// <summary>
	/// Record for one split file; its public fields are what SaveAssetInfos serialises to JSON.
	/// </summary>
	public class Asset
	{
		/// <summary>
		/// Declaration order matters: AddDownloadRequest, EstimatePartSize, FindDownloadedParts and
		/// RemoveAllFiles compare states with &gt;= and &lt;=.
		/// </summary>
		public enum State
		{
			UNINITIALIZED = 0,// Not yet set.
			ERROR,			// Error during a download or assembly.
			WAITING_ON_HEADER,// Doesn't know how many parts it has yet due to the data stucture.
			ACQUIRING_PARTS,	// Now needs to collect blobs.
			READY_TO_ASSEMBLE,// All blobs downloaded; pending assembly.
			READY_TO_UNZIP,   // Assembled; pending unzip.
			COMPLETE,		// Everything acquired; finished.
			TOTAL			// End.
		}

		// State.
		public State CurrentState;

		// Structure.
		public string FileName;
		/// <summary>
		/// Valid only after the header is read, which also allocates DownloadedParts.
		/// </summary>
		public int PartCount;
		public long DownloadFileSize;		// note not every versin of the structure set these!
		public long FinalFileSize;			// ..
		// paths.
        public string PartPath;
        public string RebuildPath;
		/// <summary>
		/// One flag per part, true when its file was on disk at the last FindDownloadedParts or
		/// cleared by a deletion.
		/// </summary>
		public bool[] DownloadedParts;
		public int DownloadedPartCount;

		byte[] m_originalFile; 	// This is a byte buffer which will be filled with the original file.
        public long AssetHash;
        public bool Zipped;

		/// <summary>
		/// Unix time from the server, set on a successful Assemble.
		/// </summary>
		public long CreatedTime;

		public Asset()
		{
		}

		public Asset( string in_fileName, string in_partPath, string in_finalPath, long in_downloadSize, long in_finalSize, long in_hash, bool in_zipped )
		{
			FileName = in_fileName;
			// New assets need part 0 first, because only it holds the part count.
			CurrentState = State.WAITING_ON_HEADER;
			PartPath = in_partPath;
			RebuildPath = in_finalPath;
			DownloadFileSize = in_downloadSize;
			FinalFileSize = in_finalSize;
            AssetHash = in_hash;
            Zipped = in_zipped;
		}

        public long GetAssetHash()
        {
            return AssetHash;
        }

		public long GetDownloadFileSize()
		{
			return DownloadFileSize;
		}

		public long GetFinalFileSize()
		{
			return FinalFileSize;
		}

		private int m_referenceCount = 0;
		public void ClearReferenceCount() { m_referenceCount = 0; }
		public void IncrementReferenceCount() { m_referenceCount ++; }
		public int GetReferenceCount() {return m_referenceCount; }

		// Reads the structure from the first .0 file.
		public void ReadHeaderFromFirstPart()
		{
			using( var fileStream = new FileStream(GetPartFilePath(0), FileMode.Open) )
			{
				using (var reader = new BinaryReader(fileStream))
				{
					DownloadFileSize = reader.ReadInt32();
					PartCount = reader.ReadInt32();
					reader.Close();
				}
			}

			// Every flag starts false; Update fills them right after through FindDownloadedParts.
			DownloadedParts = new bool[PartCount];
			CurrentState = State.ACQUIRING_PARTS;
			AppSingleton<MultiPartDownloadSystem>.GetInstance().OnAssetInfoChanged();
		}

        // this is called usually by the Update() function, as an asset is downloaded,
        // or as the assets are prepared to be downloaded

        // this function drives the state machine which in the case of a good file
        // moves from
        // waiting on header
        // to acquiring parts
        // to ready to assemble
        // signifying it's now ready to assemble to a larger file after it decrypts
        // those parts.
		public void Update()
		{


			// The header check runs first, so a single call can go all the way: for a one-part
			// file, part 0 gives a count of 1, FindDownloadedParts finds it, and the state becomes
			// READY_TO_ASSEMBLE.
			if(CurrentState == State.WAITING_ON_HEADER && File.Exists(GetPartFilePath(0)))
			{
                // read in the number of parts where there should be.
				ReadHeaderFromFirstPart();
			}

			if(CurrentState == State.ACQUIRING_PARTS)
			{
				// check each of the parts as we might be interrupted, verify what parts are in place.
				bool complete = FindDownloadedParts();
				if(complete)
				{
					CurrentState = State.READY_TO_ASSEMBLE;
					AppSingleton<MultiPartDownloadSystem>.GetInstance().OnAssetInfoChanged();
				}
			}

		}

        public bool Assemble(string in_key = "")
        {
            // READY_TO_UNZIP is accepted so that an unzip that left no final file can be run again
            // without reassembling.
            if ( ( CurrentState == State.READY_TO_ASSEMBLE || CurrentState == State.READY_TO_UNZIP ) && BuildFinalFromParts(true, in_key))
            {
                CreatedTime = ServerTime.GetInstance().GetServerTimeUnixStamp();
                AppSingleton<MultiPartDownloadSystem>.GetInstance().OnAssetInfoChanged();
                return true;
            }

            return false;
        }

		public int GetNextUnacquiredPart()
		{
			// Part 0 is always needed first; -1 below means every flagged part is present.
			if(CurrentState == State.WAITING_ON_HEADER)
			{
				return 0;
			}

			for(int i = 0; i < PartCount; i ++)
			{
				if(!DownloadedParts[i])
				{
					return i;
				}
			}
			return -1;
		}

		/// <summary>
		/// Returns -1 when nothing was added. That happens when part 0 is already on disk but not
		/// yet read, when every part is flagged, or in any other state. One part may push the total
		/// past in_maxBytes.
		/// </summary>
		public long AddPartRequests(StringList in_list, long in_maxBytes)
		{
			long bytesRequested = 0;
			int partsRequested = 0;

			if(CurrentState == State.WAITING_ON_HEADER)
			{
				string filePath = GetPartFilePath(0);
				if(!File.Exists(filePath))
				{
					in_list.Add( GetPartFileName(0));
					partsRequested++;
					// The part size is unknown before the header, so part 0 is counted at the
					// fixed request size.
					bytesRequested += k_zeroPartRequestSize;
				}
			}
			else if(CurrentState == State.ACQUIRING_PARTS)
			{
				for(int i = 0; i < PartCount; i ++)
				{
					if(!DownloadedParts[i])
					{
						in_list.Add( GetPartFileName(i) );
						partsRequested++;
						bytesRequested += EstimatePartSize();	// just an approximation.
						if(bytesRequested >= in_maxBytes)
						{
							break;
						}
					}
				}
			}

			return partsRequested == 0 ? -1 : bytesRequested;
		}

		/// <summary>
		/// Integer average: a DownloadFileSize of 1000 over 3 parts estimates 333 bytes per part.
		/// It returns zero before the header is read.
		/// </summary>
		public long EstimatePartSize()
		{
			if(CurrentState >= State.ACQUIRING_PARTS)
			{
				return DownloadFileSize / PartCount;
			}

			return 0;

		}

		public bool FindDownloadedParts()
		{
			DownloadedPartCount = 0;
			// States up to WAITING_ON_HEADER have no part table, so they report a count of zero
			// and incomplete.
			if(CurrentState <= State.WAITING_ON_HEADER)
			{
				return false;// where are we!?
			}

			for(int i = 0; i < PartCount; i ++)
			{
				bool found = File.Exists(GetPartFilePath(i));
				DownloadedParts[i] = found;
				if(found) DownloadedPartCount ++;
			}
			return (DownloadedPartCount == PartCount);
		}

		bool DeletePart(int in_part)
		{
			if(File.Exists(GetPartFilePath(in_part)))
			{
				File.Delete(GetPartFilePath(in_part));
				// DownloadedParts is null until the header has been read.
				if(DownloadedParts != null)
				{
					DownloadedParts[in_part] = false;
				}
				return true;
			}
			return false;
		}

		public bool FinalFileExists()
		{
			return File.Exists(GetFinalFilePath());
		}

		// Combine all the parts into one file again!
		public bool BuildFinalFromParts(bool in_delete = false, string in_key = "" )
		{
			bool decrypt = !string.IsNullOrEmpty(in_key);

			if(CurrentState == State.READY_TO_ASSEMBLE)
			{
				// Parts are rechecked on disk because files may have been removed since the last
				// Update.
				FindDownloadedParts();	// just to fill the partcount.
				if(DownloadedPartCount != PartCount)
				{
					LogUtils.WarningLog("MultiPartDownload.BuildFinalFromParts: Not all parts downloaded (got " + DownloadedPartCount + " need " + PartCount + ")");
					return false;
				}

                // Remove any existing file!
                if ( File.Exists( GetFinalFilePath() ) )
				{
					File.Delete( GetFinalFilePath() );
				}

				// Decypt and append the parts!
				int part = 0;

                string path = GetFinalFilePath();

                if (Zipped)
                {
                    // Zipped data is written to the GetZipFilePath name and extracted further
                    // down.
                    path += ".zip";
                }

    			using( var fileStream = new FileStream(path, FileMode.CreateNew) )
                {
					using (var writer = new BinaryWriter(fileStream))
					{
						do
						{
							if(decrypt)
							{
								// Read the raw file data - it DOESNT HAVE THE FILE SIZE
								// The part is encrypted with the first 16 bytes being the
								// IV as an unencrypted prefix
								var length = part == 0 ? 16 : 8;
								// The whole part is read into memory, and decryption starts after
								// the plain header.
								byte[] rawData = File.ReadAllBytes(GetPartFilePath(part));
								byte[] decryptedPart = EncryptionUtils.Decrypt(rawData, length, rawData.Length - length, in_key);
			
								// Write into the large file
								writer.Write(decryptedPart, 0, decryptedPart.Length);
							}
							else
							{
								// Open the individual part file
								using( var partStream = new FileStream(GetPartFilePath(part), FileMode.Open))
								{
									using(var reader = new BinaryReader(partStream))
									{
										// Only do this for the first part
										if(part == 0)
										{
											// Read the first 8 bytes (2x 32bit ints) of the
											// part which contain the info about the whole file
											reader.ReadInt32();
											reader.ReadInt32();
										}
			
										// Read the raw file data - it DOESNT HAVE THE FILE SIZE
										// The part also has 8 bytes at its start, which specifed position of this
										// file within the large file
										int startIndex = reader.ReadInt32();
										int endIndex = reader.ReadInt32();
			
										// Write into the large file
										writer.Write(reader.ReadBytes(endIndex - startIndex));
										reader.Close();
									}
								}
							}

							// Optionally delete the part as we go if flagged.
							if(in_delete)
							{
								File.Delete(GetPartFilePath(part));
								if(DownloadedParts != null)
								{
									// Clears the flag so the part table matches the disk after
									// each deletion.
									DownloadedParts[part] = false;
								}
							}
							part++;
						} while(part < PartCount);
						writer.Close();
					}

					// Set only after every part is written and the writer is closed.
					CurrentState = ( Zipped ? State.READY_TO_UNZIP : State.COMPLETE );
				}
			}

                if (Zipped && CurrentState == State.READY_TO_UNZIP)
                {
                     // Each entry other than a directory is written, with its folders stripped, to
                     // the final file path; that file is created new.
                     FileStream f = new FileStream(GetZipFilePath(), FileMode.Open);
                     using (ZipFile zip = ZipFile.Read(f))
                     {
                         // here we throw away zip path folder information!!!
                         // we do not create them :(
                         List<string> allFileNames = new List<string>(zip.EntryFileNames);

                         if(allFileNames.Count != 1)
                         {
                             LogUtils.WarningLog("zip file " + GetFinalFilePath() + " has " + allFileNames.Count + " files, expected 1");
                         }

                         for (int i = 0; i < allFileNames.Count; i++)
                         {
                             ZipEntry e = zip[allFileNames[i]];
                             if (e.IsDirectory)
                             {
                                 continue;
                             }
                             e.FileName = Path.GetFileName(e.FileName);
                             if (e.FileName != System.IO.Path.GetFileName(GetFinalFilePath()))
                                 LogUtils.WarningLog("file " + e.FileName + " in zip " + GetFinalFilePath() + " doesn't match expected filename " + System.IO.Path.GetFileName(GetFinalFilePath()));

                             FileStream outputStreamFinalDest = new FileStream(GetFinalFilePath(), FileMode.CreateNew);
                             try
                             {
                                 e.Extract(outputStreamFinalDest);
                             }
                             finally
                             {
                                 if (outputStreamFinalDest != null)
                                     outputStreamFinalDest.Dispose();
                             }
                         }
                     }
                     f.Close();

                     // Success is judged by the final file being present. Otherwise the state
                     // stays READY_TO_UNZIP and the zip is kept for another Assemble.
                     if (File.Exists(GetFinalFilePath()))
                     {
                         CurrentState = State.COMPLETE;    
                         System.IO.File.Delete(GetZipFilePath());
                     }
                     else
                     {
                         LogUtils.WarningLog("Final file is not present after attempting to unzip " + GetZipFilePath());
                     }
                }

			if(CurrentState == State.COMPLETE)
			{
                FileInfo finalFileInfo = new FileInfo(GetFinalFilePath());
                // For zipped assets this is the extracted size, which replaces the size given at
                // creation.
                FinalFileSize = finalFileInfo.Length; 
                return true;
			}

			return false;
		}

		public bool RemoveAllFiles()
		{
			int firstPart = 0;
			// Before the header is read, part 0 is the only part whose name is known.
			int totalParts = CurrentState >= State.ACQUIRING_PARTS ? PartCount : 1;

			for(int i = firstPart; i < totalParts; i ++)
			{
				DeletePart(i);
			}

			if(File.Exists(GetZipFilePath()))
			{
				File.Delete(GetZipFilePath());
			}

			if(File.Exists(GetFinalFilePath()))
			{
				File.Delete(GetFinalFilePath());
			}

            if(File.Exists(GetInfoFilePath()))
            {
                File.Delete(GetInfoFilePath());
            }

			// The asset is then left UNINITIALIZED, which AddDownloadRequest still accepts.
			CurrentState = State.UNINITIALIZED;
			AppSingleton<MultiPartDownloadSystem>.GetInstance().OnAssetInfoChanged();
			return true;
		}

		public float GetProgressFraction()
		{
			// READY_TO_UNZIP has no case here and reports 0. With 3 of 4 parts present the result
			// is 0.75, and with all 4 it is 0.9999.
			switch(CurrentState)
			{
				case State.UNINITIALIZED:
				case State.ERROR:
				case State.WAITING_ON_HEADER:
					return 0;

				case State.ACQUIRING_PARTS:
				case State.READY_TO_ASSEMBLE:
					// Capped below 1.0 so an asset that is not complete never reports as finished.
					return UnityEngine.Mathf.Min((float)DownloadedPartCount / (float)PartCount, 0.9999f);

				case State.COMPLETE:
                    return 1;
			}
			
            return 0;
		}

        public bool IsReady()
        {
            // COMPLETE alone is not enough; the final file must also still exist on disk.
            return CurrentState == State.COMPLETE && FinalFileExists();
        }

        public string GetInfoFilePath()
        {
            // Built from GetAssetInfoPath, the base set in OnAwake, rather than directly from
            // persistentDataPath.
            return AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfoPath() + "/" + FileName + ".multipart";
        }

		public string GetPartPath()
		{
            return UnityEngine.Application.persistentDataPath + "/" + PartPath;
		}

		public string GetPartFilePath(int in_part)
		{
            // FileName is appended directly, so a non-empty PartPath must end in a separator to
            // name a subdirectory; RebuildPath below works the same way.
            return UnityEngine.Application.persistentDataPath + "/" + PartPath + FileName + "." + in_part.ToString();
		}

		public string GetPartFileName(int in_part)
		{
			return FileName + "." + in_part.ToString();
		}

		public string GetFinalFilePath()
		{
            return UnityEngine.Application.persistentDataPath + "/" + RebuildPath + FileName;
		}

		public string GetFinalFileDirectoryPath()
		{
		    return UnityEngine.Application.persistentDataPath + "/" + RebuildPath;
		}

        public string GetZipFilePath()
        {
            return GetFinalFilePath() + ".zip";
        }
	}
}
