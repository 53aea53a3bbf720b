/*
 * Keeps a set of download files on the controller in step with application downloads. After the
 * host signals that all system instances exist, the class subscribes to two online-manager events.
 * Before a download it regenerates the GDS list of the active application and cancels the download
 * if that object reports it impossible. Otherwise it clears the controller's "Codesys.Gds" folder
 * through the directory service, hands off to the third-party field-bus download, and copies
 * links.xml and CODESYS01.tic from the project's Download folder into that controller folder.
 * After an offline boot application it copies the same two files again. ProjectFileHelper builds
 * the local paths and runs each transfer with a progress display, and DirServiceStateInformation
 * carries the directory service to the asynchronous delete callbacks.
 */
namespace VeldaTra.GDS_Object.Download
{
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Objects;
    using _3S.CoDeSys.Core.Online;
    using _3S.CoDeSys.Utilities;
    using System;
    using System.IO;
    using System.Windows.Forms;

    /// <summary>
    /// Through ISystemInstanceRequiresInitialization the host calls OnAllSystemInstancesAvailable,
    /// where the event subscriptions are made; neither handler runs until that call has happened.
    /// </summary>
    [TypeGuid("{5A131271-7058-444D-B6BD-BFC6018EBA7F}"), SystemInterface("Phoenix.DeviceManager.IProjectDownloadHandler")]
    public class ProjectFileHandler : ISystemInstanceRequiresInitialization
    {
        /// <summary>
        /// Flag values of the IDirInfo entries returned by the directory listing; an entry with any
        /// other flag is neither recursed into nor deleted.
        /// </summary>
        private const uint DIR_INFO_FLAG_DIRECTORY = 2u;
        private const uint DIR_INFO_FLAG_REGULAR = 0u;

        public void OnAllSystemInstancesAvailable()
        {
            // Each call adds another subscription, so calling this method twice would run each
            // handler twice per event.
            APEnvironment.OnlineMgr.BeforeApplicationDownload += new BeforeApplicationDownloadEventHandler(this.OnBeforeApplicationDownload);
            APEnvironment.OnlineMgr.AfterOfflineBootApplication += new AfterOfflineBootApplicationEventHandler(OnAfterOfflineBootApplication);
        }
        
        /// <summary>
        /// Cancels the download through e when the GDS object of the active application reports
        /// that download is not possible; otherwise the steps below run in order, so the delete
        /// requests for the controller folder are issued before the new files are written into it.
        /// </summary>
        private void OnBeforeApplicationDownload(object sender, OnlineCancelEventArgs e)
        {
            // Without an open primary project there is no application or Download folder to work
            // with, so nothing happens and the download is not cancelled.
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return;
            }

            int handle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            GDSObject gdsObject = GDSObject.GetGDSObject(APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication, handle);
            if (gdsObject != null)
            {
                // The list is regenerated first so that DownloadPossible reflects the current
                // application before it is tested.
                gdsObject.GenerateGDSList(true, false, false);

                if (!gdsObject.DownloadPossible)
                {
                    e.Cancel(new Exception("Download not possible!") );
                    // The flag is restored to true once the cancel has been recorded, so the false
                    // value is consumed by this one download request.
                    gdsObject.DownloadPossible = true;
                    return;
                }

            }

            #region Delete existing folder and files
            // Runs even when no GDS object exists; its errors are caught inside it and never stop
            // the download.
            DeleteExistingFolder(e);
            #endregion

            Tic_Import.TicImporter.DownloadThirdPartyFieldBusses(sender, e);

