/*
 * Defines a property type with no members of its own beyond GenericObject2; it only exposes its
 * type Guid, read by reflection from its own TypeGuid attribute.
 */
using System;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace VeldaTra.Tic_Import
{
	[TypeGuid("{32072F66-2190-4721-95DD-47A117D4CF2A}")]
	[StorageVersion("0.0.0.25")]
	public class POUObjectProperty : GenericObject2, IObjectProperty, IGenericObject, IArchivable, ICloneable, IComparable
	{
		public static Guid Guid
		{
			get
			{
				return ((TypeGuidAttribute)typeof(POUObjectProperty).GetCustomAttributes(typeof(TypeGuidAttribute), inherit: false)[0]).Guid;
			}
		}

	}
}
