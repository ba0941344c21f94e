using System;
using System.Diagnostics;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Threading;
using GarlaZa;
using GarlaZa.Services.Replication.Shared;
using GarlaZa.Services.Replication.Subscriber;
using GarlaZa.Core.Modules;
using GarlaZa.Core;
using GarlaZa.Core.Cache;

namespace GarlaZa.Modules.Replication
{
	/// <summary>
	/// Modules used for the replication of a publisher site to multiple subscriber sites.  This module is only utilized
	/// on the subscriber instance.
	/// </summary>
	public class ReplicationModule : IModule
	{
		const string TEMP_FILEEXT = "_proxyrequest";
        const int MAX_ALLOWED_FAILURES = 5;

		/// <summary>
		/// The Replication Subscriber that communicates with the Replication Publisher
		/// </summary>
		private ISubscriber m_subscriber;
		/// <summary>
		/// The queue is synchronized because the watcher callbacks add to it from pool threads
		/// while ProcessQueue drains it.
		/// </summary>
		private Queue m_requestQueue = Queue.Synchronized(new Queue());//Queue of FileReplicationRequests
		private AutoResetEvent m_queueEvent = new AutoResetEvent(false); //Used when there's something to do
		private Hashtable m_watchers; //A hashtable with keys of FileSystemWatchers, value is corresponding Section
		private Hashtable m_loopBackIgnores = new Hashtable(); //Keys are Cache Keys (and own file moves) that replication should not apply
		/// <summary>
		/// The keys are request objects, and each value is the number of times that request has
		/// failed so far.
		/// </summary>
		private Hashtable m_failCount = new Hashtable(); //Counts the number of times FileReplicationRequests have failed

		private ModuleContext m_context;

		/// <summary>
		/// Constructs the ReplicationModule
		/// </summary>
		public ReplicationModule()
		{
		}


		/// <summary>
		/// Load the config file into memory.  Start the communicator.
		/// </summary>
		private void InitReplicationSubscriber()
		{
			String path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory,"Torletia\\Modules\\Replication\\Replication.config");

			//look for a specific config file for this host instance
			path = Settings.GetConfigName(path);

			SettingsData settings = new SettingsData();
			settings.ReadXml(path);
			// Only the first Subscriber row is used; a config file without one throws here and
			// stops startup.
			SettingsData.SubscriberRow scr = (SettingsData.SubscriberRow)settings.Subscriber.Rows[0];

			CacheReplicationSettings repInfo = new CacheReplicationSettings(scr.Name, scr.Instance, scr.Port, scr.AlternatePort, scr.BroadcastAddress); //this is the settings object we'll pass to the engine

			SubscriptionCommunicator.Instance.StartCacheReplication(repInfo);	
			// The handler is attached after replication has started, so an invalidation that
			// arrives in between is not handled here.
			GarlaZa.Services.Replication.Subscriber.SubscriptionCommunicator.Instance.CacheReplicationNotification +=  new CacheReplicationEventHandler(Instance_CacheReplicationNotification);

			// A failure to hook cache removals is logged, and the subscriber keeps receiving
			// invalidations even then.
			try
			{
				WatchCacheChange();
			}
			catch(Exception ex)
			{
				WriteLogEntry("Exception in WatchCacheChange(): "+ex.Message+" "+ex.StackTrace, EventLogEntryType.Error);
			}

			// File replication runs when the config names the replication service.
			if(!scr.IsServerAddressNull())
			{
				foreach(SettingsData.SectionRow section in settings.Section.Rows)
					SectionSettings.Sections[section.Name] = section.Path;
				m_subscriber = SubscriptionCommunicator.Instance.StartFileReplication(new FileReplicationSettings(scr.Name, scr.Instance, scr.ServerAddress, scr.ServerPort));
				SubscriptionCommunicator.Instance.FileReplicationNotification += new FileReplicationEventHandler(Instance_FileReplicationNotification);
				SubscriptionCommunicator.Instance.FileRenameNotification += new FileRenameEventHandler(Instance_FileRenameNotification);
				WatchSectionPaths();
				Thread queueThread = new Thread(new ThreadStart(ProcessQueue));
				queueThread.IsBackground = true;
				queueThread.Start();
			}

		}//InitReplicationSubscriber()

		