            if (gdsObject != null)
            {
                IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ObjectGuid);
                // Walks up the parent chain from the downloaded object until ParentObjectGuid is
                // Guid.Empty; the top-level GUID found there is what TransferFile uses to look up
                // the online device.
                while (metaObjectStub.ParentObjectGuid != Guid.Empty)
                {
                    metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, metaObjectStub.ParentObjectGuid);
                }
                // links.xml is sent before CODESYS01.tic; if either open or transfer throws, the
                // fallback below repeats both from the start, so links.xml may be sent twice.
                try
                {
                    using (AuthFileStream linkStream = new AuthFileStream(ProjectFileHelper.GetParameterFilePathOfLinksXML(), FileMode.Open))
                    {
                        ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, linkStream, "links.xml");
                    }
                    using (AuthFileStream ticFileStream = new AuthFileStream(ProjectFileHelper.GetParameterFilePathOfTicFile(), FileMode.Open))
                    {
                        ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, ticFileStream, "CODESYS01.tic");
                    }
                }
                catch (Exception)
                {
                    // The paths are taken while the project is still open.
                    string stLinksFile = ProjectFileHelper.GetParameterFilePathOfLinksXML();
                    string stTicFile = ProjectFileHelper.GetParameterFilePathOfTicFile();
                    // Close /shut down current solution
                    Guid cmdGuid = new Guid("{095eb048-7e69-4a49-8c7c-3b3efb494bc5}");
                    (APEnvironment.Engine.CommandManager as ICommandManager3).ExecuteCommand(cmdGuid, new string[0]);

                    // Retries both transfers with the paths saved before the command ran; a
                    // failure of either one is reported with the tic file path only, and the
                    // download itself continues.
                    try
                    {
                        using (AuthFileStream linkStream = new AuthFileStream(stLinksFile, FileMode.Open))
                        {
                            ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, linkStream, "links.xml");
                        }
                        using (AuthFileStream ticFileStream = new AuthFileStream(stTicFile, FileMode.Open))
                        {
                            ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, ticFileStream, "CODESYS01.tic");
                        }
                    }
                    catch (Exception)
                    {
                        Messages.WriteError(stTicFile + " not found.", handle);
                    }
                }
            }
        }

        /// <summary>
        /// Repeats the two file transfers after an offline boot application, finding the device the
        /// same way as before a download; any failure, including a missing file, is ignored without
        /// a message.
        /// </summary>
        private static void OnAfterOfflineBootApplication(object sender, OnlineEventArgs e)
        {
            if (APEnvironment.Engine.Projects.PrimaryProject == null)
            {
                return;
            }

            IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.GuidObject);
            while (metaObjectStub.ParentObjectGuid != Guid.Empty)
            {
                metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, metaObjectStub.ParentObjectGuid);
            }
            try
            {
                using (AuthFileStream linkStream = new AuthFileStream(ProjectFileHelper.GetParameterFilePathOfLinksXML(), FileMode.Open))
                {
                    ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, linkStream, "links.xml");
                }
                using (AuthFileStream ticFileStream = new AuthFileStream(ProjectFileHelper.GetParameterFilePathOfTicFile(), FileMode.Open))
                {
                    ProjectFileHelper.TransferFile(metaObjectStub.ObjectGuid, ticFileStream, "CODESYS01.tic");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Removes the controller's "Codesys.Gds" folder and its contents through the device's
        /// directory service. Exceptions from the lookup or the listing are caught here, so the
        /// download goes on; a user cancellation at the PLC is passed over silently, and other
        /// errors are shown as a message.
        /// </summary>
        private static void DeleteExistingFolder(OnlineCancelEventArgs e)
        {
            try
            {
                IMetaObjectStub metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ObjectGuid);
                while (metaObjectStub.ParentObjectGuid != Guid.Empty)
                {
                    metaObjectStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, metaObjectStub.ParentObjectGuid);
                }

                IOnlineDevice3 device = APEnvironment.OnlineMgr.GetOnlineDevice(metaObjectStub.ObjectGuid) as IOnlineDevice3;

                // The callbacks end their calls on the service of this state, the one that starts
                // them below.
                DirServiceStateInformation dirServiceState = new DirServiceStateInformation(device.CreateDirFunctionService());


                IDirectoryFunctionService dirService = dirServiceState.DirService;
                // This is the same controller folder that TransferFile writes links.xml and
                // CODESYS01.tic into.
                string rootPath = "Codesys.Gds";
                DeleteDirectoryRecursive(dirService, dirServiceState, rootPath);
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledByUserNotificationFromPlc))
                {
                    APEnvironment.MessageService.Error(ex.Message, "Error_DeleteRuntimeSyncFailed", new object[0]);
                }
            }
        }
        
        /// <summary>
        /// Works depth-first: it lists stDirPath synchronously, recurses into subfolders, issues an
        /// asynchronous delete for each regular file, and finally requests deletion of stDirPath
        /// itself. Requests are started, not awaited; their results arrive in the callbacks.
        /// Example: "Codesys.Gds" holding "a/x.tic" and "links.xml" gives delete requests for
        /// "Codesys.Gds/a/x.tic", "Codesys.Gds/a" and "Codesys.Gds/links.xml" in listing order,
        /// then "Codesys.Gds".
        /// </summary>
        private static void DeleteDirectoryRecursive(IDirectoryFunctionService dfs, DirServiceStateInformation state, string stDirPath)
        {
            IDirInfo[] directories = GetDirectoryInfos(dfs, stDirPath);

            // An empty listing returns before BeginDeleteDir, so no delete request is sent for
            // that path.
            if (directories.Length == 0)
            {
                return;
            }

            foreach (IDirInfo directory in directories)
            {
                // Skips the self and parent entries so the recursion never revisits the same
                // folder or climbs out of it.
                if (directory.Name != "." && directory.Name != "..")
                {
                    // When it is a folder, try to delete it recursively
                    if (directory.Flag == DIR_INFO_FLAG_DIRECTORY) 
                    {
                        DeleteDirectoryRecursive(dfs, state, stDirPath + "/" + directory.Name);
                    }
                    // When it is a file, delete it
                    else if (directory.Flag == DIR_INFO_FLAG_REGULAR) 
                    {
                        dfs.BeginDeleteFile(new AsyncCallback(CallbackDeleteFileSync), state, stDirPath + "/" + directory.Name);
                    }
                }
            }
            dfs.BeginDeleteDir(new AsyncCallback(CallbackDeleteDirSync), state, stDirPath);
        }

        /// <summary>
        /// Completes a file delete on the directory service carried in the state object; a PLC-side
        /// user cancel is dropped, and any other error shows one message per failed file.
        /// </summary>
        private static void CallbackDeleteFileSync(IAsyncResult result)
        {
            DirServiceStateInformation state = result.AsyncState as DirServiceStateInformation;
            try
            {
                state.DirService.EndDeleteFile(result);
            }
            catch(Exception ex)
            {
                if (!(ex is OperationCanceledByUserNotificationFromPlc))
                {
                    APEnvironment.MessageService.Error("Deleting file failed", "Error_FileDeletingCallbackFailed", new object[0]);
                }
            }
        }

        /// <summary>
        /// Works like the file callback, for the folder delete started at the end of each recursion
        /// level.
        /// </summary>
        private static void CallbackDeleteDirSync(IAsyncResult result)
        {
            DirServiceStateInformation state = result.AsyncState as DirServiceStateInformation;
            try
            {
                state.DirService.EndDeleteDir(result);
            }
            catch (Exception ex)
            {
                if (!(ex is OperationCanceledByUserNotificationFromPlc))
                {
                    APEnvironment.MessageService.Error("Deleting folder failed", "Error_FileDeletingCallbackFailed", new object[0]);
                }
            }
        }
        
        /// <summary>
        /// Blocking wrapper over the asynchronous listing: it polls every 10 ms while pumping
        /// Windows messages so the UI stays responsive, for at most about 30 seconds. The inner
        /// check throws OnlineManagerException once more than 30 s have passed or the clock has
        /// moved backwards; otherwise EndGetDirectoryInfo supplies the entries.
        /// </summary>
        internal static IDirInfo[] GetDirectoryInfos(IDirectoryFunctionService dfs, string stDirPath)
        {
            IAsyncResult res = dfs.BeginGetDirectoryInfos(null, null, stDirPath, true);
            DateTime start = DateTime.Now;
            TimeSpan timeout = new TimeSpan(0, 0, 30);

            while (!res.IsCompleted && (DateTime.Now - start) < timeout)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(10); //Do not take up 100% CPU-time

                if ((DateTime.Now < start) || ((DateTime.Now - start) > timeout)) // check overflow
                {
                    throw new OnlineManagerException("File Deletion Error!");
                }
            }
            return dfs.EndGetDirectoryInfo(res);
        }
    }

    public static class ProjectFileHelper
    {
        /// <summary>
        /// Builds "&lt;project folder&gt;\&lt;project name&gt;\Download\links.xml"; for example, a
        /// project at D:\work\Line1.project gives D:\work\Line1\Download\links.xml. It reads the
        /// primary project, so one has to be open.
        /// </summary>
        public static string GetParameterFilePathOfLinksXML()
        {
            string primaryProjectLocation = APEnvironment.Engine.Projects.PrimaryProject.Path;
            return Path.GetDirectoryName(primaryProjectLocation) + "\\" + Path.GetFileNameWithoutExtension(primaryProjectLocation) + "\\Download\\" + "links.xml";
        }

        /// <summary>
        /// Uses the same Download folder as the links.xml path, with CODESYS01.tic as the file
        /// name.
        /// </summary>
        public static string GetParameterFilePathOfTicFile()
        {
            string primaryProjectLocation = APEnvironment.Engine.Projects.PrimaryProject.Path;
            return Path.GetDirectoryName(primaryProjectLocation) + "\\" + Path.GetFileNameWithoutExtension(primaryProjectLocation) + "\\Download\\" + "CODESYS01.tic";
        }

        /// <summary>
        /// Copies stream to "Codesys.Gds/&lt;fileName&gt;" on the device found by guidDevice and
        /// blocks until the transfer ends, showing progress. It returns without transferring when
        /// the device is unknown, lacks IOnlineDevice3 or is not connected. The caller keeps
        /// ownership of the stream and disposes it.
        /// </summary>
        public static void TransferFile(Guid guidDevice, Stream stream, string fileName)
        {
            IOnlineDevice3 onlineDevice3 = APEnvironment.OnlineMgr.GetOnlineDevice(guidDevice) as IOnlineDevice3;
            if ((onlineDevice3 == null) || !onlineDevice3.IsConnected)
            {
                return;
            }
            IFileDownload2 fileDownload = onlineDevice3.CreateFileDownload(stream, "Codesys.Gds/" + fileName) as IFileDownload2;
            ICheckedFileTransfer checkedFileTransfer = fileDownload as ICheckedFileTransfer;
            IAsyncResult asyncResult;
            if (checkedFileTransfer != null)
            {
                // Turns off checked transfer when the download object supports it; otherwise the
                // download starts as created.
                checkedFileTransfer.DisableCheckedFileTransfer();
            }
            asyncResult = fileDownload.BeginDownload(true, null, null);
            IProgressCallback lengthyOperation = APEnvironment.Engine.StartLengthyOperation();
            lengthyOperation.Abortable = true;
            try
            {
                long alreadyTransferred = 0L;
                // Polls every 10 ms until the download completes. In the Download state, progress
                // is reported as the bytes moved since the last poll: processed counts of 4096 and
                // then 10240 report 4096 and then 6144.
                while (!asyncResult.AsyncWaitHandle.WaitOne(10, false))
                {
                    DownloadProgress transferState;
                    long processedBytes, totalBytes;
                    fileDownload.GetProgress(asyncResult, out transferState, out processedBytes, out totalBytes);
                    switch (transferState)
                    {
                        case DownloadProgress.Initialization:
                            lengthyOperation.TaskProgress("Initializing", 0);
                            break;
                        case DownloadProgress.Download:
                            lengthyOperation.TaskProgress("FileTransferDownload", (int)(processedBytes - alreadyTransferred));
                            alreadyTransferred = processedBytes;
                            break;
                        case DownloadProgress.Finished:
                            lengthyOperation.TaskProgress("FileTransferFinished", 0);
                            break;
                    }
                    if (lengthyOperation.Aborting)
                    {
                        // An abort in the progress UI only asks for cancellation; the loop keeps
                        // polling until the download actually completes.
                        fileDownload.CancelDownload(asyncResult);
                    }
                }
            }
            catch
            {
            }
            finally
            {
                // Closes the progress display whether the loop ends normally or throws.
                lengthyOperation.Finish();
            }
            // Completes the transfer after the progress display is closed; anything it throws
            // reaches the caller, and every caller in this file catches it.
            fileDownload.EndDownload(asyncResult);
        }
    }

    /// <summary>
    /// Passed as the async state of each delete request, so the callbacks can call EndDeleteFile or
    /// EndDeleteDir on the same service that began the request.
    /// </summary>
    public class DirServiceStateInformation
    {
        private readonly IDirectoryFunctionService _dirService;

        public DirServiceStateInformation(IDirectoryFunctionService dirService)
        {
            _dirService = dirService;
        }

        public IDirectoryFunctionService DirService
        {
            get { return _dirService; }
        }

        public IDirInfo[] Infos { get; set; }
    }
}
