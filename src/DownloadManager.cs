using UnityEngine;
using System.Collections.Generic;

#if UNITY_EDITOR
using UnityEditor;
#endif


#pragma warning disable 162


public class DownloadManager : AppSingleton<DownloadManager> {

	// ========================================
	// Enums, Data Structures, and Containers
	// ========================================

	// ManifestAsset :: data structure for the asset entry in the manifest
	public class ManifestAsset {
		public ManifestAsset() {}
		public ManifestAsset( string in_file, long in_hash, long in_downloadSize, long in_finalSize, bool in_zipped ) { File = in_file; Hash = in_hash; DownloadSize = in_downloadSize; FinalSize = in_finalSize; Zipped = in_zipped; }
		public override int GetHashCode() { return (int)Hash; }
		public override bool Equals( object in_other ) { if( in_other == null ) { return false; } return( in_other.GetHashCode() == GetHashCode() ); }
		public string	File;
		public long		Hash;			// unique identifier; doubles as filename in downloaded versions of files
		public long		FinalSize;		// bytes of final, assembled equivalent of file
		public long		DownloadSize;	// bytes of file as it is on the server, will be <= file_size
		public bool		Zipped;			// is the file as it exists on the server zipped or not
	}

	// InitState :: state of manager initialization process
	public enum InitState {
		UNINITIALIZED = 0,
		WAITING_ON_MANIFEST,
		READY,
		ERROR,
		TOTAL
	};

	// KeyStatus :: abstraction of AssetStatus for encompassing all necessary assets for a key
	public enum KeyStatus {
		NOT_REQUESTED = 0,	// none of this key's assets have been requested
		REQUESTED,			// this key's assets have been requested but have not started download
		DOWNLOADING,		// this key's assets have been requested and started download, but haven't yet finished
		READY,				// this key's assets have been downloaded and are loaded on disk
		MARKED_FOR_DELETION,// this key was ready and has had its collective reference counts decremented, but deletion hasn't yet occurred
		DELETED,			// this key's assets have completed downloaded, been assembled, and then deleted
		UNAVAILABLE,		// this key was previously available, but we are offline, so it is not currently accessible
		NOT_RECOGNISED,		// this key does not appear in the manifest, it is unknown to us
		ERROR
	}

	// PersistentData :: anything that needs to be saved between sessions
	public class PersistentData {
		public bool																m_requestQueueChanged = false;
		public HashSet<string>													m_requested					= new HashSet<string>();					// present if all assets for the key are in the file system
		public List<KeyValuePair<string, float>>								m_requestQueue				= new List<KeyValuePair<string, float>>();	// both requested and/or downloading
		public Dictionary<string, List<string>>									m_requestKeyProgressInclusion = new Dictionary<string, List<string>>(); //<key, asset file list>
		public List<KeyValuePair<string, float>>								m_markedForDeletion			= new List<KeyValuePair<string, float>>();	// marked for deletion, but not deleted yet, so reference counts are still good
		public Dictionary<string, int>											m_assetRequestReferenceCount= new Dictionary<string, int>();			// asset to number of times it is required by requests
		public HashSet<string>													m_deleted					= new HashSet<string>();					// deleted keys, space for assets deleted
	}


	// ========================================
	// Class Variables
	// ========================================

	// static
	static public readonly string			k_manifestFileName			= "DownloadManagerManifest.json";
	static public readonly string			k_manifestSavePath			= "DownloadManagerManifest.json";
	static public readonly string			k_persistentSavePath		= "DownloadManagerPersistent.json";
	static public long						k_approxCompulsoryAssetsSize			= 256 << 20;	// 256MB
	static public long						k_approxAverageLevelSize				= 4 << 20;	// 4MB
	static public long						k_numLevelsToIncludeInSoftLimit			= 20;		// 20 levels
	static public long						k_localStorageSoftLimit					= k_approxCompulsoryAssetsSize + k_approxAverageLevelSize * k_numLevelsToIncludeInSoftLimit;


	// ========================================
	// Class Methods
	// ========================================