		/// <summary>
		/// Watches for file paths that the subscriber is to replicate and adds them to the m_watchers hashtable.
		/// </summary>
		private void WatchSectionPaths()
		{
			m_watchers = new Hashtable();
			System.IO.FileSystemWatcher watcher;
			foreach(string section in SectionSettings.Sections.Keys)
			{
				string path = SectionSettings.GetSectionPath(section);
				try
				{
					watcher = new System.IO.FileSystemWatcher(path);
					watcher.NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite; //The things we don't want to care about we'll resolve
					watcher.Changed += new System.IO.FileSystemEventHandler(this.HandleFileChange);
					watcher.Created += new System.IO.FileSystemEventHandler(this.HandleFileChange);
					watcher.Deleted += new System.IO.FileSystemEventHandler(this.HandleFileChange);
					watcher.Renamed += new System.IO.RenamedEventHandler(this.HandleFileRename);
					watcher.Error += new System.IO.ErrorEventHandler(Watcher_Error);
					watcher.IncludeSubdirectories = true;
					// 20*1024*1000 is 20,480,000 bytes, which gives large bursts of changes room
					// before the watcher overflows and raises Error.
					watcher.InternalBufferSize = 20*1024*1000;
					// The section is stored before events are enabled, because the handlers look
					// it up by sender.
					m_watchers[watcher] = section;
					watcher.EnableRaisingEvents = true; //Let's go!
					WriteLogEntry("Beginning watch of section '"+section+"' at path '"+path+"'", EventLogEntryType.Information);
				}
				catch(Exception e)
				{
					// A section whose path cannot be watched is logged and skipped, and the other
					// sections are still watched.
					WriteLogEntry("Failed to add watch of section '"+section+"' at path '"+path+"'"+Environment.NewLine+e.Message+" "+e.StackTrace, EventLogEntryType.Warning);
				}
			}
		}//WatchSectionPaths()

		/// <summary>
		/// Subscribes to the removal of cached items so that the removals can be replicated
		/// </summary>
		private void WatchCacheChange()
		{
			CacheHandler.RemovedCache += new CacheHandler.RemoveCacheEventHandler(HandleRemovedCache);
		}//WatchCacheChange()


		/// <summary>
		/// Adds a cache key to a list corresponding to keys that should(will soon be) removed due to loopback
		/// </summary>
		/// <param name="key"></param>
		private void IgnoreLoopBack(string key)
		{
			// The lock is needed because invalidations and local cache removals can arrive on
			// different threads. A key already present is added only once.
			lock(m_loopBackIgnores)
			{
				if(m_loopBackIgnores.Contains(key)) { return; }
				m_loopBackIgnores.Add(key, null);
			}
		}//IgnoreLoopBack()


		/// <summary>
		/// Tests whether the key is to be ignored, removes the key from spot if so
		/// </summary>
		/// <param name="key"></param>
		/// <returns></returns>
		private bool RemoveLoopBackIgnore(string key)
		{
			lock(m_loopBackIgnores)
			{
				if(m_loopBackIgnores.Contains(key)) 
				{ 
					m_loopBackIgnores.Remove(key); 
					return true; 
				}
				return false;
			}
		}//bool RemoveLoopBackIgnore()


		/// <summary>
		/// Marks the event that one of this module's own moves to or from a staging name raises at the
		/// real path. Under Mono a move raises Deleted and Created instead of Renamed, so the
		/// staging-name test in HandleFileRename never sees it; HandleFileChange uses up the mark
		/// instead of sending the change back.
		/// </summary>
		private void IgnoreOwnMove(WatcherChangeTypes change, string path)
		{
			IgnoreLoopBack(change + "|" + path);
		}//IgnoreOwnMove()


		/// <summary>
		/// Removes the key locally so we don't end up with the publisher tryig to replicate infinitely
		/// </summary>
		/// <param name="args"></param>
		private void Instance_CacheReplicationNotification(CacheReplicationEventArgs args)
		{
			string key = args.ReplicationRequest.Key;
			try
			{
				// The key must be marked before the removal, because removing it raises
				// HandleRemovedCache on this thread. That handler consumes the mark and does not
				// send the key back to the publisher, so the same invalidation does not bounce
				// between sites.
				IgnoreLoopBack(key);
				CacheHandler.RemoveCachedObject(key);
			}
			catch(Exception e)
			{
				WriteLogEntry("Failed to remove Cache Key: "+e.Message+"|"+e.StackTrace, EventLogEntryType.Error);
			}
		}


