/*
 * Wraps the native query functions exposed as static members of NativeMbCheckApi and copies their
 * results into managed objects or collections that the caller creates and passes in. Most methods
 * build an empty native struct and hand it to one native call by ref or out. They copy fields
 * across only when that call returns true; on false the caller's object is left exactly as it was.
 * List results arrive as a count plus a pointer to one contiguous native block. The code walks
 * that block by a fixed stride, copies each element, releases the element's marshaled fields with
 * DestroyStructure, then frees the block with FreeCoTaskMem. Every query method turns any
 * exception into ClientApplicationException, and only GetDraberiaFiles and GetExclusionList call
 * other methods of this class.
 */
using System;

using System.Runtime.InteropServices;

using System.Collections.Generic;

using System.Diagnostics;

using DrabeRia.JSON;

namespace DrabeRia.Libs
{
	/// <summary>
	/// Holds no native handle of its own. The only instance field is the disposed flag, so the
	/// disposal methods touch nothing but that flag, trace output and the garbage collector; each
	/// query goes straight to the static native entry points and keeps nothing between calls.
	/// </summary>
	public class MbCheckFactory: IDisposable
	{
		/***********************************************************/
        public void GetLastAccessDate(LastAccessTime lastAccessTime)
        {
            // There is no null check before the try. A null lastAccessTime therefore only fails
            // when the native call succeeds and the first property is written, and that
            // NullReferenceException is then wrapped by the catch like any other error.
            try
            {
                // The default constructor gives a zeroed struct, and the native call fills it in
                // place through the ref parameter.
                LAST_ACCESS_DATE lastAccessDate = new LAST_ACCESS_DATE();
                bool gotInfo = NativeMbCheckApi.GetLastAccessDate(
                ref lastAccessDate);
                // A false return is silent: no exception is raised, and lastAccessTime keeps
                // whatever values the caller put in it beforehand.
                if (gotInfo)
                {
                    // The two timestamps are copied one field each. The native SirusLastAccessTime
                    // feeds the managed Sirius property.
                    lastAccessTime.KeyStone = lastAccessDate.KeyStoneLastAccessTime;
                    lastAccessTime.Sirius = lastAccessDate.SirusLastAccessTime;
                }
            }
            catch (Exception e)
            {
                // Only the text produced by ExceptionInfo.GetExceptionMessage is passed into the
                // new exception, so callers always see ClientApplicationException whatever the
                // native layer or the marshaler threw.
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

		/*****************************************************/
		public void GetLastLicensingError(LastLicensingError LastLicenseErr)
	  {
	  	// LastLicenseErr is the caller's managed object, while the local LastLicensingError below
	  	// is the native struct that the call fills.
	  	try
	    {
	    	LAST_LICENSING_ERROR LastLicensingError = new LAST_LICENSING_ERROR();
	    	// The struct goes by ref. The bool result decides whether anything is copied back.
	    	bool gotInfo = NativeMbCheckApi.GetLastLicensingError(ref LastLicensingError);
	    	if(gotInfo) {
	        	// The struct field LastLicensingError is the only value taken, and it lands in the
	        	// managed count member; a false return leaves count unchanged.
	        	LastLicenseErr.count = LastLicensingError.LastLicensingError;
	        }	    	    
		} catch (Exception e) {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
	    }
	  }
  		/*****************************************************/
        public void GetKeystoneFailureCount(KeystoneFailureCount KFCount)
        {
            // The null check is a Trace.Assert, not an ArgumentNullException. It sits outside the
            // try, so its outcome is decided by the configured trace listeners rather than by the
            // catch below.
            Trace.Assert(KFCount != null);

            try
            {
                // This zero-initialised struct receives the native failure count in place.
                KEYSTONE_FAILURE_COUNT KFC = new KEYSTONE_FAILURE_COUNT();
                bool gotInfo = NativeMbCheckApi.GetKeystoneFailureCount(ref KFC);

                if (gotInfo)
                {

                    // Only the count is copied. When gotInfo is false, KFCount.count keeps its
                    // earlier value.
                    KFCount.count =  KFC.KeystoneFailureCount;

                }

            }

            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }

        }
        /************************************************/
        public void GetProxyServerSettings(ProxyServerSettings proxyServerConfig)
        {
            // This trace assertion expects the caller to pass an already created settings object,
            // as the other getters do.
            Trace.Assert(proxyServerConfig != null);

            try
            {
                // The proxy settings are read into this local struct first, so nothing reaches
                // proxyServerConfig unless the native call reports success.
                PROXY_SERVER_SETTINGS proxyServerSetting = new PROXY_SERVER_SETTINGS();
                bool gotInfo = NativeMbCheckApi.GetProxyServerSettings(ref proxyServerSetting);
                // Every assignment sits inside this branch, so a false return never leaves
                // proxyServerConfig partly updated with fresh values.
                if (gotInfo)
                {
                    proxyServerConfig.UseProxyServer = proxyServerSetting.UseProxyServer;
                    proxyServerConfig.ProxyNeedAuth = proxyServerSetting.ProxyNeedAuth;
                    // The port is copied in the same step as the server name, which keeps the pair
                    // from a single native read.
                    proxyServerConfig.ProxyPort = proxyServerSetting.ProxyPort;
                    proxyServerConfig.ProxyServer = proxyServerSetting.ProxyServer;
                    proxyServerConfig.ProxyNeedAuth = proxyServerSetting.ProxyNeedAuth;
                    proxyServerConfig.ProxyUserName = proxyServerSetting.ProxyUserName;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

        /*****************************************************/
		public void GetUserAccess(UserAccessRight userAccessRight)
		{
			// This trace assertion on the target object precedes the try, as in the other
			// single-struct getters.
			Trace.Assert(userAccessRight != null);
			try
            {
            	// The native call fills this struct with the user access limit.
            	USER_ACCESS UserAccess = new USER_ACCESS();
                bool gotInfo = NativeMbCheckApi.GetUserAccess(ref UserAccess);
                if (gotInfo)
                {
                    	// The single LimitUserAccess flag is the whole result of this query.
                    	userAccessRight.LimitUserAccess = UserAccess.LimitUserAccess;                    	
                }
            }
            catch (Exception e)
            {
            	throw new ClientApplicationException(
            		ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/********************************************/
		public void GetDisplayLanguage(DisplayLanguage displayLanguageSetting)
		{
				// The caller must supply the DisplayLanguage object, because the results are
				// written into it rather than returned.
				Trace.Assert(displayLanguageSetting != null);
				try{
					// The native struct's name differs from the parameter only in case, so both
					// names must be read carefully when editing this method.
					DISPLAY_LANGUAGE DisplayLanguageSetting = new DISPLAY_LANGUAGE();
					bool gotInfo = NativeMbCheckApi.GetDisplayLanguage(ref DisplayLanguageSetting);
					// The id and the name are copied together from one native read, so they always
					// describe the same language setting.
					if(gotInfo) {
						displayLanguageSetting.LanguageId = DisplayLanguageSetting.LanguageId;
						displayLanguageSetting.LanguageName = DisplayLanguageSetting.LanguageName;
					}
				}
				catch(Exception e)
				{					
					throw new ClientApplicationException(
						ExceptionInfo.GetExceptionMessage(e));
				
				}
				
								
		}
		/**********************************************/
		public void GetAutoStartService(AutoStartService autoStartServiceSetting)
		{
			// This trace assertion runs before the try; a null argument that gets past it fails at
			// the assignment and is wrapped.
			Trace.Assert(autoStartServiceSetting != null);
			try
			{
				// The native auto-start state is read into this local struct.
				AUTO_START_SERVICE AutoStartServiceSetting = new AUTO_START_SERVICE();
				bool gotInfo = NativeMbCheckApi.GetAutoStartService(ref AutoStartServiceSetting);
				if(gotInfo)
				{
					// Only State is copied, and only on success.
					autoStartServiceSetting.State = AutoStartServiceSetting.State;					
				}	
								
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));			
			}
		}
		/**********************************************/
		public void GetSelfProtectionEarlyStart(SelfProtectionEarlyStart selfProtectionEarlyStartSetting)
		{
			// This is the same precondition as the other state getters: the target object must
			// exist.
			Trace.Assert(selfProtectionEarlyStartSetting != null);
			try
			{
				// The local shares its name with the struct type's spelling, but it is the native
				// struct, not the caller's object.
				SELF_PROTECTION_EARLY_START SelfProtectionEarlyStart = new SELF_PROTECTION_EARLY_START();
				bool gotInfo = NativeMbCheckApi.GetSelfProtectionEarlyStart(ref SelfProtectionEarlyStart);
				if(gotInfo)
				{
					// This one flag is the entire result copied back.
					selfProtectionEarlyStartSetting.State = SelfProtectionEarlyStart.State;					
				}	
								
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));			
			}
		}
		/**********************************************/
		public void GetSelfProtectionDriverState(SelfProtectionDriverState selfProtectionDriverState)
		{
			// This trace assertion on the caller's object precedes native access.
			Trace.Assert(selfProtectionDriverState != null);
            try
            {
                // The local struct is named like the parameter but with a capital letter; it is
                // the native side of the copy.
                SELF_PROTECTION_DRIVER SelfProtectionDriverState = new SELF_PROTECTION_DRIVER();
                bool gotInfo = NativeMbCheckApi.GetSelfProtectionDriverState(ref SelfProtectionDriverState);
                if (gotInfo)
                {
                    // DriverState is copied across only when the native call succeeds.
                    selfProtectionDriverState.DriverState = SelfProtectionDriverState.DriverState;
                }

            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

		/**********************************************/
        public void GetTryUsage(TryUsage TryUsage)
        {
            // The parameter shares its type's name, TryUsage, so the member access below refers to
            // the argument.
            Trace.Assert(TryUsage != null);
            try
            {
                // TryState holds the native struct; its field of the same name is what gets
                // copied.
                TRY_USAGE TryState = new TRY_USAGE();
                bool gotInfo = NativeMbCheckApi.GetTryUsage(ref TryState);
                if (gotInfo)
                {
                    // This single-field copy is guarded by gotInfo like the others.
                    TryUsage.TryState = TryState.TryState;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/**********************************************/
		public void GetServiceConfigSettings(ServiceConfig ServiceConfig,string installPath)
		{
			// installPath goes to the native call with the struct, so the settings returned depend
			// on the folder named. GetDraberiaFiles calls this once for each product with a
			// non-empty folder, and each successful call overwrites the same three values.
			Trace.Assert(ServiceConfig != null);
            try
            {
                // The native call fills this zeroed struct for the given install path.
                SERVICE_CONFIG_SETTINGS serviceConfigSetting = new SERVICE_CONFIG_SETTINGS();

                // The native result is tested inline rather than through a gotInfo local, and the
                // effect is the same: copy on true, leave unchanged on false.
                if (NativeMbCheckApi.GetServiceConfigSettings(
                    ref serviceConfigSetting, installPath))
                {

                    // DelayInterval, DelayStart and MaxLogLevel are replaced together from a
                    // single native read.
                    ServiceConfig.DelayInterval = serviceConfigSetting.DelayInterval;
                    ServiceConfig.DelayStart = serviceConfigSetting.DelayStart;
                    ServiceConfig.MaxLogLevel = serviceConfigSetting.MaxLogLevel;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

		/**********************************************/
        public void GetContextMenuSettings(ContextMenuSetting ContextMenuSetting)
        {
            // This trace assertion on the target precedes the try.
            Trace.Assert(ContextMenuSetting != null);
            try
            {
                // The native struct receives the context menu state.
                CONTEXT_MENU_SETTING ContextMenuState = new CONTEXT_MENU_SETTING();
                bool gotInfo = NativeMbCheckApi.GetContextMenuSettings(ref ContextMenuState);
                if (gotInfo)
                {
                    // Only State is carried over to the caller's object.
                    ContextMenuSetting.State = ContextMenuState.State;
                }

            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /**********************************************/
        public void GetDataCollectionSettings(DataCollectionSetting DataCollectionSetting)
        {
            // The caller must pass the object that receives the data collection state.
            Trace.Assert(DataCollectionSetting != null);
            try
            {
                // This local native struct is filled by the call below.
                DATA_COLLECTION_SETTING DataCollectionState = new DATA_COLLECTION_SETTING();
                bool gotInfo = NativeMbCheckApi.GetDataCollectionSettings(ref DataCollectionState);
                if (gotInfo)
                {
                    // State is copied only when the native call returns true.
                    DataCollectionSetting.State = DataCollectionState.State;
                }

            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/*********************************************/
		public void GetContextEntries(List<string> contextMenuList)
		{
			// The list is appended to, not cleared, so entries from an earlier call or from the
			// caller remain in front.
			Trace.Assert(contextMenuList != null);
			try
			{
				// CmEntry receives a count and the address of a native block of entries. After the
				// call, that block is released by this method below.
				CONTEXT_MENU_ENTRIES CmEntry = new CONTEXT_MENU_ENTRIES();
                ENTRY_ITEM entry = new ENTRY_ITEM();
				// Nothing is read from the block unless this call reports success.
				bool gotInfo = NativeMbCheckApi.GetContextEntries(ref CmEntry);
                if (gotInfo)
                {
                    // The walk steps through the block one pointer width at a time: 8 bytes in a
                    // 64-bit process and 4 in a 32-bit one.
                    int entrySize = Marshal.SizeOf(typeof(System.IntPtr));
                    for (int i = 0; i < CmEntry.EntryCount; ++i)
                    {
                        // The address goes through ToInt64 so the offset is summed in 64 bits. For
                        // example, i = 3 in a 64-bit process reads EntryItem + 24.
                        IntPtr itrPtr = new IntPtr(
                           CmEntry.EntryItem.ToInt64() + (entrySize * i));
                        entry =
                          (ENTRY_ITEM)Marshal.PtrToStructure(itrPtr, typeof(ENTRY_ITEM));
                        contextMenuList.Add(entry.EntryName);
                        // DestroyStructure frees what the element's marshaled reference fields
                        // point to, not the slot itself. The slots go with the whole block below.
                        Marshal.DestroyStructure(itrPtr, typeof(ENTRY_ITEM));
                    }
                    // The block is freed once, after every element has been read. A zero count
                    // with a non-null pointer still frees it, while a null pointer is skipped.
                    if (CmEntry.EntryItem != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(CmEntry.EntryItem);
                }
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/*********************************************/
		public void GetShellExtBlockedList(List<ShellExtBlockItem> ShellExtBlockList)
        {
            // New items are appended after any already in ShellExtBlockList.
            Trace.Assert(ShellExtBlockList != null);
            try
            {
                // The native call returns the blocked entries as a count plus one contiguous block
                // in BlockedEntry.
                SHELLEXT_BLOCKED_LIST ShExBlock = new SHELLEXT_BLOCKED_LIST();
                BLOCKED_ITEM entry = new BLOCKED_ITEM();
                bool gotInfo = NativeMbCheckApi.GetShellExtBlockedList(ref ShExBlock);
                if (gotInfo)
                {
                    // The stride is the marshaled size of BLOCKED_ITEM, so element i sits at
                    // BlockedEntry + i × that size.
                    int entrySize = Marshal.SizeOf(typeof(BLOCKED_ITEM));
                    for (int i = 0; i < ShExBlock.EntryCount; ++i)
                    {
                        // The offset is computed in 64-bit arithmetic before being wrapped back
                        // into an IntPtr.
                        IntPtr itrPtr = new IntPtr(
                           ShExBlock.BlockedEntry.ToInt64() + (entrySize * i));
                        entry =
                          (BLOCKED_ITEM)Marshal.PtrToStructure(itrPtr, typeof(BLOCKED_ITEM));
                        // Each native pair becomes a new managed ShellExtBlockItem, so the list
                        // never refers to native memory.
                        ShellExtBlockItem item = new ShellExtBlockItem();
                        item.Key = entry.Key;
                        item.Value = entry.Value;
                    	ShellExtBlockList.Add(item);
                        // The element's own marshaled fields are released here, right after Key
                        // and Value have been copied.
                        Marshal.DestroyStructure(itrPtr, typeof(BLOCKED_ITEM));
                    }
                    // The outer block is released only after the loop, and only when the native
                    // side actually returned one.
                    if (ShExBlock.BlockedEntry != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(ShExBlock.BlockedEntry);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/*********************************************/
        public void GetNetworkAdapterList(List<NetworkAdapter> AdapterList)
        {
            // The adapters are appended to AdapterList in the order the native block holds them.
            Trace.Assert(AdapterList != null);
            try
            {
                // EntryList receives EntryCount and the pointer to a native block of adapter
                // records.
                NETWORKADAPTER_LIST EntryList = new NETWORKADAPTER_LIST();
                NETWORKADAPTER_ENTRY entry = new NETWORKADAPTER_ENTRY();
                bool gotInfo = NativeMbCheckApi.GetNetworkAdapterList(ref EntryList);
                if (gotInfo)
                {
                    // If NETWORKADAPTER_ENTRY marshals to 24 bytes, for example, the third adapter
                    // (i = 2) is read from NetworkAdapterEntry + 48.
                    int entrySize = Marshal.SizeOf(typeof(NETWORKADAPTER_ENTRY));
                    for (int i = 0; i < EntryList.EntryCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           EntryList.NetworkAdapterEntry.ToInt64() + (entrySize * i));
                        entry =
                          (NETWORKADAPTER_ENTRY)Marshal.PtrToStructure(itrPtr, typeof(NETWORKADAPTER_ENTRY));
                        // Name, MAC address and the disabled flag are copied into a fresh managed
                        // object per adapter.
                        NetworkAdapter item = new NetworkAdapter();
                        item.Name = entry.Name;
                        item.MACAddress = entry.MACAddress;
                        item.Disabled = entry.Disabled;
                    	AdapterList.Add(item);
                        // Per-element cleanup runs before the next iteration, so each element's
                        // native fields are released exactly once.
                        Marshal.DestroyStructure(itrPtr, typeof(NETWORKADAPTER_ENTRY));
                    }
                    // The whole adapter block is freed after all elements are copied.
                    if (EntryList.NetworkAdapterEntry != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(EntryList.NetworkAdapterEntry);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetPendingRebootFlag(List<PendingReboot> PendingRebootList)
        {
            // The result list must already exist, and pending reboot entries are appended to it.
            Trace.Assert(PendingRebootList != null);
            try
            {
                PENDING_REBOOT_LIST EntryList = new PENDING_REBOOT_LIST();
                // There is no initializer here because the variable is only read after
                // PtrToStructure assigns it inside the loop.
                PENDING_REBOOT_ENTRY entry;
                // A false return leaves PendingRebootList untouched.
                bool gotInfo = NativeMbCheckApi.GetPendingRebootFlag(ref EntryList);
                if (gotInfo)
                {
                    // The stride is the marshaled size of one pending reboot record.
                    int entrySize = Marshal.SizeOf(typeof(PENDING_REBOOT_ENTRY));
                    for (int i = 0; i < EntryList.EntryCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           EntryList.PendingRebootEntry.ToInt64() + (entrySize * i));
                        entry =
                          (PENDING_REBOOT_ENTRY)Marshal.PtrToStructure(itrPtr, typeof(PENDING_REBOOT_ENTRY));
                        // Only each entry's Name is kept, giving one PendingReboot per native
                        // element in native order.
                        PendingReboot item = new PendingReboot();
                        item.Name = entry.Name;
                        PendingRebootList.Add(item);
                        // This releases the marshaled fields of the element that was just read.
                        Marshal.DestroyStructure(itrPtr, typeof(PENDING_REBOOT_ENTRY));
                    }
                    // The block holding all entries is freed after the loop.
                    if (EntryList.PendingRebootEntry != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(EntryList.PendingRebootEntry);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetPendingFileRenameOperations(List<PendingOperations> PendingOperationList)
        {
            // The source and destination pairs are appended to the caller's list.
            Trace.Assert(PendingOperationList != null);
            try
            {
                PENDING_OPERATIONS_LIST EntryList = new PENDING_OPERATIONS_LIST();
                // This is assigned by PtrToStructure before any use, so no initializer is needed.
                PENDING_OPERATIONS_ENTRY entry;
                // EntryList receives the count and the PendingFileRenameOperations block pointer.
                bool gotInfo = NativeMbCheckApi.GetPendingFileRenameOperations(ref EntryList);
                if (gotInfo)
                {
                    int entrySize = Marshal.SizeOf(typeof(PENDING_OPERATIONS_ENTRY));
                    for (int i = 0; i < EntryList.EntryCount; ++i)
                    {
                        // Element i begins at PendingFileRenameOperations + i × entrySize.
                        IntPtr itrPtr = new IntPtr(
                           EntryList.PendingFileRenameOperations.ToInt64() + (entrySize * i));
                        entry =
                          (PENDING_OPERATIONS_ENTRY)Marshal.PtrToStructure(itrPtr, typeof(PENDING_OPERATIONS_ENTRY));
                        // Each rename operation keeps its Source and Destination together in one
                        // managed item.
                        PendingOperations item = new PendingOperations();
                        item.Source = entry.Source;
                        item.Destination = entry.Destination;
                        PendingOperationList.Add(item);
                        // The native copy of this element's fields is released after both values
                        // are held in managed form.
                        Marshal.DestroyStructure(itrPtr, typeof(PENDING_OPERATIONS_ENTRY));
                    }
                    // The array block is freed last, and only when it is non-null.
                    if (EntryList.PendingFileRenameOperations != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(EntryList.PendingFileRenameOperations);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/*********************************************/
        public void GetCodePage(CodePage CodePage)
        {
            // The caller's CodePage object receives the three code page values.
            Trace.Assert(CodePage != null);
            try
            {
                // The native struct is filled in place by the call.
                CODE_PAGE_INFO CodePageInfo = new CODE_PAGE_INFO();
                bool gotInfo = NativeMbCheckApi.GetCodePage(ref CodePageInfo);
                if (gotInfo)
                {
                    // The ANSI, Mac and OEM code page values are copied as one set from a single
                    // native read.
                    CodePage.ACP = CodePageInfo.ACP;
                    CodePage.MACCP = CodePageInfo.MACCP;
                    CodePage.OEMCP = CodePageInfo.OEMCP;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetDisplaySettings(DisplaySettings DisplaySettings)
        {
            // This trace assertion on the target precedes the try.
            Trace.Assert(DisplaySettings != null);
            try
            {
                // A zeroed struct for the native display values.
                DISPLAY_SETTINGS DisplaySet = new DISPLAY_SETTINGS();
                bool gotInfo = NativeMbCheckApi.GetDisplaySettings(ref DisplaySet);
                if (gotInfo)
                {
                    // Resolution, DPI, orientation and scaling are all copied only on success.
                    DisplaySettings.Resolution = DisplaySet.Resolution;
                    DisplaySettings.DPI = DisplaySet.DPI;
                	DisplaySettings.Orientation = DisplaySet.Orientation;
                    DisplaySettings.Scaling = DisplaySet.Scaling;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetDisabledStartUp(List<StartupInfo> DisabledStartupList)
        {
            // The disabled startup entries are appended to the caller's list.
            Trace.Assert(DisabledStartupList != null);
            try
            {
                // Entries receives NumOfEntry and the pStartUpEntries block.
                STARTUP_APP_LIST Entries = new STARTUP_APP_LIST();
                STARTUP_INFORMATION Info = new STARTUP_INFORMATION();
                bool gotInfo = NativeMbCheckApi.GetDisabledStartUp(ref Entries);
                if (gotInfo)
                {
                    // The stride is the marshaled size of STARTUP_INFORMATION, so entry i sits at
                    // pStartUpEntries + i × entrySize.
                    int entrySize = Marshal.SizeOf(typeof(STARTUP_INFORMATION));
                    for (int i = 0; i < Entries.NumOfEntry; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           Entries.pStartUpEntries.ToInt64() + (entrySize * i));
                        Info =
                          (STARTUP_INFORMATION)Marshal.PtrToStructure(itrPtr, typeof(STARTUP_INFORMATION));
                        // Every field of the native record is copied into a new StartupInfo before
                        // the native copy is released.
                        StartupInfo startupInfo = new StartupInfo();
                        startupInfo.Name = Info.Name;
                        startupInfo.Command = Info.Command;
                        startupInfo.Location = Info.Location;
                        startupInfo.Version = Info.Version;
                        startupInfo.InstallationDate = Info.InstallationDate;
                        startupInfo.MD5Hash = Info.MD5Hash;
                        startupInfo.FileSize = Info.FileSize;
                        DisabledStartupList.Add(startupInfo);
                        // This frees the element's marshaled fields once its values are in managed
                        // form.
                        Marshal.DestroyStructure(itrPtr, typeof(STARTUP_INFORMATION));
                    }
                    // The entry block is freed after the loop.
                    if (Entries.pStartUpEntries != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(Entries.pStartUpEntries);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetProgramDataFiles(ProgramDataFileInformation      programDataFileList)
        {
            // The caller's object must already hold a FileList collection, because items are added
            // into it.
            Trace.Assert(programDataFileList != null);
            try
            {
                // fileList receives the install folder, a file count and a pointer to the file
                // records.
                INSTALLED_FILE_LIST fileList = new INSTALLED_FILE_LIST();
                FILE_INFORMATION fileItem = new FILE_INFORMATION();
                bool gotInfo = NativeMbCheckApi.GetProgramDataFiles(ref fileList);
                if (gotInfo)
                {
                	// The folder is set before the loop, so it is filled even when FileCount is
                	// zero.
                	programDataFileList.InstalledFolder = fileList.InstalledFolder;
                    // Record i starts at pFileInfo + i × fileItemSize.
                    int fileItemSize = Marshal.SizeOf(typeof(FILE_INFORMATION));
                    for ( int i = 0; i < fileList.FileCount; ++i )
                    {
                        IntPtr itrPtr = new IntPtr(
                           fileList.pFileInfo.ToInt64() + ( fileItemSize * i ) );
                        fileItem =
                          ( FILE_INFORMATION ) Marshal.PtrToStructure( itrPtr, typeof( FILE_INFORMATION ) );
                        // Size, hash, version and date go into FileInformation, while the file
                        // name becomes the key under which it is stored.
                        FileInformation info = new FileInformation();
                        info.FileSize = fileItem.FileSize;
                        info.MD5Hash = fileItem.MD5Hash;
                        info.Version = fileItem.Version;
                        info.InstallationDate = fileItem.InstallationDate;
                        // Entries are added under FileName as key, merging into whatever FileList
                        // already holds.
                        programDataFileList.FileList.Add(fileItem.FileName, info );
                        // The element is released after its file name has been copied into a
                        // managed key.
                        Marshal.DestroyStructure( itrPtr, typeof( FILE_INFORMATION ) );
                    }
                    // The file block is freed after all records are read.
                    if ( fileList.pFileInfo != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( fileList.pFileInfo );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /*********************************************/
        public void GetMBPrivacyProgramDataFiles(ProgramDataFileInformation      programDataFileList)
        {
            // This is the same walk as GetProgramDataFiles but over the list from
            // GetMBPrivacyProgramDataFiles. Passing one object to both merges their files and
            // leaves InstalledFolder from the later successful call.
            Trace.Assert(programDataFileList != null);
            try
            {
                INSTALLED_FILE_LIST fileList = new INSTALLED_FILE_LIST();
                FILE_INFORMATION fileItem = new FILE_INFORMATION();
                // Only the native source differs from GetProgramDataFiles; the struct layouts are
                // the same.
                bool gotInfo = NativeMbCheckApi.GetMBPrivacyProgramDataFiles(ref fileList);
                if (gotInfo)
                {
                	// This overwrites any folder set by an earlier call on the same object.
                	programDataFileList.InstalledFolder = fileList.InstalledFolder;
                    int fileItemSize = Marshal.SizeOf(typeof(FILE_INFORMATION));
                    for ( int i = 0; i < fileList.FileCount; ++i )
                    {
                        IntPtr itrPtr = new IntPtr(
                           fileList.pFileInfo.ToInt64() + ( fileItemSize * i ) );
                        fileItem =
                          ( FILE_INFORMATION ) Marshal.PtrToStructure( itrPtr, typeof( FILE_INFORMATION ) );
                        // One FileInformation is built per native record, keyed by its file name.
                        FileInformation info = new FileInformation();
                        info.FileSize = fileItem.FileSize;
                        info.MD5Hash = fileItem.MD5Hash;
                        info.Version = fileItem.Version;
                        info.InstallationDate = fileItem.InstallationDate;
                        programDataFileList.FileList.Add(fileItem.FileName, info );
                        // Each record's marshaled fields are released after the copy.
                        Marshal.DestroyStructure( itrPtr, typeof( FILE_INFORMATION ) );
                    }
                    // The block is freed once, after the loop.
                    if ( fileList.pFileInfo != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( fileList.pFileInfo );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

        /*********************************************/
        public void GetCommonStartupInformation(
            CommonStartUpInformation commonStartUpInfo)
        {
            // The caller's object receives the folder name and the existence flag.
            Trace.Assert(commonStartUpInfo != null);
            try
            {
                // The native struct is filled in place.
                COMMON_STARTUP_INFO startUpInfo = new COMMON_STARTUP_INFO();
                bool gotInfo =
                    NativeMbCheckApi.GetCommonStartupInformation(ref startUpInfo);
                if (gotInfo)
                {

                    // The native field Exist maps to the managed Exists.
                    commonStartUpInfo.FolderName = startUpInfo.FolderName;
                    commonStartUpInfo.Exists = startUpInfo.Exist;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }

        }
        /***********************************************/
        public void GetInstalledApplicationList(List<InstalledApplication> installedApplicationList)
        {
            // The applications are appended in native order to the caller's list.
            Trace.Assert(installedApplicationList != null);
            try
            {
                // appList receives EntryCount and the pApplicationInfo block.
                INSTALLED_APPLICATION_LIST appList = new INSTALLED_APPLICATION_LIST();
                APPLICATION_INFO AppInfo = new APPLICATION_INFO();
                bool gotInfo = NativeMbCheckApi.GetInstalledApplicationList(ref appList);
                if (gotInfo)
                {
                    // The stride is the marshaled size of APPLICATION_INFO.
                    int installedAppSize = Marshal.SizeOf(typeof(APPLICATION_INFO));
                    for (int i = 0; i < appList.EntryCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           appList.pApplicationInfo.ToInt64() + (installedAppSize * i));
                        AppInfo =
                          (APPLICATION_INFO)Marshal.PtrToStructure(itrPtr, typeof(APPLICATION_INFO));
                        // Only the display name and version are kept per application.
                        InstalledApplication app = new InstalledApplication();
                        app.DisplayName = AppInfo.DisplayName;
                        app.DisplayVersion = AppInfo.DisplayVersion;
                        installedApplicationList.Add(app);
                        // This releases the element's native fields after copying.
                        Marshal.DestroyStructure(itrPtr, typeof(APPLICATION_INFO));
                    }
                    // The application block is freed after the loop.
                    if (appList.pApplicationInfo != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(appList.pApplicationInfo);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /************************************************/
        public void GetPartitionInformation(List<PartitionInformation> partitionInformation)
        {
            // The partitions are appended to the caller's list.
            Trace.Assert(partitionInformation != null);
            try
            {
                // partitionList receives the count and the pPartitionInfo block.
                PARTITION_INFO_LIST partitionList = new PARTITION_INFO_LIST();
                PARTITION_INFO partitionInfo = new PARTITION_INFO();
                bool gotInfo = NativeMbCheckApi.GetPartitionInformation(ref partitionList);
                if (gotInfo)
                {
                    // Partition i sits at pPartitionInfo + i × partitionInfoSize.
                    int partitionInfoSize = Marshal.SizeOf(typeof(PARTITION_INFO));
                    for ( int i = 0; i < partitionList.EntryCount; ++i )
                    {
                        IntPtr itrPtr = new IntPtr(
                           partitionList.pPartitionInfo.ToInt64() + ( partitionInfoSize * i ) );
                        partitionInfo =
                          ( PARTITION_INFO ) Marshal.PtrToStructure( itrPtr, typeof( PARTITION_INFO ) );
                        // Seven fields are copied per partition into a new managed object.
                        PartitionInformation info = new PartitionInformation();
                        info.DriveLetter = partitionInfo.DriveLetter;
                        info.DriveType = partitionInfo.DriveType;
                        info.FileSystem = partitionInfo.FileSystem;
                        info.FreeSpacePercentage = partitionInfo.FreeSpacePercentage;
                        // The native SystemPartition field maps to IsSystemPartition.
                        info.IsSystemPartition = partitionInfo.SystemPartition;
                        info.PhysicalDisk = partitionInfo.PhysicalDisk;
                        info.Size = partitionInfo.Size;
                        partitionInformation.Add( info );
                        // The element's native fields are released after the copy.
                        Marshal.DestroyStructure( itrPtr, typeof( PARTITION_INFO ) );
                    }
                    // The partition block is freed once, after all elements.
                    if ( partitionList.pPartitionInfo != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( partitionList.pPartitionInfo );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }

		/***************************************************/
		/// <summary>
		/// The method is for querying the blocked report.
		/// </summary>
		/// <param name="blockReport">
		/// A class to store the returned data.
		/// </param>
		public void GetBlockCount(BlockReport blockReport)
		{
			// This trace assertion on the target object precedes the try.
			Trace.Assert(blockReport != null);
			try {
				// The local differs from the parameter only in case: BlockReport is the native
				// struct, blockReport the caller's object.
				BLOCKED_REPORT BlockReport = new BLOCKED_REPORT();				
				bool gotInfo = NativeMbCheckApi.GetBlockedCount(ref BlockReport);
				if (gotInfo) {
                    // The five detection counters are copied together from one native read, so
                    // their totals come from the same moment.
                    blockReport.AeDetections = BlockReport.AeDetections;
					blockReport.ArwDetections = BlockReport.ArwDetections;
					blockReport.MwacDetections = BlockReport.MwacDetections;
					blockReport.RtpDetections = BlockReport.RtpDetections;
					blockReport.ScanDetections = BlockReport.ScanDetections;
				}
			}
			catch(Exception e) {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
		/// <summary>
		/// The method is for querying the browser download directory.
		/// </summary>
		/// <param name="BrowserInfo">
		/// A class to store the returned data.
		/// </param>
		public void GetBrowserDownloadDirs(BrowserInfo BrowserInfo)
		{
			// There is no null check on BrowserInfo. A null argument only fails at the first
			// assignment after a successful native call, and is then wrapped.
			try {
				// BrowserInfoList receives the default browser, a count and the pBrowserInfo
				// block.
				BROWSER_INFO_LIST BrowserInfoList = new BROWSER_INFO_LIST();
				BROWSER_INFO BrowserItem = new BROWSER_INFO();
				bool gotInfo = NativeMbCheckApi.GetBrowserDownloadDirs(ref BrowserInfoList);
				if (gotInfo) {
					// The default browser is set before the loop, so it is present even when no
					// browser entries come back.
					BrowserInfo.DefaultBrowser = BrowserInfoList.DefaultBrowser;
					// Entry i begins at pBrowserInfo + i × itemSize.
					int itemSize = Marshal.SizeOf(typeof(BROWSER_INFO));
				    for (int i = 0; i < BrowserInfoList.EntryCount; ++i)
				    {
				        IntPtr itrPtr = new IntPtr(
				           BrowserInfoList.pBrowserInfo.ToInt64() + (itemSize * i));
				        BrowserItem =
				          (BROWSER_INFO)Marshal.PtrToStructure(itrPtr, typeof(BROWSER_INFO));
				        // Name and Path are copied into a new item and appended to
				        // BrowserInfo.BrowserList, which must already exist; earlier items stay.
				        BrowserInfoItem browserInfoItem = new BrowserInfoItem();
				        browserInfoItem.Name = BrowserItem.Name;
				        browserInfoItem.Path = BrowserItem.Path;
				        BrowserInfo.BrowserList.Add(browserInfoItem);
				        // This releases the element's native fields after the copy.
				        Marshal.DestroyStructure(itrPtr, typeof(BROWSER_INFO));
				    }
				    // The browser block is freed after all entries are read.
				    if (BrowserInfoList.pBrowserInfo != IntPtr.Zero)
				    {
				        Marshal.FreeCoTaskMem(BrowserInfoList.pBrowserInfo);
				    }
				}
			}
			catch(Exception e) {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
		/// <summary>
		/// The method is for querying the memory dump file.
		/// </summary>
		/// <param name="MemoryDumpFileInfo">
		/// A class to store the returned data.
		/// </param>
		public void GetMemoryDumpFileInfo(MemoryDumpFileInfo MemoryDumpFileInfo)
		{
			// There is no null check on the argument, as in GetBrowserDownloadDirs.
			try {
				// The native struct carries the main dump file, its time, and a count plus pointer
				// for the minidump list.
				MEMORY_DUMP_FILE_INFORMATION MemoryDumpFile = new MEMORY_DUMP_FILE_INFORMATION();
				MINIDUMP_FILE MiniDumpFile = new MINIDUMP_FILE();
				bool gotInfo = NativeMbCheckApi.GetMemoryDumpFileInfo(ref MemoryDumpFile);
				if (gotInfo) {
					// The main dump file fields are copied before the minidump loop, so they are
					// set even with zero minidumps.
					MemoryDumpFileInfo.DumpFile = MemoryDumpFile.DumpFile;
					MemoryDumpFileInfo.LastModifiedTime = MemoryDumpFile.LastModifiedTime;
					// The stride is the marshaled size of one MINIDUMP_FILE record.
					int itemSize = Marshal.SizeOf(typeof(MINIDUMP_FILE));
				    for (int i = 0; i < MemoryDumpFile.EntryCount; ++i)
				    {
				        IntPtr itrPtr = new IntPtr(
				           MemoryDumpFile.pMinidumpFileList.ToInt64() + (itemSize * i));
				        MiniDumpFile =
				          (MINIDUMP_FILE)Marshal.PtrToStructure(itrPtr, typeof(MINIDUMP_FILE));
				        // Each minidump becomes a new MinidumpFile appended to
				        // MemoryDumpFileInfo.MinidumpFileList.
				        MinidumpFile minidumpFile = new MinidumpFile();
				        minidumpFile.FileName = MiniDumpFile.FileName;
				        minidumpFile.CreateTime = MiniDumpFile.CreateTime;
				        MemoryDumpFileInfo.MinidumpFileList.Add(minidumpFile);
				        // This frees the element's marshaled fields after the copy.
				        Marshal.DestroyStructure(itrPtr, typeof(MINIDUMP_FILE));
				    }
				    // The minidump block is freed once, after the loop.
				    if (MemoryDumpFile.pMinidumpFileList != IntPtr.Zero)
				    {
				        Marshal.FreeCoTaskMem(MemoryDumpFile.pMinidumpFileList);
				    }
				}
			}
			catch(Exception e) {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
		/// <summary>
		/// Embedded Windows XP check.
		/// </summary>
		public bool IsEmbeddedXP()
		{
			// The false default is only returned if the native call itself returns false, since a
			// thrown exception leaves the method by the catch.
			bool isEmbeddedXP = false;
			try {
				// The native answer is passed through unchanged.
				isEmbeddedXP = NativeMbCheckApi.IsEmbeddedXP();
			} catch(Exception e) {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
			// The value comes straight from the native call on success.
			return isEmbeddedXP;
		}
		/***************************************************/
        public string GetInstallationToken()
        {
            // The native return value replaces this initial value. On an exception the method
            // throws instead of returning anything.
            string installationToken = "";
            try {
                // The native string is returned as is, without trimming or checks.
                installationToken = NativeMbCheckApi.GetInstallationToken();
            } catch(Exception e) {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
            return installationToken;
        }
		/***************************************************/
		/// <summary>
		/// The method is for querying WFP.
		/// </summary>
		/// <param name="filteringPlatform">
		/// A class to store the returned data.
		/// </param>
        public bool GetWFPResults(WindowsFilteringPlatform filteringPlatform)
        {
        	// There is no null check on filteringPlatform, and its Categories collection must
        	// exist before a successful call.
        	try {
        		// WFPEntries receives a category count and the pWfpCategories block; each category
        		// then points at its own item block.
        		WFP_LIST WFPEntries = new WFP_LIST();
        		WFP_CATEGORY WFPCategoryEntry = new WFP_CATEGORY();
        		WFP_ITEM WFPItemEntry = new WFP_ITEM();
        		// Nothing is added when this returns false, though the method still returns true.
        		bool gotInfo = NativeMbCheckApi.GetWFPResults(ref WFPEntries);
        		if (gotInfo) {
        			// There are two strides, one for the category records and one for the item
        			// records inside each category.
        			int EntrySize = Marshal.SizeOf(typeof(WFP_CATEGORY));
        			int itemSize = Marshal.SizeOf(typeof(WFP_ITEM));
        			// The loop ends when i equals EntryCount, and a count of zero runs no passes.
        			for (int i = 0; i != WFPEntries.EntryCount; ++i) {
        				// Category i sits at pWfpCategories + i × EntrySize.
        				IntPtr itrPtr = new IntPtr(
        				   WFPEntries.pWfpCategories.ToInt64() + (EntrySize * i));
        				WFPCategoryEntry =
        				  (WFP_CATEGORY)Marshal.PtrToStructure(itrPtr, typeof(WFP_CATEGORY));
        				// A fresh item list per category means categories never share items.
        				List<WindowsFilteringPlatformItem> itemList = new List<WindowsFilteringPlatformItem>();
	        			// This inner walk covers the current category's own item block, using the
	        			// item stride.
	        			for ( int j = 0; j != WFPCategoryEntry.EntryCount; ++j) {
				        	// Item j sits at pWfpItemList + j × itemSize; for example, with a
				        	// 16-byte item, j = 2 is at offset 32.
				        	IntPtr itemPtr = new IntPtr(
				        	   WFPCategoryEntry.pWfpItemList.ToInt64() + (itemSize * j));
				        	WFPItemEntry = 
				        	   ( WFP_ITEM) Marshal.PtrToStructure( itemPtr, typeof(WFP_ITEM));
				        	// Name and description are passed to the item's constructor rather
				        	// than set as properties.
				        	itemList.Add(new WindowsFilteringPlatformItem(WFPItemEntry.Name,WFPItemEntry.Description));
				        	// This releases the item's marshaled fields after the copy.
				        	Marshal.DestroyStructure( itemPtr, typeof( WFP_ITEM ) );
	        			}
	        			// The category's item block is freed as soon as its items are copied,
	        			// while the category block waits until every category is done.
	        			if ( WFPCategoryEntry.pWfpItemList != IntPtr.Zero )
	        				Marshal.FreeCoTaskMem( WFPCategoryEntry.pWfpItemList );
	        			// The category is added only after its whole item list has been built.
	        			filteringPlatform.Categories.Add(new WindowsFilteringPlatformCategory(WFPCategoryEntry.Name,itemList));
        				// This releases the category element's own marshaled fields, such as its
        				// name.
        				Marshal.DestroyStructure( itrPtr, typeof( WFP_CATEGORY ) );
        			}
        			// The outer category block is freed after all categories and their item
        			// blocks.
        			if ( WFPEntries.pWfpCategories != IntPtr.Zero )
        				Marshal.FreeCoTaskMem( WFPEntries.pWfpCategories );
        		}
        	} catch ( Exception e ) {
        		throw new ClientApplicationException(
        		ExceptionInfo.GetExceptionMessage(e));
        	}
			// Reached whenever no exception is thrown, so true is returned even when the native
			// call reported failure and nothing was added.
			return true;
        }
		/***************************************************/
		~MbCheckFactory()
		{
			// Runs only if Dispose was never called, because Dispose suppresses finalization.
			Trace.WriteLine("*****~MbCheckAPI()****");
			// Passing false skips the managed branch, so no forced collection runs on the
			// finalizer thread.
			Dispose(false);
		}
		/************************************************/
		protected virtual void Dispose(bool disposing)
		{
			// Only the first call traces and sets the flag; any later call does nothing.
			if (!this.disposed)
			{
				// Only an explicit Dispose call reaches this branch.
				if (disposing)
				{
					Trace.WriteLine("Disposing of managed resources.");
					// This forces a full collection and then blocks until pending finalizers
					// finish.
					GC.Collect();
					GC.WaitForPendingFinalizers();
				}
				// No native handle is released here; this step only writes trace output before the
				// object is marked disposed.
				Trace.WriteLine("Disposing of unmanaged resources.");
				// The flag is set after both branches, so a second call skips all of the above.
				this.disposed=true;
			}
		}
		/*************************************************/
		public void Dispose()
		{
			// The trace line marks explicit disposal, separate from the finalizer's trace line.
			Trace.WriteLine("*****Call Dispose ****");
			// Passing true runs the managed branch, including the forced collection.
			Dispose(true);
			// Suppressing finalization keeps ~MbCheckFactory from calling Dispose(false) later for
			// an object already disposed.
			GC.SuppressFinalize(this);
		}
		/// <summary>
		/// Set only by Dispose(bool). No query method reads it, so queries behave the same after
		/// disposal.
		/// </summary>
		private bool disposed = false;
		/***************************************************/
        /// <param name="serviceInformation"> List of  service installed on the system </param>
        public void GetServiceList( Dictionary<string,ServiceItem> serviceInformation )
        {
            // The services are added into the caller's dictionary, keyed by service name.
            Trace.Assert(serviceInformation != null);
        	try 
        	{
				// serviceList receives NumOfServices and the pServiceEntry block.
				WINDOWS_SERVICE_LIST serviceList = new WINDOWS_SERVICE_LIST();
				SERVICE_ITEM serviceItem = new SERVICE_ITEM();
				bool gotInfo = NativeMbCheckApi.GetServiceList(ref serviceList);
                if (gotInfo)
                {
                    // Service i begins at pServiceEntry + i × serviceItemSize.
                    int serviceItemSize = Marshal.SizeOf(typeof(SERVICE_ITEM));
                    for (int i = 0; i < serviceList.NumOfServices; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           serviceList.pServiceEntry.ToInt64() + (serviceItemSize * i));
                        serviceItem =
                          (SERVICE_ITEM)Marshal.PtrToStructure(itrPtr, typeof(SERVICE_ITEM));
                        // Thirteen fields are copied into a new ServiceItem; the native Name
                        // becomes the key instead of a property.
                        ServiceItem service = new ServiceItem();
                        service.PathName = serviceItem.PathName;
                        service.State = serviceItem.State;
                        service.Version = serviceItem.Version;
                        service.InstallationDate = serviceItem.InstallationDate;
                        service.MD5Hash = serviceItem.MD5Hash;
                        service.FileSize = serviceItem.FileSize;
                        service.ServiceType = serviceItem.ServiceType;
                        service.StartMode = serviceItem.StartMode;
                        service.LaunchProtected = serviceItem.LaunchProtected;
                        service.AcceptPause = serviceItem.AcceptPause;
                        service.AcceptStop = serviceItem.AcceptStop;
                        service.ExitCode = serviceItem.ExitCode;
                        service.ServiceExists = serviceItem.ServiceExists;
                        // Dictionary.Add throws ArgumentException when a name is already present,
                        // whether from this list or an earlier call, and ArgumentNullException for
                        // a null name. The catch turns either one into ClientApplicationException.
                        serviceInformation.Add(serviceItem.Name, service);
                        // This releases the element's native fields after the copy and the insert.
                        Marshal.DestroyStructure(itrPtr, typeof(SERVICE_ITEM));
                    }
                    // The service block is freed after the loop.
                    if (serviceList.pServiceEntry != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(serviceList.pServiceEntry);
                    }
                }
        	}
            catch (Exception e)
            {
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
        	}
        }
        /***************************************************/
        /// <param name="driverItemList"> List of  driver installed on the system </param>
		public void GetDrabeRiaDriverList(Dictionary<string,DriverItem> driverItemList)
		{
            // The drivers are added into the caller's dictionary under their native names.
            Trace.Assert(driverItemList != null);
            try
            {
                // driverList receives NumOfDrivers and the pDriverEntry block from
                // GetDeviceDriverList.
                DEVICE_DRIVER_LIST driverList = new DEVICE_DRIVER_LIST();
                DEVICE_DRIVER_ITEM driverItem = new DEVICE_DRIVER_ITEM();
                bool gotInfo = NativeMbCheckApi.GetDeviceDriverList(ref driverList);
                if (gotInfo)
                {
                    // The stride is the marshaled size of DEVICE_DRIVER_ITEM.
                    int driverItemSize = Marshal.SizeOf(typeof(DEVICE_DRIVER_ITEM));
                    for (int i = 0; i < driverList.NumOfDrivers; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           driverList.pDriverEntry.ToInt64() + (driverItemSize * i));
                        driverItem =
                          (DEVICE_DRIVER_ITEM)Marshal.PtrToStructure(itrPtr, typeof(DEVICE_DRIVER_ITEM));
                        // Fifteen fields are copied per driver. The native FileExist maps to
                        // DriverFileExists, while Exists and RegistryExist keep their names.
                        DriverItem driver = new DriverItem();
                        driver.PathName = driverItem.PathName;
                        driver.Version = driverItem.Version;
                        driver.InstallationDate = driverItem.InstallationDate;
                        driver.State = driverItem.State;
                        driver.MD5Hash = driverItem.MD5Hash;
                        driver.FileSize = driverItem.FileSize;
                        driver.RegistryPath = driverItem.RegistryPath;
                        driver.ServiceType = driverItem.ServiceType;
                        driver.StartMode = driverItem.StartMode;
                        driver.AcceptPause = driverItem.AcceptPause;
                        driver.AcceptStop = driverItem.AcceptStop;
                        driver.ExitCode = driverItem.ExitCode;
                        driver.RegistryExist = driverItem.RegistryExist;
                        driver.Exists = driverItem.Exists;
                        driver.DriverFileExists = driverItem.FileExist;
                        // Dictionary.Add throws on a repeated or null driver name, and the catch
                        // wraps that exception.
                        driverItemList.Add(driverItem.Name, driver);
                        // This releases the element's marshaled fields.
                        Marshal.DestroyStructure(itrPtr, typeof(DEVICE_DRIVER_ITEM));
                    }
                    // The driver block is freed after all elements are read.
                    if (driverList.pDriverEntry != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(driverList.pDriverEntry);
                }
			}
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
		}
        /***************************************************/
        /// <param name="dependencyItemList"> List of  dependency service installed on the system </param>
		public void GetDependencies(Dictionary<string,DependencyItem> dependencyItemList)
		{
            // The dependencies are added into the caller's dictionary keyed by name.
            Trace.Assert(dependencyItemList != null);
            try
            {
                // dependencyList receives NumOfDependencies and the pDependencies block.
                DEPENDENCY_LIST dependencyList = new DEPENDENCY_LIST();
                DEPENDENCY_ITEM dependencyItem = new DEPENDENCY_ITEM();
                bool gotInfo = NativeMbCheckApi.GetDependencies(ref dependencyList);
                if (gotInfo)
                {
                    // Dependency i sits at pDependencies + i × dependencyItemSize.
                    int dependencyItemSize = Marshal.SizeOf(typeof(DEPENDENCY_ITEM));
                    for (int i = 0; i < dependencyList.NumOfDependencies; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           dependencyList.pDependencies.ToInt64() + (dependencyItemSize * i));
                        dependencyItem =
                          (DEPENDENCY_ITEM)Marshal.PtrToStructure(itrPtr, typeof(DEPENDENCY_ITEM));
                        // Six fields go into a new DependencyItem; Name is used only as the key.
                        DependencyItem dependency = new DependencyItem();
                        dependency.StartMode = dependencyItem.StartMode;
                        dependency.State = dependencyItem.State;
                        dependency.Type = dependencyItem.Type;
                        dependency.ExitCode = dependencyItem.ExitCode;
                        dependency.Exists = dependencyItem.Exists;
                        dependency.Path = dependencyItem.Path;
                        // A name that is already in the dictionary or is null makes Dictionary.Add
                        // throw, and the catch wraps it.
                        dependencyItemList.Add(dependencyItem.Name, dependency);
                        // This releases the element's native fields after the copy.
                        Marshal.DestroyStructure(itrPtr, typeof(DEPENDENCY_ITEM));
                    }
                    // The dependency block is freed once, after the loop.
                    if (dependencyList.pDependencies != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(dependencyList.pDependencies);
                    }
                }
			}
            catch(Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
		}
		/***************************************************/
		public void GetUserAccountList(List<UserAccountList> userAccountList)
		{
			// The accounts are appended to the caller's list.
			Trace.Assert(userAccountList != null);
			try 
			{
				// userList receives NumOfUserAccounts and the pAccountEntry block.
				USER_ACCOUNT_LIST userList = new USER_ACCOUNT_LIST();
				USER_ACCOUNT userItem = new USER_ACCOUNT();
				bool gotInfo = NativeMbCheckApi.GetUserAccountList(ref userList);
                if (gotInfo)
                {
                    // The stride is the marshaled size of USER_ACCOUNT.
                    int userItemSize = Marshal.SizeOf(typeof(USER_ACCOUNT));
                    for (int i = 0; i < userList.NumOfUserAccounts; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           userList.pAccountEntry.ToInt64() + (userItemSize * i));
                        userItem =
                          (USER_ACCOUNT)Marshal.PtrToStructure(itrPtr, typeof(USER_ACCOUNT));
                        // Each account keeps only its user name and account type.
                        UserAccountList user = new UserAccountList();
                        user.UserName = userItem.UserName;
                        user.AccountType = userItem.AccountType;
                        userAccountList.Add(user);
                        // This releases the element's marshaled fields once they are copied.
                        Marshal.DestroyStructure(itrPtr, typeof(USER_ACCOUNT));
                    }
                    // The account block is freed after the loop.
                    if (userList.pAccountEntry != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(userList.pAccountEntry);
                    }
                }
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
		public void GetLogOnUACInfo(UserAccessControlInformation uacInfo)
		{
			// The caller's object receives the UAC flag and the admin prompt setting.
			Trace.Assert(uacInfo != null);
			try 
			{
				UAC_SETTINGS uacSettings = new UAC_SETTINGS();
				// The struct goes as an out argument, so whatever the native call writes replaces
				// the preset value entirely.
				bool gotInfo = NativeMbCheckApi.GetLogUACStatus(
                    out uacSettings);
				if(gotInfo)
				{
					uacInfo.UACEnable = uacSettings.UACEnable;
					// The admin consent value is written to the trace before it is stored, so the
					// raw value appears in the trace output.
					Trace.WriteLine("ConsentPromptBehaviorAdmin: " + uacSettings.ConsentPromptBehaviorAdmin.ToString());
					uacInfo.ConsentPromptBehaviorAdmin = uacSettings.ConsentPromptBehaviorAdmin;
				}
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
		public void GetLogOnWIndowsOSInfo(WindowsOSInformation windowsOsInfo)
		{
			// The caller's object receives the OS details plus two platform flags.
			Trace.Assert(windowsOsInfo != null);
			try 
			{
				// The struct type's name uses mixed case, unlike the other native struct names.
				Windows_OS_INFORMATION windowsOs = new Windows_OS_INFORMATION();
				// The struct is passed out, so the native call decides all of its contents.
				bool gotInfo = NativeMbCheckApi.GetLogWindowsOSInformation(
                    out windowsOs);
				if(gotInfo)
				{
					// All fourteen OS fields are copied together, and only on success.
					windowsOsInfo.BuildNumber = windowsOs.BuildNumber;
					windowsOsInfo.Caption = windowsOs.Caption;
					windowsOsInfo.OsArchitecture = windowsOs.OSArchitecture;
					windowsOsInfo.SerialNumber = windowsOs.SerialNumber;
					windowsOsInfo.ServicePackMajorVersion = windowsOs.ServicePackMajorVersion;
					windowsOsInfo.ServicePackMinorVersion = windowsOs.ServicePackMinorVersion;
					windowsOsInfo.Version = windowsOs.Version;
					windowsOsInfo.LocalDateTime = windowsOs.LocalDateTime;
					windowsOsInfo.LastBootUpTime = windowsOs.LastBootUpTime;
					windowsOsInfo.UpTime = windowsOs.UpTime;
					windowsOsInfo.Manufacturer = windowsOs.Manufacturer;
					windowsOsInfo.Model = windowsOs.Model;
					windowsOsInfo.Hibernation = windowsOs.Hibernation;
					windowsOsInfo.FastStartup = windowsOs.FastStartup;
				}
				// These two flags are queried outside the if, so they are set even when the OS
				// information call returns false.
				windowsOsInfo.IsEmbeddedXP = NativeMbCheckApi.IsEmbeddedXP();
				// An exception from either extra flag call is wrapped by the same catch, and any
				// fields already copied stay in place.
				windowsOsInfo.IsW10Preview = NativeMbCheckApi.IsWin10PreviewEnabled();
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
        public void GetAntiVirusProduct(List<SecurityProductInformation> antiVirusProductList)
        {
            // The antivirus products are appended to the caller's list.
            Trace.Assert(antiVirusProductList != null);
            try
            {
                // productList receives ProductCount and the pItemEntries block.
                SECURITY_PRODUCT_LIST productList = new SECURITY_PRODUCT_LIST();
                SECURITY_SOFTWARE_ITEM item = new SECURITY_SOFTWARE_ITEM();
                bool gotInfo = NativeMbCheckApi.GetLogAntiVirusInformation(ref productList);
                if (gotInfo)
                {
                    int productListSize = Marshal.SizeOf(typeof(SECURITY_SOFTWARE_ITEM));
                    // The count is traced before the walk, which records how many products the
                    // native side reported.
                    Trace.WriteLine("Product list count: " + productList.ProductCount.ToString());
                    for (int i = 0; i < productList.ProductCount; ++i)
                    {
                        // Product i sits at pItemEntries + i × productListSize.
                        IntPtr itrPtr = new IntPtr(
                           productList.pItemEntries.ToInt64() + (productListSize * i));
                        item = (SECURITY_SOFTWARE_ITEM)Marshal.PtrToStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        SecurityProductInformation product = new SecurityProductInformation();
                        product.DisplayName = item.DisplayName;
                        // The native RealProtectionStatus maps to ProtectionStatus.
                        product.ProtectionStatus = item.RealProtectionStatus;
                        product.ProductUpToDate = item.ProductUpToDate;
                        // DestroyStructure runs before the add. The product already holds managed
                        // copies of the values, so this order does not change what is stored.
                        Marshal.DestroyStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        antiVirusProductList.Add(product);
                    }
                    // The product block is freed after every item has been read.
                    if (productList.pItemEntries != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(productList.pItemEntries);
                    }
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }

        }
		/***************************************************/
        public void GetAntiMalwareProduct(List<SecurityProductInformation> antiMalwareProductList)
        {
            // This has the same layout and walk as GetAntiVirusProduct; only the native source
            // call differs.
            Trace.Assert(antiMalwareProductList != null);
            try
            {
                SECURITY_PRODUCT_LIST productList = new SECURITY_PRODUCT_LIST();
                SECURITY_SOFTWARE_ITEM item = new SECURITY_SOFTWARE_ITEM();
                // This native call fills the shared SECURITY_PRODUCT_LIST layout with anti-malware
                // products.
                bool gotInfo = NativeMbCheckApi.GetLogAntiMalwareInformation(ref productList);
                if (gotInfo)
                {
                    int productListSize = Marshal.SizeOf(typeof(SECURITY_SOFTWARE_ITEM));
                    Trace.WriteLine("Product list count: " + productList.ProductCount.ToString());
                    // The loop runs ProductCount times, and a count of zero adds nothing but still
                    // frees a non-null block.
                    for (int i = 0; i < productList.ProductCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           productList.pItemEntries.ToInt64() + (productListSize * i));
                        item = (SECURITY_SOFTWARE_ITEM)Marshal.PtrToStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        SecurityProductInformation product = new SecurityProductInformation();
                        product.DisplayName = item.DisplayName;
                        // The RealProtectionStatus to ProtectionStatus mapping matches the
                        // antivirus variant.
                        product.ProtectionStatus = item.RealProtectionStatus;
                        product.ProductUpToDate = item.ProductUpToDate;
                        // The element's native fields are released before the managed product is
                        // appended.
                        Marshal.DestroyStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        antiMalwareProductList.Add(product);
                    }
                    // The block is freed once, after the loop.
                    if (productList.pItemEntries != IntPtr.Zero)
                    {
                        Marshal.FreeCoTaskMem(productList.pItemEntries);
                    }
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
        public void GetFireWallProduct(List<SecurityProductInformation> fireWallProductList)
        {
            // This third variant over SECURITY_PRODUCT_LIST reads firewall products.
            Trace.Assert(fireWallProductList != null);
            try
            {
                SECURITY_PRODUCT_LIST productList = new SECURITY_PRODUCT_LIST();
                SECURITY_SOFTWARE_ITEM item = new SECURITY_SOFTWARE_ITEM();
                // Only this native call distinguishes it from the antivirus and anti-malware
                // getters.
                bool gotInfo = NativeMbCheckApi.GetLogFireWallInformation(ref productList);
                if (gotInfo)
                {
                    int productListSize = Marshal.SizeOf(typeof(SECURITY_SOFTWARE_ITEM));
                    Trace.WriteLine("Product list count: " + productList.ProductCount.ToString());
                    // Entries are walked by the marshaled size of SECURITY_SOFTWARE_ITEM.
                    for (int i = 0; i < productList.ProductCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           productList.pItemEntries.ToInt64() + (productListSize * i));
                        item = (SECURITY_SOFTWARE_ITEM)Marshal.PtrToStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        SecurityProductInformation product = new SecurityProductInformation();
                        product.DisplayName = item.DisplayName;
                        // The same status field mapping as the other two security product getters.
                        product.ProtectionStatus = item.RealProtectionStatus;
                        product.ProductUpToDate = item.ProductUpToDate;
                        // Per-element cleanup happens before the append, as in the sibling
                        // methods.
                        Marshal.DestroyStructure(itrPtr, typeof(SECURITY_SOFTWARE_ITEM));
                        fireWallProductList.Add(product);
                    }
                    if (productList.pItemEntries != IntPtr.Zero)
                    {
                        // The firewall block is freed after all items.
                        Marshal.FreeCoTaskMem(productList.pItemEntries);
                    }
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }

        }
        /***************************************************/
        /// <summary>
        ///  The QueryWmiStatus procedure returns the state of the Wmi service.
        /// </summary>
        public bool QueryWmiStatus()
        {
            // This false default is only returned when the native call returns false.
            bool bWMIStatus = false;
            try 
            {
				// The native result is passed back unchanged.
				bWMIStatus = NativeMbCheckApi.QueryWmiStatus();
            }
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
			return bWMIStatus;
        }
        /***************************************************/
        /// <summary>
        /// This procedure is for Kovter infection check.
        /// </summary>
        public bool QueryKovterStatus()
        {
            // The result is false unless the native call reports otherwise.
            bool bKovterInfected = false;
            try
            {
                // The native call's answer is returned directly.
                bKovterInfected = NativeMbCheckApi.GetKovterInfection();
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
            return bKovterInfected;
        }
		/***************************************************/
        public string GeUserMachineId()
        {
            // The native call's result replaces this initial value; on failure the method throws
            // rather than returning it.
            string machineId = "";
            try
            {
                // The identifier is returned exactly as the native call gives it.
                machineId = NativeMbCheckApi.GetMachineId();
            }
            catch(Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
            return machineId;
        }
		/***************************************************/
        public string GetMachineIdV3()
        {
            // This is a separate native entry point from GetMachineId, and the two identifiers are
            // fetched independently.
            string machineId = "";
            try {
                // The native string is passed through unchanged.
                machineId = NativeMbCheckApi.GetMachineIdV3();
            } catch (Exception e) {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
            return machineId;
        }
		/***************************************************/
        public void GetDraberiaFiles( List<SecurityFileformation> installedFileList, ServiceConfig serviceConfig)
        {
            // Only installedFileList is asserted. serviceConfig goes on to
            // GetServiceConfigSettings, which asserts it itself whenever a product has a non-empty
            // folder.
            Trace.Assert(installedFileList != null);
            try
            {
                // app receives NumOfProduct and the pProductEntries block. Each product record
                // then points at its own file block, so this is a two-level walk.
                DRABERIA_INSTALLED_SOFTWARE app = new DRABERIA_INSTALLED_SOFTWARE();
                FILE_INFORMATION fileItem = new FILE_INFORMATION();
                SECURITY_FILE_LIST securityList = new SECURITY_FILE_LIST();
                // Nothing is read or freed when this returns false.
                bool gotInfo = NativeMbCheckApi.GetDraberiaFiles(ref app);
                if (gotInfo)
                {
                    // Two strides are needed: entrySize for the outer product records and
                    // fileItemSize for each product's file records.
                    int fileItemSize = Marshal.SizeOf(typeof(FILE_INFORMATION));
                    int entrySize = Marshal.SizeOf(typeof(SECURITY_FILE_LIST));
                    Trace.WriteLine("Installed FileList Size: " + entrySize.ToString());
                    Trace.WriteLine("Product count: " + app.NumOfProduct.ToString());
                    // The outer loop runs once per product record.
                    for (int j = 0; j < app.NumOfProduct; ++j )
                    {
                        // Product j sits at pProductEntries + j × entrySize; for example, with a
                        // 40-byte record, j = 2 is at offset 80.
                        IntPtr itrPtr = new IntPtr(
                           app.pProductEntries.ToInt64() + (entrySize * j));
                        securityList = ( SECURITY_FILE_LIST ) Marshal.PtrToStructure(itrPtr, typeof(SECURITY_FILE_LIST));
                        // The file count and file pointer are saved in locals because the file
                        // block is still freed after DestroyStructure has run on the product
                        // record.
                        int fileItemCount = securityList.FileCount;
                        IntPtr fileInfoPtr = securityList.pFileInfo;
                        Trace.WriteLine("FileCount: " + fileItemCount.ToString());
                        SecurityFileformation service = new SecurityFileformation();
                        service.InstalledFolder = securityList.InstalledFolder;
                        // Each product with a non-empty folder calls GetServiceConfigSettings.
                        // With several products, serviceConfig ends with the values from the last
                        // such call that succeeded.
                        if(!string.IsNullOrEmpty(service.InstalledFolder))
                        {
                            // An exception here is already a ClientApplicationException, and the
                            // catch below wraps it once more.
                            GetServiceConfigSettings(serviceConfig,service.InstalledFolder);                        	
                        }
                        service.DisplayName = securityList.DisplayName;
                        service.InstallationDate = securityList.InstallDate;
                        // The inner walk covers this product's own file block, starting at
                        // fileInfoPtr.
                        for ( int i = 0; i < fileItemCount; ++i )
                        {
                            // File i of this product sits at fileInfoPtr + i × fileItemSize.
                            IntPtr fileItemPtr = new IntPtr(
                               fileInfoPtr.ToInt64() + ( fileItemSize * i ) );
                            fileItem = ( FILE_INFORMATION ) Marshal.PtrToStructure( fileItemPtr, typeof( FILE_INFORMATION ) );
                            FileInformation info = new FileInformation();
                            info.Version = fileItem.Version;
                            info.InstallationDate = fileItem.InstallationDate;
                            info.FileSize = fileItem.FileSize;
                            info.MD5Hash = fileItem.MD5Hash;
                            // The element is destroyed before the add, but fileItem already holds
                            // a managed copy of FileName, so the key is unaffected.
                            Marshal.DestroyStructure( fileItemPtr, typeof( FILE_INFORMATION ) );
                            // Files are keyed by name in this product's FileList.
                            service.FileList.Add( fileItem.FileName, info );
                        }
                        // This releases the product record's own marshaled fields, such as its
                        // folder and display name.
                        Marshal.DestroyStructure( itrPtr, typeof( SECURITY_FILE_LIST ) );
                        installedFileList.Add( service );
                        // Each product's file block is freed inside the outer loop, while the
                        // product block itself waits until after the loop.
                        if ( fileInfoPtr != IntPtr.Zero )
                            Marshal.FreeCoTaskMem( fileInfoPtr );
                    }
                    // The outer product block is freed last.
                    if ( app.pProductEntries != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( app.pProductEntries );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
        public void GetMBPrivacyFiles(List<SecurityFileformation> installedFileList)
        {
            // This is the same two-level walk as GetDraberiaFiles over a different native source,
            // and it reads no service configuration.
            Trace.Assert(installedFileList != null);
            try
            {
                DRABERIA_INSTALLED_SOFTWARE app = new DRABERIA_INSTALLED_SOFTWARE();
                FILE_INFORMATION fileItem = new FILE_INFORMATION();
                SECURITY_FILE_LIST securityList = new SECURITY_FILE_LIST();
                // This fills the same DRABERIA_INSTALLED_SOFTWARE layout as GetDraberiaFiles.
                bool gotInfo = NativeMbCheckApi.GetDraberiaPrivacyFiles(ref app);
                if (gotInfo)
                {
                    int fileItemSize = Marshal.SizeOf(typeof(FILE_INFORMATION));
                    int entrySize = Marshal.SizeOf(typeof(SECURITY_FILE_LIST));
                    Trace.WriteLine("Installed FileList Size: " + entrySize.ToString());
                    Trace.WriteLine("Product count: " + app.NumOfProduct.ToString());
                    // One SecurityFileformation is built per product record.
                    for (int j = 0; j < app.NumOfProduct; ++j )
                    {
                        // Product j is at pProductEntries + j × entrySize.
                        IntPtr itrPtr = new IntPtr(
                           app.pProductEntries.ToInt64() + (entrySize * j));
                        securityList = ( SECURITY_FILE_LIST ) Marshal.PtrToStructure(itrPtr, typeof(SECURITY_FILE_LIST));
                        // The count and pointer are kept so the file block can be freed after the
                        // product record is destroyed.
                        int fileItemCount = securityList.FileCount;
                        IntPtr fileInfoPtr = securityList.pFileInfo;
                        Trace.WriteLine("FileCount: " + fileItemCount.ToString());
                        SecurityFileformation service = new SecurityFileformation();
                        // The folder is copied but not used for any further lookup here.
                        service.InstalledFolder = securityList.InstalledFolder;
                        service.DisplayName = securityList.DisplayName;
                        service.InstallationDate = securityList.InstallDate;
                        for ( int i = 0; i < fileItemCount; ++i )
                        {
                            // File i sits at fileInfoPtr + i × fileItemSize.
                            IntPtr fileItemPtr = new IntPtr(
                               fileInfoPtr.ToInt64() + ( fileItemSize * i ) );
                            fileItem = ( FILE_INFORMATION ) Marshal.PtrToStructure( fileItemPtr, typeof( FILE_INFORMATION ) );
                            FileInformation info = new FileInformation();
                            info.Version = fileItem.Version;
                            info.InstallationDate = fileItem.InstallationDate;
                            info.FileSize = fileItem.FileSize;
                            info.MD5Hash = fileItem.MD5Hash;
                            // The native fields are released once the values, including the file
                            // name, exist in managed form.
                            Marshal.DestroyStructure( fileItemPtr, typeof( FILE_INFORMATION ) );
                            service.FileList.Add( fileItem.FileName, info );
                        }
                        // This destroys the product record's marshaled fields after its files are
                        // copied.
                        Marshal.DestroyStructure( itrPtr, typeof( SECURITY_FILE_LIST ) );
                        installedFileList.Add( service );
                        // This product's file block is freed before moving to the next product.
                        if ( fileInfoPtr != IntPtr.Zero )
                            Marshal.FreeCoTaskMem( fileInfoPtr );
                    }
                    // The product block is freed after every product.
                    if ( app.pProductEntries != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( app.pProductEntries );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
		public void GetComputerSystem(Computer computerSystem)
		{
			// The caller's object receives the computer's domain, name, user and role data.
			Trace.Assert(computerSystem != null);
			try 
			{
				COMPUTER_SYSTEM cs = new COMPUTER_SYSTEM();
				// The struct is passed out, so the native call sets all of its contents.
				bool gotInfo = NativeMbCheckApi.GetComputerSystem(out cs);
				if(gotInfo)
				{
					// The five fields are copied together, only on success.
					computerSystem.Domain = cs.Domain;
					computerSystem.Name = cs.Name;
					computerSystem.UserName = cs.UserName;
					computerSystem.DomainRole = cs.DomainRole;
					computerSystem.AccountType = cs.AccountType;					
				}				
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
        public void GetMalwareStartupInfo( List<StartupInfo> startupList )
        {
            // The startup entries are appended to the caller's list.
            Trace.Assert( startupList != null );
            try
            {
                // This uses the same STARTUP_APP_LIST layout as GetDisabledStartUp, filled here by
                // GetStartupList.
                STARTUP_APP_LIST startupEntries = new STARTUP_APP_LIST();
                STARTUP_INFORMATION startupItem = new STARTUP_INFORMATION();
                bool gotInfo = NativeMbCheckApi.GetStartupList( ref startupEntries );
                if ( gotInfo )
                {
                    // Entry i sits at pStartUpEntries + i × startupSize.
                    int startupSize = Marshal.SizeOf( typeof( STARTUP_INFORMATION ) );
                    for ( int i = 0; i < startupEntries.NumOfEntry; ++i )
                    {
                        IntPtr itrPtr = new IntPtr(
                           startupEntries.pStartUpEntries.ToInt64() + ( startupSize * i ) );
                        startupItem =
                          ( STARTUP_INFORMATION ) Marshal.PtrToStructure( itrPtr, typeof( STARTUP_INFORMATION ) );
                        // All seven fields are copied into a new StartupInfo.
                        StartupInfo software = new StartupInfo();
                        software.Name = startupItem.Name;
                        software.Command = startupItem.Command;
                        software.Location = startupItem.Location;
                        software.Version = startupItem.Version;
                        software.InstallationDate = startupItem.InstallationDate;
                        software.MD5Hash = startupItem.MD5Hash;
                        software.FileSize = startupItem.FileSize;
                        // The element is released before the append, after every value has been
                        // copied.
                        Marshal.DestroyStructure( itrPtr, typeof( STARTUP_INFORMATION ) );
                        startupList.Add( software );
                    }
                    // The startup block is freed after the loop.
                    if ( startupEntries.pStartUpEntries != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( startupEntries.pStartUpEntries );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
		public void GetUpdateInformation(UpdateInformation updateInformation)
		{
			// The caller's object receives the version, identity and update settings.
			Trace.Assert(updateInformation != null);
			try 
			{
				// The struct is filled through an out argument below.
				UPDATE_INFORMATION info = new UPDATE_INFORMATION();
				bool gotInfo = NativeMbCheckApi.GetUpdateInformation(out info);
				if(gotInfo)
				{
					// The thirteen update fields are copied together, only when the native call
					// succeeds.
					updateInformation.InstallerVersion = info.InstallerVersion;
					updateInformation.ControllerVersion = info.ControllerVersion;
					updateInformation.DbVersion = info.DbVersion;
					updateInformation.DbclsPkgVersion = info.DbclsPkgVersion;
					updateInformation.WacIntegration = info.WacIntegration;
					updateInformation.MachineId = info.MachineId;
					updateInformation.InstallationToken = info.InstallationToken;
					updateInformation.LicenseState = info.LicenseState;
					updateInformation.AutoUpdateInterval = info.AutoUpdateInterval;
					updateInformation.EnableAutoUpdateDbcls = info.EnableAutoUpdateDbcls;
					// The native field EnableAutoUupdateSdkctlr feeds the managed
					// EnableAutoUpdateSdkctlr.
					updateInformation.EnableAutoUpdateSdkctlr = info.EnableAutoUupdateSdkctlr;					
                    updateInformation.BetaOptIn = info.BetaOptIn;					
                    updateInformation.PendingInstallerPath = info.PendingInstallerPath;					
				}				
			}
			catch(Exception e)
			{
				throw new ClientApplicationException(
				ExceptionInfo.GetExceptionMessage(e));
			}
		}
		/***************************************************/
        public void GetCompatibilityList(List<CompabilityEntry> compatibilityFileList)
        {
            // The compatibility entries are appended to the caller's list.
            Trace.Assert(compatibilityFileList != null);
            try
            {
                // compabilityEntries receives a count and a block of COMPATIBILITY_ENTRIES
                // records, and each record points at its own item block.
                COMPATIBILITY_LIST compabilityEntries = new COMPATIBILITY_LIST();
                COMPATIBILITY_ITEM compabilityItem = new COMPATIBILITY_ITEM();
                bool gotInfo = NativeMbCheckApi.GetCompatibilityList(ref compabilityEntries);
                if (gotInfo)
                {
                    // The outer stride uses COMPATIBILITY_ENTRIES, while the inner stride uses
                    // COMPATIBILITY_ITEM.
                    int compabilityEntrySize = Marshal.SizeOf(typeof(COMPATIBILITY_ENTRIES));
                    int compabilityItemSize = Marshal.SizeOf(typeof(COMPATIBILITY_ITEM));
                    Trace.WriteLine("compabilityEntrySize: " + compabilityEntrySize.ToString());
                    Trace.WriteLine("Array Count: " + compabilityEntries.EntryCount.ToString());
                    // The outer loop runs once per location record.
                    for (int j = 0; j < compabilityEntries.EntryCount; ++j)
                    {
                        // Record j is at pCompatibilityEntries + j × compabilityEntrySize.
                        IntPtr itrPtr = new IntPtr(
                           compabilityEntries.pCompatibilityEntries.ToInt64() + (compabilityEntrySize * j));
                        COMPATIBILITY_ENTRIES entry = (COMPATIBILITY_ENTRIES)Marshal.PtrToStructure(itrPtr, typeof(COMPATIBILITY_ENTRIES));
                        // The item count and pointer are kept in locals so the item block can
                        // still be freed after DestroyStructure on the record.
                        int itemCount = entry.EntryCount;
                        IntPtr itemPtr = entry.pCompatibilityItem;
                        Trace.WriteLine("EntryCount: " + itemCount.ToString());
                        CompabilityEntry clsEntry = new CompabilityEntry();
                        // Each location becomes one CompabilityEntry whose EntryList gathers that
                        // location's items.
                        clsEntry.Location = entry.Location;
                        for (int i = 0; i < itemCount; ++i)
                        {
                            // Item i sits at itemPtr + i × compabilityItemSize.
                            IntPtr compabilityItemPtr = new IntPtr(
                               itemPtr.ToInt64() + (compabilityItemSize * i));
                            compabilityItem = (COMPATIBILITY_ITEM)Marshal.PtrToStructure(compabilityItemPtr, typeof(COMPATIBILITY_ITEM));
                            CompabilityItem item = new CompabilityItem();
                            item.Name = compabilityItem.Name;
                            item.Settings = compabilityItem.Settings;
                            // Name and Settings are copied into a managed item before the native
                            // item is released.
                            clsEntry.EntryList.Add(item);
                            Marshal.DestroyStructure(compabilityItemPtr, typeof(COMPATIBILITY_ITEM));
                        }
                        // The entry is added after all of its items are collected.
                        compatibilityFileList.Add(clsEntry);
                        // This releases the record's own marshaled fields, such as Location.
                        Marshal.DestroyStructure(itrPtr, typeof(COMPATIBILITY_ENTRIES));
                        // The item block for this location is freed inside the outer loop.
                        if (itemPtr != IntPtr.Zero)
                            Marshal.FreeCoTaskMem(itemPtr);
                    }
                    // The outer record block is freed last.
                    if (compabilityEntries.pCompatibilityEntries != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(compabilityEntries.pCompatibilityEntries);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
        /***************************************************/
        public bool GetProtectionInfo(
            ref ConfiguredExclusion configuredExclusion, PROTECTION_TYPE type)
        {
            // configuredExclusion is passed by ref, yet the method only changes its sub-objects
            // and never assigns a new object to the reference.
            Trace.Assert( configuredExclusion != null );
            try
            {
                // protectionInfo receives the protection state, EntryCount and the pExclusionItem
                // block for the requested type.
                PROTECTION_INFO protectionInfo = new PROTECTION_INFO();
                // type tells the native side which protection's exclusions to return.
                bool gotInfo = NativeMbCheckApi.GetProtectionInfo
                    ( ref protectionInfo, type );
                if ( gotInfo )
                {
                    // type selects which of the four sub-objects receives ProtectionState. A value
                    // outside these four cases stores nothing, yet the exclusion block below is
                    // still walked and freed.
                    switch (type)
                    {
                        case PROTECTION_TYPE.ANTI_EXPLOIT:
                            configuredExclusion.aeExclusion.ProtectionState = protectionInfo.ProtectionState;
                            break;
                        case PROTECTION_TYPE.ANTI_RANSOMWARE:
                            configuredExclusion.arwExclusion.ProtectionState = protectionInfo.ProtectionState;
                            break;
                        case PROTECTION_TYPE.MALWARE:
                            configuredExclusion.malwareExclusion.ProtectionState = protectionInfo.ProtectionState;
                            break;
                        case PROTECTION_TYPE.WEB:
                            configuredExclusion.mwacExclusion.ProtectionState = protectionInfo.ProtectionState;
                            break;
                    }
                    // Exclusion i sits at pExclusionItem + i × entryItemSize.
                    int entryItemSize = Marshal.SizeOf(typeof(EXCLUSION_ITEM));
                    Trace.WriteLine("Array Count: " + protectionInfo.EntryCount.ToString());
                    for ( int i = 0; i < protectionInfo.EntryCount; ++i )
                    {
                        IntPtr itrPtr = new IntPtr(
                           protectionInfo.pExclusionItem.ToInt64() + ( entryItemSize * i ) );
                        EXCLUSION_ITEM exclusionItem =
                          ( EXCLUSION_ITEM ) Marshal.PtrToStructure( itrPtr, typeof( EXCLUSION_ITEM ) );
                        // The same type chooses both the item class and the list it is appended
                        // to.
                        switch (type)
                        {
                            case PROTECTION_TYPE.WEB :
                            // Web exclusions store the native Value as Address.
                            WebExclusionItem webItem = new WebExclusionItem();
                            webItem.Type = exclusionItem.Type;
                            webItem.Id = exclusionItem.Id;
                            webItem.Address = exclusionItem.Value;
                            configuredExclusion.mwacExclusion.WebExclusionList.Add(webItem);
                            break;
                            case PROTECTION_TYPE.ANTI_RANSOMWARE:
                            // Ransomware exclusions reuse MalwareExclusionItem, with Value stored
                            // as Path.
                            MalwareExclusionItem ransomwareItem = new MalwareExclusionItem();
                            ransomwareItem.Type = exclusionItem.Type;
                            ransomwareItem.Id = exclusionItem.Id;
                            ransomwareItem.Path = exclusionItem.Value;
                            configuredExclusion.arwExclusion.RansomwareExclusionList.Add(ransomwareItem);
                            break;
                            case PROTECTION_TYPE.MALWARE :
                            // Malware exclusions store Value as Path in MalwareExclusionList.
                            MalwareExclusionItem malwareItem = new MalwareExclusionItem();
                            malwareItem.Type = exclusionItem.Type;
                            malwareItem.Id = exclusionItem.Id;
                            malwareItem.Path = exclusionItem.Value;
                            configuredExclusion.malwareExclusion.MalwareExclusionList.Add(malwareItem);
                            break;
                            case PROTECTION_TYPE.ANTI_EXPLOIT :
                            AeExclusionItem aeExclusionItem = new AeExclusionItem();
                            // For anti-exploit items the native Type field is stored as Hash.
                            aeExclusionItem.Hash = exclusionItem.Type;
                            aeExclusionItem.Id = exclusionItem.Id;
                            aeExclusionItem.Path = exclusionItem.Value;
                            configuredExclusion.aeExclusion.AeExclusionList.Add(aeExclusionItem);
                            break;
                                    
                        }
                        // This releases the element's marshaled fields for every type, including
                        // one that matched no case.
                        Marshal.DestroyStructure( itrPtr, typeof( EXCLUSION_ITEM ) );
                    }
                    // The exclusion block is freed after the loop.
                    if ( protectionInfo.pExclusionItem != IntPtr.Zero )
                        Marshal.FreeCoTaskMem( protectionInfo.pExclusionItem );
                }
            }
            catch ( Exception e )
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
            // True is returned whenever no exception escapes, even when the native call reported
            // failure. GetExclusionList therefore always copies from its scratch object.
            return true;
        }
		/***************************************************/
        public void GetExclusionList(ConfiguredExclusion configuredExclusion)
        {
            // The caller's object receives all four protection types.
            Trace.Assert(configuredExclusion != null);
            try
            {
                // One scratch object collects all four types. Each call fills a different
                // sub-object, so reusing it does not mix the types.
                ConfiguredExclusion exclusionInfo = new ConfiguredExclusion();
                // GetProtectionInfo returns true unless it throws, so this branch runs whenever no
                // exception occurs.
                if ( GetProtectionInfo
                    ( ref exclusionInfo, PROTECTION_TYPE.ANTI_EXPLOIT ) )
                {
                    configuredExclusion.aeExclusion.ProtectionState = 
                        exclusionInfo.aeExclusion.ProtectionState;
                	// The list object itself is assigned, so configuredExclusion and the scratch
                	// object share the same list instances afterwards.
                	configuredExclusion.aeExclusion.AeExclusionList = 
                        exclusionInfo.aeExclusion.AeExclusionList;
                }
                // The ransomware state and list are filled in the arwExclusion part of the scratch
                // object.
                if ( GetProtectionInfo
                    ( ref exclusionInfo, PROTECTION_TYPE.ANTI_RANSOMWARE ) )
                {
                    configuredExclusion.arwExclusion.ProtectionState = 
                        exclusionInfo.arwExclusion.ProtectionState;
                    configuredExclusion.arwExclusion.RansomwareExclusionList = 
                        exclusionInfo.arwExclusion.RansomwareExclusionList;
                }
                // The malware state and list are filled in the malwareExclusion part.
                if ( GetProtectionInfo
                    ( ref exclusionInfo, PROTECTION_TYPE.MALWARE ) )
                {
                    configuredExclusion.malwareExclusion.ProtectionState =
                        exclusionInfo.malwareExclusion.ProtectionState;
                    configuredExclusion.malwareExclusion.MalwareExclusionList = 
                        exclusionInfo.malwareExclusion.MalwareExclusionList;
                }

                // The web state and list are filled in the mwacExclusion part.
                if ( GetProtectionInfo
                    ( ref exclusionInfo, PROTECTION_TYPE.WEB ) )
                {
                    configuredExclusion.mwacExclusion.ProtectionState =
                        exclusionInfo.mwacExclusion.ProtectionState;
                    configuredExclusion.mwacExclusion.WebExclusionList = 
                        exclusionInfo.mwacExclusion.WebExclusionList;
                }
            }
            catch (Exception e)
			{
            	// Exceptions from GetProtectionInfo are already ClientApplicationException, and
            	// they are wrapped a second time here.
            	throw new ClientApplicationException(
					ExceptionInfo.GetExceptionMessage(e));
			}
        }
		/***************************************************/
        public void GetRTPProtectedConfig(RtpProtectionConfig rtpProtectionConfig)
        {
            // The caller's object receives the real-time protection flags.
            Trace.Assert(rtpProtectionConfig != null);
            try
            {
                // There is no initializer, because the out argument guarantees the native call
                // assigns it.
                RTP_PROTECTION_CONFIG RTPProtectedConfig;
                bool gotInfo = NativeMbCheckApi.GetRTPProtectedConfig
                    (out RTPProtectedConfig );
                if (gotInfo)
                {
                    // Eight fields are copied on success. The native PascalCase names map onto the
                    // camelCase managed ones from AutoClean onward.
                    rtpProtectionConfig.ProtectionState =
                        RTPProtectedConfig.ProtectionState;
                    rtpProtectionConfig.PumHandling =
                        RTPProtectedConfig.PumHandling;
                    rtpProtectionConfig.PupHandling =
                        RTPProtectedConfig.PupHandling;
                    rtpProtectionConfig.autoClean =
                        RTPProtectedConfig.AutoClean;
                    rtpProtectionConfig.enableShuriken =
                        RTPProtectedConfig.EnableShuriken;
                    rtpProtectionConfig.disableIG =
                        RTPProtectedConfig.DisableIG;
                    rtpProtectionConfig.enableDDSIG =
                        RTPProtectedConfig.EnableDDSIG;
                    rtpProtectionConfig.autoGameModeSwitching =
                        RTPProtectedConfig.AutoGameModeSwitching;
                }
            }
            catch (Exception e)
			{
            	throw new ClientApplicationException(
					ExceptionInfo.GetExceptionMessage(e));
			}
        }
		/***************************************************/
        public void GetSchedulerConfig(SchedulerConfig schedulerConfig)
        {
            // The caller's object must already hold GlobalScanSettings and a ScheduledScans list,
            // since both are written into.
            Trace.Assert(schedulerConfig != null);
            try
            {
                // scheduler carries plain counters plus two pointers: GlobalScanSettings to one
                // SCAN_PARAMS block, and ScheduledScans to a list header.
                SCHEDULER_CONFIG scheduler = new SCHEDULER_CONFIG();
                bool gotInfo = NativeMbCheckApi.GetSchedulerConfig(ref scheduler);
                if (gotInfo)
                {
                    // The plain scheduler counters and flags are copied first.
                    schedulerConfig.SwissArmyEarlyBootStartSet = scheduler.SwissArmyEarlyBootStart;
                    schedulerConfig.TotalScannedItems = scheduler.TotalScannedItems;
                    schedulerConfig.TotalThreatsDetected = scheduler.TotalThreatsDetected;
                    schedulerConfig.ScanPriority = scheduler.ScanPriority;
                    schedulerConfig.LastScanTime = scheduler.LastScanTime;
                    schedulerConfig.IsRecentScan = scheduler.IsScanRecent;
                    schedulerConfig.TotalNumberOfScans = scheduler.TotalScans;
                    // The global settings are read from their own native block, which is separate
                    // from the scheduler struct.
                    SCAN_PARAMS globalSettings = (SCAN_PARAMS)Marshal.PtrToStructure(scheduler.GlobalScanSettings, 
                    typeof(SCAN_PARAMS));
                    schedulerConfig.GlobalScanSettings.PumHandling = globalSettings.PumHandling;
                    schedulerConfig.GlobalScanSettings.PupHandling = globalSettings.PupHandling;
                    schedulerConfig.GlobalScanSettings.Type = globalSettings.Type;
                    schedulerConfig.GlobalScanSettings.AutoClean = globalSettings.AutoClean;
                    schedulerConfig.GlobalScanSettings.AutoRestart = globalSettings.AutoRestart;
                    schedulerConfig.GlobalScanSettings.CheckForUpdates = globalSettings.CheckForUpdates;
                    schedulerConfig.GlobalScanSettings.ScanArchives = globalSettings.ScanArchives;
                    schedulerConfig.GlobalScanSettings.ScanRootkit = globalSettings.ScanRootkit;
                    schedulerConfig.GlobalScanSettings.ScanExtra = globalSettings.ScanExtra;
                    schedulerConfig.GlobalScanSettings.ScanMemory = globalSettings.ScanMemory;
                    schedulerConfig.GlobalScanSettings.ScanRegistry = globalSettings.ScanRegistry;
                    schedulerConfig.GlobalScanSettings.ScanStartup = globalSettings.ScanStartup;
                    schedulerConfig.GlobalScanSettings.enableShuriken = globalSettings.EnableShuriken;
                    schedulerConfig.GlobalScanSettings.disableIG = globalSettings.DisableIG;
                    schedulerConfig.GlobalScanSettings.enableDDSIG = globalSettings.EnableDDSIG;
                    schedulerConfig.GlobalScanSettings.enableAME = globalSettings.EnableAME;
                    // The global settings block is destroyed and then freed immediately after its
                    // sixteen fields are copied, before the scan list is read.
                    Marshal.DestroyStructure(scheduler.GlobalScanSettings, typeof(SCAN_PARAMS));
                    Marshal.FreeCoTaskMem(scheduler.GlobalScanSettings);
                    // ScheduledScans points to a header holding EntryCount and the Scans array.
                    // This gives three levels: header, scan array and per-scan settings.
                    SCHEDULED_SCAN_LIST scannedItems = (SCHEDULED_SCAN_LIST)Marshal.PtrToStructure(scheduler.ScheduledScans, typeof(SCHEDULED_SCAN_LIST));
                    // Scan i sits at Scans + i × entrySize.
                    int entrySize = Marshal.SizeOf(typeof(SCHEDULED_SCAN));
                    for (int i = 0; i < scannedItems.EntryCount; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           scannedItems.Scans.ToInt64() + (entrySize * i));
                        // Each scan record carries its own ScanSettings pointer to a SCAN_PARAMS
                        // block.
                        SCHEDULED_SCAN scanItem = (SCHEDULED_SCAN)Marshal.PtrToStructure(itrPtr, typeof(SCHEDULED_SCAN));
                        ScheduledScan scheduledScan = new ScheduledScan();
                        scheduledScan.LastTriggeredTime = scanItem.LastTriggeredTime;
                        scheduledScan.OriginalTriggeredTime = scanItem.OriginalTriggeredTime;
                        scheduledScan.RecoveryEnabled = scanItem.RecoveryEnabled;
                        scheduledScan.RecoveryPeriod = scanItem.RecoveryPeriod;
                        scheduledScan.Recurrence = scanItem.Recurrence;
                        scheduledScan.OriginalTriggeredTime = scanItem.OriginalTriggeredTime;
                        scheduledScan.TriggeredFrequency = scanItem.Frequency;
                        scheduledScan.RequireIdle = scanItem.RequireIdle;
                        // The per-scan settings are copied field by field, in the same way as the
                        // global settings.
                        SCAN_PARAMS scanSetting = (SCAN_PARAMS)Marshal.PtrToStructure(scanItem.ScanSettings, typeof(SCAN_PARAMS));
                        scheduledScan.Settings.PumHandling = scanSetting.PumHandling;
                        scheduledScan.Settings.PupHandling = scanSetting.PupHandling;
                        scheduledScan.Settings.Type = scanSetting.Type;
                        scheduledScan.Settings.AutoClean = scanSetting.AutoClean;
                        scheduledScan.Settings.AutoRestart = scanSetting.AutoRestart;
                        scheduledScan.Settings.CheckForUpdates = scanSetting.CheckForUpdates;
                        scheduledScan.Settings.ScanArchives = scanSetting.ScanArchives;
                        scheduledScan.Settings.ScanRootkit = scanSetting.ScanRootkit;
                        scheduledScan.Settings.ScanExtra = scanSetting.ScanExtra;
                        scheduledScan.Settings.ScanMemory = scanSetting.ScanMemory;
                        scheduledScan.Settings.ScanRegistry = scanSetting.ScanRegistry;
                        scheduledScan.Settings.ScanStartup = scanSetting.ScanStartup;
                        scheduledScan.Settings.enableShuriken = scanSetting.EnableShuriken;
                        scheduledScan.Settings.disableIG = scanSetting.DisableIG;
                        scheduledScan.Settings.enableDDSIG = scanSetting.EnableDDSIG;
                        scheduledScan.Settings.enableAME = scanSetting.EnableAME;
                        // The scan is added after its settings have been copied.
                        schedulerConfig.ScheduledScans.Add(scheduledScan);
                        // The settings block is released before the scan element is destroyed.
                        // scanItem still holds the pointer, so the order does not lose it.
                        Marshal.DestroyStructure(scanItem.ScanSettings, typeof(SCAN_PARAMS));
                        Marshal.FreeCoTaskMem(scanItem.ScanSettings);
                        Marshal.DestroyStructure(itrPtr, typeof(SCHEDULED_SCAN));
                    }
                    // The scan array is freed after every scan has been processed.
                    if (scannedItems.Scans != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(scannedItems.Scans);
                    // The list header itself is freed last, after its Scans array.
                    Marshal.FreeCoTaskMem(scheduler.ScheduledScans);
                }				
            }
            catch(Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
        public void GetQuarantineList(
            List<QuarantineItem> quarantineItemList)
        {
            // There is no null check on quarantineItemList; a null list only fails at the first
            // add.
            try
            {
                // quarantinedEntries receives NumOfEntry and the pQuarantineItemEntries block.
                QUARANTINE_LIST quarantinedEntries = new QUARANTINE_LIST();
                QUARANTINE_ITEM quarantinedItem = new QUARANTINE_ITEM();
                bool gotInfo = NativeMbCheckApi.GetQuarantineList(ref quarantinedEntries);
                if (gotInfo)
                {
                    // Item i sits at pQuarantineItemEntries + i × quarantineSize.
                    int quarantineSize = Marshal.SizeOf(typeof(QUARANTINE_ITEM));
                    for (int i = 0; i < quarantinedEntries.NumOfEntry; ++i)
                    {
                        IntPtr itrPtr = new IntPtr(
                           quarantinedEntries.pQuarantineItemEntries.ToInt64() + (quarantineSize * i));
                        quarantinedItem =
                          (QUARANTINE_ITEM)Marshal.PtrToStructure(itrPtr, typeof(QUARANTINE_ITEM));
                        // The threat name, clean time, object type and path are copied per item.
                        QuarantineItem item = new QuarantineItem();
                        item.ThreatName = quarantinedItem.ThreatName;
                        item.CleanTime = quarantinedItem.CleanTime;
                        item.ObjectType = quarantinedItem.ObjectType;
                        item.ObjectPath = quarantinedItem.ObjectPath;
                        quarantineItemList.Add(item);
                        // This releases the element's marshaled fields after the add.
                        Marshal.DestroyStructure(itrPtr, typeof(QUARANTINE_ITEM));
                    }
                    // The quarantine block is freed after the loop.
                    if (quarantinedEntries.pQuarantineItemEntries != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(quarantinedEntries.pQuarantineItemEntries);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
        public void GetNotificationSettings(NotificationSettings notificationConfig)
        {
            // The caller's object receives the notification flags and timeout.
            Trace.Assert(notificationConfig != null);
            try
            {
                // The native struct is filled in place.
                NOTIFICATION_SETTINGS notifySettings = new NOTIFICATION_SETTINGS();
                bool gotInfo = NativeMbCheckApi.GetNotificationSettings(ref notifySettings);
                if (gotInfo)
                {
                    // All four settings are copied only when the native call succeeds.
                    notificationConfig.NotifyWhenFullUpdatesAvailable =
                        notifySettings.NotifyWhenFullUpdatesAvailable;
                    notificationConfig.WarnWhenDefsAreOutOfDate =
                        notifySettings.WarnWhenDefsAreOutOfDate;
                    notificationConfig.ShowSystemTrayNotification =
                        notifySettings.ShowSystemTrayNotification;
                    notificationConfig.CloseNotifyTimeout = notifySettings.CloseNotifyTimeout;
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
        public void GetBlockedListFromHostFile( List<string> blockedList )
        {
            // The host file entries are appended as strings to the caller's list.
            Trace.Assert(blockedList != null);
            try
            {
                // HostBlockedList receives EntryCount and the BlockedEntry block.
                HOSTS_BLOCKED_LIST HostBlockedList = new HOSTS_BLOCKED_LIST();
                STRING_ENTRY entry = new STRING_ENTRY();
                bool gotInfo = NativeMbCheckApi.GetBlockedListFromHostFile(ref HostBlockedList);
                if (gotInfo)
                {
                    // As in GetContextEntries, the block is stepped one pointer width at a time: 8
                    // bytes in a 64-bit process and 4 in a 32-bit one.
                    int entrySize = Marshal.SizeOf(typeof(System.IntPtr));
                    for (int i = 0; i < HostBlockedList.EntryCount; ++i)
                    {
                        // Entry i sits at BlockedEntry + i × pointer size; for example, in a
                        // 64-bit process i = 2 reads offset 16.
                        IntPtr itrPtr = new IntPtr(
                           HostBlockedList.BlockedEntry.ToInt64() + (entrySize * i));
                        entry =
                          (STRING_ENTRY)Marshal.PtrToStructure(itrPtr, typeof(STRING_ENTRY));
                        // item is copied into a managed string, so it remains valid after the
                        // native copy is released.
                        blockedList.Add(entry.item);
                        // This releases the element's marshaled string memory.
                        Marshal.DestroyStructure(itrPtr, typeof(STRING_ENTRY));
                    }
                    // The entry block is freed once, after the loop.
                    if (HostBlockedList.BlockedEntry != IntPtr.Zero)
                        Marshal.FreeCoTaskMem(HostBlockedList.BlockedEntry);
                }
            }
            catch (Exception e)
            {
                throw new ClientApplicationException(
                ExceptionInfo.GetExceptionMessage(e));
            }
        }
		/***************************************************/
	}
}
