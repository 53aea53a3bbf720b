/*
 * Offers the editor for GDS objects: the host asks AcceptsObjectType whether an object's type is
 * GDSObject or derives from it, and if so Create returns a new GDSObjectEditor, while the name,
 * description and icons describe the editor.
 */
namespace VeldaTra
{
    using System;
    using System.Drawing;
    using _3S.CoDeSys.Core.Components;
    using _3S.CoDeSys.Core.Views;
    using VeldaTra.GDS_Object;
    using VeldaTra.Properties;

    [TypeGuid("{94482ADF-5593-4AB8-AE47-D7D2C338947D}")]
    public class GDSObjectEditorFactory : IModelessEditorViewFactory
    {
        #region IEditorViewFactory Members
        public IEditorView Create()
        {
            return new GDSObjectEditor();
        }

        public string Name
        {
            get { return "GDS Configuration Editor"; }
        }

        public string Description
        {
            get { return "GDS Configuration Editor with GDS Ports and Settings"; }
        }

        public Icon SmallIcon
        {
            get { return Resources.GDSObjectIcon; }
        }

        public Icon LargeIcon
        {
            get { return SmallIcon; }
        }

        public bool AcceptsObjectType(Type objectType, Type[] embeddedObjectTypes)
        {
            // The embedded object types are ignored; only the object's own type decides.
            return typeof(GDSObject).IsAssignableFrom(objectType);
        }
        #endregion
    }
}
