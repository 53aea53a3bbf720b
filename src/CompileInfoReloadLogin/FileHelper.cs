/*
 * Moves an application's compile information between the project folder and the device's file
 * system. DownloadCompileInfoToDevice zips the local .compileinfo file and writes it to the device
 * together with an 80-byte GUID record. UploadCompileInfoFromDevice reads that record back and
 * compares its ids with the caller's. Only on a match does it fetch and unzip the archive into a
 * .bootinfo file beside the project. Both methods open a shared connection on the host device
 * under a private owner object and release it in finally. Each transfer runs a polling loop that
 * reports progress and keeps the UI responsive until the device finishes.
 */
namespace VeldaTra.CompileInfoReloadLogin
{
	using System;
	using System.IO;
	using System.Linq;
	using System.Windows.Forms;
	using _3S.CoDeSys.Core;
	using _3S.CoDeSys.Core.LanguageModel;
	using _3S.CoDeSys.Core.Objects;
	using _3S.CoDeSys.Core.Online;
	using _3S.CoDeSys.Utilities;
	using Tuple = System.Tuple<string, string>;

	public static class FileHelper
	{
		#region Methods (8) 

		// Public Methods (6) 

		public static Tuple[] UnzipFiles(Stream stream, string destinationFolder)
		{
			// Returns (entry name, written path) pairs. Entries that would resolve outside
			// destinationFolder are skipped. Entries whose CRC-32 does not match are still written
			// to disk but are left out of the result.
			LList<Tuple> files = new LList<Tuple>();
			_3S.CoDeSys.Compression.Zip.ZipInputStream zipStream = new _3S.CoDeSys.Compression.Zip.ZipInputStream(stream);
			// One 64 KiB buffer is reused for every entry.
			byte[] data = new byte[65536];
			_3S.CoDeSys.Compression.Zip.ZipEntry entry;
			while ((entry = zipStream.GetNextEntry()) != null)
			{
				string fileName = LongPath.Combine(destinationFolder, entry.Name);
				// Rejects entry names such as "..\x" that would place the written file outside the
				// destination folder.
				if (!IsInsideFolder(destinationFolder, fileName))
				{
					continue;
				}
				int bytesRead;
				// The CRC is computed over exactly the bytes written, so the stored file can be
				// checked against the value in the entry header.
				var checksum = new _3S.CoDeSys.Compression.Checksums.Crc32();
				using (AuthFileStream compileInfoFile = AuthFile.Open(fileName, FileMode.Create))
				{
					while ((bytesRead = zipStream.Read(data, 0, data.Length)) > 0)
					{
						compileInfoFile.Write(data, 0, bytesRead);
						checksum.Update(data, 0, bytesRead);
					}
				}
				if (checksum.Value == entry.Crc)
				{
					files.Add(new Tuple(entry.Name, fileName));
				}
			}
			return files.ToArray();
		}

		public static string GetCompileInfoFilePath(Guid applicationGuid, string projectPath)
		{
			// Builds <folder>\<project>.<application>.<guid><suffix>. For example, Plant.project
			// with application App gives Plant.App.<guid in default hyphenated form>.compileinfo
			// in the same folder.
			string projectFolder = LongPath.GetDirectoryName(projectPath);
			string projectName = LongPath.GetFileNameWithoutExtension(projectPath);

			string applicationName = APEnvironment.LanguageModelMgr.GetApplicationNameByGuid(applicationGuid);

			string fileName = string.Format("{0}\\{1}.{2}.{3}{4}", projectFolder, projectName, applicationName, applicationGuid, Constants.SUFFIX_COMPILEINFO);

			return fileName;
		}

		public static void GetCompileInfoRtsFilePaths(IOnlineDevice3 onlineDevice, Guid deviceGuid, string applicationName, out string targetFileNameBootInfoZip, out string targetFileNameBootInfoGuids)
		{
			var rtsFolderHelper = new RtsFolderHelper(deviceGuid, onlineDevice);
			string rootPath = rtsFolderHelper.GetRtsFolderName(applicationName);
			// rootPath is joined by plain concatenation, so any separator must already end the
			// value returned by GetRtsFolderName. Both device files are named after the
			// application only.
			targetFileNameBootInfoZip = rootPath + applicationName + Constants.SUFFIX_COMPILEINFO + ".zip";
			targetFileNameBootInfoGuids = rootPath + applicationName + Constants.SUFFIX_COMPILEINFOGUIDS;
		}

