/*
 * Registers a command category and a nested command that imports a configuration folder into the
 * selected application of the primary project. The command is enabled only while exactly one
 * project tree node is selected and that node is an application object. When run, it asks for a
 * folder and collects every file in it as raw bytes. It then reads links.xml to find the .tic
 * files and hands them to TicImporter, which returns the variable list text, the field bus name,
 * and the download program's declaration and code. A new GVL holding that text is added under the
 * application, then reopened for modification to attach the config files, the download program and
 * a build property, and finally stored back.
 */
using _3S.CoDeSys.ApplicationObject;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Commands;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.LanguageModel;
using _3S.CoDeSys.Core.Objects;
using _3S.CoDeSys.Core.Online;
using _3S.CoDeSys.GVLObject;
using _3S.CoDeSys.PLCLogicObject;
using _3S.CoDeSys.POUObject;
using _3S.CoDeSys.VarDeclObject;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace VeldaTra.Tic_Import
{
    /// <summary>
    /// Commands whose Category returns GUID, which comes from this TypeGuid, are grouped under this
    /// category.
    /// </summary>
    [TypeGuid("{C3A159E7-1267-4E44-94C0-721510C53354}")]
    public class PhoenixCommandCategory : ICommandCategory
    {
        public string Text
        {
            get { return Properties.Resources.CmdCat_PhoenixCommands_Name; }
        }

        public string Description
        {
            get { return Properties.Resources.CmdCat_PhoenixCommands_Descriptions; }
        }

        /// <summary>
        /// Read once from the class's own TypeGuid attribute, so it always matches the category's
        /// registered identity; the nested command returns it as its Category.
        /// </summary>
        private static readonly Guid GUID = TypeGuidAttribute.FromType(typeof(PhoenixCommandCategory)).Guid;

        [TypeGuid("{D283C476-D8A0-473A-B585-C212454A74CD}")]
        public class ImportGdsConfig : IStandardCommand
        {
            public Guid Category => GUID;

            public string Name => Properties.Resources.Cmd_ImportGDSConfig_Name;

            public string Description => Properties.Resources.Cmd_ImportGDSConfig_Description;

            public string ToolTipText => Description;

            public Icon SmallIcon => null;

            public Icon LargeIcon => null;

            /// <summary>
            /// Evaluated on every read, so the command follows the current tree selection;
            /// GetSelectedApplicationObject lists the cases that disable it.
            /// </summary>
            public bool Enabled => IsApplicationSelected();

            /// <summary>
            /// CreateBatchArguments supplies no arguments and ExecuteBatch ignores those it
            /// receives, so a batch run still opens the folder dialog.
            /// </summary>
            public string[] BatchCommand => new[] { "gds", "import" };

            public void AddedToUI() { }

            public void RemovedFromUI() { }

            public string[] CreateBatchArguments()
            {
                return new string[0];
            }

            /// <summary>
            /// Kept on the command instance so the dialog reopens at the last folder chosen; it is
            /// only assigned after the dialog is confirmed with OK.
            /// </summary>
            private string _selectedPath;

            public void ExecuteBatch(string[] arguments)
            {
                using (FolderBrowserDialog folderBrowser = new FolderBrowserDialog())
                {
                    if (_selectedPath != string.Empty)
                    {
                        folderBrowser.SelectedPath = _selectedPath;
                    }
                    if (folderBrowser.ShowDialog() == DialogResult.OK)
                    {
                        _selectedPath = folderBrowser.SelectedPath;

                        // reset messages
                        Messages.Clear(VeldaTraMessageCategory.Instance);


                        // read config files
                        List<byte[]> configFilesData = new List<byte[]>();
                        List<string> configFilesFilenames = new List<string>();
                        // Directory.GetFiles is not recursive, so only top-level files are stored,
                        // and links.xml and the .tic files themselves land in these lists too.
                        // Both lists stay index-aligned: data entry i belongs to the name at i.
                        foreach (string curFile in Directory.GetFiles(folderBrowser.SelectedPath))
                        {

                            configFilesData.Add(File.ReadAllBytes(curFile));
                            configFilesFilenames.Add(Path.GetFileName(curFile));

                        }

                        // read links.xml
                        string linksPath = folderBrowser.SelectedPath + @"\links.xml";
                        XmlDocument linksXml = new XmlDocument();
                        string linksFile;
                        // Only a missing file becomes a warning that stops the import; other read
                        // errors, and malformed XML passed to LoadXml, are not caught in this
                        // method.
                        try
                        {
                            linksFile = File.ReadAllText(linksPath);
                        }
                        catch (FileNotFoundException)
                        {
                            Messages.WriteWarning(string.Format(Properties.Resources.FileNotFound, linksPath), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            return;
                        }
                        linksXml.LoadXml(linksFile);

                        // get all ticfiles needed
                        List<string> ticFilesPath = new List<string>();
                        // The links root element is scanned, whether or not an XML declaration or
                        // a comment comes before it.
                        foreach (XmlNode node in linksXml.DocumentElement)
                        {

                            // Each entry is read by attribute position, not by name: the first
                            // attribute's value marks a parent entry, and the second holds its
                            // file name relative to the chosen folder. A node such as a comment
                            // has Attributes null, so the Parent test is false, Item(2) yields
                            // null, and the node is skipped.
                            try
                            {
                                if (node.Attributes?[0].Value == "Parent")
                                {
                                    string path = folderBrowser.SelectedPath + @"\" + node.Attributes[1].Value;
                                    // The extension test is case-sensitive, so a name ending in
                                    // .TIC aborts the whole import, not just this entry.
                                    if (Path.GetExtension(path) != ".tic")
                                    {
                                        APEnvironment.Engine.MessageService.Error(path + " is not a .tic file!");
                                        return;
                                    }
                                    ticFilesPath.Add(path);
                                }

                                // The third attribute names a linked task file. An entry with it
                                // empty or absent adds none, and the scan goes on with the next
                                // entry.
                                if (string.IsNullOrEmpty(node.Attributes?.Item(2)?.Value))
                                {
                                    continue;
                                }

                                // This runs for any entry with a non-empty third attribute,
                                // whether or not it is a parent entry. For example, attributes
                                // (Parent, a.tic, b.tic) add both a.tic and b.tic, while (Child,
                                // x, c.tic) adds only c.tic.
                                string pathSecond = folderBrowser.SelectedPath + @"\" + node.Attributes[2].Value;
                                if (Path.GetExtension(pathSecond) != ".tic")
                                {
                                    APEnvironment.Engine.MessageService.Error(pathSecond + Properties.Resources.IsNotATicFile);
                                    return;
                                }
                                ticFilesPath.Add(pathSecond);

                            }
                            catch (NullReferenceException)
                            {
                                // A null reference stops the scan but keeps the paths gathered so
                                // far, which are still imported; any other exception aborts the
                                // command.
                                Messages.WriteWarning(Properties.Resources.TicFileInLinksNotValid, APEnvironment.Engine.Projects.PrimaryProject.Handle);
                                break;
                            }
                            catch (Exception ex)
                            {
                                Messages.WriteWarning("Exception caught in Tic Importer:\r\n" + Messages.FlattenException(ex), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                                return;
                            }
                        }

                        // Also reached when links.xml has no entries, or when the scan broke on
                        // its first entry.
                        if (ticFilesPath.Count < 1)
                        {
                            Messages.WriteWarning(Properties.Resources.NoValidTicFile, APEnvironment.Engine.Projects.PrimaryProject.Handle);
                            return;
                        }

                        // Importer
                        var source = TicImporter.ImportTicFile(ticFilesPath, out string stFieldBusName, out string stPouDeclaration, out string stPouCode);
                        // An empty source ends the command without a message of its own. A null
                        // field bus name is checked separately because it names both the GVL and
                        // the download program.
                        if (source == string.Empty)
                        {
                            return;
                        }
                        if (stFieldBusName == null)
                        {
                            APEnvironment.Engine.MessageService.Error(Properties.Resources.NoComponentNameFound);
                            return;
                        }

                        // gvl create
                        int projectHandle = APEnvironment.Engine.Projects.PrimaryProject.Handle;
                        var instanceGVL = APEnvironment.CreateGVLObject();
                        ((ITextVarDeclObject)instanceGVL.Interface).TextDocument.Text = source;
                        // The GVL is created under the selected application and named after the
                        // field bus. Guid.Empty from AddObject marks a failed insertion, after
                        // which nothing further is done.
                        Guid gvlObjectGuid = TicImporter.AddObject(instanceGVL, projectHandle, ((IOnlineApplicationObject)GetSelectedApplicationObject()).ApplicationGuid, stFieldBusName);
                        if (gvlObjectGuid == Guid.Empty)
                        {
                            return;
                        }

                        // For a field bus named Bus1, the program name is Bus1 followed by
                        // Strings.DownloadPRG_Suffix. The name is stored on the GVL property and
                        // also passed to CreateDownloadPou.
                        string stNameDownloadProgram = stFieldBusName + Strings.DownloadPRG_Suffix;
                        IMetaObject gvlObject = null;
                        try
                        {
                            // AddObject only returns the GUID, so the object is fetched again for
                            // modification before properties can be attached; the finally block
                            // writes it back.
                            gvlObject = APEnvironment.ObjectMgr.GetObjectToModify(APEnvironment.Engine.Projects.PrimaryProject.Handle, gvlObjectGuid);

                            // gvl properties
                            gvlObject.AddProperty(new GVLObjectProperty());
                            // The property is read back by its GUID after being added, and the
                            // fields are set on that instance.
                            GVLObjectProperty gvlObjectProperty = (GVLObjectProperty)gvlObject.GetProperty(GVLObjectProperty.Guid);
                            gvlObjectProperty.ConfigFiles = configFilesData;
                            gvlObjectProperty.ConfigFileNames = configFilesFilenames;
                            gvlObjectProperty.DownloadProgram = stNameDownloadProgram;
                            // The download POU is created under the same application inside the
                            // try block. A failure there is reported as a warning, and the GVL
                            // changes made before it are still stored by the finally block.
                            gvlObjectProperty.DownloadProgramGuid = TicImporter.CreateDownloadPou(projectHandle, ((IOnlineApplicationObject)GetSelectedApplicationObject()).ApplicationGuid, stNameDownloadProgram, stPouDeclaration, stPouCode);

                            // build properties
                            IBuildProperty2 buildPropertyToModify = gvlObject.GetProperty(GUID_BUILDPROPERTY) as IBuildProperty2;
                            // An existing build property is reused and one is only created when
                            // missing; LinkAlways is set in either case.
                            if (buildPropertyToModify == null)
                            {
                                buildPropertyToModify = APEnvironment.CreateBuildProperty() as IBuildProperty2;
                                gvlObject.AddProperty((IObjectProperty)buildPropertyToModify);
                            }
                            buildPropertyToModify.LinkAlways = true;
                        }
                        catch (Exception ex)
                        {
                            Messages.WriteWarning("Exception caught during import:\r\n" + Messages.FlattenException(ex), APEnvironment.Engine.Projects.PrimaryProject.Handle);
                        }
                        finally
                        {
                            // Runs even after a caught exception, so whatever was attached before
                            // the failure is committed. A null gvlObject means fetching it failed
                            // and there is nothing to store.
                            if (gvlObject != null && gvlObject.IsToModify)
                            {
                                APEnvironment.ObjectMgr.SetObject(gvlObject, true, null);
                            }
                        }
                    }
                }
            }

            public bool IsVisible(bool bContextMenu)
            {
                // Outside a context menu the command is always visible; inside one it shows only
                // when Enabled. For example, (true, disabled) gives false and (false, disabled)
                // gives true.
                return (bContextMenu && Enabled) || !bContextMenu;
            }

            /// <summary>
            /// Key under which the GVL's build property is looked up.
            /// </summary>
            static readonly Guid GUID_BUILDPROPERTY = new Guid("{24568A24-C491-472c-A21F-EE5D33859FAB}");

            static bool IsApplicationSelected()
            {
                return GetSelectedApplicationObject() != null;
            }

            /// <summary>
            /// Returns null when there is no primary project, when zero or more than one tree node
            /// is selected, or when the single node is not an application. Otherwise it returns the
            /// application object opened for reading.
            /// </summary>
            static IApplicationObject GetSelectedApplicationObject()
            {
                if (APEnvironment.Engine.Projects.PrimaryProject == null) return null;
                var svNodes = APEnvironment.Engine.Projects.PrimaryProject.SelectedSVNodes;
                if (svNodes == null || svNodes.Length != 1) return null;
                IMetaObjectStub stub = svNodes[0].GetMetaObjectStub();
                // IsAssignableFrom also accepts object types that derive from or implement
                // IApplicationObject.
                if (typeof(IApplicationObject).IsAssignableFrom(stub.ObjectType))
                {
                    return (IApplicationObject)APEnvironment.ObjectMgr.GetObjectToRead(stub.ProjectHandle, stub.ObjectGuid).Object;
                }
                return null;
            }
        }
    }
}