	// ------------------------------------
	// Initialization
	public void Init() { LoadPersistentData(); m_persistent.m_requestQueueChanged = true; GetManifestFromServer(); }

	void Update () {
		if( m_initState != InitState.READY) { return; }
		if( m_persistent.m_requestQueueChanged ) {
			long queued_size = RebuildDownloadRequestList();
			long current_size = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetTotalAssetBytes() + queued_size;
			CheckStorageLimit( current_size );
			m_persistent.m_requestQueueChanged = false;
		}
		if( m_persistentChanged ) { if( SavePersistentData() ) { m_persistentChanged = false; } }
	}

	// Persistent data
	private bool LoadPersistentData() {
		if( TextFileUtils.DoesFileExist( k_persistentSavePath, TextFileUtils.Location.PERSISTENT  ) ) {
			string json = TextFileUtils.ReadFromFile( k_persistentSavePath, TextFileUtils.Location.PERSISTENT );
			PersistentData loaded = JsonUtils.ParseJsonFileFromBuffer<PersistentData>( json ).GetValueOrDefault();
			if( loaded != null ) { m_persistent = loaded; }
			return( loaded != null );
		}
		return( false );
	}
	private bool SavePersistentData() {
		if( m_persistent == null ) { return( false ); }
		string json = JsonUtils.SerialiseDataToJson<PersistentData>( m_persistent );
		TextFileUtils.SaveToFile( json, k_persistentSavePath, TextFileUtils.Location.PERSISTENT );
		return( true );
	}

	// Manifest
	private bool LoadLocalManifest() {
		if( TextFileUtils.DoesFileExist( k_manifestSavePath, TextFileUtils.Location.PERSISTENT ) ) {
			string json = TextFileUtils.ReadFromFile( k_manifestSavePath, TextFileUtils.Location.PERSISTENT );
			m_manifest = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, ManifestAsset[]>>( json ).GetValueOrDefault();
			return( m_manifest != null );
		}
		return( false );
	}
	private bool SaveLocalManifest( string in_json = null ) {
		if( in_json == null ) {
			if( m_manifest == null ) { return( false ); }
			in_json = JsonUtils.SerialiseDataToJson<Dictionary<string, ManifestAsset[]>>( m_manifest );
		}
		TextFileUtils.SaveToFile( in_json, k_manifestSavePath, TextFileUtils.Location.PERSISTENT );
		return( true );
	}
	private void GetManifestFromServer() {
		m_initState = InitState.WAITING_ON_MANIFEST;
		Rcs.StringList assets_to_download = new Rcs.StringList();
		assets_to_download.Add( k_manifestFileName );
		AppSingleton<AssetsSystem>.GetInstance().DownloadNamedAssets(
			assets_to_download, OnManifestSuccess, OnManifestFail, OnManifestProgress
		);
	}
	private void OnManifestSuccess( Rcs.StringDict in_assets ) {
		string manifest_path;
		if( in_assets.TryGetValue( k_manifestFileName, out manifest_path ) ) {
			string manifest = System.IO.File.ReadAllText( manifest_path );
			Maybe<Dictionary<string, ManifestAsset[]>> manifest_data_maybe = JsonUtils.ParseJsonFileFromBuffer<Dictionary<string, ManifestAsset[]>>( manifest );
			if (manifest_data_maybe.HasValue()) {
				m_manifest = manifest_data_maybe.GetValue();
				SaveLocalManifest(manifest);
				RefreshAssetsFromManifest();
				AppSingleton<MultiPartDownloadSystem>.GetInstance().Init();
				m_initState = InitState.READY;
				return;
			}
		}
		m_initState = InitState.ERROR;
		LogUtils.WarningLog( "DownloadManager: OnManfestSuccess called but couldn't load manifest." );
	}
	private void OnManifestFail( Rcs.StringList in_assetList, Rcs.StringList in_assetsMissing,
								 AssetsSystem.ErrorCode in_status, string in_message ) {
		LogUtils.WarningLog( "DownloadManager: OnManfestFail called. ErrorCode " + in_status.ToString() + " message " + in_message );
		m_initState = LoadLocalManifest() ? InitState.READY : InitState.ERROR;
	}
	private void OnManifestProgress( Rcs.StringDict in_downloaded, Rcs.StringList in_loading,
									 double in_totalToDownload, double in_nowDownloaded ) {}