		public static void UploadCompileInfoFromDevice(Guid applicationGuid)
		{
			// With both ids empty, the upload takes the dummy path and accepts any record whose
			// application GUID matches.
			UploadCompileInfoFromDevice(applicationGuid, Guid.Empty, Guid.Empty);
		}

		public static void UploadCompileInfoFromDevice(Guid applicationGuid, Guid guidCodeLZS, Guid guidDataLZS)
		{
			IOnlineDevice3 onlineDevice = null;
			// The same object identity must be passed to SharedConnect and SharedDisconnect to
			// pair them.
			object owner = new object();
			string tempFolder = string.Empty;

			try
			{
				IProject project = APEnvironment.Engine.Projects.PrimaryProject;
				IMetaObjectStub hostStub = ObjectsHelper.GetHostStub(project.Handle, applicationGuid);
				onlineDevice = APEnvironment.OnlineMgr.GetOnlineDevice(hostStub.ObjectGuid) as IOnlineDevice3;
				// Kept connected for both the GUID record and the archive transfer; released in
				// finally.
				onlineDevice.SharedConnect(owner);

				string applicationName = ObjectsHelper.GetApplicationName(project.Handle, applicationGuid);
				string targetFileNameBootInfoZip;
				string targetFileNameBootInfoGuids;
				FileHelper.GetCompileInfoRtsFilePaths(onlineDevice, hostStub.ObjectGuid, applicationName, out targetFileNameBootInfoZip, out targetFileNameBootInfoGuids);

				bool guidsAreEqual = false;
				byte[] dataGuids;

				using (var guidsStream = new ChunkedMemoryStream())
				{
					// The small GUID record is fetched first, and the archive is only downloaded
					// if its ids match.
					UploadFileFromDevice(onlineDevice, targetFileNameBootInfoGuids, guidsStream);

					dataGuids = guidsStream.ToArray();

					// Record layout is five 16-byte GUIDs at offsets 0, 16, 32, 48 and 64. A
					// record shorter than 80 bytes gives a slice with fewer than 16 bytes, and the
					// Guid constructor throws ArgumentException.
					Guid applicationGuidInFile = new Guid(dataGuids.Take(16).ToArray());
					Guid guidCodeLZSinboot = new Guid(dataGuids.Skip(16).Take(16).ToArray());
					Guid guidDataLZSinboot = new Guid(dataGuids.Skip(32).Take(16).ToArray());
					Guid guidinitLZSinboot = new Guid(dataGuids.Skip(48).Take(16).ToArray());
					Guid guidCodeLZSnew = new Guid(dataGuids.Skip(64).Take(16).ToArray());

					// A record for another application leaves guidsAreEqual false, so nothing is
					// stored locally.
					if (applicationGuidInFile == applicationGuid)
					{
						//Determine, whether compile info reload has to be done
						bool isGE_V35_3_40 = APEnvironment.CompilerVersionMgr.CompilerVersionGreaterEq(3, 5, 3, 40);
						
						bool initLZSnewEqualsCodeLZSnew = false;
						if (isGE_V35_3_40)
						{
							initLZSnewEqualsCodeLZSnew = guidCodeLZS == guidinitLZSinboot && guidDataLZS == guidCodeLZSnew;
						}

						// Direct match of the caller's code and data ids against bytes 16–47.
						bool codeLZSboot_dataLZSboot_equalDownloadIds = guidCodeLZS == guidCodeLZSinboot && guidDataLZS == guidDataLZSinboot;

						// Both ids empty means the caller gave no ids, so any record for this
						// application is accepted.
						if (guidCodeLZS == Guid.Empty && guidDataLZS == Guid.Empty)
						{
							//Dummy upload
							guidsAreEqual = true;
						}
						else
						{
							guidsAreEqual = codeLZSboot_dataLZSboot_equalDownloadIds || initLZSnewEqualsCodeLZSnew;
						}
					}
				}

				if (guidsAreEqual)
				{
					// The ids are equal -> store the uploaded files

					string compileInfoFileName = FileHelper.GetCompileInfoFilePath(applicationGuid, project.Path);
					
					// Plant.App.<guid>.compileinfo becomes Plant.App.<guid>.bootinfo, and
					// .bootinfo_guids below.
					string compileInfoFileNameBootInfo = Path.ChangeExtension(compileInfoFileName, Constants.SUFFIX_BOOTINFO);
					string compileInfoFileNameBootInfoGuids = Path.ChangeExtension(compileInfoFileName, Constants.SUFFIX_BOOTINFOGUIDS);

					//Create compileInfo from uploaded zip
					using (ChunkedMemoryStream zipStreamBootInfo = new ChunkedMemoryStream())
					{
						UploadFileFromDevice(onlineDevice, targetFileNameBootInfoZip, zipStreamBootInfo);

						// The upload left the position at the end, so the stream is rewound before
						// unzipping.
						zipStreamBootInfo.Position = 0;
						// A new GUID as the folder name gives each call its own extraction folder,
						// removed in finally.
						tempFolder = APEnvironment.Engine.TemporaryFileService.GetTempFolder(Guid.NewGuid().ToString());
						// Case-insensitive lookup of the entry name DownloadCompileInfoToDevice
						// packs, for example app.compileinfo.
						var tempFileBootInfo = Array.Find(FileHelper.UnzipFiles(zipStreamBootInfo, tempFolder), x => x.Item1.ToLowerInvariant() == (applicationName + Constants.SUFFIX_COMPILEINFO).ToLowerInvariant());
						if (tempFileBootInfo != null)
						{
							// The old file is removed first so the move can take its name.
							if (AuthFile.Exists(compileInfoFileNameBootInfo))
							{
								AuthFile.Delete(compileInfoFileNameBootInfo);
							}
							AuthFile.Move(tempFileBootInfo.Item2, compileInfoFileNameBootInfo);
						}
					}

					using (AuthFileStream file = AuthFile.OpenWrite(compileInfoFileNameBootInfoGuids))
					{
						// Stores only bytes 16–47, the code and data ids, without the application
						// GUID or the last 32 bytes.
						file.Write(dataGuids, 16, 32);
					}
				}
			}
			finally
			{
				try
				{
					// Cleanup errors are swallowed so they cannot replace an exception thrown from
					// the try block.
					if (onlineDevice != null)
					{
						onlineDevice.SharedDisconnect(owner);
					}
				}
				catch
				{
				}

				try
				{
					// tempFolder is still empty if the method failed before extraction.
					// Directory.Exists returns false for it, so nothing is deleted.
					if (Directory.Exists(tempFolder))
					{
						Directory.Delete(tempFolder, true);
					}
				}
				catch
				{
				}
			}
		}