		/// <summary>
		/// Recieves replication calls as requested by the Publisher
		/// </summary>
		/// <param name="args">The request that came in</param>
		private void Instance_FileReplicationNotification(FileReplicationEventArgs args)
		{
			string sectionPath = SectionSettings.GetSectionPath(args.ReplicationRequest.Section);
			if(sectionPath != null)
			{
				string fullPath = Path.Combine(sectionPath, args.ReplicationRequest.FilePath);
				if(!IsWithinSection(sectionPath, fullPath))
				{
					WriteLogEntry("Ignored replication request for path outside of section: '"+args.ReplicationRequest.FilePath+"'", EventLogEntryType.Warning);
					return;
				}
				// Content is staged under this name and only moved onto fullPath once complete, so
				// readers and the watchers never see a half-written file under its real name.
				string fullPathTemp = fullPath + TEMP_FILEEXT;
				if(args.ReplicationRequest.Action == FileRequestAction.Create)
				{
					if(args.ReplicationRequest.FileType == FileType.File)
					{
						string dirPath = Path.GetDirectoryName(fullPathTemp);
						if(!Directory.Exists(dirPath)) //Ensure the directory exists (enumerations don't replicate folders)
						{
							Directory.CreateDirectory(dirPath);
						}
						FileStream output = new FileStream(fullPathTemp, FileMode.Create, FileAccess.Write);
						try
						{
							byte[] goods;
							while((goods = args.ReplicationRequest.GetDownloadableContent(m_subscriber).GetNextPortion()).Length != 0) //End of Stream?
							{
								output.Write(goods, 0, goods.Length);
							}
						}
						catch(FileNotFoundException)
						{
							output.Close();
							File.Delete(fullPathTemp);
						}
						catch(IOException)
						{
							output.Close();
							File.Delete(fullPathTemp);
						}
                        finally
                        {
                            output.Close();
                        }

                        // The temp file is deleted in the catch blocks when the download fails, so
                        // an existing file is only replaced after a complete transfer.
                        if (File.Exists(fullPathTemp)) //This would fail if IOExceptions occured
                        {
                            if (File.Exists(fullPath)) //Perform Safty (avoid risks of disconnects)
                            {
                                IgnoreOwnMove(WatcherChangeTypes.Deleted, fullPath);
                                File.Delete(fullPath);
                            }
                            IgnoreOwnMove(WatcherChangeTypes.Created, fullPath);
                            File.Move(fullPathTemp, fullPath);
                        }
					}
					else if(args.ReplicationRequest.FileType == FileType.Directory && !Directory.Exists(fullPath)) //Only file enumeration is dynamic
					{
						// The directory is created under the staging name and then moved, so the
						// watchers see it appear under its real name in one step.
						Directory.CreateDirectory(fullPathTemp);
						IgnoreOwnMove(WatcherChangeTypes.Created, fullPath);
						Directory.Move(fullPathTemp, fullPath);
					}
				}
				else if(args.ReplicationRequest.Action == FileRequestAction.Delete)
				{
					int failures = 0; //As in ProcessQueue, the request is given up (its exception thrown) on its sixth failure
					if(Directory.Exists(fullPath))
					{
						IgnoreOwnMove(WatcherChangeTypes.Deleted, fullPath);
						do
						{
							try
							{
								Directory.Move(fullPath, fullPathTemp);
							}
							catch
							{
								if(++failures > MAX_ALLOWED_FAILURES) throw;
								System.Threading.Thread.Sleep(1000);
								continue;
							}
							break;
						}while(true);
						do
						{
							try
							{
								Directory.Delete(fullPathTemp, true);
							}
							catch
							{
								if(++failures > MAX_ALLOWED_FAILURES) throw;
								System.Threading.Thread.Sleep(1000);
								continue;
							}
							break;
						}while(true);
					}
					else if(File.Exists(fullPath))
					{
						IgnoreOwnMove(WatcherChangeTypes.Deleted, fullPath);
						do
						{
							try
							{
								File.Move(fullPath, fullPathTemp);
							}
							catch
							{
								if(++failures > MAX_ALLOWED_FAILURES) throw;
								System.Threading.Thread.Sleep(1000);
								continue;
							}
							break;
						}while(true);
						do
						{
							try
							{
								File.Delete(fullPathTemp);
							}
							catch
							{
								if(++failures > MAX_ALLOWED_FAILURES) throw;
								System.Threading.Thread.Sleep(1000);
								continue;
							}
							break;
						}while(true);
					}
				}
			}
		}//Instnace_FileReplicationNotification


