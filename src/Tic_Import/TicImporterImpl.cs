/*
 * Turns one or more tic XML files that describe field bus IO frames into a global variable list
 * and the source of a hidden download program, and ties that program into compile, login and
 * delete events. ImportTicFile reads each file. ParseXmlToTic and
 * ExtractIoFramesAndBuildStandardizedTicObject reshape its IO:Frames element into a TIC tree of
 * frames, port containers and ports. Parallel per-attribute lists are then grouped into IoPortNode
 * ports, with bits nested in the port whose byte range holds them. From those ports it writes
 * VAR_GLOBAL text and ST code; CreateDownloadPou stores the code as a program marked with
 * POUObjectProperty, which ShouldBeHidden uses to hide it. Handlers hooked in
 * OnAllSystemInstancesAvailable make such lists read-only in their editor, flag forbidden writes,
 * delete a list's download program along with the list, and cancel login when
 * AddDownloadPousToTaskConfig fails.
 */
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.DeviceObject;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.ImplementationObject;
using _3S.CoDeSys.LanguageModel;
using _3S.CoDeSys.TaskConfig;
using _3S.CoDeSys.VarDeclObject;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using VeldaTra.GDS_Object.Download;
using _3S.CoDeSys.DeviceIdentification;
using VeldaTra.GDS_Object.LanguageModel;
using _3S.CoDeSys.Online;
using _3S.CoDeSys.Core.Messages;
using _3S.CoDeSys.PlcLogicObject;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.CompilerMessage;
using IMetaObject = _3S.CoDeSys.Core.Objects.IMetaObject;
using IMetaObjectStub = _3S.CoDeSys.Core.Objects.IMetaObjectStub;
using IObject = _3S.CoDeSys.Core.Objects.IObject;
using IObjectProperty = _3S.CoDeSys.Core.Objects.IObjectProperty;
using _3S.CoDeSys.Core.SourceDownload;
using CompilerMessage = VeldaTra.CompilerMessage;
using _3S.CoDeSys.TabularDeclarationEditor;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.STObject;
using VeldaTra.TicClass;
using _3S.CoDeSys.Core.Views;
using System.Globalization;

namespace VeldaTra.Tic_Import
{
    [TypeGuid("{1E9129B5-442C-40C7-8E22-2668FB0D5430}")]
    [SystemInterface("_3S.Codesys.VeldaTra.TicImporter")]
    public partial class TicImporter : ISystemInstanceRequiresInitialization, IHiddenObjectAdorner
    {
        #region Global Variables

        /// <summary>
        /// The category under which build messages are stored. IsBusCycleTaskValid creates an
        /// instance of it by this type guid, while OnBeforeCompile looks for an existing category
        /// whose TypeGuid attribute equals it.
        /// </summary>
        private static readonly Guid GUID_BUILDMESSAGECATEGORY = new Guid("{97F48D64-A2A3-4856-B640-75C046E37EA9}");
        /// <summary>
        /// Together with MOVE_COMMA, turns a "byte.bit" offset difference into a bit count; the
        /// whole bytes are multiplied by 8.
        /// </summary>
        private const double BITS_IN_BYTE = 8;
        /// <summary>
        /// The digit after the point is read as the bit number, so the fraction times 10 gives it
        /// as a whole number; 0.3 becomes 3.
        /// </summary>
        private const double MOVE_COMMA = 10;

        #endregion

        #region System Instance Handling Methods

        /// <summary>
        /// Destructor
        /// </summary>
        ~TicImporter()
        {
            // The frame may be missing. ViewOpening is only hooked in OnUIReady when a frame
            // exists, so it is only unhooked under the same check.
            if (APEnvironment.Engine.Frame != null)
            {
                APEnvironment.Engine.Frame.ViewOpening -= OnViewOpening;
            }

            // These lines detach the handlers added at start-up, so the engine's events stop
            // calling into this instance.
            APEnvironment.ObjectMgr.ObjectRemoving -= OnObjectRemoving;
            APEnvironment.Engine.UIReady -= OnUIReady;
            APEnvironment.LanguageModelMgr.BeforeGenerateCompiledCode -= OnBeforeGenerateCompileCode;
            APEnvironment.OnlineMgr.BeforeApplicationLogin -= OnBeforeApplicationLogin;
        }

        /// <summary>
        /// Hooks the engine events this importer reacts to. The view event is left to OnUIReady,
        /// which first checks that a frame exists.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            APEnvironment.Engine.UIReady += OnUIReady;
            APEnvironment.LanguageModelMgr.BeforeGenerateCompiledCode += OnBeforeGenerateCompileCode;
            APEnvironment.OnlineMgr.BeforeApplicationLogin += OnBeforeApplicationLogin;
            APEnvironment.ObjectMgr.ObjectRemoving += OnObjectRemoving;
            APEnvironment.LanguageModelMgr.BeforeCompile += OnBeforeCompile;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Checks if the bus cycle task that's referenced in the device is valid.
        /// </summary>
        /// <param name="nHandle">Project handle.</param>
        /// <param name="guidApplication">Active application</param>
        /// <param name="stBusCycleTask">Task that is referenced as bus cycle task</param>
        /// <returns>True if task is valid, false if not.</returns>
        public static bool IsBusCycleTaskValid(int nHandle, Guid guidApplication, out string stBusCycleTask)
        {
            // Only the given application's structured view is searched; stBusCycleTask stays empty
            // unless a device is found there.
            var structuredView = APEnvironment.ObjectMgr.GetStructuredView(nHandle, guidApplication);
            stBusCycleTask = string.Empty;
            // Only direct children are looked at, and the check ends at the first device node:
            // that device's bus cycle task alone decides the result.
            foreach (var structuredViewNode in structuredView.Children)
            {
                if (typeof(IDeviceObject).IsAssignableFrom(structuredViewNode.ObjectType))
                {
                    var deviceObject = APEnvironment.ObjectMgr.GetObjectToRead(nHandle, structuredViewNode.ObjectGuid);
                    // A device that cannot be read, or is not an IDeviceObject2, yields a null
                    // task name, which then counts as invalid.
                    var device = deviceObject?.Object as IDeviceObject2;
                    stBusCycleTask = device?.DriverInfo.BusCycleTask;
                    // A null or empty name, the resource text for an unspecific task, and the
                    // literal placeholders in English and German all count as no task.
                    if (stBusCycleTask == Properties.Resources.UnspecificBusCycleTask || string.IsNullOrEmpty(stBusCycleTask) || stBusCycleTask == "<unspecified>" || stBusCycleTask == "<Unspezifiziert>")
                    {
                        // The problem goes both to the importer's messages and, as a warning, to
                        // the build message category.
                        Messages.WriteError(Properties.Resources.NoValidBusCycleTask, nHandle);
                        var message = new CompilerMessage(Properties.Resources.NoValidBusCycleTask, Severity.Warning, nHandle);
                        APEnvironment.MessageStorage.AddMessage(ComponentManager.Singleton.CreateInstance<IMessageCategory>(GUID_BUILDMESSAGECATEGORY), message);
                        return false;
                    }
                    return true;
                }
            }
            // With no device child the task is not checked, and the result counts as valid.
            return true;
        }

        /// <summary>
        /// Login is cancelled with the bus cycle task message whenever AddDownloadPousToTaskConfig
        /// reports false; null is passed because no compile event exists here.
        /// </summary>
        private void OnBeforeApplicationLogin(object sender, OnlineCancelEventArgs e)
        {
            if (!AddDownloadPousToTaskConfig(null))
            {
                e.Cancel(new Exception(Properties.Resources.NoValidBusCycleTask));
            }
        }