		public static void DownloadCompileInfoToDevice(Guid applicationGuid)
		{
			IOnlineDevice3 onlineDevice = null;
			object owner = new object();
			string tempFile = string.Empty;

			IProject project = APEnvironment.Engine.Projects.PrimaryProject;
			string compileInfoFile = FileHelper.GetCompileInfoFilePath(applicationGuid, project.Path);

			// The check runs before any device connection is opened, so a missing local file costs
			// no transfer.
			if (!AuthFile.Exists(compileInfoFile))
			{
				throw new CompileInfoUpDownloadException(Properties.Resources.ErrorNoCompileInformation);
			}

			try
			{
				IMetaObjectStub hostStub = ObjectsHelper.GetHostStub(project.Handle, applicationGuid);
				onlineDevice = APEnvironment.OnlineMgr.GetOnlineDevice(hostStub.ObjectGuid) as IOnlineDevice3;
				onlineDevice.SharedConnect(owner);

				string applicationName = ObjectsHelper.GetApplicationName(project.Handle, applicationGuid);

				string targetFileNameBootInfoZip;
				string targetFileNameBootInfoGuids;
				FileHelper.GetCompileInfoRtsFilePaths(onlineDevice, hostStub.ObjectGuid, applicationName, out targetFileNameBootInfoZip, out targetFileNameBootInfoGuids);

				// The temporary zip is named after the application and its GUID and deleted in
				// finally.
				tempFile = APEnvironment.Engine.TemporaryFileService.GetTempFile(string.Format("{0}.{1}{2}",applicationName,applicationGuid,Constants.SUFFIX_COMPILEINFO), ".zip");
				
				// A single entry named <application>.compileinfo, packed at compression level 9;
				// the upload side searches for exactly this name.
				AuthFile.PackIntoZip(tempFile, new string[] { compileInfoFile }, new string[] { applicationName + Constants.SUFFIX_COMPILEINFO }, 9);
				
				using (AuthFileStream fileStreamBootInfoZip = AuthFile.OpenRead(tempFile))
				{
					FileHelper.DownloadFileToDevice(onlineDevice, targetFileNameBootInfoZip, fileStreamBootInfoZip);
				}

				// Written in the order the upload side reads: application GUID, then code and data
				// ids, then the last download's code and data ids at offsets 48 and 64.
				using (var guidStream = new ChunkedMemoryStream())
				{
					// The record is 5 × 16 = 80 bytes; this first GUID lets the upload side reject
					// records from other applications.
					byte[] applicationGuidBytes = applicationGuid.ToByteArray();
					guidStream.Write(applicationGuidBytes, 0, applicationGuidBytes.Length);

					Guid downloadedCodeId;
					Guid downloadedDataId;
					APEnvironment.LanguageModelMgr.GetDownloadIds(applicationGuid, out downloadedCodeId, out downloadedDataId);

					Guid lastCodeId;
					Guid lastDataId;
					APEnvironment.LanguageModelMgr.GetLastDownloadIds(applicationGuid, out lastCodeId, out lastDataId);

					byte[] downloadedCodeIdBytes = downloadedCodeId.ToByteArray();
					byte[] downloadedDataIdBytes = downloadedDataId.ToByteArray();
					byte[] lastCodeIdBytes = lastCodeId.ToByteArray();
					byte[] lastDataIdBytes = lastDataId.ToByteArray();

					guidStream.Write(downloadedCodeIdBytes, 0, downloadedCodeIdBytes.Length);
					guidStream.Write(downloadedDataIdBytes, 0, downloadedDataIdBytes.Length);
					guidStream.Write(lastCodeIdBytes, 0, lastCodeIdBytes.Length);
					guidStream.Write(lastDataIdBytes, 0, lastDataIdBytes.Length);

					// Rewinds after writing so the download sends the whole record from its start.
					guidStream.Position = 0;
					FileHelper.DownloadFileToDevice(onlineDevice, targetFileNameBootInfoGuids, guidStream);
				}
			}
			finally
			{

				try
				{
					if (onlineDevice != null)
					{
						onlineDevice.SharedDisconnect(owner);
					}
				}
				catch
				{
				}

				try
				{
					if (AuthFile.Exists(tempFile))
					{
						AuthFile.Delete(tempFile);
					}
				}
				catch
				{
				}
			}
		}