		/// <summary>
		/// Recieves a rename request
		/// </summary>
		/// <param name="args"></param>
		private void Instance_FileRenameNotification(FileRenameEventArgs args)
		{
			string sectionPath = SectionSettings.GetSectionPath(args.RenameRequest.Section);
			if(sectionPath != null)
			{
				string fullPathOld = Path.Combine(sectionPath, args.RenameRequest.OldName);
				string fullPathNew = Path.Combine(sectionPath, args.RenameRequest.NewName);
				if(!IsWithinSection(sectionPath, fullPathOld) || !IsWithinSection(sectionPath, fullPathNew))
				{
					WriteLogEntry("Ignored rename request for path outside of section: '"+args.RenameRequest.OldName+"' -> '"+args.RenameRequest.NewName+"'", EventLogEntryType.Warning);
					return;
				}
				string fullPathTemp = fullPathNew + TEMP_FILEEXT;
				if(args.RenameRequest.FileType == FileType.File)
				{
					// The move only runs when the source exists and the target does not, so a
					// repeated or stale rename request does nothing.
					if(File.Exists(fullPathOld) && !File.Exists(fullPathNew))
					{
						IgnoreOwnMove(WatcherChangeTypes.Deleted, fullPathOld);
						IgnoreOwnMove(WatcherChangeTypes.Created, fullPathNew);
						File.Move(fullPathOld, fullPathTemp);
						File.Move(fullPathTemp, fullPathNew);
					}
				} //A directory - move it
				else if(Directory.Exists(fullPathOld) && !Directory.Exists(fullPathNew)) {
					IgnoreOwnMove(WatcherChangeTypes.Deleted, fullPathOld);
					IgnoreOwnMove(WatcherChangeTypes.Created, fullPathNew);
					Directory.Move(fullPathOld, fullPathTemp);
					Directory.Move(fullPathTemp, fullPathNew);
				}
			}
		}//Instance_FileRenameNotification()