        /// <summary>
        /// Before an object is deleted, each GVLObjectProperty it carries names a download program.
        /// That program is taken out of the active application's tasks and, if it still exists,
        /// deleted together with the list.
        /// </summary>
        private void OnObjectRemoving(object sender, ObjectCancelEventArgs e)
        {
            var applicationGuid = APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication;

            foreach (var prop in APEnvironment.ObjectMgr.GetObjectToRead(e.ProjectHandle, e.ObjectGuid).Properties)
            {
                if (prop is GVLObjectProperty gvlObjectProperty)
                {
                    try
                    {
                        // The task utilities are set to this project and the primary project's
                        // active application before the program is removed from its tasks.
                        APEnvironment.TaskConfigUtilities.Initialize2(e.ProjectHandle, applicationGuid);
                        APEnvironment.TaskConfigUtilities.RemovePou(gvlObjectProperty.DownloadProgram, false);
                        // The program may already be gone, so its existence is checked before
                        // RemoveObject.
                        if (APEnvironment.ObjectMgr.ExistsObject(e.ProjectHandle, gvlObjectProperty.DownloadProgramGuid))
                        {
                            APEnvironment.ObjectMgr.RemoveObject(e.ProjectHandle, gvlObjectProperty.DownloadProgramGuid);
                        }
                    }
                    catch (Exception caughtException)
                    {
                        // A failure is only logged as a warning; the deletion of the list itself
                        // goes ahead.
                        Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                    }
                }
            }
        }