		// Private Methods (3) 

		private static bool IsInsideFolder(string folder, string fileName)
		{
			// An empty folder means the current directory. The separator is appended so that
			// C:\a\b does not accept C:\a\bc\x as being inside.
			string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
			if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()) && !basePath.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
			{
				basePath += Path.DirectorySeparatorChar;
			}
			string fullPath = Path.GetFullPath(fileName);
			// Ordinal, case-insensitive prefix test on the fully resolved paths.
			return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
		}

		private static void UploadFileFromDevice(IOnlineDevice3 onlineDevice, string targetFileName, Stream stream)
		{
			// The cast throws InvalidCastException if the device's handler does not implement
			// IFileUpload2.
			IFileUpload2 handler = (IFileUpload2)onlineDevice.CreateFileUpload(stream, targetFileName);
			var checkedFileTransfer = handler as ICheckedFileTransfer;
			if (checkedFileTransfer != null)
			{
				// Where the handler supports it, checked transfer is switched off before the
				// upload begins.
				checkedFileTransfer.DisableCheckedFileTransfer();
			}
			IProgressCallback progress = APEnvironment.Engine.StartLengthyOperation();
			try
			{
				progress.Abortable = false;
				// BeginUpload sits outside the inner try, so its exceptions propagate unwrapped.
				// Later failures are wrapped in CompileInfoUpDownloadException.
				IAsyncResult result = handler.BeginUpload(true, null, null);
				try
				{
					long alreadyTransferred = 0;
					bool isFirstTask = true;
					// The task starts with one unit until the device reports a total byte count.
					progress.NextTask(targetFileName, 1, "");

					// Polls every 10 ms until the transfer completes.
					while (!result.AsyncWaitHandle.WaitOne(10, false))
					{
						UploadProgress transferState;
						long noOfBytes;
						long totalByteCount;
						handler.GetProgress(result, out transferState, out noOfBytes, out totalByteCount);

						switch (transferState)
						{
							case UploadProgress.Initializing:
								{
									progress.TaskProgress(VeldaTra.Properties.Resources.FileUploadStateInitializing, 0);
								}break;
							case UploadProgress.Uploading:
								{
									if (isFirstTask)
									{
										// Once the total is known, the task is restarted with the
										// byte count as its length.
										progress.NextTask(targetFileName, (int)totalByteCount, " bytes");
										isFirstTask = false;
									}
									// Only the bytes since the previous poll are reported; polls
									// at 4096 and then 10240 report 4096 and then 6144.
									progress.TaskProgress(VeldaTra.Properties.Resources.FileUploadStateUploading, (int)(noOfBytes - alreadyTransferred));
									alreadyTransferred = noOfBytes;
								}break;
							case UploadProgress.Finish:
								{
									progress.TaskProgress(VeldaTra.Properties.Resources.FileUploadStateFinish, 0);
								}break;
						}
						if (progress.Aborting)
						{
							handler.CancelUpload(result);
						}
						// Pumps window messages so the UI keeps responding while this thread
						// waits.
						Application.DoEvents();
					}
					// EndUpload surfaces any transfer error, which the catch below wraps.
					handler.EndUpload(result);
				}
				catch (Exception ex)
				{
					throw new CompileInfoUpDownloadException(VeldaTra.Properties.Resources.ErrorUploadFileNotExistsOrErrorOccured, ex);
				}
			}
			finally
			{
				// Always closes the progress display, whether the transfer succeeded or failed.
				progress.Finish();
			}
		}

