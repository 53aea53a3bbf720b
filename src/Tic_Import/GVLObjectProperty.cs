/*
 * Defines a property object that can be attached to framework objects and carries import data: two
 * lists, one of raw file contents as byte arrays and one of file names, plus a download program
 * name and its Guid. The framework persists and deep-copies each member according to its
 * serialization, storage-version and duplication attributes.
 */
using System;
using System.Collections.Generic;
using _3S.CoDeSys.Core;
using _3S.CoDeSys.Core.Components;
using _3S.CoDeSys.Core.Objects;

namespace VeldaTra.Tic_Import
{
	[TypeGuid("{0EA308FE-F346-4BEE-B8C6-A83CF92D5D0A}")]
	[StorageVersion("0.0.0.19")]
	public class GVLObjectProperty : GenericObject2, IObjectProperty, IGenericObject, IArchivable, ICloneable, IComparable
	{
		[DefaultSerialization("ConfigFilesPrivate")]
		[StorageVersion("0.0.0.24")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private List<byte[]> configFiles;

		[DefaultSerialization("ConfigFileNamesPrivate")]
		[StorageVersion("0.0.0.24")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		private List<string> configFileNames;

		public static Guid Guid
		{
			get
			{
				// Reads the Guid from the class's own TypeGuid attribute by reflection, so it
				// always equals the value declared on the class; the [0] index depends on that
				// attribute being present.
				return ((TypeGuidAttribute)typeof(GVLObjectProperty).GetCustomAttributes(typeof(TypeGuidAttribute), inherit: false)[0]).Guid;
			}
		}

		[DefaultSerialization("GVLProperties")]
		[StorageVersion("0.0.0.19")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		public static bool IsGenerated => true;

		[DefaultSerialization("ConfigFiles")]
		[StorageVersion("0.0.0.24")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		public List<byte[]> ConfigFiles
		{
			get
			{
				// Returns the stored list itself, not a copy, so callers that add or remove items
				// change this object's data. Nothing here sets the field, so it stays null until
				// assigned.
				return configFiles;
			}
			set
			{
				configFiles = value;
			}
		}

		[DefaultSerialization("ConfigFileNames")]
		[StorageVersion("0.0.0.24")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		public List<string> ConfigFileNames
		{
			get
			{
				return configFileNames;
			}
			set
			{
				configFileNames = value;
			}
		}

		[DefaultSerialization("DownloadProgramGuid")]
		[StorageVersion("0.0.0.25")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageDefaultValue("")]
		internal Guid DownloadProgramGuid
		{
			get;
			set;
		}

		[DefaultSerialization("DownloadProgram")]
		[StorageVersion("0.0.0.25")]
		[DefaultDuplication(DuplicationMethod.Deep)]
		[StorageDefaultValue("")]
		internal string DownloadProgram
		{
			get;
			set;
		} = string.Empty;

	}
}