        /// <summary>
        /// Walks up from the application through ParentObjectGuid until an object without a parent
        /// is reached. It then asks the online manager for that top object's device and returns
        /// true only when such a device exists and is connected.
        /// </summary>
        private bool CheckIfApplicationIsConnectedToDevice(CompileEventArgs e)
        {
            IMetaObjectStub applicationStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ApplicationGuid);
            Guid parentGuid = applicationStub.ParentObjectGuid;
            while (parentGuid != Guid.Empty)
            {
                applicationStub = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, applicationStub.ParentObjectGuid);
                parentGuid = applicationStub.ParentObjectGuid;
            }
            // The device is looked up by the guid of the topmost object, not of the application.
            var device = APEnvironment.OnlineMgr.GetOnlineDevice(applicationStub.ObjectGuid);
            return device != null && device.IsConnected;
        }

        /// <summary>
        /// Messages from earlier runs are cleared first, then the download programs are added
        /// before code is generated. Unlike at login, the result of AddDownloadPousToTaskConfig is
        /// ignored here.
        /// </summary>
        private void OnBeforeGenerateCompileCode(object sender, CompileEventArgs e)
        {
            Messages.Clear(null);
            AddDownloadPousToTaskConfig(e);
        }

        /// <summary>
        /// Guards variables meant to be written only by download programs: a variable whose comment
        /// is IN must not be written from any object whose name lacks DownloadPRG_Suffix.
        /// </summary>
        private void OnBeforeCompile(object sender, CompileEventArgs e)
        {
            var projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            // Without the extended precompile context no signatures can be read, so nothing is
            // checked.
            var preCompileContext = APEnvironment.LanguageModelMgr.GetPrecompileContext(e.ApplicationGuid) as IPreCompileContext14;
            if (preCompileContext == null)
            {
                return;
            }

            // Every signature known to the precompile context is scanned, not only those of
            // imported lists.
            foreach (var signature in preCompileContext.AllSignatures)
            {
                foreach (var variable in signature.All)
                {
                    // ImportTicFile writes a trailing //IN comment on ports of the OUT frame, and
                    // its download program fills those variables.
                    if (variable.Comment != "IN")
                    {
                        continue;
                    }

                    // Every access to the variable by its original name is examined; reads always
                    // pass, and writes are allowed from objects whose name holds the download
                    // program suffix.
                    foreach (var varAccess in APEnvironment.LanguageModelMgr.GetVariableAccess(variable.OrgName, false))
                    {
                        var targetObj = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle,
                            varAccess.Position.ObjectGuid);
                        if (!targetObj.Name.Contains(Strings.DownloadPRG_Suffix) && (varAccess.Access & AccessType.Write) == AccessType.Write)
                        {
                            // The error takes the object, offset, length and position of the
                            // write, so it points at the offending access.
                            var compilerMessage = new CompilerMessage(
                                string.Format(Properties.Resources.ErrorWriteAccess, variable.OrgName, signature.OrgName),
                                Severity.Error, projectHandle)
                            {
                                ObjectGuid = varAccess.Position.ObjectGuid,
                                PositionOffset = varAccess.Position.PositionOffset,
                                Length = varAccess.Position.Length,
                                Position = varAccess.Position.Position
                            };

                            // Only a category already present in the message storage is used,
                            // matched by its TypeGuid; if none matches, no message is stored.
                            if (APEnvironment.MessageStorage.Categories != null)
                            {
                                foreach (var messageCategory in APEnvironment.MessageStorage.Categories)
                                {
                                    if (TypeGuidAttribute.FromObject(messageCategory).Guid ==
                                        GUID_BUILDMESSAGECATEGORY)
                                    {
                                        APEnvironment.MessageStorage.AddMessage(messageCategory, compilerMessage);
                                        // The method returns after storing the first error, so one
                                        // compile reports at most one such write.
                                        return;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads an IEC literal into a number. Text starting with t# or T# is parsed as a duration
        /// and anything else as an integer; for example "T#20ms" goes through GetDuration and "100"
        /// through GetInteger.
        /// </summary>
        private void ConvertStringToInt(string stInterval, out long lInterval)
        {
            var converter = APEnvironment.LanguageModelMgr.GetConverterFromIEC();
            try
            {
                if (stInterval.ToLowerInvariant().StartsWith("t#"))
                {
                    lInterval = converter.GetDuration(stInterval);
                }
                else
                {
                    converter.GetInteger(stInterval, out var value, out _);
                    lInterval = Convert.ToInt64(value);
                }
            }
            catch
            {
                // Any parse failure yields 0, including a null stInterval, whose ToLowerInvariant
                // call throws inside the try.
                lInterval = 0L;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Callback method which gets called if the UI is ready. Is used
        /// to hook into "ViewOpening" event.
        /// </summary>
        private void OnUIReady()
        {
            // ViewOpening is hooked only when a frame exists; the destructor unhooks it under the
            // same check.
            if (APEnvironment.Engine.Frame != null)
            {
                APEnvironment.Engine.Frame.ViewOpening += OnViewOpening;
            }
        }

        /// <summary>
        /// Downloads third party fieldbusses which use files to store their configuration.
        /// sender: unused parameter
        /// e: Document/Application (e.ObjectGuid) whose root object receives the downloaded resource.
        /// </summary>
        internal static void DownloadThirdPartyFieldBusses(object sender, OnlineCancelEventArgs e)
        {
            // Only the primary project's active application is searched for lists, whatever e
            // refers to; e only picks the object that receives the files.
            var nProjectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
            var applicationGuid = APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication;
            var structuredView = APEnvironment.ObjectMgr.GetStructuredView(nProjectHandle, applicationGuid);

            // GVLs are collected only at the nesting device, then PLC logic, then application,
            // then list; lists at any other depth are not found.
            List<IMetaObject> gvlList = new List<IMetaObject>();
            foreach (var structuredViewNode in structuredView.Children)
            {
                if (typeof(IDeviceObject).IsAssignableFrom(structuredViewNode.ObjectType))
                {
                    // Device has been found
                    // Go through the children
                    foreach (var deviceStructuredViewNode in structuredViewNode.Children)
                    {
                        if (typeof(IPlcLogicObject).IsAssignableFrom(deviceStructuredViewNode.ObjectType))
                        {
                            // PlcLogic object (1 inside)
                            // Go through the children
                            foreach (var plcLogicStructuredViewNode in deviceStructuredViewNode.Children)
                            {
                                // Application object found
                                if (typeof(IApplicationObject).IsAssignableFrom(plcLogicStructuredViewNode.ObjectType))
                                {
                                    // Now searching for GVLObject
                                    foreach (var applicationPrgStructuredViewNode in plcLogicStructuredViewNode.Children)
                                    {
                                        if (typeof(IGVLObject).IsAssignableFrom(applicationPrgStructuredViewNode.ObjectType))
                                        {
                                            // Add found GVL to list
                                            gvlList.Add(
                                                APEnvironment.ObjectMgr.GetObjectToRead(nProjectHandle,
                                                    applicationPrgStructuredViewNode.ObjectGuid));
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            //find device guid:

            IMetaObjectStub parent = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, e.ObjectGuid);
            // Climbs from e.ObjectGuid to the object without a parent, which receives every
            // transferred file.
            while (parent.ParentObjectGuid != Guid.Empty)
            {
                parent = APEnvironment.ObjectMgr.GetMetaObjectStub(APEnvironment.Engine.Projects.PrimaryProject.Handle, parent.ParentObjectGuid);
            }

            foreach (var gvl in gvlList)
            {
                foreach (var prop in gvl.Properties)
                {
                    if (prop is GVLObjectProperty gvlProp)
                    {
                        // ConfigFiles and ConfigFileNames are used as parallel lists: the bytes at
                        // index i are stored under the name at index i.
                        List<byte[]> configFiles = gvlProp.ConfigFiles;
                        List<string> configFileNames = gvlProp.ConfigFileNames;

                        for (int i = 0; i < configFiles.Count; i++)
                        {
                            // Each file's bytes are wrapped in a memory stream and sent under the
                            // path list name, slash, file name, for example "Bus1/config.xml".
                            Stream stream = new MemoryStream(configFiles[i]);

                            try
                            {
                                ProjectFileHelper.TransferFile(parent.ObjectGuid, stream, gvl.Name + '/' + configFileNames[i]);
                            }
                            catch (Exception caughtException)
                            {
                                // A failed transfer is logged as a warning, and the next file is
                                // still sent.
                                Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Add the given <paramref name="obj"/> to the CoDeSys project.
        /// </summary>
        public static Guid AddObject(IObject obj, int projectHandle, Guid parentObjectGuid, string stObjectName)
        {
            // Without a parent nothing is added, and Guid.Empty is returned.
            if (parentObjectGuid == Guid.Empty)
                return Guid.Empty;

            // GetUniqueName hands back a guid through objectGuid. An empty one leads straight to
            // adding under a fresh guid; any other leads to the overwrite prompt.
            APEnvironment.ObjectMgr.GetUniqueName(projectHandle, parentObjectGuid, obj.Namespace, stObjectName, out var objectGuid);
            if (Guid.Empty == objectGuid)
            {
                return APEnvironment.ObjectMgr.AddObject(projectHandle, parentObjectGuid, Guid.NewGuid(), obj, stObjectName, -1);
            }
            // The prompt defaults to Yes. Answering Yes removes the object under that guid and
            // adds the new one under the same guid.
            var resultOfObjectOverwriting = APEnvironment.Engine.MessageService.Prompt(string.Format(Properties.Resources.OverridePrompt, stObjectName), PromptChoice.YesNo, PromptResult.Yes);
            if (resultOfObjectOverwriting == PromptResult.Yes)
            {
                APEnvironment.ObjectMgr.RemoveObject(projectHandle, objectGuid);
                return APEnvironment.ObjectMgr.AddObject(projectHandle, parentObjectGuid, objectGuid, obj, stObjectName, -1);
            }
            // A No answer leaves the project unchanged and returns Guid.Empty.
            return Guid.Empty;
        }


        /// <summary>
        /// Fills tic from the document and returns a two-element array: index 0 is the field bus
        /// name and index 1 the endianness. Both are set by the local ExtractXmlValues while it
        /// walks the tree, and either stays empty if not found.
        /// </summary>
        private static string[] ParseXmlToTic(XmlDocument xmlDocument, out TIC tic)
        {
            string stFieldBusName = string.Empty;
            string stEndianness = string.Empty;
            tic = new TIC();
            // A failure while walking is logged as a warning, and whatever had been gathered is
            // still returned. tic may then be an empty TIC whose E is null, which ImportTicFile
            // skips.
            try
            {
                // remove the weird tic node that is inside of every tic file.
                xmlDocument.RemoveChild(xmlDocument.FirstChild);

                // After the removal, the walk starts at the first child of what is now the
                // document's first node.
                XmlNode topNode = xmlDocument.FirstChild.FirstChild;
                tic = ExtractXmlValues(topNode);
            }
            catch (Exception caughtException)
            {
                Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(caughtException),APEnvironment.Engine.Projects.PrimaryProject.Handle);
            }
            return new string[] { stFieldBusName, stEndianness };

            // Walks child nodes recursively. AL nodes supply the name and endianness, EL nodes are
            // descended into, and the first IO:Frames element met is reshaped into the returned
            // TIC.
            TIC ExtractXmlValues(XmlNode xmlNode)
            {
                TIC xmlTicObject = new TIC();
                foreach (XmlNode childNode in xmlNode.ChildNodes)
                {
                    switch (childNode.Name)
                    {
                        case "AL":
                            // Once both values are set, later AL nodes are ignored. While either
                            // is still empty, a later AL node can overwrite the one already found.
                            if (stFieldBusName == string.Empty || stEndianness == string.Empty)
                            {
                                foreach (XmlNode attributeNode in childNode.ChildNodes)
                                {
                                    // Each child is matched by the value of its first attribute,
                                    // and the value taken is its first child's text. Nodes without
                                    // an attribute collection, such as text, match nothing.
                                    switch (attributeNode.Attributes?[0].Value)
                                    {
                                        //Read in stFieldBusName and stEndianness
                                        case "ComponentName":
                                            stFieldBusName = attributeNode.FirstChild.InnerText;
                                            break;
                                        case "Endianness":
                                            stEndianness = attributeNode.FirstChild.InnerText;
                                            break;
                                    }
                                }
                            }

                            break;
                        case "EL":
                        {
                            foreach (XmlNode elementNode in childNode.ChildNodes)
                            {
                                // Only the first IO:Frames element is reshaped. After that,
                                // sibling nodes are still walked so that AL nodes further on can
                                // supply the name and endianness, but their results are dropped.
                                if (elementNode.Attributes?[0].Value == "IO:Frames" && xmlTicObject.E == null)
                                {
                                    xmlTicObject = ExtractIoFramesAndBuildStandardizedTicObject(elementNode);
                                }
                                if (xmlTicObject.E != null)
                                {
                                    ExtractXmlValues(elementNode);
                                }
                                else
                                {
                                    // Until frames are found, the result of the walk below
                                    // replaces the current one, so an IO:Frames element found
                                    // deeper is carried up to the caller.
                                    xmlTicObject = ExtractXmlValues(elementNode);
                                }
                            }

                            break;
                        }
                    }
                }
                return xmlTicObject;
            }
        }

        /// <summary>
        /// Reshapes an IO:Frames element into a fixed TIC tree. E is the frames element with one
        /// attribute, E.EL holds one entry per frame, each frame's EL holds one port container, and
        /// the container's EL holds the ports with their attributes.
        /// </summary>
        private static TIC ExtractIoFramesAndBuildStandardizedTicObject(XmlNode xmlE)
        {
            TIC standardxmlTicObject = new TIC();

            standardxmlTicObject.E = new E();
            standardxmlTicObject.E.n = xmlE.Attributes?[0].Value;
            // The first child's first child supplies the single attribute kept for the frames
            // element: its first attribute becomes the name and its first child's text the value.
            XmlNode xmlNodeAlNameNodeId = xmlE.FirstChild.FirstChild;
            standardxmlTicObject.E.AL = new A[1];
            standardxmlTicObject.E.AL[0] = new A();
            standardxmlTicObject.E.AL[0].n = xmlNodeAlNameNodeId.Attributes?[0].Value;
            standardxmlTicObject.E.AL[0].Item = new V();
            ((V)standardxmlTicObject.E.AL[0].Item).Value = xmlNodeAlNameNodeId.FirstChild.InnerText;
            // The last child holds the frames, and each of its children becomes one E in EL, so EL
            // has exactly as many entries as that node has children.
            XmlNode xmlNodeIoFrameEL = xmlE.LastChild;
            standardxmlTicObject.E.EL = new E[xmlNodeIoFrameEL.ChildNodes.Count];

            for (int i = 0; i < xmlNodeIoFrameEL.ChildNodes.Count; i++)
            {
                XmlNode xmlIoFrameE = xmlNodeIoFrameEL.ChildNodes.Item(i);
                // A frame's first child lists the frame's attributes, such as FrameId. Each is a
                // child named by its first attribute, with its text as the value.
                var xmlIoFrameEAll = xmlIoFrameE?.FirstChild;
                E xmlIoFrameEObject = new E();
                standardxmlTicObject.E.EL[i] = xmlIoFrameEObject;
                xmlIoFrameEObject.n = xmlIoFrameE?.Attributes?[0].Value;
                xmlIoFrameEObject.AL = new A[xmlIoFrameEAll.ChildNodes.Count];
                for (int j = 0; j < xmlIoFrameEAll.ChildNodes.Count; j++)
                {
                    xmlIoFrameEObject.AL[j] = new A();
                    xmlIoFrameEObject.AL[j].n = xmlIoFrameEAll.ChildNodes[j].Attributes?[0].Value;
                    xmlIoFrameEObject.AL[j].Item = new V();
                    ((V)xmlIoFrameEObject.AL[j].Item).Value = xmlIoFrameEAll.ChildNodes.Item(j)?.InnerText;
                }

                // The frame's last child holds the port container as its first child; any further
                // children there are not read.
                var xmlIoPortE = xmlIoFrameE.LastChild.ChildNodes.Item(0); // has only one item. <E n="IO:Port">
                var xmlIoPortEObject = new E();
                xmlIoFrameEObject.EL = new E[1];
                xmlIoFrameEObject.EL[0] = xmlIoPortEObject;
                xmlIoPortEObject.n = xmlIoPortE.Attributes[0].Value;
                var xmlIoPortEAll = xmlIoPortE.FirstChild;
                var xmlIoPortEAllFirst = xmlIoPortEAll.FirstChild;

                xmlIoPortEObject.AL = new A[xmlIoPortEAllFirst.ChildNodes.Count];
                for (int k = 0; k < xmlIoPortEAllFirst.ChildNodes.Count; k++)
                {
                    xmlIoPortEObject.AL[k] = new A();
                    xmlIoPortEObject.AL[k].n = xmlIoPortEAll.ChildNodes[k].Attributes?[0].Value;
                    xmlIoPortEObject.AL[k].Item = new V();
                    ((V)xmlIoPortEObject.AL[k].Item).Value = xmlIoFrameE.FirstChild.ChildNodes.Item(k)?.InnerText;
                }

                //bits like <!-- Bitpositions: 1.0, -->
                for (int j = xmlIoPortE.LastChild.ChildNodes.Count - 1; j >= 0; j--)
                {
                    // Only XML comment nodes are dropped, and the removal edits the loaded
                    // document itself.
                    if (xmlIoPortE.LastChild.ChildNodes.Item(j) is XmlComment)
                    {
                        // The nodes are walked from the last one back, so removing one shifts
                        // none that is still to be checked.
                        xmlIoPortE.LastChild.RemoveChild(xmlIoPortE.LastChild.ChildNodes.Item(j) ?? throw new InvalidOperationException());
                    }
                }

                // With the comments gone, only port nodes are counted, so EL gets one entry per
                // remaining child.
                xmlIoPortEObject.EL = new E[xmlIoPortE.LastChild.ChildNodes.Count];

                for (int j = 0; j < xmlIoPortE.LastChild.ChildNodes.Count; j++) // just in case there will be more than only zero index
                {
                    var xmlIoPort = xmlIoPortE.LastChild.ChildNodes.Item(j); // now index row
                    E ioBitsImportedObject = new E();
                    xmlIoPortEObject.EL[j] = ioBitsImportedObject;

                    // A child without an attribute collection is reported. It leaves a default E
                    // at that index, with n and AL unset.
                    if (xmlIoPort.Attributes == null)
                    {
                        Messages.WriteWarning("At " + xmlIoPort.InnerXml + " xmlIoPortE.Attributes == null", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                        continue;
                    }


                    // Each port's first child lists the port's attributes, among them Name,
                    // DataType, Offset and Length, which ImportTicFile reads. Each attribute is
                    // named by its first attribute, with its text as the value.
                    ioBitsImportedObject.n = xmlIoPort.Attributes[0].Value;
                    var xmlIoPortAl = xmlIoPort.FirstChild;
                    ioBitsImportedObject.AL = new A[xmlIoPortAl.ChildNodes.Count];
                    for (int k = 0; k < xmlIoPortAl.ChildNodes.Count; k++)
                    {
                        A ioBitsAndIoCharacteristics = new A();
                        ioBitsImportedObject.AL[k] = ioBitsAndIoCharacteristics;
                        ioBitsAndIoCharacteristics.n = xmlIoPortAl.ChildNodes[k].Attributes?[0].Value;
                        V v = new V();
                        ioBitsAndIoCharacteristics.Item = v;
                        v.Value = xmlIoPortAl.ChildNodes.Item(k)?.InnerText;
                    }
                }
            }
            return standardxmlTicObject;
        }

        /// <summary>
        /// Read out the XML data and output program var list code and download pou code.
        /// </summary>
        internal static string ImportTicFile(List<string> filePaths, out string stFieldBusName, out string stPouDeclaration, out string stPouCode)
        {
            #region Local Variables
            // The first five lists run in parallel, one entry per port across all files read so
            // far, so index i in each describes the same port. _ioPorts then holds the grouped
            // ports, with bits nested inside their containers.
            List<string> _ioPortNames = new List<string>();
            List<string> _ioPortDatatypes = new List<string>();
            List<string> _ioPortOffsets = new List<string>();
            List<string> _ioPortSizes = new List<string>();
            List<string> _ioPortFrameIds = new List<string>();
            List<IoPortNode> _ioPorts = new List<IoPortNode>();
            string stEndianness = null;
            string fileTextFromTic = null;
            stFieldBusName = null;
            stPouCode = null;
            stPouDeclaration = null;
            // nNodeId stays 0 and is written as the Id of every setup, begin and end call in the
            // generated code.
            int nNodeId = 0;
            #endregion
            LibraryRefHelper.TryToRefreshLibraries(APEnvironment.Engine.Projects.PrimaryProject.Handle, APEnvironment.Engine.Projects.PrimaryProject.ActiveApplication);
            foreach (var filePath in filePaths)
            {
                try
                {
                    // A file that cannot be read is reported and skipped, like a missing one.
                    fileTextFromTic = File.ReadAllText(filePath);
                }
                catch (FileNotFoundException)
                {
                    Messages.WriteWarning(string.Format(Properties.Resources.FileNotFound, filePath), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                    continue;
                }
                catch (Exception caughtException)
                {
                    Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                    continue;
                }
                // XmlResolver is null, so external resources the file refers to are not resolved
                // while loading.
                var xmlDocument = new XmlDocument { XmlResolver = null };

                if (fileTextFromTic != null)
                {
                    // LoadXml throws on malformed text. That exception is not caught here, so it
                    // leaves ImportTicFile.
                    xmlDocument.LoadXml(fileTextFromTic);
                    var fieldBusNameAndEndianness = ParseXmlToTic(xmlDocument, out var tic);
                    // The first file that gives a non-empty name fixes the field bus name, after
                    // points and colons are replaced; later names are ignored.
                    if (string.IsNullOrEmpty(stFieldBusName) && fieldBusNameAndEndianness[0] != null)
                    {
                        stFieldBusName = CheckForInvalidCharacters(fieldBusNameAndEndianness[0]);
                    }

                    // Endianness likewise comes from the first file that gives one.
                    if (string.IsNullOrEmpty(stEndianness) && fieldBusNameAndEndianness[1] != null)
                    {
                        stEndianness = fieldBusNameAndEndianness[1];
                    }

                    // A file without an IO:Frames element adds no ports.
                    if (tic.E == null) continue;
                    // The lists are not cleared between files, so each later file appends to them
                    // and the port loop below starts at this file's first port.
                    int nFirstPort = _ioPortNames.Count;
                    // Each call appends one entry per port, or an empty entry when the port lacks
                    // the attribute, so the four lists keep the same length. Names are cleaned,
                    // data types converted, and offsets and lengths forced into the "byte.bit"
                    // form.
                    GetValuesFromTicClass("Name",_ioPortNames);
                    GetValuesFromTicClass("DataType",_ioPortDatatypes);
                    GetValuesFromTicClass("Offset",_ioPortOffsets);
                    GetValuesFromTicClass("Length", _ioPortSizes);

                    // Yields the frame's FrameId value once for each port named IO:Port.
                    // _ioPortFrameIds therefore lines up with the other lists only while every
                    // port carries that name and each frame has one FrameId attribute.
                    var frameIds = tic.E.EL
                        .SelectMany(ioFrame => ioFrame.AL, (ioFrame, frameAttribute) => new { ioFrame, frameAttribute })
                        .Where(b => b.frameAttribute.n == "FrameId")
                        .SelectMany(b => b.ioFrame.EL, (b, ioPorts) => new { b, ioPorts })
                        .SelectMany(b => b.ioPorts.EL, (b, ioPort) => new { b, ioPort })
                        .Where(b => b.ioPort.n == "IO:Port")
                        .Select(b => b.b.b.frameAttribute.Item);
                    foreach (V item in frameIds)
                    {
                        _ioPortFrameIds.Add(item.Value);
                        // Other ids are reported but still kept. Those ports are later left out of
                        // the variable list and the code.
                        if (item.Value != "IN" && item.Value != "OUT")
                        {
                            Messages.WriteError(string.Format(Properties.Resources.InvalidFrameId, item.Value), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                        }
                    }

                    // Offsets and lengths have the form "byte.bit": "2.3" is bit 3 of byte 2 and
                    // "0.1" a single bit. The float comparisons below treat them as plain
                    // decimals.
                    for (int i = nFirstPort; i < _ioPortNames.Count; i++)
                    {
                        // A port without offset or length has been reported and is left out.
                        if (_ioPortOffsets[i] == string.Empty || _ioPortSizes[i] == string.Empty)
                        {
                            continue;
                        }
                        #region Check for Bits
                        List<IoPortNode> bits = new List<IoPortNode>();
                        // A tilde is dropped from the name; CheckForInvalidCharacters has already
                        // replaced points and colons.
                        if (_ioPortNames[i].Contains('~'))
                        {
                            _ioPortNames[i] = _ioPortNames[i].Replace("~",string.Empty);
                        }

                        // A port whose next neighbour in the same frame starts inside its own
                        // byte range (offset at or past this one and below offset plus length) is
                        // treated as a container, and every following port of the frame in that
                        // range becomes one of its bits.
                        if (i + 1 < _ioPortNames.Count && _ioPortOffsets[i + 1] != string.Empty && _ioPortFrameIds[i + 1] == _ioPortFrameIds[i] &&
                            float.Parse(_ioPortOffsets[i + 1], CultureInfo.InvariantCulture) >= float.Parse(_ioPortOffsets[i], CultureInfo.InvariantCulture) &&
                            float.Parse(_ioPortOffsets[i + 1], CultureInfo.InvariantCulture) < float.Parse(_ioPortOffsets[i], CultureInfo.InvariantCulture) + float.Parse(_ioPortSizes[i], CultureInfo.InvariantCulture))
                        {
                            // The first bit is added without a test because the if above has
                            // already checked it. The loop then runs on while the next port has an
                            // offset, is in the same frame, and starts inside the container's
                            // range.
                            int j = i + 1;
                            do
                            {
                                // Example: container offset "2.0", length "2.0", bit at "3.5". The
                                // difference is 1.5; one whole byte gives 8 and the fraction 0.5
                                // times 10 gives 5, so BitOffset is 13. Convert.ToInt32 rounds
                                // away the float error of the fraction.
                                double dDecimalPos = double.Parse(_ioPortOffsets[j], CultureInfo.InvariantCulture) - double.Parse(_ioPortOffsets[i], CultureInfo.InvariantCulture);
                                double dBytePos = Math.Truncate(dDecimalPos) * BITS_IN_BYTE;
                                double mantisse = (dDecimalPos - Math.Truncate(dDecimalPos)) * MOVE_COMMA;
                                var iBitOffset = Convert.ToInt32(dBytePos + mantisse);
                                // Each bit node gets the container's bits list as its Bits. Bits
                                // are not added to _ioPorts themselves, only through their
                                // container.
                                bits.Add(new IoPortNode(_ioPortNames[j], _ioPortDatatypes[j], _ioPortOffsets[j], _ioPortSizes[j], _ioPortFrameIds[j], bits, iBitOffset));
                                j++;
                            } while (j < _ioPortNames.Count && _ioPortOffsets[j] != string.Empty && _ioPortFrameIds[j] == _ioPortFrameIds[i] && float.Parse(_ioPortOffsets[j], CultureInfo.InvariantCulture) >= float.Parse(_ioPortOffsets[i], CultureInfo.InvariantCulture) && float.Parse(_ioPortOffsets[j], CultureInfo.InvariantCulture) < float.Parse(_ioPortOffsets[i], CultureInfo.InvariantCulture) + float.Parse(_ioPortSizes[i], CultureInfo.InvariantCulture));
                            // The container keeps only the whole-byte part of its offset and
                            // length, so "2.0" becomes "2".
                            _ioPorts.Add(new IoPortNode(_ioPortNames[i], _ioPortDatatypes[i], _ioPortOffsets[i].Split('.')[0], _ioPortSizes[i].Split('.')[0], _ioPortFrameIds[i], bits, 0));
                            // Subtracting 1 lets the for loop's increment land on the first port
                            // after the bits.
                            i = j - 1; // continue after the bits
                        }
                        #endregion
                        else if (_ioPortSizes[i].Split('.')[1] != "0")
                        {
                            // A length with a bit part, such as "0.1" or "1.4", is rounded up to
                            // whole bytes, giving "1" and "2". Split('.')[1] relies on
                            // MakeSureItIsDecimalNumber having added a point.
                            _ioPorts.Add(new IoPortNode(_ioPortNames[i], _ioPortDatatypes[i], _ioPortOffsets[i].Split('.')[0], string.Format("{0}", Math.Ceiling(float.Parse(_ioPortSizes[i], CultureInfo.InvariantCulture))), _ioPortFrameIds[i], bits, 0));
                        }
                        else
                        {
                            // A whole-byte length keeps only its integer part, so "4.0" becomes
                            // "4".
                            _ioPorts.Add(new IoPortNode(_ioPortNames[i], _ioPortDatatypes[i], _ioPortOffsets[i].Split('.')[0], _ioPortSizes[i].Split('.')[0], _ioPortFrameIds[i], bits, 0));
                        }
                    }

                    // Reads one attribute of every port, across all frames and their containers,
                    // in the same order as the frame-id query. It adds a converted value, or an
                    // empty entry when the port lacks the attribute.
                    void GetValuesFromTicClass(string stKeyWord,List<string> listWithValues)
                    {
                        try
                        {
                            foreach (var portAttributes in tic.E.EL.SelectMany(ioFrame => ioFrame.EL, (ioFrame, ioPorts) => new { ioFrame, ioPorts }).SelectMany(framePorts => framePorts.ioPorts.EL, (framePorts, ioPort) => ioPort.AL))
                            {
                                var bAttributeFound = false;
                                foreach (var attribute in portAttributes)
                                {
                                    if (attribute.n == stKeyWord)
                                    {
                                        if (stKeyWord == "Name")
                                        {
                                            listWithValues.Add(CheckForInvalidCharacters(((V)attribute.Item).Value));
                                        }
                                        if (stKeyWord == "DataType")
                                        {
                                            listWithValues.Add(ConvertPortType(((V)attribute.Item).Value, portAttributes));
                                        }
                                        if (stKeyWord == "Offset")
                                        {
                                            listWithValues.Add(MakeSureItIsDecimalNumber(((V)attribute.Item).Value));
                                        }
                                        if (stKeyWord == "Length")
                                        {
                                            listWithValues.Add(MakeSureItIsDecimalNumber(((V)attribute.Item).Value));
                                        }

                                        bAttributeFound = true;
                                        break;
                                    }
                                }

                                // A missing attribute is reported with the port's Name, or with
                                // its NodeId when it has no Name, or with neither when both are
                                // absent.
                                if (!bAttributeFound)
                                {
                                    listWithValues.Add("");
                                    var stPortName = "";
                                    foreach (var eachA in portAttributes)
                                    {
                                        if (eachA.n == "Name")
                                        {
                                            stPortName = CheckForInvalidCharacters(((V)eachA.Item).Value) +
                                                            " ";
                                            break;
                                        }
                                    }
                                    if (stPortName == string.Empty)
                                    {
                                        foreach (var eachA in portAttributes)
                                        {
                                            if (eachA.n == "NodeId")
                                            {
                                                stPortName = CheckForInvalidCharacters(((V)eachA.Item).Value) +
                                                                " ";
                                                break;
                                            }
                                        }
                                    }

                                    Messages.WriteWarning(
                                        string.Format(Properties.Resources.AttributeKeyNotFound, stPortName, stKeyWord), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                                }
                            }
                        }
                        catch (Exception caughtException)
                        {
                            Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(caughtException), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            // The exception is logged and then rethrown, so it leaves
                            // ImportTicFile.
                            throw;
                        }
                    }
                }
            }

            // Without a field bus name no code is generated: an error is written and an empty list
            // text returned, with the declaration and code outputs left null.
            if (string.IsNullOrEmpty(stFieldBusName))
            {
                Messages.WriteError(Properties.Resources.ErrorNoComponentNameFound, APEnvironment.Engine.Projects.PrimaryProject.Handle);
                return string.Empty;
            }

            // qualified_only makes the variables reachable only as list name dot variable. The
            // generated code addresses them with stFieldBusName as that prefix, so the list must
            // carry the field bus name.
            string stProgramVarList = "{attribute 'qualified_only'}\n";
            stProgramVarList += "VAR_GLOBAL\n";
            for (int i = 0; i < _ioPorts.Count; i++)
            {
                // Ports without a data type or name get no variable, and neither do frames other
                // than IN and OUT.
                if (_ioPorts[i].Datatype == null || _ioPorts[i].Datatype == string.Empty || _ioPorts[i].Name == string.Empty)
                {
                    continue;
                }

                if (_ioPorts[i].PortDirection != "IN" && _ioPorts[i].PortDirection != "OUT")
                {
                    continue;
                }
                // The trailing comment names the opposite of the frame id: a port of frame IN is
                // marked //OUT and one of frame OUT is marked //IN. //IN is the marker
                // OnBeforeCompile checks.
                string stDirection = _ioPorts[i].PortDirection == "IN" ? "OUT" : "IN";
                if (_ioPorts[i].Bits.Count == 0)
                {
                    stProgramVarList += "\t" + _ioPorts[i].Name + " : " + _ioPorts[i].Datatype + "; //" + stDirection + "\n";
                    continue;
                }

                if (_ioPorts[i].Bits.Count > 0)
                {
                    // A port with bits gets its container variable followed by one variable per
                    // bit, framed by marker comments.
                    stProgramVarList += "\n\t// --- Access " + _ioPorts[i].Name + " by its bits. ---\n";
                    stProgramVarList += "\t" + _ioPorts[i].Name + " : " + _ioPorts[i].Datatype + "; //" + stDirection + "\n";
                    stProgramVarList += "\t// --- Bits of " + _ioPorts[i].Name + ". ---\n";
                    foreach (var ioPortBit in _ioPorts[i].Bits)
                    {
                        // A bit whose type is still Bit is declared as BOOL.
                        var datatype = ioPortBit.Datatype == "Bit" ? "BOOL" : ioPortBit.Datatype;
                        stProgramVarList += "\t" + ioPortBit.Name + " : " + datatype + "; //" + stDirection + "\n";
                    }
                    stProgramVarList += "\t// --- End of " + _ioPorts[i].Name + " bits. ---\n\n";
                }
                else
                {
                    Messages.WriteInfo("Invalid number of bit variables for " + _ioPorts[i].Name + ". This might be an issue with the imported tic file.", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                }
            }
            stProgramVarList += "\nEND_VAR";

            // The program's locals are the two pointers passed to the copy calls, the result of
            // the begin calls, and two flags starting at TRUE that keep the buffer setup calls
            // running until they succeed.
            stPouDeclaration = string.Empty;
            stPouDeclaration += "\tpbDest : POINTER TO BYTE;\n";
            stPouDeclaration += "\tpbSrc : POINTER TO BYTE;\n";
            stPouDeclaration += "\tresult : BOOL;\n";
            stPouDeclaration += "\t" + stFieldBusName + "_OUT_Init : BOOL := TRUE;\n";
            stPouDeclaration += "\t" + stFieldBusName + "_IN_Init : BOOL := TRUE;";
            // Only an explicit "BE" or a missing value gives BigEndian; any other text, such as
            // "LE", gives LittleEndian.
            string stConvertedEndianness = stEndianness != null && stEndianness != "BE"
                ? "LittleEndian"
                : "BigEndian";

            // Each setup call repeats every cycle while its flag is TRUE, and the flag turns FALSE
            // once the call returns TRUE. The OUT frame gets a read buffer and the IN frame a
            // write buffer.
            string stInitFunctions = "IF(" + stFieldBusName + "_OUT_Init ) THEN\n";
            stInitFunctions += $"\t{stFieldBusName}_OUT_Init := NOT CmpVeldaTra.InitReadBufferAnsiC(Id := {nNodeId}, FieldbusName := '{stFieldBusName}', FrameId := 'OUT');\n";
            stInitFunctions += "END_IF\n";
            stInitFunctions += "IF(" + stFieldBusName + "_IN_Init ) THEN\n";
            stInitFunctions += $"\t{stFieldBusName}_IN_Init := NOT CmpVeldaTra.InitWriteBufferAnsiC(Id := {nNodeId}, FieldbusName := '{stFieldBusName}', FrameId := 'IN');\n";
            stInitFunctions += "END_IF";

            // Write block: when the begin call succeeds, every IN-frame port is copied from its
            // variable into the output data at its byte offset and size, and the end call closes
            // the block.
            string functionCallInputs = $"result := CmpVeldaTra.BeginWriteAnsiC(Id := {nNodeId}, " +
                                        "Endianness := CmpVeldaTra.eEndianness." + stConvertedEndianness + ");\nIF (result = TRUE) THEN\n";
            for (int i = 0; i < _ioPorts.Count; i++)
            {
                if (_ioPorts[i].Datatype == null || _ioPorts[i].Datatype == string.Empty || _ioPorts[i].Name == string.Empty || _ioPorts[i].PortDirection != "IN")
                {
                    continue;
                }

                // The bits of a container are packed into it first, so the copy below sends the
                // values the bits hold in this cycle.
                if (_ioPorts[i].Bits.Count > 0)
                {
                    // The container type and the type of its first bit choose the packing function
                    // and its input count: 8, 16, 32 or 64 single bits, or 2 or 4 parts for words
                    // and dwords. Other pairs are reported, and the container is copied as it
                    // stands.
                    switch (_ioPorts[i].Datatype)
                    {
                        case "BYTE":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "BIT_AS_BYTE", 8);
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "WORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "BIT_AS_WORD", 16);
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "DWORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                functionCallInputs +=
                                    CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "BIT_AS_DWORD", 32);
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "WORD")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "WORD_AS_DWORD", 2);
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "LWORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "BIT_AS_LWORD", 64);
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "WORD")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "WORD_AS_LWORD", 4);
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "DWORD")
                            {
                                functionCallInputs += CreateFunctionToCombineBitsToByteType(stFieldBusName, _ioPorts[i], "DWORD_AS_LWORD", 2);
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        default:
                            Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            break;
                    }
                }

                functionCallInputs += "\tpbDest := ADR(" + stFieldBusName + "." + _ioPorts[i].Name + ");\n";
                // Offsets and sizes are written as whole bytes; containers were already cut to
                // their integer part when grouped.
                functionCallInputs += "\tCmpVeldaTra.CopyOutputDataAnsiC(pOutputData := pbDest, Offset := " + _ioPorts[i].Offset.Split('.')[0] + ", Size := " + (_ioPorts[i].Size.Split('.')[0]) + ");\n";
            }
            functionCallInputs += $"\tCmpVeldaTra.EndWriteAnsiC(Id := {nNodeId});\n";
            functionCallInputs += "END_IF";

            // Read block: every OUT-frame port is filled from the input data, and its bits are
            // then taken out of it.
            string functionCallOutputs = $"result := CmpVeldaTra.BeginReadAnsiC(Id := {nNodeId}, " +
                                         "Endianness := CmpVeldaTra.eEndianness." + stConvertedEndianness + ");\nIF (result = TRUE) THEN\n";

            for (int i = 0; i < _ioPorts.Count; i++)
            {
                if (_ioPorts[i].Datatype == null || _ioPorts[i].Datatype == "" || _ioPorts[i].Name == "" ||
                    _ioPorts[i].PortDirection != "OUT")
                {
                    continue;
                }

                functionCallOutputs += "\tpbSrc := ADR(" + stFieldBusName + "." + _ioPorts[i].Name + ");\n";
                functionCallOutputs += "\tCmpVeldaTra.CopyInputDataAnsiC(pInputData := pbSrc, Offset := " + _ioPorts[i].Offset.Split('.')[0] + ", Size := " + _ioPorts[i].Size.Split('.')[0] + ");\n";
                // The bits are split out after the copy so they hold the data just read. The split
                // lines are appended to functionCallOutputs by the local function.
                if (_ioPorts[i].Bits.Count > 0)
                {
                    switch (_ioPorts[i].Datatype)
                    {
                        case "BYTE":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "BIT_AS_BYTE");
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "WORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "BIT_AS_WORD");
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "DWORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "BIT_AS_DWORD");
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "WORD")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "WORD_AS_DWORD");
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        case "LWORD":
                            if (_ioPorts[i].Bits[0].Datatype == "BOOL")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "BIT_AS_LWORD");
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "WORD")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "WORD_AS_LWORD");
                            }
                            else if (_ioPorts[i].Bits[0].Datatype == "DWORD")
                            {
                                CreateFunctionToWriteByteToBit(stFieldBusName, _ioPorts[i], "DWORD_AS_LWORD");
                            }
                            else
                            {
                                Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            }
                            break;
                        default:
                            Messages.WriteWarning(_ioPorts[i].Datatype + " is not supported for bitwise access", APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            break;
                    }
                }
            }
            // The end call must follow every appended line, including those added by
            // CreateFunctionToWriteByteToBit, so it comes after the loop.
            functionCallOutputs += $"\tCmpVeldaTra.EndReadAnsiC(Id := {nNodeId});\n";
            functionCallOutputs += "END_IF";
            // The program body is the setup block, then the write block, then the read block,
            // separated by blank lines.
            stPouCode = stInitFunctions + "\n" + "\n" + functionCallInputs + "\n" + "\n" + functionCallOutputs;
            return stProgramVarList;

            // General steps:
            // Handles values like BOOLs that need to be put into a some datatype.
            // All calls must be done beforehand.
            // Within FB values for the datatype usually call the input bits, not the output bits, even if the call is output of phoenix.
            // ---e. g. BYTE_AS_8BOOLS(a, b, c, d, e, f, g, h) ---
            // stCurrentFieldBusName: The name of the FieldBusName you choose.
            // stFunctionToCall: The function you choose for conversion.
            // nMaxBits: The Number of bits that fit into the new data type
            string CreateFunctionToCombineBitsToByteType(string stCurrentFieldBusName, IoPortNode ioPort, string stFunctionToCall, int nMaxBits)
            {
                // Builds one call with named inputs from B00 up to nMaxBits minus one. Input j
                // gets the next bit whose BitOffset divided by the part width equals j, and 0
                // otherwise, so bits must come ordered by BitOffset. Example: BYTE bits at offsets
                // 0 and 3 give B00 := Bus.a, B01 := 0, B02 := 0, B03 := Bus.b, and 0 up to B07.
                int nextBitPosition = 0;
                string functionCallDirection = "\t" + stCurrentFieldBusName + "." + ioPort.Name + " := CmpVeldaTra." + stFunctionToCall + "(";
                for (int j = 0; j < nMaxBits; j++)
                {
                    // Inputs below 10 get a leading zero, as in B05; later ones do not, as in B12.
                    string stBitCall = j < 10 ? "B0" : "B";
                    switch (stFunctionToCall)
                    {
                        // For parts, the width is the part size in bits, so a WORD part at
                        // BitOffset 16 feeds input 1 of WORD_AS_DWORD.
                        case "WORD_AS_LWORD":
                            AddBitAssignment(16);
                            break;
                        case "WORD_AS_DWORD":
                            AddBitAssignment(16);
                            break;
                        case "DWORD_AS_LWORD":
                            AddBitAssignment(32);
                            break;
                        default:
                            AddBitAssignment(1);
                            break;
                    }

                    void AddBitAssignment(int bitLengthInputVariable)
                    {
                        if (nextBitPosition >= ioPort.Bits.Count || j != ioPort.Bits[nextBitPosition].BitOffset / bitLengthInputVariable)
                        {
                            // Is not part of a bit array, just assign a 0 value
                            functionCallDirection += $"{stBitCall}{j} := 0";
                        }
                        else
                        {
                            functionCallDirection += $"{stBitCall}{j} := {stCurrentFieldBusName}.{ioPort.Bits[nextBitPosition].Name}";
                            nextBitPosition++;
                        }

                        // No comma follows the last input.
                        if (j < nMaxBits - 1)
                        {
                            // Another Datapoint follows
                            functionCallDirection += ", ";
                        }
                    }
                }

                functionCallDirection += ");\n";
                return functionCallDirection;
            }

            // Function to convert Bytes into their respective bits.
            // --- WORD_TO_BOOL ---
            //
            // e. g.: a := %x[0].0 etc.
            void CreateFunctionToWriteByteToBit(string stCurrentFieldBusName,IoPortNode ioPort,string stFunctionToCall)
            {
                // Appends to the enclosing method's functionCallOutputs, one line per bit, so it
                // must run before the read block's end call is added.
                switch (stFunctionToCall)
                {
                    case"WORD_AS_LWORD":
                    case"WORD_AS_DWORD":
                        // Each part is read from the word its bit offset falls in, as in the
                        // combining function, so parts may be fewer than words or not start at 0.
                        for (int k = 0; k < ioPort.Bits.Count; k++)
                        {
                            // Example: a WORD part at BitOffset 32 is read as Bus.Port.%W2.
                            functionCallOutputs += "\t" + stCurrentFieldBusName  + "." + ioPort.Bits[k].Name + " := " + stCurrentFieldBusName  + "." + ioPort.Name + ".%W" + ioPort.Bits[k].BitOffset / 16 + ";\n";
                        }
                        break;
                    case"DWORD_AS_LWORD":
                        for (int k = 0; k < ioPort.Bits.Count; k++)
                        {
                            // Example: a DWORD part at BitOffset 32 is read as Bus.Port.%D1.
                            functionCallOutputs += "\t" + stCurrentFieldBusName  + "." + ioPort.Bits[k].Name + " := " + stCurrentFieldBusName  + "." + ioPort.Name + ".%D" + ioPort.Bits[k].BitOffset / 32 + ";\n";
                        }
                        break;
                    default:
                        for (int k = 0; k < ioPort.Bits.Count; k++)
                        {
                            // The bit number follows the container name, with a leading zero below
                            // 10: offset 3 gives Bus.Port.03 and offset 12 gives Bus.Port.12.
                            var stLeadingZero = ioPort.Bits[k].BitOffset >= 10 ? "" : "0";
                            functionCallOutputs += string.Format("\t{0}.{1} := BIT_TO_BOOL({2}.{3}.{4}{5});\n", stCurrentFieldBusName, ioPort.Bits[k].Name, stCurrentFieldBusName, ioPort.Name, stLeadingZero, ioPort.Bits[k].BitOffset);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Builds an ST program whose declaration wraps stDeclaration in VAR and END_VAR and whose
        /// body is stCode. It adds the program under applicationGuid through AddObject, which may
        /// ask to overwrite, and marks it with POUObjectProperty so ShouldBeHidden hides it.
        /// </summary>
        public static Guid CreateDownloadPou(int nProjectHandle, Guid applicationGuid, string stNameDownloadProgram, string stDeclaration, string stCode)
        {
            IMetaObject objToModify = null;
            Guid objGuid = Guid.Empty;
            try
            {
                IPOUObject pouObject = APEnvironment.CreatePOUObject();
                ISTImplementationObject implementationObject = APEnvironment.CreateSTImplementationObject();
                ((ITextVarDeclObject)pouObject.Interface).TextDocument.Text = "PROGRAM " + stNameDownloadProgram + "\nVAR\n" + stDeclaration + "\nEND_VAR\n";
                pouObject.Implementation = implementationObject;
                implementationObject.TextDocument.Text = stCode;
                objGuid = AddObject(pouObject, nProjectHandle, applicationGuid, stNameDownloadProgram);
                objToModify = APEnvironment.ObjectMgr.GetObjectToModify(nProjectHandle, objGuid);
                // The marker property goes onto the stored object fetched for modification; the
                // finally block commits it.
                objToModify.AddProperty(new POUObjectProperty());
            }
            catch (Exception e)
            {
                // A failure is shown to the user, and the guid gathered so far is returned.
                APEnvironment.Engine.MessageService.Error(e.Message + "\n" + e.Source);
            }
            finally
            {
                // SetObject runs only when an object was fetched for modification, and it runs
                // even after an error.
                if (null != objToModify && objToModify.IsToModify)
                {
                    APEnvironment.ObjectMgr.SetObject(objToModify, true, null);
                }
            }
            return objGuid;
        }

        /// <summary>
        /// Maps a data type name from the file to an IEC type. The IEC names listed come back
        /// unchanged, and unknown names are reported and passed through as they are.
        /// </summary>
        private static string ConvertPortType(string stTypeAsString, A[] port=null)
        {
            // A variable-length octet string takes its size from the port's Length attribute:
            // Length "12.0" gives ARRAY[1..12] OF BYTE.
            if (stTypeAsString == "OctetstringN")
                foreach (var typeOctetN in port)
                    if (typeOctetN.n == "Length")
                    {
                        var token = ((V)typeOctetN.Item).Value.Split('.')[0];
                        return "ARRAY[1.." + token + "] OF BYTE";
                    }


            const string stFixedLengthOctetstring = "Octetstring";

            // A fixed-length name ends in its byte count, so "Octetstring4" gives ARRAY[1..4] OF
            // BYTE. OctetstringN without a Length attribute also lands here, fails to parse "N",
            // and is reported and returned unchanged.
            if (stTypeAsString.Contains(stFixedLengthOctetstring))
            {
                try
                {
                    short nOctets = short.Parse(stTypeAsString.Substring(stTypeAsString.IndexOf(stFixedLengthOctetstring, StringComparison.Ordinal) + stFixedLengthOctetstring.Length));
                    stTypeAsString = $"ARRAY[1..{nOctets}] OF BYTE";
                }
                catch (Exception)
                {
                    Messages.WriteWarning(string.Format(Properties.Resources.NoValidOctetstring, stTypeAsString), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                }
                return stTypeAsString;
            }
            switch (stTypeAsString)
            {
                case "BOOL": return "BOOL";
                case "BYTE": return "BYTE";
                case "DINT": return "DINT";
                case "DWORD": return "DWORD";
                case "INT": return "INT";
                case "LINT": return "LINT";
                case "LWORD": return "LWORD";
                case "SINT": return "SINT";
                case "UDINT": return "UDINT";
                case "UINT": return "UINT";
                case "ULINT": return "ULINT";
                case "USINT": return "USINT";
                case "WORD": return "WORD";
                case "LREAL": return "LREAL";
                case "REAL": return "REAL";
                // Bit becomes BOOL, the value the bit checks in ImportTicFile compare against.
                case "Bit": return "BOOL";
                case "Signed8": return "SINT";
                case "Signed16": return "INT";
                case "Signed32": return "DINT";
                case "Signed64": return "LINT";
                case "Unsigned8": return "USINT";
                case "Unsigned16": return "UINT";
                case "Unsigned32": return "UDINT";
                case "Unsigned64": return "LWORD";
                case "Float32": return "REAL";
                case "Float64": return "LREAL";
                case "Bitstring8": return "BYTE";
                case "Bitstring16": return "WORD";
                case "Bitstring32": return "DWORD";
                case "Bitstring64": return "LWORD";
                case "TIME": return "TIME";
                case "LTIME": return "LTIME";
                case "LDATE": return "LDATE";
                case "LDATE_AND_TIME": return "LDATE_AND_TIME";
                case "LTIME_OF_DAY": return "LTIME_OF_DAY";
                case "LDT": return "LDT";
                case "LTOD": return "LTOD";
                default:
                    Messages.WriteWarning(string.Format(Properties.Resources.DataTypeNotSupported, stTypeAsString),APEnvironment.Engine.Projects.PrimaryProject.Handle);
                    return stTypeAsString;
            }
        }
        /// <summary>
        /// Points and colons become underscores, so "IO:Port.1" gives "IO_Port_1"; a null name
        /// throws.
        /// </summary>
        private static string CheckForInvalidCharacters(string stName)
        {
            if (stName.Contains("."))
            {
                stName = stName.Replace(".", "_");
            }
            if (stName.Contains(":"))
            {
                stName = stName.Replace(":", "_");
            }
            return stName;
        }

        /// <summary>
        /// Offsets and lengths need a point because later code reads Split('.')[1]: "3" becomes
        /// "3.0", and "2.5" stays as it is.
        /// </summary>
        private static string MakeSureItIsDecimalNumber(string stNumber)
        {
            if (stNumber.Split('.').Length == 2)
                return stNumber;
            return stNumber + ".0";
        }

        /// <summary>
        /// Event that is called when a window is opened.
        /// Used to check if window corresponds to a Global Variable List and then make it read-only.
        /// </summary>
        private void OnViewOpening(object sender, ViewCancelEventArgs e)
        {
            // Any exception is swallowed, so the view still opens.
            try
            {
                var editorView = e.View as _3S.CoDeSys.Core.Views.IEditorView;

                if (editorView != null)
                {
                    var obj = APEnvironment.ObjectMgr.GetObjectToRead(APEnvironment.Engine.Projects.PrimaryProject.Handle, editorView.Editor.ObjectGuid);

                    // Only views whose caption equals the object's name are changed.
                    if (obj != null && obj.Name == e.View.Caption)
                    {
                        // For lists carrying GVLObjectProperty, the first pane is made read-only
                        // when it is a switchable declaration editor; other views open unchanged.
                        if (obj.GetProperty(GVLObjectProperty.Guid) != null)
                        {
                            if (e.View.Panes[0] is ISwitchableDeclarationEditor2 declEditor)
                            {
                                declEditor.ReadOnly = true;
                            }
                        }
                    }
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Objects carrying POUObjectProperty, which CreateDownloadPou attaches, are hidden. All
        /// three overloads test the same property on an object, a stub, or a guid.
        /// </summary>
        public bool ShouldBeHidden(IObject obj)
        {
            return obj.MetaObject.Properties.OfType<POUObjectProperty>().Any();
        }

        public bool ShouldBeHidden(_3S.CoDeSys.Core.Objects.IMetaObjectStub mos)
        {
            return mos.Properties.OfType<POUObjectProperty>().Any();
        }

        public bool ShouldBeHidden(int projectHandle, Guid objectGuid)
        {
            var obj = APEnvironment.ObjectMgr.GetMetaObjectStub(projectHandle, objectGuid);
            return obj.Properties.OfType<POUObjectProperty>().Any();
        }

        #endregion

        #region Helper Types
        /// <summary>
        /// One port or bit from the file. For a port, Offset and Size hold whole bytes and Bits
        /// holds its bits. For a bit, Offset and Size keep the "byte.bit" form, BitOffset counts
        /// bits from the container's offset, and Bits is the container's list.
        /// </summary>
        private sealed class IoPortNode
        {
            public string Name;
            public string Datatype;
            public string Offset;
            public string Size;
            /// <summary>
            /// Holds the frame id, which generation checks against IN and OUT.
            /// </summary>
            public string PortDirection;
            public List<IoPortNode> Bits;
            public int BitOffset;

            public IoPortNode(string name, string datatype, string offset, string size, string portDirection, List<IoPortNode> bits, int bitOffset)
            {
                Name = name;
                Datatype = datatype;
                Offset = offset;
                Size = size;
                PortDirection = portDirection;
                Bits = bits;
                BitOffset = bitOffset;
            }
        }
        #endregion
    }
}