		/// <summary>
		/// Tests whether the given path resolves to a location below the section root
		/// </summary>
		/// <param name="sectionRoot"></param>
		/// <param name="fullPath"></param>
		/// <returns></returns>
		private static bool IsWithinSection(string sectionRoot, string fullPath)
		{
			string root = Path.GetFullPath(sectionRoot.Length == 0 ? "." : sectionRoot);
			if(!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
			{
				root += Path.DirectorySeparatorChar;
			}
			string resolved = Path.GetFullPath(fullPath.Length == 0 ? "." : fullPath);
			// The length check excludes the section root itself, and the separator appended above
			// stops a sibling such as "C:\site2\a" from passing for root "C:\site". Example: root
			// "C:\site\" and "C:\site\..\x" resolves to "C:\x", so it is rejected.
			return resolved.Length > root.Length && resolved.StartsWith(root, StringComparison.OrdinalIgnoreCase);
		}//IsWithinSection()
		

		/// <summary>
		/// Handles a file change for normal change notificaitons - creation, deletion resides here
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleFileChange(Object sender, FileSystemEventArgs e)
		{
			string section = (string)m_watchers[sender];

			// Paths containing TEMP_FILEEXT are this module's own staging files from the
			// replication handlers. Queueing them would report the subscriber's writes back as new
			// changes.
			if(e.FullPath.IndexOf(TEMP_FILEEXT) > -1)
			{
				return; //Refuse to put this into the bloody queue
			}
			if(RemoveLoopBackIgnore(e.ChangeType + "|" + e.FullPath))
			{
				return; //This module's own move (see IgnoreOwnMove)
			}
			
			//Filter out events on accessed attributes and file attribute checks - all notFound
			FileInfo info = new FileInfo(e.FullPath);
			// A ChangeType of -1 and FileInfo.Attributes of -1 both mean the item could not be
			// inspected, for example because it has already gone. Changed events on directories
			// are dropped because the files inside them raise their own events.
			if(e.ChangeType == (WatcherChangeTypes)(-1) || (e.ChangeType == WatcherChangeTypes.Changed && (info.Attributes == (FileAttributes)(-1) || (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory))) { return; }
		
			FileRequestAction act = FileRequestAction.Create;
			GarlaZa.Services.Replication.Shared.FileType fType = Services.Replication.Shared.FileType.File;
			// A deleted item can no longer be examined, so its type is Unspecified and its name is
			// used without case correction.
			if(e.ChangeType == WatcherChangeTypes.Deleted) //unspecified type if item deleted
			{
				act = FileRequestAction.Delete;
				fType = GarlaZa.Services.Replication.Shared.FileType.Unspecified;
			}
			else
			{
				fType = (info.Attributes&FileAttributes.Directory) == FileAttributes.Directory ? GarlaZa.Services.Replication.Shared.FileType.Directory : GarlaZa.Services.Replication.Shared.FileType.File;
			}

			string correctedPath = null;
			if(e.ChangeType != WatcherChangeTypes.Deleted)
			{
				if((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
				{
					correctedPath = CorrectCase(new DirectoryInfo(e.FullPath), e.Name);
				}
				else
				{
					correctedPath = CorrectCase(info, e.Name);
				}
			}
			else
			{
				correctedPath = e.Name;
			}

			FileReplicationRequest request = new FileReplicationRequest(section, correctedPath, act, fType);

			// A request already waiting is not queued twice, as judged by FileReplicationRequest's
			// own equality.
			if(!m_requestQueue.Contains(request)) m_requestQueue.Enqueue(request);
			// A folder that appears with content (moved in, or renamed under Mono) brings its files;
			// an item gone already (its attributes read as -1, a folder) has none to scan.
			if(act == FileRequestAction.Create && fType == GarlaZa.Services.Replication.Shared.FileType.Directory && Directory.Exists(e.FullPath)) EnqueueRecursiveFileRequests(section, new DirectoryInfo(e.FullPath));
			if(m_requestQueue.Count > 0)
			{
				m_queueEvent.Set();
			}

		}//HandleFileChange()


		private void EnqueueRecursiveFileRequests(string section, DirectoryInfo dir)
		{
			string rootDir = SectionSettings.GetSectionPath(section);
			FileInfo[] files = null;
			do
			{
				try
				{
					dir.Refresh();
					// Opening each file for write and closing it waits until writers have released
					// the files; an IOException retries the whole listing after 200 ms.
					files = dir.GetFiles();
					foreach (FileInfo file in files)
						file.Open(FileMode.Open, FileAccess.Write).Close();
				}
				catch(DirectoryNotFoundException)
				{
					return; //The folder is gone meanwhile, with its contents
				}
				catch(IOException) 
				{ 
					System.Threading.Thread.Sleep(200);
					continue;
				}
				break;
			}while(true);

			foreach(FileInfo file in files)
			{
				// The +1 skips the separator after the section root, which assumes GetSectionPath
				// returns the root without a trailing separator.
				string correctedPath = file.FullName.Substring(rootDir.Length+1);
				FileReplicationRequest request = new FileReplicationRequest(section, correctedPath, FileRequestAction.Create, GarlaZa.Services.Replication.Shared.FileType.File);
				if(!m_requestQueue.Contains(request)) m_requestQueue.Enqueue(request);
			}

			DirectoryInfo[] dirs = null;
			do
			{
				try
				{
					dirs = dir.GetDirectories();
				}
				catch(DirectoryNotFoundException) { return; }
				catch(IOException) { continue; }
				break;
			}while(true);

			foreach(DirectoryInfo subDir in dirs)
			{
				string correctedPath = subDir.FullName.Substring(rootDir.Length+1);
				// A directory's request is queued before the recursion queues its contents, so the
				// folder precedes its files.
				FileReplicationRequest request = new FileReplicationRequest(section, correctedPath, FileRequestAction.Create, GarlaZa.Services.Replication.Shared.FileType.Directory);
				if(!m_requestQueue.Contains(request)) m_requestQueue.Enqueue(request);
				EnqueueRecursiveFileRequests(section, subDir);
			}
		}//EnqueueRecursiveFileRequests



		/// <summary>
		/// Handles a dictionary remove signalling dependents of various Cache Keys
		/// </summary>
		/// <param name="key"></param>
		/// <param name="val"></param>
		/// <param name="reason"></param>
		private void HandleRemovedCache(string key, object val, System.Web.Caching.CacheItemRemovedReason reason)
		{
			// A key marked by IgnoreLoopBack is consumed here exactly once. Any later local
			// removal of the same key is reported again.
			if(!RemoveLoopBackIgnore(key))
			{
				GarlaZa.Services.Replication.Subscriber.SubscriptionCommunicator.Instance.EnqueueForReplication(new CacheReplicationRequest(key));
			}
		}//HandleRemovedCache()
			 

		/// <summary>
		/// Handles a file rename 
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void HandleFileRename(Object sender, RenamedEventArgs e)
		{
			// A rename is skipped when either side is a staging name, which covers both halves of
			// the two-step moves done by the handlers.
			if(e.OldFullPath.IndexOf(TEMP_FILEEXT) > -1 || e.FullPath.IndexOf(TEMP_FILEEXT) > -1) //Refuse to create a rename request from a proxy rename
			{
				return;
			}

			string section = (string)m_watchers[sender];
			FileInfo info = new FileInfo(e.FullPath);
			GarlaZa.Services.Replication.Shared.FileType fType = (info.Attributes & FileAttributes.Directory) == FileAttributes.Directory ? GarlaZa.Services.Replication.Shared.FileType.Directory : GarlaZa.Services.Replication.Shared.FileType.File;
			
			string correctedPath = null;
			if((info.Attributes & FileAttributes.Directory) == FileAttributes.Directory)
			{
				correctedPath = CorrectCase(new DirectoryInfo(e.FullPath), e.Name);
			}
			else
			{
				correctedPath = CorrectCase(info, e.Name);
			}


			// Renames go straight to the communicator instead of m_requestQueue, so they skip the
			// readiness check and failure counting in ProcessQueue.
			SubscriptionCommunicator.Instance.EnqueueForReplication(new FileRenameRequest(section, e.OldName, correctedPath, fType));
			m_queueEvent.Set();

		}//HandleFileRename()

		
		/// <summary>
		/// This is the worker thread for the queue, wait on an event to sleep, upon awakening, dequeue until it is empty
		/// </summary>
		private void ProcessQueue()
		{
            while (true)
            {
                //Use our thread to check the connection
                m_queueEvent.WaitOne(2000, true);
                try
                {
                    SubscriptionCommunicator.Instance.Ping();
                }
                catch (Exception e)
                {
                    WriteLogEntry("Ping Exception: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Warning);
                }
                while (m_requestQueue.Count > 0 && !SubscriptionCommunicator.Instance.IsConnectionReestablishing)
                {
                    // The request is only peeked, and it is dequeued after it succeeds or is given
                    // up, so a failing request keeps its place at the head.
                    FileReplicationRequest request = (FileReplicationRequest)m_requestQueue.Peek();
                    try
                    {
                        if (request.Action == FileRequestAction.Create && request.FileType == Services.Replication.Shared.FileType.File)
                        {
                            string fullPath = Path.Combine(SectionSettings.GetSectionPath(request.Section), request.FilePath);
                            // Opening for write throws while another process still holds the file.
                            // The resulting exception sends the request down the retry path.
                            FileStream stream = new FileStream(fullPath, FileMode.Open, FileAccess.Write);
                            stream.Close(); //Try to open the stream for write access, fail if the file is not ready
                        }
                        SubscriptionCommunicator.Instance.EnqueueForReplication(request);
                        m_failCount.Remove(request); //Recets error count if this passed through okay    						
                        m_requestQueue.Dequeue();

                    }
                    catch (Exception e)
                    {
                        WriteLogEntry("Queue Exception: " + e.Message + "|" + e.StackTrace, EventLogEntryType.Warning);
                        if (!m_failCount.Contains(request))
                        {
                            m_failCount.Add(request, 0);
                        }
                        int numFails = (int)m_failCount[request];
                        // The count starts at 0 and rises once per failure, so a request is
                        // dropped on its sixth failure, when the stored count has reached 5.
                        if (numFails >= MAX_ALLOWED_FAILURES)
                        {
                            m_requestQueue.Dequeue();
                            m_failCount.Remove(request);
                            WriteLogEntry("Trashed a request that reached the max failures limit", EventLogEntryType.Warning);
                            continue;
                        }
                        m_failCount[request] = numFails + 1;
                        System.Threading.Thread.Sleep(1000); //Wait a while and hope things clear up
                    }

                }
            } //Either the thing is empty or we could not communicate; if a communication did not exist, the engine should have stored and enqueued the request

		}//ProcessQueue()


		/// <summary>
		/// Turns the given directory into one that is case-sensitive matching the directories on-disk
		/// </summary>
		/// <param name="dir"></param>
		/// <returns></returns>
		private DirectoryInfo CorrectCase(DirectoryInfo dir)
		{
			do
			{
				try
				{
					// The volume root has no parent and ends the recursion.
					if(dir.Parent == null) //If this is the root, go no further, you reached the last case-sensitive component
					{ 
						return dir; 
					}
					// The lookup runs from the root downward, so each parent already carries
					// on-disk casing. GetDirectories(name) then returns the entry as it is stored.
					DirectoryInfo[] dirs = CorrectCase(dir.Parent).GetDirectories(dir.Name);
					if(dirs.Length>0)
					{
						return new DirectoryInfo(dirs[0].FullName);
					}
					return dir;
				}
				catch(DirectoryNotFoundException) { return dir; } //A parent gone meanwhile keeps the given case
				catch(IOException) { continue; }
			}while(true);
		}//CorrectCase()


		/// <summary>
		/// Correct Case
		/// </summary>
		/// <param name="dir"></param>
		/// <param name="virtualPath"></param>
		/// <returns></returns>
		private string CorrectCase(DirectoryInfo dir, string virtualPath)
		{
			DirectoryInfo parentDir = CorrectCase(dir);
			// The last virtualPath.Length characters of the on-disk name keep the event's relative
			// path but with the disk's casing. Example: "C:\Site\Img\Logo.png" with name
			// "img\logo.png" (12 chars) gives "Img\Logo.png".
			return parentDir.FullName.Substring(parentDir.FullName.Length - virtualPath.Length);
		}


		/// <summary>
		/// Corrects the case of a file
		/// </summary>
		/// <param name="file"></param>
		/// <param name="virtualPath"></param>
		/// <returns></returns>
		private string CorrectCase(FileInfo file, string virtualPath)
		{
			DirectoryInfo dir = CorrectCase(file.Directory);
			FileInfo[] matches = null;
			do
			{
				try
				{
					matches = dir.GetFiles(file.Name);
				}
				catch(DirectoryNotFoundException) { matches = new FileInfo[0]; } //The directory is gone meanwhile
				catch(IOException) { continue; }
				break;
			}while(true);
			FileInfo result = null;
			if(matches.Length >0)
			{
				result = matches[0];
			}
			else
			{
				result = file;
			}
			// If no on-disk match is found, the event's own casing is kept.
			return result.FullName.Substring(result.FullName.Length - virtualPath.Length);
		}


		#region IModule Members
		/// <summary>
		/// Recieves the startup notification to instantiate the replication engine
		/// </summary>
		/// <param name="context"></param>
		public void OnApplicationStart(ModuleContext context)
		{
			m_context = context;

			//Instantiate Replication Engine
			InitReplicationSubscriber();
		}

		public GarlaZa.Core.Modules.ModuleTreeNode AdministrationNode
		{
			get
			{
				return null;
			}
		}

		public string Name
		{
			get
			{
				return "GarlaZa Replication Subscriber";
			}
		}

		public String UniqueName
		{
			get
			{
				return "replication";
			}
		}//get UniqueName

		#endregion


		/// <summary>
		/// Writes a Log Entry to the event viewer for debugging replication
		/// </summary>
		/// <param name="message">The Message to Log</param>
		/// <param name="type">The type of entry: Information, Warning, Error</param>
		internal static void WriteLogEntry(String message, EventLogEntryType type)
		{
			// Logging failures, for example a missing event source, are swallowed so that they
			// never break replication.
			try
			{
				EventLog.WriteEntry("GarlaZa Replication", message, type);
			}
			catch(Exception)
			{
			}
		}//WriteLogEntry()

		/// <summary>
		/// Watcher errors, including buffer overflows, are logged only, and the events lost with
		/// them are not requested again.
		/// </summary>
		private void Watcher_Error(object sender, ErrorEventArgs e)
		{
			Exception ex = e.GetException();
			WriteLogEntry("Watcher threw an exception: "+ex.Message+" "+ex.StackTrace, EventLogEntryType.Error);
		}
	}//ReplicationModule{}
}