	private void RefreshAssetsFromManifest() {
		// zero all known asset reference counts
		AppSingleton<MultiPartDownloadSystem>.GetInstance().ClearAssetReferenceCounts();

		// have every entry in all the file lists increment its associated asset's reference count [and create asset info if doesn't exist]
		foreach( KeyValuePair<string, ManifestAsset[]> kvp in m_manifest ) {
			ManifestAsset[] asset_list = kvp.Value;
			for( int i = 0; i < asset_list.Length; ++i ) {
				MultiPartDownloadSystem.Asset asset = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfo( asset_list[i].File );
				if( asset != null ) {	// ensure our version of the asset info is still agreeable with the manifest data
					if( asset_list[i].Hash != asset.GetAssetHash() || asset_list[i].DownloadSize != asset.GetDownloadFileSize() || asset_list[i].Zipped != asset_list[i].Zipped ) {
						AppSingleton<MultiPartDownloadSystem>.GetInstance().DeleteAsset( asset_list[i].File );
						asset = null;
					}
				}
				if( asset == null ) {	// wasn't able to retrieve (doesn't exist or doesn't agree), so (re)start
					if( !AppSingleton<MultiPartDownloadSystem>.GetInstance().CreateAssetInfo( asset_list[i].File, asset_list[i].DownloadSize, asset_list[i].FinalSize, asset_list[i].Hash, asset_list[i].Zipped ) ) {
						LogUtils.WarningLog( "RefreshAssetsFromManifest: Couldn't create asset info for " + asset_list[i].File );
					}
					asset = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetInfo( asset_list[i].File );
				}
				asset.IncrementReferenceCount();
			}
		}

		// gets all the assets with reference counts of zero and stops tracking them
		List<string> remove = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetsWithZeroReferenceCount();
		RemoveAssetsFromReferenceCounting( remove );
		AppSingleton<MultiPartDownloadSystem>.GetInstance().RemoveAssets( remove );
	}



	// ------------------------------------
	// Tracking Keys (and their assets)

	// Request (aka download) a key and all its assets
	// return current status:
	//   NOT_RECOGNISED		(currently only detectable if ManifestStatus ERROR or local registration is wrong, can't be sure)
	//   NOT_REQUESTED
	//   REQUESTED
	//   DOWNLOADING
	//   READY
	//   MARKED_FOR_DELETION
	//   DELETED
	//   UNAVAILABLE
	//   ERROR
	public KeyStatus RequestKey( string in_key, float in_priority, bool in_assembleIfReady = true ) {
		float progress;
		KeyStatus status = GetDetailedKeyStatus( in_key, out progress, in_assembleIfReady );

		// if currently requested but need to change priority, remove from request queue first so it gets handled properly
		if( status == KeyStatus.REQUESTED || status == KeyStatus.DOWNLOADING ) {
			for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
				if( m_persistent.m_requestQueue[i].Key == in_key ) {
					if( m_persistent.m_requestQueue[i].Value != in_priority ) {
						m_persistent.m_requestQueue.RemoveAt( i );
						m_persistent.m_requestQueueChanged = true;	m_persistentChanged = true;
						status = KeyStatus.NOT_REQUESTED;	// so it'll carry through
					}
					break;
				}
			}
		}