		private static void DownloadFileToDevice(IOnlineDevice3 onlineDevice, string targetFileName, Stream stream)
		{
			// Same polling and progress scheme as UploadFileFromDevice, driven through the
			// download handler in the other direction.
			IFileDownload2 handler = (IFileDownload2)onlineDevice.CreateFileDownload(stream, targetFileName);
			var checkedFileTransfer = handler as ICheckedFileTransfer;
			if (checkedFileTransfer != null)
			{
				checkedFileTransfer.DisableCheckedFileTransfer();
			}
			IProgressCallback progress = APEnvironment.Engine.StartLengthyOperation();
			try
			{
				progress.Abortable = false;
				// As with the upload, exceptions from BeginDownload are not wrapped.
				IAsyncResult result = handler.BeginDownload(true, null, null);
				try
				{
					long alreadyTransferred = 0;
					bool isFirstTask = true;
					progress.NextTask(targetFileName, 1, "");

					while (!result.AsyncWaitHandle.WaitOne(10, false))
					{
						DownloadProgress transferState;
						long noOfBytes;
						long totalByteCount;
						handler.GetProgress(result, out transferState, out noOfBytes, out totalByteCount);

						switch (transferState)
						{
							case DownloadProgress.Initializing:
								{
									progress.TaskProgress(VeldaTra.Properties.Resources.FileDownloadStateInitializing, 0);
								} break;
							case DownloadProgress.Downloading:
								{
									if (isFirstTask)
									{
										progress.NextTask(targetFileName, (int)totalByteCount, " bytes");
										isFirstTask = false;
									}
									// Reports the byte delta since the last poll, as on the upload
									// side.
									progress.TaskProgress(VeldaTra.Properties.Resources.FileDownloadStateDownloading, (int)(noOfBytes - alreadyTransferred));
									alreadyTransferred = noOfBytes;
								} break;
							case DownloadProgress.Finish:
								{
									progress.TaskProgress(VeldaTra.Properties.Resources.FileDownloadStateFinish, 0);
								} break;
						}
						if (progress.Aborting)
						{
							handler.CancelDownload(result);
						}
						Application.DoEvents();
					}
					handler.EndDownload(result);
				}
				catch (Exception ex)
				{
					// Any failure while waiting or in EndDownload reaches callers as
					// CompileInfoUpDownloadException, with the original as the inner exception.
					throw new CompileInfoUpDownloadException(VeldaTra.Properties.Resources.ErrorDownloadErrorOccured, ex);
				}
			}
			finally
			{
				progress.Finish();
			}
		}

		#endregion Methods 
	}
}
