/*
 * Connects two events to GDS list generation and supplies the message types and helpers used to
 * report into a message category. After OnAllSystemInstancesAvailable runs, an export-button click
 * regenerates for the primary project's active application with export on, and a compile
 * regenerates for the compiled application with export-on-build on; both go through Generate,
 * which takes the GDS object for modification and writes it back even on failure.
 * VeldaTraLogMessage carries a full source position, VeldaTraMessage and CompilerMessage carry
 * none, and Messages wraps adding and clearing messages in the plugin's own category.
 */
namespace VeldaTra
{
    using System;
    using _3S.CoDeSys.Core;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.LanguageModel;
    using _3S.CoDeSys.Core.Messages;
    using _3S.CoDeSys.Core.Objects;
    using VeldaTra.GDS_Object;

    /// <summary>
    /// Hands the export button and every compile to the GDS object of the application.
    /// </summary>
    [TypeGuid("{192E0BE1-20EE-4130-AFA2-159578D482D5}"), SystemInterface("_3S.Codesys.VeldaTra.Manager")]
    internal class Manager : ISystemInstanceRequiresInitialization
    {
        public Manager()
        {
        }

        /// <summary>
        /// Subscribing in this callback instead of the constructor keeps APEnvironment from being
        /// touched before all system instances are available; nothing in this class removes the
        /// handlers again.
        /// </summary>
        public void OnAllSystemInstancesAvailable()
        {
            GDSListEventManager.AfterExportButton += OnAfterExportButton;
            APEnvironment.LanguageModelMgr.AfterCompile += OnAfterCompile;
        }

        private void OnAfterExportButton(object source, GDSListEventManager.AfterExportButtonClickEvents e)
        {
            // The event arguments are ignored; the target is always the active application of the
            // primary project, and a null primary project makes the click do nothing.
            IProject project = APEnvironment.Engine.Projects.PrimaryProject;
            if (project != null)
            {
                Generate(project.Handle, project.ActiveApplication, true, false);
            }
        }

        private void OnAfterCompile(object sender, CompileEventArgs e)
        {
            IProject project = APEnvironment.Engine.Projects.PrimaryProject;
            if (project != null)
            {
                // Uses the application Guid carried by the compile event rather than the active
                // application, while the project handle still comes from the primary project.
                Generate(project.Handle, e.ApplicationGuid, false, true);
            }
        }

        /// <summary>
        /// The export button passes bExport = true and bExportOnBuild = false, a compile passes the
        /// reverse, and the first argument to GenerateGDSList is false in both cases.
        /// </summary>
        private static void Generate(int nProjectHandle, Guid applicationGuid, bool bExport, bool bExportOnBuild)
        {
            GDSObject gdsObject = GDSObject.GetGDSObject(applicationGuid, nProjectHandle);
            // Applications without a GDS object are skipped silently, before anything is taken for
            // modification.
            if (gdsObject == null)
            {
                return;
            }
            // The object from GetGDSObject is used only for its Guid; generation runs on the
            // separate object returned by GetObjectToModify, which is cast back to GDSObject.
            IMetaObject metaObject = APEnvironment.ObjectMgr.GetObjectToModify(nProjectHandle, gdsObject.MetaObject.ObjectGuid);
            try
            {
                ((GDSObject)metaObject.Object).GenerateGDSList(false, bExport, bExportOnBuild);
            }
            finally
            {
                // SetObject sits in finally so the modified object is always written back, even
                // when generation throws; the exception still propagates to the event that
                // triggered it.
                APEnvironment.ObjectMgr.SetObject(metaObject, true, null);
            }
        }
    }

    /// <summary>
    /// Points at an object but at no position inside it: Position is -1 and offset and length are
    /// 0, while ObjectGuid and ProjectHandle are read from the meta object on each access.
    /// </summary>
    public class VeldaTraMessage : IMessage
    {
        private IMetaObject _metaObject;
        private string _stMessage = string.Empty;
        private _3S.CoDeSys.Core.Messages.Severity _severity = Severity.Information;

        public VeldaTraMessage(IMetaObject metaObject, string stMessage, _3S.CoDeSys.Core.Messages.Severity sev)
        {
            _metaObject = metaObject;
            _stMessage = stMessage;
            _severity = sev;
        }

           #region IMessage Members

        public short Length
        {
            get { return 0; }
        }

        public Guid ObjectGuid
        {
            // _metaObject is dereferenced on every read, so it must be non-null when the message is
            // built or when these getters are called.
            get { return _metaObject.ObjectGuid; }
        }

        public long Position
        {
            get { return -1L; }
        }

        public short PositionOffset
        {
            get { return 0; }
        }

        public int ProjectHandle
        {
            get { return _metaObject.ProjectHandle; }
        }

        public Severity Severity
        {
            get { return _severity; }
        }

        public string Text
        {
            get { return _stMessage; }
        }

        #endregion
    }

    /// <summary>
    /// Tied to no object by default (empty Guid, position -1); the location properties have
    /// internal setters, so code in this assembly can attach a location after construction.
    /// </summary>
    public class CompilerMessage : IMessage
    {
        public CompilerMessage(string stText, Severity severity, int nProjectHandle)
        {
            Text = stText;
            ProjectHandle = nProjectHandle;
            Severity = severity;
            ObjectGuid = Guid.Empty;
            Position = -1L;
            PositionOffset = 0;
            Length = 0;
        }