		switch( status ) {
			case KeyStatus.UNAVAILABLE:
			case KeyStatus.NOT_RECOGNISED:
			case KeyStatus.ERROR:
				return( status );

			case KeyStatus.READY:
				SetKeyRequestedAndIncrementReferenceCount( in_key );
				return( status );

			case KeyStatus.NOT_REQUESTED:
			case KeyStatus.REQUESTED:
			case KeyStatus.DOWNLOADING:
			case KeyStatus.DELETED:
				// don't reset requested state if already requested but different priority. otherwise set it
				bool queued = false;
				if( status == KeyStatus.REQUESTED || status == KeyStatus.DOWNLOADING ) {	// check if already in request queue
					for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
						if( m_persistent.m_requestQueue[i].Key == in_key ) {
							queued = true;
							break;
						}
					}
				}
				if( !queued ) {	// only move to request queue if not already there
					KeyValuePair<string, float> kvp = new KeyValuePair<string, float>( in_key, in_priority );
					bool inserted = false;
					for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
						if( m_persistent.m_requestQueue[i].Value > in_priority ) {
							m_persistent.m_requestQueue.Insert( i, kvp );
							m_persistent.m_requestQueueChanged = true;	m_persistentChanged = true;
							inserted = true;
							break;
						}
					}
					if( !inserted ) {
						m_persistent.m_requestQueue.Add( kvp );
						m_persistent.m_requestQueueChanged = true;	m_persistentChanged = true;
					}
				}
				SetKeyRequestedAndIncrementReferenceCount( in_key );
				if( status == KeyStatus.DELETED ) {	// single persistent element at a time, so don't do anything param related and check later
					m_persistent.m_deleted.Remove( in_key );
					m_persistentChanged = true;
				}
				return( status == KeyStatus.DOWNLOADING ? KeyStatus.DOWNLOADING : KeyStatus.REQUESTED );

			case KeyStatus.MARKED_FOR_DELETION:
				MoveKeyFromMarkedForDeletionToRequested( in_key );
				return( KeyStatus.READY );

			default:
				return( status );
		}
	}

	private bool SetKeyRequestedAndIncrementReferenceCount( string in_key ) {
		// don't do anything if already requested
		if( m_persistent.m_requested.Contains( in_key ) ) { return( false ); }

		// get key from manifest
		ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( in_key );

		// add key to requested, and increment all asset refcounts
		m_persistent.m_requested.Add( in_key );
		for( int i = 0; i < asset_list.Length; ++i ) {
			int refcount = m_persistent.m_assetRequestReferenceCount.GetValueOrDefault( asset_list[i].File, 0 );
			++refcount;
			m_persistent.m_assetRequestReferenceCount.AddOrUpdate( asset_list[i].File, refcount );
		}

		m_persistentChanged = true;
		return( true );
	}

	private bool MoveKeyFromRequestedToMarkedForDeletion( string in_key, float in_priority ) {
		// can't move unless is already in requested
		if( !m_persistent.m_requested.Contains( in_key ) ) { return( false ); }

		// add KVP to marked for deletion in priority sorted order
		KeyValuePair<string, float> kvp = new KeyValuePair<string, float>( in_key, in_priority );
		bool inserted = false;
		for( int i = 0; i < m_persistent.m_markedForDeletion.Count; ++i ) {
			if( m_persistent.m_markedForDeletion[i].Value > in_priority ) {
				m_persistent.m_markedForDeletion.Insert( i, kvp );
				inserted = true;
				break;
			}
		}
		if( !inserted ) {
			m_persistent.m_markedForDeletion.Add( kvp );
		}

		// take key out of requested
		m_persistent.m_requested.Remove( in_key );

		m_persistentChanged = true;
		return( true );
	}

	private bool MoveKeyFromMarkedForDeletionToRequested( string in_key ) {
		// can't move if already in requested
		if( m_persistent.m_requested.Contains( in_key ) ) { return( false ); }

		// remove KVP from marked for deletion
		bool found_and_removed = false;
		for( int i = 0; i < m_persistent.m_markedForDeletion.Count; ++i ) {
			if( m_persistent.m_markedForDeletion[i].Key == in_key ) {
				found_and_removed = true;
				m_persistent.m_markedForDeletion.RemoveAt( i );
				break;
			}
		}
		if( !found_and_removed ) { return( false ); }

		// add key to requested
		m_persistent.m_requested.Add( in_key );

		m_persistentChanged = true;	
		return( true );
	}

	private bool RemoveKeyRequestedAndDecrementReferenceCount( string in_key ) {
		// don't do anything if not already requested
		if( !m_persistent.m_requested.Contains( in_key ) ) { return( false ); }

		// remove key from requested, and decrement all asset refcounts
		m_persistent.m_requested.Remove( in_key );
		DecrementReferenceCount( in_key );

		m_persistentChanged = true;
		return( true );
	}

	private bool RemoveKeyMarkedForDeletionAndDecrementReferenceCount( string in_key ) {
		// don't do anything if not already marked for deletion
		bool found = false;
		for( int i = 0; i < m_persistent.m_markedForDeletion.Count; ++i ) {
			if( m_persistent.m_markedForDeletion[i].Key == in_key ) {
				found = true;
				m_persistent.m_markedForDeletion.RemoveAt( i );
				break;
			}
		}
		if( !found ) { return( false ); }

		// key is already out of requsted, we are just removing the KVP
		DecrementReferenceCount( in_key );

		m_persistentChanged = true;
		return( true );
	}

	private bool DecrementReferenceCount( string in_key ) {
		ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( in_key );

		// decrement all asset refcounts
		for( int i = 0; i < asset_list.Length; ++i ) {
			int refcount = m_persistent.m_assetRequestReferenceCount.GetValueOrDefault( asset_list[i].File, 0 );
			--refcount;
			if( refcount < 0 ) {
				LogUtils.WarningLog( "ref count for " + asset_list[i] + " has dropped to " + refcount );
			}
			m_persistent.m_assetRequestReferenceCount.AddOrUpdate( asset_list[i].File, refcount );
		}

		m_persistentChanged = true;
		return( true );
	}

	private void RemoveAssetsFromReferenceCounting( List<string> in_remove ) {
		for( int i = 0; i < in_remove.Count; ++i ) {
			m_persistent.m_assetRequestReferenceCount.Remove( in_remove[i] );
			m_persistentChanged = true;
		}
	}

	// Mark a key (and all its assets) for eventual deletion, but make it readily available until then
	// return current status:
	//   NOT_REQUESTED			(will actually be deleted since we weren't interested in it to start with)
	//   REQUESTED				(will actually be deleted since we were requesting but haven't gotten a chance to start yet)
	//   MARKED_FOR_DELETION	(will really be deleted when extreme local storage limits are reached)
	//   DELETED				(will actually be deleted immediately since it was already in use)
	//   UNAVAILABLE
	//   NOT_RECOGNISED
	//   ERROR
	public KeyStatus MarkKeyForDeletion( string in_key, float in_priority ) {
		float progress;
		KeyStatus status = GetDetailedKeyStatus( in_key, out progress );
		switch( status ) {
			case KeyStatus.NOT_REQUESTED:
			case KeyStatus.MARKED_FOR_DELETION:	// might want to update priority, doesn't matter for now
			case KeyStatus.DELETED:
			case KeyStatus.UNAVAILABLE:
			case KeyStatus.NOT_RECOGNISED:
			case KeyStatus.ERROR:
				return( status );

			case KeyStatus.REQUESTED:
			case KeyStatus.DOWNLOADING:
				// stop downloading, don't worry about partially completed assets for simplicity's sake
				for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
					if( m_persistent.m_requestQueue[i].Key == in_key ) {
						m_persistent.m_requestQueue.RemoveAt( i );
						m_persistent.m_requestQueueChanged = true;	m_persistentChanged = true;
						break;
					}
				}
				RemoveKeyRequestedAndDecrementReferenceCount( in_key );
				return( KeyStatus.DELETED );

			case KeyStatus.READY:
				MoveKeyFromRequestedToMarkedForDeletion( in_key, in_priority );
				return( KeyStatus.MARKED_FOR_DELETION );

			default:
				return( status );
		}
	}

	public ManifestAsset[] GetAssetsForKey( string in_key ) {
		if( m_manifest != null ) {
			return( m_manifest.GetValueOrDefault( in_key, new ManifestAsset[] {} ) );
		} else {
			return( new ManifestAsset[] {} );
		}
	}

	public long GetKeyDataSize( string in_key ) {
		ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( in_key );
		if( asset_list == null ) { return( -1 ); }
		long size = 0;
		for( int i = 0; i < asset_list.Length; ++i ) {
			size += AppSingleton<MultiPartDownloadSystem>.GetInstance().GetDownloadSizeBytes( asset_list[i].File );
		}
		return( size );
	}

	public long GetKeyCreationTime( string in_key ) {
		ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( in_key );
		if( asset_list == null ) { return( -1 ); }
		long max_timestamp = -1;
		for( int i = 0; i < asset_list.Length; ++i ) {
			long timestamp = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetCreatedTime( asset_list[i].File );
			if( timestamp > max_timestamp ) { max_timestamp = timestamp; }
		}
		return( max_timestamp );
	}

	public KeyStatus GetKeyStatus( string in_key ) {
		float out_progress;
		return GetDetailedKeyStatus( in_key, out out_progress );
	}

	public KeyStatus GetDetailedKeyStatus( string in_key, out float out_progress, bool in_allowAssembly = false ) {
		out_progress = 0;

		// unrecognised if not in the manifest. otherwise get asset list
		if( m_manifest == null ) { return( m_initState == InitState.ERROR ? KeyStatus.ERROR : KeyStatus.NOT_RECOGNISED ); }
		ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( in_key );
		if( asset_list == null ) { return( KeyStatus.NOT_RECOGNISED ); }

		// gather queried progress for assets
		List<string> queried_asset_progress = m_persistent.m_requestKeyProgressInclusion.GetValueOrDefault( in_key );

		// custom aggregation metrics
		// NOTE: can't simply make queried_asset_progress values update to be 1 or 0 states because not all 1 counts as a resounding "done" state for the key
		KeyStatus status = KeyStatus.READY;
		int not_req_count = 0;
		long queried_to_load_size = 0;
		long queried_size = 0;
		bool waiting_assembly = false;

		// collect custom metrics
		for( int i = 0; i < asset_list.Length; ++i ) {
			MultiPartDownloadSystem.AssetStatus assetStatus = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetStatus( asset_list[i].File, in_allowAssembly );
			switch( assetStatus ) {
				case MultiPartDownloadSystem.AssetStatus.NOT_REQUESTED:
					++not_req_count;
					break;

				case MultiPartDownloadSystem.AssetStatus.DOWNLOADING:
					status = KeyStatus.DOWNLOADING;
					long size_to_download = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetDownloadSizeBytes( asset_list[i].File );
					if( size_to_download == -3 ) {	// special error code path
						waiting_assembly = true;
					} else {
						if( size_to_download < 0 ) { return( KeyStatus.ERROR ); }
						if( queried_asset_progress != null && queried_asset_progress.Contains( asset_list[i].File ) ) {
							queried_to_load_size += size_to_download;
							float file_progress = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetProgressFractionForAsset( asset_list[i].File ) * size_to_download;
							queried_size += (int)file_progress;
						}
					}
					break;

				case MultiPartDownloadSystem.AssetStatus.READY:
					long size_to_sum = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetDownloadSizeBytes( asset_list[i].File );
					if( size_to_sum < 0 ) { return( KeyStatus.ERROR ); }
					if( queried_asset_progress != null && queried_asset_progress.Contains( asset_list[i].File ) ) {
						queried_to_load_size += size_to_sum;
						queried_size += size_to_sum;
					}
					break;
			}
		}

		// if any aren't requested, but marked down on persistent data as known deleted, return it as such
		if( not_req_count > 0 ) {
			if( m_persistent.m_deleted.Contains( in_key ) ) {
				return( KeyStatus.DELETED );
			} else {
				status = KeyStatus.NOT_REQUESTED;
			}
		}

		// if downloading, fill in progress out parameter, fill in status, and early return
		if( status == KeyStatus.DOWNLOADING ) {
			out_progress = waiting_assembly ? 0 : ( queried_to_load_size > 0 ? (float)queried_size / (float)queried_to_load_size : 0 );
			return( KeyStatus.DOWNLOADING );
		}

		// if not downloading, determine if it is in the request queue
		if( status == KeyStatus.NOT_REQUESTED ) {
			for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
				if( m_persistent.m_requestQueue[i].Key == in_key ) {
					return( KeyStatus.REQUESTED );
				}
			}
		}

		// if it is READY, note if marked for deletion
		if( status == KeyStatus.READY ) {
			out_progress = 1;
			for( int i = 0; i < m_persistent.m_markedForDeletion.Count; ++i ) {
				if( m_persistent.m_markedForDeletion[i].Key == in_key ) {
					return( KeyStatus.MARKED_FOR_DELETION );
				}
			}
		}

		// otherwise status already contains right value
		return( status );
	}

	private void CheckStorageLimit( long in_predictedBytes ) {
		// if will exceed soft limit, start cleaning out deletion marked keys until adequate space
		long difference = in_predictedBytes - k_localStorageSoftLimit;
		if( difference > 0 ) {
			long deleted = ReleaseAssetsOfDeletionMarkedKeys( difference );
			if( deleted < difference ) {
				LogUtils.WarningLog( "DownloadManager failed to release enough bytes to accomodate future downloads within the local storage soft limit. (Limit = " + k_localStorageSoftLimit + "  Predicted Future = " + in_predictedBytes + "  Current Amount = " + AppSingleton<MultiPartDownloadSystem>.GetInstance().GetTotalAssetBytes() + "  (bytes freed = " + deleted + "))" );
			}
		}
	}

	private long ReleaseAssetsOfDeletionMarkedKeys( long in_targetBytes = -1 ) {
		long deleted_bytes = 0;

		// delete key/asset kvp's until target amount (default: all)
		int numberReleased = 0;
		while( numberReleased < m_persistent.m_markedForDeletion.Count && ( in_targetBytes < 0 || deleted_bytes < in_targetBytes ) ) {
			DecrementReferenceCount( m_persistent.m_markedForDeletion[numberReleased].Key );
			deleted_bytes += DeleteUnreferencedAssets();
			++numberReleased;
			m_persistentChanged = true;
		}
		if( numberReleased > 0 ) {	// remove only the ones that we've dealt with
			m_persistent.m_markedForDeletion.RemoveRange( 0, numberReleased );
			m_persistentChanged = true;
		}
		return( deleted_bytes );
	}

	// NOTE: this only deletes fully downloaded assets. this does not stop the downloads of those assets if they happen to be in the queue
	// NOTE: we stop tracking the asset's reference count
	private long DeleteUnreferencedAssets( long in_targetBytes = -1 ) {
		long deleted_bytes = 0;
		List<string> remove_from_reference_counting = new List<string>();	// can't removed tracked data while iterating, so track these first
		foreach( KeyValuePair<string, int> kvp in m_persistent.m_assetRequestReferenceCount ) {
			if( kvp.Value <= 0 ) {
				long dataSize = AppSingleton<MultiPartDownloadSystem>.GetInstance().GetDownloadSizeBytes( kvp.Key );
				if( AppSingleton<MultiPartDownloadSystem>.GetInstance().DeleteAsset( kvp.Key ) ) {
					deleted_bytes += dataSize;
					remove_from_reference_counting.Add( kvp.Key );
					if( in_targetBytes >= 0 && deleted_bytes >= in_targetBytes ) {
						break;
					}
				} else {
					LogUtils.WarningLog( "attempt to delete asset " + kvp.Key + " failed" );
				}
			}
		}
		for( int i = 0; i < remove_from_reference_counting.Count; ++i ) {
			m_persistent.m_assetRequestReferenceCount.Remove( remove_from_reference_counting[i] );
		}
		m_persistentChanged = true;
		return( deleted_bytes );
	}

	private long RebuildDownloadRequestList() {
		// for the sum of sizes amount
		long sume_bytes = 0;

		// clear all current requests
		AppSingleton<MultiPartDownloadSystem>.GetInstance().ClearDownloadRequests();

		// for each key in the queue, for each asset in key, if downloadIfNecessary, add request - O(n*m)
		// remove request queue items that would not or would no longer require asset download
		OfflineManager.OfflineState state = AppSingleton<OfflineManager>.GetInstance().GetOfflineState();
		bool initiate_background_downloads = (
			!AppSingleton<OfflineManager>.GetInstance().IsInOfflineMode() ||
			state == OfflineManager.OfflineState.OFFLINE_DOWNLOAD_AVAILABLE ||
			state == OfflineManager.OfflineState.OFFLINE_ASSEMBLED
		);
		for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
			ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( m_persistent.m_requestQueue[i].Key );
			bool ready = true;
			for( int j = 0; asset_list != null && j < asset_list.Length; ++j ) {
				if( AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetStatus( asset_list[j].File, false ) != MultiPartDownloadSystem.AssetStatus.READY ) {
					ready = false;
					if( initiate_background_downloads ) {
						AppSingleton<MultiPartDownloadSystem>.GetInstance().AddDownloadRequest( asset_list[j].File );
					}
				}
			}
			if( ready ) {
				m_persistent.m_requestQueue.RemoveAt( i );	// can do this because it won't download and cause assembly, so no ordering issues are present
				--i;	//  we need to match the current index we're at
				m_persistentChanged = true;
			}
		}

		// build a new aggregate list of {file, size} that are required by keys currently in the queue, only include those not in successful if all assets of the key are now saved and assembled
		Dictionary<string, long> aggregate_files_and_sizes = null;
		for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
			if( !m_persistent.m_requestKeyProgressInclusion.ContainsKey( m_persistent.m_requestQueue[i].Key ) ) {
				List<string> inclusion_list = null;
				ManifestAsset[] asset_list = m_manifest.GetValueOrDefault( m_persistent.m_requestQueue[i].Key );
				for( int j = 0; j < asset_list.Length; ++j ) {
					if( AppSingleton<MultiPartDownloadSystem>.GetInstance().GetAssetStatus( asset_list[j].File, false ) != MultiPartDownloadSystem.AssetStatus.READY ) {
						if( inclusion_list == null ) { inclusion_list = new List<string>(); }
						inclusion_list.Add( asset_list[j].File );
						if( aggregate_files_and_sizes == null ) { aggregate_files_and_sizes = new Dictionary<string, long>(); }
						aggregate_files_and_sizes.AddOrUpdate( asset_list[j].File, asset_list[j].FinalSize );
					}
				}
				if( inclusion_list != null ) {
					m_persistent.m_requestKeyProgressInclusion.Add( m_persistent.m_requestQueue[i].Key, inclusion_list );
				}
			}
		}

		// use this to sum up the final sizes (when this key is done its assets will then take up this space)
		if( aggregate_files_and_sizes != null ) {
			foreach( KeyValuePair<string, long> kvp in aggregate_files_and_sizes ) {
				sume_bytes += kvp.Value;
			}
		}

		// remove redundant entries from request key progress inclusion list
		List<string> remove_redundant_from_inclusion = null;
		foreach( KeyValuePair<string, List<string>> kvp in m_persistent.m_requestKeyProgressInclusion ) {
			bool redundant = true;
			for( int i = 0; i < m_persistent.m_requestQueue.Count; ++i ) {
				if( m_persistent.m_requestQueue[i].Key == kvp.Key ) {
					redundant = false;
					break;
				}
			}
			if( redundant ) {
				if( remove_redundant_from_inclusion == null ) { remove_redundant_from_inclusion = new List<string>(); }
				remove_redundant_from_inclusion.Add( kvp.Key );
			}
		}
		if( remove_redundant_from_inclusion != null ) {
			for( int i = 0; i < remove_redundant_from_inclusion.Count; ++i ) {
				m_persistent.m_requestKeyProgressInclusion.Remove( remove_redundant_from_inclusion[i] );
			}
		}

		return( sume_bytes );
	}


	// ========================================
	// Properties
	// ========================================

	// downloadmanager state
	public InitState GetInitState() { return( m_initState ); }



	// ========================================
	// Member Variables
	// ========================================

	private InitState				m_initState;
	private PersistentData			m_persistent = new PersistentData();
	private bool					m_persistentChanged;

	private Dictionary<string, ManifestAsset[]> m_manifest;
}