        public short Length { get; internal set; }

        public Guid ObjectGuid { get; internal set; }

        public long Position { get; internal set; }

        public short PositionOffset { get; internal set; }

        public int ProjectHandle { get; private set; }

        public Severity Severity { get; private set; }

        public string Text { get; private set; }
    }

    /// <summary>
    /// All values are fixed at construction and returned unchanged, except PositionOffset, which is
    /// derived from Position.
    /// </summary>
    internal class VeldaTraLogMessage : IMessage
    {
        private readonly int m_nProj;
        private readonly string m_stMessage;
        private readonly Guid m_gdObj;
        private readonly long m_lPosition;
        private readonly short m_sLength;
        private readonly Severity m_severity;

        internal VeldaTraLogMessage(string stMessage, Guid gdObj, Int32 nProj, long lPosition, short sLength,
                             Severity severity)
        {
            m_nProj = nProj;
            m_stMessage = stMessage;
            m_gdObj = gdObj;
            m_lPosition = lPosition;
            m_sLength = sLength;
            m_severity   = severity;
        }

        /// <summary>Project Handle</summary>
        public int ProjectHandle
        {
            get { return m_nProj; }
        }

        /// <summary>Object-Guid of the sending object</summary>
        public Guid ObjectGuid
        {
            get { return m_gdObj; }
        }

        /// <summary>Position of the sending object</summary>
        public long Position
        {
            get { return m_lPosition; }
        }

        /// <summary>Position-Offset of the sending object</summary>
        public short PositionOffset
        {
            get
            {
                // The offset is not stored; each read splits it out of the combined Position with
                // PositionHelper and discards the object id part.
                long lObjectId;
                short sOffset;
                _3S.CoDeSys.Utilities.PositionHelper.SplitPosition(Position, out lObjectId, out sOffset);
                return sOffset;
            }
        }
        /// <summary>Length of the objects in carets</summary>
        public short Length
        {
            get { return m_sLength; }
        }

        /// <summary>Message text</summary>
        public string Text
        {
            get { return m_stMessage; }
        }


        /// <summary>Severity</summary>
        public Severity Severity
        {
            get { return m_severity; }
        }
    }

    internal static class Messages
    {
        internal static void Clear(IMessageCategory category = null)
        {
            // A null category, the default, means the plugin's own category, so Clear() removes
            // only these messages.
            if (category == null)
            {
                category = VeldaTraMessageCategory.Instance;
            }

            APEnvironment.MessageStorage.ClearMessages(category);
        }

        internal static void Write(string stMessage, Guid gdObj, Int32 nProj, long lPosition, short sLength,
                             Severity severity, IMessageCategory category = null)
        {
            var logMessage = new VeldaTraLogMessage(stMessage, gdObj, nProj, lPosition, sLength, severity);
            // Same default: without a category the message goes to the plugin's own category.
            if (category == null)
            {
                category = VeldaTraMessageCategory.Instance;
            }
            APEnvironment.MessageStorage.AddMessage(category, logMessage);
        }

        internal static void Write(string stMessage, _3S.CoDeSys.Core.LanguageModel.IVariable var, Severity severity, IMessageCategory cat = null)
        {
            // Takes the whole location from the variable's SourcePosition, so var and its
            // SourcePosition must not be null.
            Write(stMessage, var.SourcePosition.ObjectGuid, 
                var.SourcePosition.ProjectHandle, 
                var.SourcePosition.Position, 
                var.SourcePosition.Length, severity, cat);
        }

        /// <summary>
        /// The four shortcuts report against the project only, with an empty object Guid, position
        /// 0 and length 0, in the default category; they differ only in severity.
        /// </summary>
        internal static void WriteText(string stMessage, Int32 nProj)
        {
            Write(stMessage, Guid.Empty, nProj, 0, 0, Severity.Text);
        }
        internal static void WriteInfo(string stMessage, Int32 nProj)
        {
            Write(stMessage, Guid.Empty, nProj, 0, 0, Severity.Information);
        }
        internal static void WriteWarning(string stMessage, Int32 nProj)
        {
            Write(stMessage, Guid.Empty, nProj, 0, 0, Severity.Warning);
        }

        internal static void WriteError(string stMessage, Int32 nProj)
        {
            Write(stMessage, Guid.Empty, nProj, 0, 0, Severity.Error);
        }

        /// <summary>
        /// Walks the InnerException chain outermost first, appending message then stack trace for
        /// each, so an exception with one inner exception gives four lines; an exception that was
        /// never thrown has a null StackTrace and adds an empty line, and a null input yields an
        /// empty string.
        /// </summary>
        internal static string FlattenException(Exception exception)
        {
            var stringBuilder = new System.Text.StringBuilder();

            while (exception != null)
            {
                stringBuilder.AppendLine(exception.Message);
                stringBuilder.AppendLine(exception.StackTrace);
                exception = exception.InnerException;
            }

            return stringBuilder.ToString();
        }
    }
}
